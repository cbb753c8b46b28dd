/*
 * Holds one code as a value, its scheme and a display term, plus a mapped code and a mapped
 * scheme. All five are unchecked strings that start null, and Event uses this type twice, for Code
 * and TermID.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class MedicalCode
{ 
    private string _value;
    private string _scheme;
    private string _term;
    private string _mapCode;
    private string _mapScheme;
    public MedicalCode()
	{
	}

	public string Value
	{
        get { return _value; }
        set { _value = value;}
    }

	public string Scheme
	{
        get { return _scheme; }
        set { _scheme = value;}
    }

	public string Term
	{
        get { return _term; }
        set { _term = value;}
    }

    public string MapCode
    {
        get { return _mapCode; }
        set { _mapCode = value; }
    }

    public string MapScheme
    {
        get { return _mapScheme; }
        set { _mapScheme = value; }
    }
}
