using System.Drawing;
using System.Runtime.Serialization;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
	/// <summary>
	/// Represent a icon (for serialization).
	/// </summary>
	[DataContract]
	public class IconData
	{
		/// <summary>
		/// The _icon.
		/// </summary>
		private Icon _icon;

		/// <summary>
		/// The _icon data.
		/// </summary>
		[DataMember(Name = "i")]
		private string _iconData;

		/// <summary>
		/// Initializes a new instance of the <see cref="IconData"/> class.
		/// </summary>
		/// <param name="icon">
		/// The icon.
		/// </param>
		public IconData(Icon icon)
		{
			_icon = icon;
			_iconData = IconHelper.SerializeIcon(_icon);
		}

		/// <summary>
		/// Gets the icon.
		/// </summary>
		public Icon Icon
		{
			get
			{
				// Deserialization does not run the constructor, so _icon starts null; it is
				// rebuilt from _iconData on first read and then cached.
				return _icon ?? (_icon = IconHelper.DeserializeIcon(_iconData));
			}
		}
	}
}
