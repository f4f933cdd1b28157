using System;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LayerView
{
	/// <summary>
	/// Dialog used to compose packet filter rules.
	/// </summary>
	public class FilterRuleDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button m_ok;
		private System.Windows.Forms.Button m_cancel;
		private System.Windows.Forms.Button m_add;
		private System.Windows.Forms.Button m_save;
		private System.Windows.Forms.TextBox m_value;
		private System.Windows.Forms.ComboBox m_operator;
		private System.Windows.Forms.Label m_fieldLabel;
		private System.Windows.Forms.TextBox m_description;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox m_rule;
		private System.Windows.Forms.TreeView m_fields;
		private System.Windows.Forms.Label m_helpLabel;
		private System.Windows.Forms.ComboBox m_booleanOperator;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Fields must be loaded before UpdateSelectedField, which hides the term controls while
		/// nothing is selected.
		/// </summary>
		public FilterRuleDialog()
		{
			// Required designer support.
			InitializeComponent();

			// Load up the 'fields' to which this instance can add terms to rules
			LoadPacketDataFields();

			// Update the control as needed
			UpdateSelectedField();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if( disposing ) {				
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support. Do not modify the contents.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Node0");
			System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Node8");
			System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Node9");
			System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Node10");
			System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Node1", new System.Windows.Forms.TreeNode[] {
            treeNode2,
            treeNode3,
            treeNode4});
			System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Node3");
			System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Node7");
			System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Node5", new System.Windows.Forms.TreeNode[] {
            treeNode7});
			System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Node6");
			System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Node4", new System.Windows.Forms.TreeNode[] {
            treeNode8,
            treeNode9});
			System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Node2", new System.Windows.Forms.TreeNode[] {
            treeNode6,
            treeNode10});
			this.m_ok = new System.Windows.Forms.Button();
			this.m_cancel = new System.Windows.Forms.Button();
			this.m_add = new System.Windows.Forms.Button();
			this.m_save = new System.Windows.Forms.Button();
			this.m_value = new System.Windows.Forms.TextBox();
			this.m_operator = new System.Windows.Forms.ComboBox();
			this.m_fieldLabel = new System.Windows.Forms.Label();
			this.m_description = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_rule = new System.Windows.Forms.TextBox();
			this.m_fields = new System.Windows.Forms.TreeView();
			this.m_helpLabel = new System.Windows.Forms.Label();
			this.m_booleanOperator = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// m_ok
			// 
			this.m_ok.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_ok.Location = new System.Drawing.Point(449, 310);
			this.m_ok.Name = "m_ok";
			this.m_ok.Size = new System.Drawing.Size(75, 23);
			this.m_ok.TabIndex = 19;
			this.m_ok.Text = "OK";
			this.m_ok.UseVisualStyleBackColor = true;
			// 
			// m_cancel
			// 
			this.m_cancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancel.Location = new System.Drawing.Point(530, 310);
			this.m_cancel.Name = "m_cancel";
			this.m_cancel.Size = new System.Drawing.Size(75, 23);
			this.m_cancel.TabIndex = 20;
			this.m_cancel.Text = "Cancel";
			this.m_cancel.UseVisualStyleBackColor = true;
			// 
			// m_add
			// 
			this.m_add.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.m_add.Location = new System.Drawing.Point(525, 141);
			this.m_add.Name = "m_add";
			this.m_add.Size = new System.Drawing.Size(80, 23);
			this.m_add.TabIndex = 16;
			this.m_add.Text = "Add";
			this.m_add.UseVisualStyleBackColor = true;
			this.m_add.Click += new System.EventHandler(this.OnClickAdd);
			// 
			// m_save
			// 
			this.m_save.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.m_save.Location = new System.Drawing.Point(292, 310);
			this.m_save.Name = "m_save";
			this.m_save.Size = new System.Drawing.Size(80, 23);
			this.m_save.TabIndex = 17;
			this.m_save.Text = "Save...";
			this.m_save.UseVisualStyleBackColor = true;
			this.m_save.Click += new System.EventHandler(this.OnSave);
			// 
			// m_value
			// 
			this.m_value.Location = new System.Drawing.Point(292, 115);
			this.m_value.Name = "m_value";
			this.m_value.Size = new System.Drawing.Size(313, 20);
			this.m_value.TabIndex = 15;
			// 
			// m_operator
			// 
			this.m_operator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_operator.FormattingEnabled = true;
			this.m_operator.Items.AddRange(new object[] {
            "equals (=)",
            "does not equal (!=)",
            "is greater than (>)",
            "is less than (<)",
            "is greater than or equal to (>=)",
            "is less than or equal to (<=)",
            "is present (@)"});
			this.m_operator.Location = new System.Drawing.Point(436, 88);
			this.m_operator.Name = "m_operator";
			this.m_operator.Size = new System.Drawing.Size(169, 21);
			this.m_operator.TabIndex = 14;
			// 
			// m_fieldLabel
			// 
			this.m_fieldLabel.AutoSize = true;
			this.m_fieldLabel.Location = new System.Drawing.Point(349, 91);
			this.m_fieldLabel.Name = "m_fieldLabel";
			this.m_fieldLabel.Size = new System.Drawing.Size(81, 13);
			this.m_fieldLabel.TabIndex = 13;
			this.m_fieldLabel.Text = "ipv4.srcaddress";
			// 
			// m_description
			// 
			this.m_description.AcceptsReturn = true;
			this.m_description.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.m_description.Enabled = false;
			this.m_description.Location = new System.Drawing.Point(151, 88);
			this.m_description.Multiline = true;
			this.m_description.Name = "m_description";
			this.m_description.Size = new System.Drawing.Size(132, 245);
			this.m_description.TabIndex = 12;
			this.m_description.Text = "The packet source address, in IPv4 format. Eg: 203.0.113.205";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(29, 13);
			this.label1.TabIndex = 11;
			this.label1.Text = "Rule";
			// 
			// m_rule
			// 
			this.m_rule.AcceptsReturn = true;
			this.m_rule.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_rule.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_rule.Location = new System.Drawing.Point(12, 24);
			this.m_rule.Multiline = true;
			this.m_rule.Name = "m_rule";
			this.m_rule.Size = new System.Drawing.Size(593, 52);
			this.m_rule.TabIndex = 10;
			// 
			// m_fields
			// 
			this.m_fields.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.m_fields.HideSelection = false;
			this.m_fields.Indent = 10;
			this.m_fields.Location = new System.Drawing.Point(12, 88);
			this.m_fields.Name = "m_fields";
			treeNode1.Name = "Node0";
			treeNode1.Text = "Node0";
			treeNode2.Name = "Node8";
			treeNode2.Text = "Node8";
			treeNode3.Name = "Node9";
			treeNode3.Text = "Node9";
			treeNode4.Name = "Node10";
			treeNode4.Text = "Node10";
			treeNode5.Name = "Node1";
			treeNode5.Text = "Node1";
			treeNode6.Name = "Node3";
			treeNode6.Text = "Node3";
			treeNode7.Name = "Node7";
			treeNode7.Text = "Node7";
			treeNode8.Name = "Node5";
			treeNode8.Text = "Node5";
			treeNode9.Name = "Node6";
			treeNode9.Text = "Node6";
			treeNode10.Name = "Node4";
			treeNode10.Text = "Node4";
			treeNode11.Name = "Node2";
			treeNode11.Text = "Node2";
			this.m_fields.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode5,
            treeNode11});
			this.m_fields.Size = new System.Drawing.Size(133, 245);
			this.m_fields.TabIndex = 9;
			this.m_fields.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectField);
			// 
			// m_helpLabel
			// 
			this.m_helpLabel.Location = new System.Drawing.Point(306, 146);
			this.m_helpLabel.Name = "m_helpLabel";
			this.m_helpLabel.Size = new System.Drawing.Size(235, 30);
			this.m_helpLabel.TabIndex = 21;
			this.m_helpLabel.Text = "Select a protocol field from the left to begin building a rule";
			// 
			// m_booleanOperator
			// 
			this.m_booleanOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_booleanOperator.FormattingEnabled = true;
			this.m_booleanOperator.Items.AddRange(new object[] {
            "...and",
            "...or"});
			this.m_booleanOperator.Location = new System.Drawing.Point(292, 88);
			this.m_booleanOperator.Name = "m_booleanOperator";
			this.m_booleanOperator.Size = new System.Drawing.Size(51, 21);
			this.m_booleanOperator.TabIndex = 23;
			// 
			// FilterRuleDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(617, 345);
			this.Controls.Add(this.m_booleanOperator);
			this.Controls.Add(this.m_helpLabel);
			this.Controls.Add(this.m_ok);
			this.Controls.Add(this.m_cancel);
			this.Controls.Add(this.m_add);
			this.Controls.Add(this.m_save);
			this.Controls.Add(this.m_value);
			this.Controls.Add(this.m_operator);
			this.Controls.Add(this.m_fieldLabel);
			this.Controls.Add(this.m_description);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_rule);
			this.Controls.Add(this.m_fields);
			this.Name = "FilterRuleDialog";
			this.ShowInTaskbar = false;
			this.Text = "Filter Rule";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Public Properties

		public bool AllowSave {
			get { return m_bAllowLoadSave; }
			set { SetAllowSave(value); }
		}
		/// <summary>
		/// Hides the Save button and records the setting.
		/// </summary>
		private void SetAllowSave(bool b) {
			m_save.Visible = b;
			m_bAllowLoadSave = b;
		}
		private bool m_bAllowLoadSave = true;

		public String FilterText {
			get { return m_rule.Text; }
			set { m_rule.Text = value; }
		}

		/// <summary>
		/// The filter is created on first use, and its expression is always refreshed from the rule
		/// box.
		/// </summary>
		private PacketFilter GetFilter() {
			if (m_filter == null)
				m_filter = new PacketFilter(m_rule.Text);
			m_filter.FilterExpression = m_rule.Text;
			return m_filter;
		}

		private void SetFilter(PacketFilter filter) {
			m_filter = filter;
			m_rule.Text = filter.FilterExpression;
		}
		private PacketFilter m_filter;


		#endregion
		#region Internal implementation

		private void LoadPacketDataFields() {
			// Drops the designer's placeholder nodes before the protocol nodes are added.
			m_fields.Nodes.Clear();
			LoadPacketDataFields("LayerView.Protocols.L2.EthernetPacket");
			LoadPacketDataFields("LayerView.Protocols.L3.ARPPacket");
			LoadPacketDataFields("LayerView.Protocols.L3.IPv4Packet");
			LoadPacketDataFields("LayerView.Protocols.L4.ICMPPacket");
			LoadPacketDataFields("LayerView.Protocols.L4.IGMPPacket");
			LoadPacketDataFields("LayerView.Protocols.L4.TCPPacket");
			LoadPacketDataFields("LayerView.Protocols.L4.UDPPacket");
			LoadPacketDataFields("LayerView.Protocols.L5.DHCPProtocolDecoder");
			LoadPacketDataFields("LayerView.Protocols.L5.DNSProtocolDecoder");
			LoadPacketDataFields("LayerView.Protocols.L5.FTPProtocolDecoder");
			LoadPacketDataFields("LayerView.Protocols.L5.HTTPProtocolDecoder");
			LoadPacketDataFields("LayerView.Protocols.L5.LLMNRProtocolDecoder");
			LoadPacketDataFields("LayerView.Protocols.L5.NBNSProtocolDecoder");
			LoadPacketDataFields("LayerView.Protocols.L5.POP3ProtocolDecoder");
			LoadPacketDataFields("LayerView.Protocols.L5.SMTPProtocolDecoder");
		}

		private void LoadPacketDataFields(String protocol) {

			// A protocol is skipped without notice if its type is not found, has no parameterless
			// constructor, or returns no fields.
			Type t = Type.GetType(protocol);
			ConstructorInfo ctor = (t == null ? null : t.GetConstructor(new Type[0]));
			IPacketDataFieldSource pdfs = (ctor == null) ? null : (IPacketDataFieldSource) ctor.Invoke(new Object[0]);
			PacketDataField[] fields = (pdfs == null ? null : pdfs.GetAllDataFields());

			// Append the fields, if available, to the tree
			if (fields != null) {

				// Add a root node
				TreeNode root = new TreeNode(pdfs.Name);

				// Add a tag to the sub node which associates this item with the given packet type
				for (int i = 0; i < fields.Length; i++) {
					TreeNode node = new TreeNode(fields[i].DisplayName);
					node.Tag = new FilterRuleDialogTag(pdfs, fields[i]);
					root.Nodes.Add(node);
				}

				// Add to the existing collection
				m_fields.Nodes.Add(root);
			}
		}

		/// <summary>
		/// Tag bound to all available fields used in PacketFilter expressions, like "ipv4.srcaddr".
		/// </summary>
		private class FilterRuleDialogTag {
			public FilterRuleDialogTag(IPacketDataFieldSource protocol, PacketDataField field) {
				m_protocol = protocol;
				m_field = field;
			}
			public IPacketDataFieldSource Protocol {
				get { return m_protocol; }
				set { m_protocol = value; }
			}
			public PacketDataField Field {
				get { return m_field; }
				set { m_field = value; }
			}

			private IPacketDataFieldSource m_protocol;
			private PacketDataField m_field;
		}

		/// <summary>
		/// Attempts to build a packet filter term based off of the current selection
		/// in the protocol fields list. Valid protocol fields are those fields which
		/// restate pieces of information that are in the protocol header, like the DHCP
		/// message type.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnClickAdd(object sender, System.EventArgs e) {
			DoAddTerm();
		}

		private void DoAddTerm() {

			// Get info about the currently selected item in the treeview
			FilterRuleDialogTag tag = ((FilterRuleDialogTag) m_fields.SelectedNode.Tag);
			// Protocol root nodes carry no tag, so selecting one leaves field and packet null and
			// nothing is added.
			PacketDataField field = (tag == null ? null : tag.Field);
			IPacketDataFieldSource packet = (tag == null ? null : tag.Protocol);
			String text = m_value.Text.Trim();

			// Figure out what operator the user selected
			String operatorText = (String) m_operator.SelectedItem;
			// The operator symbol is the text inside the last parentheses of the item, e.g. "is
			// greater than or equal to (>=)" gives ">=". Item texts must keep this shape, or the
			// term is refused as having no operator.
			int idx1 = (operatorText == null ? -1 : operatorText.LastIndexOf('('));
			int idx2 = (operatorText == null ? -1 : operatorText.LastIndexOf(')'));
			operatorText = (idx1 >= 0 && idx2 > idx1 ? operatorText.Substring(idx1+1, idx2-idx1-1) : null);

			/*
			 * Now create the rule. If its a valid rule, then add it to the rules
			 * editing box
			 */
			if (field != null && packet != null) {

				// Handle special cases, like when the user enters a single number like '5.' in the "tcp.dstport" field
				if (field.DataType == PacketDataField.DATATYPE_NUMBER) {
					String integralvalue = null;
					try {
						// Numeric values are rewritten through long, so " 007 " becomes "7".
						// Anything long.Parse rejects, including values outside the long range,
						// leaves text null and is reported below as a missing numeric value.
						integralvalue = "" + long.Parse(text);
					} catch (Exception) {}
					text = integralvalue;
				}

				// If the user left out some info, then inform them of this error and then return
				if (text == null || "".Equals(text)) {
					if (field.DataType == PacketDataField.DATATYPE_NUMBER) {
						MessageBox.Show("Please enter a numeric value to compare this field to", Boot.AppName, MessageBoxButtons.OK,MessageBoxIcon.Error);
						return;
					}
					MessageBox.Show("Please enter a value to compare this field to", Boot.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// If the user left out the operator, then inform them of this
				if (operatorText == null) {
					MessageBox.Show("Please select an operator (eg: 'equal to' or 'not equal to') from the drop-down list", Boot.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// Compose the term used in the filter
				String expression = packet.Name.ToLower() + "." + field.IName + operatorText + text;
				String rule = m_rule.Text.Trim();
				// With no joiner selected the term is joined with "and". The leading "..." is
				// stripped, so "...or" becomes " or ".
				String booleanOperator = (m_booleanOperator.SelectedItem == null ? "and" : m_booleanOperator.SelectedItem.ToString());
				if (booleanOperator.StartsWith("...")) {
					booleanOperator = booleanOperator.Substring(3);
				}
				booleanOperator = " " + booleanOperator + " ";
				// The joiner goes in only when a rule already exists. For example,
				// "tcp.dstport=80" followed by a new term gives "tcp.dstport=80 or
				// udp.dstport=53".
				rule = rule + (rule.Equals("") ? "" : booleanOperator) + expression;

				// Update the rule text
				m_rule.Text = rule;

				// Reset the state of the UI for the next rule
				m_value.Text = "";
				UpdateSelectedField();
			}
		}



		/// <summary>
		/// Called by Windows Forms when the user selects a different subsection in the "Fields" selection list
		/// control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSelectField(object sender, System.Windows.Forms.TreeViewEventArgs e) {
			UpdateSelectedField();
		}

		/// <summary>
		/// Called when the user changes modes in this form
		/// </summary>
		private void UpdateSelectedField() {

			// Get info about the currently selected item in the treeview
			TreeNode node = m_fields.SelectedNode;
			FilterRuleDialogTag tag = (node == null ? null : (FilterRuleDialogTag) node.Tag);
			PacketDataField field = (tag == null ? null : tag.Field);
			IPacketDataFieldSource packet = (tag == null ? null : tag.Protocol);

			// Either show or hide the help label, based on if a field is selected or not
			m_helpLabel.Visible = (field == null);

			// Update the rule composition side
			m_fieldLabel.Visible = (field != null);
			m_add.Visible = (field != null);
			m_operator.Visible = (field != null);
			m_value.Visible = (field != null);
			m_booleanOperator.Visible = (field != null);
			if (packet != null && field != null) {

				// Get the index associated with the given operator type
				int oidx = m_operator.SelectedIndex;

				// Update the operator list
				m_operator.Items.Clear();
				m_operator.Items.Add("is equal to (=)");
				m_operator.Items.Add("is not equal to (!=)");

				// If the field is numeric, then add more specific greater/lessthan modifiers
				if (field.DataType == PacketDataField.DATATYPE_NUMBER) {
					m_operator.Items.Add("is greater than (>)");
					m_operator.Items.Add("is less than (<)");
					m_operator.Items.Add("is greater than or equal to (>=)");
					m_operator.Items.Add("is less than or equal to (<=)");
				}
				// The previous operator position is kept across field changes. If the new list is
				// shorter, it resets to 0 ("="); for example, index 4 (">=") on a non-numeric
				// field falls back to "=".
				m_operator.SelectedIndex = (oidx >= 0 && oidx < m_operator.Items.Count ? oidx : 0);
				// Resizes the list so the longest entry fits.
				m_operator.Size = m_operator.GetPreferredSize(m_operator.Size);

				// Update the boolean operator choser
				m_booleanOperator.Visible = !(m_rule.Text.Trim().Equals(""));
				m_booleanOperator.SelectedIndex = (m_booleanOperator.SelectedIndex < 0 ? 0 : m_booleanOperator.SelectedIndex);

				// Move the field label over and set its text
				m_fieldLabel.Location = new System.Drawing.Point(m_booleanOperator.Location.X + (m_booleanOperator.Visible ? m_booleanOperator.Size.Width + 5 : 0), m_fieldLabel.Location.Y);
				m_fieldLabel.Text = packet.Name.ToLower() + "." + field.IName;

				// Move the operator over to follow the field name
				m_operator.Bounds = new System.Drawing.Rectangle(m_fieldLabel.Location.X + m_fieldLabel.Width + 5, m_operator.Location.Y, m_operator.Width, m_operator.Height);

				// Update the description window, too
				m_description.Text = (field.Description == null ? "<No description available>" : field.Description);
			}
		}




		private void OnSave(object sender, System.EventArgs e) {

			// Display the SaveFilterRuleDialog
			SaveFilterRuleDialog dlg = new SaveFilterRuleDialog();
			if (dlg.ShowDialog() == DialogResult.OK) {

				// Update the filter name. Remove old filters with the same name, since we only allow one
				// global filter per name
				String name = dlg.FilterName.Trim();
				String name2 = name.ToLower();	// Remove case sensitivitity
				// Loops over an array copy, so removing from the live list during the loop does
				// not disturb it.
				PacketFilter[] pfs = Boot.PacketFilters.GetPacketFiltersArray();
				for (int i = 0; i < pfs.Length; i++) {
					// Names match case-insensitively and trimmed, and every match is removed, not
					// just the first.
					if (pfs[i].FilterName.ToLower().Trim().Equals(name2)) {
						Boot.PacketFilters.PacketFiltersList.Remove(pfs[i]);
					}
				}
				// The new filter keeps the trimmed name with its casing as typed.
				Boot.PacketFilters.PacketFiltersList.Add(new PacketFilter(FilterText, name));
				Boot.PacketFilters.UpdateFilterList();
			}
			dlg.Dispose();
		}

		#endregion
    }
}
