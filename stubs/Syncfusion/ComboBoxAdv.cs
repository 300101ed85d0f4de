// Stand-in for Syncfusion's ComboBoxAdv (Syncfusion.Windows.Forms.Tools), a paid library that no
// registry serves. Built on plain WinForms controls: a text box that shows the chosen item and a
// list box that drops down under it. Only the members the program calls.
using System;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public class ComboBoxBaseDataBound : Control
    {
        protected readonly TextBox textBox = new TextBox { ReadOnly = true, Dock = DockStyle.Top };
        protected readonly ListBox listBox = new ListBox { Dock = DockStyle.Fill, Visible = false, IntegralHeight = false };

        public ComboBoxBaseDataBound()
        {
            Controls.Add(listBox);
            Controls.Add(textBox);
            Height = textBox.Height;
            textBox.Click += (s, e) => DropDown(!listBox.Visible);
            listBox.Click += (s, e) => DropDown(false);
            listBox.SelectedIndexChanged += (s, e) => textBox.Text = listBox.SelectedItem == null ? "" : listBox.GetItemText(listBox.SelectedItem);
        }

        public ListBox.ObjectCollection Items => listBox.Items;

        public int SelectedIndex
        {
            get { return listBox.SelectedIndex; }
            set { listBox.SelectedIndex = value; }
        }

        private void DropDown(bool show)
        {
            listBox.Visible = show;
            Height = textBox.Height + (show ? listBox.ItemHeight * Math.Min(Math.Max(listBox.Items.Count, 1), 8) + 4 : 0);
            if (show)
            {
                BringToFront();
            }
        }
    }

    public class ComboBoxAdv : ComboBoxBaseDataBound
    {
        public int TextBoxHeight
        {
            set
            {
                textBox.Multiline = true;
                textBox.Height = value;
                Height = value;
            }
        }

        public ListBox ListBox => listBox;
    }
}
