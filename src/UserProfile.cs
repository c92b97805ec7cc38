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
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        
        this.picture = picture;
        this.username = username;
        this.password = password;
        this.email = email;
        
        uniqueID = $"#{UnityEngine.Random.Range(0, 9)}{UnityEngine.Random.Range(0, 9)}{UnityEngine.Random.Range(0, 9)}{UnityEngine.Random.Range(0, 9)}";
        level = 0;
        score = 0;
        playTime = 0;

        this.creationDate = new IxsatecDate().GetFromDateTime(DateTime.Now);
        playlists = new List<Playlist>();
        favoriteSongs = new List<SongBasicData>();
    }
}
