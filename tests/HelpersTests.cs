using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class HelpersTests : EngineTest
{
    [Fact]
    public void IListExtensionsShuffleSwapAndCheckBounds()
    {
        List<int> list = Enumerable.Range(0, 20).ToList();
        list.Shuffle();
        Assert.Equal(Enumerable.Range(0, 20), list.OrderBy(i => i));
        list.Swap(0, 19);
        int first = list[0];
        list.Swap(0, 19);
        Assert.Equal(first, list[19]);

        Assert.True(list.IsInsideArrayBounds(0));
        Assert.True(list.IsInsideArrayBounds(19));
        Assert.False(list.IsInsideArrayBounds(20));
        Assert.False(list.IsInsideArrayBounds(-1));
        Assert.False(new List<int>().IsInsideArrayBounds(0));
    }

    [Fact]
    public void IxsatecDateFormatsConvertsAndCompares()
    {
        IxsatecDate date = new IxsatecDate().GetFromDateTime(new DateTime(2024, 3, 9));
        Assert.Equal("9/3/2024", date.GetFormattedDateDDMMYY());
        Assert.Equal("3/9/2024", date.GetFormattedDateMMDDYY());
        Assert.Equal(new DateTime(2024, 3, 9), date.TurnToDateTime());
        Assert.True(date == new IxsatecDate(9, 3, 2024));
        Assert.True(date != IxsatecDate.zero);
        Assert.False(date.Equals(IxsatecDate.zero));
    }

    [Fact]
    public void RendererExtensionsTellVisibilityFromFrustumAndScreenCorners()
    {
        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        Renderer renderer = new GameObject("Box").AddComponent<Renderer>();
        renderer.bounds = new Bounds(new Vector3(0, 0, 10), new Vector3(1, 1, 1));
        Assert.True(renderer.IsVisibleFrom(camera));
        renderer.bounds = new Bounds(new Vector3(0, 0, -10), new Vector3(1, 1, 1));
        Assert.False(renderer.IsVisibleFrom(camera));
        renderer.bounds = new Bounds(new Vector3(100, 0, 10), new Vector3(1, 1, 1));
        Assert.False(renderer.IsVisibleFrom(camera));

        RectTransform rect = new GameObject("Rect").GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(100, 100);
        rect.position = new Vector3(0, 500);
        Assert.True(rect.IsPartlyVisible(camera));
        Assert.Equal(2, rect.VisibleCorners(camera));
        rect.position = new Vector3(Screen.width + 50, 500);
        Assert.False(rect.IsPartlyVisible(camera));
        Assert.Equal(0, rect.VisibleCorners(camera));
        rect.sizeDelta = new Vector2(Screen.width * 3, Screen.height * 3);
        rect.position = new Vector3(Screen.width / 2, Screen.height / 2);
        Assert.False(rect.IsPartlyVisible(camera));
    }

    [Fact]
    public void SpeechRecognitionEngineRaisesTheKeywordsEventAndTheWord()
    {
        SpeechRecognitionEngine speech = new GameObject("Voice").AddComponent<SpeechRecognitionEngine>();
        int cantar = 0;
        List<string> heard = new();
        speech.keywords.Add("Cantar");
        speech.keywordEvents = new[] { new UnityEvent() };
        speech.keywordEvents[0].AddListener(() => cantar++);
        speech.onWordDetection += heard.Add;
        speech.AddWordToList("Cantar");
        speech.AddWordToList("Luna");
        Type("Luna");
        speech.InitializeRecognitionEngine();
        Type("Cantar", "Luna", "Sol");

        Assert.Equal(new[] { "Cantar", "Luna" }, speech.keywords);
        Assert.Equal(1, cantar);
        Assert.Equal(new[] { "Cantar", "Luna" }, heard);
        Assert.Contains("Nothing answers \"Sol\"", Printed());
    }
}
