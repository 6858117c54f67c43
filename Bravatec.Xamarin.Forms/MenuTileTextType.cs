namespace Bravatec.Xamarin.Forms.Menu.Enums
{
    /// <summary>
    /// How a menu tile's name is written (Options.MenuTileTextType, applied with
    /// StringExtentions.Format).
    /// </summary>
    public enum MenuTileTextType
    {
        /// <summary>The name as it is.</summary>
        Normal,

        /// <summary>The name in upper case.</summary>
        Upper,

        /// <summary>The name in lower case.</summary>
        Lower
    }
}
