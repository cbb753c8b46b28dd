namespace ZalsaTor.Interfaces;

/// <summary>
/// Carries SystmOne XML requests over TCP, one request and its response for each call.
/// </summary>
public interface ITPPSocketProvider
{
    /// <summary>
    /// Sends a TPP SystmOne XML message to a TCP server and receives the response.
    /// </summary>
    /// <remarks>
    /// Parameters such as SystmOne Host, Port, etc.
    /// are provided through Properties of this class.
    /// This method blocks asynchronously until a response is received or the 
    /// ReceiveTimeout duration has elapsed.
    /// <br />
    /// Throws ArgumentNullExceptions if any of 
    /// the required parameters are missing.
    /// Throws ArgumentExceptions if the provided SDS XML is missing.
    /// </remarks>
    /// <param name="message">TPP SystmOne XML request message to send</param>
    /// <param name="receiveTimeout">Timeout for receive operation</param>
    /// <returns>TPP SystmOne response XML message</returns>
    string TPPConnect(string message, int receiveTimeout);
}
