using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Split container for the conversations view, with the same thin 3-pixel splitter as the
    /// low-level view's splits.
    /// </summary>
    public class MySplitContainer : SplitContainer
    {
        public MySplitContainer()
        {
            SplitterWidth = 3;
        }
    }
}
