using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders;
using OEMFDTContainer.Runtime.Tools;

namespace OEMFDTContainer.Runtime.Persistence.Version320
{
	/// <summary>
	/// A devices engineering data.
	/// This is the data per IRFDTMDevice.
	/// </summary>
	[DataContract]
	public sealed class DtmEngineeringData
	{
		/// <summary>
		/// The DTM identifier.
		/// </summary>
		[DataMember(Name = "di")]
		private string _dtmId;
		/// <summary>
		/// The parameter tag stored by the DTM.
		/// </summary>
		[DataMember(Name = "pt")]
		private string _xmlParameterTag;
		/// <summary>
		/// The FDT1 bus addresses.
		/// </summary>
		[DataMember(Name = "ba1")]
		private List<BusAddressData> _busAddressesFdt1;
		/// <summary>
		/// The serialized FDT2 bus addresses (Base64).
		/// </summary>
		[DataMember(Name = "ba2")]
		private string _busAddressesFdt2Data;
		/// <summary>
		/// Not a data member. After Deserialize it is rebuilt from the Base64 text in
		/// _busAddressesFdt2Data, so it holds only what that text held.
		/// </summary>
		private TrackingChangeList<Fdt.Dtm.Network.AddressInfo> _busAddressesFdt2;
		/// <summary>
		/// The device type information.
		/// </summary>
		[DataMember(Name = "dti")]
		private TypeInfoData _deviceTypeInfo;
		/// <summary>
		/// The original device type information.
		/// </summary>
		[DataMember(Name = "odti")]
		private TypeInfoData _originalDeviceTypeInfo;
		/// <summary>
		/// The child DTM mapping (temporary DTM ID - persistent DTM ID).
		/// </summary>
		[DataMember(Name = "ctm")]
		private List<Guid> _childTagMap;
		/// <summary>
		/// The active protocols.
		/// </summary>
		[DataMember(Name = "ap")]
		private List<Fdt.BusCategory> _activeProtocols;
		/// <summary>
		/// The FDT1 bus information XML nodes.
		/// </summary>
		[DataMember(Name = "bixn")]
		private List<string> _fdt1BusInformationXmlNodes;

		/// <summary>
		/// Initializes a new instance of the <see cref="DtmEngineeringData"/> class.
		/// </summary>
		public DtmEngineeringData()
		{
			// Every collection is created here so the getters and setters on a fresh instance can
			// use the lists without null checks.
			_busAddressesFdt1 = new List<BusAddressData>();
			_deviceTypeInfo = new TypeInfoData();
			_originalDeviceTypeInfo = new TypeInfoData();
			_childTagMap = new List<Guid>();
			_activeProtocols = new List<Fdt.BusCategory>();
			_fdt1BusInformationXmlNodes = new List<string>();
			_busAddressesFdt2 = new TrackingChangeList<Fdt.Dtm.Network.AddressInfo>();
		}

		/// <summary>
		/// Gets or sets the DTM ID.
		/// </summary>
		/// <value>
		/// The DTM ID.
		/// </value>
		public string DtmId
		{
			get
			{
				return _dtmId;
			}
			set
			{
				// Assigning an equal string returns early, so OnDataChanged runs only for a real
				// change. The comparison is ordinal.
				if (_dtmId == value)
				{
					return;
				}
				_dtmId = value;
				OnDataChanged("DtmId");
			}
		}

		/// <summary>
		/// Gets or sets the XML parameter tag.
		/// </summary>
		/// <value>
		/// The XML parameter tag.
		/// </value>
		public string XmlParameterTag
		{
			get
			{
				return _xmlParameterTag;
			}
			set
			{
				if (_xmlParameterTag == value)
				{
					return;
				}
				_xmlParameterTag = value;
				OnDataChanged("XmlParameterTag");
			}
		}

