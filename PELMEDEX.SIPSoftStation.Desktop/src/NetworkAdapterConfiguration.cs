using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

using PELMEDEX.Interop.SoftphoneEngine;
using PELMEDEX.Windows.Forms;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Provision;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    /// <summary>
    /// A property page that allows the user to choose a network adapter to be used by this soft phone.
    /// </summary>
    public partial class NetworkAdapterConfiguration : PropertyPage, IPropertyProvider
    {
        /// <summary>
        /// The adapter that needs to be used for SIP.
        /// </summary>
        public NetworkAdapterInfo SipAdapterInfo{get; set;}

        /// <summary>
        /// The adapter that needs to be used for RTP.
        /// </summary>
        public NetworkAdapterInfo RtpAdapterInfo { get; set; }

        /// <summary>
        /// The desired SIP IP Family.
        /// </summary>
        public NetworkAddressFamily DesiredSipIpFamily { get; set; }
                
        /// <summary>
        /// The desired RTP IP Family.
        /// </summary>
        public NetworkAddressFamily DesiredRtpIpFamily { get; set; }

        /// <summary>
        /// The provision data that will affect how this page is displayed.
        /// </summary>
        public PELMEDEX.SIPSoftStation.Provision.Provision ProvisionData { get; set; }

        /// <summary>
        /// Available network adapters.
        /// </summary>
        readonly System.Collections.ObjectModel.Collection<NetworkAdapterInfo> _networkAdapters;

        /// <summary>
        /// Child controls.
        /// </summary>
        readonly System.Collections.ObjectModel.Collection<IPropertyProvider> _children;

        /// <summary>
        /// The associated image.
        /// </summary>
        readonly Image _image;

        /// <summary>
        /// Constructor.
        /// </summary>
        public NetworkAdapterConfiguration()
        {
            InitializeComponent();

            _networkAdapters = new System.Collections.ObjectModel.Collection<NetworkAdapterInfo>();
            _children = new System.Collections.ObjectModel.Collection<IPropertyProvider>();
            _image = PELMEDEX.Client.Resources.SoftPhone.Network.Image16;
        }

        /// <summary>
        /// When the page is loaded.
        /// </summary>
        /// <param name="e">Event arguments about the page.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Enum.Parse throws if AudioFamily is null or not a NetworkAddressFamily name, and
            // ProvisionData must be set before the page loads.
            NetworkAddressFamily audioAddressFamily = (NetworkAddressFamily)Enum.Parse(typeof(NetworkAddressFamily), ProvisionData.AudioFamily);
            // Index of the combo item to select; it stays 0 unless the saved RTP adapter is found.
            int selectedIndex = 0;

            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only adapters that are up and are not loopback are offered.
                if ((adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback) && (adapter.OperationalStatus == OperationalStatus.Up))
                {
                    string name = adapter.Name;

                    foreach (var networkInformation in adapter.GetIPProperties().UnicastAddresses)
                    {
                        var address = networkInformation.Address;

                        // IPv6 link-local addresses are skipped; every other unicast address gets
                        // its own entry, so one adapter can appear once per address.
                        if (!address.IsIPv6LinkLocal)
                        {
                            TraceTopics.Application.Note("Adding adapter {} {}", name, adapter.Description);

                            var adapterInfo = new NetworkAdapterInfo
                            {
                                Name = name,
                                IPAddress = networkInformation.Address.ToString(),
                                Description = adapter.Description,
                                Identifier = adapter.Id,
                                IpFamily = address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ?
                                    NetworkAddressFamily.IPv6 : NetworkAddressFamily.IPv4
                            };

                            // Feeds the running index back in so a match found earlier is kept
                            // when later addresses do not match.
                            selectedIndex = AddAdapter(adapterInfo, audioAddressFamily, selectedIndex);

                            // _networkAdapters gets every address, including ones that AddAdapter
                            // did not put in the combo box.
                            _networkAdapters.Add(adapterInfo);
                        }
                    }
                }
            }

            // With no usable addresses the combo box keeps its designer state and nothing is
            // selected.
            if (_ComboBoxNetworkInterface.Items.Count > 0)
            {
                _ComboBoxNetworkInterface.Enabled = true;
                // Setting the index raises SelectedIndexChanged, which overwrites RtpAdapterInfo
                // with the selected item.
                _ComboBoxNetworkInterface.SelectedIndex = selectedIndex;
            }

            base.OnLoad(e);
        }

        /// <summary>
        /// Adds the adapter to the combo box when it matches the saved RTP adapter and family, or
        /// the provisioned audio family, or when the audio family is Unknown. It returns the combo
        /// index of the saved RTP adapter, or rtpAdapterIndex unchanged when there is no match.
        /// </summary>
        int AddAdapter(NetworkAdapterInfo adapter, NetworkAddressFamily audioAddressFamily, int rtpAdapterIndex)
        {
            if (RtpAdapterInfo != null
                && string.Equals(RtpAdapterInfo.ToIdString(), adapter.ToIdString(), StringComparison.OrdinalIgnoreCase)
                && DesiredRtpIpFamily == adapter.IpFamily)
            {
                // Items.Add returns the new item's index, and that index becomes the one to
                // preselect.
                rtpAdapterIndex = _ComboBoxNetworkInterface.Items.Add(adapter);
            }
            else if (audioAddressFamily == NetworkAddressFamily.Unknown && !_ComboBoxNetworkInterface.Items.Contains(adapter))
            {
                _ComboBoxNetworkInterface.Items.Add(adapter);
            }
            else if (adapter.IpFamily == audioAddressFamily)
            {
                _ComboBoxNetworkInterface.Items.Add(adapter);
            }

            return rtpAdapterIndex;
        }

        /// <summary>
        /// Gets help.
        /// </summary>
        public override void OnHelp()
        {
            using (TraceTopics.Application.Scope())
            {
                Help.ShowHelp(this, "http://help.softphone.example/?p=39417");
            }
            base.OnHelp();
        }

        /// <summary>
        /// When the combobox changes its selection.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments about the selection.</param>
        void ComboBoxNetworkInterfaceSelectedIndexChanged(object sender, EventArgs e)
        {
            using (TraceTopics.Application.Scope())
            {
                // The cast throws if nothing is selected, because SelectedItem is then null.
                TraceTopics.Application.Status("Combo Box for the Network Interface changing to ({}).", ((NetworkAdapterInfo)_ComboBoxNetworkInterface.SelectedItem).Name);
                RtpAdapterInfo = _ComboBoxNetworkInterface.SelectedItem as NetworkAdapterInfo;
            }
        }

        /// <summary>
        /// Commit changes to the network interface.
        /// </summary>
        public void CommitChanges()
        {
            using (TraceTopics.Application.Scope())
            {
                // With no selection both adapter properties keep their current values.
                if (_ComboBoxNetworkInterface.SelectedItem == null)
                {
                    return;
                }

                RtpAdapterInfo = _ComboBoxNetworkInterface.SelectedItem as NetworkAdapterInfo;
                // SIP and RTP are always committed to the same adapter.
                SipAdapterInfo = _ComboBoxNetworkInterface.SelectedItem as NetworkAdapterInfo;
            }
        }

        #region [Implementation of IPropertyProvider]
        /// <summary>
        /// Child property providers.
        /// </summary>
        System.Collections.ObjectModel.Collection<IPropertyProvider> IPropertyProvider.Children
        {
            get { return _children; }
        }

        /// <summary>
        /// The title of the page.
        /// </summary>
        string IPropertyProvider.Name
        {
            get { return Properties.Resources.NetworkAdapterTitle; }
        }

        /// <summary>
        /// The page itself.
        /// </summary>
        public PropertyPage Page
        {
            get { return this; }
        }

        /// <summary>
        /// The image associated with the page.
        /// </summary>
        public Image Image
        {
            get { return _image; }
        }
        #endregion
    }

}
