/*
 * Builds a drop-down menu of names arranged in nested levels and reports the clicked name to one
 * callback. MyContextMenu owns a ContextMenuStrip that callers clear, calibrate with SetMenuWidth
 * while it is still empty, and then fill level by level with AddMenuLevel. Each call either turns
 * an entry of that name, found anywhere in the tree, into a submenu, or appends a new top-level
 * entry padded with spaces. Every clickable entry routes to SelectedNameChangedHandler, which
 * strips the padding before invoking the callback.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Utils.MessageBoxExLib;

/*
 * Context menu support for showing a hierarchical list of item names
 */

namespace BelriTia
{
    /// <summary>
    /// A strip that keeps the base preferred height but always reports a preferred width of 250
    /// pixels.
    /// </summary>
    public class MyContextMenuStrip : ContextMenuStrip
    {
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size s = base.GetPreferredSize(proposedSize);
            s.Width = 250;
            return s;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }
    }

    public class MyContextMenu
    {
        public delegate void MenuClickCallback(string name);

        /// <summary>
        /// Receives the trimmed name of a clicked entry; while it is null, clicks are ignored.
        /// </summary>
        MenuClickCallback m_handler;
        ContextMenuStrip m_menuStrip = new ContextMenuStrip();
        /// <summary>
        /// Used only to measure text; it stays null without a parent control, so TextWidth returns
        /// 0 and no entry is padded.
        /// </summary>
        public Graphics m_graphics;
        private double m_spaceWidth = 3; // one space char length about 3 pixels
        /// <summary>
        /// Pixel width that top-level entry text is padded up to; it stays 0 until SetMenuWidth
        /// runs, so nothing is padded before then.
        /// </summary>
        private int m_textWidth; // combo's width

        // constructor
        public MyContextMenu(Control parentControl, MenuClickCallback handler)
        {
            if (parentControl != null)
            {
                m_graphics = parentControl.CreateGraphics();
            }
            m_handler = handler;
            m_menuStrip.Renderer = new CustomProfessionalRenderer();
            ((CustomProfessionalRenderer)(m_menuStrip.Renderer)).topEdgeHiliteWidth = 0;
            ((CustomProfessionalRenderer)(m_menuStrip.Renderer)).bottomEdgeHiliteWidth = 2;
        }

        // get horizontal width (in pixel) of text
        private int TextWidth(string s)
        {
            if (m_graphics == null)
            {
                return 0;
            }
            // The measurement uses the system menu font, so the pad count is an estimate based on
            // m_spaceWidth rather than an exact fit.
            Font font = System.Windows.Forms.SystemInformation.MenuFont;
            SizeF size = m_graphics.MeasureString(s, font);
            return ((int)size.Width);
        }

        private string AppendSpaces(string s)
        {
            // A lone dash is returned without padding.
            if (s == "-")
            {
                return s;
            }
            int w = TextWidth(s);
            // Text that is unmeasurable (0) or already at least m_textWidth wide is left as is.
            // Example: m_textWidth 150, w 60 and m_spaceWidth 3 give (150 - 60) / 3 = 30 spaces.
            if (w > 0 && w < m_textWidth)
            {
                int addCnt = (int)((m_textWidth - w) / m_spaceWidth);
                return AppendSpaces(s, addCnt);
            }
            return s;
        }

        private string AppendSpaces(string s, int addCnt)
        {
            // Byte 32 is the ASCII space, so decoding yields addCnt spaces.
            Byte[] spaces = new Byte[addCnt];
            for (int i = 0; i < addCnt; i++)
            {
                spaces[i] = 32;
            }
            string spaceStr = System.Text.Encoding.ASCII.GetString(spaces, 0, addCnt);
            return (s + spaceStr);
        }

        // Create a branch of menu when the root node has children
        private ToolStripMenuItem CreateMenu(EventHandler handler, string menuText, params string[] items)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem();
            menu.Text = menuText;
            menu.DropDownItems.Clear();
            // Child entries are not padded; only the top-level text added in AddMenuLevel(string,
            // string[]) gets spaces.
            foreach (string s in items)
            {
                AddToMenu(s, menu, handler);
            }
            return menu;
        }

        private ToolStripMenuItem CreateMenu(string menuText, params ToolStripMenuItem[] items)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem();
            menu.Text = menuText;
            menu.DropDownItems.Clear();
            foreach (ToolStripMenuItem s in items)
            {
                menu.DropDownItems.Add(s);
            }
            return menu;
        }

        private void AddToMenu(string text, ToolStripMenuItem menu, EventHandler handler)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = text;
            item.Click += new EventHandler(handler.Invoke);
            menu.DropDownItems.Add(item);
        }

        private void SelectedNameChangedHandler(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

            if( menuItem == null || m_handler == null)
            {
                return;
            }
            // A menu item's ToString gives its Text, and TrimEnd removes the padding so the
            // callback receives the bare name.
            string modeName = menuItem.ToString().TrimEnd();

            m_handler.Invoke(modeName);
        }

        // set combo's width in pixel 
        public int SetMenuWidth(int width)
        {
            string s = "";
            // Calibration needs an empty strip; once it holds items, nothing is measured and -1 is
            // returned.
            if(m_menuStrip.Items.Count > 0)
            {
                return -1;
            }
            // r1 is the client width of the empty strip; r2 and r3 are the widths with a 10-space
            // entry and then with an added 40-space entry.
            Rectangle r1 = m_menuStrip.ClientRectangle;
            s = AppendSpaces(s, 10);
            m_menuStrip.Items.Add(s,null,null);
            m_menuStrip.PerformLayout();
            Rectangle r2 = m_menuStrip.ClientRectangle;

            s = AppendSpaces(s, 30);
            m_menuStrip.Items.Add(s, null, null);
            m_menuStrip.PerformLayout();
            Rectangle r3 = m_menuStrip.ClientRectangle;
            m_menuStrip.Items.Clear();

            // The difference between the 40-space and 10-space entries spans 30 spaces. Example:
            // r2 100 and r3 190 give (190 - 100) / 30 = 3 pixels per space. A width of 200 with r1
            // 40 gives m_textWidth 160.
            m_spaceWidth = ((r3.Width - r2.Width) / 30d);
            m_textWidth = width - r1.Width;
            return 0;
        }

        public void Show(Control control, int x, int y)
        {
            m_menuStrip.Show(control, x, y);
        }

        public void SetMenuClickCallback(MenuClickCallback handler)
        {
            m_handler = handler;
        }

        // clear all menu items
        public void ClearMenu()
        {
            m_menuStrip.Items.Clear();
        }
        // Add a new menu level. parentNodeName-child node group is added to "parentNodeName" menu item
        public void AddMenuLevel(string parentNodeName, string[] childNodeNames)
        {
            // Looks for an existing entry of this name first. Only when none is found is a new
            // top-level leaf (no children) or submenu appended.
            if (AddMenuLevel(m_menuStrip.Items, parentNodeName, childNodeNames) == false )
            {
                parentNodeName = AppendSpaces(parentNodeName);
                if (childNodeNames == null)
                {
                    m_menuStrip.Items.Add(parentNodeName, null, new EventHandler(SelectedNameChangedHandler));
                }
                else
                {
                    m_menuStrip.Items.Add(CreateMenu(new EventHandler(SelectedNameChangedHandler), parentNodeName, childNodeNames));
                }
            }
        }
        // Add a new menu level. parentNodeName-child node group is added to "parentNodeName" menu item
        // This function follows existing menu level to find the position
        public bool AddMenuLevel(ToolStripItemCollection collection, string parentNodeName, string[] childNodeNames)
        {
            if (collection == null)
            {
                return false;
            }
            // The search is depth-first, so the first entry with a matching name wins and later
            // duplicates are never reached. Items that are not ToolStripMenuItem are skipped.
            for(int i = 0; i < collection.Count; i++)
            {
                ToolStripMenuItem item = collection[i] as ToolStripMenuItem;
                if (item != null)
                {
                    // Trimming lets padded top-level text still match the bare name.
                    if (item.ToString().TrimEnd() == parentNodeName) // parent ItemName node found
                    {
                        // A name added again with no children keeps the entry already there.
                        if (childNodeNames != null)
                        {
                            collection.RemoveAt(i);
                            // The replacement submenu carries the name exactly as passed, with no
                            // padding.
                            collection.Insert(i, CreateMenu(new EventHandler(SelectedNameChangedHandler), parentNodeName, childNodeNames));
                        }
                        return true;
                    }
                    if (item.DropDownItems != null)
                    {
                        if (AddMenuLevel(item.DropDownItems, parentNodeName, childNodeNames))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