		/// <summary>
		/// Gets or sets the bus addresses.
		/// </summary>
		/// <value>
		/// The bus addresses.
		/// </value>
		public BusAddress[] BusAddressesFdt1
		{
			get
			{
				// Each read builds new BusAddress objects, so editing the returned array or its
				// items never reaches the stored data.
				return _busAddressesFdt1.Select(a => a.BusAddress).ToArray();
			}
			set
			{
				// A null value never counts as equal. It empties the list and raises a change.
				// Addresses are compared by position, so [A, B] replacing [B, A] counts as a
				// change.
				bool isEqual = false;
				if (value != null)
				{
					isEqual = _busAddressesFdt1.Count == value.Count();
					if (isEqual)
					{
						for (int i = 0; i < _busAddressesFdt1.Count; i++)
						{
							BusAddress busAddress1 = value.ElementAt(i);
							BusAddressData busAddress2 = _busAddressesFdt1[i];
							isEqual = busAddress1.IsActiveBusAddress.Equals(busAddress2.IsActiveBusAddress) && busAddress1.BusAddressString.Equals(busAddress2.BusAddressString) && busAddress1.BusInformationXml.Equals(busAddress2.BusInformationXml);
							
							if (false == isEqual)
							{
								break;
							}
						}
					}
				}

				if (isEqual)
				{
					return;
				}

				// The stored list is replaced by copies, so later edits to the caller's BusAddress
				// objects do not alter the stored data.
				_busAddressesFdt1 = new List<BusAddressData>();
				var busAddressesData = value?.Select(a => new BusAddressData(a));
				if (busAddressesData != null)
				{
					_busAddressesFdt1.AddRange(busAddressesData);
				}

				OnDataChanged("BusAddresses");
			}
		}

		/// <summary>
		/// Gets the FDT2 bus addresses.
		/// </summary>
		/// <value>
		/// The bus addresses .
		/// </value>
		public ITrackingChangeList<Fdt.Dtm.Network.AddressInfo> BusAddressesFdt2
		{
			get { return _busAddressesFdt2; }
		}
		/// <summary>
		/// Gets the type of the device.
		/// </summary>
		/// <value>
		/// The type of the device.
		/// </value>
		public Fdt.Dtm.DtmCategory DtmCategory
		{
			get { return _deviceTypeInfo.DtmCategory; }
		}

		/// <summary>
		/// Gets the FDT version.
		/// </summary>
		/// <value>
		/// The FDT version.
		/// </value>
		public FDTVersion FdtVersion
		{
			get { return _deviceTypeInfo.FdtVersion; }
		}

		/// <summary>
		/// Gets or sets the device type information.
		/// </summary>
		/// <value>
		/// The FDT2 device type information.
		/// </value>
		public TypeInfoProvider DeviceTypeInfo
		{
			get
			{
				// Each type info getter falls back to the other one. While only one provider is
				// set, DeviceTypeInfo and OriginalDeviceTypeInfo both return it.
				return _deviceTypeInfo.Provider ?? _originalDeviceTypeInfo.Provider;
			}
			set
			{
				var current = _deviceTypeInfo.Provider;
				// This calls the static Equals(TypeInfoProvider, TypeInfoProvider) below, not
				// object.Equals. A provider that compares equal but holds a different DtmRef
				// object is stored without raising a change.
				if (Equals(current, value))
				{
					if (IsDtmRefDifferent(current, value))
					{
						_deviceTypeInfo.Provider = value;
					}
					return;
				}

				// The first provider to be replaced becomes the original, and later changes leave
				// it alone. Setting A, then B, then C leaves current C and original A.
				if (_originalDeviceTypeInfo.Provider == null)
				{
					_originalDeviceTypeInfo.Provider = _deviceTypeInfo.Provider;
				}

				_deviceTypeInfo.Provider = value;
				OnDataChanged("DeviceTypeInformation");
			}
		}

		/// <summary>
		/// Gets or sets the original device type information.
		/// </summary>
		/// <value>
		/// The original device type information.
		/// </value>
		public TypeInfoProvider OriginalDeviceTypeInfo
		{
			get
			{
				return _originalDeviceTypeInfo.Provider ?? _deviceTypeInfo.Provider;
			}
			set
			{
				var current = _originalDeviceTypeInfo.Provider;
				if (Equals(current, value))
				{
					if (IsDtmRefDifferent(current, value))
					{
						_originalDeviceTypeInfo.Provider = value;
					}
					return;
				}

				_originalDeviceTypeInfo.Provider = value;
				OnDataChanged("OriginalDeviceTypeInformation");
			}
		}

