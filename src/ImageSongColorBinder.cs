/*
 * Tints the sibling Image with baseColor multiplied by a given song colour. When the object is
 * active it fades there over time in a coroutine; otherwise the colour is set at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageSongColorBinder : MonoBehaviour, ISongColorBinder
{
    [SerializeField]
    private Color baseColor = Color.white;
    [SerializeField]
    private float lerpSpeed = 1;

    private Image target;
    private Coroutine lerpCoroutine;

    public void SetColor(Color color)
    {
        if (target == null) target = GetComponent<Image>();

        // Coroutines cannot start on an inactive object, so the colour is applied directly.
        if (!gameObject.activeInHierarchy)
        {
            target.color = baseColor * color;
            return;
        }

        // Stopping the running fade first keeps two fades from fighting over the colour.
        if (lerpCoroutine != null) StopCoroutine(lerpCoroutine);
        lerpCoroutine = StartCoroutine(lerpColor(color));
    }
    IEnumerator lerpColor(Color color)
    {
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * lerpSpeed;
            // Lerps from the current colour each frame while t grows, so the change eases in; with
            // lerpSpeed 1 it reaches the target after about one second.
            target.color = Color.Lerp(target.color, baseColor * color, t);
            yield return null;
        }
        lerpCoroutine = null;
        yield return null;
    }
}
