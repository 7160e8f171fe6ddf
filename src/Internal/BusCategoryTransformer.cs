using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Fdt;
using Fdt.Dtm.Network;
using OEMFDTContainer.Runtime.Tools;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
	/// <summary>
	/// Transforms XML strings to FDT2 bus category instances
	/// </summary>
	internal static class BusCategoryTransformer
	{
		/// <summary>
		/// Gets <see cref="Fdt1BusProtocolInfo"/> instances from the all buscategories in the xml document.
		/// </summary>
		/// <param name="xml">
		/// The FDT1.2 conform xml bus information string
		/// </param>
		/// <returns>An array of FDT2 <see cref="Fdt1BusProtocolInfo"/></returns>
		public static Fdt1BusProtocolInfo[] GetBusProtocolInfos(string xml)
		{
			var document = new XmlDocument();
			var nsMgr = new XmlNamespaceManager(document.NameTable);
			nsMgr.AddNamespace("FDT", "http://www.fdt-jws.com/Fdt12/BusInformation");
			document.LoadXml(xml);

			var returnValue = new List<Fdt1BusProtocolInfo>();

			// Extract all BusCategory nodes.
			XmlNodeList busCategoryNodes = document.SelectNodes("//FDT:BusCategory", nsMgr);
			if (busCategoryNodes != null && busCategoryNodes.Count > 0)
			{
				foreach (XmlNode busCategoryNode in busCategoryNodes)
				{
					XmlNodeList parentDtmNodes = busCategoryNode.SelectNodes("FDT:ParentDTM", nsMgr);

					if (parentDtmNodes != null && parentDtmNodes.Count > 0)
					{
						// Local is the type when the text matches neither value. The type is not
						// reset for each node, so ParentDTM nodes [Gateway, Other] give Gateway
						// twice.
						Fdt.BusCategory.CategoryType categoryType = Fdt.BusCategory.CategoryType.Local; // default

						// Only supports the classes Gateway and Local.
						foreach (XmlNode parentDtmNode in parentDtmNodes)
						{
							// The match ignores case, so "GATEWAY" and "Gateway" both count.
							switch (parentDtmNode.InnerText.ToLower())
							{
								case "gateway":
									categoryType = Fdt.BusCategory.CategoryType.Gateway;
									break;
								case "local":
									categoryType = Fdt.BusCategory.CategoryType.Local;
									break;
							}

							// One protocol info is added per ParentDTM node, so a category with
							// two ParentDTM nodes gives two entries.
							returnValue.Add(GetBusProtocolInfo(busCategoryNode, nsMgr, categoryType));
						}
					}
					else
					{
						// A category without ParentDTM gives exactly one Local entry.
						returnValue.Add(GetBusProtocolInfo(busCategoryNode, nsMgr, Fdt.BusCategory.CategoryType.Local));
					}
				}
			}
			// XML without BusCategory nodes gives an empty array.
			return returnValue.ToArray();
		}

		/// <summary>
		/// Gets a <see cref="Fdt1BusProtocolInfo"/> instance from a bus information XML string.
		/// </summary>
		/// <param name="busInformationXml">
		/// The bus information XML.
		/// </param>
		/// <param name="categoryType">The bus category type.</param>
		/// <returns>The protocol info</returns>
		public static Fdt1BusProtocolInfo GetBusProtocolInfo(string busInformationXml, Fdt.BusCategory.CategoryType categoryType)
		{
			return ParseBusProtocolInfo(busInformationXml, categoryType);
		}

		/// <summary>
		/// Gets a <see cref="Fdt1BusProtocolInfo"/> instance from an xml node.
		/// </summary>
		/// <param name="busCategoryNode">
		/// An XML node that contains all information 
		/// allow to create a list of FDT2 bus protocol infos.
		/// </param>
		/// <param name="nsMgr">
		/// The XmlNamespaceManager that contains the fdt namespace
		/// </param>
		/// <param name="categoryType">The category type.</param>
		/// <returns>The protocol info</returns>
		private static Fdt1BusProtocolInfo GetBusProtocolInfo(XmlNode busCategoryNode, XmlNamespaceManager nsMgr, Fdt.BusCategory.CategoryType categoryType)
		{
			return ParseBusProtocolInfo(busCategoryNode, nsMgr, categoryType);
		}

		/// <summary>
		/// Parses a <see cref="Fdt1BusProtocolInfo"/> instance from a bus information XML string.
		/// </summary>
		/// <param name="busInformationXml">An XML string that contains all information allow 
		/// to create a list of FDT2 bus category.</param>
		/// <param name="categoryType">The category type.</param>
		/// <returns></returns>
		private static Fdt1BusProtocolInfo ParseBusProtocolInfo(string busInformationXml, Fdt.BusCategory.CategoryType categoryType)
		{
			var document = new XmlDocument();
			var nsMgr = new XmlNamespaceManager(document.NameTable);
			nsMgr.AddNamespace("FDT", "http://www.fdt-jws.com/Fdt12/BusInformation");
			document.LoadXml(busInformationXml);
			// Only the first BusCategory in the document is used. If there is none,
			// ArgumentException is thrown.
			XmlNode busCategoryNode = document.SelectSingleNode("//FDT:BusCategory", nsMgr);
			if (busCategoryNode == null)
			{
				throw new ArgumentException("BusCategory node does not exist in server");
			}
			return ParseBusProtocolInfo(busCategoryNode, nsMgr, categoryType);
		}

		/// <summary>
		/// Parses a <see cref="Fdt1BusProtocolInfo"/> instance from an xml node.
		/// </summary>
		/// <param name="busCategoryNode">An XML node that contains all information allow 
		/// to create a list of FDT2 bus category.</param>
		/// <param name="nsMgr">
		/// The XmlNamespaceManager that contains the fdt namespace
		/// </param>
		/// <param name="categoryType">The category type.</param>
		/// <returns>The protocol info</returns>
		private static Fdt1BusProtocolInfo ParseBusProtocolInfo(XmlNode busCategoryNode, XmlNamespaceManager nsMgr, Fdt.BusCategory.CategoryType categoryType)
		{
			XmlAttributeCollection attributeCollection = busCategoryNode.Attributes;
			// Attributes is null only for nodes that are not elements. A missing ID throws
			// NullReferenceException, and ID text that is not a GUID makes new Guid throw
			// FormatException.
			if (attributeCollection == null)
			{
				throw new ArgumentException("bus category node must contain an id attribute");
			}

			// Create a FDT2 busCategory instance
			string guidString = attributeCollection["ID"].Value;
			string protocolName = ProtocolName(guidString, attributeCollection);
			var busCategory = CreateBusCategory(guidString, protocolName, categoryType);

			// Create list of FDT2 physical layers
			IEnumerable<PhysicalLayer> physicalLayers = CreatePhysicalLayers(busCategoryNode.SelectNodes("FDT:SupportedPhysicalLayer", nsMgr));
			return new Fdt1BusProtocolInfo { BusCategory = busCategory, PhysicalLayers = new Fdt.FdtList<PhysicalLayer>(physicalLayers) };
		}

		/// <summary>
		/// Creates a FDT2 <see cref="BusCategory"/> instance.
		/// </summary>
		/// <param name="busCategoryId">
		/// The bus category ID
		/// </param>
		/// <param name="protocolName">
		/// The protocol name
		/// </param>
		/// <param name="categoryType">
		/// The category type.
		/// </param>
		/// <returns>
		/// A  FDT2 <see cref="BusCategory"/> instance.
		/// </returns>
		private static Fdt.BusCategory CreateBusCategory(string busCategoryId, string protocolName, Fdt.BusCategory.CategoryType categoryType)
		{
			return new Fdt.BusCategory(new Guid(busCategoryId), protocolName, categoryType);
		}

		/// <summary>
		/// Creates FDT2 <see cref="PhysicalLayer"/> 
		/// from a list of supported physical layer nodes.
		/// </summary>
		/// <param name="supportedPhysicalLayerNodes">The list of supported physical layer nodes</param>
		/// <returns>
		/// A FDT2 <see cref="PhysicalLayer"/>.
		/// </returns>
		private static IEnumerable<PhysicalLayer> CreatePhysicalLayers(XmlNodeList supportedPhysicalLayerNodes)
		{
			var returnValue = new List<PhysicalLayer>();
			if (supportedPhysicalLayerNodes != null)
			{
				// Iterate through the physical layers
				foreach (var supportedPhysicalLayerNode in supportedPhysicalLayerNodes)
				{
					PhysicalLayer physicalLayer = CreatePhysicalLayer((XmlNode)supportedPhysicalLayerNode);
					returnValue.Add(physicalLayer);
				}
			}
			// An empty result is replaced by one unknown physical layer, so the list handed to
			// Fdt1BusProtocolInfo is never empty.
			if (returnValue.Count == 0)
			{
				returnValue.Add(PhysicalLayer.CreateUnknownPhysicalLayer());
			}
			return returnValue;
		}

		/// <summary>
		/// Creates a FDT2 <see cref="PhysicalLayer"/> from an XML physical layer node. 
		/// </summary>
		/// <param name="node">
		/// The XML node.
		/// </param>
		/// <returns>
		/// A FDT2 <see cref="PhysicalLayer"/>.
		/// </returns>
		private static PhysicalLayer CreatePhysicalLayer(XmlNode node)
		{
			XmlAttributeCollection attributeCollection = node.Attributes;
			string guidString = attributeCollection["ID"].Value;
			XmlAttribute nameAttrib = attributeCollection["Name"];
			// Name is optional and becomes empty. ID is required, as for the category.
			string name = nameAttrib != null ? nameAttrib.Value : string.Empty;

			return new PhysicalLayer(new Guid(guidString), name);
		}

		/// <summary>
		/// Gets the protocol name.
		/// </summary>
		/// <param name="guidString">
		/// The GUID string.
		/// </param>
		/// <param name="attribs">
		/// The attributes.
		/// </param>
		/// <returns>the protocol name (BusCategory.ProtocolName) for FDT2</returns>
		private static string ProtocolName(string guidString, XmlAttributeCollection attribs)
		{
			// A result equal to the input, compared case-sensitively, is taken as "no well-known
			// name". The VendorId attribute is then used, or an empty string when it is missing or
			// empty.
			string protocolName = HumanReadableNameResolver.GetWellKnownNameForBusCategory(guidString);
			// FDT 1.2 allows vendor specific names
			if (protocolName == guidString)
			{
				XmlAttribute vendorIdAttrib = attribs["VendorId"];
				if (vendorIdAttrib == null || string.IsNullOrEmpty(vendorIdAttrib.Value))
				{
					protocolName = string.Empty;
				}
				if (vendorIdAttrib != null && false == string.IsNullOrEmpty(vendorIdAttrib.Value))
				{
					protocolName = vendorIdAttrib.Value;
				}
			}
			return protocolName;
		}
	}
}
