/*
 * A property page with one check box for launching on startup, which also serves as its own
 * IPropertyProvider entry. It has no child pages, a 16-pixel image and a localized title.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using PELMEDEX.Client.Resources;
using PELMEDEX.SIPSoftStation.Desktop.Properties;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.Windows.Forms;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System.Diagnostics.CodeAnalysis;

    public partial class GeneralConfiguration : PropertyPage, IPropertyProvider
    {
        private readonly Collection<IPropertyProvider> _children;
        private readonly Image _image;

        public GeneralConfiguration()
        {
            InitializeComponent();
            _children = new Collection<IPropertyProvider>();
            _image = SoftPhone.Configuration.Image16;
        }

        /// <summary>
        /// Reads and writes the check box directly, so the value is only as current as the control.
        /// </summary>
        public bool LaunchOnStartup
        {
            get
            {
                return _LaunchOnStartup.Checked;
            }
            set
            {
                _LaunchOnStartup.Checked = value;
            }
        }

        public void CommitChanges()
        {
            // Copies the check box value back into the property that wraps it, so nothing outside
            // the control changes here.
            LaunchOnStartup = _LaunchOnStartup.Checked;
        }

        #region Help

        /// <summary>
        /// Opens a fixed help topic, then runs the base page's help handling.
        /// </summary>
        public override void OnHelp()
        {
            using (TraceTopics.Application.Scope())
            {
                System.Windows.Forms.Help.ShowHelp(this, "http://help.docs.example/?p=39417");
            }

            base.OnHelp();
        }

        #endregion

        #region IPropertyProvider Members

        /// <summary>
        /// Stays empty, so this page has no child entries in the options tree.
        /// </summary>
        Collection<IPropertyProvider> IPropertyProvider.Children
        {
            get
            {
                return _children;
            }
        }

        public PropertyPage Page { get { return this; } }

        public Image Image
        {
            get
            {
                return _image;
            }
        }

        string IPropertyProvider.Name
        {
            get
            {
                return Resources.GeneralConfigTitle;
            }
        }
        #endregion
    }
}
