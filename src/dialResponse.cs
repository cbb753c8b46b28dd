/*
 * Plain holder for a dial reply: strings type, request and status, a nested data object and an
 * integer id.
 */
#pragma warning disable IDE1006 // Naming Styles
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor
{
    [ExcludeFromCodeCoverage]
    class dialResponse
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
        public data data { get; set; }
        public int id { get; set; }
    }
}
