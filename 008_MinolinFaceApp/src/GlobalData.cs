namespace Minolin.Face.App
{
    /// <summary>
    /// Holds the one settings instance that Main loads and every window reads and saves.
    /// </summary>
    public static class GlobalData
    {
        public static Minolin.Face.Socket.Settings Settings;
    }
}
