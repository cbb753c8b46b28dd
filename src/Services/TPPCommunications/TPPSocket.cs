/*
 * Sends one ASCII message over a fresh TCP connection and returns the ASCII-decoded reply, or a
 * short code string when connecting, sending or reading fails. Each call opens and disposes its
 * own TcpClient, so nothing is shared between calls.
 */
using ZalsaTor.Services.TPPCommunications;
using System;
using System.Net.Sockets;

#nullable disable
namespace ZalsaTor.Services.TPPCommunications
{
    public static class TPPSocket
    {
        public static string TPPConnect(string message, int receiveTimeout, string host, int port = 40700)
        {
            byte[] bytes;
            TcpClient tcpClient;
            string response;
            // A write that blocks longer than 5000 ms throws and is reported as ErrorSending.
            int sendTimeout = 5000;
            response = string.Empty;
            try
            {
                tcpClient = new TcpClient(host, port);
                try
                {
                    bytes = System.Text.Encoding.ASCII.GetBytes(message);
                    tcpClient.ReceiveTimeout = receiveTimeout;
                    tcpClient.SendTimeout = sendTimeout;
                    try
                    {
                        NetworkStream stream = tcpClient.GetStream();
                        stream.Write(bytes, 0, bytes.Length);
                        // The message buffer is replaced by a 25600-byte read buffer; longer
                        // replies are appended over several reads.
                        bytes = new byte[25600];
                        // A reply can come in several reads: it is whole once its
                        // ClientIntegrationResponse element closes or the server closes the connection.
                        int length;
                        while ((length = stream.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            response += System.Text.Encoding.ASCII.GetString(bytes, 0, length);
                            // TrimEnd lets whitespace or a newline after the closing tag still
                            // count as a complete reply.
                            if (response.TrimEnd().EndsWith("</ClientIntegrationResponse>")) break;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure after connecting, a read timeout included, returns
                        // ErrorSending and drops any partial reply.
                        return setExMessage("Sending data in read/write loop");
                    }
                }
                finally
                {
                    if (tcpClient != null)
                        tcpClient.Dispose();
                }
            }
            catch (ArgumentNullException ex)
            {
                // A null host or message lands here: the exception is printed and the still-empty
                // response is returned.
                Console.WriteLine("ArgumentNullException: {0}", ex);
            }
            catch (SocketException)
            {
                return setExMessage("Socket exception");
            }
            return response;
        }

        /// <summary>
        /// Maps the two fixed descriptions to codes; any other text yields ArgumentNullException.
        /// </summary>
        private static string setExMessage(string ExceptionMessage)
        {
            string code = string.Empty;
            if (ExceptionMessage == "Sending data in read/write loop")
                code = "ErrorSending";
            else if (ExceptionMessage == "Socket exception")
                code = "SocketException";
            else
                code = "ArgumentNullException";
            return code;
        }
    }
}
