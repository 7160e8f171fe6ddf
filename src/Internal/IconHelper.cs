using System;
using System.Drawing;
using System.IO;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// Internal icon-specific helper methods and functions.
    /// </summary>
    internal static class IconHelper
    {
        /// <summary>
        /// Creates an <see cref="Icon"/> object from the specified file path.
        /// </summary>
        /// <param name="filePath">The path and name of the icon source file.</param>
        /// <returns>Returns a new <see cref="Icon"/> object in case of successful icon creation, otherwise <c>null</c>.</returns>
        public static Icon CreateIcon(string filePath)
        {
            // Both a missing file and any exception while loading the icon give null, so callers
            // need only one null check.
            try
            {
                if (!File.Exists(filePath))
                    return null;

                return new Icon(filePath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static string SerializeIcon(Icon icon)
        {
            if (icon == null)
                return null;

            using (var ms = new MemoryStream())
            {
                // Icon.Save writes the icon's bytes, and Base64 turns them into a string that can
                // be stored. DeserializeIcon reverses both steps.
                icon.Save(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        internal static Icon DeserializeIcon(string base64IconData)
        {
            if (string.IsNullOrEmpty(base64IconData))
                return null;

            // Unlike CreateIcon, this does not catch errors, so invalid Base64 or invalid icon
            // data throws.
            using (var ms = new MemoryStream(Convert.FromBase64String(base64IconData)))
                return new Icon(ms);
        }
    }
}
