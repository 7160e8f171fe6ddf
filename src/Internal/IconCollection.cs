using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Fdt.Dtm;
using OEMFDTContainer.Runtime.Tools;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
	/// <summary>
	/// The communication icon collection.
	/// </summary>
	internal class IconCollection
	{
		private string _all;
		private string _always;
		private string _never = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="IconCollection"/> class.
		/// </summary>
		/// <param name="type">The device or DTM type.</param>
		/// <param name="xmlDescription">The XML device type description.</param>
		public IconCollection(DtmCategory type, string xmlDescription)
		{
			_all = string.Empty;
			_always = string.Empty;
			_never = string.Empty;

			// Parsing runs after the fields are set, so any state with no matching icon node reads
			// as an empty string, never null.
			ParseIconNames(type, xmlDescription);
		}

		/// <summary>
		/// Gets the <see cref="System.String"/> with the specified index.
		/// </summary>
		public string this[DTMDeviceState index]
		{
			get
			{
				// Any state other than these three also yields an empty string.
				switch (index)
				{
					case DTMDeviceState.All:
						return _all;
					case DTMDeviceState.Always:
						return _always;
					case DTMDeviceState.Never:
						return _never;
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <param name="state">The state.</param>
		/// <returns></returns>
		public Icon GetIcon(DTMDeviceState state)
		{
			return IconHelper.CreateIcon(this[state]);
		}

		/// <summary>
		/// Parses the icon names.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="xmlDescription">The XML description.</param>
		private void ParseIconNames(DtmCategory type, string xmlDescription)
		{
			var isDevice = (DtmCategory.Device == type);

			// Load XML
			var document = new XmlDocument();
			var nsMgr = new XmlNamespaceManager(document.NameTable);
			string ns = isDevice ? "http://www.fdt-jws.com/Fdt12/DTM/DeviceTypeDTM" : "http://www.fdt-jws.com/Fdt12/BusInformation";
			nsMgr.AddNamespace("FDT", ns);
			document.LoadXml(xmlDescription);

			// Select all nodes
			string iconXPath = isDevice ? "//FDT:DTMDeviceType/FDT:Icons/FDT:DTMIcon" : "//FDT:BusCategory/FDT:Icon";
			XmlNodeList iconNodes = document.SelectNodes(iconXPath, nsMgr);
			// A description with no icon nodes is not an error; every state keeps its empty path.
			if (iconNodes == null || iconNodes.Count == 0)
			{
				return;
			}

			// Get the icon names from the nodes.
			foreach (XmlNode node in iconNodes)
			{
				XmlAttributeCollection attr = node.Attributes;
				var stateAttribute = attr["State"];
				string iconFile = isDevice ? attr["FilePath", "http://www.fdt-jws.com/Fdt12/BusInformation"].Value : attr["FilePath"].Value;

				// Make a file name out of a possible URL and URI
				iconFile = GetFilePath(iconFile);
				// A node without a State attribute is the default icon and fills the All slot.
				// When several nodes map to one slot, the last node in document order wins.
				if (stateAttribute == null)
				{
					// default icon
					_all = iconFile;
				}
				else
				{
					string attValue = stateAttribute.Value;
					// State values other than these three are ignored.
					switch (attValue)
					{
						case "All":
							_all = iconFile;
							break;
						case "Always":
							_always = iconFile;
							break;
						case "Never":
							_never = iconFile;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Gets the file path out of the parameter.
		/// </summary>
		/// <param name="iconReference">The icon reference.</param>
		/// <returns>File path out of the parameter.</returns>
		private string GetFilePath(string iconReference)
		{
			// Null or empty references are returned unchanged.
			if (string.IsNullOrEmpty(iconReference))
			{
				return iconReference;
			}

			try
			{
				var icon = new Uri(iconReference);
				return icon.LocalPath;
			}
			catch (UriFormatException)
			{
				// it is already a file path
				return iconReference;
			}
		}
	}
}
