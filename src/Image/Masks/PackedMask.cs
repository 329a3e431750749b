using System;
using System.Collections.Generic;
using ValleVik.Common;

namespace ValleVik.Image.Masks
{
	/// <summary>
	/// Mask stored encoding in a way, so that only positions where the mask is true (active) are enumerated.
	/// The same mask can be used for computations on multidimensional data stored in a flat array.
	/// </summary>
	public class PackedMask : IPackedMask
	{
		private Dimensions dimensions;
        public int[] Dimensions
        {
			get { return (int[])dimensions; }
		}

		/// <summary>
		/// Length of packed mask
		/// </summary>
		public int PackedLength
		{
            get { return mask.Length; }
		}

		/// <summary>
		/// Packed mask
		/// </summary>
        public int[] Mask
        {
            get { return mask; }
        }

        /// <summary>
        /// Get count of enabled pixels in the mask
        /// </summary>
        public int MaskedVoxelCount
        {
            get { return CalculateMaskedVoxelCount(mask); }
        }

        /// <summary>
        /// Count masked voxels in packed mask.
        /// </summary>
        /// <param name="packedMask"></param>
        /// <returns>count of enabled voxels in mask</returns>
        public static int CalculateMaskedVoxelCount(int[] packedMask)
        {
            // Only positive runs count. For runs {-3, 2, -1, 4} the result is 6.
            int count = 0;
            for (int i = 0; i < packedMask.Length; i++)
            {
                if (packedMask[i] > 0)
                {
                    count += packedMask[i];
                }
            }
            return count;
        }

        /// <summary>
        /// Stays empty only until a constructor runs; every constructor assigns a run array.
        /// </summary>
        private int[] mask = new int[] { };

        /// <summary>
        /// No mask will selection whole volume
        /// </summary>
        /// <param name="d">Volume dimmentions</param>
        public PackedMask(IMultiDimensionObject d) :this(d, null) { }

        /// <summary>
        /// No mask will selection whole volume
        /// </summary>
        /// <param name="d">Volume dimmentions</param>
        public PackedMask(int[] d):this((Dimensions)d, null) { }

        /// <summary>
        /// Volume mask
        /// </summary>
        /// <param name="d">Volume dimension</param>
        /// <param name="m">Volume mask elements.</param>
        public PackedMask(IMultiDimensionObject d, IEnumerable<int> m)
            :this((Dimensions)d.Dimensions, m)
        { }

        /// <summary>
        /// Mask 3D volume
        /// </summary>
        /// <param name="d">3D Volume dimensions</param>
        /// <param name="m">Volume mask.</param>
        public PackedMask(Dimensions d, IEnumerable<int> m)
		{
            // Runs alternate sign: a positive entry is a run of active voxels, a negative or zero
            // entry is a run of inactive ones, and the absolute values should add up to the frame
            // size.
            int frameSize = d.FrameSize;
			dimensions = d.FrameDimensions;
			if (m != null)
			{
				// The sequence is enumerated twice, once to count and sum and once to copy, so it
				// must give the same elements both times.
				int count = 0, maxFrame = 0;
				foreach (int elem in m)
				{
					count++;
					maxFrame += Math.Abs(elem);
				}
				// A length mismatch is only logged; the mask is still built from the given runs.
				if (frameSize != maxFrame) Logger.Log.Error("Wrong mask length");
				mask = new int[count];
				int x = 0;
				foreach (int i in m) mask[x++] = i;
			}
            else mask = new int[] { -frameSize };
		}

        /// <summary>
        /// Test if pixel at index is enabled in mask
        /// </summary>
        /// <param name="index">Pixel index</param>
        /// <returns>True, if pixel is enabled.</returns>
        public bool this[int index]
        {
            get
            {
                // Linear scan over the runs. For runs {-3, 2} index 3 gives pos 3 then 5, so it is
                // in the active run and true; index 2 falls in the first run and is false.
                int pos = 0;
                for (int i = 0; i < mask.Length; i++)
                {
                    int count = mask[i];
                    pos += Math.Abs(count);
                    if (pos > index)
                    {
                        return count > 0;
                    }
                }
                // Indexes at or past the summed run lengths read as inactive.
                return false; 
            }
        }

        /// <summary>
        /// Enumerates enabled pixel indexes, using the linear indexing
        /// </summary>
        public IEnumerable<int> MaskIndex
        {
            get
            {
                int index = 0;
                foreach (int count in mask)
                {
                    // Go to next block
                    if (count <= 0)
                    {
                        // Subtracting a non-positive run skips that many inactive voxels.
                        index -= count;
                        continue;
                    }

                    // For runs {-3, 2, -1, 4} this yields 3, 4, 6, 7, 8, 9.
                    for (int i = 0; i < count; i++)
                        yield return index++;
                }
            }
        }


        public override string ToString()
        {
            // Reads three entries, so it assumes at least three dimensions.
            return string.Format("Packed Mask [{0} {1} {2}]",
                dimensions[0], dimensions[1], dimensions[2]);
        }

        #region IEnumerable<int> Members

        /// <summary>
        /// Enumerates the run lengths themselves, not voxel indexes; MaskIndex gives the indexes.
        /// </summary>
        public IEnumerator<int> GetEnumerator()
        {
            return ((IEnumerable<int>)mask).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion
    }
}
