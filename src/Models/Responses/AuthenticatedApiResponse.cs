/*
 * Pairs a numeric status code with the response content as a string.
 */
using System.Diagnostics.CodeAnalysis;
namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class AuthenticatedApiResponse
    {
        public int StatusCode { get; set; }
        public string? Content { get; set; }
    }
}
