using UnityEngine;
using UnityEngine.UI;
 
// Add this script to any object that contains text meshes to make sure they are set dirty.
public class SetDirty : MonoBehaviour
{
    /// <summary>
    /// Reset fills this only when the component is added in the editor.
    /// </summary>
    public Graphic m_graphic;
 
    void Reset()
    {
        m_graphic = GetComponent<Graphic>();
    }
 
    void Update()
    {
        // Forces a vertex rebuild every frame.
        m_graphic.SetVerticesDirty();
    }
}
