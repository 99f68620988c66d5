using FENVOTRO.Util;

namespace BrivaNix
{
    /// <summary>
    /// The editor's hidden strings, handed on to EmbeddedResources; nothing is decoded here.
    /// </summary>
    public static class StringResources
    {
        public static string LookupString(int id)
        {
            return EmbeddedResources.GetString(id);
        }
    }
}
