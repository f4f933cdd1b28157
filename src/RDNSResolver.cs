using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace LayerView
{
    /// <summary>
    /// Resolves addresses to host names in the background and caches the answers.
    /// </summary>
    public class RDNSResolver
    {
        public event EventHandler<RDNSEventArgs> AddressResolved;

        /// <summary>
        /// Address to name; null while a lookup is running, "-" when it failed.
        /// </summary>
        private Dictionary<string, string> m_names = new Dictionary<string, string>();

        /// <summary>
        /// Returns the cached name, or null after starting a lookup the first time an address is
        /// asked for.
        /// </summary>
        public string GetHostName(string ip)
        {
            lock (m_names)
            {
                string name;
                if (m_names.TryGetValue(ip, out name))
                    return name;
                m_names.Add(ip, null);
            }
            ThreadPool.QueueUserWorkItem(Resolve, ip);
            return null;
        }

        private void Resolve(object state)
        {
            string ip = (string)state;
            string name;
            try
            {
                name = Dns.GetHostEntry(IPAddress.Parse(ip)).HostName;
                // Mono gives back the address itself when it has no name.
                if (name == ip)
                    name = "-";
            }
            catch (Exception)
            {
                name = "-";
            }
            lock (m_names)
            {
                m_names[ip] = name;
            }
            if (AddressResolved != null)
                AddressResolved(this, new RDNSEventArgs(ip, name));
        }
    }
}
