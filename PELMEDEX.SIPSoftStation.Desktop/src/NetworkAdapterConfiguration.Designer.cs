namespace PELMEDEX.SIPSoftStation.Desktop
{
    partial class NetworkAdapterConfiguration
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

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkAdapterConfiguration));
            this._ComboBoxNetworkInterface = new System.Windows.Forms.ComboBox();
            this._NetworkInterface = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _ComboBoxNetworkInterface
            // 
            resources.ApplyResources(this._ComboBoxNetworkInterface, "_ComboBoxNetworkInterface");
            this._ComboBoxNetworkInterface.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._ComboBoxNetworkInterface.FormattingEnabled = true;
            this._ComboBoxNetworkInterface.Name = "_ComboBoxNetworkInterface";
            this._ComboBoxNetworkInterface.SelectedIndexChanged += new System.EventHandler(this.ComboBoxNetworkInterfaceSelectedIndexChanged);
            // 
            // _NetworkInterface
            // 
            resources.ApplyResources(this._NetworkInterface, "_NetworkInterface");
            this._NetworkInterface.Name = "_NetworkInterface";
            // 
            // NetworkAdapterConfiguration
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._NetworkInterface);
            this.Controls.Add(this._ComboBoxNetworkInterface);
            this.Name = "NetworkAdapterConfiguration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox _ComboBoxNetworkInterface;
        private System.Windows.Forms.Label _NetworkInterface;
    }
}
