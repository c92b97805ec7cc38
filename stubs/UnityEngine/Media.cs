// Stand-in for Unity's media: Texture2D and WWW (images decoded with StbImageSharp), UnityWebRequestMultimedia
// (MP3 decoded with NLayer), AudioClip, AudioSource and AudioListener (state kept and printed: there is no sound
// device), Microphone (a device that records silence) and VideoPlayer (state kept and printed).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NLayer;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        internal static Texture2D Decode(byte[] bytes)
        {
            ImageResult image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
            Texture2D texture = new(image.Width, image.Height);
            // Rows are copied in the order StbImageSharp gives them, top row first, whereas
            // Unity's GetPixels lists rows from the bottom up, so pixel indexes here are flipped
            // vertically.
            for (int i = 0; i < texture.pixels.Length; i++)
            {
                texture.pixels[i] = new Color(image.Data[i * 4] / 255f, image.Data[i * 4 + 1] / 255f, image.Data[i * 4 + 2] / 255f, image.Data[i * 4 + 3] / 255f);
            }
            return texture;
        }
    }

    /// <summary>Reads a file:// image at once; error is set when it can't be read or decoded.</summary>
    public class WWW : CustomYieldInstruction
    {
        private readonly Texture2D loaded;

        public WWW(string url)
        {
            try
            {
                loaded = Texture2D.Decode(File.ReadAllBytes(LocalPath(url)));
                loaded.name = Path.GetFileName(url);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public string error { get; }
        public Texture2D texture => loaded;
        public override bool keepWaiting => false;

        internal static string LocalPath(string url) => url.StartsWith("file://") ? url.Substring("file://".Length) : url;
    }

    public enum AudioType
    {
        MPEG
    }

    public class AudioClip : Object
    {
        internal readonly float[] data;

        internal AudioClip(string name, float[] data, int channels, int frequency)
        {
            this.name = name;
            this.data = data;
            this.channels = channels;
            this.frequency = frequency;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new(name, new float[lengthSamples * channels], channels, frequency);

        public int channels { get; }
        public int frequency { get; }
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        /// <summary>
        /// Stays true until Stop or Pause, even for a clip that does not loop; in Unity it turns
        /// false once such a clip has played to its end.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip;
            Engine.Print(name, "plays " + (clip ? $"{clip.name} ({clip.length:F1} s)" : "nothing"));
        }

        public void Stop()
        {
            if (isPlaying) Engine.Print(name, "stops");
            isPlaying = false;
        }

        public void Pause()
        {
            Engine.Print(name, "pauses");
            isPlaying = false;
        }

        public void UnPause()
        {
            Engine.Print(name, "resumes");
            isPlaying = clip;
        }

        public void PlayOneShot(AudioClip clip) => Engine.Print(name, "plays once " + (clip ? clip.name : "nothing"));
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    /// <summary>One device that records silence; its position advances with real time.</summary>
    public static class Microphone
    {
        private static readonly Stopwatch recording = new();
        private static AudioClip clip;
        private static bool looping;

        public static string[] devices => new[] { "Stand-in microphone" };

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            clip = new AudioClip("Microphone", new float[lengthSec * frequency], 1, frequency);
            looping = loop;
            recording.Restart();
            return clip;
        }

        public static int GetPosition(string deviceName)
        {
            if (!recording.IsRunning) return 0;
            long position = (long)(recording.Elapsed.TotalSeconds * clip.frequency);
            return (int)(looping ? position % clip.samples : Math.Min(position, clip.samples));
        }

        public static void End(string deviceName) => recording.Reset();
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        public bool streamAudio;

        public AudioClip audioClip { get; internal set; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        internal Action fetch;

        public DownloadHandler downloadHandler { get; internal set; }
        public string error { get; internal set; }

        /// <summary>Does the work at once; the operation is then done, with error set if it failed.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                fetch();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation { done = true };
        }

        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>Decodes the MP3 at the path or file:// URI into a clip with its real length.</summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            DownloadHandlerAudioClip handler = new();
            UnityWebRequest request = new() { downloadHandler = handler };
            request.fetch = () =>
            {
                // audioType is ignored and the file is always decoded as MP3 from a local path,
                // whereas Unity also fetches the URI over the network and decodes it by the given
                // type.
                string path = WWW.LocalPath(uri);
                using MpegFile mpeg = new(path);
                List<float> samples = new();
                float[] buffer = new float[8192];
                int read;
                while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0) samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                if (samples.Count == 0) throw new InvalidDataException("Unable to decode the audio of " + path);
                handler.audioClip = new AudioClip(Path.GetFileNameWithoutExtension(path), samples.ToArray(), mpeg.Channels, mpeg.SampleRate);
            };
            return request;
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public string url = "";

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Engine.Print(name, "plays " + url);
        }

        public void Stop()
        {
            if (isPlaying) Engine.Print(name, "stops");
            isPlaying = false;
        }
    }
}
