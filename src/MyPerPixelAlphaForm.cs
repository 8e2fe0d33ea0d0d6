using System;
using System.Drawing;
using System.Windows.Forms;

namespace T9_ControlCenter
{
    /// <summary>
    /// 按键提示窗口: the on-screen picture of a hot key, a borderless top-most window without a
    /// taskbar button, sized to its bitmap.
    /// </summary>
    public class MyPerPixelAlphaForm : Form
    {
        public MyPerPixelAlphaForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the bitmap at the given opacity (0..255).
        /// </summary>
        public void SetBitmap(Bitmap bitmap, byte opacity)
        {
            this.BackgroundImage = bitmap;
            this.ClientSize = bitmap.Size;
            this.Opacity = opacity / 255.0;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MyPerPixelAlphaForm
            // 
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MyPerPixelAlphaForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.ResumeLayout(false);

        }
    }
}
