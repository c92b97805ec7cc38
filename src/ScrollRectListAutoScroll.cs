/*
 * Keeps the EventSystem's selected list entry in view by mapping its index linearly onto the
 * vertical scroll. Update searches only the list that GetChildren caches, so call GetChildren
 * whenever the content's children change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Keeps the selected entry of a list in view.
/// </summary>
public class ScrollRectListAutoScroll : MonoBehaviour
{
    [SerializeField] private ScrollRect scrollRect;

    private List<GameObject> children = new List<GameObject>();

    public void GetChildren()
    {
        children.Clear();

        foreach (Transform child in scrollRect.content)
        {
            children.Add(child.gameObject);
        }
    }

    private void Update()
    {
        // With fewer than two entries, the division below would be by zero.
        if (EventSystem.current == null || children.Count < 2)
        {
            return;
        }

        int selected = children.IndexOf(EventSystem.current.currentSelectedGameObject);

        if (selected >= 0)
        {
            // With 5 entries, index 1 gives 0.75. Index 0 is the top.
            scrollRect.verticalNormalizedPosition = 1f - (float)selected / (children.Count - 1);
        }
    }
}
