/*
 * Holds a supplier id, an organisation id and an environment endpoint, plus a flag for showing a
 * screen pop on answer.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class EmisDetailsResponse
    {
        public string? supplierId { get; set; }
        public string? emisOrganisationId { get; set; }
        public string? environmentEndpoint { get; set; }
        public bool displayScreenPopOnAnswer { get; set; }
    }
}
