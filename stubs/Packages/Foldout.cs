// Stand-in for the inspector's Foldout attribute: it groups fields in the editor and has no runtime effect.
using System;

[AttributeUsage(AttributeTargets.Field)]
public class FoldoutAttribute : UnityEngine.PropertyAttribute
{
    public bool readOnly;

    public FoldoutAttribute(string name, bool foldEverything = false, bool styled = false, bool readOnly = false)
    {
        this.readOnly = readOnly;
    }
}
