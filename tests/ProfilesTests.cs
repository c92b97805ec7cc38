/*
 * Checks the two persistence layers. JSONPlayerPrefs keeps values across a reload of its cache
 * only once Save has written PlayerPrefs.json. ProfilesManager creates, scores, saves, reloads and
 * deletes user profiles that are looked up either by index or by username, password and email.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ProfilesTests : EngineTest
{
    [Fact]
    public void JSONPlayerPrefsReadsBackWhatWasSaved()
    {
        // SongsFolder is written twice so the read-back shows that the last value wins.
        JSONPlayerPrefs.SetString("SongsFolder", "/música");
        JSONPlayerPrefs.SetBool("RemoteInit", true);
        JSONPlayerPrefs.SetString("SongsFolder", "/canciones");
        JSONPlayerPrefs.Save();
        JSONPlayerPrefs.SetString("Unsaved", "x");
        // Nulling the private preferences cache makes the next Get reload from the saved JSON, so
        // the key set after Save reads back empty.
        SetStatic(typeof(JSONPlayerPrefs), "preferences", null);

        Assert.Equal("/canciones", JSONPlayerPrefs.GetString("SongsFolder"));
        Assert.True(JSONPlayerPrefs.GetBool("RemoteInit"));
        Assert.Equal("", JSONPlayerPrefs.GetString("Unsaved"));
        // A missing key returns the given default, or an empty string or false when none is given.
        Assert.Equal("sala", JSONPlayerPrefs.GetString("DesktopRoomName", "sala"));
        Assert.False(JSONPlayerPrefs.GetBool("Missing"));
        Assert.True(File.Exists(Application.persistentDataPath + "/PlayerPrefs.json"));
    }

    [Fact]
    public void ProfilesManagerCreatesSavesLoadsScoresAndDeletes()
    {
        // Before anything has been saved, LoadProfiles returns false.
        Assert.False(ProfilesManager.LoadProfiles());
        Assert.True(ProfilesManager.CreateProfile(1, "ana", "clave", "ana@correo.com"));
        // The same credentials are refused even when a different index is passed.
        Assert.False(ProfilesManager.CreateProfile(2, "ana", "clave", "ana@correo.com"));
        Assert.True(ProfilesManager.CreateProfile(0, "beto", "clave", "beto@correo.com"));
        ProfilesManager.AddUserScore("beto", "clave", "beto@correo.com", 30);
        // Index 1 here is beto's position, so the 30 and the 12 add up to the 42 asserted below.
        ProfilesManager.AddUserScore(1, 12);
        ProfilesManager.GetUserProfile(0).favoriteSongs.Add(new SongBasicData { songName = "Luna", artistName = "Ana" });
        ProfilesManager.SaveProfiles();
        // The deletion is never saved, so the LoadProfiles below restores ana from the file
        // written just before it.
        Assert.True(ProfilesManager.DeleteProfile("ana", "clave", "ana@correo.com"));
        Assert.False(ProfilesManager.DeleteProfile("ana", "clave", "ana@correo.com"));

        Assert.True(ProfilesManager.LoadProfiles());
        // The first argument of CreateProfile is not the list position: beto, created with 0, is
        // found at 1.
        Assert.Equal(1, ProfilesManager.GetUserProfileIndex("beto", "clave", "beto@correo.com"));
        Assert.True(ProfilesManager.UserProfileExists("ana", "clave", "ana@correo.com"));
        UserProfile beto = ProfilesManager.GetUserProfile("beto", "clave", "beto@correo.com");
        Assert.Equal(42, beto.score);
        // The unique ID is a hash sign followed by four digits.
        Assert.Matches("^#[0-9]{4}$", beto.uniqueID);
        Assert.Equal(System.DateTime.Now.Year, beto.creationDate.year);
        Assert.Equal("Luna", ProfilesManager.GetUserProfile(0).favoriteSongs[0].songName);
        Assert.Empty(beto.playlists);
        Assert.Equal(-1, ProfilesManager.GetUserProfileIndex("nadie", "", ""));
    }
}
