/*
 * Holds one named state constant, DEATH, with the value 11.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase
{
    public static class CurrentStateValues
    {
        public const int DEATH = 11;
    }
}
