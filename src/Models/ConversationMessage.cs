using ZalsaTor.Models.Data;

namespace ZalsaTor.Models
{
    /// <summary>
    /// One row per conversation in the list view, built by ConversationFilter from the latest
    /// message seen for each conversation id.
    /// </summary>
    public class ConversationMessage
    {
        public string? ConversationId { get; set; } // Static ID for all ConversationItems in this conversation
        public string? FromDisplayName { get; set; } // Display name of the sender
        public string? FromInternalDisplayName { get; set; } // Internal display name of the sender
        public string? FromUri { get; set; } // SIP URI of the sender
        public string? Content { get; set; } // Message content
        public string? From { get; set; } // From field in specialised format
        public Message? LastMessage { get; set; } // Reference to the full message object
        public int MessageCount { get; set; } // Number of messages in this conversation
    }
}
