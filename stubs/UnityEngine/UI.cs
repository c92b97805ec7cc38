// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and TextMesh Pro (TMPro):
// components that keep their state and print text changes; no layout and no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new();

        /// <summary>A copy whose listeners on objects of the copied hierarchy call the copies instead.</summary>
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)MemberwiseClone();
            // Listeners added with AddListener are copied into the clone here; Unity serializes
            // only persistent listeners, so a runtime listener stays with the original.
            copy.listeners = listeners.Select(d => d.Target is Object target && map.TryGetValue(target, out Object mapped)
                ? Delegate.CreateDelegate(d.GetType(), mapped, d.Method) : d).ToList();
            return copy;
        }

        protected void Raise(params object[] args)
        {
            foreach (Delegate listener in listeners.ToList()) listener.DynamicInvoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => Raise();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => Raise(arg0);
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public class BaseEventData
    {
    }

    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        private void Awake()
        {
            current ??= this;
        }

        private void OnDestroy()
        {
            if (current == (object)this) current = null;
        }

        /// <summary>Selects the object and calls OnSelect of its ISelectHandlers.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            // The previously selected object gets no OnDeselect call, unlike Unity, which sends it
            // to the old selection's IDeselectHandlers.
            currentSelectedGameObject = selected;
            if (!selected) return;
            Engine.Print(selected.name, "selected");
            foreach (ISelectHandler handler in selected.components.OfType<ISelectHandler>().ToList()) handler.OnSelect(new BaseEventData());
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>
        /// Empty in this stub; in Unity this marks the graphic for a mesh rebuild.
        /// </summary>
        public void SetVerticesDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        [SerializeField] private float m_FillAmount = 1;

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text != value) Engine.Print(name, $"\"{value}\"");
                m_Text = value;
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        public Animator animator => GetComponent<Animator>();
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new();
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        /// <summary>
        /// A plain field that moves nothing; in Unity, setting it scrolls the content to that
        /// position.
        /// </summary>
        public float verticalNormalizedPosition = 1;
    }
}

namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        internal Mesh mesh;

        public void SetMesh(Mesh mesh) => this.mesh = mesh;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public struct TMP_CharacterInfo
    {
        public int vertexIndex;
        public bool isVisible;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text != value) Engine.Print(name, $"\"{value}\"");
                m_text = value;
            }
        }

        public Mesh mesh { get; } = new();
        public TMP_TextInfo textInfo { get; } = new();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        /// <summary>
        /// Rebuilds the mesh: one quad of four vertices a visible character, each glyph 10 units wide. A white-space
        /// character is invisible and has no quad: its vertexIndex is where the next quad starts.
        /// </summary>
        public void ForceMeshUpdate()
        {
            // Every character of text counts here, rich-text tags included, whereas TextMesh Pro
            // parses tags out and leaves them out of characterCount.
            int count = text.Length;
            List<Vector3> vertices = new();
            textInfo.characterCount = count;
            textInfo.characterInfo = new TMP_CharacterInfo[count];
            for (int i = 0; i < count; i++)
            {
                textInfo.characterInfo[i].vertexIndex = vertices.Count;
                textInfo.characterInfo[i].isVisible = !char.IsWhiteSpace(text[i]);
                if (!textInfo.characterInfo[i].isVisible) continue;
                vertices.AddRange(new[] { new Vector3(i * 10, 0), new Vector3(i * 10, 10), new Vector3(i * 10 + 10, 10), new Vector3(i * 10 + 10, 0) });
            }
            mesh.vertices = vertices.ToArray();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEngine.Events.UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";

        public OnChangeEvent onValueChanged = new();

        /// <summary>Setting a new text fires onValueChanged, as typing does.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                m_Text = value;
                Engine.Print(name, $"\"{value}\"");
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => Engine.Print(name, "typing");
    }
}
