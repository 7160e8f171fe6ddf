using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Fdt.Dtm;
using OEMFDTContainer.Runtime.Tools;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
	/// <summary>
	/// Represents one item of help information provided by the DTM.
	/// </summary>
	[Serializable]
	public class HelpInfo
	{
		private string _label;
		private string _fileUrl;
		private string _parameters;
		private string _help;
		private string _lcid;

		/// <summary>
		/// Initializes a new instance of the <see cref="HelpInfo"/> class.
		/// </summary>
		/// <param name="label">The label.</param>
		/// <param name="fileUrl">The file URL.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="help">The help.</param>
		/// <param name="lcid">The lcid.</param>
		private HelpInfo(string label, string fileUrl, string parameters, string help, string lcid)
		{
			// The constructor is private, so instances come only from the GetHelpInfos factories.
			SetLabel(label);
			SetFileUrl(fileUrl);
			SetParameters(parameters);
			SetHelp(help);
			SetLcid(lcid);
		}

		/// <summary>
		/// Gets the text that was provided by the DTM, which describes the help file.
		/// </summary>
		public string Label
		{
			get
			{
				return _label;
			}
		}

		/// <summary>
		/// Sets the label.
		/// </summary>
		/// <param name="label">The label.</param>
		private void SetLabel(string label)
		{
			_label = label;
		}

		/// <summary>
		/// Gets the name of the help file that DTM made available for environment.
		/// </summary>
		public string FileUrl
		{
			get
			{
				return _fileUrl;
			}
		}

		/// <summary>
		/// Sets the name of the file URL.
		/// </summary>
		/// <param name="fileUrl">The file URL.</param>
		private void SetFileUrl(string fileUrl)
		{
			_fileUrl = fileUrl;
		}

		/// <summary>
		/// Gets the parameters with which <see cref="P:Fdt.Dtm.Document.PathOrUrl" /> is to be executed.
		/// </summary>
		public string Parameters
		{
			get
			{
				return _parameters;
			}
		}

		/// <summary>
		/// Sets the parameters.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		private void SetParameters(string parameters)
		{
			_parameters = parameters;
		}

		/// <summary>
		/// Gets the name of the HTML help file context. If HTML help is not used, empty.
		/// </summary>
		public string Help
		{
			get
			{
				return _help;
			}
		}

		/// <summary>
		/// Sets the help.
		/// </summary>
		/// <param name="help">The help.</param>
		private void SetHelp(string help)
		{
			_help = help;
		}

		/// <summary>
		/// Gets the LCID, consisting of a language identifier and a culture code, for this document. If none is given in the DTM documentation, en-US is to be returned.
		/// </summary>
		public string LCID
		{
			get
			{
				return _lcid;
			}
		}

		/// <summary>
		/// Sets the lcid.
		/// </summary>
		/// <param name="lcid">The lcid.</param>
		private void SetLcid(string lcid)
		{
			_lcid = lcid;
		}

		#region Static helper

		/// <summary>
		/// Gets the help infos.
		/// </summary>
		/// <param name="typeInfo">The type info.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">Type information instance is null.</exception>
		public static HelpInfo[] GetHelpInfos(TypeInfo typeInfo)
		{
			if (null == typeInfo)
			{
				throw new ArgumentNullException("Type information instance is null.");
			}

			var helpInfos = new List<HelpInfo>();

			if (typeInfo.Documents != null)
			{
				foreach (Document entry in typeInfo.Documents)
				{
					// Only documents classified as Help are taken. Parameters is always empty, and
					// a missing language or help context becomes an empty string.
					if (entry.Classification == Document.DocumentClassification.Help)
					{
						string language = entry.Language != null ? entry.Language.ToString() : string.Empty;
						string helpContext = entry.Help ?? string.Empty;

						var helpInfo = new HelpInfo(entry.Label, entry.PathOrUrl.OriginalString, string.Empty, helpContext, language);
						helpInfos.Add(helpInfo);
					}
				}
			}

			return helpInfos.ToArray();
		}

		/// <summary>
		/// Gets the help infos.
		/// </summary>
		/// <param name="xml">The XML.</param>
		/// <param name="type">The type.</param>
		/// <returns>
		/// An array with help information assigned to the document.
		/// Returns a empty array in no help information are stored.
		/// </returns>
		public static HelpInfo[] GetHelpInfos(string xml, DtmCategory type)
		{
			var helpInfos = new List<HelpInfo>();

			XmlDocument document = XmlHelper.GetWellformedXml(xml, type);
			XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(document.NameTable);
			xmlNamespaceManager.AddNamespace("FDT", "http://www.fdt-jws.com/Fdt12/BusInformation");
			// Documentation is collected from both DTMDeviceType and DTMInfo elements.
			XmlNodeList documentationNodes = document.SelectNodes("((//FDT:DTMDeviceType)|(//FDT:DTMInfo))/FDT:Documentation", xmlNamespaceManager);
			if (documentationNodes != null && documentationNodes.Count > 0)
			{
				foreach (XmlNode documentationNode in documentationNodes)
				{
					XmlAttribute attr = documentationNode.Attributes["Classification"];
					// The classification match is case-sensitive, so only "Help" is taken.
					if (attr != null && attr.Value == "Help")
					{
						attr = documentationNode.Attributes["Label"];
						string label = attr != null ? attr.Value : string.Empty;

						attr = documentationNode.Attributes["Help"];
						string help = attr != null ? attr.Value : string.Empty;

						// Lookup order is Url, then HRef, both read from "uri", then
						// HTTPReference, read from "href". The first element found is used even if
						// its path attribute is missing.
						XmlNode urlNode = documentationNode.SelectSingleNode("FDT:Url", xmlNamespaceManager);

						string nameOfPathAttributeInHrefObject = "uri";
						if(urlNode == null)
						{
							urlNode = documentationNode.SelectSingleNode("FDT:HRef", xmlNamespaceManager);
						}

						//  According to FDT 1.2, the path of the HTTPReference object is stored in the 'href' attribute.
						if (urlNode == null)
						{
							urlNode = documentationNode.SelectSingleNode("FDT:HTTPReference", xmlNamespaceManager);
							nameOfPathAttributeInHrefObject = "href";
						}

						if (urlNode != null)
						{
							XmlAttributeCollection xmlAttributes = urlNode.Attributes;
							attr = xmlAttributes[nameOfPathAttributeInHrefObject];
							string pathOrUrl = attr != null ? attr.Value : string.Empty;

							attr = xmlAttributes["Language"];
							string language = attr != null ? attr.Value : string.Empty;

							// Entries without a label or a path are dropped without notice.
							if (label.Length > 0 && pathOrUrl.Length > 0)
							{
								var helpInfo = new HelpInfo(label, pathOrUrl, string.Empty, help, language);
								helpInfos.Add(helpInfo);
							}
						}
					}
				}
			}

			return helpInfos.ToArray();
		}

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return Label;
		}

		/// <summary>
		/// Runs this instance.
		/// </summary>
		public void Run()
		{
			try
			{
				// Shell execution lets a URL or document open in the program associated with it.
				var startInfo = new ProcessStartInfo(FileUrl) {UseShellExecute = true};
				if (!string.IsNullOrEmpty(Parameters))
				{
					startInfo.Arguments = Parameters;
				}

				Process.Start(startInfo);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Handles the event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		public void HandleEvent(object sender, EventArgs e)
		{
			// The signature matches EventHandler, so this can be subscribed to an event directly.
			Run();
		}

		#endregion // Help
	}
}
