using System;
using System.Drawing;

namespace LayerView
{
    /// <summary>
    /// Colours packets that match a filter; stored as "key=value" lines, the format written by
    /// ToString and read by FromString.
    /// </summary>
    public class PacketColourRule
    {
        string m_name;
        PacketFilter m_filter;
        Color m_backgroundColour;
        Color m_textColour;

        public static PacketColourRule FromString(string s)
        {
            string name = null;
            PacketFilter filter = null;
            Color backgroundColour = Color.White;
            Color textColour = Color.Black;

            // Lines with no '=', or with '=' as the first character, are ignored. Unknown keys are
            // ignored.
            StringTokenizer tok = new StringTokenizer(s, "\r\n");
            while (tok.HasMoreTokens())
            {
                string sPair = tok.GetNextToken();
                int nEquals = sPair.IndexOf('=');
                string key = nEquals <= 0 ? null : sPair.Substring(0, nEquals);
                if (key != null)
                {
                    string val = sPair.Substring(nEquals + 1);
                    if (key.Equals("name"))
                    {
                        name = val;
                    }
                    else if (key.Equals("filter"))
                    {
                        filter = new PacketFilter(val);
                    }
                    else if (key.Equals("bcolour"))
                    {
                        try
                        {
                            // Colours are stored as signed ARGB ints from ToArgb; an unparsable
                            // value keeps the default colour.
                            backgroundColour = Color.FromArgb(int.Parse(val));
                        }
                        catch (Exception) { }
                    }
                    else if (key.Equals("tcolour"))
                    {
                        try
                        {
                            textColour = Color.FromArgb(int.Parse(val));
                        }
                        catch (Exception) { }
                    }
                }
            }
            // A rule needs both a name and a filter. Missing colours fall back to white background
            // and black text.
            if (name != null && filter != null)
            {
                return new PacketColourRule(name, filter, backgroundColour, textColour);
            }
            else
            {
                return null;
            }
        }

        public PacketColourRule(string name, PacketFilter filter, Color backgroundColour, Color textColour)
        {
            m_name = name;
            m_filter = filter;
            m_backgroundColour = backgroundColour;
            m_textColour = textColour;
        }

        public System.Drawing.Color BackgroundColour
        {
            get { return m_backgroundColour; }
            set { m_backgroundColour = value; }
        }
        public System.Drawing.Color TextColour
        {
            get { return m_textColour; }
            set { m_textColour = value; }
        }
        public LayerView.PacketFilter Filter
        {
            get { return m_filter; }
            set { m_filter = value; }
        }
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public bool MatchesPacket(Packet p)
        {
            return m_filter.MatchesPacket(p);
        }

        public override string ToString()
        {
            return "name=" + Name + "\r\n" +
                   "filter=" + Filter.FilterExpression + "\r\n" +
                   "bcolour=" + m_backgroundColour.ToArgb() + "\r\n" +
                   "tcolour=" + m_textColour.ToArgb() + "\r\n";
        }
    }
}
