/*
 * Describes an outgoing call: type "dialCall", the destination to call, a queueId that stays 0
 * unless assigned, and a random id.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Requests
{
    [ExcludeFromCodeCoverage]
    public class DialRequest
    {
        private string _type = "dialCall";
        private string? _destination;
        private int _queueId;
        /// <summary>
        /// Seeded from a new Guid's hash, this gives each instance an id from 1 to int.MaxValue -
        /// 1.
        /// </summary>
        private int _id = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);

        public DialRequest()
        {
        }

        public string type
        {
            get => _type;
            set => _type = value;
        }

        public string? destination
        {
            get => _destination;
            set => _destination = value;
        }

        public int queueId
        {
            get => _queueId;
            set => _queueId = value;
        }

        public int id
        {
            get => _id;
            set => _id = value;
        }
    }
}
