/*
 * None is zero, so an unset PageType field reads as None.
 */
namespace ZalsaTor.Models;
public enum PageType
{
    None,
    Login,
    Patient,
    Search,
    History,
}
