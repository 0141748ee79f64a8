// Stand-in for the Kinect for Windows SDK v1 and its camera, which can't be had here: a plain
// sensor with only the members that AjustarSeguimiento calls. It has no camera, so it raises no
// frame. With a real sensor the project references the SDK's Microsoft.Kinect.dll instead.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Kinect
{
    public sealed class KinectSensor
    {
        private static readonly ReadOnlyCollection<KinectSensor> sensors = new ReadOnlyCollection<KinectSensor>(new[] { new KinectSensor() });

        private KinectSensor()
        {
            ColorStream = new ColorImageStream();
            DepthStream = new DepthImageStream();
            CoordinateMapper = new CoordinateMapper();
        }

#pragma warning disable 67 // No camera: neither event is ever raised.
        public event EventHandler<ColorImageFrameReadyEventArgs> ColorFrameReady;
        public event EventHandler<DepthImageFrameReadyEventArgs> DepthFrameReady;
#pragma warning restore 67

        /// <summary>
        /// One sensor, always connected.
        /// </summary>
        public static ReadOnlyCollection<KinectSensor> KinectSensors
        {
            get { return sensors; }
        }

        public KinectStatus Status
        {
            get { return KinectStatus.Connected; }
        }

        public ColorImageStream ColorStream { get; private set; }

        public DepthImageStream DepthStream { get; private set; }

        public CoordinateMapper CoordinateMapper { get; private set; }

        public int MaxElevationAngle
        {
            get { return 27; }
        }

        public int MinElevationAngle
        {
            get { return -27; }
        }

        public int ElevationAngle { get; set; }

        /// <summary>
        /// A point is known where there was depth.
        /// </summary>
        public static bool IsKnownPoint(SkeletonPoint point)
        {
            return point.Z > 0;
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }

    public sealed class ColorImageStream
    {
        public ColorImageFormat Format { get; private set; }

        public int FramePixelDataLength { get; private set; }

        public void Enable(ColorImageFormat format)
        {
            // RgbResolution1280x960Fps12, 4 bytes a pixel.
            Format = format;
            FramePixelDataLength = 1280 * 960 * 4;
        }
    }

    public sealed class DepthImageStream
    {
        public DepthImageFormat Format { get; private set; }

        public int FramePixelDataLength { get; private set; }

        public DepthRange Range { get; set; }

        public void Enable(DepthImageFormat format)
        {
            // Resolution640x480Fps30, in pixels.
            Format = format;
            FramePixelDataLength = 640 * 480;
        }
    }

    public sealed class CoordinateMapper
    {
        /// <summary>
        /// Nominal focal length of the 640x480 depth image, in pixels.
        /// </summary>
        private const float FocalLength = 571.4f;

        /// <summary>
        /// One point for each pixel of the 1280x960 colour frame: each takes the depth pixel at
        /// the same place in the 640x480 depth image.
        /// </summary>
        public void MapColorFrameToDepthFrame(ColorImageFormat colorImageFormat, DepthImageFormat depthImageFormat, DepthImagePixel[] depthPixels, DepthImagePoint[] depthPoints)
        {
            for (int i = 0; i < depthPoints.Length; i++)
            {
                int x = i % 1280 / 2, y = i / 1280 / 2;
                depthPoints[i] = new DepthImagePoint { X = x, Y = y, Depth = depthPixels[y * 640 + x].Depth };
            }
        }

        /// <summary>
        /// The point in metres, seen from the camera: X to the right, Y up, Z ahead.
        /// </summary>
        public SkeletonPoint MapDepthPointToSkeletonPoint(DepthImageFormat depthImageFormat, DepthImagePoint depthPoint)
        {
            float z = depthPoint.Depth / 1000f;
            return new SkeletonPoint
            {
                X = (depthPoint.X - 320) * z / FocalLength,
                Y = (240 - depthPoint.Y) * z / FocalLength,
                Z = z
            };
        }
    }
}
