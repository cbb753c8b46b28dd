/*
 * Carries a type and a callId, both null until assigned, plus an id drawn at random on
 * construction from 1 to int.MaxValue - 1.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Requests
{
    public class DisconnectRequest
    {
        private string _type;
        private string _callId;
        private int _id = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);

        public DisconnectRequest()
        {
        }

        public string type
        {
            get => _type;
            set => _type = value;
        }

        public string callId
        {
            get => _callId;
            set => _callId = value;
        }

        public int id
        {
            get => _id;
            set => _id = value;
        }
    }
}
