namespace LayerView
{
    partial class BeginCaptureDialog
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_interfaces = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_close = new System.Windows.Forms.Button();
            this.m_begin = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_interfaces
            // 
            this.m_interfaces.FormattingEnabled = true;
            this.m_interfaces.Location = new System.Drawing.Point(12, 25);
            this.m_interfaces.Name = "m_interfaces";
            this.m_interfaces.Size = new System.Drawing.Size(415, 69);
            this.m_interfaces.Sorted = true;
            this.m_interfaces.TabIndex = 0;
            this.m_interfaces.DoubleClick += new System.EventHandler(this.OnDoubleClickInterfaces);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(122, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Select Capture Interface";
            // 
            // m_close
            // 
            this.m_close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_close.Location = new System.Drawing.Point(330, 119);
            this.m_close.Name = "m_close";
            this.m_close.Size = new System.Drawing.Size(97, 23);
            this.m_close.TabIndex = 3;
            this.m_close.Text = "Close";
            this.m_close.UseVisualStyleBackColor = true;
            // 
            // m_begin
            // 
            this.m_begin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_begin.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_begin.Location = new System.Drawing.Point(227, 119);
            this.m_begin.Name = "m_begin";
            this.m_begin.Size = new System.Drawing.Size(97, 23);
            this.m_begin.TabIndex = 3;
            this.m_begin.Text = "Begin Capture";
            this.m_begin.UseVisualStyleBackColor = true;
            // 
            // BeginCaptureDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(439, 154);
            this.Controls.Add(this.m_begin);
            this.Controls.Add(this.m_close);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_interfaces);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BeginCaptureDialog";
            this.ShowInTaskbar = false;
            this.Text = "Capture Interface";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox m_interfaces;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button m_close;
        private System.Windows.Forms.Button m_begin;
    }
}
