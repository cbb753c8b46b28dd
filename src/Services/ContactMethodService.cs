/*
 * Reads and changes the current contact method through one shared endpoint on an authenticated API
 * client. The GET reply is turned into a ContactMethodResponse with Newtonsoft. The two setters
 * post an anonymous object to the same endpoint and return the client's raw string reply without
 * parsing it.
 */
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Responses;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ZalsaTor.Services;

    public class ContactMethodService : IContactMethodService
    {
        private readonly IAuthenticatedApiClient _apiClient;

        public ContactMethodService(IAuthenticatedApiClient apiClient)
        {
            _apiClient = apiClient;
        }

    public async Task<ContactMethodResponse> GetContactMethodAsync(CancellationToken cancellationToken = default)
    {
        var raw = await _apiClient.GetAsync(LocationConfig.ContactMethodEndpoint, cancellationToken).ConfigureAwait(false);
        // An empty or whitespace-only body gives null instead of a deserialization attempt, so
        // callers must handle a null response.
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        return JsonConvert.DeserializeObject<ContactMethodResponse>(raw);
    }

    /// <summary>
    /// Only the ContactMethod property is posted here, with no Number.
    /// </summary>
    public Task<string> SetContactMethodAsync(ContactMethod contactMethod, CancellationToken cancellationToken = default)
        {
            return _apiClient.PostAsync(LocationConfig.ContactMethodEndpoint,
                                        new { ContactMethod = contactMethod },
                                        cancellationToken);
        }

    /// <summary>
    /// Same endpoint as SetContactMethodAsync, but the posted object also carries Number alongside
    /// the method.
    /// </summary>
    public Task<string> SetContactMethodNumberAsync(ContactMethod contactMethod, string number, CancellationToken cancellationToken = default)
        {
            return _apiClient.PostAsync(LocationConfig.ContactMethodEndpoint,
                                        new { ContactMethod = contactMethod, Number = number },
                                        cancellationToken);
        }
    }
