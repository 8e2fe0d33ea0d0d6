/*
 * A fixed-size About dialog that shows the title and a version line written by SetVersion. OK, or
 * Enter through AcceptButton, closes it, and closing only hides it so it can be shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace T9_ControlCenter
{
    /// <summary>
    /// 关于窗口: the About box.
    /// </summary>
    public class Form3 : Form
    {
        public Form3()
        {
            InitializeComponent();
        }

        public void SetVersion(string version)
        {
            labelVersion.Text = "Version " + version;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, and that handler cancels and hides, so the dialog is not
            // disposed here.
            Close();
        }

        private void Form3_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The box is reused, so closing only hides it.
            e.Cancel = true;
            this.Hide();
        }

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Button btn_ok;

        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.btn_ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Location = new System.Drawing.Point(12, 15);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(236, 20);
            this.labelTitle.Text = "T9 Control Center";
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(12, 40);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(236, 20);
            // 
            // btn_ok
            // 
            this.btn_ok.Location = new System.Drawing.Point(173, 70);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(75, 25);
            this.btn_ok.Text = "OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // Form3
            // 
            this.AcceptButton = this.btn_ok;
            this.ClientSize = new System.Drawing.Size(260, 105);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.btn_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form3";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form3_FormClosing);
            this.ResumeLayout(false);

        }
    }
}
