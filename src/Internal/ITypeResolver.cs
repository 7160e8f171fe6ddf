#pragma warning disable CA2201, CA1720, CS1591
using System;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// The general definition for a type resolver which using fixed fully qualified name or guid, even other format is also acceptable. It provides a potential mechanism for plug in technology.
    /// </summary>
    public interface ITypeResolver
    {
        /// <summary>
        /// Gets the type by name.
        /// </summary>
        /// <param name="typeName">Name of the specified type.</param>
        /// <returns>The type that relative to the specified name.</returns>
        Type GetType(string typeName);
    }
}
