// Stand-in for the maker's options dialog and about box (PELMEDEX.Windows.Forms), which can't be had:
// a small working replacement with the members the program calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PELMEDEX.Windows.Forms
{
    /// <summary>A page of the options dialog.</summary>
    public class PropertyPage : UserControl
    {
        /// <summary>Called when the user asks for help while this page is shown.</summary>
        public virtual void OnHelp()
        {
        }
    }

    public interface IPropertyProvider
    {
        Collection<IPropertyProvider> Children { get; }
        string Name { get; }
        PropertyPage Page { get; }
        Image Image { get; }
        void CommitChanges();
    }

    public interface IPropertyPageValidator
    {
        bool PropertySettingsValid();
    }

    /// <summary>
    /// Lists the registered providers by name and image and shows the chosen one's page. OK closes
    /// only when every validating page reports valid settings, after committing every provider.
    /// </summary>
    public class ConfigurationForm : Form
    {
        private readonly List<IPropertyProvider> _providers = new List<IPropertyProvider>();
        private readonly ListView _list = new ListView();
        private readonly Panel _pagePanel = new Panel();
        private readonly ImageList _images = new ImageList();

        public ConfigurationForm()
        {
            ClientSize = new Size(560, 360);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;

            _list.SetBounds(8, 8, 150, 304);
            _list.View = View.List;
            _list.MultiSelect = false;
            _list.HideSelection = false;
            _list.SmallImageList = _images;
            _list.SelectedIndexChanged += (s, e) => ShowSelectedPage();
            _pagePanel.SetBounds(166, 8, 386, 304);

            var ok = new Button { Text = "OK", Bounds = new Rectangle(304, 324, 75, 26) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(388, 324, 75, 26) };
            var help = new Button { Text = "Help", Bounds = new Rectangle(472, 324, 75, 26) };
            ok.Click += (s, e) => Accept();
            help.Click += (s, e) => { if (ShownPage != null) ShownPage.OnHelp(); };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { _list, _pagePanel, ok, cancel, help });
        }

        /// <summary>The page on view, or null before any is chosen.</summary>
        public PropertyPage ShownPage
        {
            get { return _pagePanel.Controls.OfType<PropertyPage>().FirstOrDefault(page => page.Visible); }
        }

        /// <summary>Lists the provider by its name and image.</summary>
        public void Register(IPropertyProvider provider)
        {
            _providers.Add(provider);
            _images.Images.Add(provider.Image ?? new Bitmap(16, 16));
            _list.Items.Add(new ListViewItem(provider.Name, _images.Images.Count - 1) { Tag = provider });
        }

        /// <summary>Puts the page into the dialog; the first page added is the one shown first.</summary>
        public void AddPage(PropertyPage page)
        {
            page.Dock = DockStyle.Fill;
            page.Visible = _pagePanel.Controls.Count == 0;
            _pagePanel.Controls.Add(page);
            if (page.Visible && _list.Items.Count > 0)
                _list.Items[_list.Items.Count - 1].Selected = true;
        }

        private void ShowSelectedPage()
        {
            if (_list.SelectedItems.Count == 0) return;
            var page = ((IPropertyProvider)_list.SelectedItems[0].Tag).Page;
            foreach (Control control in _pagePanel.Controls)
                control.Visible = control == page;
        }

        private void Accept()
        {
            // Every validator runs, so each page can flag its own errors.
            bool valid = true;
            foreach (var validator in _providers.Select(p => p.Page).OfType<IPropertyPageValidator>().ToList())
                valid &= validator.PropertySettingsValid();
            if (!valid)
                return;
            foreach (var provider in _providers)
                provider.CommitChanges();
            DialogResult = DialogResult.OK;
        }
    }

    [Flags]
    public enum AboutDialogFlags
    {
        None = 0,
        ProductName = 0x1,
        ProductVersion = 0x2,
        CopyrightText = 0x4,
        TrademarkInformation = 0x8,
    }

    /// <summary>What the about box shows; Flags select the fields.</summary>
    public class About
    {
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public AboutDialogFlags Flags { get; set; }

        /// <summary>The version of the running program.</summary>
        public static string DefaultProductVersion
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return assembly.GetName().Version.ToString();
            }
        }

        internal static string EntryAttribute<T>(Func<T, string> text) where T : Attribute
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var attribute = assembly.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
            return attribute == null ? string.Empty : text(attribute);
        }
    }

    public class AboutDialog : Form
    {
        public AboutDialog()
        {
            ClientSize = new Size(360, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        public About EICAbout { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            var about = EICAbout ?? new About();
            var lines = new List<string>();
            if ((about.Flags & AboutDialogFlags.ProductName) != 0) lines.Add(about.ProductName);
            if ((about.Flags & AboutDialogFlags.ProductVersion) != 0) lines.Add("Version " + about.ProductVersion);
            if ((about.Flags & AboutDialogFlags.CopyrightText) != 0) lines.Add(About.EntryAttribute<AssemblyCopyrightAttribute>(a => a.Copyright));
            if ((about.Flags & AboutDialogFlags.TrademarkInformation) != 0) lines.Add(About.EntryAttribute<AssemblyTrademarkAttribute>(a => a.Trademark));
            Text = about.ProductName;
            var label = new Label { Text = string.Join(Environment.NewLine, lines), Bounds = new Rectangle(12, 12, 336, 110) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(273, 132, 75, 26) };
            AcceptButton = ok;
            Controls.AddRange(new Control[] { label, ok });
            base.OnLoad(e);
        }
    }
}
