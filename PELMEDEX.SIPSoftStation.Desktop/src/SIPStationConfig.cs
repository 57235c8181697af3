namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Serialized as the Config element; each property maps to a child element whose name can
    /// differ from the property name.
    /// </summary>
    [Serializable]
    [XmlRoot("Config")]
    public sealed class SIPStationConfig
    {
        private UInt32 _BalloonTipDisplayTime;
        private bool _CheckForApplicationUpdates;
        private UInt32 _CheckForApplicationUpdatesFrequency;
        private bool _AutoDiscoverConfig;
        private string _ConfigServerAddress;

        /// <summary>
        /// Defaults apply whenever an element is absent from the XML, because the serializer
        /// constructs the object before assigning read values.
        /// </summary>
        public SIPStationConfig()
        {
            // set some defaults
            _BalloonTipDisplayTime = 20;
            _CheckForApplicationUpdates = true;
            _CheckForApplicationUpdatesFrequency = 6;
            _AutoDiscoverConfig = true;
            _ConfigServerAddress = string.Empty;
        }

        #region Public Properties
        /// <summary>
        /// The amount of time to keep toast notifications visible on screen
        /// </summary>
        /// <remarks>
        /// The default time is 20 seconds.  The value for this is in seconds.
        /// </remarks>
        [XmlElement("BalloonTipDisplayTime")]
        public UInt32 BalloonTipDisplayTime
        {
            get { return _BalloonTipDisplayTime; }
            set { _BalloonTipDisplayTime = value; }
        }
        /// <summary>
        /// Gets/set the frequency for checking for updates
        /// </summary>
        /// <remarks>
        /// The default frequency is 6 hours.  The value is in hours.
        /// </remarks>
        [XmlElement("CheckForApplicationUpdatesFrequency")]
        public UInt32 CheckForApplicationUpdatesFrequency
        {
            get { return _CheckForApplicationUpdatesFrequency; }
            set { _CheckForApplicationUpdatesFrequency = value; }
        }
        /// <summary>
        /// Gets/sets whether or not to check for updates
        /// </summary>
        [XmlElement("CheckForApplicationUpdates")]
        public bool CheckForApplicationUpdates
        {
            get { return _CheckForApplicationUpdates; }
            set { _CheckForApplicationUpdates = value; }
        }
        /// <summary>
        /// Gets/sets whether or not to automatically discover a new configuration
        /// </summary>
        [XmlElement("AutoDiscoverConfiguration")]
        public bool AutoDiscoverConfiguration
        {
            get { return _AutoDiscoverConfig; }
            set { _AutoDiscoverConfig = value; }
        }
        /// <summary>
        /// Gets/sets the address to check for when trying to discover configuration
        /// </summary>
        [XmlElement("ConfigurationServerAddress")]
        public string ConfigurationServerAddress
        {
            get { return _ConfigServerAddress; }
            set { _ConfigServerAddress = value; }
        }
        #endregion Public Properties

    }
}
