/*
 * Declares an internal class whose only member is an empty public constructor.
 */
namespace ZalsaTor.Services.TPPCommunications
{
    class TPPFacade
    {
        public TPPFacade()
        {
        }
    }
}
