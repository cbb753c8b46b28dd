/*
 * Carries an agent's optional contact method and pstn string as plain settable data.
 */
using ZalsaTor.Enums;

namespace ZalsaTor.Models.Data
{
    public class Agent
    {
        public ContactMethod? contactMethod { get; set; }
        public string pstn { get; set; }
    }
}
