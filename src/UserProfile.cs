/*
 * A serializable record of one local user, holding level, score, play time, creation date,
 * playlists and favourite songs, and stored inside ProfilesManager's JSON. The constructor copies
 * the credentials it is given, resets the counters, stamps the current date and draws a tag made
 * of # and four digits. HashPassword produces the string RemoteControl stores in the password
 * field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UserProfile
{
    public int picture;
    public string username;
    public string password;
    public string email;
    public string uniqueID;

    public int level = 0;
    public int score = 0;
    public float playTime = 0;
    public IxsatecDate creationDate;
    
    public List<Playlist> playlists = new List<Playlist>();
    public List<SongBasicData> favoriteSongs = new List<SongBasicData>();

    public UserProfile(int picture, string username, string password, string email)
    {
        // Reseeds Unity's shared random generator from the current millisecond (0 to 999), which
        // also changes later Random results elsewhere.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        
        this.picture = picture;
        this.username = username;
        this.password = password;
        this.email = email;
        
        // Each Range call gives 0 to 9, so the tag looks like "#0427". It is not checked against
        // other profiles.
        uniqueID = $"#{UnityEngine.Random.Range(0, 10)}{UnityEngine.Random.Range(0, 10)}{UnityEngine.Random.Range(0, 10)}{UnityEngine.Random.Range(0, 10)}";
        level = 0;
        score = 0;
        playTime = 0;

        this.creationDate = new IxsatecDate().GetFromDateTime(DateTime.Now);
        playlists = new List<Playlist>();
        favoriteSongs = new List<SongBasicData>();
    }

    /// <summary>
    /// What a profile keeps instead of its password: a PBKDF2 (SHA-256) hash in hex, salted with the username and email.
    /// </summary>
    public static string HashPassword(string username, string password, string email)
    {
        byte[] salt = System.Text.Encoding.UTF8.GetBytes(username + "\n" + email);
        // 600000 iterations and a 32-byte output give 64 uppercase hex characters.
        return Convert.ToHexString(System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(password, salt, 600000, System.Security.Cryptography.HashAlgorithmName.SHA256, 32));
    }
}
