namespace ZalsaTor.Models.Requests
{
    /// <summary>
    /// The "@type" values of the WebRTC socket's messages that the client acts on.
    /// </summary>
    public static class ZalsaTorMessageType
    {
        public const string AuthenticationResponse = "authenticationResponse";
        public const string KeepAliveRequest = "socketKeepAlive";
        public const string CreateCall = "createCall";
        /// <summary>
        /// The server ends the call with the same cleardown message the client sends.
        /// </summary>
        public const string RequestEnd = "callCleardown";
        public const string IceCandidate = "iceCandidate";
    }
}
