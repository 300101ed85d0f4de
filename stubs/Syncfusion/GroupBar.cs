// Stand-in for Syncfusion's GroupBar (Syncfusion.Windows.Forms.Tools), a paid library that no
// registry serves. Built on plain WinForms controls: one header button per item, stacked, with the
// selected item's client control filling the space below its header. Choosing a header selects
// that item and raises GroupBarItemSelected.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public class GroupBarItem
    {
        public string Text;
        public Control Client;
        internal Button Header;
    }

    public class GroupBar : Control
    {
        private readonly List<GroupBarItem> items = new List<GroupBarItem>();
        private int selectedItem;

        public event EventHandler GroupBarItemSelected;

        public void AddItem(string text, Control client)
        {
            GroupBarItem item = new GroupBarItem { Text = text, Client = client };
            item.Header = new Button { Text = text, Height = 26, FlatStyle = FlatStyle.Flat };
            int index = items.Count;
            item.Header.Click += (s, e) => SelectedItem = index;
            items.Add(item);
            Controls.Add(item.Header);
            Controls.Add(client);
            PerformLayout();
        }

        public int SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value < 0 || value >= items.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                bool changed = selectedItem != value;
                selectedItem = value;
                PerformLayout();
                if (changed)
                {
                    GroupBarItemSelected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int headerHeight = 0;
            foreach (GroupBarItem item in items)
            {
                headerHeight += item.Header.Height;
            }
            int top = 0;
            for (int i = 0; i < items.Count; i++)
            {
                GroupBarItem item = items[i];
                item.Header.SetBounds(0, top, ClientSize.Width, item.Header.Height);
                top += item.Header.Height;
                item.Client.Visible = i == selectedItem;
                if (i == selectedItem)
                {
                    int clientHeight = Math.Max(0, ClientSize.Height - headerHeight);
                    item.Client.SetBounds(0, top, ClientSize.Width, clientHeight);
                    top += clientHeight;
                }
            }
        }
    }
}
