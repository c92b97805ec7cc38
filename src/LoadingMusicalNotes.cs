/*
 * Each note reports its own visibility to the shared LoadingAnimation, which stops activating
 * notes while this one is shown.
 */
using UnityEngine;

public class LoadingMusicalNotes : MonoBehaviour
{
    [SerializeField] private LoadingAnimation loadingAnimation;
    
    private void DisableNote() => gameObject.SetActive(false);

    private void OnEnable() 
    {
        loadingAnimation.MarkAsOccupied(true);
    }

    private void OnDisable() 
    {
        loadingAnimation.MarkAsOccupied(false);
    }
}
