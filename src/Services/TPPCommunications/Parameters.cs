namespace ZalsaTor.Services.TPPCommunications
{
    /// <summary>
    /// Stand-in for the hidden parameter-set lookup of the TPP requests: hands back its own key.
    /// </summary>
    public static class Parameters
    {
        public static string main => nameof(main);
    }
}
