using System;
using System.Collections.Generic;

namespace OEMFDTContainer.Runtime.Tools
{
    /// <summary>
    /// Resolves the well-known names of FDT identifiers.
    /// </summary>
    internal static class HumanReadableNameResolver
    {
        private static readonly Dictionary<Guid, string> WellKnownBusCategories = new Dictionary<Guid, string>
        {
            { new Guid("036D1498-387B-11D4-86E1-00E0987270B9"), "HART" },
        };

        /// <summary>
        /// Gets the well-known name of a bus category.
        /// </summary>
        /// <param name="busCategoryId">The bus category's identifier.</param>
        /// <returns>The well-known name, or <paramref name="busCategoryId"/> itself when it has none.</returns>
        public static string GetWellKnownNameForBusCategory(string busCategoryId)
        {
            return Guid.TryParse(busCategoryId, out var id) && WellKnownBusCategories.TryGetValue(id, out var name) ? name : busCategoryId;
        }
    }
}
