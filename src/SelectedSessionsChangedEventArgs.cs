/*
 * Event data carrying an array of session transfers and an array of descriptions.
 */
using System;

namespace LayerView
{
	public class SelectedSessionsChangedEventArgs : EventArgs
	{
		public SessionTransfer [] Transfers;
		public string [] Descriptions;

		public SelectedSessionsChangedEventArgs()
		{
		}
	}
}
