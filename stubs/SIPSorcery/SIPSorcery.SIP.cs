// Stand-in for SIPSorcery (not served here): only the members ZalsaTor calls.

namespace SIPSorcery.SIP
{
    /// <summary>
    /// ZalsaTor names this namespace in a using (ViewModels/MainWindowViewModel.cs) but calls
    /// nothing in it. A namespace exists in a referenced assembly only through a public type, so
    /// this empty class holds it.
    /// </summary>
    public static class SIPStandIn
    {
    }
}
