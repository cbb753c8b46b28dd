/*
 * Pairs a value with its units, both kept as strings, so the value is never parsed to a number
 * here.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class NumericValue
{
    private string _value;
    private string _units;

    public NumericValue()
	{
	}

    public string Value
    {
        get { return _value; }
        set { _value = value; }
    }

    public string Units
    {
        get { return _units; }
        set { _units = value;}
    }
}
