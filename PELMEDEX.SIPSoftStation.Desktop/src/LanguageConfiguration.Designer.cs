namespace PELMEDEX.SIPSoftStation.Desktop
{
    partial class LanguageConfiguration
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LanguageConfiguration));
            this._LabelLanguage = new System.Windows.Forms.Label();
            this._ComboBoxLanguages = new PELMEDEX.SIPSoftStation.Internal.Configuration.InstalledLanguagesComboBox();
            this.SuspendLayout();
            // 
            // _LabelLanguage
            // 
            resources.ApplyResources(this._LabelLanguage, "_LabelLanguage");
            this._LabelLanguage.Name = "_LabelLanguage";
            // 
            // _ComboBoxLanguages
            // 
            resources.ApplyResources(this._ComboBoxLanguages, "_ComboBoxLanguages");
            this._ComboBoxLanguages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._ComboBoxLanguages.FormattingEnabled = true;
            this._ComboBoxLanguages.Name = "_ComboBoxLanguages";
            // 
            // LanguageConfiguration
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._LabelLanguage);
            this.Controls.Add(this._ComboBoxLanguages);
            this.Name = "LanguageConfiguration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label _LabelLanguage;
        private PELMEDEX.SIPSoftStation.Internal.Configuration.InstalledLanguagesComboBox _ComboBoxLanguages;
    }
}
