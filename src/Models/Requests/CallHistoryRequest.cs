/*
 * Describes a call-history query. type is fixed to "callHistory", limit defaults to 50 and
 * fromDate stays 0 unless set.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Requests
{
    public class CallHistoryRequest
    {
        private string _type = "callHistory";
        private int _limit = 50; // default value
        private long _fromDate;
        /// <summary>
        /// Draws an id from 1 to int.MaxValue - 1 using a Random seeded from a new Guid's hash, so
        /// requests built in the same instant still get independent values.
        /// </summary>
        private int _id = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);

        public CallHistoryRequest()
        {
        }

        public string type
        {
            get => _type;
            set => _type = value;
        }

        public int limit
        {
            get => _limit;
            set => _limit = value;
        }

        public long fromDate
        {
            get => _fromDate;
            set => _fromDate = value;
        }

        public int id
        {
            get => _id;
            set => _id = value;
        }
    }
}
