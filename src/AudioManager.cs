using UnityEngine;

/// <summary>
/// Holds the game's sound effects, each found by its clip's name.
/// </summary>
public class AudioManager : MonoBehaviour
{
    [SerializeField] private AudioClip[] clips;
    [SerializeField] private AudioSource audioSource;

    public static AudioManager current;

    private void Awake()
    {
        current = this;
    }

    public static AudioClip GetClip(string clipName)
    {
        foreach (AudioClip clip in current.clips)
        {
            if (clip.name == clipName)
            {
                return clip;
            }
        }

        Debug.LogError($"No sound called {clipName} was found.");
        return null;
    }

    public static void PlaySound(string clipName)
    {
        current.audioSource.PlayOneShot(GetClip(clipName));
    }
}
