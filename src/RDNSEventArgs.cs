/*
 * Carries an IP address string and its resolved host name to event handlers.
 */
using System;

namespace LayerView
{
	public class RDNSEventArgs : EventArgs
	{
		public string ip;
		public string name;
		public RDNSEventArgs(string ip,string name) { this.ip=ip; this.name=name; }
	}
}
