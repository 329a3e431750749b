using System;
using System.Collections.Generic;
using ValleVik.Common;
using System.Collections;
using ValleVik.Image;

namespace ValleVik.ROI
{
    /// <summary>
    /// A class to efficiently mask 3D and ND voxel images.
    /// 
    /// This class only saves a boolean value for each voxel.
    /// </summary>
    public class MaskImage
    {

        /// <summary>
        /// Dimensional images are saved here as arrays of booleans.
        /// </summary>
        private BitArray data;

        public int Length { get { return data.Length; } }

        /// <summary>
        /// Represents the dimensions of this masking image.
        /// </summary>
        private Dimensions dimensions;

        public Dimensions Dimensions { get { return this.dimensions; } }

        /// <summary>
        /// Creates a new masking image.
        /// </summary>
        /// <param name="dimx">The number of columns</param>
        /// <param name="dimy">The number of rows</param>
        /// <param name="dimz">The number of planes</param>
        public MaskImage(int dimx, int dimy, int dimz)
            : this(new int[] { dimx, dimy, dimz })
        {
        }

        /// <summary>
        /// Create a new masking image.
        /// </summary>
        /// <param name="d">The dimensions of this image (depth is not yet supported)</param>
        public MaskImage(int[] d)
        {
            if (d.Length > 6)
            {
                // Only logs; construction continues with the given dimensions.
                Common.Logger.Log.Error(this, "Only maximum of 6-dimensional images are supported by this class.");
            }
            this.dimensions = new Dimensions(d);
            // checked makes a voxel count above int.MaxValue throw OverflowException instead of
            // wrapping into a wrong BitArray size.
            this.data = new BitArray(checked((int)dimensions.Voxels));
        }

        /// <summary>
        /// Indexer for accessing the data in this Image. Note that the coordinates must 
        /// be in N-dimensional column-major order. The indexing first goes through the columns,
        /// then rows then planes and then arrays.
        /// 
        /// The location input can be converted from x, y, z cordinates to a location taking
        /// into account dimension offsets.
        /// 
        /// Example in 5D: Location = x + y*dimx + z*dimx*dimy + v*dimx*dimy*dimz + w*dimx*dimy*dimz*dimv
        /// 
        /// </summary>
        /// <param name="location"></param>
        public float this[int location]
        {
            get
            {
                return (this.data[location] == false) ? 0 : 1;
            }
            set
            {
                // Any nonzero value, including negatives, sets the voxel; only exactly 0 clears
                // it.
                this.data[location] = (value == 0) ? false : true;
            }
        }

        /// <summary>
        /// Indexer for accessing the data in this Image. Note that the coordinates must 
        /// be in 3-dimensional column-major order. 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public float this[int x, int y, int z]
        {
            get
            {
                // Example with 10 columns and plane size 100: (2, 3, 4) maps to 2 + 30 + 400 =
                // 432.
                return this[x + y * this.Dimensions.Columns + z * this.Dimensions.PlaneSize];
            }
            set
            {
                this[x + y * this.Dimensions.Columns + z * this.Dimensions.PlaneSize] = value;
            }
        }

        // All the arithmetic operations:
        public static MaskImage operator &(MaskImage a, MaskImage b)
        {
            if (!a.dimensions.Equals(b.dimensions))
            {
                Common.Logger.Log.Error("Cannot apply arithmetic - operation because image sizes are not the same");
            }

            MaskImage output = new MaskImage((int[])a.dimensions);
            // BitArray.And, Or and Xor change the left operand in place, so they work on a copy
            // of a's bits and a is left as it was.
            output.data = new BitArray(a.data).And(b.data);
            return output;
        }

        public static MaskImage operator |(MaskImage a, MaskImage b)
        {
            // The OR and XOR operators compare voxel counts only, unlike AND, which compares
            // dimensions.
            if (a.Length != b.Length)
            {
                Common.Logger.Log.Error("Cannot apply arithmetic - operation because image sizes are not the same");
            }

            MaskImage output = new MaskImage((int[])a.dimensions);
            output.data = new BitArray(a.data).Or(b.data);
            return output;
        }

        public static MaskImage operator ^(MaskImage a, MaskImage b)
        {
            if (a.Length != b.Length)
            {
                Common.Logger.Log.Error("Cannot apply arithmetic - operation because image sizes are not the same");
            }

            MaskImage output = new MaskImage((int[])a.dimensions);

            output.data = new BitArray(a.data).Xor(b.data);
            return output;
        }

        /// <summary>
        /// Multiplying by any nonzero value leaves a binary mask unchanged; only 0 clears it.
        /// </summary>
        public void Multiply(float value)
        {
            if (value == 0f)
            {
                this.data.SetAll(false);
            }
        }

        public float[] GetMinMax()
        {
            if (this.data.Length == 0)
            {
                Common.Logger.Log.Error(this, "Cannot get minimum and maximum because there are no values in the image.");
            }

            // Mixed 0's and 1's?
            bool mixed = false;
            // Throws on an empty mask, since the log call above does not stop execution.
            bool val = data[0];
            foreach (bool d in data)
            {
                if (d != val)
                {
                    mixed = true;
                    break;
                }
            }

            // 0's
            int max;
            if (val == false && !mixed)
            {
                max = 0;                
            }
            else
            {
                // 1's
                max = 1;
            }

            // Min is 1 only if every voxel is set, max is 0 only if none is.
            int min = (val == true && !mixed) ? 1 : 0;

            return new float[] { min, max };
        }

        public float GetMax()
        {
            foreach (bool d in this.data)
            {
                if (d == true)
                {
                    return 1f;
                }
            }
            return 0f;
        }

        public float GetMin()
        {
            foreach (bool d in this.data)
            {
                if (d == false)
                {
                    return 0f;
                }
            }
            return 1f;
        }

        public int GetVolume()
        {
            int Volume = 0;
            for (int i = 0; i < this.data.Length; i++)
            {
                if (this.data[i] == true)
                {
                    Volume++;
                }
            }

            return Volume;
        }

        public float GetMean()
        {
            if (this.data.Length == 0) 
                return 0f;

            float meanpos = 0f;
            for (int i = 0; i < this.data.Length; i++)
            {
                if (this.data[i] == true)
                {
                    meanpos++;
                }
            }

            // Fraction of set voxels, e.g. 25 set out of 100 gives 0.25.
            return (float)(meanpos / this.data.Length);
        }

        /// <summary>
        /// A byte array gets one byte, 0 or 1, per voxel; other arrays get BitArray.CopyTo.
        /// </summary>
        public void CopyTo(Array array)
        {
            if (array is byte[] b)
                for (int i = 0; i < this.data.Length; i++) b[i] = (byte)(this.data[i] ? 1 : 0);
            else
                this.data.CopyTo(array, 0);
        }

        /// <summary>
        /// Convert a masking image to string
        /// </summary>
        /// <returns>A string containing the values of this masking image</returns>
        public override string ToString() {
            return "MaskImage[" + this.dimensions + ",min=" + this.GetMin() + ",max=" + this.GetMax()+"]";
        }

        public override bool Equals(object obj) {
            if (obj is MaskImage) {
                MaskImage o = obj as MaskImage;
                if (!this.dimensions.Equals(o.dimensions))
                    return false;
                for (int i=0;i<this.data.Length;i++)
                    if (this.data[i] != o.data[i])
                        return false;
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash comes from the BitArray reference, so two masks that are Equal usually hash
            // differently.
            return this.data.GetHashCode();
        }
    }
}
