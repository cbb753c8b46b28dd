/*
 * Event data carrying a received message and the raw JSON it came from. The constructor rejects a
 * null value for either with ArgumentNullException, so handlers can read both without null checks.
 */
using System;
using ZalsaTor.Models.Responses;

namespace ZalsaTor.Models.Events
{
    public class MessageReceivedEventArgs : EventArgs
    {
        private readonly ReceivedMessage _message;
        private readonly string _rawJson;

        public MessageReceivedEventArgs(ReceivedMessage message, string rawJson)
        {
            _message = message ?? throw new ArgumentNullException(nameof(message));
            _rawJson = rawJson ?? throw new ArgumentNullException(nameof(rawJson));
        }

        public ReceivedMessage Message => _message;
        public string RawJson => _rawJson;
    }
}
