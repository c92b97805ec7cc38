using UnityEngine;
using UnityEngine.UI;

public class BackgroundColor : MonoBehaviour
{
    [SerializeField] private Graphic[] graphics;

    /// <summary>
    /// Gives every graphic a new random colour, keeping its opacity.
    /// </summary>
    public void SetRandomColors()
    {
        foreach (Graphic graphic in graphics)
        {
            graphic.color = new Color(Random.value, Random.value, Random.value, graphic.color.a);
        }
    }
}
