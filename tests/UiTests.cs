/*
 * Checks MainMenu and the smaller UI components in the loaded scenes: tab navigation and reset,
 * toast colours and sounds, the loading notes and text wobble on the splash screen, localized
 * descriptions, modal windows, the fading image colour binder and the hex colour customization
 * setters. Each test loads its scene and acts through public methods. It then reads results from
 * scene objects found by name, from private fields through Get, and from printed trigger and sound
 * lines.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zalvoria.UI;

public class UiTests : EngineTest
{
    [Fact]
    public void TabsOpenNavigateCloseAndResetWhenTheMenuIsDisabled()
    {
        StandIn.LoadScene("Karaoke");
        MainMenu menu = MainMenu.current;
        // Each tab section has an Animator named with a Tab suffix, whose CurrentTab flag marks
        // the open one.
        Animator Tab(string name) => Find<Animator>(name + " Tab");

        // From Canciones, NavigateRight opens Perfiles and selects its first control.
        menu.NavigateRight();
        Assert.True(Shown("Perfiles"));
        Assert.False(Shown("Canciones"));
        Assert.True(Tab("Perfiles").GetBool("CurrentTab"));
        Assert.False(Tab("Canciones").GetBool("CurrentTab"));
        Assert.Equal("Perfiles First", EventSystem.current.currentSelectedGameObject.name);
        // Two more steps right from Perfiles land on Sala, and one step left returns to Perfiles.
        menu.NavigateRight();
        menu.NavigateRight();
        Assert.True(Shown("Sala"));
        menu.NavigateLeft();
        Assert.True(Shown("Perfiles"));
        // OpenTabForUI switches the tab but leaves the selected control where it was.
        menu.OpenTabForUI("Canciones");
        Assert.True(Shown("Canciones"));
        Assert.Equal("Perfiles First", EventSystem.current.currentSelectedGameObject.name);
        // An unknown section name only prints a message.
        menu.OpenTab("Karaoke", true);
        Assert.Contains("No tab section called Karaoke was found.", Printed());

        // EnterTab hides the tab bar until EnableTabs shows it again.
        menu.EnterTab();
        Assert.False(Shown("Tabs"));
        menu.EnableTabs();
        Assert.True(Shown("Tabs"));
        menu.CloseAllTabs(true);
        Assert.False(Shown("Canciones") || Shown("Perfiles") || Shown("Sala"));
        menu.OpenTab("Sala", false);
        // Disabling the menu resets it to Canciones, though Sala was opened just before, and
        // records that in currentSection.
        menu.gameObject.SetActive(false);
        Assert.True(Shown("Canciones"));
        Assert.False(Shown("Sala"));
        Assert.True(Tab("Canciones").GetBool("CurrentTab"));
        Assert.Equal("Canciones", Get<string>(menu, "currentSection"));
    }

    [Fact]
    public void ToastsSetTheBorderColourAndTextAndPlayTheirSound()
    {
        StandIn.LoadScene("Karaoke");
        Image border = Find<Image>("Toast Border");
        // Each type is paired with a private colour field on the toast and a sound effect named
        // after it.
        foreach ((ToastNotification.NotificationType type, string color, string sound) in new[]
        {
            (ToastNotification.NotificationType.Message, "normalColor", "Toast Message"),
            (ToastNotification.NotificationType.Warning, "warningColor", "Toast Warning"),
            (ToastNotification.NotificationType.Error, "errorColor", "Toast Error"),
        })
        {
            ToastNotification.Show("Aviso " + sound, type);
            Assert.Equal(Get<Color>(ToastNotification.current, color), border.color);
            Assert.Equal("Aviso " + sound, Text("Toast Text"));
            string printed = Printed();
            Assert.Contains($"Sound Effects: plays once {sound}\n", printed);
            Assert.Contains("Toast: trigger Shoot", printed);
        }
    }

    [Fact]
    public void LoadingAnimationShowsOneNoteAtATime()
    {
        StandIn.LoadScene("Splash");
        LoadingMusicalNotes[] notes = Object.FindObjectsOfType<LoadingMusicalNotes>(true);
        // Over 50 frames at most one note is active at a time, and at least three note-shown lines
        // are printed in all.
        for (int frame = 0; frame < 50; frame++)
        {
            Step();
            Assert.True(notes.Count(n => n.gameObject.activeSelf) <= 1);
        }
        Assert.True(Printed().Split('\n').Count(l => l.StartsWith("Note") && l.EndsWith("shown")) >= 3);
    }

    [Fact]
    public void WobblesMoveEachCharacterOrVertexByAtMostOne()
    {
        StandIn.LoadScene("Splash");
        // The space leaves the title with seven visible characters, which shifts the quad indexing
        // below.
        Find<TMP_Text>("Title").text = "Kara oke";
        Step(3);
        foreach (string name in new[] { "Title", "Subtitle" })
        {
            TMP_Text text = Find<TMP_Text>(name);
            Vector3[] moved = text.mesh.vertices;
            text.ForceMeshUpdate();
            // Offsets are the wobbled vertices minus the unwobbled mesh rebuilt by
            // ForceMeshUpdate.
            Vector3[] offsets = moved.Zip(text.mesh.vertices, (m, b) => m - b).ToArray();
            // Four vertices per non-space character: "Kara oke" has 7, so 28 offsets.
            Assert.Equal(text.text.Count(c => c != ' ') * 4, offsets.Length);
            Assert.All(offsets, o => Assert.True(System.Math.Abs(o.x) <= 1 && System.Math.Abs(o.y) <= 1 && o.z == 0));
            // perCharacter holds when all four vertices of each quad share their first vertex's x
            // offset; only the title moves whole characters, the subtitle moves single vertices.
            bool perCharacter = Enumerable.Range(0, offsets.Length).All(i => System.Math.Abs(offsets[i].x - offsets[i / 4 * 4].x) < 1e-4);
            Assert.Equal(name == "Title", perCharacter);
            // The first two quads differ, so the wobble changes from character to character.
            Assert.NotEqual(offsets[0], offsets[4]);
            // The space has no quad: the sixth character's quad (the fifth) moves by its own wobble alone.
            if (name == "Title") Assert.Equal(Mathf.Sin((Time.time + 5) * 3.3f), offsets[16].x, 3);
        }
    }

    [Fact]
    public void LocalizedDescriptionShowsTheLanguageInForceAndHides()
    {
        StandIn.LoadScene("Karaoke");
        LocalizedItemDescription description = Find<LocalizedItemDescription>("Room Description");
        // The language is switched between calls, so each call uses the language set at that
        // moment.
        SettingsManager.currentLanguage = Language.English;
        description.ShowDescription();
        Assert.StartsWith("Join this room", Text("Description"));
        SettingsManager.currentLanguage = Language.Spanish;
        description.ShowDescription();
        Assert.StartsWith("Entra a esta sala", Text("Description"));
        description.HideDescription();
        Assert.Equal("", Text("Description"));
    }

    [Fact]
    public void ModalWindowCallsTheEventsOfTheLastOneThatSentThem()
    {
        StandIn.LoadScene("Karaoke");
        ModalWindow window = Find<ModalWindow>("Quit Window");
        // Quit Button hands its events to the window, and Open and Close then hide and show the
        // tab bar.
        Find<ModalWindowEvents>("Quit Button").SendModalEvents();
        window.Open();
        Assert.True(Shown("Quit Window Panel"));
        Assert.False(Shown("Tabs"));
        window.Close();
        Assert.False(Shown("Quit Window Panel"));
        Assert.True(Shown("Tabs"));

        // A second sender replaces the first: its onOpen runs once and the tab bar stays shown, so
        // the first sender's events no longer fire.
        ModalWindowEvents other = new GameObject("Other").AddComponent<ModalWindowEvents>();
        int opened = 0;
        Get<UnityEvent>(other, "onOpen").AddListener(() => opened++);
        other.SendModalEvents();
        window.Open();
        Assert.Equal(1, opened);
        Assert.True(Shown("Tabs"));
    }

    [Fact]
    public void ImageColorBinderFadesToTheColourOrTakesItAtOnceWhenInactive()
    {
        ImageSongColorBinder binder = new GameObject("Fading").AddComponent<ImageSongColorBinder>();
        Image image = binder.GetComponent<Image>();
        Color red = new Color(1, 0, 0);
        // A new Image starts white, so green strictly between 0 and 1 after 5 steps shows a fade
        // in progress; after 25 steps the colour equals red.
        binder.SetColor(red);
        Step(5);
        Assert.True(image.color.g is > 0.01f and < 0.99f);
        Step(20);
        Assert.Equal(red, image.color);

        ImageSongColorBinder hidden = new GameObject("Hidden").AddComponent<ImageSongColorBinder>();
        // On an inactive object SetColor applies the colour at once instead of fading.
        hidden.gameObject.SetActive(false);
        hidden.SetColor(red);
        Assert.Equal(red, hidden.GetComponent<Image>().color);
    }

    [Fact]
    public void CustomizationSettersTakeHexColoursDefaultsAndOpacities()
    {
        StandIn.LoadScene("Karaoke");
        MainMenu menu = MainMenu.current;
        RawImage background = Find<RawImage>("Karaoke Background");
        Image overlay = Find<Image>("Karaoke Overlay");

        // The opacity is set first and kept: later colours, even one with alpha 80, still get
        // alpha 0.4.
        menu.SetBGOpacity(0.4f);
        menu.SetBGColor("FF0000");
        Assert.Equal(new Color(1, 0, 0, 0.4f), background.color);
        menu.SetBGColor("#00FF0080");
        Assert.Equal(new Color(0, 1, 0, 0.4f), background.color);
        // The three-digit form #00f gives full blue with full alpha on the overlay.
        menu.SetOverlayColor("#00f");
        Assert.Equal(new Color(0, 0, 1, 1), overlay.color);
        // 102030 gives 16, 32 and 48 out of 255 on all five lyric texts.
        menu.SetLyricsColor("102030");
        Assert.All(new[] { "Current Lyric", "Next Lyric", "Current Lyric Ghost", "Next Lyric Ghost", "Next Next Lyric Ghost" },
            n => Assert.Equal(new Color(16 / 255f, 32 / 255f, 48 / 255f), Find<TMP_Text>(n).color));
        menu.SetMetadataColor("ffffff");
        // An invalid name raises the error toast and leaves the earlier white in place.
        menu.SetMetadataColor("verde");
        Assert.Contains("Toast Text: \"Color Inválido. Asegúrate de usar códigos HTML/Hex\"", Printed());
        Assert.Equal(Color.white, Find<TMP_Text>("Karaoke Artists").color);
        // Texture index 2 picks the sprite named Overlay 3; the default below restores Overlay 1.
        menu.SetOverlayTexture(2);
        Assert.Equal("Overlay 3", overlay.sprite.name);

        // The default puts the background at full alpha and the overlay at 0.1 of the same private
        // default colour, with the gradient at half alpha.
        menu.SetDefaultBackground();
        Color defaultColor = Get<Color>(menu, "backgroundDefaultColor");
        Assert.Equal(new Color(defaultColor.r, defaultColor.g, defaultColor.b, 1), background.color);
        Assert.Equal(new Color(defaultColor.r, defaultColor.g, defaultColor.b, 0.1f), overlay.color);
        Assert.Equal(0.5f, Find<Image>("Karaoke Gradient").color.a);
        Assert.Equal("Overlay 1", overlay.sprite.name);
    }
}
