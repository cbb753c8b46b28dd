/*
 * Holds one nullable flag whose default is null rather than false.
 */
namespace ZalsaTor.Models.Data
{
    public class AgentConfiguration
    {
        public bool? answerAutomaticallyOnWebRTC { get; set; }
    }
}
