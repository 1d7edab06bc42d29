// Stand-in for the maker's CommonControls library: the localizer.
namespace Bravevia.Laser.CommonControls
{
    /// <summary>
    /// Gives the text of a key in the current language. No language tables ship with the project,
    /// so every key gives its default text.
    /// </summary>
    public static class Localizer
    {
        public static string LS(string key, string defaultText)
        {
            return defaultText;
        }
    }
}
