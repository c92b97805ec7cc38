/*
 * Serializable timed lyrics: each line's text with its show and hide times, collected in a list.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class Lyric
{
    public string lyric;
    public float showAt;
    public float hideAt;
}

[System.Serializable]
public class LyricsHolder
{
    public List<Lyric> lyrics = new List<Lyric>();
}
