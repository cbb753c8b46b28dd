/*
 * Declares an internal class whose only member is an empty constructor.
 */
namespace ZalsaTor.Services.EmisCommunications
{

    internal class EmisFacade
    {
        public EmisFacade()
        {
        }
    }
}
