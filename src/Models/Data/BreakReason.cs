/*
 * Plain data for a break reason: id, name, description and a numeric type.
 */
namespace ZalsaTor.Models.Data
{
    public class BreakReason
    {
        public int id {  get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int type { get; set; }
    }
}
