/*
 * Holds the lengths of an image's axes as an int array and keeps Voxels equal to the product of
 * the stored lengths. Gates, BedPositions and EnergyVectors sit at the fixed indices 4, 5 and 6.
 * Trailing lengths of 1 or less are trimmed on construction and on each SetLimit, so reads past
 * the stored axes answer 1. Writes through the indexer or the named properties go through
 * SetLimit, which grows the array, trims it and recomputes Voxels. Sub-dimensions are made by
 * keeping only the first axes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace ValleVik.Image
{
    public class Dimensions : IEnumerable<int>, IEquatable<Dimensions>, IComparable<Dimensions>
    {
        /// <summary>
        /// Stored axis lengths. Index 0 is never trimmed away, so a non-empty input keeps at least
        /// one entry, while an empty input stays empty.
        /// </summary>
        private int[] lengths;

        public Dimensions() : this(new int[] { }) { }

        public Dimensions(params int[] ln) : this(ln.Length, ln) { }

        /// <summary>
        /// Keeps only the first max entries of d when d is longer, and otherwise stores d as given;
        /// for example, max 3 with [128,128,63,20] gives [128,128,63]. Trim then drops trailing
        /// lengths of 1 or less, and the product below gives 1032192 for [128,128,63] and stays 1
        /// for an empty array.
        /// </summary>
        private Dimensions(int max, params int[] d)
        {
            if (max < d.Length)
            {
                lengths = new int[max < d.Length ? max : d.Length];
                Array.Copy(d, 0, lengths, 0, lengths.Length);
            }
            else
            {
                lengths = d;
            }
            Trim();

            // Calculate voxel count
            this.Voxels = 1;
            // The product stops at the first axis that is zero or negative. Voxels is calculated
            // here and again whenever SetLimit changes an axis.
            for (int i = 0; i < lengths.Length && lengths[i] > 0; i++)
            {
                Voxels *= lengths[i];
            }
        }

        /// <summary>
        /// Number of stored axes after trimming, so Dimensions built from [4,3,1] report 2.
        /// </summary>
        public int HighestDimensionSet
        {
            get { return lengths.Length; }
        }

        public int Columns
        {
            get { return this[DimensionNames.Columns]; }
            set { this[DimensionNames.Columns] = value; }
        }

        public int Rows
        {
            get { return this[DimensionNames.Rows]; }
            set { this[DimensionNames.Rows] = value; }
        }

        public int Planes
        {
            get { return this[DimensionNames.Planes]; }
            set { this[DimensionNames.Planes] = value; }
        }

        public int Frames
        {
            get { return this[DimensionNames.Frames]; }
            set { this[DimensionNames.Frames] = value; }
        }

        public int Gates
        {
            // These three properties use fixed indices rather than DimensionNames.
            get { return this[4]; }
            set { this[4] = value; }
        }

        public int BedPositions
        {
            get { return this[5]; }
            set { this[5] = value; }
        }

        public int EnergyVectors
        {
            get { return this[6]; }
            set { this[6] = value; }
        }

        public int this[int i]
        {
            get
            {
                // Axes beyond the stored array read as 1, which agrees with Trim dropping trailing
                // lengths of 1.
                if (lengths.Length <= i)
                {
                    return 1;
                }
                else
                {
                    return lengths[i];
                }
            }
            set
            {
                SetLimit(i, value);
            }
        }


        /// <summary>
        /// Each keeps only the axes with indices below the named axis, so the frame dimensions stop
        /// just before the frame axis.
        /// </summary>
        public Dimensions FrameDimensions { get { return GetSubDimension(DimensionNames.Frames); } }
        public Dimensions PlaneDimensions { get { return GetSubDimension(DimensionNames.Planes); } }

        /// <summary>
        /// Lengths must be positive, or ArgumentException is thrown. Setting an axis past the array
        /// grows it and fills the gap with 1: [128,128] with SetLimit(3, 20) becomes
        /// [128,128,1,20], with Voxels 327680. Setting 1 past the array stores nothing, and setting
        /// the last axis to 1 trims it off.
        /// </summary>
        public void SetLimit(int i, int l)
        {
            if (l > 0)
            {
                if (l > 1 && lengths.Length <= i)
                {
                    int oldLength = lengths.Length;
                    Array.Resize(ref lengths, i + 1);
                    for (int j = oldLength; j < i; j++) lengths[j] = 1;
                }
                if (i < lengths.Length) lengths[i] = l;
                Trim();
                Voxels = 1;
                for (int j = 0; j < lengths.Length && lengths[j] > 0; j++) Voxels *= lengths[j];
            }
            else throw new ArgumentException("Dimension length must be greater than 0");
        }

        /// <summary>
        /// Walks back from the end past lengths of 1 or less but stops at index 0; [4,3,1,1]
        /// becomes [4,3], and [1] stays [1].
        /// </summary>
        private void Trim()
        {
            int rightMost = lengths.Length - 1;
            while (rightMost > 0 && lengths[rightMost] <= 1)
            {
                rightMost--;
            }
            Array.Resize(ref lengths, rightMost + 1);
        }

        public int TotalPlanes
        {
            // Counts whole planes across all higher axes: [128,128,63,20] gives 20643840 / 16384 =
            // 1260.
            get { return (int)(Voxels / PlaneSize); }
        }

        public Dimensions GetSubDimension(int d)
        {
            return new Dimensions(d, lengths);
        }

        public long Voxels { get; private set; }

        public int PlaneSize { get { return Columns * Rows; } }
        public int FrameSize { get { return PlaneSize * Planes; } }

        /// <summary>
        /// Appends n as a new highest axis: [128,128,63].Multiply(20) gives [128,128,63,20]. An n
        /// of 1 or less is trimmed away again.
        /// </summary>
        public Dimensions Multiply(int n)
        {
            int[] newSize = new int[HighestDimensionSet + 1];
            Array.Copy(lengths, newSize, HighestDimensionSet);
            newSize[HighestDimensionSet] = n;
            return new Dimensions(newSize);
        }

        public static implicit operator Dimensions(int[] l)
        {
            return new Dimensions(l);
        }

        public static implicit operator int[] (Dimensions d)
        {
            // Returns the instance's own array, not a copy.
            return d.lengths;
        }

        public IEnumerator<int> GetEnumerator()
        {
            return lengths.AsEnumerable<int>().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return lengths.GetEnumerator();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[ ");
            // Only stored axes are printed, so Dimensions built from [128,128,1] show as "[ 128
            // 128 ]".
            foreach (int i in this)
            {
                sb.AppendFormat("{0} ", i);
            }
            sb.Append("]");

            return sb.ToString();
        }

        public bool Equals(Dimensions other)
        {
            // Runs to the longer of the two and reads missing axes as 1, so shapes that differ
            // only by trailing 1s compare equal.
            for (int i = 0; i < other.HighestDimensionSet || i < HighestDimensionSet; i++)
            {
                if (this[i] != other[i])
                {
                    return false;
                }
            }
            return true;
        }

        public int CompareTo(Dimensions other)
        {
            // Orders by voxel count alone, so [2,8] and [4,4] compare as 0 even though Equals says
            // they differ.
            return this.Voxels.CompareTo(other.Voxels);
        }
    }
}
