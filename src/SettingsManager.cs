public enum Language { English, Spanish }

public static class SettingsManager
{
    /// <summary>
    /// The language in force.
    /// </summary>
    public static Language currentLanguage = Language.Spanish;
}
