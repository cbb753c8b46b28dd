/*
 * Groups a flat message list into one summary per conversation, keyed by ConversationId and kept
 * in the order each conversation first appears. Each summary holds the text of the latest message
 * seen for its id and a count of the messages that share that id. Sender fields other than From
 * are set to null here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaTor.Models.Data;
using ZalsaTor.Services;

namespace ZalsaTor.Models
{
    public class ConversationFilter
    {
        private Dictionary<string, string?> conversationDisplayNameCache = new Dictionary<string, string?>(); // Cache for conversation display names

        public ConversationFilter()
        {
        }

        /// <summary>
        /// Builds the summaries in one pass. conversationDict finds an existing summary by id, and
        /// conversationMessages keeps the first-seen order for the result. A null or empty input
        /// returns a new empty list, not null.
        /// </summary>
        public List<ConversationMessage> ConversationList(List<Message> messages)
        {
            if (messages == null || messages.Count == 0)
            {
                return new List<ConversationMessage>();
            }

            var conversationMessages = new List<ConversationMessage>();
            var conversationDict = new Dictionary<string, ConversationMessage>();

            foreach (var message in messages)
            {
                var conversationId = message.ConversationId;
                // From is the text before the first '-', so an id "A-B" yields "A", and an id with
                // no dash yields the whole id. A null id, or one starting with '-', makes this
                // null or empty, and the message is skipped below.
                var otherPartyString = conversationId?.Split('-').FirstOrDefault();
                
                if (string.IsNullOrEmpty(otherPartyString))
                {
                    continue;
                }

                // Later messages overwrite Content and LastMessage, so the summary follows list
                // order rather than any timestamp. Ids X, Y, X give two entries, with X counting 2
                // and holding the third message's text.
                if (conversationDict.TryGetValue(conversationId, out var existingConversation))
                {
                    // Update existing conversation
                    existingConversation.Content = message.Output;
                    existingConversation.LastMessage = message;
                    existingConversation.MessageCount++;
                }
                else
                {
                    var conversationMessage = new ConversationMessage
                    {
                        ConversationId = conversationId,
                        From = otherPartyString,
                        FromUri = null,
                        FromDisplayName = null,
                        FromInternalDisplayName = null,
                        LastMessage = message,
                        MessageCount = 1,
                        Content = message.Output
                    };
                    conversationDict[conversationId] = conversationMessage;
                    conversationMessages.Add(conversationMessage);
                }
            }

            return conversationMessages;
        }
    }
}
