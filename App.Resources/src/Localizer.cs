using FENVOTRO.Util;

namespace App.Resources
{
    /// <summary>
    /// The app's hidden strings, looked up through EmbeddedResources.
    /// </summary>
    public static class Localizer
    {
        public static string lc(int id)
        {
            return EmbeddedResources.GetString(id);
        }

        public static string GetString(int id)
        {
            return EmbeddedResources.GetString(id);
        }
    }
}
