using System;

/// <summary>
/// What identifies a song in playlists and favourites.
/// </summary>
[Serializable]
public class SongBasicData
{
    public string songName;
    public string artistName;
    public string albumName;
}
