using System;
using System.Drawing;
using System.Windows.Forms;
using Masslets.ImageProcess;

/// <summary>
/// Hosts a WebCam preview in a window and shows the latest frame in the PictureBox whose
/// handle hosts the capture window.
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        Form form = new Form();
        form.Text = "WebCam";
        form.ClientSize = new Size(320, 240);
        PictureBox pictureBox = new PictureBox();
        pictureBox.Dock = DockStyle.Fill;
        form.Controls.Add(pictureBox);

        WebCam cam = new WebCam(pictureBox.Handle, 320, 240);
        // Frames come on the driver's thread; BeginInvoke hands them on without waiting,
        // since Stop waits for that thread. The frame is shown as a 32-bit copy, since
        // Mono draws 24-bit images into a window as nothing.
        cam.PtrDataReadyEvent += (sender, e) => pictureBox.BeginInvoke((Action)(() =>
        {
            Image old = pictureBox.Image;
            pictureBox.Image = new Bitmap(e.Image);
            e.Image.Dispose();
            if (old != null) old.Dispose();
        }));
        form.Shown += (sender, e) => cam.Start();
        form.FormClosed += (sender, e) => cam.Stop();
        Application.Run(form);
    }
}
