namespace PELMEDEX.SIPSoftStation.Desktop
{
    partial class GeneralConfiguration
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralConfiguration));
            this._LaunchOnStartup = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _LaunchOnStartup
            // 
            resources.ApplyResources(this._LaunchOnStartup, "_LaunchOnStartup");
            this._LaunchOnStartup.Checked = true;
            this._LaunchOnStartup.CheckState = System.Windows.Forms.CheckState.Checked;
            this._LaunchOnStartup.Name = "_LaunchOnStartup";
            this._LaunchOnStartup.UseVisualStyleBackColor = true;
            // 
            // GeneralConfiguration
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._LaunchOnStartup);
            this.Name = "GeneralConfiguration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox _LaunchOnStartup;
    }
}
