/*
 * Records lyric timings by hand: while the menu reports manual control, each Space press stamps
 * the song time onto the lyric list, and context-menu commands save the list to a JSON file or
 * replace it from one.
 */
using System.IO;
using UnityEngine;

public class LyricsSync : MonoBehaviour
{
    [SerializeField]
    private MainMenu mainMenu;

    [Space]
    [SerializeField]
    private bool vocalsVersion;

    /// <summary>
    /// Index of the next lyric to show; it never goes past Count plus one.
    /// </summary>
    int currentLyric;

    [SerializeField]
    private LyricsHolder lyricsHolder;

    [ContextMenu("Save to File")]
    public void _save()
    {
        // The vocals flag only chooses which of the two file names is used.
        if (!vocalsVersion)
        {
            File.WriteAllText(Application.persistentDataPath + "/lyrics.json", JsonUtility.ToJson(lyricsHolder, true));
            return;
        }
        File.WriteAllText(Application.persistentDataPath + "/vocals lyrics.json", JsonUtility.ToJson(lyricsHolder, true));
    }

    [ContextMenu("Load From File")]
    public void _load()
    {
        if (!vocalsVersion)
        {
            lyricsHolder = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(Application.persistentDataPath + "/lyrics.json"));
            return;
        }
        lyricsHolder = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(Application.persistentDataPath + "/vocals lyrics.json"));
    }

    private void Update()
    {
        if (!mainMenu.manualControl) return;

        // With 3 lyrics, four presses give: show 0; hide 0 and show 1; hide 1 and show 2; hide 2
        // only. The index is then 4, so later presses do nothing.
        if (Input.GetKeyDown(KeyCode.Space) && currentLyric <= lyricsHolder.lyrics.Count)
        {
            if (currentLyric == 0)
            {
                lyricsHolder.lyrics[currentLyric].showAt = mainMenu.GetCurrentSongTime();
            }
            else
            {
                lyricsHolder.lyrics[currentLyric - 1].hideAt = mainMenu.GetCurrentSongTime();
                if (currentLyric < lyricsHolder.lyrics.Count) lyricsHolder.lyrics[currentLyric].showAt = mainMenu.GetCurrentSongTime();
            }

            currentLyric++;
        }
    }
}
