/*
 * Relays events from a transition object to ScreenTransitionManager.current: the end of the appear
 * and disappear animations, and named sound clips. DisableObject deactivates this object itself.
 */
using UnityEngine;

public class ScreenTransition : MonoBehaviour
{
    private void DoAppearTransitionEnd()
    {
        ScreenTransitionManager.current.DoAppearTransitionEnd();
    }

    private void DoDisappearTransitionEnd()
    {
        ScreenTransitionManager.current.DoDisappearTransitionEnd();
    }

    private void DisableObject()
    {
        gameObject.SetActive(false);
    }

    private void DoTransitionSFX()
    {
        ScreenTransitionManager.current.PlaySound("Screen Transition");
    }

    private void DoFingerSnap()
    {
        ScreenTransitionManager.current.PlaySound("Finger Snap");
    }

    private void DoTransitionDisappearSFX()
    {
        ScreenTransitionManager.current.PlaySound("Screen Transition - Open");
    }
}
