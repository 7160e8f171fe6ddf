namespace OEMFDTContainer.Runtime.Tools
{
    /// <summary>
    /// The bus address of an FDT 1.2.x DTM, with the bus information it belongs to.
    /// </summary>
    public class BusAddress
    {
        /// <summary>
        /// Initializes a new instance of <see cref="BusAddress"/>.
        /// </summary>
        /// <param name="busInformationXml">The bus information XML.</param>
        /// <param name="busAddressString">The bus address.</param>
        public BusAddress(string busInformationXml, string busAddressString)
        {
            BusInformationXml = busInformationXml;
            BusAddressString = busAddressString;
        }

        /// <summary>
        /// Gets the bus information XML.
        /// </summary>
        public string BusInformationXml { get; }

        /// <summary>
        /// Gets the bus address.
        /// </summary>
        public string BusAddressString { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this is the active bus address.
        /// </summary>
        public bool IsActiveBusAddress { get; set; }
    }
}
