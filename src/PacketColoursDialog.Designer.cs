using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LayerView
{
	partial class PacketColoursDialog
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PacketColoursDialog));
			this.m_toolstrip = new System.Windows.Forms.ToolStrip();
			this.m_newRule = new System.Windows.Forms.ToolStripButton();
			this.m_changeRule = new System.Windows.Forms.ToolStripButton();
			this.m_deleteRule = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.m_moveUp = new System.Windows.Forms.ToolStripButton();
			this.m_moveDown = new System.Windows.Forms.ToolStripButton();
			this.m_cancel = new System.Windows.Forms.Button();
			this.m_ok = new System.Windows.Forms.Button();
			this.m_rulesListbox = new System.Windows.Forms.ListView();
			this.m_colRule = new System.Windows.Forms.ColumnHeader();
			this.m_colColour = new System.Windows.Forms.ColumnHeader();
			this.m_showExpressions = new System.Windows.Forms.CheckBox();
			this.m_toolstrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_toolstrip
			// 
			this.m_toolstrip.BackColor = System.Drawing.SystemColors.Control;
			this.m_toolstrip.CanOverflow = false;
			this.m_toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.m_toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_newRule,
            this.m_changeRule,
            this.m_deleteRule,
            this.toolStripSeparator1,
            this.m_moveUp,
            this.m_moveDown});
			this.m_toolstrip.Location = new System.Drawing.Point(0, 0);
			this.m_toolstrip.Name = "m_toolstrip";
			this.m_toolstrip.Padding = new System.Windows.Forms.Padding(12, 12, 12, 0);
			this.m_toolstrip.Size = new System.Drawing.Size(383, 35);
			this.m_toolstrip.Stretch = true;
			this.m_toolstrip.TabIndex = 4;
			// 
			// m_newRule
			// 
			this.m_newRule.Image = global::LayerView.Properties.Resources.BtnNew;
			this.m_newRule.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_newRule.Name = "m_newRule";
			this.m_newRule.Size = new System.Drawing.Size(87, 20);
			this.m_newRule.Text = "New Rule...";
			this.m_newRule.ToolTipText = "Add New Rule...";
			this.m_newRule.Click += new System.EventHandler(this.OnClickNewRule);
			// 
			// m_changeRule
			// 
			this.m_changeRule.Image = global::LayerView.Properties.Resources.BtnOpen;
			this.m_changeRule.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_changeRule.Name = "m_changeRule";
			this.m_changeRule.Size = new System.Drawing.Size(103, 20);
			this.m_changeRule.Text = "Change Rule...";
			this.m_changeRule.ToolTipText = "Update Selected Rule Settings";
			this.m_changeRule.Click += new System.EventHandler(this.OnClickChangeRule);
			// 
			// m_deleteRule
			// 
			this.m_deleteRule.Image = ((System.Drawing.Image)(resources.GetObject("m_deleteRule.Image")));
			this.m_deleteRule.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_deleteRule.Name = "m_deleteRule";
			this.m_deleteRule.Size = new System.Drawing.Size(61, 20);
			this.m_deleteRule.Text = "Delete";
			this.m_deleteRule.ToolTipText = "Delete Selected Rule";
			this.m_deleteRule.Click += new System.EventHandler(this.OnClickDeleteRule);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
			// 
			// m_moveUp
			// 
			this.m_moveUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_moveUp.Image = ((System.Drawing.Image)(resources.GetObject("m_moveUp.Image")));
			this.m_moveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_moveUp.Name = "m_moveUp";
			this.m_moveUp.Size = new System.Drawing.Size(23, 20);
			this.m_moveUp.Text = "toolStripButton3";
			this.m_moveUp.ToolTipText = "Move Selected Rule Up";
			this.m_moveUp.Click += new System.EventHandler(this.OnClickMoveUp);
			// 
			// m_moveDown
			// 
			this.m_moveDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_moveDown.Image = ((System.Drawing.Image)(resources.GetObject("m_moveDown.Image")));
			this.m_moveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_moveDown.Name = "m_moveDown";
			this.m_moveDown.Size = new System.Drawing.Size(23, 20);
			this.m_moveDown.Text = "toolStripButton4";
			this.m_moveDown.ToolTipText = "Move Selected Rule Down";
			this.m_moveDown.Click += new System.EventHandler(this.OnClickMoveDown);
			// 
			// m_cancel
			// 
			this.m_cancel.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancel.Location = new System.Drawing.Point(296, 231);
			this.m_cancel.Name = "m_cancel";
			this.m_cancel.Size = new System.Drawing.Size(75, 23);
			this.m_cancel.TabIndex = 5;
			this.m_cancel.Text = "Cancel";
			this.m_cancel.UseVisualStyleBackColor = true;
			// 
			// m_ok
			// 
			this.m_ok.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_ok.Location = new System.Drawing.Point(215, 231);
			this.m_ok.Name = "m_ok";
			this.m_ok.Size = new System.Drawing.Size(75, 23);
			this.m_ok.TabIndex = 6;
			this.m_ok.Text = "OK";
			this.m_ok.UseVisualStyleBackColor = true;
			this.m_ok.Click += new System.EventHandler(this.OnOK);
			// 
			// m_rulesListbox
			// 
			this.m_rulesListbox.Anchor = ((AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.m_rulesListbox.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colRule,
            this.m_colColour});
			this.m_rulesListbox.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.m_rulesListbox.Location = new System.Drawing.Point(12, 38);
			this.m_rulesListbox.Name = "m_rulesListbox";
			this.m_rulesListbox.Size = new System.Drawing.Size(359, 164);
			this.m_rulesListbox.TabIndex = 8;
			this.m_rulesListbox.UseCompatibleStateImageBehavior = false;
			this.m_rulesListbox.View = System.Windows.Forms.View.Details;
			this.m_rulesListbox.DoubleClick += new System.EventHandler(this.OnClickChangeRule);
			// 
			// m_colRule
			// 
			this.m_colRule.DisplayIndex = 1;
			this.m_colRule.Text = "Colouring Rules (applied in the order shown)";
			this.m_colRule.Width = 300;
			// 
			// m_colColour
			// 
			this.m_colColour.DisplayIndex = 0;
			this.m_colColour.Text = "";
			// 
			// m_showExpressions
			// 
			this.m_showExpressions.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_showExpressions.AutoSize = true;
			this.m_showExpressions.Location = new System.Drawing.Point(12, 208);
			this.m_showExpressions.Name = "m_showExpressions";
			this.m_showExpressions.Size = new System.Drawing.Size(133, 17);
			this.m_showExpressions.TabIndex = 9;
			this.m_showExpressions.Text = "Show filter expressions";
			this.m_showExpressions.UseVisualStyleBackColor = true;
			this.m_showExpressions.Click += new System.EventHandler(this.OnClickShowExpressions);
			// 
			// PacketColoursDialog
			// 
			this.AcceptButton = this.m_ok;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_cancel;
			this.ClientSize = new System.Drawing.Size(383, 266);
			this.Controls.Add(this.m_showExpressions);
			this.Controls.Add(this.m_rulesListbox);
			this.Controls.Add(this.m_ok);
			this.Controls.Add(this.m_cancel);
			this.Controls.Add(this.m_toolstrip);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PacketColoursDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Colouring Rules";
			this.m_toolstrip.ResumeLayout(false);
			this.m_toolstrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private ToolStrip m_toolstrip;
		private ToolStripButton m_newRule;
		private ToolStripButton m_changeRule;
		private ToolStripButton m_deleteRule;
		private System.Windows.Forms.Button m_cancel;
		private System.Windows.Forms.Button m_ok;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton m_moveUp;
		private ToolStripButton m_moveDown;
		private ListView m_rulesListbox;
		private ColumnHeader m_colColour;
		private ColumnHeader m_colRule;
		private CheckBox m_showExpressions;
	}
}
