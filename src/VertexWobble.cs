/*
 * Moves every vertex of the attached text by its own offset each frame, phased by vertex index.
 * The corners of a character drift apart, so its shape warps instead of moving as one block.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VertexWobble : MonoBehaviour {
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

        for (int i = 0; i < vertices.Length; i ++) {

            Vector3 offset = Wobble(Time.time + i);
            vertices[i] = vertices[i] + offset;
        }

        mesh.vertices = vertices;

        textMesh.canvasRenderer.SetMesh(mesh);

    }

    Vector2 Wobble(float time) {
        return new Vector2(Mathf.Sin(time * 3.3f), Mathf.Cos(time * 2.5f));
    }
}
