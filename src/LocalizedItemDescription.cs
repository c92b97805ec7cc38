/*
 * Shows a LocalizedString in a legacy UI Text, a TextMeshPro text, or both, choosing the English
 * or Spanish field by the current language setting; hiding clears whichever of the two is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LocalizedItemDescription : MonoBehaviour
{
    public LocalizedString content;
    public Text descriptionDisplayer;
    public TextMeshProUGUI descriptionDisplayerPro;

    public void ShowDescription()
    {
        // A language with no matching case leaves the displayed text unchanged.
        switch (SettingsManager.currentLanguage)
        {
            case Language.English:
                // Unity's bool check skips a displayer that is unassigned or destroyed, so either
                // one may be left empty.
                if (descriptionDisplayer)
                {
                    descriptionDisplayer.text = content.englishText;
                }
                if (descriptionDisplayerPro)
                {
                    descriptionDisplayerPro.text = content.englishText;
                }
                return;
            case Language.Spanish:
                if (descriptionDisplayer)
                {
                    descriptionDisplayer.text = content.spanishText;
                }
                if (descriptionDisplayerPro)
                {
                    descriptionDisplayerPro.text = content.spanishText;
                }
                return;
        }
    }

    public void HideDescription()
    {
        if (descriptionDisplayer)
        {
            descriptionDisplayer.text = string.Empty;
        }
        if (descriptionDisplayerPro)
        {
            descriptionDisplayerPro.text = string.Empty;

        }
    }
}
