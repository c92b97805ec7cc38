/*
 * Runs the karaoke app's main screen, from start-up through singing, recording and returning to
 * the song list. Start asks for and stores a songs folder, loads profiles, plays a random song as
 * background music and maps speech-recognition words to menu actions. _startKaraoke swaps the song
 * list for the karaoke menu, fades the audio out, plays the chosen track and records the
 * microphone. Update then advances passedTime and the progress bar and picks the current lyric
 * line. When the song ends or is skipped, the recording is replayed and can be exported to MP3 on
 * a worker thread before _returnToSongsList brings back the list. The flags singing, paused,
 * playback and savingPlayback are shared by Update, the voice handler and the coroutines, and they
 * decide what each of them may do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Awake stores the latest instance in the static current field. The class also keeps per-song
/// background customization and a set of tabs of which at most one is open.
/// </summary>
public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Start clears this and fills it only after the first end of frame, from the saved
    /// "SongsFolder" preference or a folder dialog. Code that reads it earlier gets no folder.
    /// </summary>
    public static string songsFolder { get; private set; }

    // Required SerializedFields and Tools
    [SerializeField] private BackgroundColor backgroundColor;

    [Space]
    [SerializeField] Animator songsListingMenu;
    [SerializeField] Animator karaokeMenu;
    [SerializeField] Animator playbackMenu;

    [Space]
    [SerializeField] TextMeshProUGUI versionDisplay;

    public Canvas mainCanvas;

    #region Foldout: Tabs
    [Foldout("Tabs", true)]
    [SerializeField] TabSection[] sections;
    /// <summary>
    /// Name of the open tab. OpenTab does nothing when asked for this same name, and OnDisable
    /// resets it to the first section.
    /// </summary>
    [SerializeField] string currentSection;

    [Space]
    [SerializeField] UnityEvent onTabSubmit;
    [SerializeField] UnityEvent onEnableTabs;
    #endregion

    #region Foldout: Profiles
    [Foldout("Profiles", true)]
    [SerializeField] GameObject profilesPicker;
    #endregion

    #region Foldout: Karaoke UI
    [Foldout("Karaoke UI", true)]
    public bool manualControl;

    [SerializeField] RawImage coverDisplay;
    [SerializeField] TextMeshProUGUI songNameDisplay;
    [SerializeField] TextMeshProUGUI artistNameDisplay;
    /// <summary>
    /// Its fill is passedTime divided by the playing clip's length, and reaching exactly 1 ends the
    /// song.
    /// </summary>
    [SerializeField] Image progressBar;

    [Space]
    [SerializeField] Animator lyricsAnimator;

    [Space]
    [SerializeField] TextMeshProUGUI currentLyricsDisplay;
    [SerializeField] TextMeshProUGUI nextLyricsDisplay;

    [Space]
    [SerializeField] TextMeshProUGUI currentLyricsGhostDisplay;
    [SerializeField] TextMeshProUGUI nextLyricsGhostDisplay;
    [SerializeField] TextMeshProUGUI nextNextLyricsGhostDisplay;

    [Space]
    [SerializeField] UnityEvent onStart;
    #endregion

    #region Foldout: BG UI
    [Foldout("Background Customization UI", true)]
    [SerializeField] RawImage backgroundDisplay;
    [SerializeField] Image overlayDisplay;
    [SerializeField] Image gradientDisplay;

    [Space]
    [SerializeField] VideoPlayer backgroundVideoPlayer;
    [SerializeField] RenderTexture backgroundRenderTexture;

    [Space]
    [SerializeField] Color backgroundDefaultColor;
    [SerializeField] Color lyricsDefaultColor;

    [Space]
    [SerializeField] Sprite[] availableOverlays;
    #endregion

    #region Foldout: Pause UI
    [Foldout("Pause UI", true)]
    [SerializeField] GameObject pauseUI;
    #endregion

    #region Foldout: Playback UI
    [Foldout("Playback UI", true)]
    [SerializeField] RawImage playbackCoverDisplay;
    [SerializeField] TextMeshProUGUI playbackSongNameDisplay;
    [SerializeField] TextMeshProUGUI playbackArtistNameDisplay;

    [Space]
    [SerializeField] GameObject savingPlaybackWarn;
    [SerializeField] TextMeshProUGUI playbackPathDisplay;
    #endregion

    #region Foldout: Other
    [Foldout("Other", true)]
    [SerializeField] Button singInstrumentalBTN;

    [Space]
    [SerializeField] AudioSource microphoneAudioSource;
    [SerializeField] AudioSource playbackAudioSource;
    #endregion

    #region Karaoke Logic
    /// <summary>
    /// Seconds sung so far. It grows by Time.deltaTime only while singing and not paused, and
    /// Update resets it to 0 whenever singing is false.
    /// </summary>
    float passedTime;

    /// <summary>
    /// Chooses which clip length GetCurrentSongLength reports, and that length sizes the microphone
    /// recording.
    /// </summary>
    bool usingVocalsTrack;
    /// <summary>
    /// Set once by StartGame. Until then, every voice command except "Continuar" is ignored.
    /// </summary>
    bool gameAlreadyStarted;
    bool singing;
    bool paused;

    bool playback;

    /// <summary>
    /// -1 means no line shown yet. In automatic mode it changes only when a different line's time
    /// window contains passedTime; in manual mode Space increments it.
    /// </summary>
    int currentLyric = -1;

    /// <summary>
    /// Index picked in Start both for the background song and for the song button StartGame
    /// selects.
    /// </summary>
    int chosenRandomSong = 0;

    /// <summary>
    /// Written by the save thread and read by _savePlayback only after savingPlayback has returned
    /// to false.
    /// </summary>
    string error;

    string currentBackgroundPath;

    /// <summary>
    /// True while the MP3 export runs. The worker thread clears it, and that releases the WaitUntil
    /// in _savePlayback.
    /// </summary>
    bool savingPlayback;

    // Playback Buffer
    float[] playbackSamples;
    /// <summary>
    /// These and playbackSamples are filled on the main thread before the save thread starts. The
    /// sample array is interleaved, so its length is samples × channels: 10 s of stereo at 44100 Hz
    /// gives 882000 floats.
    /// </summary>
    int freq;
    int chann;
    int samp;

    LyricsHolder currentSongLyrics;
    #endregion

    public static Camera mainCamera;
    public static bool firstButtonHasAlreadyBeenSelected;
    public static MainMenu current;

    #region Mirror
    /// <summary>
    /// Filled from sections and keyed by sectionName. Dictionary.Add throws in Awake if two
    /// sections share a name.
    /// </summary>
    Dictionary<string, TabSection> tabs = new Dictionary<string, TabSection>();
    #endregion

    #region Unity Functions
    void Awake()
    {
        // Static access point used by other code; a later instance's Awake replaces it.
        current = this;

        SongButton.preventPlayOnSelect = true;

        mainCamera = Camera.main;

        if (versionDisplay)
        {
            versionDisplay.text = "v" + Application.version;
        }

        // sections must hold at least one entry, because sections[0] is indexed right after this
        // loop.
        foreach (TabSection section in sections)
        {
            tabs.Add(section.sectionName, section);
        }

        sections[0].tabButton?.animator.SetBool("CurrentTab", true);
    }

    private IEnumerator Start()
    {
        // The seed is the current millisecond, so only 1000 distinct seeds (0–999) are possible.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);

        RemoteNetworkDiscovery.SetPresence("En el Menú Principal");
        RemoteNetworkDiscovery.current.StartHosting();

        songsFolder = string.Empty;

        // Prefs are read one frame later, after songsFolder has been cleared above.
        yield return new WaitForEndOfFrame();

        songsFolder = JSONPlayerPrefs.GetString("SongsFolder", "");

        // Reopens the folder dialog each frame until a non-empty path comes back. A cancelled
        // dialog yields no path, so the loop repeats.
        while (string.IsNullOrEmpty(songsFolder))
        {
            songsFolder = SFB.StandaloneFileBrowser.OpenFolderPanel("Selecciona un lugar para guardar y cargar canciones", string.Empty, false).FirstOrDefault();
            JSONPlayerPrefs.SetString("SongsFolder", songsFolder);
            JSONPlayerPrefs.Save();
            yield return null;
        }

        // A failed load is followed by a save, which writes a profiles file from whatever state
        // ProfilesManager now holds.
        if (!ProfilesManager.LoadProfiles())
        {
            ProfilesManager.SaveProfiles();
        }

        // Jukebox.current.availableSongs is indexed just below, so the coroutine waits until the
        // jukebox reports it is ready.
        yield return new WaitUntil(() => { return Jukebox.isReady; });

        // Launch a random instrumental song
        chosenRandomSong = Jukebox.current.GetRandomSongIndex();

        // The callback runs once the song has loaded. It plays the song and recolours the UI from
        // its averageColor.
        Jukebox.LoadSongFromPath(Jukebox.current.availableSongs[chosenRandomSong].mainPath, (song, error) =>
        {
            AudioSourceManager.instrumental.PlaySong(song, true);

            // Recolor all possible elements with the new song's color
            foreach (ISongColorBinder c in UniversalFunctions.FindInterface<ISongColorBinder>(true))
            {
                // Exceptions are swallowed per binder, so one failing binder does not stop the
                // rest from being recoloured.
                try
                {
                    c.SetColor(song.averageColor);
                }
                catch
                {

                }
            }
        }, true);

        // Make voice commands work
        SpeechRecognitionEngine.current.onWordDetection += (word) =>
        {
            // Unpause karaoke if the game is paused and the user says so.
            if (word == "Continuar" && paused)
            {
                // This check comes before the gate below, so "Continuar" can unpause even though
                // every other word is ignored while paused.
                PauseKaraoke();
            }

            // Don't accept voice commands usually if the conditions below ain't met.
            if (!gameAlreadyStarted || singing || savingPlayback || paused) return;

            if (word == "Cantar Solo")
            {
                // Singing alone needs an instrumental track. The button's interactable state
                // serves as the test for whether one exists.
                if (singInstrumentalBTN.interactable)
                {
                    StartKaraoke(false);
                }
                else
                {
                    ToastNotification.Show("No hay versión instrumental.", ToastNotification.NotificationType.Error);
                }
            }
            else if (word == "Cantar con Artista")
            {
                StartKaraoke(true);
            }
            else if (word == "Buscar Canción")
            {
                Jukebox.current.SelectSearchBar();
            }
            else if (word == "Abandonar Karaoke")
            {
                QuitApp();
            }
            else if (word == "Descartar Grabación")
            {
                if (playback)
                {
                    StopMicrophonePlayback();
                }
            }
            else if (word == "Guardar Grabación")
            {
                if (playback)
                {
                    SaveMicrophonePlayback();
                }
            }
            else if (word == "Aleatorio")
            {
                UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
                // Any word not matched above is passed to the jukebox as a song voice command, and
                // the index it returns is selected.
                UnityEngine.Random.seed = System.DateTime.Now.Millisecond;

                Jukebox.current.EventSystemSelectSongButton(Jukebox.current.GetRandomSongIndex());
            }
            else
            {
                Jukebox.current.EventSystemSelectSongButton(Jukebox.current.GetSongIndexFromVoiceCommand(word));
            }
        };


    }

    public void QuitApp()
    {
        // Fades the song list and the audio out, then quits. The coroutine runs for about 1.5 s
        // before Application.Quit.
        StartCoroutine(_quit());
    }

    IEnumerator _quit()
    {
        songsListingMenu.SetTrigger("FadeOut");
        // At speed 1 the volume goes from 1 to 0 in about one second; the quit then waits another
        // 0.5 s.
        yield return StartCoroutine(LerpAudioListener(1, 0, 1));
        yield return new WaitForSeconds(0.5f);
        Application.Quit();
    }

    #region Update & Karaoke Stuff
    private void Update()
    {
        // Outside singing, the timer and bar are held at zero, so the next song starts from 0.
        if (!singing)
        {
            passedTime = 0;
            progressBar.fillAmount = 0;
            return;
        }

        // PauseKaraoke also sets Time.timeScale to 0, so passedTime stays frozen while paused.
        if (paused) return;

        passedTime += Time.deltaTime;
        // Example: 90 s into a 180 s clip gives 0.5. Image.fillAmount is clamped to 0–1, so once
        // passedTime reaches the clip length it reads exactly 1.
        progressBar.fillAmount = passedTime / AudioSourceManager.instrumental.AudioSource().clip.length;

        // Manage all the scren elements when singing ends
        if (progressBar.fillAmount == 1f && singing)
        {
            singing = false;
            AudioSourceManager.instrumental.AudioSource().Stop();

            // singing is false from here on, so the next Update takes the early return and this
            // branch is not reached again.
            StartCoroutine(_songEndPlaybackStart());
        }

        // Skip singing
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace))
        {
            // _songEndPlaybackStart clears singing at once, so the following frames stop at the
            // top of Update.
            StartCoroutine(_songEndPlaybackStart());
        }

        // Manage when lyrics are showed
        if (!manualControl)
        {
            // The bounds are strict. With showAt 10 and hideAt 14, passedTime 12 selects the line
            // but exactly 10 does not. The "Next" trigger fires only when the index actually
            // changes.
            for (int i = 0; i < currentSongLyrics.lyrics.Count; i++)
            {
                if (passedTime > currentSongLyrics.lyrics[i].showAt && passedTime < currentSongLyrics.lyrics[i].hideAt)
                {
                    if (currentLyric != i)
                    {
                        currentLyric = i;
                        lyricsAnimator.SetTrigger("Next");
                    }
                }
            }
        }
        else // Manual control -> set with SPACE
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // No upper limit here; SetLyricsOnScreen checks the index against the lyric list
                // before showing anything.
                currentLyric++;
                lyricsAnimator.SetTrigger("Next");
            }
        }
    }

    /// <summary>
    /// Fills the five lyric fields from the line Update selected, using the timings in automatic
    /// mode or currentLyric in manual mode. If no line window contains passedTime, or the manual
    /// index is out of range, the fields keep their old text.
    /// </summary>
    public void SetLyricsOnScreen()
    {
        // Show automatically
        if (!manualControl)
        {
            for (int i = 0; i < currentSongLyrics.lyrics.Count; i++)
            {
                if (passedTime > currentSongLyrics.lyrics[i].showAt && passedTime < currentSongLyrics.lyrics[i].hideAt)
                {
                    // Adds TextMeshPro alpha tags so text in parentheses is drawn at alpha 0x99
                    // (153 of 255) and full opacity returns after it. For example, "hey (oh) now"
                    // becomes "hey <alpha=#99>(oh)<alpha=#FF> now".
                    currentLyricsDisplay.text = currentSongLyrics.lyrics[i].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");

                    if (i + 1 < currentSongLyrics.lyrics.Count)
                    {
                        nextLyricsDisplay.text = currentSongLyrics.lyrics[i + 1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                    }
                    else
                    {
                        nextLyricsDisplay.text = string.Empty;
                    }

                    currentLyricsGhostDisplay.text = currentSongLyrics.lyrics[i].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");

                    if (i + 1 < currentSongLyrics.lyrics.Count)
                    {
                        nextLyricsGhostDisplay.text = currentSongLyrics.lyrics[i + 1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                    }
                    else
                    {
                        nextLyricsGhostDisplay.text = string.Empty;
                    }

                    // Past the end of the list the later fields are emptied. On the last line,
                    // both the next and the next-next fields are blank.
                    if (i + 2 < currentSongLyrics.lyrics.Count)
                    {
                        nextNextLyricsGhostDisplay.text = currentSongLyrics.lyrics[i + 2].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                    }
                    else
                    {
                        nextNextLyricsGhostDisplay.text = string.Empty;
                    }
                }
            }
        }
        else if (currentSongLyrics.lyrics.IsInsideArrayBounds(currentLyric))
        {
            currentLyricsDisplay.text = currentSongLyrics.lyrics[currentLyric].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");

            if (currentLyric + 1 < currentSongLyrics.lyrics.Count)
            {
                nextLyricsDisplay.text = currentSongLyrics.lyrics[currentLyric + 1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
            }
            else
            {
                nextLyricsDisplay.text = string.Empty;
            }

            currentLyricsGhostDisplay.text = currentSongLyrics.lyrics[currentLyric].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");

            if (currentLyric + 1 < currentSongLyrics.lyrics.Count)
            {
                nextLyricsGhostDisplay.text = currentSongLyrics.lyrics[currentLyric + 1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
            }
            else
            {
                nextLyricsGhostDisplay.text = string.Empty;
            }

            if (currentLyric + 2 < currentSongLyrics.lyrics.Count)
            {
                nextNextLyricsGhostDisplay.text = currentSongLyrics.lyrics[currentLyric + 2].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
            }
            else
            {
                nextNextLyricsGhostDisplay.text = string.Empty;
            }
        }
    }
    #endregion

    /// <summary>
    /// Runs once. Later calls return immediately, so onStart fires a single time.
    /// </summary>
    public void StartGame()
    {
        if (gameAlreadyStarted)
            return;

        gameAlreadyStarted = true;
        onStart.Invoke();

        // Selects the button of the song already playing in the background since Start.
        Jukebox.current.EventSystemSelectSongButton(chosenRandomSong);
    }

    public void EmptyLyricsDisplays()
    {
        currentLyricsDisplay.text = string.Empty;
        nextLyricsDisplay.text = string.Empty;

        currentLyricsGhostDisplay.text = string.Empty;
        nextLyricsGhostDisplay.text = string.Empty;
        nextNextLyricsGhostDisplay.text = string.Empty;
    }

    /// <summary>
    /// Replays the microphone clip recorded during singing. playback enables the "Descartar
    /// Grabación" and "Guardar Grabación" voice commands.
    /// </summary>
    public void MicrophonePlayback()
    {
        playback = true;

        playbackAudioSource.clip = microphoneAudioSource.clip;
        playbackAudioSource.Play();
    }

    public void StopMicrophonePlayback()
    {
        StartCoroutine(_returnToSongsList());
    }

    public void SaveMicrophonePlayback()
    {
        StartCoroutine(_savePlayback());
    }

    IEnumerator _savePlayback()
    {
        // Blocks the voice handler until the save thread clears the flag.
        savingPlayback = true;

        playbackPathDisplay.text = $"Música/Grabaciones Karaoke/{Jukebox.currentFullyLoadedSong.data.songName} - {DateTime.Now.Day}-{DateTime.Now.Month}-{DateTime.Now.Year}_{DateTime.Now.Hour}-{DateTime.Now.Minute}-{DateTime.Now.Second}.mp3";
        savingPlaybackWarn.SetActive(true);

        // The samples are copied here on the main thread and only the plain array goes to the
        // thread.
        playbackSamples = new float[playbackAudioSource.clip.samples * playbackAudioSource.clip.channels];
        playbackAudioSource.clip.GetData(playbackSamples, 0);

        freq = playbackAudioSource.clip.frequency;
        chann = playbackAudioSource.clip.channels;
        samp = playbackAudioSource.clip.samples;

        // Cleared before the thread starts so an error from an earlier save does not raise a toast
        // now.
        error = null;
        new Thread(saveMicroThread).Start();

        yield return new WaitUntil(() => { return savingPlayback == false; });

        if (error != null)
        {
            ToastNotification.Show("No se pudo guardar la grabación", ToastNotification.NotificationType.Error);
        }

        // The menu returns to the song list whether the save worked or not.
        StopMicrophonePlayback();
        savingPlaybackWarn.SetActive(false);
    }

    void saveMicroThread()
    {
        try
        {
            // Recordings go into a subfolder of the user's Music folder, and the folder is created
            // on the first save.
            string d = Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic) + "/Grabaciones Karaoke";

            if (!Directory.Exists(d))
            {
                Directory.CreateDirectory(d);
            }

            // RemoveInvalidChars strips characters that are not allowed in file names from the
            // song name, and the current date and time make the name unique per second.
            string path = $"{d}/{RemoveInvalidChars(Jukebox.currentFullyLoadedSong.data.songName)} - {DateTime.Now.Day}-{DateTime.Now.Month}-{DateTime.Now.Year}_{DateTime.Now.Hour}-{DateTime.Now.Minute}-{DateTime.Now.Second}.mp3";
            MP3Manager.SaveMP3(playbackSamples, freq, chann, samp, path, 128);
        }
        catch (Exception e)
        {
            // Any failure is stored as text for the main thread to report, and nothing is
            // rethrown.
            error = e.ToString();
        }

        // Reached after success or failure alike, so _savePlayback never waits forever on a thrown
        // exception.
        savingPlayback = false;
    }

    public void StartKaraoke(bool withVocals)
    {
        StartCoroutine(_startKaraoke(withVocals));
    }

    /// <summary>
    /// Sets up the song, lyrics and customization, runs the menu transitions and fades the
    /// background music, then starts the track and the microphone.
    /// </summary>
    IEnumerator _startKaraoke(bool vocals)
    {
        yield return new WaitForEndOfFrame();

        Song currentSong = Jukebox.currentFullyLoadedSong;
        RemoteNetworkDiscovery.SetPresence($"Cantando {currentSong.data.artistName} - {currentSong.data.songName}");

        // With no instrumental track, singing alone falls back to a fresh run with vocals, and
        // this run stops.
        if (currentSong.instrumentalTrack == null && !vocals)
        {
            StartKaraoke(true);
            yield break;
        }

        usingVocalsTrack = vocals;

        currentSongLyrics = currentSong.lyrics;

        // Vocal-specific lyrics are used only with the vocals track and only when that list has
        // lines; otherwise the default lyrics apply.
        if (vocals && currentSong.vocalsLyrics.lyrics.Count > 0)
        {
            currentSongLyrics = currentSong.vocalsLyrics;
        }

        // Set song info on screen
        coverDisplay.texture = currentSong.cover;
        songNameDisplay.text = currentSong.data.songName;
        artistNameDisplay.text = currentSong.GetArtists();

        // Set song info on playback UI
        playbackCoverDisplay.texture = currentSong.cover;
        playbackSongNameDisplay.text = currentSong.data.songName;
        playbackArtistNameDisplay.text = currentSong.GetArtists();

        // Play song from the beginning
        currentLyric = -1;
        SetLyricsOnScreen();

        ApplyCustomization();

        // Hide songs menu...
        songsListingMenu.SetTrigger("ToLeft");
        yield return new WaitForSeconds(0.3f);

        // ... and show karaoke menu
        karaokeMenu.SetTrigger("FromRight");

        // At speed 1.5 the fade lasts about 0.67 s, after which the background music is stopped
        // and its clip cleared.
        yield return StartCoroutine(LerpAudioListener(1, 0, 1.5f));

        AudioSourceManager.instrumental.AudioSource().Stop();
        AudioSourceManager.instrumental.AudioSource().clip = null;

        yield return new WaitForSeconds(1.5f);

        // The listener volume was faded to 0, so it is restored before the karaoke track plays.
        AudioListener.volume = 1;

        AudioSourceManager.instrumental.PlaySong(currentSong, vocals);

        // A failed microphone start is ignored, so the karaoke still runs, just without a
        // recording.
        try
        {
            StartMicrophone();
        }
        catch
        {

        }

        // Set last so Update starts counting passedTime only once the track is playing.
        singing = true;
    }

    IEnumerator _songEndPlaybackStart()
    {
        // Clearing both flags stops Update's timing and disables the recording voice commands
        // until playback starts again.
        singing = false;
        playback = false;

        try
        {
            // Ending the recording keeps the clip on microphoneAudioSource, and MicrophonePlayback
            // reuses it below.
            StopMicrophone();
        }
        catch
        {

        }

        AudioSourceManager.instrumental.AudioSource().clip = null;

        yield return new WaitForSeconds(1.5f);

        // Show karaoke menu
        karaokeMenu.SetTrigger("ToLeft");

        yield return new WaitForSeconds(0.3f);

        // ... and show playback menu
        playbackMenu.SetTrigger("FromRight");

        yield return new WaitForSeconds(1);

        try
        {
            MicrophonePlayback();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Leaves the playback screen for the song list, picks new background colours and reselects the
    /// jukebox's currently selected song.
    /// </summary>
    IEnumerator _returnToSongsList()
    {
        singing = false;
        playback = false;
        playbackAudioSource.Stop();

        backgroundColor.SetRandomColors();

        RemoteNetworkDiscovery.SetPresence("En el Menú Principal");

        // Manage karaoke menus
        playbackMenu.SetTrigger("ToLeft");
        yield return new WaitForSeconds(0.3f);
        // ... and show songs menu
        songsListingMenu.SetTrigger("FromRight");

        EmptyLyricsDisplays();
        Jukebox.current.EventSystemSelectSongButton(Jukebox.current.currentSelectedSong);
    }

    // Lerp audiolistener volume animation
    IEnumerator LerpAudioListener(float from, float to, float speed = 1)
    {
        // t grows by deltaTime × speed, so the fade lasts about 1/speed seconds. Mathf.Lerp clamps
        // t, so the final step lands exactly on the target volume even if t passes 1.
        float t = 0;

        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            AudioListener.volume = Mathf.Lerp(from, to, t);

            yield return null;
        }
    }

    /// <summary>
    /// Stays 0 outside singing, because Update resets it then.
    /// </summary>
    public float GetCurrentSongTime()
    {
        return passedTime;
    }

    public Color GetCurrentSongColor()
    {
        return Jukebox.currentFullyLoadedSong.averageColor;
    }

    // Self explanatory
    public void PauseKaraoke()
    {
        // Toggles the pause. Time.timeScale 0 also stops scaled timers, so Update's deltaTime and
        // every WaitForSeconds in the running coroutines freeze until unpaused.
        if (paused)
        {
            paused = false;
            AudioSourceManager.instrumental.AudioSource().UnPause();

            Time.timeScale = 1;

            pauseUI.gameObject.SetActive(false);
        }
        else
        {
            paused = true;
            AudioSourceManager.instrumental.AudioSource().Pause();

            Time.timeScale = 0;

            pauseUI.gameObject.SetActive(true);
        }
    }

    public void StartMicrophone()
    {
        // Records from the first device into a looping clip sized to the song plus 3 s at 44100
        // Hz. A 183.6 s track gives Mathf.RoundToInt(183.6) + 3 = 187 s. With no devices the [0]
        // index throws, and the callers catch that.
        microphoneAudioSource.clip = Microphone.Start(Microphone.devices[0], true, Mathf.RoundToInt(GetCurrentSongLength()) + 3, 44100);
        microphoneAudioSource.loop = true;

        // Wait until the recording has started
        while (Microphone.GetPosition(null) <= 0) { }

        // The loop above waits on the main thread until the device reports a write position above
        // zero, so Play starts on recorded data.
        microphoneAudioSource.Play();
    }

    public void StopMicrophone()
    {
        Microphone.End(Microphone.devices[0]);

        microphoneAudioSource.loop = false;
        microphoneAudioSource.Stop();
    }

    /// <summary>
    /// Returns the vocals clip's length when singing with vocals, and the instrumental clip's
    /// length otherwise.
    /// </summary>
    float GetCurrentSongLength()
    {
        if (usingVocalsTrack)
            return Jukebox.currentFullyLoadedSong.song.length;
        else
            return Jukebox.currentFullyLoadedSong.instrumentalTrack.length;
    }

    /// <summary>
    /// Splitting on the invalid characters and joining the pieces removes them. '/' is invalid on
    /// every platform, so "AC/DC" becomes "ACDC".
    /// </summary>
    public string RemoveInvalidChars(string text)
    {
        return string.Concat(text.Split(System.IO.Path.GetInvalidFileNameChars()));
    }

    /// <summary>
    /// Plain mean of r, g and b over all pixels, with the given alpha. A red and a blue pixel
    /// average to (0.5, 0, 0.5). A texture with no pixels gives 0/0, so NaN components.
    /// </summary>
    public Color AverageColorFromTexture(Texture2D tex, float alpha = 1)
    {
        Color[] texColors = tex.GetPixels();

        int total = texColors.Length;

        float r = 0;
        float g = 0;
        float b = 0;

        for (int i = 0; i < total; i++)
        {
            r += texColors[i].r;
            g += texColors[i].g;
            b += texColors[i].b;
        }

        return new Color(r / total, g / total, b / total, alpha);
    }

    /// <summary>
    /// Reads customization.cbg from the current song's folder to set background media, overlay,
    /// colours and opacities. Without that file, defaults are applied and the background texture
    /// and video are left as they are.
    /// </summary>
    public void ApplyCustomization()
    {
        string songFolder = Jukebox.currentFullyLoadedSong.mainPath;

        if (File.Exists(songFolder + "/customization.cbg"))
        {
            CustomBackground decoded = null;

            // Read the file
            try
            {
                decoded = JsonUtility.FromJson<CustomBackground>(File.ReadAllText(songFolder + "/customization.cbg"));
            }
            catch
            {
                // An unreadable or malformed file leaves every display as it was.
                return;
            }

            // Background (image or video)
            // You can give VIDEOS, JPGS or providing a 'background.txt' that will load a video url.
            if (File.Exists(songFolder + "/background.txt"))
            {
                backgroundVideoPlayer.Stop();

                backgroundVideoPlayer.url = File.ReadAllText(songFolder + "/background.txt");
                // Videos are drawn into the render texture, which the RawImage then shows.
                backgroundDisplay.texture = backgroundRenderTexture;
                backgroundVideoPlayer.Play();
            }
            else if (File.Exists(songFolder + "/background.mp4"))
            {
                backgroundVideoPlayer.Stop();

                backgroundVideoPlayer.url = songFolder + "/background.mp4";
                backgroundDisplay.texture = backgroundRenderTexture;
                backgroundVideoPlayer.Play();
            }
            else if (File.Exists(songFolder + "/background.jpg"))
            {
                backgroundVideoPlayer.Stop();

                // The image loads asynchronously, so the texture is swapped in on a later frame.
                LoadTextureFromPath(songFolder + "/background.jpg", (tex) =>
                {
                    backgroundDisplay.texture = tex;
                });
            }
            else
            {
                backgroundVideoPlayer.Stop();
                backgroundDisplay.texture = null;
            }

            SetOverlayTexture(decoded.overlayIndex);

            // Color Palette
            Color _backgroundColor = Color.white;
            Color _overlayColor = Color.white;

            Color _lyricsColor = Color.white;
            Color _metadataColor = Color.white;

            // The white defaults above are always overwritten through the out parameters, whether
            // parsing succeeds or not.
            ColorUtility.TryParseHtmlString(decoded.backgroundTintColor, out _backgroundColor);
            ColorUtility.TryParseHtmlString(decoded.overlayTintColor, out _overlayColor);

            ColorUtility.TryParseHtmlString(decoded.lyricsColor, out _lyricsColor);
            ColorUtility.TryParseHtmlString(decoded.metadataColor, out _metadataColor);

            // Apply colors
            backgroundDisplay.color = new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, decoded.backgroundOpacity);
            overlayDisplay.color = new Color(_overlayColor.r, _overlayColor.g, _overlayColor.b, decoded.overlayOpacity);

            // Lyric and metadata fields keep their current alpha. Background, overlay and gradient
            // alpha come from the file.
            currentLyricsDisplay.color = new Color(_lyricsColor.r, _lyricsColor.g, _lyricsColor.b, currentLyricsDisplay.color.a);
            currentLyricsGhostDisplay.color = new Color(_lyricsColor.r, _lyricsColor.g, _lyricsColor.b, currentLyricsGhostDisplay.color.a);

            nextLyricsDisplay.color = new Color(_lyricsColor.r, _lyricsColor.g, _lyricsColor.b, nextLyricsDisplay.color.a);
            nextLyricsGhostDisplay.color = new Color(_lyricsColor.r, _lyricsColor.g, _lyricsColor.b, nextLyricsGhostDisplay.color.a);
            nextNextLyricsGhostDisplay.color = new Color(_lyricsColor.r, _lyricsColor.g, _lyricsColor.b, nextNextLyricsGhostDisplay.color.a);

            songNameDisplay.color = new Color(_metadataColor.r, _metadataColor.g, _metadataColor.b, songNameDisplay.color.a);
            artistNameDisplay.color = new Color(_metadataColor.r, _metadataColor.g, _metadataColor.b, artistNameDisplay.color.a);

            // Gradient
            gradientDisplay.color = new Color(gradientDisplay.color.r, gradientDisplay.color.g, gradientDisplay.color.b, decoded.gradientOpacity);
        }
        else
        {
            SetDefaultBackground();
        }
    }

    public void SetDefaultBackground()
    {
        // Overlay 0, full background opacity, 0.1 overlay, 0.5 gradient, and the sentinel
        // "DEFAULT_COLOR" for every colour.
        SetOverlayTexture(0);

        SetBGOpacity(1);
        SetOverlayOpacity(0.1f);
        SetGradientOpacity(0.5f);

        SetBGColor("DEFAULT_COLOR");
        SetOverlayColor("DEFAULT_COLOR");

        SetLyricsColor("DEFAULT_COLOR");
        SetMetadataColor("DEFAULT_COLOR");
    }

    public void SetOverlayTexture(int value)
    {
        // The index is not range-checked; an index outside availableOverlays throws.
        overlayDisplay.sprite = availableOverlays[value];
    }

    public void SetBGOpacity(float opacity)
    {
        backgroundDisplay.color = new Color(backgroundDisplay.color.r, backgroundDisplay.color.g, backgroundDisplay.color.b, opacity);
    }

    public void SetOverlayOpacity(float opacity)
    {
        overlayDisplay.color = new Color(overlayDisplay.color.r, overlayDisplay.color.g, overlayDisplay.color.b, opacity);
    }

    public void SetGradientOpacity(float opacity)
    {
        gradientDisplay.color = new Color(gradientDisplay.color.r, gradientDisplay.color.g, gradientDisplay.color.b, opacity);
    }

    public void SetBGColor(string color)
    {
        // The sentinel "DEFAULT_COLOR" restores the inspector default colour instead of parsing,
        // and the current alpha is kept.
        if (color == "DEFAULT_COLOR")
        {
            backgroundDisplay.color = new Color(backgroundDefaultColor.r, backgroundDefaultColor.g, backgroundDefaultColor.b, backgroundDisplay.color.a);
            return;
        }

        // Accepts codes with or without the leading '#': "ff0000" becomes "#ff0000". Since '#' is
        // always added, a colour name such as "red" becomes "#red" and is rejected.
        if (!color.StartsWith("#"))
        {
            color = "#" + color;
        }

        // An unparsable code shows an error toast and leaves the colour unchanged.
        if (!ColorUtility.TryParseHtmlString(color, out Color _c))
        {
            ToastNotification.Show("Color Inválido. Asegúrate de usar códigos HTML/Hex", ToastNotification.NotificationType.Error);
            return;
        }

        backgroundDisplay.color = new Color(_c.r, _c.g, _c.b, backgroundDisplay.color.a);
    }

    public void SetOverlayColor(string color)
    {
        if (color == "DEFAULT_COLOR")
        {
            // The overlay's default reuses backgroundDefaultColor.
            overlayDisplay.color = new Color(backgroundDefaultColor.r, backgroundDefaultColor.g, backgroundDefaultColor.b, overlayDisplay.color.a);
            return;
        }

        if (!color.StartsWith("#"))
        {
            color = "#" + color;
        }

        if (!ColorUtility.TryParseHtmlString(color, out Color _c))
        {
            ToastNotification.Show("Color Inválido. Asegúrate de usar códigos HTML/Hex", ToastNotification.NotificationType.Error);
            return;
        }

        overlayDisplay.color = new Color(_c.r, _c.g, _c.b, overlayDisplay.color.a);
    }

    public void SetLyricsColor(string color)
    {
        if (color == "DEFAULT_COLOR")
        {
            currentLyricsDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, currentLyricsDisplay.color.a);
            currentLyricsGhostDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, currentLyricsGhostDisplay.color.a);

            nextLyricsDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, nextLyricsDisplay.color.a);
            nextLyricsGhostDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, nextLyricsGhostDisplay.color.a);
            nextNextLyricsGhostDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, nextNextLyricsGhostDisplay.color.a);
            return;
        }

        if (!color.StartsWith("#"))
        {
            color = "#" + color;
        }

        if (!ColorUtility.TryParseHtmlString(color, out Color _c))
        {
            ToastNotification.Show("Color Inválido. Asegúrate de usar códigos HTML/Hex", ToastNotification.NotificationType.Error);
            return;
        }

        currentLyricsDisplay.color = new Color(_c.r, _c.g, _c.b, currentLyricsDisplay.color.a);
        currentLyricsGhostDisplay.color = new Color(_c.r, _c.g, _c.b, currentLyricsGhostDisplay.color.a);

        nextLyricsDisplay.color = new Color(_c.r, _c.g, _c.b, nextLyricsDisplay.color.a);
        nextLyricsGhostDisplay.color = new Color(_c.r, _c.g, _c.b, nextLyricsGhostDisplay.color.a);
        nextNextLyricsGhostDisplay.color = new Color(_c.r, _c.g, _c.b, nextNextLyricsGhostDisplay.color.a);
    }

    public void SetMetadataColor(string color)
    {
        if (color == "DEFAULT_COLOR")
        {
            // The metadata's default reuses lyricsDefaultColor.
            songNameDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, songNameDisplay.color.a);
            artistNameDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, artistNameDisplay.color.a);
            return;
        }

        if (!color.StartsWith("#"))
        {
            color = "#" + color;
        }

        if (!ColorUtility.TryParseHtmlString(color, out Color _c))
        {
            ToastNotification.Show("Color Inválido. Asegúrate de usar códigos HTML/Hex", ToastNotification.NotificationType.Error);
            return;
        }

        songNameDisplay.color = new Color(_c.r, _c.g, _c.b, songNameDisplay.color.a);
        artistNameDisplay.color = new Color(_c.r, _c.g, _c.b, artistNameDisplay.color.a);
    }

    public void LoadTextureFromPath(string path, Action<Texture2D> callback)
    {
        IEnumerator load()
        {
            WWW www = new WWW("file://" + path);

            yield return www;

            callback(www.texture);
        }

        StartCoroutine(load());
    }
    #endregion

    #region Tab Management
    public void SelectCurrentTabButton()
    {
        if (EventSystem.current == null)
        {
            Debug.LogError("[SETTINGS] 'EventSystem.current' is null.");
            return;
        }
    }

    public void SelectCurrentTabFirstSelection()
    {
        if (EventSystem.current == null)
        {
            Debug.LogError("[SETTINGS] 'EventSystem.current' is null.");
            return;
        }
    }

    public void EnterTab()
    {
        onTabSubmit?.Invoke();
    }

    public void EnableTabs()
    {
        onEnableTabs?.Invoke();
    }

    /// <summary>
    /// Clears the current-tab state on every tab button and hides every section holder.
    /// </summary>
    public void CloseAllTabs(bool useAnimation)
    {
        // Close all tab holders.
        foreach (TabSection section in sections)
        {
            section.tabButton.animator.SetBool("CurrentTab", false);
            section.tabButton.animator.SetTrigger("Normal");

            if (useAnimation)
            {
                section.holder.SetActive(false);
            }
            else
            {
                section.holder.gameObject.SetActive(false);
            }
        }
    }

    // Open a tab either with or without the animation.
    public void OpenTab(string tabName, bool useFirstSelected)
    {
        // Forces an Input System update before the tab switch.
        UnityEngine.InputSystem.InputSystem.Update();

        if (!tabs.ContainsKey(tabName))
        {
            Debug.LogError($"No tab section called {tabName} was found.");
            return;
        }

        // Reopening the tab that is already open does nothing, which also skips the first-selected
        // button.
        if (tabName == currentSection)
            return;

        // Errors while switching holders or animators are swallowed, but currentSection is still
        // updated below.
        try
        {
            // Close all tabs. Open the needed section and its tab button.
            CloseAllTabs(true);
            tabs[tabName].holder.SetActive(true);

            tabs[tabName].tabButton.animator.SetBool("CurrentTab", true);
            tabs[tabName].tabButton.animator.SetTrigger("Selected");
        }
        catch
        {

        }

        if (useFirstSelected && EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(tabs[tabName].firstSelectedButton);
        }

        currentSection = tabName;
    }

    public void OpenTabForUI(string tabName)
    {
        OpenTab(tabName, false);
    }

    /// <summary>
    /// Moves only when the current tab's previousSection names an existing tab; otherwise the call
    /// does nothing. NavigateRight does the same with nextSection.
    /// </summary>
    public void NavigateLeft()
    {
        if (!tabs.ContainsKey(tabs[currentSection].previousSection)) { return; }
        OpenTab(tabs[currentSection].previousSection, true);
    }

    public void NavigateRight()
    {
        if (!tabs.ContainsKey(tabs[currentSection].nextSection)) { return; }
        OpenTab(tabs[currentSection].nextSection, true);
    }

    /// <summary>
    /// Resets to the first section without going through OpenTab, so the next enable shows
    /// sections[0] as the current tab.
    /// </summary>
    private void OnDisable()
    {
        //Reset tabs.
        CloseAllTabs(false);

        currentSection = sections[0].sectionName;
        sections[0].holder.gameObject.SetActive(true);
        sections[0].tabButton.animator.SetBool("CurrentTab", true);
    }
    #endregion
}
