/*
 * A borderless, top-most window without a taskbar button that holds a single-select list of large
 * icons. Callers refill it with ClearlistView and AddlistView, move the highlight with
 * ListViewChoose and read it back with ListViewSelect. Closing only hides it, so the same instance
 * and its items stay alive between uses. The image list holds five copies of one 64×64 resource
 * picture, so every image index from 0 to 4 draws the same icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace T9_ControlCenter
{
    /// <summary>
    /// 显示切换窗口: the display switcher, one large icon per display mode.
    /// </summary>
    public class Form2 : Form
    {
        public Form2()
        {
            InitializeComponent();
        }

        public void ClearlistView()
        {
            listView1.Items.Clear();
        }

        public void AddlistView(int imageIndex, string text)
        {
            listView1.Items.Add(text, imageIndex);
        }

        /// <summary>
        /// Selects the item at that position and brings it into view.
        /// </summary>
        public void ListViewChoose(int index)
        {
            // HideSelection is false, so the highlight stays drawn even while the window lacks
            // focus. An index outside the items throws ArgumentOutOfRangeException from the item
            // collection.
            listView1.SelectedIndices.Clear();
            listView1.Items[index].Selected = true;
            listView1.Items[index].Focused = true;
            listView1.Items[index].EnsureVisible();
        }

        /// <summary>
        /// Writes back the position of the selected item; index is left alone when none is
        /// selected.
        /// </summary>
        public void ListViewSelect(ref int index)
        {
            if (listView1.SelectedIndices.Count > 0)
            {
                index = listView1.SelectedIndices[0];
            }
        }

        private void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The window is reused, so closing only hides it.
            e.Cancel = true;
            this.Hide();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ImageList imageList1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form2));
            this.listView1 = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.HideSelection = false;
            this.listView1.LargeImageList = this.imageList1;
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.View = System.Windows.Forms.View.LargeIcon;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(64, 64);
            for (int i = 0; i < 5; i++)
            {
                this.imageList1.Images.Add((System.Drawing.Image)(resources.GetObject("displaymode")));
            }
            // 
            // Form2
            // 
            this.ClientSize = new System.Drawing.Size(360, 110);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form2";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form2_FormClosing);
            this.ResumeLayout(false);

        }
    }
}
