/*
 * Plays full-screen transitions across scene loads. The first instance survives scene loads and
 * later copies destroy themselves. DoRandomTransition activates a random animator and plays
 * Appear. Half a second after the active scene changes, HideCurrentTransition plays Disappear on
 * it. A callback set on onAppearTransitionEnd or onDisappearTransitionEnd runs once, when the
 * matching end is reported, and is then replaced by an empty action.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScreenTransitionManager : MonoBehaviour
{
    [SerializeField] private Animator[] availableTransitions;
    [SerializeField] private AudioSource audioSource;

    private Animator chosenTransition;

    public Action onAppearTransitionEnd;
    public Action onDisappearTransitionEnd;

    public static ScreenTransitionManager current;

    private void Awake()
    {
        if (current == null)
        {
            current = this;
            
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        SceneManager.activeSceneChanged += SceneChange;
        
        foreach (Animator animator in availableTransitions)
        {
            // Every transition starts inactive until DoRandomTransition activates the chosen one.
            animator.gameObject.SetActive(false);
        }
    }

    public void DoRandomTransition()
    {
        // The integer Range excludes its maximum, so any index from 0 to Length - 1 can be picked.
        chosenTransition = availableTransitions[UnityEngine.Random.Range(0, availableTransitions.Length)];
        
        chosenTransition.gameObject.SetActive(true);
        
        chosenTransition.Play("Appear");
    }

    public void HideCurrentTransition()
    {
        // Throws NullReferenceException when no transition has been chosen yet.
        chosenTransition.Play("Disappear");
    }

    public void DoAppearTransitionEnd()
    {
        onAppearTransitionEnd?.Invoke();

        // Replacing the callback with an empty action makes each assigned callback fire only once.
        onAppearTransitionEnd = () => { return; };
    }
    
    public void DoDisappearTransitionEnd()
    {
        onDisappearTransitionEnd?.Invoke();

        onDisappearTransitionEnd = () => { return; };
    }

    public void PlaySound(string soundName)
    {
        audioSource.PlayOneShot(AudioManager.GetClip(soundName));
    }
    
    private void SceneChange(Scene old, Scene current)
    {
        Invoke(nameof(HideCurrentTransition), .5f);
    }
}
