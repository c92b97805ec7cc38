using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioSourceManager : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;

    public static AudioSourceManager instrumental;

    private void Awake()
    {
        instrumental = this;

        if (!audioSource)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    /// <summary>
    /// Plays the song's vocals track, or its instrumental one, from the start.
    /// </summary>
    public void PlaySong(Song song, bool withVocals)
    {
        audioSource.Stop();
        audioSource.clip = withVocals ? song.song : song.instrumentalTrack;
        audioSource.Play();
    }

    public AudioSource AudioSource()
    {
        return audioSource;
    }
}
