using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZalsaTor.Services.TPPCommunications
{
    // sends the request to the server and received the response

    internal class TPPWebsocket
    {
        private IPHostEntry hostinfo;
        private IPAddress serverAddr;
        private IPEndPoint endPoint;
        private Socket socket;

        private  bool init = false;

        public TPPWebsocket()
        {
        }

        /// <summary>
        /// Resolves and connects unless a connected socket is waiting for sendMessage; the first
        /// address returned by DNS is always the one used.
        /// </summary>
        public void setupSocket()
        {
            if (!init)
            {
                hostinfo = Dns.GetHostEntry("pandemicregister.tpp-uk.com");
                serverAddr = hostinfo.AddressList[0];
                endPoint = new IPEndPoint(serverAddr, 11000);
                socket = new Socket(this.endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                // Connect to the remote endpoint.
                socket.Connect(endPoint);
                init = true;
            }
        }

        public byte[] sendMessage (byte[] requestBytes)
        {
            setupSocket();
            // The server closes the connection after its reply, so this socket serves one call and
            // is released after it; the next call connects again.
            using var connection = socket;
            init = false;

            int sentBytesSum = 0;
            // Send may accept only part of the buffer, so it is called again from the first unsent
            // byte until all is sent.
            while (sentBytesSum < requestBytes.Length)
            {
                sentBytesSum += socket.Send(requestBytes, sentBytesSum, requestBytes.Length - sentBytesSum, SocketFlags.None);
            }

            byte[] receivedBytes = new byte[10240];
            char[] receivedChars = new char[10240];
            var reply = new System.IO.MemoryStream();

            // Reads until the server closes the connection, which returns 0, so this blocks if the
            // server keeps it open.
            while (true)
            {
                var receivedByteCount = socket.Receive(receivedBytes);
                if (receivedByteCount == 0)
                    break;

                reply.Write(receivedBytes, 0, receivedByteCount);
                var receivedCharCount = Encoding.ASCII.GetChars(receivedBytes, 0, receivedByteCount, receivedChars, 0);
                Console.Out.Write(receivedChars, 0, receivedCharCount);
            }

            // Returns every byte of the reply, in the order read.
            return reply.ToArray();
        }
    }
}
