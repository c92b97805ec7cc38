// The Unity stand-in's own entry points (not Unity API): register scenes, load the first one, step one frame,
// take a typed line, run the real-time loop, reset between tests. ConsoleDevice is the console as the
// player's keyboard, microphone and pointer.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;

namespace UnityEngine
{
    public static class StandIn
    {
        /// <summary>Where the screen's lines are printed; the console by default.</summary>
        public static TextWriter Screen { get => Engine.screen; set => Engine.screen = value; }

        /// <summary>The product whose folder under the user's config folder is Application.persistentDataPath.</summary>
        public static string ProductName { get => Application.productName; set => Application.productName = value; }

        public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build;

        /// <summary>Builds a registered scene at once, as the player does with its first scene.</summary>
        public static void LoadScene(string name) => Engine.BuildScene(name);

        public static void Step(float deltaTime) => Engine.Step(deltaTime);

        /// <summary>Queues a typed line: each frame ends by taking one; a key's name is then pressed in the next frame.</summary>
        public static void TypeLine(string line) => ConsoleDevice.lines.Add(line);

        /// <summary>Runs frames in real time, one typed line a frame, until Application.Quit or the end of input.</summary>
        public static void Run(string firstScene)
        {
            ConsoleDevice.interactive = true;
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) is not null) TypeLine(line);
                ConsoleDevice.lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            LoadScene(firstScene);
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!Application.quitting && !ConsoleDevice.lines.IsCompleted)
            {
                double now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
                Thread.Sleep(15);
            }
            Engine.Quit();
        }

        /// <summary>Destroys every object and clears time, input, scenes and the loop's queues.</summary>
        public static void Reset() => Engine.Reset();
    }

    internal static class ConsoleDevice
    {
        internal static BlockingCollection<string> lines = new();
        internal static bool interactive;

        /// <summary>The next typed line; outside the real-time loop only one already queued, else null.</summary>
        internal static string ReadLine() => lines.TryTake(out string line, interactive ? Timeout.Infinite : 0) ? line : null;

        internal static void Handle(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return;
            if (Enum.TryParse(line, out KeyCode key) && !char.IsDigit(line[0]))
            {
                Input.pending = key;
                return;
            }
            if (Windows.Speech.PhraseRecognizer.Hear(line) || Call(line) || Type(line)) return;
            Engine.screen.WriteLine($"Nothing answers \"{line}\".");
        }

        /// <summary>"Type.Method [argument]": the public method of the first active component of that type, as a wired button does.</summary>
        private static bool Call(string line)
        {
            string[] parts = line.Split(' ', 2);
            string[] names = parts[0].Split('.');
            if (names.Length != 2) return false;
            Component target = Object.FindObjectsOfType<Component>().FirstOrDefault(c => c.GetType().Name == names[0]);
            MethodInfo method = target?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == names[1] && m.GetParameters().Length == parts.Length - 1);
            if (method is null) return false;
            try
            {
                method.Invoke(target, parts.Length == 1 ? null : new[] { Convert.ChangeType(parts[1], method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e) when (e is FormatException or InvalidCastException)
            {
                Debug.LogError($"{method.Name} takes a {method.GetParameters()[0].ParameterType.Name}: {e.Message}");
            }
            return true;
        }

        /// <summary>"Name=text": types the text into the input field on the active object of that name.</summary>
        private static bool Type(string line)
        {
            int equals = line.IndexOf('=');
            if (equals < 1) return false;
            string name = line.Substring(0, equals).Trim();
            TMP_InputField field = Object.FindObjectsOfType<TMP_InputField>().FirstOrDefault(f => f.name == name);
            if (field is null) return false;
            field.text = line.Substring(equals + 1).Trim();
            return true;
        }
    }
}
