namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// One message of a conversation, as ConversationFilter groups it: the conversation it belongs
    /// to and its text.
    /// </summary>
    public class Message
    {
        public string? ConversationId { get; set; }
        public string? Output { get; set; }
    }
}
