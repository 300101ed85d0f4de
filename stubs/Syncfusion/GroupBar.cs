// Stand-in for Syncfusion's GroupBar (Syncfusion.Windows.Forms.Tools), a paid library that no
// registry serves. Built on plain WinForms controls: one header button per item, stacked, with the
// selected item's client control filling the space below its header. Choosing a header selects
// that item and raises GroupBarItemSelected.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>
    /// Lays out one 26-pixel header button per item, stacked top-down, with only the selected
    /// item's client visible just below its header and given the height the headers leave. Clicking
    /// a header sets SelectedItem, which lays out again and raises GroupBarItemSelected only when
    /// the index changes.
    /// </summary>
    public class GroupBarItem
    {
        public string Text { get; set; }
        public Control Client { get; set; }
        internal Button Header;
    }

    // An item added shows its header and its client in the bar.
    public class GroupBarItemCollection : Collection<GroupBarItem>
    {
        private readonly GroupBar bar;

        internal GroupBarItemCollection(GroupBar bar)
        {
            this.bar = bar;
        }

        protected override void InsertItem(int index, GroupBarItem item)
        {
            base.InsertItem(index, item);
            item.Header = new Button { Text = item.Text, Height = 26, FlatStyle = FlatStyle.Flat };
            item.Header.Click += (s, e) => bar.SelectedItem = IndexOf(item);
            bar.Controls.Add(item.Header);
            bar.Controls.Add(item.Client);
            bar.PerformLayout();
        }
    }

    public class GroupBar : Control
    {
        private readonly GroupBarItemCollection items;
        private int selectedItem;

        public GroupBar()
        {
            items = new GroupBarItemCollection(this);
        }

        public event EventHandler GroupBarItemSelected;

        public GroupBarItemCollection GroupBarItems => items;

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
