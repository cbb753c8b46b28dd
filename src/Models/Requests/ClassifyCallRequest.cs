/*
 * Describes a call classification. callId names the call, and data wraps a single integer, so the
 * value sits nested inside a data object. type is fixed to "classifyCall", and id is drawn at
 * random on construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Requests
{
    public class ClassifyCallRequest
    {
        private string _type = "classifyCall";
        private string? _callId;
        private ClassifyCallData? _data;
        /// <summary>
        /// The id lies from 1 to int.MaxValue - 1. The Guid-derived seed keeps instances built back
        /// to back from sharing a Random sequence.
        /// </summary>
        private int _id = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);

        public ClassifyCallRequest()
        {
        }

        public string type
        {
            get => _type;
            set => _type = value;
        }

        public string? callId
        {
            get => _callId;
            set => _callId = value;
        }

        public ClassifyCallData? data
        {
            get => _data;
            set => _data = value;
        }

        public int id
        {
            get => _id;
            set => _id = value;
        }
    }

    public class ClassifyCallData
    {
        private int _value;

        public ClassifyCallData()
        {
        }

        /// <summary>
        /// Defaults to 0 when not assigned.
        /// </summary>
        public int value
        {
            get => _value;
            set => _value = value;
        }
    }
}
