/*
 * Settings for one tab: its button, content holder, first selection, and neighbouring tabs by
 * name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TabSection
{
    public string sectionName;
    public Button tabButton;
    public GameObject holder;
    public GameObject firstSelectedButton;

    [Space]
    public string previousSection;
    public string nextSection;
}
