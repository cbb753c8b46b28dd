/*
 * One ICE server entry: its URLs and an optional username and credential.
 */
namespace ZalsaTor.Models.Responses
{
    public class Ice
    {
        public List<string>? urls { get; set; }

        public string? username { get; set; }

        public string? credential { get; set; }
    }
}
