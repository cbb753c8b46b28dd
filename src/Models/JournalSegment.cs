/*
 * Four journal segment values, numbered from zero in declaration order.
 */
using ZalsaTor.Services.TPPCommunications;
using Newtonsoft.Json;
namespace ZalsaTor.Models;

public enum JournalSegment
{
    Reminders,
    Alerts,
    Sensitivities,
    Referrals
}
