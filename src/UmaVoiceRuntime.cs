using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Landfall.TABS;
using UnityEngine;

/// <summary>
/// One voice line per roster unit, read from voices/&lt;name&gt;.wav and played once when the unit is
/// bound.
/// </summary>
internal static class UmaVoiceRuntime
{
    private static Dictionary<DatabaseID, AudioClip> clips = new Dictionary<DatabaseID, AudioClip>();

    /// <summary>
    /// A unit with no voice name uses its pack's file name, so tokai_teio.umabin looks for
    /// voices/tokai_teio.wav. A unit without a file gets no voice.
    /// </summary>
    internal static void Install(string root, DatabaseID[] ids, string[] files, string[] voices)
    {
        clips = new Dictionary<DatabaseID, AudioClip>();
        for (int i = 0; i < ids.Length; i++)
        {
            string name = voices[i] ?? Path.GetFileNameWithoutExtension(files[i]);
            string path = Path.Combine(Path.Combine(root, "voices"), name + ".wav");
            if (!File.Exists(path)) continue;
            clips[ids[i]] = Read(path, name);
        }
        Debug.Log("UMA_VOICE_READY " + clips.Count);
    }

    /// <summary>
    /// Reads a PCM 16-bit WAV. Chunks other than fmt and data are skipped; anything else throws.
    /// </summary>
    private static AudioClip Read(string path, string name)
    {
        using (var r = new BinaryReader(File.OpenRead(path)))
        {
            try
            {
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") throw new InvalidDataException("Not RIFF " + path);
                r.ReadInt32();
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "WAVE") throw new InvalidDataException("Not WAVE " + path);
                int channels = 0, rate = 0;
                while (true)
                {
                    string chunk = Encoding.ASCII.GetString(r.ReadBytes(4));
                    int size = r.ReadInt32();
                    if (size < 0) throw new InvalidDataException("Chunk size " + path);
                    if (chunk == "fmt ")
                    {
                        byte[] format = r.ReadBytes(size);
                        if (size < 16 || BitConverter.ToInt16(format, 0) != 1 || BitConverter.ToInt16(format, 14) != 16)
                            throw new InvalidDataException("Not PCM 16-bit " + path);
                        channels = BitConverter.ToInt16(format, 2);
                        rate = BitConverter.ToInt32(format, 4);
                    }
                    else if (chunk == "data")
                    {
                        if (channels <= 0 || rate <= 0) throw new InvalidDataException("No format before data " + path);
                        byte[] data = r.ReadBytes(size);
                        if (data.Length != size || size < 2 * channels) throw new InvalidDataException("Truncated " + path);
                        // 16-bit samples map to -1..1: 16384 becomes 0.5.
                        var samples = new float[size / 2];
                        for (int i = 0; i < samples.Length; i++) samples[i] = BitConverter.ToInt16(data, i * 2) / 32768f;
                        AudioClip clip = AudioClip.Create(name, samples.Length / channels, channels, rate, false);
                        clip.SetData(samples, 0);
                        return clip;
                    }
                    else
                    {
                        // Chunks are padded to an even size.
                        r.ReadBytes(size + (size & 1));
                    }
                }
            }
            catch (EndOfStreamException e)
            {
                throw new InvalidDataException("Truncated " + path, e);
            }
        }
    }

    internal static void Play(Unit unit)
    {
        AudioClip clip;
        if (unit == null || unit.unitBlueprint == null || !clips.TryGetValue(unit.unitBlueprint.Entity.GUID, out clip)) return;
        unit.gameObject.AddComponent<AudioSource>().PlayOneShot(clip);
        Debug.Log("UMA_VOICE_PLAY " + clip.name);
    }
}
