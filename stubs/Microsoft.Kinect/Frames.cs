// Part of the Kinect SDK v1 stand-in (see KinectSensor.cs): frames, points and the enums the
// caller names.
using System;

namespace Microsoft.Kinect
{
    public sealed class ColorImageFrameReadyEventArgs : EventArgs
    {
        private readonly ColorImageFrame frame;

        internal ColorImageFrameReadyEventArgs(ColorImageFrame frame)
        {
            this.frame = frame;
        }

        public ColorImageFrame OpenColorImageFrame()
        {
            return frame;
        }
    }

    public sealed class DepthImageFrameReadyEventArgs : EventArgs
    {
        private readonly DepthImageFrame frame;

        internal DepthImageFrameReadyEventArgs(DepthImageFrame frame)
        {
            this.frame = frame;
        }

        public DepthImageFrame OpenDepthImageFrame()
        {
            return frame;
        }
    }

    public sealed class ColorImageFrame : IDisposable
    {
        private readonly byte[] pixelData;

        internal ColorImageFrame(int width, int height, byte[] pixelData)
        {
            Width = width;
            Height = height;
            this.pixelData = pixelData;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int PixelDataLength
        {
            get { return pixelData.Length; }
        }

        public void CopyPixelDataTo(byte[] pixelData)
        {
            Array.Copy(this.pixelData, pixelData, this.pixelData.Length);
        }

        public void Dispose()
        {
        }
    }

    public sealed class DepthImageFrame : IDisposable
    {
        private readonly DepthImagePixel[] pixels;

        internal DepthImageFrame(DepthImagePixel[] pixels)
        {
            this.pixels = pixels;
        }

        public void CopyDepthImagePixelDataTo(DepthImagePixel[] pixelData)
        {
            Array.Copy(pixels, pixelData, pixels.Length);
        }

        public void Dispose()
        {
        }
    }

    public struct DepthImagePixel
    {
        /// <summary>
        /// In millimetres; 0 where there was no depth.
        /// </summary>
        public short Depth { get; set; }
    }

    public struct DepthImagePoint
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int Depth { get; set; }
    }

    public struct SkeletonPoint
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }
    }

    public enum KinectStatus
    {
        Connected
    }

    public enum ColorImageFormat
    {
        RgbResolution1280x960Fps12
    }

    public enum DepthImageFormat
    {
        Resolution640x480Fps30
    }

    public enum DepthRange
    {
        Near
    }
}
