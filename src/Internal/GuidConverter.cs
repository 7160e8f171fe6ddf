using System;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// Converts GUIDs to the strings under which they are compared.
    /// </summary>
    internal static class GuidConverter
    {
        /// <summary>
        /// Converts a GUID to its upper case string in braces.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns>The GUID string.</returns>
        public static string GuidToString(Guid guid)
        {
            // "B" gives the 38-character form {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}. Upper-casing
            // makes equal GUIDs give equal strings under ordinal comparison.
            return guid.ToString("B").ToUpperInvariant();
        }
    }
}
