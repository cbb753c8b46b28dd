/*
 * Wraps a list of Holder objects that the constructor starts empty, though the setter may replace
 * it, even with null.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class HolderList
{
    private List<Holder> _holders;
    public HolderList()
    {
        Holders = new List<Holder>();
    }

    public List<Holder> Holders
    {
        get { return _holders; }
        set { _holders = value; }
    }
}
