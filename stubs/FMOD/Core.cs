// Stand-in for the FMOD low-level audio API (namespace FMOD): plays nothing. Handles are small ids into a
// table that keeps the values set on them; a sound opened from a file reads only the file's length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace FMOD
{
    /// <summary>
    /// Only these six codes exist here, numbered from 0 in this order; FMOD's RESULT has many more
    /// codes and gives these errors other numbers, so casting a result to int does not match FMOD.
    /// </summary>
    public enum RESULT { OK, ERR_FILE_NOTFOUND, ERR_FILE_BAD, ERR_INVALID_HANDLE, ERR_INVALID_PARAM, ERR_EVENT_NOTFOUND }

    [Flags]
    public enum MODE : uint { DEFAULT = 0, LOOP_OFF = 1, LOOP_NORMAL = 2, CREATESTREAM = 4, OPENUSER = 8 }

    public enum TIMEUNIT { MS, PCM, PCMBYTES }
    public enum SOUND_FORMAT { NONE, PCM8, PCM16, PCM24, PCM32, PCMFLOAT }
    public enum DSP_TYPE { UNKNOWN, FFT }
    public enum DSP_FFT { WINDOWSIZE, WINDOWTYPE, SPECTRUMDATA }

    public partial struct VECTOR { public float x, y, z; }
    public partial struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }

    public partial struct CREATESOUNDEXINFO
    {
        public uint length;
        public SOUND_FORMAT format;
        public int defaultfrequency;
        public int numchannels;
    }

    public partial struct DSP_PARAMETER_FFT
    {
        public int length;
        public int numchannels;
        /// <summary>
        /// Each read builds new arrays, and every inner array is null; FMOD's wrapper instead
        /// copies length floats per channel from native memory.
        /// </summary>
        public float[][] spectrum => new float[numchannels][];
    }

    // The table behind every handle: id -> state object.
    internal static class FmodHandles
    {
        static readonly object gate = new object();
        static readonly Dictionary<long, object> table = new Dictionary<long, object>();
        static long next;
        internal static readonly IntPtr ZeroBlock = AllocZero(64);

        static IntPtr AllocZero(int n) { IntPtr p = Marshal.AllocHGlobal(n); Marshal.Copy(new byte[n], 0, p, n); return p; }
        public static IntPtr Add(object state) { lock (gate) { table[++next] = state; return new IntPtr(next); } }
        public static T Get<T>(IntPtr h) where T : class { lock (gate) return table.TryGetValue(h, out object s) ? s as T : null; }
        public static void Remove(IntPtr h) { lock (gate) table.Remove(h); }
    }

    internal sealed class SoundState
    {
        public MODE mode;
        public uint pcmBytes, rate = 44100, channels = 2, bytesPerSample = 2, lengthMs;
        public IntPtr data;
    }
    internal sealed class ChannelState { public IntPtr sound; public bool paused, playing = true; public float volume = 1f; }
    internal sealed class ChannelGroupState { public List<DSP> dsps = new List<DSP>(); }
    internal sealed class DSPState { public DSP_TYPE type; public bool active; public Dictionary<int, int> ints = new Dictionary<int, int>(); }

    public partial struct System
    {
        public IntPtr handle;
        /// <summary>
        /// These are static, so every System value shares one master channel group and one master
        /// sound group; in FMOD each System object has its own.
        /// </summary>
        static IntPtr masterGroup, masterSoundGroup;
        internal static System Create() => new System { handle = FmodHandles.Add(new object()) };

        public RESULT createStream(string name, MODE mode, out Sound sound) => createSound(name, mode | MODE.CREATESTREAM, out sound);

        /// <summary>
        /// Nothing is decoded here: a file that exists but holds no valid audio still opens with
        /// RESULT.OK and gets only a length, where FMOD rejects it with a format error.
        /// </summary>
        public RESULT createSound(string name, MODE mode, out Sound sound)
        {
            sound = default;
            if (string.IsNullOrEmpty(name) || !File.Exists(name)) return RESULT.ERR_FILE_NOTFOUND;
            var st = new SoundState { mode = mode };
            try
            {
                using (var f = File.OpenRead(name)) ReadLength(f, st);
            }
            catch (IOException) { return RESULT.ERR_FILE_BAD; }
            catch (UnauthorizedAccessException) { return RESULT.ERR_FILE_BAD; }
            sound.handle = FmodHandles.Add(st);
            return RESULT.OK;
        }

        public RESULT createSound(string name, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            sound = default;
            if ((mode & MODE.OPENUSER) == 0) return createSound(name, mode, out sound);
            uint bps = exinfo.format switch { SOUND_FORMAT.PCM8 => 1u, SOUND_FORMAT.PCM16 => 2u, SOUND_FORMAT.PCM24 => 3u, _ => 4u };
            var st = new SoundState
            {
                mode = mode, pcmBytes = exinfo.length, bytesPerSample = bps,
                rate = (uint)Math.Max(1, exinfo.defaultfrequency), channels = (uint)Math.Max(1, exinfo.numchannels),
                data = Marshal.AllocHGlobal((int)Math.Max(1u, exinfo.length)),
            };
            st.lengthMs = (uint)(st.pcmBytes / (st.channels * bps) * 1000UL / st.rate);
            sound.handle = FmodHandles.Add(st);
            return RESULT.OK;
        }

        // WAV: the real length from the header; any other file: its size at 128 kbit/s.
        static void ReadLength(FileStream f, SoundState st)
        {
            var r = new BinaryReader(f);
            string Id() => Encoding.ASCII.GetString(r.ReadBytes(4));
            if (f.Length >= 12 && Id() == "RIFF" && r.ReadUInt32() > 0 && Id() == "WAVE")
            {
                uint byteRate = 0;
                while (f.Position + 8 <= f.Length)
                {
                    string id = Id();
                    uint size = r.ReadUInt32();
                    long end = f.Position + size + (size & 1);
                    if (id == "fmt " && size >= 16)
                    {
                        r.ReadUInt16();
                        st.channels = Math.Max(1u, r.ReadUInt16());
                        st.rate = Math.Max(1u, r.ReadUInt32());
                        byteRate = r.ReadUInt32();
                        r.ReadUInt16();
                        st.bytesPerSample = Math.Max(1u, r.ReadUInt16() / 8u);
                    }
                    else if (id == "data")
                    {
                        st.pcmBytes = (uint)Math.Min(size, f.Length - f.Position);
                        if (byteRate == 0) byteRate = st.rate * st.channels * st.bytesPerSample;
                        st.lengthMs = (uint)(st.pcmBytes * 1000UL / byteRate);
                        return;
                    }
                    f.Position = end;
                }
            }
            // Example: a 160000-byte non-WAV file gives 10000 ms, and at the defaults of 44100 Hz,
            // 2 channels and 2 bytes per sample, 10000 * 44100 / 1000 * 2 * 2 = 1764000 PCM bytes;
            // FMOD reads the real length from the stream.
            st.lengthMs = (uint)(f.Length / 16);
            st.pcmBytes = (uint)Math.Min(uint.MaxValue, (ulong)st.lengthMs * st.rate / 1000UL * st.channels * st.bytesPerSample);
        }

        public RESULT playSound(Sound sound, ChannelGroup channelgroup, bool paused, out Channel channel)
        {
            channel = default;
            if (FmodHandles.Get<SoundState>(sound.handle) == null) return RESULT.ERR_INVALID_HANDLE;
            channel.handle = FmodHandles.Add(new ChannelState { sound = sound.handle, paused = paused });
            return RESULT.OK;
        }

        public RESULT createDSPByType(DSP_TYPE type, out DSP dsp)
        {
            dsp = new DSP { handle = FmodHandles.Add(new DSPState { type = type }) };
            return RESULT.OK;
        }

        public RESULT getMasterChannelGroup(out ChannelGroup channelgroup)
        {
            if (masterGroup == IntPtr.Zero) masterGroup = FmodHandles.Add(new ChannelGroupState());
            channelgroup = new ChannelGroup { handle = masterGroup };
            return RESULT.OK;
        }

        public RESULT getMasterSoundGroup(out SoundGroup soundgroup)
        {
            if (masterSoundGroup == IntPtr.Zero) masterSoundGroup = FmodHandles.Add(new object());
            soundgroup = new SoundGroup { handle = masterSoundGroup };
            return RESULT.OK;
        }
    }

    public partial struct Sound
    {
        public IntPtr handle;
        public bool hasHandle() => handle != IntPtr.Zero;
        public void clearHandle() => handle = IntPtr.Zero;

        public RESULT release()
        {
            SoundState st = FmodHandles.Get<SoundState>(handle);
            if (st == null) return RESULT.ERR_INVALID_HANDLE;
            if (st.data != IntPtr.Zero) Marshal.FreeHGlobal(st.data);
            st.data = IntPtr.Zero;
            FmodHandles.Remove(handle);
            return RESULT.OK;
        }

        public RESULT setMode(MODE mode)
        {
            SoundState st = FmodHandles.Get<SoundState>(handle);
            if (st == null) return RESULT.ERR_INVALID_HANDLE;
            st.mode = (st.mode & ~(MODE.LOOP_OFF | MODE.LOOP_NORMAL)) | mode;
            return RESULT.OK;
        }

        public RESULT getLength(out uint length, TIMEUNIT lengthtype)
        {
            length = 0;
            SoundState st = FmodHandles.Get<SoundState>(handle);
            if (st == null) return RESULT.ERR_INVALID_HANDLE;
            length = lengthtype == TIMEUNIT.MS ? st.lengthMs : lengthtype == TIMEUNIT.PCMBYTES ? st.pcmBytes : st.pcmBytes / (st.channels * st.bytesPerSample);
            return RESULT.OK;
        }

        // Only a user-created sound (OPENUSER) has a buffer to hand out.
        public RESULT @lock(uint offset, uint length, out IntPtr ptr1, out IntPtr ptr2, out uint len1, out uint len2)
        {
            ptr1 = ptr2 = IntPtr.Zero; len1 = len2 = 0;
            SoundState st = FmodHandles.Get<SoundState>(handle);
            if (st == null || st.data == IntPtr.Zero || offset >= st.pcmBytes) return st == null ? RESULT.ERR_INVALID_HANDLE : RESULT.ERR_INVALID_PARAM;
            ptr1 = st.data + (int)offset;
            len1 = Math.Min(length, st.pcmBytes - offset);
            return RESULT.OK;
        }

        public RESULT unlock(IntPtr ptr1, IntPtr ptr2, uint len1, uint len2) => FmodHandles.Get<SoundState>(handle) == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
    }

    public partial struct Channel
    {
        public IntPtr handle;
        public bool hasHandle() => handle != IntPtr.Zero;
        public void clearHandle() => handle = IntPtr.Zero;
        ChannelState State => FmodHandles.Get<ChannelState>(handle) is ChannelState c && FmodHandles.Get<SoundState>(c.sound) != null ? c : null;

        public RESULT stop()
        {
            if (State == null) return RESULT.ERR_INVALID_HANDLE;
            FmodHandles.Remove(handle);
            return RESULT.OK;
        }

        /// <summary>
        /// playing starts true and nothing here clears it, so a channel reports playing until stop
        /// removes it; FMOD reports false once a sound that does not loop has ended.
        /// </summary>
        public RESULT isPlaying(out bool isplaying)
        {
            ChannelState c = State;
            isplaying = c != null && c.playing;
            return c == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPaused(bool paused) { ChannelState c = State; if (c == null) return RESULT.ERR_INVALID_HANDLE; c.paused = paused; return RESULT.OK; }
        public RESULT getPaused(out bool paused) { ChannelState c = State; paused = c != null && c.paused; return c == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
        public RESULT setVolume(float volume) { ChannelState c = State; if (c == null) return RESULT.ERR_INVALID_HANDLE; c.volume = volume; return RESULT.OK; }
        public RESULT getVolume(out float volume) { ChannelState c = State; volume = c?.volume ?? 0f; return c == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
    }

    public partial struct ChannelGroup
    {
        public IntPtr handle;
        internal static ChannelGroup Create() => new ChannelGroup { handle = FmodHandles.Add(new ChannelGroupState()) };

        public RESULT addDSP(int index, DSP dsp)
        {
            ChannelGroupState g = FmodHandles.Get<ChannelGroupState>(handle);
            DSPState d = FmodHandles.Get<DSPState>(dsp.handle);
            if (g == null || d == null) return RESULT.ERR_INVALID_HANDLE;
            g.dsps.Insert(index < 0 || index > g.dsps.Count ? g.dsps.Count : index, dsp);
            d.active = true;
            return RESULT.OK;
        }
    }

    public partial struct SoundGroup { public IntPtr handle; }

    public partial struct DSP
    {
        public IntPtr handle;

        public RESULT getActive(out bool active)
        {
            DSPState d = FmodHandles.Get<DSPState>(handle);
            active = d != null && d.active;
            return d == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setParameterInt(int index, int value)
        {
            DSPState d = FmodHandles.Get<DSPState>(handle);
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.ints[index] = value;
            return RESULT.OK;
        }

        // No audio runs through the DSP: its data is all zeros (an FFT with no channels).
        public RESULT getParameterData(int index, out IntPtr data, out uint length)
        {
            data = FmodHandles.ZeroBlock; length = 64;
            return FmodHandles.Get<DSPState>(handle) == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
