/*
 * Exercises song loading and karaoke recording end to end through Jukebox and MainMenu. Songs are
 * built on disk with MakeSong and the desktop scene is brought up with Desktop. Asynchronous work
 * is driven forward by Step and Until until a callback fires or a printed line appears. The tests
 * check the decoded cover, average colour, clips and lyrics, the error returned when the cover
 * file is gone, and that a finished karaoke recording is written as an MP3 whose decoded length
 * matches the recorded clip.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class MediaTests : EngineTest
{
    /// <summary>
    /// Turns the callback-based LoadSongFromPath into a blocking call returning the song and error
    /// pair; completion is marked by the flag rather than by result, since a failed load can hand
    /// back a null song.
    /// </summary>
    private static (Song song, string error) Load(string folder)
    {
        (Song, string) result = default;
        bool done = false;
        Jukebox.LoadSongFromPath(folder, (s, e) => { result = (s, e); done = true; }, true);
        Until(() => done);
        return result;
    }

    [Fact]
    public void FullLoadGivesTheCoversAverageColourTheTracksAndTheLyrics()
    {
        // A second album gives GetSongCover a different entry, Sol, to request after the
        // overlapping loads below.
        MakeSong("Beto", "Sol", Color.white);
        // The colour 0.8, 0.2, 0.4 must come back as the average colour within 0.02 per channel;
        // the song clip is expected at 2 to 2.15 seconds, the instrumental at 3 to 3.15, both at
        // 22050 Hz.
        string folder = MakeSong("Ana", "Luna", new Color(0.8f, 0.2f, 0.4f), 2, TwoLines);
        Desktop();
        (Song song, string error) = Load(folder);

        Assert.Equal("", error);
        Assert.Same(song, Jukebox.currentFullyLoadedSong);
        Assert.Equal(8, song.cover.width);
        Assert.InRange(song.averageColor.r, 0.78f, 0.82f);
        Assert.InRange(song.averageColor.g, 0.18f, 0.22f);
        Assert.InRange(song.averageColor.b, 0.38f, 0.42f);
        Assert.InRange(song.song.length, 2f, 2.15f);
        Assert.InRange(song.instrumentalTrack.length, 3f, 3.15f);
        Assert.Equal(22050, song.song.frequency);
        Assert.Equal(new[] { "Uno", "Dos (eco)" }, song.lyrics.lyrics.Select(l => l.lyric));
        Assert.Same(song.lyrics, song.vocalsLyrics);

        // A cover load and a full load of one album at once: both finish, and later cover loads still run.
        Texture2D cover = null, later = null;
        // Emptying the private cover cache makes GetSongCover read from disk, so its load overlaps
        // the second full load of the same folder.
        SetStatic(typeof(Jukebox), "cachedCovers", new Dictionary<string, Texture2D>());
        Jukebox.current.GetSongCover(Jukebox.current.GetSongIndexByName("Luna"), c => cover = c);
        // One Step starts the cover load before the full load begins, so both are in flight at
        // once.
        Step();
        Assert.NotNull(Load(folder).song);
        Until(() => cover != null);
        // A cover request made after both finish must still complete, showing the overlap left
        // later cover loads able to run.
        Jukebox.current.GetSongCover(Jukebox.current.GetSongIndexByName("Sol"), c => later = c);
        Until(() => later != null);
    }

    [Fact]
    public void FullLoadOfAFolderWithoutCoverFails()
    {
        string folder = MakeSong("Ana", "Luna", Color.white);
        Desktop();
        // The cover is deleted after Desktop has run and the cache is cleared, so the full load
        // can find the cover neither on disk nor in memory.
        File.Delete(folder + "/cover.jpg");
        SetStatic(typeof(Jukebox), "cachedCovers", new Dictionary<string, Texture2D>());

        Assert.Equal((null, "No se pudo abrir la portada (.PNG) de la canción. Archivo corrupto o inexistente."), Load(folder));
    }

    [Fact]
    public void TheRecordingOfAKaraokeSungToItsEndIsSavedAsMp3()
    {
        MakeSong("Ana", "Luna", Color.white, 2, TwoLines);
        MainMenu menu = Desktop();
        menu.StartGame();
        Type("Cantar con Artista");
        Until(() => Find<AudioSource>("Recording Playback").isPlaying);
        AudioClip recording = Find<AudioSource>("Recording Playback").clip;
        // 5 * 44100 = 220500 samples, that is five seconds at 44100 Hz.
        Assert.Equal(5 * 44100, recording.samples);

        menu.SaveMicrophonePlayback();
        Assert.Matches(@"^Música/Grabaciones Karaoke/Luna - [0-9_-]+\.mp3$", Text("Recording Path"));
        // Output read so far is discarded so the wait below matches a trigger printed after the
        // save.
        Printed();
        // The wait also covers background threads, so the encoded file is complete before the
        // folder is listed.
        Until(() => Printed().Contains("Songs Menu: trigger FromRight"), waitForThreads: true);
        // Single requires exactly one recording in Home/Music/Grabaciones Karaoke, the folder
        // behind the Música path shown in Recording Path.
        string saved = Directory.GetFiles(Path.Combine(Home, "Music", "Grabaciones Karaoke")).Single();
        UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + saved, AudioType.MPEG);
        request.SendWebRequest();
        AudioClip decoded = ((DownloadHandlerAudioClip)request.downloadHandler).audioClip;
        // The decoded MP3 may be at most 0.1 s longer than the recorded clip, never shorter.
        Assert.InRange(decoded.length, recording.length, recording.length + 0.1f);
        Assert.False(Shown("Saving Recording"));

        // A recording that can't be written is told, not shown as saved.
        Directory.Delete(Path.GetDirectoryName(saved), true);
        // A plain file now stands where the recordings folder was, so the save cannot write there
        // and the error toast is expected instead.
        File.WriteAllText(Path.GetDirectoryName(saved), "");
        Type("Cantar con Artista");
        Until(() => Find<AudioSource>("Recording Playback").isPlaying);
        menu.SaveMicrophonePlayback();
        UntilPrinted("Toast Text: \"No se pudo guardar la grabación\"", true);
    }
}
