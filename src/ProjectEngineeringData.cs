using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using OEMFDTContainer.Runtime.Persistence.Version320.Resources;

namespace OEMFDTContainer.Runtime.Persistence.Version320
{
    /// <summary>
    /// Store engineering-related information of a project.
    /// </summary>
    [DataContract]
    public sealed class ProjectEngineeringData
    {
        /// <summary>
        /// Only this list and RootNodes are persisted. The icon dictionary and its lock are rebuilt
        /// after loading.
        /// </summary>
        [DataMember(Name = "di")]
        private readonly List<DeviceIconData> _deviceIconsData;

        private Dictionary<string, Icon> _deviceIcons;

        private object _deviceIconsLock;

        /// <summary>
        /// Initializes a new instance of <see cref="ProjectEngineeringData"/>.
        /// </summary>
        public ProjectEngineeringData()
        {
            _deviceIconsData = new List<DeviceIconData>();
            RootNodes = new List<string>();
            // Deserialization does not run this constructor, so OnDeserialized calls the same
            // initializer.
            InitializeNonSerializeFields();
        }

        /// <summary>
        /// Gets/sets list of the root nodes of the whole project.
        /// </summary>
        [DataMember(Name = "rn")]
        public List<string> RootNodes { get; set; }

        /// <summary>
        /// Serializes this object instance to a <c>byte[]</c> array.
        /// </summary>
        /// <returns>Serialized data.</returns>
        public byte[] Serialize()
        {
            // Need to use a concrete serializer - otherwise a serializer service is the one of deciding.
            throw new InvalidOperationException(MessagesResources.ProjectEngineeringFormatNotSupported);
        }

        /// <summary>
        /// De-serializes an instance of this class from an array of <c>byte</c>s.
        /// </summary>
        /// <param name="data">Input data that must contain a valid serialized form of the type.</param>
        /// <returns>The de-serialized data object.</returns>
        public static ProjectEngineeringData Deserialize(byte[] data)
        {
            // No hash calculator is given, so stored data is not checked for integrity.
            var result = new StandardSerializer().Deserialize<ProjectEngineeringData>(data);
            // After OnDeserialized the dictionary is still empty. This step fills it from the
            // persisted list, and a duplicate key there makes Dictionary.Add throw.
            result.PostDeserialize();
            return result;
        }

        /// <summary>
        /// Sets the contained device icons of the project to the specified icon collection.
        /// </summary>
        /// <param name="deviceIcons">List of <see cref="Icon"/>s that will replace the content of this object's icon list.</param>
        /// <param name="rootNodeIds">Enumeration of nodes identified with their IDs which are the top of the topology.</param>
        public void SetData(SortedList deviceIcons, IList<string> rootNodeIds)
        {
            lock (_deviceIconsLock)
            {
                // All icons are replaced. Keys must be strings and values must be Icons, otherwise
                // the casts throw InvalidCastException.
                _deviceIcons.Clear();
                foreach (var key in deviceIcons.Keys)
                    _deviceIcons.Add((string) key, (Icon) deviceIcons[key]);

                // A copy is stored, so later changes to rootNodeIds do not reach this object. Null
                // throws ArgumentNullException.
                RootNodes = new List<string>(rootNodeIds);
            }
        }

        /// <summary>
        /// Clone the content of the device icon repository.
        /// </summary>
        /// <returns>List of <see cref="Icon"/>s which is the clone of the contained collection.</returns>
        public Dictionary<string, Icon> CloneDeviceIcons()
        {
            lock (_deviceIconsLock)
                return _deviceIcons.ToDictionary(a => a.Key, a => a.Value);
        }

        /// <summary>
        /// Get a device icon by its unique identifier.
        /// </summary>
        /// <param name="iconName">The icon's unique identifier.</param>
        /// <returns>The icon belonging to the specified name, or <c>null</c> if the icon does not exist.</returns>
        public Icon GetDeviceIconByName(string iconName)
        {
            lock (_deviceIconsLock)
            {
                // A null name makes TryGetValue throw ArgumentNullException.
                if (_deviceIcons.TryGetValue(iconName, out var result))
                    return result;

                return null;
            }
        }

        /// <summary>
        /// Adds a new device icon to the content if there isn't any icon associated to the specified name, and returns <c>true</c>.
        /// If the icon addition can not be done because there is already an icon for the specified name <paramref name="iconName"/>,
        /// nothing gets added or replaced, and <c>false</c> will be returned and the content of this object remains unchanged.
        /// </summary>
        /// <param name="iconName">The name of the icon that will be added.</param>
        /// <param name="icon">The icon reference that will be associated with the <paramref name="iconName"/>.</param>
        /// <returns>If the icon was added, returns <c>true</c>, otherwise <c>false</c>.</returns>
        public bool AddDeviceIcon(string iconName, Icon icon)
        {
            // Empty and null names raise different exception types.
            if (string.IsNullOrEmpty(iconName))
            {
                if (iconName == string.Empty)
                    throw new ArgumentException(MessagesResources.ParameterCouldNotBeEmpty, nameof(iconName));

                throw new ArgumentNullException(nameof(iconName));
            }

            if (icon == null)
                throw new ArgumentNullException(nameof(icon));

            lock (_deviceIconsLock)
            {
                // An existing name keeps its current icon.
                if (_deviceIcons.ContainsKey(iconName))
                    return false;

                _deviceIcons.Add(iconName, icon);
                return true;
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            InitializeNonSerializeFields();
        }

        private void InitializeNonSerializeFields()
        {
            _deviceIconsLock = new object();
            _deviceIcons = new Dictionary<string, Icon>();
        }

        private void PreSerialize()
        {
            lock (_deviceIconsLock)
            {
                _deviceIconsData.Clear();
                // The persisted list is rebuilt from the dictionary under the same lock, so it
                // matches one consistent state.
                _deviceIconsData.AddRange(_deviceIcons.Select(a => new DeviceIconData(a.Key, a.Value)));
            }
        }

        private void PostDeserialize()
        {
            lock (_deviceIconsLock)
            {
                _deviceIcons.Clear();
                foreach (var data in _deviceIconsData)
                    _deviceIcons.Add(data.Key, data.Icon);
            }
        }

        [DataContract]
        private class DeviceIconData
        {
            [DataMember(Name = "i")]
            private IconData _iconData;

            public DeviceIconData(string key, Icon icon)
            {
                Key = key;
                _iconData = new IconData(icon);
            }

            [DataMember(Name = "k")]
            public string Key { get; set; }

            public Icon Icon => _iconData.Icon;
        }
    }
}
