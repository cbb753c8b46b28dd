// Stand-in for SIPSorceryMedia.Abstractions (not served here): only the members ZalsaTor calls.

namespace SIPSorceryMedia.Abstractions
{
    /// <summary>An audio format; the stand-in's endpoint reports none, so none is ever made.</summary>
    public class AudioFormat
    {
        public AudioCodecsEnum Codec { get; set; }
    }

    /// <summary>The audio codecs; only the one the app names.</summary>
    public enum AudioCodecsEnum
    {
        PCMU,
    }
}
