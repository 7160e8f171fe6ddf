using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
	/// <summary>
	/// The file paths of the bitmaps that a device type XML names.
	/// </summary>
	public class BitmapCollection : ReadOnlyCollection<string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BitmapCollection"/> class.
		/// </summary>
		/// <param name="xmlDescription">The XML device type description.</param>
		public BitmapCollection(string xmlDescription)
			: base(ParseBitmapNames(xmlDescription))
		{
		}

		/// <summary>
		/// Parses the bitmap names.
		/// </summary>
		/// <param name="xmlDescription">The XML description.</param>
		/// <returns>The file paths of the bitmaps.</returns>
		private static IList<string> ParseBitmapNames(string xmlDescription)
		{
			var document = new XmlDocument();
			var nsMgr = new XmlNamespaceManager(document.NameTable);
			// Bitmap elements are looked up in the DeviceTypeDTM namespace, but FilePath is read
			// from the BusInformation namespace. A DTMBitmap without that attribute throws
			// NullReferenceException. Malformed XML makes LoadXml throw XmlException.
			nsMgr.AddNamespace("FDT", "http://www.fdt-jws.com/Fdt12/DTM/DeviceTypeDTM");
			document.LoadXml(xmlDescription);

			var result = new List<string>();
			foreach (XmlNode node in document.SelectNodes("//FDT:DTMDeviceType/FDT:Bitmaps/FDT:DTMBitmap", nsMgr))
			{
				result.Add(node.Attributes["FilePath", "http://www.fdt-jws.com/Fdt12/BusInformation"].Value);
			}
			return result;
		}
	}
}
