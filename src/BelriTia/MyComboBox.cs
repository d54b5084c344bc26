using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelriTia
{
    /*
     * Multi-level hierary items supporting combo box
     * 
     * Multi level item list needs to be specified to this class using 
     * Add(Link) function to specify child node and parent node relationships.
     * Then, the class build the multi-level item list and set it to combo box.
     *  
     * A user can navigate the list using mouse left button. 
     * When the left button is clicked, a hierarcal items list is displayed.
     * When a user selected an item on the list, the item is set in the combo box.
     * 
     */
    public class MyComboBox : ComboBox
    {
        MyContextMenu m_menu;
        /// <summary>
        /// Maps each child name to its single parent name. A name with no entry here is a top-level
        /// item.
        /// </summary>
        Dictionary<string, string> m_links = new Dictionary<string, string>();

        public MyComboBox()
        {
            m_menu = new MyContextMenu(this, new MyContextMenu.MenuClickCallback(SelectedNameChangedHandler));
        }

        /// <summary>
        /// Selects the combo item whose text equals the picked menu name. If several items match,
        /// the last one wins; an unknown name leaves the selection unchanged.
        /// </summary>
        private void SelectedNameChangedHandler(string name)
        {
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (Items[i].ToString() == name)
                {
                    SelectedIndex = i;
                }
            }
        }

        public void Init()
        {
            // The menu must be cleared before SetMenuWidth, which measures only on an empty strip
            // and otherwise keeps the old widths.
            m_links.Clear();
            m_menu.ClearMenu();
            m_menu.SetMenuWidth(this.Width);
        }

        /*
         * Specify child node and parent node relationship
         */
        public void AddLink(string parentNodeName, string childNodeName)
        {
            // Dictionary.Add throws if the child already has a parent, so each child can be linked
            // only once.
            m_links.Add(childNodeName, parentNodeName);
        }

        public void DeleteAllLinks()
        {
            m_links.Clear();
        }

        /// <summary>
        /// Removes the node's link. If that leaves its parent with no children, the parent's own
        /// link is removed too, climbing the chain. An unknown name does nothing.
        /// </summary>
        public void DeleteLink(string nodeName)
        {
            string parentNode = null;
            if( m_links.ContainsKey(nodeName))
            {
                parentNode = m_links[nodeName];
                m_links.Remove(nodeName);
            }
            else
            {
                return;
            }
            foreach (string k in m_links.Keys)
            {
                if (m_links[k] == parentNode)
                {
                    return;
                }
            }
            DeleteLink(parentNode);
        }

        /*
         * Going through a list of specified child and parent node relationships
         * in m_links and define the linear items list.
         * then, the linear items list is set to combo box.
         */
        public void BuildMenu()
        {
            // The menu is rebuilt from Items in their order. For a linked item, it places its
            // grandparent's children and then each of those children's children. For example,
            // links A>B and B>C with item C give menu A, holding submenu B, which holds C.
            // donelist keeps siblings from rebuilding the same group.
            List<string> chList = new List<string>();
            List<string> chList2 = new List<string>();
            List<string> donelist = new List<string>();

            m_menu.ClearMenu();

            for (int i = 0; i < Items.Count; i++)
            {
                chList.Clear();
                string node = Items[i].ToString();
                if (m_links.ContainsKey(node))
                {
                    string parentNode = m_links[node];
                    if (donelist.Contains(parentNode))
                    {
                        // An earlier sibling already built the group for this parent.
                        continue;
                    }
                    if (m_links.ContainsKey(parentNode))
                    {
                        string parentNode2 = m_links[parentNode];
                        foreach (string k in m_links.Keys)
                        {
                            if (m_links[k] == parentNode2)
                            {
                                chList.Add(k);
                                donelist.Add(k);
                            }
                        }
                        m_menu.AddMenuLevel(parentNode2, chList.ToArray());
                        donelist.Add(parentNode2);
                    }
                    else
                    {
                        // With no grandparent, the parent itself is the only group to fill.
                        chList.Add(parentNode);
                    }


                    for (int j = 0; j < chList.Count; j++)
                    {
                        parentNode = chList[j];
                        chList2.Clear();
                        foreach (string k in m_links.Keys)
                        {
                            if (m_links[k] == parentNode)
                            {
                                chList2.Add(k);
                                donelist.Add(k);
                            }
                        }
                        // This finds the entry made on the level above by name and turns it into a
                        // submenu; an entry with no children of its own stays a clickable leaf.
                        m_menu.AddMenuLevel(parentNode, (chList2.Count > 0) ? chList2.ToArray() : null);
                        donelist.Add(parentNode);
                    }
                }
                else if (donelist.Contains(node) == false)
                {
                    m_menu.AddMenuLevel(node, null);
                }

            }
        }

        protected override void WndProc(ref Message m)
        {
            if( m.Msg == 0x0201 || m.Msg == 0x0203) // left button down and double click
            {
                // Skipping base keeps the native drop-down closed. The menu is rebuilt on each
                // click so changes to Items or links appear, and it opens just below the combo.
                BuildMenu();
                m_menu.Show(this, 0, this.Height);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
