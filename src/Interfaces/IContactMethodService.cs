/*
 * Asynchronously fetches and sets the contact method; a second setter also takes a number, and
 * every call accepts an optional cancellation token.
 */
using ZalsaTor.Enums;
using ZalsaTor.Models.Responses;

namespace ZalsaTor.Interfaces;

public interface IContactMethodService
{
    Task<ContactMethodResponse> GetContactMethodAsync(CancellationToken cancellationToken = default);

    Task<string> SetContactMethodAsync(ContactMethod contactMethod, CancellationToken cancellationToken = default);

    Task<string> SetContactMethodNumberAsync(ContactMethod contactMethod, string number, CancellationToken cancellationToken = default);
}
