// Stand-in for the MP3 export plug-in (MP3Manager): encodes with Debian's libmp3lame0 and writes the file.
using System;
using System.IO;
using System.Runtime.InteropServices;

public static class MP3Manager
{
    private const string Lame = "libmp3lame.so.0";

    [DllImport(Lame)] private static extern IntPtr lame_init();
    [DllImport(Lame)] private static extern int lame_set_in_samplerate(IntPtr gfp, int rate);
    [DllImport(Lame)] private static extern int lame_set_num_channels(IntPtr gfp, int channels);
    [DllImport(Lame)] private static extern int lame_set_brate(IntPtr gfp, int kbps);
    [DllImport(Lame)] private static extern int lame_set_mode(IntPtr gfp, int mode);
    [DllImport(Lame)] private static extern int lame_init_params(IntPtr gfp);
    [DllImport(Lame)] private static extern int lame_encode_buffer_ieee_float(IntPtr gfp, float[] left, float[] right, int frames, byte[] mp3, int size);
    [DllImport(Lame)] private static extern int lame_encode_flush(IntPtr gfp, byte[] mp3, int size);
    [DllImport(Lame)] private static extern int lame_close(IntPtr gfp);

    /// <summary>Encodes sampleCount frames of interleaved samples (-1..1), mono or the first two channels, at the bitrate in kbps.</summary>
    public static void SaveMP3(float[] samples, int frequency, int channels, int sampleCount, string path, int bitrate)
    {
        IntPtr lame = lame_init();
        try
        {
            lame_set_in_samplerate(lame, frequency);
            lame_set_num_channels(lame, channels);
            lame_set_brate(lame, bitrate);
            lame_set_mode(lame, channels == 1 ? 3 : 1);
            if (lame_init_params(lame) < 0) throw new IOException("libmp3lame refused the settings.");
            using FileStream file = File.Create(path);
            const int chunk = 8192;
            float[] left = new float[chunk];
            float[] right = new float[chunk];
            byte[] mp3 = new byte[chunk * 5 / 4 + 7200];
            for (int done = 0; done < sampleCount; done += chunk)
            {
                int frames = Math.Min(chunk, sampleCount - done);
                for (int i = 0; i < frames; i++)
                {
                    left[i] = samples[(done + i) * channels];
                    right[i] = samples[(done + i) * channels + channels - 1];
                }
                int written = lame_encode_buffer_ieee_float(lame, left, right, frames, mp3, mp3.Length);
                if (written < 0) throw new IOException("libmp3lame failed to encode: " + written);
                file.Write(mp3, 0, written);
            }
            file.Write(mp3, 0, lame_encode_flush(lame, mp3, mp3.Length));
        }
        finally
        {
            lame_close(lame);
        }
    }
}
