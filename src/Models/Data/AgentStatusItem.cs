/*
 * Plain entry for a status choice: a numeric id, a display name and a selection flag.
 */
namespace ZalsaTor.Models.Data
{
    public class AgentStatusItem
    {
        public int StatusId { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
