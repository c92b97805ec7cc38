/*
 * Plays one randomly chosen note at a time: Update activates a random note only while isOccupied
 * is false, and each note sets that flag through MarkAsOccupied when enabled or disabled.
 */
using UnityEngine;

public class LoadingAnimation : MonoBehaviour
{
    [SerializeField] private LoadingMusicalNotes[] notes;
    [Space]
    public bool isOccupied;

    private void OnEnable() 
    {
        isOccupied = true;
    }

    private void Update() 
    {
        if(isOccupied) return;

        notes[Random.Range(0, notes.Length)].gameObject.SetActive(true);
    }

    private void Occupied() => isOccupied = true;

    private void Free() => isOccupied = false;

    public void MarkAsOccupied(bool occupied)
    {
        isOccupied = occupied;
    }

}
