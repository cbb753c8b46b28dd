/*
 * Wraps parsing of one phone number in a region, which defaults to PhoneNumber.UK_Alpha2. If
 * parsing fails, the number is left null instead of throwing. After that, every format property
 * returns an empty string and IsValid is false.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using PhoneNumbers;
using NLog;
using Windows.Graphics;
using Microsoft.UI.Xaml;
using System.Net.WebSockets;
using System.Text.Json;

namespace ZalsaTor.Models;

public class ParsedPhoneNumber
{
    /// <summary>
    /// A single PhoneNumberUtil instance shared by every parsed number.
    /// </summary>
    private static readonly PhoneNumberUtil Util = PhoneNumberUtil.GetInstance();
    private readonly PhoneNumbers.PhoneNumber _parsedNumber;
    private readonly string _region;

    public ParsedPhoneNumber(string input, string region = PhoneNumber.UK_Alpha2)
    {
        _region = region;
        try
        {
            // Passing the region lets national-format input that has no country code resolve
            // against that region.
            _parsedNumber = Util.Parse(input, region);
        }
        catch (NumberParseException)
        {
            _parsedNumber = null;
        }
    }

    // E.164 format, including the leading '+'
    public string E164 => _parsedNumber == null
        ? string.Empty
        : Util.Format(_parsedNumber, PhoneNumberFormat.E164);

    // Local national format
    public string Local => _parsedNumber == null
        ? string.Empty
        : Util.Format(_parsedNumber, PhoneNumberFormat.NATIONAL);

    // International format
    public string International => _parsedNumber == null
        ? string.Empty
        : Util.Format(_parsedNumber, PhoneNumberFormat.INTERNATIONAL);

    // Whether the parse succeeded and the number is valid in the given region
    public bool IsValid =>
        _parsedNumber != null && Util.IsValidNumberForRegion(_parsedNumber, _region);

    /// <summary>
    /// Strips the leading plus from E164. For example, "+447700900123" becomes "447700900123". An
    /// empty result stays empty.
    /// </summary>
    public string E164WithoutPlus => string.IsNullOrEmpty(E164) || !E164.StartsWith("+")
        ? E164
        : E164.Substring(1);
}
