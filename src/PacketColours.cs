using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using LayerView.Properties;

namespace LayerView
{
    /// <summary>
    /// Represents a set of packet colour rules.
    /// Packet colour rules are ways of colouring packets based
    /// on the filter matching.
    /// </summary>
    public class PacketColours
    {
        /// <summary>
        /// The class rules.
        /// </summary>
        private List<PacketColourRule> m_rules;

        /// <summary>
        /// Event that fires when the packet colours have changed.
        /// </summary>
        public event EventHandler PacketColoursChanged;

        /// <summary>
        /// Constructor for PacketColours
        /// </summary>
        public PacketColours()
        {
            m_rules = new List<PacketColourRule>();
            Load();
        }

        /// <summary>
        /// Returns the given colours for the service, or a default
        /// value if not present.
        /// </summary>
        public bool GetColoursFor(Packet p,
            out System.Drawing.Color backgroundColour, out System.Drawing.Color textColour)
        {
            // Rules are checked in list order and the first match wins, so a more specific rule
            // must come before a general one.
            for (int i = 0; i < m_rules.Count; i++)
            {
                if (m_rules[i].MatchesPacket(p))
                {
                    backgroundColour = m_rules[i].BackgroundColour;
                    textColour = m_rules[i].TextColour;
                    return true;
                }
            }
            // These colours are used when no rule matches. The false return lets callers tell this
            // case apart from a rule that uses the same colours.
            backgroundColour = System.Drawing.Color.White;
            textColour = System.Drawing.Color.Black;
            return false;
        }

        /// <summary>
        /// Gets/sets the colour filters.
        /// </summary>
        public List<PacketColourRule> Rules
        {
            get
            {
                return m_rules;
            }
            set
            {
                SetRules(value);
            }
        }

        /// <summary>
        /// Sets the colour rules.
        /// </summary>
        private void SetRules(List<PacketColourRule> rules)
        {
            // The list is kept as given, not copied. Changes the caller makes to it later do not
            // fire PacketColoursChanged.
            m_rules = rules;
            if (PacketColoursChanged != null)
            {
                PacketColoursChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Saves the colour rules.
        /// </summary>
        public void Save()
        {
            List<string> r = new List<string>();
            foreach (PacketColourRule rule in m_rules)
            {
                // Each rule is stored as its name paired with its text form. Load reads back only
                // the text form, and FromString rebuilds the rule from it.
                r.Add(LayerUtilities.KeyValToString(rule.Name, rule.ToString()));
            }
            lock (m_rules)
            {
                if (Settings.Default.ColourRules == null)
                {
                    Settings.Default.ColourRules = new StringCollection();
                }
                // The saved collection is cleared and filled again, so it matches the current
                // rules exactly. This does not write the settings to disk.
                Settings.Default.ColourRules.Clear();
                Settings.Default.ColourRules.AddRange(r.ToArray());
            }
        }

        /// <summary>
        /// Loads the colour rules
        /// </summary>
        public void Load()
        {
            StringEnumerator e = Settings.Default.ColourRules == null ?
                null : Settings.Default.ColourRules.GetEnumerator();
            List<PacketColourRule> r = new List<PacketColourRule>();

            // Default rules for UDP and TCP are used only when nothing has ever been saved. A
            // saved empty collection loads as no rules.
            if (e == null)
            {
                r.Add(new PacketColourRule("UDP Packets", new PacketFilter("udp"),
                    LayerUtilities.ToColour(0xFFF6F6FF), System.Drawing.Color.Black));
                r.Add(new PacketColourRule("TCP Packets", new PacketFilter("tcp"),
                    LayerUtilities.ToColour(0xFFF6FFF6), System.Drawing.Color.Black));
            }
            else
            {
                while (e.MoveNext())
                {
                    string[] kv = LayerUtilities.StringToKeyVal(e.Current);
                    // Entries that are broken or have no value part are skipped.
                    if (kv != null && kv.Length >= 2)
                    {
                        PacketColourRule rule = PacketColourRule.FromString(kv[1]);
                        if (rule != null)
                            r.Add(rule);
                    }
                }
            }
            // This replaces the list without firing PacketColoursChanged.
            m_rules = r;
        }
    }
}
