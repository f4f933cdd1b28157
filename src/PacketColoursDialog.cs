/*
 * Edits the ordered list of packet colouring rules held in m_rules. Each handler changes m_rules
 * and then calls UpdateList, which rebuilds the ListView from it so that row indices always match
 * rule indices. OK hands m_rules back to Boot.PacketColours and saves it. Cancel does no work
 * here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LayerView
{
	public partial class PacketColoursDialog : Form
	{
		private List<PacketColourRule> m_rules;

		public PacketColoursDialog()
		{
			m_rules = Boot.PacketColours.Rules;
			InitializeComponent();
			UpdateList();
		}

		void OnClickNewRule(object sender, EventArgs e)
		{
			// An index of -1 opens the rule dialog for a new rule. The list is rebuilt whatever
			// the rule dialog returns.
			new PacketColoursRuleDialog(-1, this).ShowDialog();
			UpdateList();
		}

		void OnClickChangeRule(object sender, EventArgs e)
		{
			int i = GetSelectedIndex();
			if(i >= 0)
			{
				new PacketColoursRuleDialog(i, this).ShowDialog();
				UpdateList();
			}
		}

		void OnClickDeleteRule(object sender, EventArgs e)
		{
			int i = GetSelectedIndex();
			if(i >= 0)
			{
				m_rules.RemoveAt(i);
				UpdateList();
			}
		}

		void OnClickMoveDown(object sender, EventArgs e)
		{
			int i = GetSelectedIndex();
			// The last rule cannot move down; with 3 rules, i = 2 fails the check and nothing
			// changes.
			if(i >= 0 && i < m_rules.Count - 1)
			{
				PacketColourRule temp = m_rules[i + 1];
				m_rules[i + 1] = m_rules[i];
				m_rules[i] = temp;
				UpdateList();
				// UpdateList clears the items and their selection, so the moved rule is selected
				// again at its new row, ready for the next click.
				m_rulesListbox.Items[i + 1].Selected = true;
			}
		}

		void OnClickMoveUp(object sender, EventArgs e)
		{
			int i = GetSelectedIndex();
			if(i > 0)
			{
				PacketColourRule temp = m_rules[i];
				m_rules[i] = m_rules[i - 1];
				m_rules[i - 1] = temp;
				UpdateList();
				m_rulesListbox.Items[i - 1].Selected = true;
			}
		}

		int GetSelectedIndex()
		{
			// Only the first selected row is used. A result of -1 means no selection, and every
			// caller then does nothing.
			return m_rulesListbox.SelectedIndices.Count > 0 ? m_rulesListbox.SelectedIndices[0] : -1;
		}

		void UpdateList()
		{
			m_rulesListbox.BeginUpdate();
			m_rulesListbox.Items.Clear();
			for(int i = 0; i < m_rules.Count; i++)
			{
				ListViewItem item = new ListViewItem(m_showExpressions.Checked ? m_rules[i].Filter.FilterExpression : m_rules[i].Name);
				// Without this, the sub-item's own text and background colours are not drawn.
				item.UseItemStyleForSubItems = false;
				// The "Sample" cell previews the rule's text colour on its background colour.
				item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "Sample", m_rules[i].TextColour, m_rules[i].BackgroundColour, Font));
				m_rulesListbox.Items.Add(item);
			}
			m_colColour.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			m_rulesListbox.EndUpdate();
		}

		void OnOK(object sender, EventArgs e)
		{
			PacketColours colours = Boot.PacketColours;
			colours.Rules = m_rules;
			colours.Save();
		}

		public List<PacketColourRule> Rules
		{
			get { return m_rules; }
		}

		void OnClickShowExpressions(object sender, EventArgs e)
		{
			UpdateList();
		}
	}
}
