/*
 * A serializable pair of texts, one in English and one in Spanish.
 */
using System;

[Serializable]
public class LocalizedString
{
    public string englishText;
    public string spanishText;
}
