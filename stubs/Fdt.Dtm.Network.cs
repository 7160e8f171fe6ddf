// Stand-in for the FDT 2 framework (namespace Fdt.Dtm.Network): only the members that the persistence library calls.
using System;
using System.Runtime.Serialization;

namespace Fdt.Dtm.Network
{
    /// <summary>
    /// A physical layer of a protocol.
    /// </summary>
    [DataContract]
    public class PhysicalLayer : FdtDatatype<PhysicalLayer>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicalLayer"/> class.
        /// </summary>
        /// <param name="id">The physical layer identifier.</param>
        /// <param name="name">The physical layer name.</param>
        public PhysicalLayer(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>Gets the physical layer identifier.</summary>
        [DataMember]
        public Guid Id { get; private set; }

        /// <summary>Gets the physical layer name.</summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Creates the physical layer that stands for a layer nobody named.
        /// </summary>
        /// <returns>The unknown physical layer.</returns>
        public static PhysicalLayer CreateUnknownPhysicalLayer()
        {
            return new PhysicalLayer(Guid.Empty, "Unknown");
        }
    }

    /// <summary>
    /// A bus address of an FDT 2 DTM.
    /// </summary>
    [DataContract]
    public class AddressInfo
    {
        /// <summary>Gets or sets the address.</summary>
        [DataMember]
        public string Address { get; set; }
    }
}
