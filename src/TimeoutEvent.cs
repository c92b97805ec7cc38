/*
 * Fills a progress image over a set number of seconds and invokes an inspector event when time
 * runs out. For example, 5 of 10 seconds gives a fill of 0.5.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TimeoutEvent : MonoBehaviour
{
    [SerializeField] private Image progressFill;
    [SerializeField] private float timeout = 10f;

    [Space]
    [SerializeField] private UnityEvent onTimeout;

    private float passedTime;
    private bool count = true;

    private void Update()
    {
        if (!count) return;

        passedTime += Time.deltaTime;
        progressFill.fillAmount = passedTime / timeout;

        if (passedTime >= timeout)
        {
            // Clearing the flag stops counting, so the event fires only once.
            count = false;
            onTimeout?.Invoke();
        }
    }

    public void ChangeScene(string targetScene)
    {
        ScreenTransitionManager.current.DoRandomTransition();
        ScreenTransitionManager.current.onAppearTransitionEnd += delegate
        {
            SceneManager.LoadSceneAsync(targetScene);
        };
    }
}
