using UnityEngine;

/// <summary>
/// Anything that takes on the colour of the song in play (the cover's average colour).
/// </summary>
public interface ISongColorBinder
{
    void SetColor(Color color);
}
