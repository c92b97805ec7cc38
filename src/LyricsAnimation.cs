/*
 * Forwards a parameterless call to the menu so it puts lyrics on screen.
 */
using UnityEngine;

public class LyricsAnimation : MonoBehaviour
{
    [SerializeField] private MainMenu mainMenu;
     
    private void Lyrics()
    {
        mainMenu.SetLyricsOnScreen();
    }
}
