/*
 * Drives a WebCam through preview, single-frame grabs, capture-size and frequency changes,
 * unsubscription and stopping, checking both its Image output and its encoded-byte output. A
 * Frames collector subscribes to both events and locks its lists, because preview frames arrive on
 * another thread; tests block on it with a polling timeout. A helper reads the non-public
 * capture-window handle by reflection, so one test can check through IsWindow that Stop destroys
 * that window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Masslets;
using Masslets.ImageProcess;
using Xunit;

/// <summary>
/// Runs every WebCam job against the capture-driver stand-in in stubs/, whose frames have
/// B = x, G = y (top line y = 0) and R = the frame count of its capture window.
/// </summary>
public class WebCamTests
{
    /// <summary>
    /// Collects what a WebCam delivers, from whichever thread delivers it.
    /// </summary>
    class Frames
    {
        /// <summary>
        /// Tests read these lists directly only after Stop or after a synchronous grab, when no
        /// delivery is running.
        /// </summary>
        public List<Bitmap> Images = new List<Bitmap>();
        public List<byte[]> Bytes = new List<byte[]>();

        public Frames(WebCam cam)
        {
            // A null camera gives a collector with no subscriptions, so a test can attach its
            // handlers another way.
            if (cam == null) return;
            cam.PtrDataReadyEvent += OnImage;
            cam.ImageDataReadyEvent += OnData;
        }

        public void OnImage(object sender, ImageEventArgs e) { lock (this) Images.Add((Bitmap)e.Image); }
        public void OnData(object sender, MassletEventArgs e) { lock (this) Bytes.Add(e.Data); }
        public int Count { get { lock (this) return Images.Count; } }
        /// <summary>
        /// Throws on an empty list, so callers wait for a frame first.
        /// </summary>
        public Bitmap Last { get { lock (this) return Images[Images.Count - 1]; } }
        public void Clear() { lock (this) { Images.Clear(); Bytes.Clear(); } }

        public void WaitFor(int n)
        {
            // SpinUntil polls for up to 10 seconds, so a silent camera fails the test instead of
            // hanging it.
            Assert.True(SpinWait.SpinUntil(() => Count >= n, 10000), "frames did not come");
        }
    }

    [DllImport("libvfw.so")]
    static extern bool IsWindow(IntPtr hWnd);

    static IntPtr CaptureWindow(WebCam cam)
    {
        // Renaming the lwndC field makes GetField return null and this helper throw.
        return (IntPtr)typeof(WebCam).GetField("lwndC", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cam);
    }

    static void AssertPixel(int r, int g, int b, Bitmap img, int x, int y)
    {
        Assert.Equal(Color.FromArgb(r, g, b).ToArgb(), img.GetPixel(x, y).ToArgb());
    }

    [Fact]
    public void StartPreviewsRepeatedFramesToBothOutputs()
    {
        WebCam cam = new WebCam();
        Frames f = new Frames(cam);
        Assert.True(cam.Start());
        // Three frames show that preview keeps delivering without further calls.
        f.WaitFor(3);
        cam.Stop();
        Assert.Equal(new Size(320, 240), f.Last.Size);
        // Each image delivery must be matched by a byte delivery.
        Assert.Equal(f.Images.Count, f.Bytes.Count);
    }

    [Fact]
    public void FrameGrabDeliversOneFramePerCall()
    {
        WebCam cam = new WebCam();
        Frames f = new Frames(cam);
        cam.GetOneFrame();
        // A grab before starting delivers nothing.
        Assert.Equal(0, f.Count);
        Assert.True(cam.StartWebCam(WebCam.GrabType.tFrame));
        // Starting in frame mode delivers one frame by itself.
        Assert.Equal(1, f.Count);
        cam.GetOneFrame();
        Assert.Equal(2, f.Count);
        cam.Stop();
    }

    [Fact]
    public void ImageOutputHoldsTheDriverPictureTopLineFirst()
    {
        WebCam cam = new WebCam();
        Frames f = new Frames(cam);
        cam.StartWebCam(WebCam.GrabType.tFrame);
        cam.GetOneFrame();
        cam.Stop();
        AssertPixel(0, 0, 10, f.Images[0], 10, 0);
        // At x = 300, blue is 300 % 256 = 44 because a channel holds one byte; green = 239 at the
        // bottom row shows the rows were flipped.
        AssertPixel(0, 239, 300 % 256, f.Images[0], 300, 239);
        // Red = 1 marks the second delivered frame.
        AssertPixel(1, 100, 5, f.Images[1], 5, 100);
    }

    [Fact]
    public void ByteOutputIsABmpOfTheSamePicture()
    {
        WebCam cam = new WebCam();
        Frames f = new Frames(cam);
        cam.StartWebCam(WebCam.GrabType.tFrame);
        cam.Stop();
        // An encoded BMP starts with the bytes 'B' and 'M'.
        Assert.Equal((byte)'B', f.Bytes[0][0]);
        Assert.Equal((byte)'M', f.Bytes[0][1]);
        Bitmap decoded = new Bitmap(new MemoryStream(f.Bytes[0]));
        Assert.Equal(new Size(320, 240), decoded.Size);
        AssertPixel(0, 0, 10, decoded, 10, 0);
        AssertPixel(0, 239, 300 % 256, decoded, 300, 239);
    }

    [Fact]
    public void CaptureSizeChangesOnlyForAListedPair()
    {
        WebCam cam = new WebCam();
        Frames f = new Frames(cam);
        cam.SetCaptureWidth(1000);
        cam.Start();
        f.WaitFor(1);
        // A width of 1000 is not accepted, and 640 alone still gives 320x240 until the height
        // makes 640x480.
        Assert.Equal(new Size(320, 240), f.Last.Size);
        cam.SetCaptureWidth(640);
        // Clearing first keeps older frames from satisfying the wait.
        f.Clear();
        f.WaitFor(1);
        Assert.Equal(new Size(320, 240), f.Last.Size);
        cam.SetCaptureHeight(480);
        f.Clear();
        f.WaitFor(1);
        cam.Stop();
        Assert.Equal(new Size(640, 480), f.Last.Size);
    }

    [Fact]
    public void CaptureFreqRestartsAStartedCaptureInPreview()
    {
        WebCam cam = new WebCam();
        Frames f = new Frames(cam);
        cam.StartWebCam(WebCam.GrabType.tFrame);
        cam.SetCaptureFreq(20);
        // Four frames without further grabs show that capture went on in preview.
        f.WaitFor(4);
        cam.Stop();
    }

    [Fact]
    public void StopAndUnsubscribeEndDeliveries()
    {
        WebCam cam = new WebCam();
        Frames kept = new Frames(cam);
        Frames removed = new Frames(null);
        ((PtrDataOutput)cam).AddSubscriber(removed.OnImage, true);
        ((ImageDataOutput)cam).AddSubscriber(removed.OnData, true);
        cam.StartWebCam(WebCam.GrabType.tFrame);
        ((PtrDataOutput)cam).AddSubscriber(removed.OnImage, false);
        ((ImageDataOutput)cam).AddSubscriber(removed.OnData, false);
        cam.GetOneFrame();
        Assert.Equal(2, kept.Bytes.Count);
        // The removed handlers received only the frame from StartWebCam.
        Assert.Single(removed.Images);
        Assert.Single(removed.Bytes);
        IntPtr window = CaptureWindow(cam);
        Assert.True(IsWindow(window));
        cam.Stop();
        Assert.False(IsWindow(window));

        cam.Start();
        kept.WaitFor(5);
        Assert.True(cam.Stop());
        int n = kept.Count;
        // The pause lets any delivery still in flight arrive before the count is compared.
        Thread.Sleep(500);
        cam.GetOneFrame();
        Assert.Equal(n, kept.Count);
    }
}
