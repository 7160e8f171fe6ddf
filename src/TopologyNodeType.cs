#pragma warning disable CA1707, CA1710, CA1711, CA1721, CA1811, CA2227

using OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders;

namespace OEMFDTContainer.Runtime.Persistence.Version320
{
    /// <summary>
    /// The type of the node of the DTM topology.
    /// </summary>
    public enum TopologyNodeType
    {
        /// <summary>
        /// The communication channel.
        /// </summary>
        CommChannelNode = 1,

        /// <summary>
        /// The DTM.
        /// </summary>
        DTMNode = 2,
    }
}
