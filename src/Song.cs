/*
 * A loaded song: its data, path, cover, instrumental and full audio clips, lyrics and an average
 * colour. It can build an artist credit line and free its Unity assets.
 */
using System;
using UnityEngine;

[Serializable]
public class Song : IDisposable
{
    public SongData data;
    public string mainPath;

    [Space]
    public Texture2D cover;
    public AudioClip instrumentalTrack;
    public AudioClip song;

    [Space]
    public LyricsHolder lyrics;
    public LyricsHolder vocalsLyrics;
    public Color averageColor = Color.clear;

    public string GetArtists()
    {
        string output = data.artistName;
        // Appends each guest after the main artist, so "A" with guests "B" and "C" gives "A, B,
        // C".
        for (int i = 0; i < data.guestArtists.Count; i++)
        {
            output += ", " + data.guestArtists[i];
        }
        return output;
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(cover);
        UnityEngine.Object.Destroy(instrumentalTrack);
        UnityEngine.Object.Destroy(song);
        // The cover and both clips are destroyed before a garbage collection is forced.
        GC.Collect();
    }
}
