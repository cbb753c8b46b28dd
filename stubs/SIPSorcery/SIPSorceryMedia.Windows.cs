// Stand-in for SIPSorceryMedia.Windows (not served here): only the members ZalsaTor calls.
// The endpoint opens no device: it reports no formats, records nothing, and starting or closing
// it completes at once.

using SIPSorcery.Media;
using SIPSorceryMedia.Abstractions;

namespace SIPSorceryMedia.Windows
{
    public class WindowsAudioEndPoint
    {
        public WindowsAudioEndPoint(AudioEncoder audioEncoder, int audioOutDeviceIndex, int audioInDeviceIndex, bool option)
        {
        }

#pragma warning disable CS0067 // Never raised: the stand-in has no device to fail or record from.
        public event Action<string>? OnAudioSourceError;

        public event Action<string>? OnAudioSinkError;

        public event Action<uint, byte[]>? OnAudioSourceEncodedSample;
#pragma warning restore CS0067

        /// <summary>No microphone behind the stand-in, so no formats.</summary>
        public List<AudioFormat> GetAudioSourceFormats() => [];

        public Task StartAudio() => Task.CompletedTask;

        public Task CloseAudio() => Task.CompletedTask;
    }
}
