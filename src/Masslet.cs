namespace Masslets
{
    using System;
    using System.Drawing;

    /// <summary>
    /// A stage of an image pipeline, started and stopped by its host.
    /// </summary>
    public abstract class Masslet
    {
        public abstract bool Start();
        public abstract bool Stop();
    }

    public delegate void ImageRefReadyEventHandler(object sender, ImageEventArgs e);
    public delegate void MassletDataReadyEventHandler(object sender, MassletEventArgs e);

    /// <summary>
    /// Carries one frame as an Image.
    /// </summary>
    public class ImageEventArgs : EventArgs
    {
        private Image mImage;

        public ImageEventArgs(Image img)
        {
            mImage = img;
        }

        public Image Image
        {
            get { return mImage; }
        }
    }

    /// <summary>
    /// Carries one frame as encoded bytes.
    /// </summary>
    public class MassletEventArgs : EventArgs
    {
        private byte[] mData;

        public MassletEventArgs(byte[] data)
        {
            mData = data;
        }

        public byte[] Data
        {
            get { return mData; }
        }
    }
}
