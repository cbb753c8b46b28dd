/*
 * Describes a channel availability change. type is fixed to "channelToggle", and
 * channelAvailability holds the list of entries, which is null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ZalsaTor.Models.Data;

namespace ZalsaTor.Models.Requests
{
    [ExcludeFromCodeCoverage]
    public class ChannelToggleRequest
    {
        private string _type = "channelToggle";
        private List<ChannelAvailabilityDto>? _channelAvailability;
        /// <summary>
        /// Gives each instance a random id from 1 to int.MaxValue - 1, using a Random seeded by a
        /// new Guid's hash.
        /// </summary>
        private int _id = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);

        public ChannelToggleRequest()
        {
        }

        public string type
        {
            get => _type;
            set => _type = value;
        }

        public List<ChannelAvailabilityDto>? channelAvailability
        {
            get => _channelAvailability;
            set => _channelAvailability = value;
        }

        public int id
        {
            get => _id;
            set => _id = value;
        }
    }
}
