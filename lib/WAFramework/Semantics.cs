namespace WAFramework
{
    /// <summary>
    /// The semantics by which presets reference each other; joined with "/" they form semantic paths.
    /// </summary>
    public static class Semantics
    {
        public const string PROFILE = "Profile";
        public const string CONTENT = "Content";
        public const string LAYOUT = "Layout";
        public const string BORDER = "Border";
        public const string TEXT_WATERMARK = "TextWatermark";
        public const string IMAGE_WATERMARK = "ImageWatermark";
        public const string OVERLAY = "Overlay";
        public const string SIGNATURE = "Signature";
    }
}
