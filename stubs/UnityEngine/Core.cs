// Stand-in for Unity's engine services: Time, Input (the console's keys), Application, Debug (printed),
// Screen, Camera, Renderer, Canvas, CanvasGroup, SystemInfo and the inspector attributes.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        internal static KeyCode pending, pressed;

        internal static void NextFrame()
        {
            pressed = pending;
            pending = KeyCode.None;
        }

        /// <summary>True in the frame after the key's name was typed at the console.</summary>
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && pressed == key;
    }

    public static class Application
    {
        internal static bool quitting;
        internal static string productName = "Karaoke";

        /// <summary>
        /// Always 1.0 in this stub, whereas Unity returns the version set in the player settings.
        /// </summary>
        public static string version => "1.0";

        /// <summary>Under the user's config folder, as Unity does on Linux.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", "Karaoke", productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only logs and sets quitting, whereas in a Unity player this closes the application.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitting = true;
        }

        /// <summary>
        /// Only logs the URL, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.screen.WriteLine(message);
        public static void LogError(object message) => Engine.screen.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Engine.screen.WriteLine("Exception: " + exception);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, whereas Unity reports the current resolution of the
        /// window or screen.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;

        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera in the loaded scenes.</summary>
        public static Camera main => Array.Find(Object.FindObjectsOfType<Camera>(), c => c.enabled);
    }

    public class Renderer : Component
    {
        public Bounds bounds;
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Texture : Object
    {
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
        private Vector3[] points = new Vector3[0];

        public Vector3[] vertices
        {
            get => (Vector3[])points.Clone();
            set => points = (Vector3[])value.Clone();
        }
    }

    public class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute(float height = 8)
        {
        }
    }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
