/*
 * Per-session drawing state kept by session id: expanded and selected flags, sub-selections, and
 * the height to use in each state.
 */
using System.Collections.Generic;

namespace LayerView
{
	public class SessionDrawInfo
	{
        public int              nSessionId;
		public bool				Expanded;
		public bool				Selected;
        /// <summary>
        /// Left null by the constructor until a caller assigns a list.
        /// </summary>
        public List<int>        SubSelections;
		public int				ExpandedHeight;
		public int				ContractedHeight;

		public SessionDrawInfo(int nSID)
		{
			nSessionId				= nSID;
		}
		/// <summary>
		/// Returns whichever stored height matches Expanded; both are 0 until set.
		/// </summary>
		public int	Height
		{
			get { return Expanded?ExpandedHeight:ContractedHeight; }
		}
	}
}
