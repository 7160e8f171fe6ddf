using System;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// Resolves types using standard assembly qualified type names.
    /// </summary>
    internal class SimpleTypeResolver : ITypeResolver
    {
        public Type GetType(string qualifiedTypeName)
        {
            if (string.IsNullOrEmpty(qualifiedTypeName))
                throw new ArgumentException(nameof(qualifiedTypeName));

            // With throwOnError set to true, an unresolvable name throws instead of returning
            // null.
            return Type.GetType(qualifiedTypeName, true);
        }
    }
}
