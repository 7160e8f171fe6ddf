using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using OEMFDTContainer.Runtime.Persistence.Version320.Resources;

namespace OEMFDTContainer.Runtime.Persistence.Version320
{
    /// <summary>
    /// Contains topology node-specific engineering data.
    /// </summary>
    [DataContract]
    public sealed class TopologyNodeEngineeringData
    {
        /// <summary>
        /// The member names are short keys that form the stored format. Renaming "tnt" or any other
        /// key stops existing data from reading back into that member.
        /// </summary>
        [DataMember(Name = "tnt")]
        private TopologyNodeType _type;

        /// <summary>
        /// Initializes a new instance of <see cref="TopologyNodeEngineeringData"/>.
        /// </summary>
        public TopologyNodeEngineeringData()
        {
            // The lists start empty so callers can add to them without null checks. DataContract
            // deserialization does not run this constructor, so a list absent from the data stays
            // null after Deserialize.
            ChildNodes = new List<string>();
            ParentNodes = new List<string>();
            ChannelIDs = new List<string>();
            ChannelLabels = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TopologyNodeEngineeringData"/> and sets the node's ID.
        /// </summary>
        /// <param name="nodeId">The node's unique identifier string.</param>
        public TopologyNodeEngineeringData(string nodeId) : this()
        {
            // Chaining to this() makes the lists initialized here as well.
            NodeId = nodeId;
        }

        /// <summary>
        /// Gets/sets the node's type.
        /// </summary>
        public TopologyNodeType Type
        {
            get => _type;
            set => _type = value;
        }

        /// <summary>
        /// Gets/sets the node's unique identifier string.
        /// </summary>
        [DataMember(Name = "ni")]
        public string NodeId { get; set; }

        /// <summary>
        /// Gets/sets an enumeration of the node's child nodes.
        /// </summary>
        [DataMember(Name = "cns")]
        public List<string> ChildNodes { get; set; }

        /// <summary>
        /// Gets/sets an enumeration of the node's parent nodes.
        /// </summary>
        [DataMember(Name = "pns")]
        public List<string> ParentNodes { get; set; }

        /// <summary>
        /// Gets/sets an enumeration of the node's channel IDs.
        /// </summary>
        [DataMember(Name = "cis")]
        public List<string> ChannelIDs { get; set; }

        /// <summary>
        /// Gets/sets an enumeration of the node's channel labels.
        /// </summary>
        [DataMember(Name = "cls")]
        public List<string> ChannelLabels { get; set; }

        /// <summary>
        /// Gets/sets the node's channel's ID.
        /// </summary>
        [DataMember(Name = "ci")]
        public string ChannelId { get; set; }

        /// <summary>
        /// Gets/sets the node's channel's designation.
        /// </summary>
        [DataMember(Name = "cc")]
        public string ChannelCaption { get; set; }

        /// <summary>
        /// Gets/sets protocol support information containers of the node.
        /// </summary>
        [DataMember(Name = "sp")]
        public Fdt.BusCategory[] SupportedProtocols { get; set; }

        /// <summary>
        /// Serializes this instance to a sequence of byte.
        /// </summary>
        /// <returns>The serialized content representing this object instance.</returns>
        public byte[] Serialize()
        {
            // Need to use a concrete serializer - otherwise a serializer service is the one of deciding.
            throw new InvalidOperationException(MessagesResources.ProjectEngineeringFormatNotSupported);
        }

        /// <summary>
        /// Creates a new instance of <see cref="TopologyNodeEngineeringData"/> based on serialized data.
        /// </summary>
        /// <param name="data">Sequence of byte representing this object type serialized.</param>
        /// <returns>The new instance.</returns>
        /// <exception cref="DataCorruptionException">The data is corrupt and could not be de-serialized correctly.</exception>
        public static TopologyNodeEngineeringData Deserialize(byte[] data)
        {
            // Reading goes through StandardSerializer. Serialize on this type always throws, so
            // writing has to happen through a serializer chosen outside this class. The two must
            // agree on the same contract keys.
            return new StandardSerializer().Deserialize<TopologyNodeEngineeringData>(data);
        }
    }
}
