namespace ZalsaTor.Services.TPPCommunications
{
    /// <summary>
    /// Interface for socket operations with TPP system
    /// </summary>
    public interface ITPPSocketProvider
    {
        /// <summary>
        /// Establishes connection with TPP system and sends message
        /// </summary>
        /// <param name="message">Message to send</param>
        /// <param name="receiveTimeout">Timeout for receiving data in milliseconds</param>
        /// <returns>Response message or null if connection failed</returns>
        string TPPConnect(string message, int receiveTimeout);
    }
}
