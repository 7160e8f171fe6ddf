using System;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// An FDT version, such as 1.2, 1.2.1 or 2.0.
    /// </summary>
    public sealed class FDTVersion
    {
        /// <summary>
        /// Equality follows System.Version, which compares every component. So "1.2" and "1.2.0"
        /// are different FDT versions.
        /// </summary>
        private readonly Version _version;

        private FDTVersion(Version version)
        {
            _version = version;
        }

        /// <summary>
        /// Gets the FDT version 2.0.
        /// </summary>
        public static FDTVersion FdtVersion2 { get; } = Parse("2.0");

        /// <summary>
        /// Gets the FDT version 1.2.1.
        /// </summary>
        public static FDTVersion FdtVersion121 { get; } = Parse("1.2.1");

        /// <summary>
        /// Parses an FDT version from its string form.
        /// </summary>
        /// <param name="version">The version string, as written by <see cref="ToString"/>.</param>
        /// <returns>The FDT version.</returns>
        public static FDTVersion Parse(string version)
        {
            // Version.Parse needs two to four numeric components. "2" or null throws.
            return new FDTVersion(Version.Parse(version));
        }

        /// <summary>
        /// Determines whether two FDT versions are equal.
        /// </summary>
        public static bool operator ==(FDTVersion a, FDTVersion b)
        {
            // This is the static object.Equals, which handles nulls before calling the override.
            // Using == here would call this operator again.
            return Equals(a, b);
        }

        /// <summary>
        /// Determines whether two FDT versions differ.
        /// </summary>
        public static bool operator !=(FDTVersion a, FDTVersion b)
        {
            return !Equals(a, b);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is FDTVersion other && _version.Equals(other._version);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return _version.GetHashCode();
        }

        /// <summary>
        /// Returns the version string that <see cref="Parse"/> reads.
        /// </summary>
        /// <returns>The version string.</returns>
        public override string ToString()
        {
            return _version.ToString();
        }
    }
}
