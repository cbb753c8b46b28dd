using ZalsaTor.Services.TPPCommunications;
using System;
using System.Net.Sockets;

#nullable disable
namespace ZalsaTor.Services.TPPCommunications
{
    public static class TPPSocket
    {
        /// <summary>
        /// Sends one ASCII message and returns the reply text, or one of the codes "ErrorSending"
        /// or "SocketException" on failure. Callers must tell a reply from these codes by comparing
        /// the returned string.
        /// </summary>
        public static string TPPConnect(string message, int _ReceiveTimeout, string host, int port = 40700)
        {
            byte[] bytes;
            TcpClient tcpClient;
            string str1;
            string str2;
            int receiveTimeout = _ReceiveTimeout;
            // Sending times out after five seconds; the receive timeout comes from the caller, in
            // milliseconds.
            int num = 5000;
            str1 = string.Empty;
            try
            {
                tcpClient = new TcpClient(host, port);
                try
                {
                    // ASCII encoding turns any non-ASCII character in the message into '?', so
                    // names with accents are not sent as given.
                    bytes = System.Text.Encoding.ASCII.GetBytes(message);
                    tcpClient.ReceiveTimeout = receiveTimeout;
                    tcpClient.SendTimeout = num;
                    try
                    {
                        NetworkStream stream = tcpClient.GetStream();
                        stream.Write(bytes, 0, bytes.Length);
                        bytes = new byte[25600];
                        // A reply can come in several reads: it is whole once its
                        // ClientIntegrationResponse element closes or the server closes the connection.
                        int length;
                        while ((length = stream.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            str1 += System.Text.Encoding.ASCII.GetString(bytes, 0, length);
                            if (str1.TrimEnd().EndsWith("</ClientIntegrationResponse>")) break;
                        }
                    }
                    catch (Exception)
                    {
                        str2 = setExMessage("Sending data in read/write loop");
                        return str2;
                    }
                }
                finally
                {
                    if (tcpClient != null)
                        ((IDisposable)tcpClient).Dispose();
                }
            }
            catch (ArgumentNullException ex)
            {
                Console.WriteLine("ArgumentNullException: {0}", ex);
            }
            catch (SocketException)
            {
                str2 = setExMessage("Socket exception");
                return str2;
            }
            return str1;
        }

        /// <summary>
        /// Maps the fixed failure texts used above to short codes; any other text gives
        /// "ArgumentNullException".
        /// </summary>
        private static string setExMessage(string ExceptionMessage)
        {
            string str = string.Empty;
            if (ExceptionMessage == "Sending data in read/write loop")
                str = "ErrorSending";
            else if (ExceptionMessage == "Socket exception")
                str = "SocketException";
            else
                str = "ArgumentNullException";
            return str;
        }
    }
}
