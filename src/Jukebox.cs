/*
 * Scans every subfolder of MainMenu.songsFolder, turns its data.json into a Song with a
 * SongButton, and feeds its names to the speech recognizer. The scan runs as a coroutine. On a
 * folder it can't read, it shows a warning panel, waits until a panel handler sets
 * canIterateSongs, then rescans from the start. A full load of one song (cover, MP3 audio, lyrics)
 * goes through the static LoadSongFromPath and reports either a Song or an error text to a
 * callback. Covers live in a static cache keyed by album name, so every song of an album shares
 * one texture. The single instance is reached through the static current field set in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LeotiaSDK;
using Rensavel.GestorDeArchivos;
using System.Linq;
using static SongButton;

/// <summary>
/// Serializable so JsonUtility can fill these public fields from data.json; the field names must
/// match the JSON keys.
/// </summary>
[System.Serializable]
public struct SongData
{
    public string songName, albumName, releaseDate, artistName;
    public int bpm;
    public string length, genre;
    public string voiceCommandName;
    public int difficulty;
    public List<string> guestArtists;

    /// <summary>
    /// With no guest arguments the params array is empty, so guestArtists becomes an empty list
    /// rather than null.
    /// </summary>
    public SongData(string songName, string albumName, string releaseDate, string artistName, int bpm, string length, string genre, string voiceCommandName, int difficulty, params string[] guests)
    {
        this.songName = songName;
        this.albumName = albumName;
        this.releaseDate = releaseDate;
        this.artistName = artistName;
        this.bpm = bpm;
        this.length = length;
        this.genre = genre;
        this.voiceCommandName = voiceCommandName;
        this.difficulty = difficulty;
        this.guestArtists = guests.ToList();
    }

    /// <summary>
    /// Stores the given list itself, so later changes made through the caller's reference show up
    /// here.
    /// </summary>
    public SongData(string songName, string albumName, string releaseDate, string artistName, int bpm, string length, string genre, string voiceCommandName, int difficulty, List<string> guestArtists)
    {
        this.songName = songName;
        this.albumName = albumName;
        this.releaseDate = releaseDate;
        this.artistName = artistName;
        this.bpm = bpm;
        this.length = length;
        this.genre = genre;
        this.voiceCommandName = voiceCommandName;
        this.difficulty = difficulty;
        this.guestArtists = guestArtists;
    }
}

public class Jukebox : MonoBehaviour
{
    /// <summary>
    /// A song's position in this list is the index that buttons, random picks and every lookup
    /// below use; each scan rebuilds it from index 0.
    /// </summary>
    [HideInInspector] public List<Song> availableSongs;
    /// <summary>
    /// Pool of song indices not yet drawn by GetRandomSongIndex; it is refilled with every index
    /// once it runs empty.
    /// </summary>
    private List<int> availableRandomSongs = new List<int>();
    /// <summary>
    /// Indices of buttons found visible so far in the current visibility pass; IsAlbumVisible reads
    /// it.
    /// </summary>
    private List<int> visibleSongs = new List<int>();
    /// <summary>
    /// Filled in step with availableSongs during a scan, so generatedButtons[i] belongs to
    /// availableSongs[i].
    /// </summary>
    private List<SongButton> generatedButtons = new List<SongButton>();

    [Foldout("Corrupt Song UI", true, false, true)]
    [SerializeField] private GameObject corruptSongWarnHolder;
    [SerializeField] private TMPro.TextMeshProUGUI corruptSongNameDisplay;
    [SerializeField] private TMPro.TextMeshProUGUI corruptSongErrorMessageDisplay;
    [SerializeField] private UnityEngine.UI.Button openCorruptSongBTN;

    [Foldout("Buttons UI", true, false, true)]
    [SerializeField] private SongButton songButtonTemplate;
    [SerializeField] private Transform songsListDisplay;

    [Foldout("Song Info UI", true, false, true)]
    [SerializeField] private UnityEngine.UI.RawImage coverDisplay;
    [SerializeField] private UnityEngine.UI.Image songInfoBGGradient, songInfoSeparator;
    [SerializeField] private TMPro.TextMeshProUGUI songNameDisplay, bpmDisplay, lengthDisplay, genreDisplay, artistDisplay, albumDisplay, releaseDateDisplay;
    [UnityEngine.Space] [SerializeField] private GameObject[] difficultyStars;

    [Foldout("Other", true, false, true)]
    [SerializeField] private UnityEngine.UI.Button singInstrumentalBTN;

    [UnityEngine.Space]
    [SerializeField] private TMPro.Zalvoria_InputField searchBar;

    [SerializeField] private ScrollRectListAutoScroll autoScroller;

    [SerializeField] private TMPro.TextMeshProUGUI songsCountDisplay;

    /// <summary>
    /// -1 means nothing is selected; GetCurrentSelectedSong indexes with this value directly.
    /// </summary>
    [HideInInspector] public int currentSelectedSong = -1;
    private List<ISongColorBinder> colorBinders = new();

    public SpeechRecognitionEngine speechRecognition;

    /// <summary>
    /// Folder names the user chose to skip; the scan never clears it, so a skipped folder stays out
    /// of every later rescan.
    /// </summary>
    private List<string> songsToSkipFromLoad = new();
    /// <summary>
    /// Describe the folder that failed most recently; the warning panel and its open and delete
    /// buttons read them.
    /// </summary>
    private string corruptSongPath, currentSongInLoadFolderName, errorMessage;
    /// <summary>
    /// False means a load step failed. The scan, the full-song load, the audio reader and the cover
    /// loader all write this one flag, and the scan waits on it while the warning panel is open.
    /// </summary>
    private bool canIterateSongs;
    private int skippedSongs = 0;
    private Coroutine songLoadCoroutine = null, songVisibilityCoroutine = null;
    /// <summary>
    /// Static and keyed by album name: the first song of an album to load its cover stores the
    /// texture, and later songs of that album reuse it.
    /// </summary>
    static Dictionary<string, Texture2D> cachedCovers = new Dictionary<string, Texture2D>();
    /// <summary>
    /// True while a GetSongCover request is reading a cover; other requests wait until it clears.
    /// </summary>
    public static bool isLoadingCover { get; private set; } = false;
    /// <summary>
    /// Set only when _getSongFromPath finishes a full load; SetCurrentSelectedSong and the
    /// visibility pass read it.
    /// </summary>
    public static Song currentFullyLoadedSong;

    /// <summary>
    /// False during a scan; becomes true once all buttons exist, before their songs have finished
    /// loading.
    /// </summary>
    public static bool isReady = false;

    private void Awake()
    {
        // Seeds from the millisecond part of the clock, so the seed is one of 1000 values.
        Random.InitState(System.DateTime.Now.Millisecond);
        // Assigned before the scan starts, so the static LoadSongFromPath can reach this instance.
        current = this;
        RefreshAvailableSongs();
    }

    private IEnumerator Start()
    {
        // Waits until the end of the first frame before searching for the color binders.
        yield return new WaitForEndOfFrame();
        colorBinders = UniversalFunctions.FindInterface<ISongColorBinder>(true);
    }

    /// <summary>
    /// Stores the index but fills the UI from currentFullyLoadedSong, so the full load of that song
    /// must already have completed; with no completed load, s is null and the first field access
    /// throws.
    /// </summary>
    public void SetCurrentSelectedSong(int index)
    {
        currentSelectedSong = index;
        Song s = currentFullyLoadedSong;

        coverDisplay.texture = s.cover;
        songNameDisplay.text = s.data.songName;
        bpmDisplay.text = $"BPM: {s.data.bpm}";
        lengthDisplay.text = $"Duración: {s.data.length}";
        genreDisplay.text = $"Género: {s.data.genre}";
        artistDisplay.text = s.GetArtists();
        albumDisplay.text = s.data.albumName;
        releaseDateDisplay.text = s.data.releaseDate;

        // Each binder gets its own try so that one that throws does not stop the rest; exceptions
        // are dropped.
        foreach (var cb in colorBinders) { try { cb.SetColor(s.averageColor); } catch { } }

        // Hides every star, then shows the first difficulty ones; for example, difficulty 3 shows
        // stars 0 to 2. Difficulty must not exceed difficultyStars.Length.
        foreach (GameObject t in difficultyStars) t.SetActive(false);
        for (int i = 0; i < s.data.difficulty; i++) difficultyStars[i].SetActive(true);

        // The first selection only sets the flag and plays nothing; every later selection starts
        // the preview.
        if (MainMenu.firstButtonHasAlreadyBeenSelected)
            AudioSourceManager.instrumental.PlaySong(s, true);
        MainMenu.firstButtonHasAlreadyBeenSelected = true;

        // The instrumental option is usable only when an instrumental clip was loaded.
        singInstrumentalBTN.interactable = s.instrumentalTrack != null;
    }

    /// <summary>
    /// Throws while currentSelectedSong is still -1.
    /// </summary>
    public Song GetCurrentSelectedSong()
    {
        return availableSongs[currentSelectedSong];
    }

    public Song GetSongByIndex(int index)
    {
        return availableSongs[index]; 
    }

    public Song GetRandomSong()
    {
        // Random.Range with int arguments excludes the maximum, so it picks from 0 to Count-1.
        return availableSongs[Random.Range(0, availableSongs.Count)];
    }

    /// <summary>
    /// Exact name match; the first song in list order wins, and the method returns null when
    /// nothing matches.
    /// </summary>
    public Song GetSongByName(string songName)
    {
        foreach (Song s in availableSongs) if (s.data.songName == songName) return s;
        return null;
    }

    /// <summary>
    /// All three fields must match exactly; returns the first matching index or -1.
    /// </summary>
    public int GetSongIndexByBasicData(SongBasicData data)
    {
        Song tmpSong = null;

        for (int i = 0; i < availableSongs.Count; i++)
        {
            tmpSong = availableSongs[i];

            if (data.songName == tmpSong.data.songName && data.artistName == tmpSong.data.artistName && data.albumName == tmpSong.data.albumName)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Containment runs the other way: it tests whether the given text contains a stored name, so
    /// "Intro (live)" finds a song named "Intro". The first song in list order that fits wins.
    /// </summary>
    public int GetSongIndexByName(string songName)
    {
        for (int i = 0; i < availableSongs.Count; i++) if (songName.Contains(availableSongs[i].data.songName)) return i;
        return -1;
    }
    /// <summary>
    /// Both the stored song name and the stored artist name must appear inside the given texts.
    /// </summary>
    public int GetSongIndexByName(string songName, string artistName)
    {
        for (int i = 0; i < availableSongs.Count; i++) if (songName.Contains(availableSongs[i].data.songName) && artistName.Contains(availableSongs[i].data.artistName)) return i;
        return -1;
        
    }

    /// <summary>
    /// Matches on either the voice command name or the artist, so a command that names only an
    /// artist returns that artist's first song in list order.
    /// </summary>
    public int GetSongIndexFromVoiceCommand(string command)
    {
        for (int i = 0; i < availableSongs.Count; i++) if (command.Contains(availableSongs[i].data.voiceCommandName) || command.Contains(availableSongs[i].data.artistName)) return i;
        return -1;
    }

    /// <summary>
    /// Draws without replacement. With 3 songs the pool is [0,1,2]; drawing position 1 returns 1
    /// and leaves [0,2]. After three draws each song has come up once, and the pool refills.
    /// </summary>
    public int GetRandomSongIndex()
    {
        if (availableRandomSongs.Count == 0) ResetRandomSongs();

        int randomIndex = Random.Range(0, availableRandomSongs.Count);
        int actualSongToReturn = availableRandomSongs[randomIndex];
        availableRandomSongs.RemoveAt(randomIndex);

        return actualSongToReturn;
    }

    /// <summary>
    /// Only active buttons count, so a song hidden by the search is not selected.
    /// </summary>
    public void EventSystemSelectSongButton(int index)
    {
        foreach (SongButton sb in generatedButtons) if (sb.CurrentSong == index && sb.gameObject.activeInHierarchy) UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(sb.gameObject);
    }

    /// <summary>
    /// Selects the first button in list order that is still active, for example after a search.
    /// </summary>
    public void EventSystemSelectFirstSongButton()
    {
        foreach (SongButton sb in generatedButtons) if (sb.gameObject.activeInHierarchy)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(sb.gameObject);
                return;
            }
    }

    public static Jukebox current;

    /// <summary>
    /// Stops a running scan before starting another, so two scans never rebuild the shared lists at
    /// once.
    /// </summary>
    public void RefreshAvailableSongs()
    {
        if (songLoadCoroutine != null) StopCoroutine(songLoadCoroutine);
        songLoadCoroutine = StartCoroutine(_loadSongsOneByOne());
    }

    public void SelectSearchBar()
    {
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(searchBar.gameObject);
        searchBar.ActivateInputField();
    }

    /// <summary>
    /// Empty terms show every button. Otherwise the match ignores case by upper-casing both sides
    /// and accepts either the song name or the artist, so "mi" keeps a song whose artist contains
    /// "MI".
    /// </summary>
    public void SearchSong(string terms)
    {
        if (terms == string.Empty)
        {
            foreach (SongButton sb in generatedButtons) sb.gameObject.SetActive(true);
            return;
        }

        foreach (SongButton sb in generatedButtons) sb.gameObject.SetActive(GetSongByIndex(sb.CurrentSong).data.songName.ToUpper().Contains(terms.ToUpper()) || GetSongByIndex(sb.CurrentSong).data.artistName.ToUpper().Contains(terms.ToUpper()));
    }

    /// <summary>
    /// Applies the same lyric rules as a full load but with no try/catch, so malformed JSON throws
    /// to the caller.
    /// </summary>
    public void ReloadLyrics(int index)
    {
        if (System.IO.File.Exists(availableSongs[index].mainPath + "/lyrics.json"))
        {
            availableSongs[index].lyrics = JsonUtility.FromJson<LyricsHolder>(System.IO.File.ReadAllText(availableSongs[index].mainPath + "/lyrics.json"));
        }
        else
        {
            availableSongs[index].lyrics = new LyricsHolder();
        }

        if (System.IO.File.Exists(availableSongs[index].mainPath + "/vocals lyrics.json"))
        {
            availableSongs[index].vocalsLyrics = JsonUtility.FromJson<LyricsHolder>(System.IO.File.ReadAllText(availableSongs[index].mainPath + "/vocals lyrics.json"));
        }
        else
        {
            if (System.IO.File.Exists(availableSongs[index].mainPath + "/lyrics.json"))
            {
                // With no vocals file, the vocals lyrics become the same object as the main
                // lyrics, not a copy.
                availableSongs[index].vocalsLyrics = availableSongs[index].lyrics;
            }
            else
            {
                availableSongs[index].vocalsLyrics = new LyricsHolder();
            }
        }
    }

    /// <summary>
    /// True when the previous button has finished loading and the next one has not started. Index
    /// must be between 1 and Count-2 for both neighbours to exist.
    /// </summary>
    public bool IsResumeLoadCandidate(int index)
    {
        // Si la caratula anterior se encuentra cargada
        if (generatedButtons[index - 1].CurrentState == SongState.Loaded)
        {
            // y la siguiente no, cargame A MI esta caratula que estoy viendo
            if (generatedButtons[index + 1].CurrentState == SongState.Idle) return true;
        }
        return false;
    }

    /// <summary>
    /// Refills the pool with every index from 0 to Count-1, discarding whatever was left.
    /// </summary>
    public void ResetRandomSongs()
    {
        availableRandomSongs.Clear();
        for (int i = 0; i < availableSongs.Count; i++) availableRandomSongs.Add(i);
    }

    /// <summary>
    /// Shows the folder name stored by the caller; allowFolderOpen hides the open-folder button
    /// when false.
    /// </summary>
    void OpenErrorMessageAtSongRefresh(string errorMessage, bool allowFolderOpen = true)
    {
        corruptSongWarnHolder.SetActive(true);
        corruptSongNameDisplay.text = currentSongInLoadFolderName;
        corruptSongErrorMessageDisplay.text = errorMessage;
        openCorruptSongBTN.gameObject.SetActive(allowFolderOpen);
    }

    /// <summary>
    /// Remembers the folder so later scans pass over it; setting the flag releases the waiting
    /// scan, which then rescans from the start.
    /// </summary>
    public void SkipCorruptSong()
    {
        songsToSkipFromLoad.Add(currentSongInLoadFolderName);
        canIterateSongs = true;
        corruptSongWarnHolder.SetActive(false);
    }

    /// <summary>
    /// Only releases the waiting scan; since that scan restarts, the same folder is read again.
    /// </summary>
    public void ReloadCorruptSong()
    {
        canIterateSongs = true;
        corruptSongWarnHolder.SetActive(false);
    }
    
    public void OpenCorruptSongFolder()
    {
        Application.OpenURL(corruptSongPath);
    }

    /// <summary>
    /// The flag is set before the delete, but the scan only checks it on a later frame, so the
    /// restarted scan no longer finds the deleted folder. If Delete throws, the toast is not shown.
    /// </summary>
    public void DeleteCorruptSongFolder()
    {
        canIterateSongs = true;
        corruptSongWarnHolder.SetActive(false);
        System.IO.Directory.Delete(corruptSongPath, true);
        ToastNotification.Show("Canción ELIMINADA", ToastNotification.NotificationType.Error);
    }

    IEnumerator _loadSongsOneByOne()
    {
        // Waits one frame before touching the buttons and lists.
        yield return new WaitForEndOfFrame();

        // Blocks until a songs folder path has been set.
        if (string.IsNullOrEmpty(MainMenu.songsFolder)) yield return new WaitUntil(() => !string.IsNullOrEmpty(MainMenu.songsFolder));

        isReady = false;

        canIterateSongs = true;
        // Destroys the old buttons and empties both lists, so song indices start again at 0.
        foreach (SongButton sb in generatedButtons) Destroy(sb.gameObject);
        availableSongs.Clear();
        generatedButtons.Clear();

        string[] songsFolders = System.IO.Directory.GetDirectories(MainMenu.songsFolder);
        // With no subfolders the coroutine ends here: isReady stays false and the count text is
        // not updated.
        if (songsFolders.Length == 0)
        {
            yield break;
        }

        for (int i = 0; i < songsFolders.Length; i++)
        {
            // Compares only the folder's last path segment with the skipped names.
            if (songsToSkipFromLoad.Contains(new System.IO.DirectoryInfo(songsFolders[i]).Name)) continue;

            Song s = new Song();
            s.mainPath = songsFolders[i];
            // The song is added before its data is parsed; on failure the rescan clears the list
            // again.
            availableSongs.Add(s);

            try
            {
                // A missing file and malformed JSON both throw and land in the catch below.
                s.data = JsonUtility.FromJson<SongData>(System.IO.File.ReadAllText(s.mainPath + "/data.json"));
            }
            catch
            {
                canIterateSongs = false;
                errorMessage = "No es posible leer el archivo 'data.json'";
            }

            if (!canIterateSongs)
            {
                corruptSongPath = s.mainPath;
                currentSongInLoadFolderName = new System.IO.DirectoryInfo(s.mainPath).Name;
                // Hides the buttons built so far while the warning panel is open.
                foreach (SongButton sb in generatedButtons) sb.gameObject.SetActive(false);
                OpenErrorMessageAtSongRefresh(errorMessage);
                // Resumes once a panel handler (skip, reload or delete) sets the flag, then
                // rescans from the first folder.
                yield return new WaitUntil(() => canIterateSongs);
                RefreshAvailableSongs();
                yield break;
            }

            SongButton tmpButton = Instantiate(songButtonTemplate, songsListDisplay).GetComponent<SongButton>();
            // The button gets the index of the song just appended; for the third song, Count-1 is
            // 2.
            tmpButton.SetData(availableSongs.Count - 1);
            generatedButtons.Add(tmpButton);
            // Adds three phrases per song; voice name "X" by artist "Y" gives "Y", "X" and "X de
            // Y".
            speechRecognition.AddWordToList(s.data.artistName);
            speechRecognition.AddWordToList(s.data.voiceCommandName);
            speechRecognition.AddWordToList(s.data.voiceCommandName + " de " + s.data.artistName);
        }

        isReady = true;
        // The engine starts only after every song's phrases have been added.
        speechRecognition.InitializeRecognitionEngine();
        // "N0" groups thousands, so 1500 songs show as "1,500" in an English culture; the singular
        // word is used only for exactly one song.
        songsCountDisplay.text = availableSongs.Count.ToString("N0") + (availableSongs.Count == 1 ? " canción" : " canciones");
        ResetRandomSongs();

        // Starts each button's load only after the previous one has finished or failed, so songs
        // load one at a time in list order.
        foreach (SongButton sb in generatedButtons)
        {
            sb.LoadSong(); // Se carga la canción...
            yield return new WaitUntil(() => sb.CurrentState == SongState.Loaded || sb.CurrentState == SongState.Error); // y se espera a que termine o falle
        }

        // The auto-scroller is optional and refreshes its child list only after every load has
        // ended.
        if (autoScroller) autoScroller.GetChildren();

        songLoadCoroutine = null;
    }

    /// <summary>
    /// Reads the file as MPEG. On an error, it clears the shared flag and returns without calling
    /// the callback, so the target clip stays null.
    /// </summary>
    IEnumerator GetAudioFileAsync(string path, string clipName, System.Action<AudioClip> callback)
    {
        UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip(path, AudioType.MPEG);
        yield return request.SendWebRequest();

        // A null or empty error string counts as success.
        if (request.error != null && request.error != string.Empty)
        {
            canIterateSongs = false;
            errorMessage = $"No se pudo leer el archivo '{clipName}'";
            yield break;
        }

        (request.downloadHandler as UnityEngine.Networking.DownloadHandlerAudioClip).streamAudio = true;

        callback((request.downloadHandler as UnityEngine.Networking.DownloadHandlerAudioClip).audioClip);
    }

    /// <summary>
    /// Needs Awake to have set current first; the coroutine runs on that instance.
    /// </summary>
    public static void LoadSongFromPath(string path, System.Action<Song, string> callback, bool fullLoad)
    {
        current.StartCoroutine(current._getSongFromPath(path, callback, fullLoad));
    }

    /// <summary>
    /// Loads in stages: data, cover, audio, then lyrics. After any failure, the callback gets null
    /// and a fixed message, and the load stops. With fullLoad false, it returns right after
    /// data.json.
    /// </summary>
    IEnumerator _getSongFromPath(string path, System.Action<Song, string> callback, bool fullLoad)
    {
        // Resets the shared flag so a failure left by an earlier load does not stop this one.
        canIterateSongs = true;
        Song tmpSong = new Song();

        tmpSong.mainPath = path;
        
        // Points the warning panel and folder buttons at this song.
        corruptSongPath = path;
        currentSongInLoadFolderName = new System.IO.DirectoryInfo(path).Name;

        try
        {
            tmpSong.data = JsonUtility.FromJson<SongData>(System.IO.File.ReadAllText(tmpSong.mainPath + "/data.json"));
        }
        catch
        {
            canIterateSongs = false;
            errorMessage = "No es posible leer el archivo 'data.txt'";
        }

        if (!canIterateSongs)
        {
            callback(null, "No se pudo leer la información básica (.TXT) de la canción. Error en formato, archivo corrupto o inexistente.");
            yield break; // ya me voy, ya no se puede intentar nada, chaooo
        }

        if (!fullLoad)
        {
            callback(tmpSong, string.Empty);
            yield break;
        }

        // On a cache hit, it reuses the album's texture and waits one frame before computing the
        // average color.
        Texture2D cachedCover = GetCachedCover(tmpSong.data.albumName);
        if (cachedCover != null)
        {
            tmpSong.cover = cachedCover;
            yield return new WaitForEndOfFrame();
            tmpSong.averageColor = MainMenu.current.AverageColorFromTexture(tmpSong.cover, 1);
        }
        else
        {
            // On a cache miss, it reads cover.jpg through a file URL and caches the result under
            // the album name for later songs.
            if (System.IO.File.Exists(path + "/cover.jpg"))
            {
                WWW tmpCover = new WWW("file://" + path + "/cover.jpg");
                yield return tmpCover;
                if (tmpCover.error is null || tmpCover.error == string.Empty)
                {
                    tmpSong.cover = tmpCover.texture;
                    tmpSong.averageColor = MainMenu.current.AverageColorFromTexture(tmpSong.cover, 1);
                    cachedCovers[tmpSong.data.albumName] = tmpSong.cover;
                }
                else
                {
                    canIterateSongs = false;
                    errorMessage = "No se pudo leer el archivo 'cover.jpg'";
                }
            }
            else
            {
                canIterateSongs = false;
                errorMessage = "Falta el archivo 'cover.jpg'";
            }
        }

        if (!canIterateSongs)
        {
            callback(null, "No se pudo abrir la portada (.PNG) de la canción. Archivo corrupto o inexistente.");
            yield break;
        }

        // The instrumental is optional; the yield waits for the nested coroutine to finish before
        // moving on.
        if (System.IO.File.Exists(path + "/instrumental.mp3"))
        {
            yield return StartCoroutine(GetAudioFileAsync(path + "/instrumental.mp3", "instrumental.mp3",
            delegate (AudioClip aud) { tmpSong.instrumentalTrack = aud; }));
        }

        if (System.IO.File.Exists(path + "/song.mp3"))
        {
            yield return StartCoroutine(GetAudioFileAsync(path + "/song.mp3", "song.mp3",
            delegate (AudioClip aud) { tmpSong.song = aud; }));
        }
        else
        {
            // Without song.mp3, the main track falls back to the instrumental clip, which may
            // itself be null.
            tmpSong.song = tmpSong.instrumentalTrack;
        }

        // Either audio file alone is enough. A file that exists but fails to decode has already
        // cleared the flag inside GetAudioFileAsync, so the check below also fails.
        if (tmpSong.instrumentalTrack == null && tmpSong.song == null)
        {
            canIterateSongs = false;
            errorMessage = "La canción no cuenta con archivos de audio.";
        }

        if (!canIterateSongs)
        {
            callback(null, "No se pudo abrir el audio (.MP3) de la canción. Archivo corrupto o inexistente.");
            yield break;
        }

        // Both lyric files are optional; malformed JSON in either one is caught and turned into
        // the failure below.
        try
        {
            if (System.IO.File.Exists(path + "/lyrics.json"))
            {
                tmpSong.lyrics = JsonUtility.FromJson<LyricsHolder>(System.IO.File.ReadAllText(path + "/lyrics.json"));
            }
            else
            {
                tmpSong.lyrics = new LyricsHolder();
            }
            
            if (System.IO.File.Exists(path + "/vocals lyrics.json"))
            {
                tmpSong.vocalsLyrics = JsonUtility.FromJson<LyricsHolder>(System.IO.File.ReadAllText(path + "/vocals lyrics.json"));
            }
            else
            {
                if (System.IO.File.Exists(path + "/lyrics.json"))
                {
                    tmpSong.vocalsLyrics = tmpSong.lyrics;
                }
                else
                {
                    tmpSong.vocalsLyrics = new LyricsHolder();
                }
            }
        }
        catch
        {
            canIterateSongs = false;
            errorMessage = "No se pudieron leer las letras de la canción.";
        }

        if (!canIterateSongs)
        {
            callback(null, "No se pudo leer la letra (.JSON) de la canción. Error en formato JSON, archivo corrupto o inexistente.");
            yield break;
        }

        // Set only here, after every stage has passed, just before the success callback.
        currentFullyLoadedSong = tmpSong;
        callback(tmpSong, string.Empty);

        yield return null;
    }

    /// <summary>
    /// Solo realiza una llamada, y no almacena la canción en cache
    /// </summary>
    public void ForceSetSelectedSongCover(Texture cover)
    {
        coverDisplay.texture = cover;
    }

    /// <summary>
    /// Debounces: each call cancels the pending check and schedules a new one a second later, so a
    /// burst of calls runs a single check one second after the last. The string must match the
    /// method name.
    /// </summary>
    public void RequestCheckVisibility()
    {
        CancelInvoke("PerformSongVisibilityCheck");
        Invoke("PerformSongVisibilityCheck", 1f);
    }

    /// <summary>
    /// Restarts any pass already running instead of running two at once.
    /// </summary>
    public void PerformSongVisibilityCheck()
    {
        if (songVisibilityCoroutine is not null) StopCoroutine(songVisibilityCoroutine);
        songVisibilityCoroutine = StartCoroutine(_performSongVisibilityCheck());
    }

    /// <summary>
    /// Walks the buttons in order. Visible ones apply their changes and are waited on until they
    /// leave Loading, plus one frame, so visible covers load one after another from top to bottom.
    /// </summary>
    IEnumerator _performSongVisibilityCheck()
    {
        bool foundOneVisible = false;

        visibleSongs.Clear();
        visibleSongs = new();

        for (var i = 0; i < generatedButtons.Count; i++)
        {
            generatedButtons[i].CheckIfVisible();

            if (generatedButtons[i].isVisible)
            {
                generatedButtons[i].SetVisibilityChanges();

                foundOneVisible = true;
                visibleSongs.Add(i);

                yield return new WaitUntil(() => generatedButtons[i].CurrentState != SongState.Loading);

                yield return null;

            }
            else if (foundOneVisible)
            {
                // visibleSongs holds only the visible buttons found so far. With buttons 3 to 5
                // visible, button 6 stays untouched if it shares an album with 4, while button 7
                // with another album is changed.
                if (!IsAlbumVisible(i)) generatedButtons[i].SetVisibilityChanges();
            }
            else if (currentFullyLoadedSong == null || currentFullyLoadedSong.data.albumName != availableSongs[i].data.albumName)
            {
                generatedButtons[i].SetVisibilityChanges();
            }
        }

        songVisibilityCoroutine = null;
    }

    /// <summary>
    /// True when any visible song so far shares the album, or when the fully loaded song does. The
    /// second test runs inside the loop, so an empty visibleSongs returns false.
    /// </summary>
    public bool IsAlbumVisible(int songIndex)
    {
        foreach(int i in visibleSongs)
        {
            if (availableSongs[i].data.albumName == availableSongs[songIndex].data.albumName || (currentFullyLoadedSong != null && currentFullyLoadedSong.data.albumName == availableSongs[songIndex].data.albumName)) return true;
        }

        return false;
    }

    /// <summary>
    /// Queues the request behind isLoadingCover. The callback always receives the song's cover
    /// field, which stays null when cover.jpg is missing or unreadable.
    /// </summary>
    public void GetSongCover(int songIndex, System.Action<Texture2D> callback)
    {
        StartCoroutine(_loadCover());

        IEnumerator _loadCover()
        {
            // Stack a bunch of requests for loading covers and run each of them one at a time.
            // It'll be faster than running them all in parallel since wouldn't need to be reading from more than one location in our hard drive.
            yield return new WaitUntil(() => !isLoadingCover);
            yield return null;

            isLoadingCover = true;
            // Cache hit: waits one frame before computing the average color, as in the full load.
            if (GetCachedCover(availableSongs[songIndex].data.albumName) != null)
            {
                availableSongs[songIndex].cover = GetCachedCover(availableSongs[songIndex].data.albumName);
                yield return null;
                availableSongs[songIndex].averageColor = MainMenu.current.AverageColorFromTexture(availableSongs[songIndex].cover, 1);
            }
            else
            {
                if (System.IO.File.Exists(availableSongs[songIndex].mainPath + "/cover.jpg"))
                {
                    WWW tmpCover = new WWW("file://" + availableSongs[songIndex].mainPath + "/cover.jpg");
                    yield return tmpCover;
                    if (tmpCover.error is null || tmpCover.error == string.Empty)
                    {
                        availableSongs[songIndex].cover = tmpCover.texture;
                        yield return null;
                        availableSongs[songIndex].averageColor = MainMenu.current.AverageColorFromTexture(availableSongs[songIndex].cover, 1);
                        // Caches the texture under the album name, so later requests for that
                        // album skip the file read.
                        cachedCovers[availableSongs[songIndex].data.albumName] = availableSongs[songIndex].cover;
                    }
                    else
                    {
                        canIterateSongs = false;
                        errorMessage = "No se pudo leer el archivo 'cover.jpg'";
                    }
                }
                else
                {
                    canIterateSongs = false;
                    errorMessage = "Falta el archivo 'cover.jpg'";
                }
            }
            callback(availableSongs[songIndex].cover);
            isLoadingCover = false;
        }
    }

    /// <summary>
    /// Acts only when the album's cover is cached. It destroys the texture and removes the cache
    /// entry; since the texture is shared per album, every song that took it from the cache held
    /// this same object.
    /// </summary>
    public void DisposeSongCover(int songIndex, bool calledFromSongButton)
    {
        // UnityEngine.Object converts to false when null, so a missing cache entry skips the
        // disposal.
        if (GetCachedCover(availableSongs[songIndex].data.albumName))
        {
            Destroy(availableSongs[songIndex].cover);
            availableSongs[songIndex].cover = null;
            cachedCovers.Remove(availableSongs[songIndex].data.albumName);
            // Passing false tells the button the call came from here, so only calls that did not
            // start at the button notify it.
            if (!calledFromSongButton) generatedButtons[songIndex].DisposeCover(false);
        }
    }

    /// <summary>
    /// Returns null when the album has no cached cover.
    /// </summary>
    Texture2D GetCachedCover(string albumName)
    {
        if (cachedCovers.ContainsKey(albumName)) return cachedCovers[albumName];
        return null;
    }

    /// <summary>
    /// Open the given file in the desktop's file browser.
    /// </summary>
    /// <param name="path">Path to open</param>
    static void OpenInMacFileBrowser(string path)
    {
        bool openInsidesOfFolder = false;
            
        // try mac
        string macPath = path.Replace("\\", "/"); // mac finder doesn't like backward slashes

        if (System.IO.Directory.Exists(macPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsidesOfFolder = true;
        }
            
        if (!macPath.StartsWith("\""))
        {
            macPath = "\"" + macPath;
        }
        if (!macPath.EndsWith("\""))
        {
            macPath = macPath + "\"";
        }
        // A file is revealed with -R, for example -R "/music/a.mp3"; a folder path is passed
        // without -R so its contents open.
        string arguments = (openInsidesOfFolder ? "" : "-R ") + macPath;

        try
        {
            System.Diagnostics.Process.Start("open", arguments);
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            // tried to open mac finder in windows
            // just silently skip error, we opened the file in the default OS browser
            e.HelpLink = ""; // make compiler shut up
        }
    }

    /// <summary>
    /// Open the given file in the windows file browser.
    /// </summary>
    /// <param name="path">Path to open</param>
    static void OpenInWinFileBrowser(string path)
    {
        bool openInsidesOfFolder = false;
        // try windows
        string winPath = path.Replace("/", "\\"); // windows explorer doesn't like forward slashes

        // A folder opens with /root, and a file with /select,; for example C:/m/a.mp3 becomes
        // /select,C:\m\a.mp3.
        if (System.IO.Directory.Exists(winPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsidesOfFolder = true;
        }

        try
        {
            System.Diagnostics.Process.Start("explorer.exe", (openInsidesOfFolder ? "/root," : "/select,") + winPath);
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            // tried to open win explorer in mac
            // just silently skip error, we opened the file in the default OS browser
            e.HelpLink = ""; // make compiler shut up
        }
    }

    /// <summary>
    /// Open the given file in the desktop OS file browser.
    /// </summary>
    /// <param name="path">Path to open</param>
    public static void OpenInFileBrowser(string path)
    {
        // Tries both launchers in turn; each one catches the Win32Exception raised when its
        // program cannot be started.
        OpenInWinFileBrowser(path);
        OpenInMacFileBrowser(path);
    }
}
