/*
 * A property page that lists the installed language packs, read from a registry key, in a combo
 * box with Language preselected. CommitChanges writes the chosen culture back into Language.
 * Language has to be set before the page loads, because the combo is filled from it in OnLoad and
 * not in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using PELMEDEX.Client.Resources;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Internal.Configuration;
using PELMEDEX.Windows.Forms;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System.Diagnostics.CodeAnalysis;

    public partial class LanguageConfiguration : PropertyPage, IPropertyProvider
    {
        /// <summary>
        /// Registry key that is passed to the combo box's Fill to list the installed language
        /// packs.
        /// </summary>
        private const string REGISTRY_PATH = @"SOFTWARE\Interactive Intelligence\InteractionClient\1.0\Languages";
        private readonly Collection<IPropertyProvider> _children;
        private readonly Image _image;

        public LanguageConfiguration()
        {
            InitializeComponent();
            _children = new Collection<IPropertyProvider>();
            _image = SoftPhone.Globe.Image16;
        }

        public string Language { get; set; }

        /// <summary>
        /// Suspends layout while the combo box is filled, then lays out once when done.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            SuspendLayout();
            SetupLanguages();
            ResumeLayout(true);
            base.OnLoad(e);
        }

        #region Help

        public override void OnHelp()
        {
            using (TraceTopics.Application.Scope())
            {
                System.Windows.Forms.Help.ShowHelp(this, "http://help.docs.example/?p=39417");
            }

            base.OnHelp();
        }

        private void SetupLanguages()
        {
            _ComboBoxLanguages.Fill(REGISTRY_PATH, Language);
            // Treats the combo box being enabled after Fill as a sign that at least one language
            // pack was found.
            TraceTopics.Application.Verbose(_ComboBoxLanguages.Enabled
                                                ? "Some language packs were installed"
                                                : "No language packs were installed");
        }

        #endregion

        #region IPropertyProvider Members

        Collection<IPropertyProvider> IPropertyProvider.Children
        {
            get
            {
                return _children;
            }
        }

        public void CommitChanges()
        {
            using (TraceTopics.Application.Scope())
            {
                // Keeps the previous Language when the combo box is disabled or nothing is
                // selected.
                if (_ComboBoxLanguages.Enabled && (_ComboBoxLanguages.SelectedCulture != null))
                {
                    // Stores the selected culture in its string form.
                    Language = _ComboBoxLanguages.SelectedCulture.ToString();
                }
            }
        }

        string IPropertyProvider.Name
        {
            get
            {
                return Properties.Resources.OptionLanguage;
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

        #endregion
    }
}
