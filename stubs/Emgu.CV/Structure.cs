// Part of the Emgu CV 2.x stand-in (see Image.cs): the colour types and the enums the callers
// name.
using System;
using System.Drawing;

namespace Emgu.CV.Structure
{
    public struct Bgr : IColor
    {
        public int Dimension
        {
            get { return 3; }
        }
    }

    public struct Hsv : IColor
    {
        public int Dimension
        {
            get { return 3; }
        }
    }

    public struct Gray : IColor
    {
        public Gray(double intensity)
        {
            Intensity = intensity;
        }

        public double Intensity { get; private set; }

        public int Dimension
        {
            get { return 1; }
        }
    }

    /// <summary>
    /// Only measured, as the size of a contour header.
    /// </summary>
    public struct MCvContour
    {
        public IntPtr h_next;
        public Rectangle rect;
    }
}

namespace Emgu.CV.CvEnum
{
    public enum INTER
    {
        CV_INTER_LINEAR = 1
    }

    public enum RETR_TYPE
    {
        CV_RETR_EXTERNAL = 0
    }

    public enum CHAIN_APPROX_METHOD
    {
        CV_CHAIN_APPROX_SIMPLE = 2
    }
}
