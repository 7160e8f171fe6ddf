namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// A data set format that an FDT 1.2.1 device type XML names.
    /// </summary>
    internal class DataSetFormat
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DataSetFormat"/> with an unspecified support level.
        /// </summary>
        /// <param name="id">The format's identifier, its language name in the XML.</param>
        /// <param name="region">The format's region, which is not kept.</param>
        public DataSetFormat(string id, string region)
            : this(id, region, SupportLevelEnum.Unspecified)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DataSetFormat"/>.
        /// </summary>
        /// <param name="id">The format's identifier, its language name in the XML.</param>
        /// <param name="region">The format's region, which is not kept.</param>
        /// <param name="supportLevel">The format's support level, which is not kept.</param>
        public DataSetFormat(string id, string region, SupportLevelEnum supportLevel)
        {
            // Only the identifier is kept. Formats that differ only in region or support level
            // cannot be told apart after construction.
            ID = id;
        }

        /// <summary>
        /// The level at which a DTM supports a data set format.
        /// </summary>
        public enum SupportLevelEnum
        {
            /// <summary>The XML names no level.</summary>
            Unspecified,

            /// <summary>Data sets of the format can be read.</summary>
            Read,

            /// <summary>Data sets of the format can be read and written.</summary>
            ReadWrite,
        }

        /// <summary>
        /// Gets the format's identifier.
        /// </summary>
        public string ID { get; }
    }
}
