// Stand-in for the FDT 2 framework (namespace Fdt): only the members that the persistence library calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fdt
{
    /// <summary>
    /// Base of the FDT data types.
    /// </summary>
    /// <typeparam name="T">The derived data type.</typeparam>
    [DataContract]
    public abstract class FdtDatatype<T> where T : FdtDatatype<T>
    {
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>The copy.</returns>
        public T Clone()
        {
            return (T) MemberwiseClone();
        }
    }

    /// <summary>
    /// A list of FDT data types.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class FdtList<T> : List<T> where T : FdtDatatype<T>
    {
        /// <summary>
        /// Initializes a new, empty instance of the <see cref="FdtList{T}"/> class.
        /// </summary>
        public FdtList()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FdtList{T}"/> class with the specified items.
        /// </summary>
        /// <param name="items">The items.</param>
        public FdtList(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Creates a copy of this list and of its items.
        /// </summary>
        /// <returns>The copy.</returns>
        public FdtList<T> Clone()
        {
            return new FdtList<T>(this.Select(a => a?.Clone()));
        }
    }

    /// <summary>
    /// A protocol that a DTM supports or requires.
    /// </summary>
    [DataContract]
    public class BusCategory : FdtDatatype<BusCategory>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BusCategory"/> class.
        /// </summary>
        /// <param name="protocolId">The protocol identifier.</param>
        /// <param name="protocolName">The protocol name.</param>
        /// <param name="communicationType">The communication type.</param>
        public BusCategory(Guid protocolId, string protocolName, CategoryType communicationType)
        {
            ProtocolId = protocolId;
            ProtocolName = protocolName;
            CommunicationType = communicationType;
        }

        /// <summary>
        /// The way a DTM uses a protocol: FDT 1.2.x names it by the parent DTM or by the data flow, FDT 2 by its need.
        /// </summary>
        public enum CategoryType
        {
            /// <summary>The DTM supports the protocol.</summary>
            Supported = 0,

            /// <summary>The DTM requires the protocol.</summary>
            Required = 1,

            /// <summary>The protocol carries data: supported.</summary>
            Data = Supported,

            /// <summary>The protocol controls the DTM: required.</summary>
            Control = Required,

            /// <summary>The DTM's own protocol: supported.</summary>
            Local = Supported,

            /// <summary>The protocol of a gateway: required.</summary>
            Gateway = Required,
        }

        /// <summary>
        /// Gets the protocol identifier.
        /// </summary>
        [DataMember]
        public Guid ProtocolId { get; private set; }

        /// <summary>
        /// Gets the protocol name.
        /// </summary>
        [DataMember]
        public string ProtocolName { get; private set; }

        /// <summary>
        /// Gets the communication type.
        /// </summary>
        [DataMember]
        public CategoryType CommunicationType { get; private set; }
    }

    /// <summary>
    /// A data set format.
    /// </summary>
    [DataContract]
    public class DatasetFormat : FdtDatatype<DatasetFormat>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetFormat"/> class.
        /// </summary>
        /// <param name="id">The format identifier.</param>
        public DatasetFormat(Guid id)
        {
            Id = id;
        }

        /// <summary>
        /// Gets the format identifier.
        /// </summary>
        [DataMember]
        public Guid Id { get; private set; }
    }
}
