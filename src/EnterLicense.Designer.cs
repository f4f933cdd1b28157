using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
	partial class EnterLicense
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.m_keyText = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.m_pFile = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.m_showText = new System.Windows.Forms.LinkLabel();
			this.m_browse = new System.Windows.Forms.Button();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.m_filePath = new System.Windows.Forms.TextBox();
			this.m_pText = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.m_showFile = new System.Windows.Forms.LinkLabel();
			this.m_pButtons = new System.Windows.Forms.Panel();
			this.m_cancel = new System.Windows.Forms.Button();
			this.m_applyLicense = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.m_openDialog = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.m_pFile.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.m_pText.SuspendLayout();
			this.m_pButtons.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_keyText
			// 
			this.m_keyText.Location = new System.Drawing.Point(12, 176);
			this.m_keyText.Multiline = true;
			this.m_keyText.Name = "m_keyText";
			this.m_keyText.Size = new System.Drawing.Size(355, 75);
			this.m_keyText.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(13, 133);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(364, 32);
			this.label1.TabIndex = 1;
			this.label1.Text = "Please enter your license key. Select the text in the email, press Ctrl+C to copy " +
				"it, then click the box below and press Ctrl-V to paste.";
			this.label1.UseMnemonic = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Image = global::LayerView.Properties.Resources.LicenseKeyTxt;
			this.pictureBox1.Location = new System.Drawing.Point(12, 53);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(203, 60);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 3;
			this.pictureBox1.TabStop = false;
			// 
			// m_pFile
			// 
			this.m_pFile.Controls.Add(this.label3);
			this.m_pFile.Controls.Add(this.label2);
			this.m_pFile.Controls.Add(this.m_showText);
			this.m_pFile.Controls.Add(this.m_browse);
			this.m_pFile.Controls.Add(this.pictureBox2);
			this.m_pFile.Controls.Add(this.m_filePath);
			this.m_pFile.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_pFile.Location = new System.Drawing.Point(0, 0);
			this.m_pFile.Name = "m_pFile";
			this.m_pFile.Size = new System.Drawing.Size(379, 288);
			this.m_pFile.TabIndex = 5;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(8, 19);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(221, 24);
			this.label3.TabIndex = 5;
			this.label3.Text = "Enter License Key File";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(13, 133);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(354, 41);
			this.label2.TabIndex = 4;
			this.label2.Text = "Please save the license key file to your hard disk, then click the \'Browse\' butto" +
				"n below to navigate to the saved file. Finally click \'Apply License\'.";
			// 
			// m_showText
			// 
			this.m_showText.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_showText.AutoSize = true;
			this.m_showText.Location = new System.Drawing.Point(13, 266);
			this.m_showText.Name = "m_showText";
			this.m_showText.Size = new System.Drawing.Size(214, 13);
			this.m_showText.TabIndex = 3;
			this.m_showText.TabStop = true;
			this.m_showText.Text = "Or, click here to enter raw license key text...";
			this.m_showText.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnShowText);
			// 
			// m_browse
			// 
			this.m_browse.Location = new System.Drawing.Point(292, 177);
			this.m_browse.Name = "m_browse";
			this.m_browse.Size = new System.Drawing.Size(75, 23);
			this.m_browse.TabIndex = 2;
			this.m_browse.Text = "Browse...";
			this.m_browse.UseVisualStyleBackColor = true;
			this.m_browse.Click += new System.EventHandler(this.OnBrowse);
			// 
			// pictureBox2
			// 
			this.pictureBox2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox2.Image = global::LayerView.Properties.Resources.LicenseKeyFile;
			this.pictureBox2.InitialImage = null;
			this.pictureBox2.Location = new System.Drawing.Point(12, 53);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(271, 57);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox2.TabIndex = 1;
			this.pictureBox2.TabStop = false;
			// 
			// m_filePath
			// 
			this.m_filePath.Location = new System.Drawing.Point(12, 179);
			this.m_filePath.Name = "m_filePath";
			this.m_filePath.Size = new System.Drawing.Size(274, 20);
			this.m_filePath.TabIndex = 0;
			// 
			// m_pText
			// 
			this.m_pText.Controls.Add(this.label4);
			this.m_pText.Controls.Add(this.pictureBox1);
			this.m_pText.Controls.Add(this.m_showFile);
			this.m_pText.Controls.Add(this.m_keyText);
			this.m_pText.Controls.Add(this.label1);
			this.m_pText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_pText.Location = new System.Drawing.Point(0, 0);
			this.m_pText.Name = "m_pText";
			this.m_pText.Size = new System.Drawing.Size(379, 288);
			this.m_pText.TabIndex = 6;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.label4.Location = new System.Drawing.Point(8, 19);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(273, 24);
			this.label4.TabIndex = 5;
			this.label4.Text = "Enter Raw License Key Text";
			// 
			// m_showFile
			// 
			this.m_showFile.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_showFile.AutoSize = true;
			this.m_showFile.Location = new System.Drawing.Point(13, 266);
			this.m_showFile.Name = "m_showFile";
			this.m_showFile.Size = new System.Drawing.Size(190, 13);
			this.m_showFile.TabIndex = 3;
			this.m_showFile.TabStop = true;
			this.m_showFile.Text = "Or, click here to enter license key file...";
			this.m_showFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnShowFile);
			// 
			// m_pButtons
			// 
			this.m_pButtons.Controls.Add(this.m_cancel);
			this.m_pButtons.Controls.Add(this.m_applyLicense);
			this.m_pButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_pButtons.Location = new System.Drawing.Point(0, 294);
			this.m_pButtons.Name = "m_pButtons";
			this.m_pButtons.Size = new System.Drawing.Size(379, 40);
			this.m_pButtons.TabIndex = 7;
			// 
			// m_cancel
			// 
			this.m_cancel.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancel.Location = new System.Drawing.Point(264, 0);
			this.m_cancel.Name = "m_cancel";
			this.m_cancel.Size = new System.Drawing.Size(103, 28);
			this.m_cancel.TabIndex = 1;
			this.m_cancel.Text = "Cancel";
			this.m_cancel.UseVisualStyleBackColor = true;
			// 
			// m_applyLicense
			// 
			this.m_applyLicense.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_applyLicense.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.m_applyLicense.Location = new System.Drawing.Point(155, 0);
			this.m_applyLicense.Name = "m_applyLicense";
			this.m_applyLicense.Size = new System.Drawing.Size(103, 28);
			this.m_applyLicense.TabIndex = 0;
			this.m_applyLicense.Text = "Apply License";
			this.m_applyLicense.UseVisualStyleBackColor = true;
			this.m_applyLicense.Click += new System.EventHandler(this.OnApplyLicense);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.m_pText);
			this.panel2.Controls.Add(this.m_pFile);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(379, 288);
			this.panel2.TabIndex = 8;
			// 
			// m_openDialog
			// 
			this.m_openDialog.InitialDirectory = "c:\\";
			// 
			// EnterLicense
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(379, 334);
			this.Controls.Add(this.m_pButtons);
			this.Controls.Add(this.panel2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnterLicense";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Enter License Key";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.m_pFile.ResumeLayout(false);
			this.m_pFile.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.m_pText.ResumeLayout(false);
			this.m_pText.PerformLayout();
			this.m_pButtons.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		private TextBox m_keyText;
		private Label label1;
		private PictureBox pictureBox1;
		private TextBox m_filePath;
		private Panel m_pFile;
		private Label label3;
		private Label label2;
		private LinkLabel m_showText;
		private Button m_browse;
		private PictureBox pictureBox2;
		private Panel m_pText;
		private Label label4;
		private LinkLabel m_showFile;
		private Panel m_pButtons;
		private Button m_cancel;
		private Button m_applyLicense;
		private Panel panel2;
		private OpenFileDialog m_openDialog;
	}
}
