namespace CanvasLib
{
    public static class BuilderLibConstants
    {
        /// <summary>
        /// Size in pixels of the window icon.
        /// </summary>
        public const int LOGO_SIZE = 32;
    }
}
