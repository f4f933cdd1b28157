using System;
using System.Collections.Generic;

namespace LayerView
{
    /// <summary>
    /// Named filters, loaded from the user settings on construction and written back by Save.
    /// </summary>
    public class PacketFilters
    {
        List<PacketFilter> m_filters ;

        public PacketFilters()
        {
            m_filters = new List<PacketFilter>();
            Load();
        }

        public PacketFilter[] GetPacketFiltersArray()
        {
            return m_filters.ToArray();
        }

        public List<PacketFilter> PacketFiltersList
        {
            get { return m_filters; }
            set { m_filters = value; }
        }

        public void UpdateFilterList()
        {
            // Saves first so the settings already hold the new list when the rest of the program
            // is told to reload.
            Save();
            Boot.UpdatePacketFilters();
        }

		public PacketFilter GetPacketFilter(string filterName, bool bStrict)
		{
			// In non-strict mode names compare after lowercasing and trimming, so " Web " matches
			// "web". The first match wins when names repeat.
			string sNameToMatch = (bStrict ? filterName : filterName.ToLower().Trim());
			foreach (PacketFilter filter in m_filters)
			{
				string sName = (bStrict ? filter.FilterName : filter.FilterName.ToLower().Trim());
				if (sName.Equals(sNameToMatch))
				{
					return filter;
				}
			}
			return null;
		}

        public void Save()
        {
            List<string> allFilters = new List<string>();
            foreach (PacketFilter pf in m_filters)
            {
                allFilters.Add(LayerUtilities.KeyValToString(pf.FilterName, pf.FilterExpression));
            }
            // The settings collection is rebuilt under a lock on the list object. Save only
            // changes the in-memory settings and does not persist them.
            lock (m_filters)
            {
                if (Properties.Settings.Default.Filters == null)
                    Properties.Settings.Default.Filters = new System.Collections.Specialized.StringCollection();
                else
                    Properties.Settings.Default.Filters.Clear();
                Properties.Settings.Default.Filters.AddRange(allFilters.ToArray());
            }
        }
        public void Load()
        {
            System.Collections.Specialized.StringCollection storedFilters = Properties.Settings.Default.Filters;
            System.Collections.Specialized.StringEnumerator enumStored = 
                storedFilters == null ? null : storedFilters.GetEnumerator();
            
            List<PacketFilter> allFilters = new List<PacketFilter>();
            
            while (enumStored!= null && enumStored.MoveNext())
            {
                // Each entry stores the name as the key and the expression as the value;
                // PacketFilter takes them in the reverse order.
                string [] kv = LayerUtilities.StringToKeyVal(enumStored.Current);

                // Entries that do not split into a key and value are dropped without warning.
                if (kv != null && kv.Length >= 2)
                    allFilters.Add(new PacketFilter(kv[1], kv[0]));
            }
            m_filters = allFilters;
        }
    }
}
