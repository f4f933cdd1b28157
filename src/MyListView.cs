using System;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// A listview that double buffered.
    /// </summary>
    public class MyListView : ListView
    {
        /// <summary>
        /// Constructor for the list view.
        /// </summary>
        public MyListView()
        {
            // Double buffering draws into memory first and then copies the result to the screen in
            // one step, which cuts down on flicker.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // This setting is needed before OnNotifyMessage is called at all.
            SetStyle(ControlStyles.EnableNotifyMessage, true);
        }

        protected override void OnNotifyMessage(Message m)
        {
            // Filter out the WM_ERASEBKGND message to prevent background flicker caused by base class
            if (m.Msg != 0x14)
            {
                base.OnNotifyMessage(m);
            }
        }

        /// <summary>
        /// Given an object used as tag on an item, find its index.
        /// </summary>
        /// <returns>The index of the item or -1 if not found.</returns>
        public int Find(object tag)
        {
            // A null tag always gives -1. Tags are compared with Equals, not by reference.
            for (int i = 0; tag != null && Items != null && i < Items.Count; i++)
            {
                if (tag.Equals(Items[i].Tag))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
