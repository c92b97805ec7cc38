/*
 * Moves each visible character of the attached text as one block every frame: the mesh is rebuilt,
 * all four corners of the character's quad get the same offset, and the edited mesh is sent to the
 * canvas renderer.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_Text))]
public class CharacterWobble : MonoBehaviour {
    private TMP_Text textMesh;
    private Mesh mesh;
    private Vector3[] vertices;

    void Start() {
        textMesh = GetComponent<TMP_Text>();

    }

    void Update() {
        textMesh.ForceMeshUpdate();
        mesh = textMesh.mesh;
        vertices = mesh.vertices;

        for (int i = 0; i < textMesh.textInfo.characterCount; i++) {
            // Invisible characters have no quad of their own.
            if (!textMesh.textInfo.characterInfo[i].isVisible) continue;

            // Adding the index to the time puts neighbouring characters out of phase. For example,
            // character 0 at time 0 gets (sin 0, cos 0) = (0, 1).
            Vector3 offset = Wobble(Time.time + i);

            vertices[textMesh.textInfo.characterInfo[i].vertexIndex] += offset;
            vertices[textMesh.textInfo.characterInfo[i].vertexIndex +1 ] += offset;
            vertices[textMesh.textInfo.characterInfo[i].vertexIndex +2 ] += offset;
            vertices[textMesh.textInfo.characterInfo[i].vertexIndex +3 ] += offset;
        }

        mesh.vertices = vertices;

        textMesh.canvasRenderer.SetMesh(mesh);

    }

    Vector2 Wobble(float time) {
        return new Vector2(Mathf.Sin(time * 3.3f), Mathf.Cos(time * 2.5f));
    }
}
