namespace PELMEDEX.SIPSoftStation.Desktop
{
    partial class LoadConfigurationDialog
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadConfigurationDialog));
            this._WaitLoader = new PELMEDEX.SIPSoftStation.Internal.WaitLoader();
            this._LabelPrompt = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _WaitLoader
            // 
            this._WaitLoader.AnimationInterval = 100;
            this._WaitLoader.BackColor = System.Drawing.Color.Transparent;
            this._WaitLoader.CircleColor = System.Drawing.Color.Blue;
            resources.ApplyResources(this._WaitLoader, "_WaitLoader");
            this._WaitLoader.Name = "_WaitLoader";
            // 
            // _LabelPrompt
            // 
            this._LabelPrompt.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this._LabelPrompt, "_LabelPrompt");
            this._LabelPrompt.Name = "_LabelPrompt";
            // 
            // LoadConfigurationDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._LabelPrompt);
            this.Controls.Add(this._WaitLoader);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadConfigurationDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }

        #endregion

        private PELMEDEX.SIPSoftStation.Internal.WaitLoader _WaitLoader;
        private System.Windows.Forms.Label _LabelPrompt;
    }
}
