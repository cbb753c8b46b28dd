/*
 * Links an OriginalAuthorUser with a system date kept as an unparsed string. User stays null until
 * set because the constructor assigns nothing.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class OriginalAuthor
{
    private OriginalAuthorUser _user;
    private string _systemDate;

    public OriginalAuthor()
	{
	}

    public OriginalAuthorUser User
	{
        get { return _user; }
        set { _user = value; }
    }

    public string SystemDate
	{
        get { return _systemDate; }
        set { _systemDate = value; }
    }
}
