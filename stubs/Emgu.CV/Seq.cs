// Part of the Emgu CV 2.x stand-in (see Image.cs): contours and their storage.
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV.Util;

namespace Emgu.CV
{
    /// <summary>
    /// A contour in a storage, walked with HNext.
    /// </summary>
    public class Seq<T>
    {
        private readonly MemStorage storage;

        public Seq(IntPtr seq, MemStorage storage)
        {
            Ptr = seq;
            this.storage = storage;
        }

        public IntPtr Ptr { get; private set; }

        /// <summary>
        /// The next contour, or null after the last.
        /// </summary>
        public Seq<T> HNext
        {
            get
            {
                IntPtr next = MemStorage.Find(Ptr).Next;
                return next == IntPtr.Zero ? null : new Seq<T>(next, storage);
            }
        }
    }
}

namespace Emgu.CV.Util
{
    /// <summary>
    /// The storages that cvCreateMemStorage hands out as handles, and the contours that
    /// cvFindContours leaves in them until cvReleaseMemStorage.
    /// </summary>
    public class MemStorage
    {
        private static int lastHandle;
        private static readonly Dictionary<IntPtr, List<IntPtr>> storages = new Dictionary<IntPtr, List<IntPtr>>();
        private static readonly Dictionary<IntPtr, Contour> contours = new Dictionary<IntPtr, Contour>();

        internal static IntPtr Create()
        {
            IntPtr storage = new IntPtr(++lastHandle);
            storages.Add(storage, new List<IntPtr>());
            return storage;
        }

        internal static void Release(IntPtr storage)
        {
            foreach (IntPtr contour in storages[storage])
            {
                contours.Remove(contour);
            }
            storages.Remove(storage);
        }

        /// <summary>
        /// Puts the contours into the storage, each linked to the next, and returns the first, or
        /// IntPtr.Zero when there is none.
        /// </summary>
        internal static IntPtr Add(IntPtr storage, List<Point[]> points)
        {
            IntPtr next = IntPtr.Zero;
            for (int i = points.Count - 1; i >= 0; i--)
            {
                IntPtr handle = new IntPtr(++lastHandle);
                contours.Add(handle, new Contour { Points = points[i], Next = next });
                storages[storage].Add(handle);
                next = handle;
            }
            return next;
        }

        internal static Contour Find(IntPtr contour)
        {
            return contours[contour];
        }
    }

    internal class Contour
    {
        internal Point[] Points;
        internal IntPtr Next;
    }
}