		/// <summary>
		/// Gets or sets the child tag map (temporary DTM ID - persistent DTM ID).
		/// </summary>
		/// <value>
		/// The child tag map.
		/// </value>
		public IEnumerable<KeyValuePair<Guid, Guid>> ChildTagMap
		{
			get
			{
				var result = new SortedList<Guid, Guid>();
				// Pairs are stored flat as key, value, key, value, so the list must hold an even
				// number of entries. [k1, v1, k2, v2] becomes {k1: v1, k2: v2}, sorted by key. A
				// repeated key makes SortedList.Add throw ArgumentException.
				for (int i = 0; i < _childTagMap.Count; i += 2)
				{
					result.Add(_childTagMap[i], _childTagMap[i + 1]);
				}
				return result;
			}
			set
			{
				// A null value leaves the map empty. This setter raises no change.
				_childTagMap.Clear();
				if (value != null)
				{
					foreach (var map in value)
					{
						_childTagMap.Add(map.Key);
						_childTagMap.Add(map.Value);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the active protocols.
		/// </summary>
		/// <value>
		/// The active protocols.
		/// </value>
		public IEnumerable<Fdt.BusCategory> ActiveProtocols
		{
			get
			{
				// Returns a read-only snapshot, so callers cannot change the stored protocols.
				return _activeProtocols.ToList().AsReadOnly();
			}
			set
			{
				// A null value throws ArgumentNullException from Count(). Protocols are compared
				// in order, by ProtocolId and ProtocolName only.
				bool isEqual = _activeProtocols.Count == value.Count();
				if (isEqual)
				{
					for (int i = 0; i < _activeProtocols.Count; i++)
					{
						Fdt.BusCategory busCategory1 = value.ElementAt(i);
						Fdt.BusCategory busCategory2 = _activeProtocols[i];
						isEqual = busCategory1.ProtocolId.Equals(busCategory2.ProtocolId) && busCategory1.ProtocolName.Equals(busCategory2.ProtocolName);
						if (false == isEqual)
						{
							break;
						}
					}
				}

				if (isEqual)
				{
					return;
				}

				_activeProtocols.Clear();
				_activeProtocols.AddRange(value);
				OnDataChanged("ActiveProtocols");
			}
		}

		/// <summary>
		/// Gets or sets the FDT1 bus information XML nodes.
		/// </summary>
		public IEnumerable<string> Fdt1BusInformationXmlNodes
		{
			get
			{
				return _fdt1BusInformationXmlNodes;
			}
			set
			{
				// Compared by count and membership, so order is ignored. Replacing [a, b] with [b,
				// a] raises no change.
				bool isEqual = _fdt1BusInformationXmlNodes.Count == value.Count();
				if (isEqual)
				{
					foreach (var item in _fdt1BusInformationXmlNodes)
					{
						isEqual = value.Contains(item);
						if (false == isEqual)
						{
							break;
						}
					}
				}

				if (isEqual)
				{
					return;
				}

				// The value is copied before Clear, so a lazy sequence built over the stored list
				// is read before the list is emptied.
				var nodes = value.ToList();
				_fdt1BusInformationXmlNodes.Clear();
				_fdt1BusInformationXmlNodes.AddRange(nodes);
				OnDataChanged("BusInformation");
			}
		}

		#region Custom serialization

		/// <summary>
		/// Serializes this instance.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="System.InvalidOperationException">Version mismatch. Use the version persistence service.</exception>
		public byte[] Serialize()
		{
			// Always throws. This type is only read here, never written.
			throw new InvalidOperationException("Version mismatch. Use the version persistence service.");
		}

		/// <summary>
		/// Deserializes the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public static DtmEngineeringData Deserialize(byte[] data)
		{
			// PostDeserialize must follow, because the FDT2 address list and the type info
			// providers are derived after the default deserialization.
			var result = new StandardSerializer(null).Deserialize<DtmEngineeringData>(data, null);
			result.PostDeserialize();
			return result;
		}

		/// <summary>
		/// Called after the default deserialization.
		/// </summary>
		private void PostDeserialize()
		{
			// The list must be rebuilt before null entries are removed, because the removal works
			// on the rebuilt list.
			DeserializeBusAddressFdt2();
			ClearInvalidFdt2BusAddresses();

			_deviceTypeInfo.PostDeserialize();
			_originalDeviceTypeInfo.PostDeserialize();
		}

		/// <summary>
		/// Deserializes the bus address FDT2.
		/// </summary>
		private void DeserializeBusAddressFdt2()
		{
			// Missing or empty text gives an empty list. Text that is not valid Base64 makes
			// Convert.FromBase64String throw FormatException.
			if (string.IsNullOrEmpty(_busAddressesFdt2Data))
			{
				_busAddressesFdt2 = new TrackingChangeList<Fdt.Dtm.Network.AddressInfo>();
			}
			else
			{
				var serializer = new StandardSerializer(null);
				_busAddressesFdt2 = serializer.Deserialize<TrackingChangeList<Fdt.Dtm.Network.AddressInfo>>(Convert.FromBase64String(_busAddressesFdt2Data), null);
			}
		}

		/// <summary>
		/// Clears the invalid FDT2 bus addresses.
		/// </summary>
		private void ClearInvalidFdt2BusAddresses()
		{
			// Runs backwards so RemoveAt does not shift entries still to be visited. Running
			// forward over [x, null, null] would skip the second null.
			for (int i = this._busAddressesFdt2.Count - 1; i >= 0; i--)
			{
				if (this._busAddressesFdt2[i] == null)
				{
					this._busAddressesFdt2.RemoveAt(i);
				}
			}
		}

		#endregion // Custom serialization

		#region Help

		/// <summary>
		/// Specialized version of <see cref="M:System.Object.Equals(System.Object)" /> that handles the <c>null</c> cases for testing equality of two instances of <see cref="TypeInfoProvider" />.
		/// </summary>
		/// <param name="a">The first instance.</param>
		/// <param name="b">The second instance.</param>
		/// <returns>
		///   <c>true</c> if the instances are considered equal; <c>false</c> otherwise.
		/// </returns>
		private static bool Equals(TypeInfoProvider a, TypeInfoProvider b)
		{
			// Two nulls are equal and one null is not. Otherwise the providers are equal when
			// CompareTo returns 0.
			if (a == null && b == null)
			{
				return true;
			}

			if (a == null || b == null)
			{
				return false;
			}

			return 0 == a.CompareTo(b);
		}

		/// <summary>
		/// Determines whether the DTM references differ between the specified FDT2 type information providers.
		/// </summary>
		/// <param name="typeInfoProviderA">The first type information provider.</param>
		/// <param name="typeInfoProviderB">The second type information provider.</param>
		/// <returns>
		/// 	<c>true</c> if both are FDT2 type information providers that refer to different DTMs; otherwise, <c>false</c>.
		/// </returns>
		private static bool IsDtmRefDifferent(
			TypeInfoProvider typeInfoProviderA, TypeInfoProvider typeInfoProviderB)
		{
			// Check if both type information providers are FDT2 type information providers.
			if (typeInfoProviderA is Fdt2TypeInfoProvider a && typeInfoProviderB is Fdt2TypeInfoProvider b)
			{
				// Check if both instances refer to the same DTM.
				return (!object.ReferenceEquals(a.DtmRef, b.DtmRef));
			}

			return false;
		}

		/// <summary>
		/// Is called when the data has changed.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		private void OnDataChanged(string parameter)
		{
		}

		#endregion // Help

		#region Nested type: BusAddressData

		/// <summary>
		/// Bus address data.
		/// </summary>
		[DataContract]
		private class BusAddressData
		{
			public BusAddressData()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="BusAddressData"/> class.
			/// </summary>
			/// <param name="address">The address.</param>
			public BusAddressData(BusAddress address)
			{
				BusInformationXml = address.BusInformationXml;
				BusAddressString = address.BusAddressString;
				IsActiveBusAddress = address.IsActiveBusAddress;
			}

			/// <summary>
			/// Gets or sets the bus information XML.
			/// </summary>
			/// <value>
			/// The bus information XML.
			/// </value>
			[DataMember(Name = "x")]
			public string BusInformationXml { get; set; }

			/// <summary>
			/// Gets or sets the bus address string.
			/// </summary>
			/// <value>
			/// The bus address string.
			/// </value>
			[DataMember(Name = "s")]
			public string BusAddressString { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether this instance is active bus address.
			/// </summary>
			/// <value>
			///   <c>true</c> if this instance is active bus address; otherwise, <c>false</c>.
			/// </value>
			[DataMember(Name = "b")]
			public bool IsActiveBusAddress { get; set; }

			/// <summary>
			/// Gets the bus address.
			/// </summary>
			/// <value>
			/// The bus address.
			/// </value>
			public BusAddress BusAddress
			{
				get
				{
					return new BusAddress(BusInformationXml, BusAddressString)
					{
						IsActiveBusAddress = IsActiveBusAddress
					};
				}
			}
		}

		#endregion
	}
}
