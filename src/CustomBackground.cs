/// <summary>
/// Serializable holder for one custom background look: background, overlay and gradient opacities,
/// which overlay to use, and four colours kept as strings. The constructor copies each argument
/// into its field in order, and being serializable lets Unity's serializers save and load the
/// public fields.
/// </summary>
[System.Serializable]
public class CustomBackground
{
    public float backgroundOpacity;
    public float overlayOpacity;
    public float gradientOpacity;
    public int overlayIndex;
    public string backgroundTintColor;
    public string overlayTintColor;
    public string lyricsColor;
    public string metadataColor;

    public CustomBackground(float backgroundOpacity, float overlayOpacity, float gradientOpacity, int overlayIndex, string backgroundTintColor, string overlayTintColor, string lyricsColor, string metadataTextColor)
    {
        this.backgroundOpacity = backgroundOpacity;
        this.overlayOpacity = overlayOpacity;
        this.gradientOpacity = gradientOpacity;
        this.overlayIndex = overlayIndex;
        this.backgroundTintColor = backgroundTintColor;
        this.overlayTintColor = overlayTintColor;
        this.lyricsColor = lyricsColor;
        // The parameter named metadataTextColor is stored in the field metadataColor.
        this.metadataColor = metadataTextColor;
    }
}
