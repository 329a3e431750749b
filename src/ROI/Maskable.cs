/*
 * Defines shapes that can be drawn into a voxel mask. The byte-array Fill overloads check the
 * array length against the dimensions, fill a new MaskImage through the abstract Fill, and copy
 * the result back into the array.
 */
using System;
using ValleVik.Image;

namespace ValleVik.ROI
{
    public abstract class Maskable
    {
        public void Fill(ref byte[] maskarray, Dimensions dim, Fill_Method method)
        {
            // A mismatch throws before any mask is allocated, so the caller's array is left as it
            // was.
            if (dim.Voxels != maskarray.Length)
                throw new ArgumentException("Dimensions " + dim + " do not match mask length " + maskarray.Length);
            MaskImage mask = new MaskImage((int[])dim);
            Fill(ref mask, method);
            mask.CopyTo(maskarray);
        }
        public void Fill(ref byte[] maskarray, Dimensions dim)
        {
            if (dim.Voxels != maskarray.Length)
                throw new ArgumentException("Dimensions " + dim + " do not match mask length " + maskarray.Length);
            MaskImage mask = new MaskImage((int[])dim);
            Fill(ref mask);
            mask.CopyTo(maskarray);
        }
        /// <summary>
        /// Without a method, filling uses TwoWayBresenham, and the byte-array overload that takes
        /// no method reaches it through this call.
        /// </summary>
        public void Fill(ref MaskImage mask)
        {
            Fill(ref mask,Fill_Method.TwoWayBresenham);
        }
        public abstract void Fill(ref MaskImage mask,Fill_Method method);
        public abstract void GetBoundingBox(out double[] low, out double[] high);

        public enum Fill_Method
        {
            Shape = 0,
            TwoWayBresenham = 1,
            ImageTool = 2
        }
    }
}
