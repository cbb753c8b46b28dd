/*
 * Pairs an integer feature id with an integer level.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class LoginFeature
    {
        public int id { get; set; }
        public int level { get; set; }
    }
}
