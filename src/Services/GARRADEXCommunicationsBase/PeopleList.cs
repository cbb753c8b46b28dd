/*
 * Wraps a list of Person objects that the constructor creates empty, though the public setter can
 * replace it, null included.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class PeopleList
{
    private List<Person> _people;

    public PeopleList()
    {
        People = new List<Person>();
    }

    public List<Person> People
    {
        get { return _people; }
        set { _people = value; }
    }

}
