#pragma warning disable IDE1006 // Naming Styles
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor
{
    /// <summary>
    /// Error reply shape; property names must match the serialized field names.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class ErrorResponse
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
        public string error { get; set; }
    }
}
