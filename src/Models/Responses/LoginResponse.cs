/*
 * Holds a login reply: a token, a login time, privilege levels keyed by id text, and a feature
 * list, with lookups that take a numeric id and return a level.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class LoginResponse
    {
        public string token { get; set; }
        public long loginTime { get; set; }
        public Dictionary<string, int> userPrivileges { get; set; } = new();
        public List<LoginFeature> features { get; set; } = new();
        /// <summary>
        /// Find returns the first feature with a matching id, so any later duplicates are ignored;
        /// no match gives null.
        /// </summary>
        public int? GetFeatureLevel(int featureId) => features.Find(f => f.id == featureId)?.level;

        /// <summary>
        /// Does the same lookup as GetFeatureLevel, but reports a missing feature as false with
        /// level 0.
        /// </summary>
        public bool TryGetFeatureLevel(int featureId, out int level)
        {
            var feature = features.Find(f => f.id == featureId);

            if (feature is null)
            {
                level = 0;
                return false;
            }

            level = feature.level;
            return true;
        }

        /// <summary>
        /// Returns null rather than 0 when the privilege is absent.
        /// </summary>
        public int? GetUserPrivilege(int privilegeId) =>
            TryGetUserPrivilege(privilegeId, out var privilege) ? privilege : null;

        /// <summary>
        /// Privileges are keyed by the id's text, so id 7 looks up the key "7".
        /// </summary>
        public bool TryGetUserPrivilege(int privilegeId, out int privilege) =>
            userPrivileges.TryGetValue(privilegeId.ToString(), out privilege);
    }
}
