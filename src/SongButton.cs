/*
 * Drives one entry of a song list: it shows a cover, titles and status icons, and loads its song
 * from disk through the shared Jukebox. The stored index picks an entry in
 * Jukebox.current.availableSongs. A load coroutine replaces that entry with the loaded song and
 * moves the button through SongState, giving up after ten seconds. Visibility decides whether the
 * cover is fetched or released, and selecting the button makes the Jukebox fully load the song
 * before it is marked as current.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Coffee.UISoftMask;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SongButton : MonoBehaviour, ISelectHandler
{
    [SerializeField] private SoftMask softMask;

    [Space]
    [SerializeField] private RawImage coverDisplay;
    [SerializeField] private GameObject loadingIcon;
    [SerializeField] private GameObject warningIcon;

    [Space]
    [SerializeField] private TextMeshProUGUI songNameDisplay;
    [SerializeField] private TextMeshProUGUI artistNameDisplay;

    [Space]
    [SerializeField] private TextMeshProUGUI songNameDisplayFill;
    [SerializeField] private TextMeshProUGUI artistNameDisplayFill;

    // Variables de depuración
    [Foldout("Debug", readOnly = true)]
    [SerializeField] private SongState state = SongState.Idle;
    [SerializeField] private int currentSong;
    [SerializeField] private string errorMessage;

    public bool isVisible { get; private set; }

    public static bool preventPlayOnSelect = true;

    public SongState CurrentState { get { return state; } private set { state = value; } }
    public int CurrentSong { get { return currentSong; } private set { currentSong = value; } }

    private void OnEnable()
    {
        // For index 0, LoadSong runs the coroutine up to its first yield, so the state is already
        // Loading when the checks below run. Neither of them then starts a second load.
        if (CurrentSong == 0)
        {
            CurrentState = SongState.Idle;
            LoadSong();
        }

        // Unity stops coroutines when the object is disabled, so a button left in Loading restarts
        // its load here (button 0 in the block above). Without this it would stay in Loading forever.
        if (state == SongState.Idle && Jukebox.current.IsResumeLoadCandidate(currentSong)) LoadSong();
        else if (state == SongState.Loading && CurrentSong != 0) StartCoroutine(_loadSong(false));
    }

    /// <summary>
    /// The result is cached in isVisible, which SetVisibilityChanges reads, so call this first to
    /// act on the current layout.
    /// </summary>
    public bool CheckIfVisible()
    {
        isVisible = coverDisplay.rectTransform.IsPartlyVisible(MainMenu.mainCamera);

        return isVisible;
    }

    public void SetVisibilityChanges()
    {
        if (isVisible)
        {
            // Loaded with no texture is the state that DisposeCover leaves, so a button that comes
            // back into view fetches its cover again here.
            if (coverDisplay.texture == null && state == SongState.Loaded)
            {
                MarkAsLoading();

                Jukebox.current.GetSongCover(currentSong, delegate (Texture2D cover)
                {
                    coverDisplay.texture = cover;
                    MarkAsLoaded();
                });
            }
        } else {
            DisposeCover(true);
        }
    }

    public void SetData(int songIndex)
    {
        CurrentSong = songIndex;
        Song song = Jukebox.current.GetSongByIndex(CurrentSong);

        coverDisplay.texture = song.cover;
        songNameDisplay.text = song.data.songName;
        songNameDisplayFill.text = song.data.songName;
        artistNameDisplay.text = song.GetArtists();
        artistNameDisplayFill.text = song.GetArtists();
    }

    public void RefreshData()
    {
        SetData(CurrentSong);
    }

    public void OnSelect(BaseEventData data)
    {

        // If the fully loaded song is a different one, or the null-conditional yields null, a full
        // load runs that only updates the Jukebox and selects the song when it is done.
        if(Jukebox.currentFullyLoadedSong?.mainPath != Jukebox.current.GetSongByIndex(currentSong).mainPath)
        {
            StartCoroutine(_loadSong(true, true));
        }
        else
        {
            Jukebox.current.SetCurrentSelectedSong(CurrentSong);
        }
        Jukebox.current.RequestCheckVisibility();
    }

    public void LoadSong()
    {
        // Only Idle starts a load, so repeated calls do not run parallel coroutines.
        if (CurrentState == SongState.Idle)
            StartCoroutine(_loadSong(false));
    }

    IEnumerator _loadSong(bool fullLoad, bool loadOnlyForJukebox = false)
    {
        if(!loadOnlyForJukebox)
            MarkAsLoading();

        yield return null;

        Song song = Jukebox.current.availableSongs[CurrentSong];

        // The folder is expected to be named "Artist - Song" under songsFolder, with both parts
        // passed through RemoveInvalidChars.
        string songFolder = MainMenu.songsFolder + "/" + MainMenu.current.RemoveInvalidChars(song.data.artistName) + " - " + MainMenu.current.RemoveInvalidChars(song.data.songName);

        if (Directory.Exists(songFolder))
        {

            Jukebox.LoadSongFromPath(songFolder,
            delegate (Song s, string e)
            {
                if (s == null)
                {
                    MarkAsError(e);
                    return;
                }
                else
                {
                    // Replacing the entry in place keeps the loaded song at the index this button
                    // stores.
                    Jukebox.current.availableSongs.RemoveAt(CurrentSong);
                    Jukebox.current.availableSongs.Insert(CurrentSong, s);

                    if(!loadOnlyForJukebox)
                    {
                        MarkAsLoaded();

                        // This is visual only: the state stays Loaded while the loading icon
                        // shows, until a cover fetch calls MarkAsLoaded.
                        MarkAsLoading(true);
                        RefreshData();
                    }
                    else
                    {
                        Jukebox.current.SetCurrentSelectedSong(CurrentSong);
                    }
                }

            }, fullLoad);
        }
        else
        {
            MarkAsError("El nombre de la carpeta contenedora no coincide con el nombre de la canción, contiene caracteres inválidos o el sistema denegó el acceso.");
        }

        // TIMEOUT
        float timeout = 0f;

        // A state change from the callback ends the wait. Otherwise frame times add up; at 60
        // frames per second the error fires after about 600 frames, and MarkAsError then ends the
        // loop.
        while (state == SongState.Loading)
        {
            timeout += Time.deltaTime;

            if (timeout >= 10f)
            {
                MarkAsError("No pudo cargarse la canción. Tiempo de espera excedido.");
            }
            yield return null;
        }

        yield return null;
    }

    // Métodos útiles para cambiar el estado ------------------------------------------------------------------------------
    void MarkAsLoading(bool visualizationOnly = false)
    {
        // With visualizationOnly set, only the icons change.
        if (!visualizationOnly) CurrentState = SongState.Loading;

        warningIcon.SetActive(false);
        loadingIcon.SetActive(true);
        coverDisplay.gameObject.SetActive(false);

    }

    void MarkAsLoaded()
    {
        CurrentState = SongState.Loaded;

        loadingIcon.SetActive(false);
        coverDisplay.gameObject.SetActive(true);
    }

    void MarkAsError(string error)
    {
        errorMessage = error;
        warningIcon.SetActive(true);

        CurrentState = SongState.Error;
    }
    // --------------------------------------------------------------------------------------------------------------------

    public void SetCoverTexture(Texture newCover)
    {
        coverDisplay.texture = newCover;
    }

    public void DisposeCover(bool callDisposeInJukebox) {
        // Unity's null check also returns early when the image component has been destroyed.
        if (!coverDisplay || coverDisplay.texture == null) return;

        StartCoroutine(_disposeCover());

        IEnumerator _disposeCover()
        {
            coverDisplay.texture = null;
            softMask.enabled = false;

            if (callDisposeInJukebox) Jukebox.current.DisposeSongCover(currentSong, true);

            // The soft mask stays off until the end of the frame. The button then shows the
            // loading visuals but keeps its state.
            yield return new WaitForEndOfFrame();

            softMask.enabled = true;
            MarkAsLoading(true);
        }
    }

    /// <summary>
    /// Idle moves to Loading, which ends in Loaded or Error.
    /// </summary>
    public enum SongState { Idle, Loading, Loaded, Error }
}
