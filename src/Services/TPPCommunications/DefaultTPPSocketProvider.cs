/*
 * Sends a TPP message through TPPSocket, first making sure the message ends with a line break, and
 * returns the reply string.
 */
using ZalsaTor.Interfaces;
using System;

namespace ZalsaTor.Services.TPPCommunications;

public class DefaultTPPSocketProvider : ITPPSocketProvider
{
    /// <summary>
    /// Read once, when the provider is created, from a fresh settings provider.
    /// </summary>
    private readonly string _host = new DefaultSettingsProvider().TppHost;

    public string TPPConnect(string message, int receiveTimeout)
    {
        if (!message.EndsWith(Environment.NewLine))
        {
            message += Environment.NewLine;
        }

        return TPPSocket.TPPConnect(message, receiveTimeout, _host);
    }
}
