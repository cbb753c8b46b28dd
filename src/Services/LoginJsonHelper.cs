/*
 * Builds the JSON body for a login call by filling a LoginRequest and serialising it with
 * Json.NET.
 */
using System.Diagnostics.CodeAnalysis;
using ZalsaTor.Enums;
using ZalsaTor.Models.Requests;
using Newtonsoft.Json;

namespace ZalsaTor.Services;

public class LoginJsonHelper
{
    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    public LoginJsonHelper()
    {
    }

    public static string Create(
        string user,
        string password,
        string organisationPostfix,
        ContactMethod? contactMethod = null,
        string? contactNumber = null)
    {
        // supportsContactMethodPrompt is always true, and agentType comes from the static
        // AppSettings. contactMethod and contactNumber are passed as given, null by default.
        var loginRequest = new LoginRequest
        {
            username = user,
            password = password,
            organisationPostfix = organisationPostfix,
            agentType = AppSettings.AgentType,
            supportsContactMethodPrompt = true,
            contactMethod = contactMethod,
            contactNumber = contactNumber
        };

        return JsonConvert.SerializeObject(loginRequest);
    }
}
