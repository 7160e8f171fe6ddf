using System;
using System.Linq;
using OEMFDTContainer.Runtime.Tools;

namespace OEMFDTContainer.Runtime.Persistence.Version320
{
	/// <summary>
	/// Contains the bus type information.
	/// </summary>
	internal class Fdt1BusProtocolInfo
	{
		/// <summary>
		/// Gets or sets the bus category.
		/// </summary>
		/// <value>
		/// The bus category.
		/// </value>
		public Fdt.BusCategory BusCategory { get; set; }

		/// <summary>
		/// Gets or sets the physical layers.
		/// </summary>
		/// <value>
		/// The physical layers.
		/// </value>
		public Fdt.FdtList<Fdt.Dtm.Network.PhysicalLayer> PhysicalLayers { get; set; }

		/// <summary>
		/// Returns the specified list, or <c>null</c> if it is <c>null</c> or empty.
		/// </summary>
		/// <typeparam name="T">The item type.</typeparam>
		/// <param name="items">The items.</param>
		/// <returns>The list, or <c>null</c>.</returns>
		private Fdt.FdtList<T> GetPhysicalLayerList<T>(Fdt.FdtList<T> items) where T : Fdt.FdtDatatype<T>
		{
			// Null and empty lists both come back as null, so callers test only one case; a
			// non-empty list is returned as the same instance.
			if ( items == null || items.Count <= 0 )
			{
				return null;
			}
			return items;
		}
	}
}
