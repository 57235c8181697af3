/*
 * Holds two alerting choices for a property dialog: whether a ring plays and whether the call form
 * opens. The dialog reaches the page through IPropertyProvider, which supplies its title, image,
 * an empty child list and the page itself. Each choice lives in a field mirrored by a checkbox.
 * Setting a property writes both the field and the box, while CommitChanges copies the boxes back
 * into the properties. Nothing changed on the page reaches the properties until CommitChanges
 * runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using static PELMEDEX.Client.Resources.SoftPhone;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Desktop
{
	/// <summary>
	/// Settings page for call alerting: whether a ring plays and whether the call form opens.
	/// </summary>
	public class AlertingConfiguration : Windows.Forms.PropertyPage, Windows.Forms.IPropertyProvider
	{

		#region Constructors
		
		public AlertingConfiguration()
		{
			InitializeComponent();
			
			// Nothing in this class adds to this list, so the dialog gets no child providers from
			// this page.
			_children = new Collection<Windows.Forms.IPropertyProvider>();
			_image = SoftPhoneApp.Image16;
		}
		#endregion // Constructors

		#region Private Fields

		readonly Collection<Windows.Forms.IPropertyProvider> _children;
		readonly Image _image;
		/// <summary>
		/// Starts false, while InitializeComponent leaves the ring box ticked, so the field and the
		/// box agree only after the setter or CommitChanges has run.
		/// </summary>
		bool _playRinging;
		bool _popDialPad;
		#endregion // Private Fields

		#region Public Properties

		/// <summary>
		/// Each setter also updates its checkbox, so a value set before showing appears on the
		/// page.
		/// </summary>
		public bool PlayRinging
		{
			get
			{
				return _playRinging;
			}
			set
			{
				_playRinging = value;
				// Needs the checkbox to exist, which holds once the constructor has called
				// InitializeComponent.
				_PlayRinging.Checked = value;
			}
		}

		public bool PopDialPad
		{
            get { return _popDialPad; }
            set
            {
                _popDialPad = value;
                _PopCallForm.Checked = value;
            }
		}

		#endregion // Public Properties

		#region Protected Methods & Events

		protected override void OnLoad(EventArgs e)
		{
		    base.OnLoad(e);
		}

        public override void OnHelp()
        {
            using(TraceTopics.Application.Scope())
                Help.ShowHelp(this, "http://help.softphone.example/?p=39417");
            base.OnHelp();
        }
		#endregion // Protected Methods & Events

        #region IPropertyProvider Members

        Collection<Windows.Forms.IPropertyProvider> Windows.Forms.IPropertyProvider.Children
        {
            get { return _children; }
        }

        /// <summary>
        /// The setters also write each box back to itself, which leaves the checkbox states as they
        /// were.
        /// </summary>
        public void CommitChanges()
        {
            using(TraceTopics.Application.Scope())
            {
                // The values are read from the checkboxes here; until this runs, the properties
                // keep their earlier values even if the boxes were changed.
                PlayRinging = _PlayRinging.Checked;
                PopDialPad = _PopCallForm.Checked;
            }
        }

        string Windows.Forms.IPropertyProvider.Name
        {
            get { return PELMEDEX.SIPSoftStation.Desktop.Properties.Resources.AlertingTitle; }
        }

        public Windows.Forms.PropertyPage Page
        {
            get { return this; }
        }

        public System.Drawing.Image Image
        {
            get { return _image; }
        }

        #endregion // IPropertyProvider Members

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
		private CheckBox _PopCallForm;
        private CheckBox _PlayRinging;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlertingConfiguration));
            this._PopCallForm = new System.Windows.Forms.CheckBox();
            this._PlayRinging = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _PopCallForm
            // 
            resources.ApplyResources(this._PopCallForm, "_PopCallForm");
            this._PopCallForm.Name = "_PopCallForm";
            this._PopCallForm.UseVisualStyleBackColor = true;
            // 
            // _PlayRinging
            // 
            resources.ApplyResources(this._PlayRinging, "_PlayRinging");
            this._PlayRinging.Checked = true;
            this._PlayRinging.CheckState = System.Windows.Forms.CheckState.Checked;
            this._PlayRinging.Name = "_PlayRinging";
            this._PlayRinging.UseVisualStyleBackColor = true;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._PlayRinging);
            this.Controls.Add(this._PopCallForm);
            this.Name = "AlertingConfiguration";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
	}
}
