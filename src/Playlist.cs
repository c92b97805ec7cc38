using System;
using System.Collections.Generic;

[Serializable]
public class Playlist
{
    public string playlistName;
    public string playlistDescription;
    
    //Este listado incluirá las canciones que se incluyen en la Playlist.
    public List<SongBasicData> includedSongs = new List<SongBasicData>();
    
    public Playlist(string playlistName, string playlistDescription, List<SongBasicData> includedSongs)
    {
        this.playlistName = playlistName;
        this.playlistDescription = playlistDescription;
        this.includedSongs = includedSongs;
    }
}
