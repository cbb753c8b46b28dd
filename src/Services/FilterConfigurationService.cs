/*
 * Reads one JSON settings file shipped under the application's Assets/AppSettings folder and takes
 * four filter sections from its PatientAlertsPageSettings object. Each section is deserialized
 * with case-insensitive property names. A missing file, missing section, parse error or empty
 * Configurations array all produce a newly constructed default filter instead of an exception.
 * Every loader reads and parses the file again, so results are not shared or cached.
 */
using ZalsaTor.Models;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace ZalsaTor.Services;

/// <summary>
/// Simple filter configuration service that can be used while dependency injection is being established
/// </summary>
public static class FilterConfigurationService
{
    /// <summary>
    /// Load patient alert filter configuration directly from file
    /// </summary>
    /// <returns>PatientAlertFilter configuration</returns>
    public static PatientAlertFilter LoadPatientAlertFilter()
    {
        // Any exception, including a deserialization error, is swallowed and ends in the default
        // filter below.
        try
        {
            var configElement = LoadConfigurationFile();
            // LoadConfigurationFile returns null for a missing or unreadable file, so HasValue
            // covers both cases.
            if (configElement.HasValue && 
                configElement.Value.TryGetProperty("PatientAlertsPageSettings", out var pageSettings) &&
                pageSettings.TryGetProperty("PatientAlertFilter", out var filterElement))
            {
                // The section's raw JSON is deserialized on its own, so only property names in
                // this section must match the filter type, in any case.
                var filter = JsonSerializer.Deserialize<PatientAlertFilter>(filterElement.GetRawText(), new JsonSerializerOptions 
                { 
                    PropertyNameCaseInsensitive = true 
                });
                
                // An empty Configurations array is treated the same as a missing section, so the
                // default object is returned.
                if (filter?.Configurations != null && filter.Configurations.Length > 0)
                {
                    return filter;
                }
            }
        }
        catch (Exception)
        {
        }

        // Return default configuration if loading fails
        return new PatientAlertFilter();
    }

    /// <summary>
    /// Load patient reminder filter configuration directly from file
    /// </summary>
    /// <returns>PatientReminderFilter configuration</returns>
    public static PatientReminderFilter LoadPatientReminderFilter()
    {
        try
        {
            // Same steps as the alert loader, reading the PatientReminderFilter section.
            var configElement = LoadConfigurationFile();
            if (configElement.HasValue && 
                configElement.Value.TryGetProperty("PatientAlertsPageSettings", out var pageSettings) &&
                pageSettings.TryGetProperty("PatientReminderFilter", out var filterElement))
            {
                var filter = JsonSerializer.Deserialize<PatientReminderFilter>(filterElement.GetRawText(), new JsonSerializerOptions 
                { 
                    PropertyNameCaseInsensitive = true 
                });
                
                if (filter?.Configurations != null && filter.Configurations.Length > 0)
                {
                    return filter;
                }
            }
        }
        catch (Exception)
        {
        }

        // Return default configuration if loading fails
        return new PatientReminderFilter();
    }

    /// <summary>
    /// Load patient allergy filter configuration directly from file
    /// </summary>
    /// <returns>PatientAllergyFilter configuration</returns>
    public static PatientAllergyFilter LoadPatientAllergyFilter()
    {
        try
        {
            // Same steps, reading the PatientAllergyFilter section.
            var configElement = LoadConfigurationFile();
            if (configElement.HasValue && 
                configElement.Value.TryGetProperty("PatientAlertsPageSettings", out var pageSettings) &&
                pageSettings.TryGetProperty("PatientAllergyFilter", out var filterElement))
            {
                var filter = JsonSerializer.Deserialize<PatientAllergyFilter>(filterElement.GetRawText(), new JsonSerializerOptions 
                { 
                    PropertyNameCaseInsensitive = true 
                });
                
                if (filter?.Configurations != null && filter.Configurations.Length > 0)
                {
                    return filter;
                }
            }
        }
        catch (Exception)
        {
        }

        // Return default configuration if loading fails
        return new PatientAllergyFilter();
    }

    /// <summary>
    /// Load patient referral filter configuration directly from file
    /// </summary>
    /// <returns>PatientReferralFilter configuration</returns>
    public static PatientReferralFilter LoadPatientReferralFilter()
    {
        try
        {
            // Same steps, reading the PatientReferralFilter section.
            var configElement = LoadConfigurationFile();
            if (configElement.HasValue && 
                configElement.Value.TryGetProperty("PatientAlertsPageSettings", out var pageSettings) &&
                pageSettings.TryGetProperty("PatientReferralFilter", out var filterElement))
            {
                var filter = JsonSerializer.Deserialize<PatientReferralFilter>(filterElement.GetRawText(), new JsonSerializerOptions 
                { 
                    PropertyNameCaseInsensitive = true 
                });
                
                if (filter?.Configurations != null && filter.Configurations.Length > 0)
                {
                    return filter;
                }
            }
        }
        catch (Exception)
        {
        }

        // Return default configuration if loading fails
        return new PatientReferralFilter();
    }

    /// <summary>
    /// Returns the parsed root element, or null when the file is absent or cannot be read or
    /// parsed.
    /// </summary>
    private static JsonElement? LoadConfigurationFile()
    {
        try
        {
            // The path is built from the application base directory, not the current working
            // directory.
            var configPath = Path.Combine(AppContext.BaseDirectory, "Assets", "AppSettings", "_CC-Config.json");
            if (File.Exists(configPath))
            {
                var jsonString = File.ReadAllText(configPath);
                return JsonSerializer.Deserialize<JsonElement>(jsonString);
            }
        }
        catch (Exception)
        {
            // Ignore and return null
        }

        return null;
    }
}
