using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace LayerView
{
          /// <summary>
          /// Stacks undocked child controls top to bottom at their minimum heights, stretching each
          /// to the client width, when LayoutStyle is LAYOUT_SCROLLPANE; other styles fall back to
          /// the default engine.
          /// </summary>
          class ScrollPaneLayoutEngine : LayoutEngine
          {
              public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
              {
                if (m_layoutStyle == LayoutStyle.LAYOUT_SCROLLPANE)
                {
                  System.Windows.Forms.Control c = (System.Windows.Forms.Control) container;
                  Rectangle contRect = c.ClientRectangle;
                  Control.ControlCollection subCons = c.Controls;
                  int y = 0;
                  try
                  {
                     // The stack starts at the first child's current Top, so scrolling that child
                     // moves the whole stack; with no children the exception is swallowed and y
                     // stays 0.
                     y = subCons[0].Top;
                  }
                  catch (Exception) {}
                  for (int i = 0; i < subCons.Count; i++)
                  {
                    if (subCons[i].Dock == DockStyle.None)
                    {
                        subCons[i].Top = y;
                        // The width fills the client area right of the control's Left, less its
                        // horizontal margin, but never drops below MinimumSize.Width.
                        subCons[i].Width = Math.Max(contRect.Width - subCons[i].Left-subCons[i].Margin.Horizontal, subCons[i].MinimumSize.Width);
                        subCons[i].Height = subCons[i].MinimumSize.Height;
                        y += subCons[i].Height;
                    }
                  }
                  // Returning false means the parent does not redo layout after this pass.
                  return false; //whoever is hosting this layout engine will deal with the resize recalculations
                }
                else
                {
                  return base.Layout(container, layoutEventArgs);
                }
              }

              private LayoutStyle m_layoutStyle;
              public LayoutStyle LayoutStyle
              {
                get{return m_layoutStyle;}
                set{m_layoutStyle = value;}
              }

          }
}
