using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class DesktopTests : EngineTest
{
    /// <summary>
    /// Finds every SongButton object, in no order that the tests rely on.
    /// </summary>
    private static SongButton[] Buttons() => Object.FindObjectsOfType<SongButton>();

    /// <summary>
    /// Reads each button's private name label and sorts the names, so comparisons do not depend on
    /// the order in which objects are found.
    /// </summary>
    private static string[] Names(SongButton[] buttons) => buttons.Select(b => Get<TMP_Text>(b, "songNameDisplay").text).OrderBy(n => n).ToArray();

    /// <summary>
    /// Leaves the karaoke running on a single three-second song with two lyric lines. The default
    /// command is the spoken phrase that starts singing with the artist. Waiting on the private
    /// singing flag means callers can pause or sync at once.
    /// </summary>
    private static MainMenu Sing(string command = "Cantar con Artista", int seconds = 3)
    {
        MakeSong("Ana", "Luna", Color.white, seconds, TwoLines);
        MainMenu menu = Desktop();
        menu.StartGame();
        Type(command);
        Until(() => Get<bool>(menu, "singing"));
        return menu;
    }

    [Fact]
    public void TheSplashTimesOutIntoTheKaraokeThroughATransition()
    {
        StandIn.LoadScene("Splash");
        // After 20 frames the progress bar is expected at a third full, to two decimals.
        Step(20);
        Assert.Equal(1 / 3f, Find<Image>("Progress").fillAmount, 2);
        Step(100);
        string printed = Printed();
        int at = 0;
        // Each search starts at the previous match, so these lines must appear in this order. A
        // missing line makes the index -1, and the assertion fails naming that line.
        foreach (string line in new[] { "Transition: plays Appear", "Screen Transitions: plays once Screen Transition\n", "Screen Transitions: plays once Finger Snap",
            "Version: \"v1.0\"", "Transition: plays Disappear", "Screen Transitions: plays once Screen Transition - Open", "Transition: hidden" })
        {
            at = printed.IndexOf(line, at);
            Assert.True(at >= 0, line);
        }
        // Splitting on a phrase gives one more part than it has occurrences, so the Appear
        // animation played exactly once.
        Assert.Equal(1, printed.Split("plays Appear").Length - 1);
        // The true argument includes inactive objects, so no timeout object survives the
        // transition even disabled.
        Assert.Empty(Object.FindObjectsOfType<TimeoutEvent>(true));
        Assert.Equal("Karaoke", MainMenu.current.gameObject.scene.name);
    }

    [Fact]
    public void TheFirstStartAsksForTheSongsFolderAndLaterStartsReuseIt()
    {
        StandIn.LoadScene("Karaoke");
        Step(2);
        Assert.Contains("Selecciona un lugar para guardar y cargar canciones:", Printed());
        // The dialog was closed without a folder, so it asks again.
        StandIn.TypeLine(SongsFolder);
        Step(2);
        Assert.Contains("Selecciona un lugar para guardar y cargar canciones:", Printed());
        Assert.True(File.Exists(ProfilesManager.profilesSaveDataPath));

        // After the restart, the saved folder is reused without asking, so no prompt is printed.
        Restart();
        StandIn.LoadScene("Karaoke");
        Step(2);
        Assert.DoesNotContain("Selecciona", Printed());
        Assert.Equal(SongsFolder, MainMenu.songsFolder);
    }

    [Fact]
    public void TheDesktopListsTheSongsSelectsThemAndSingsTheLyricsOnTime()
    {
        MakeSong("Ana", "Luna", new Color(1, 0, 0), 2, TwoLines);
        MakeSong("Beto", "Sol", new Color(0, 0, 1), 3, TwoLines);
        MainMenu menu = Desktop();
        Step(25);
        // The info gradient takes its tint from the average colour of the background song; here
        // that is red for Luna or zero red for Sol.
        Assert.Equal(Jukebox.currentFullyLoadedSong.averageColor.r, Find<Image>("Info Gradient").color.r, 2);
        SongButton[] buttons = Buttons();
        Assert.Equal("2 canciones", Text("Songs Count"));
        Assert.Equal(new[] { "Luna", "Sol" }, Names(buttons));
        Assert.All(buttons, b => Assert.Equal(SongButton.SongState.Loaded, b.CurrentState));
        Assert.Contains("Sol de Beto", Jukebox.current.speechRecognition.keywords);
        string background = Jukebox.currentFullyLoadedSong.data.songName;
        Assert.Contains("Music: plays song", Printed());

        menu.StartGame();
        Assert.Equal(background, Text("Info Song Name"));
        // Picks the song that is not in the background, so selecting it visibly changes the info
        // panel.
        string other = background == "Luna" ? "Sol" : "Luna";
        Type(other);
        Until(() => Text("Info Song Name") == other);
        Assert.Equal("BPM: 98", Text("Info BPM"));
        Assert.Equal((other == "Sol" ? "Beto" : "Ana") + ", Coro", Text("Info Artists"));
        // The first song scrolls the list to the top (1); any other scrolls it to the bottom (0).
        Assert.Equal(Jukebox.current.GetSongIndexByName(other) == 0 ? 1 : 0, Find<ScrollRect>("Songs Scroll").verticalNormalizedPosition);
        SongButton hidden = buttons.First(b => b.CurrentSong != Jukebox.current.currentSelectedSong);
        // Moves one cover far off screen; after the frames that follow, only the visible button
        // keeps a cover texture.
        Get<RawImage>(hidden, "coverDisplay").rectTransform.position = new Vector3(-5000, 0);
        Step(25);
        Assert.NotNull(Get<RawImage>(buttons.Single(b => b != hidden), "coverDisplay").texture);
        Assert.Null(Get<RawImage>(hidden, "coverDisplay").texture);

        Type("Cantar con Artista");
        Until(() => Text("Current Lyric") == "Uno");
        // The first line should show at about 0.8 s of song time; the range allows a frame of
        // slack.
        Assert.InRange(menu.GetCurrentSongTime(), 0.75f, 0.85f);
        Until(() => Text("Current Lyric") == "Dos <alpha=#99>(eco)<alpha=#FF>");
        Assert.InRange(menu.GetCurrentSongTime(), 1.45f, 1.55f);
        Printed();
        // Escape is a key name, so it is pressed on the next frame; the playback menu and
        // recording playback then follow.
        Type("Escape");
        UntilPrinted("Playback Menu: trigger FromRight");
        UntilPrinted("Recording Playback: plays");
        Type("Descartar Grabación");
        UntilPrinted("Songs Menu: trigger FromRight");
    }

    [Fact]
    public void CustomizationFileSetsTheKaraokesBackgroundOverlayAndColours()
    {
        string folder = MakeSong("Ana", "Luna", Color.white);
        // With overlayIndex 2, the third overlay sprite is expected. Each hex tint takes its alpha
        // from the matching opacity, for example #FF0000 with 0.8 gives (1, 0, 0, 0.8).
        File.WriteAllText(folder + "/customization.cbg", "{\"backgroundOpacity\":0.8,\"overlayOpacity\":0.3,\"gradientOpacity\":0.6,\"overlayIndex\":2," +
            "\"backgroundTintColor\":\"#FF0000\",\"overlayTintColor\":\"#00FF00\",\"lyricsColor\":\"#0000FF\",\"metadataColor\":\"#FFFF00\"}");
        File.WriteAllText(folder + "/background.txt", "https://ejemplo.com/fondo.mp4");
        MainMenu menu = Sing();
        RawImage background = Find<RawImage>("Karaoke Background");
        Image overlay = Find<Image>("Karaoke Overlay");
        Assert.Equal("https://ejemplo.com/fondo.mp4", Find<UnityEngine.Video.VideoPlayer>("Background Video").url);
        Assert.Equal("Background Video Texture", background.texture.name);
        Assert.Equal(new Color(1, 0, 0, 0.8f), background.color);
        Assert.Equal(new Color(0, 1, 0, 0.3f), overlay.color);
        Assert.Equal("Overlay 3", overlay.sprite.name);
        Assert.Equal(0.6f, Find<Image>("Karaoke Gradient").color.a);
        Assert.Equal(new Color(0, 0, 1), Find<TMP_Text>("Next Next Lyric Ghost").color);
        Assert.Equal(new Color(1, 1, 0), Find<TMP_Text>("Karaoke Song Name").color);

        // Swapping the video link for an image copied from the 8-pixel-wide cover should show that
        // image and stop the video.
        File.Delete(folder + "/background.txt");
        File.Copy(folder + "/cover.jpg", folder + "/background.jpg");
        menu.ApplyCustomization();
        Step();
        Assert.Equal(8, ((Texture2D)background.texture).width);
        Assert.False(Find<UnityEngine.Video.VideoPlayer>("Background Video").isPlaying);
        // Without the customization file, the overlay and text colours return to their first
        // overlay and white.
        File.Delete(folder + "/customization.cbg");
        menu.ApplyCustomization();
        Assert.Equal("Overlay 1", overlay.sprite.name);
        Assert.Equal(Color.white, Find<TMP_Text>("Next Next Lyric Ghost").color);
    }

    /// <summary>
    /// Sets up two good songs and one folder with unreadable data.json. The corrupt-song dialog
    /// names the folder, and loading stays unfinished after 10 frames, so each caller must resolve
    /// the dialog. Returns the broken folder's path.
    /// </summary>
    private string StartWithABrokenSong()
    {
        MakeSong("Ana", "Luna", Color.white);
        MakeSong("Beto", "Sol", Color.white);
        string broken = Directory.CreateDirectory(Path.Combine(SongsFolder, "Zeta - Rota")).FullName;
        File.WriteAllText(broken + "/data.json", "{ roto");
        JSONPlayerPrefs.SetString("SongsFolder", SongsFolder);
        StandIn.LoadScene("Karaoke");
        Until(() => Shown("Corrupt Song Window"));
        Assert.Equal("Zeta - Rota", Text("Corrupt Song Name"));
        Assert.Equal("No es posible leer el archivo 'data.json'", Text("Corrupt Song Error"));
        Step(10);
        Assert.False(Jukebox.isReady);
        return broken;
    }

    private static void AssertTwoSongsLoad()
    {
        // Each button's label must match the song at its index, so skipping or deleting the broken
        // song must not shift buttons onto the wrong songs.
        Until(() => Jukebox.currentFullyLoadedSong != null);
        Assert.False(Shown("Corrupt Song Window"));
        Assert.Equal("2 canciones", Text("Songs Count"));
        Assert.All(Buttons(), b => Assert.Equal(Get<TMP_Text>(b, "songNameDisplay").text, Jukebox.current.availableSongs[b.CurrentSong].data.songName));
    }

    [Fact]
    public void SkippingACorruptSongLetsTheOthersLoad()
    {
        StartWithABrokenSong();
        Jukebox.current.SkipCorruptSong();
        AssertTwoSongsLoad();
    }

    [Fact]
    public void ReloadingACorruptSongReopensTheDialogAndDeletingItRemovesItsFolder()
    {
        string broken = StartWithABrokenSong();
        Jukebox.current.ReloadCorruptSong();
        // Reloading reads the same broken file, so the dialog comes back within a few frames.
        Step(3);
        Assert.True(Shown("Corrupt Song Window"));
        Jukebox.current.DeleteCorruptSongFolder();
        Assert.False(Directory.Exists(broken));
        Assert.Contains("Toast Text: \"Canción ELIMINADA\"", Printed());
        AssertTwoSongsLoad();
    }

    [Fact]
    public void ASongWithoutCoverFailsAloneAndTheOthersStillLoadAndSing()
    {
        File.Delete(MakeSong("Sin Portada", "Gris", Color.white) + "/cover.jpg");
        JSONPlayerPrefs.SetString("SongsFolder", SongsFolder);
        StandIn.LoadScene("Karaoke");
        MainMenu menu = MainMenu.current;
        // Verano and Luna come after the background song's random draw, so the draw falls on Gris and fails.
        Until(() => Buttons().Length == 1 && Buttons()[0].CurrentState == SongButton.SongState.Loaded);
        // Songs added after the first load appear only after RefreshAvailableSongs.
        MakeSong("Banda Sol", "Verano", Color.white);
        MakeSong("Ana Torres", "Luna", Color.white, 3, TwoLines);
        Jukebox.current.RefreshAvailableSongs();
        Until(() => Buttons().Length == 3 && Buttons().All(b => b.CurrentState == SongButton.SongState.Loaded));
        menu.StartGame();
        Type("Gris");
        // Gris fails only when selected. Luna can still be selected and sung, and the two other
        // songs stay loaded.
        Until(() => Buttons().Single(b => Get<TMP_Text>(b, "songNameDisplay").text == "Gris").CurrentState == SongButton.SongState.Error);
        Type("Luna");
        Until(() => Text("Info Song Name") == "Luna");
        Type("Cantar con Artista");
        Until(() => Text("Current Lyric") == "Uno");
        Assert.Equal(2, Buttons().Count(b => b.CurrentState == SongButton.SongState.Loaded));
    }

    [Fact]
    public void ASongWithoutLyricsIsSungWithEmptyLyrics()
    {
        MakeSong("Ana", "Luna", Color.white);
        MainMenu menu = Desktop();
        menu.StartGame();
        // Starts the karaoke directly, bypassing voice commands; the song has no lyric file.
        menu.StartKaraoke(false);
        Until(() => Get<bool>(menu, "singing"));
        Step(20);
        Assert.Empty(Jukebox.currentFullyLoadedSong.lyrics.lyrics);
        Assert.Equal("", Text("Current Lyric"));
        string printed = Printed();
        Assert.Contains("Music: plays instrumental", printed);
        // Singing with no lyrics should print no exception at all.
        Assert.DoesNotContain("Exception", printed);
    }

    [Fact]
    public void SearchFiltersTheButtonsBySongOrArtistAndTheVoiceSelectsTheBar()
    {
        MakeSong("Ana", "Luna", Color.white);
        MakeSong("Beto", "Sol", Color.white);
        Desktop().StartGame();
        // Uses the "Name=text" form, which fills the input field on the object of that name.
        // Matching ignores case and also checks the artist, so BETO finds Sol.
        Type("Search Bar=lu");
        Assert.Equal(new[] { "Luna" }, Names(Buttons()));
        Type("Search Bar=BETO");
        Assert.Equal(new[] { "Sol" }, Names(Buttons()));
        Type("Search Bar=");
        Assert.Equal(2, Buttons().Length);
        // A search that hides a button while it loads: shown again, it finishes its load.
        MakeSong("Caro", "Mar", Color.white);
        Jukebox.current.RefreshAvailableSongs();
        // The third song is hidden by a search while its button is still loading, then shown
        // again; it must still reach Loaded, giving three in all.
        Until(() => Buttons().Any(b => b.CurrentSong == 2 && b.CurrentState == SongButton.SongState.Loading));
        Jukebox.current.SearchSong("Ningun");
        Step();
        Jukebox.current.SearchSong("");
        Until(() => Buttons().Count(b => b.CurrentState == SongButton.SongState.Loaded) == 3);
        // This voice phrase should focus the search bar and print that it is typing.
        Type("Buscar Canción");
        Assert.Equal("Search Bar", EventSystem.current.currentSelectedGameObject.name);
        Assert.Contains("Search Bar: typing", Printed());
    }

    [Fact]
    public void VoiceCommandsSelectSongsOnceStartedAndRefuseSoloWithoutInstrumental()
    {
        MakeSong("Ana", "Luna", Color.white, 2, null, false);
        MakeSong("Beto", "Sol", Color.white);
        MainMenu menu = Desktop();
        Type("Aleatorio");
        // Before StartGame, a voice command selects nothing.
        Assert.DoesNotContain("selected", Printed());
        menu.StartGame();
        string background = Text("Info Song Name");
        Type("Aleatorio");
        // Aleatorio must pick a song other than the background one.
        Until(() => Text("Info Song Name") != background);
        Type("Ana");
        Until(() => Text("Info Song Name") == "Luna");
        Printed();
        // Luna is the song made with false as its last argument, and singing solo on it is refused
        // with a toast; 60 frames later, nothing is being sung.
        Type("Cantar Solo");
        Assert.Contains("Toast Text: \"No hay versión instrumental.\"", Printed());
        Step(60);
        Assert.False(Get<bool>(menu, "singing"));
    }

    [Fact]
    public void PausingFreezesTheKaraokeUntilContinuar()
    {
        MainMenu menu = Sing();
        menu.PauseKaraoke();
        float time = menu.GetCurrentSongTime();
        Step(10);
        // Pausing sets the time scale to 0, so song time stays put across frames until Continuar
        // restores 1.
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown("Pause"));
        Assert.Equal(time, menu.GetCurrentSongTime());
        Assert.Contains("Music: pauses", Printed());
        Type("Continuar");
        Step(5);
        Assert.Equal(1, Time.timeScale);
        Assert.False(Shown("Pause"));
        Assert.True(menu.GetCurrentSongTime() > time);
        Assert.Contains("Music: resumes", Printed());
    }

    [Fact]
    public void AbandonarKaraokeFadesOutAndQuits()
    {
        MakeSong("Ana", "Luna", Color.white);
        Desktop().StartGame();
        Type("Abandonar Karaoke");
        Assert.Contains("Songs Menu: trigger FadeOut", Printed());
        Step(10);
        // After 10 frames of the fade, the volume is expected about halfway; it reaches 0 by the
        // time Application.Quit is printed.
        Assert.InRange(AudioListener.volume, 0.3f, 0.7f);
        UntilPrinted("Application.Quit");
        Assert.Equal(0, AudioListener.volume);
    }

    [Fact]
    public void LyricsSyncRecordsTheSpacePressesAndSavesThem()
    {
        Scenes.manualControl = true;
        // Lines without timings are written where LyricsSync reads them.
        File.WriteAllText(Application.persistentDataPath + "/lyrics.json", "{\"lyrics\":[{\"lyric\":\"Uno\"},{\"lyric\":\"Dos\"}]}");
        MainMenu menu = Sing();
        LyricsSync sync = Object.FindObjectsOfType<LyricsSync>()[0];
        sync._load();
        Step(10);
        Type("Space");
        // A key press lands on the next frame, so one step is needed before reading the time of
        // the press.
        Step();
        float first = menu.GetCurrentSongTime();
        Step(10);
        Assert.Equal("Uno", Text("Current Lyric"));
        Type("Space");
        Step();
        float second = menu.GetCurrentSongTime();
        sync._save();

        LyricsHolder saved = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(Application.persistentDataPath + "/lyrics.json"));
        // Each press ends the current line and starts the next, so the second press is both line
        // one's hide time and line two's show time.
        Assert.Equal(first, saved.lyrics[0].showAt, 4);
        Assert.Equal(second, saved.lyrics[0].hideAt, 4);
        Assert.Equal(second, saved.lyrics[1].showAt, 4);
    }

    [Fact]
    public void JukeboxLooksSongsUpAndReloadsLyrics()
    {
        MakeSong("Ana", "Luna", Color.white);
        string folder = MakeSong("Beto", "Sol", Color.white, 2, TwoLines);
        // Renaming the folder with " (copia)" is expected to put that song's button in Error with
        // its warning icon shown.
        Directory.Move(MakeSong("Carla", "Mar", Color.white), SongsFolder + "/Carla - Mar (copia)");
        Desktop();
        SongButton misnamed = Buttons().Single(b => Get<TMP_Text>(b, "songNameDisplay").text == "Mar");
        Assert.Equal(SongButton.SongState.Error, misnamed.CurrentState);
        Assert.True(Get<GameObject>(misnamed, "warningIcon").activeSelf);
        Jukebox jukebox = Jukebox.current;
        int sol = jukebox.GetSongIndexByName("Sol");
        Assert.Equal("Beto", jukebox.GetSongByName("Sol").data.artistName);
        Assert.Null(jukebox.GetSongByName("Río"));
        // A name plus artists, as spoken ("Sol de Beto"), finds the song; a wrong artist gives -1.
        Assert.Equal(sol, jukebox.GetSongIndexByName("Sol de Beto", "Beto y Ana"));
        Assert.Equal(-1, jukebox.GetSongIndexByName("Sol", "Ana"));
        // Basic data must match on album too; a different album gives -1.
        Assert.Equal(sol, jukebox.GetSongIndexByBasicData(new SongBasicData { songName = "Sol", artistName = "Beto", albumName = "Álbum Sol" }));
        Assert.Equal(-1, jukebox.GetSongIndexByBasicData(new SongBasicData { songName = "Sol", artistName = "Beto", albumName = "Otro" }));
        Assert.Equal(sol, jukebox.GetSongIndexFromVoiceCommand("Sol de Beto"));
        jukebox.ResetRandomSongs();
        // After a reset, three draws over three songs return each index exactly once.
        Assert.Equal(new[] { 0, 1, 2 }, new[] { jukebox.GetRandomSongIndex(), jukebox.GetRandomSongIndex(), jukebox.GetRandomSongIndex() }.OrderBy(i => i));
        Assert.Contains(jukebox.GetRandomSong(), jukebox.availableSongs);
        Assert.Equal("Beto, Coro", jukebox.availableSongs[sol].GetArtists());
        // A song with an empty extra-artists field lists only its main artist.
        Assert.Equal("Ana", new Song { data = new SongData("Luna", "", "", "Ana", 1, "", "", "", 1) }.GetArtists());

        File.Delete(folder + "/lyrics.json");
        jukebox.ReloadLyrics(sol);
        // Without a lyric file, reloading leaves both the lyrics and the vocals lyrics empty
        // rather than failing.
        Assert.Empty(jukebox.availableSongs[sol].lyrics.lyrics);
        Assert.Empty(jukebox.availableSongs[sol].vocalsLyrics.lyrics);
        File.WriteAllText(folder + "/vocals lyrics.json", TwoLines);
        jukebox.ReloadLyrics(sol);
        Assert.Equal(2, jukebox.availableSongs[sol].vocalsLyrics.lyrics.Count);

        Song loaded = Jukebox.currentFullyLoadedSong;
        // The cover is still alive right after Dispose and gone after the next frame, as with
        // Unity's deferred Destroy.
        loaded.Dispose();
        Assert.True(loaded.cover);
        Step();
        Assert.False(loaded.cover);
    }
}
