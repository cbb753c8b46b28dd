// Stand-in for SIPSorcery (not served here): only the members ZalsaTor calls.

namespace SIPSorcery.Media
{
    /// <summary>
    /// The encoder handed to the audio endpoint. The stand-in encodes nothing; the two flags are
    /// kept only so the app's call <c>new AudioEncoder(false, false)</c> fits.
    /// </summary>
    public class AudioEncoder
    {
        public AudioEncoder(bool option1, bool option2)
        {
        }
    }
}
