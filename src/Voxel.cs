using System;
using ValleVik.Common;

namespace ValleVik
{
    /// <summary>
    /// Represents the physical dimensions of a voxel. A voxel is always stored as a float,
    /// but can be access with a double.
    /// </summary>
    public class Voxel : Vector {
        #region Fields
        /// <summary>
        /// Stores the size of the x-dimension.
        /// </summary>
        public double SizeX {
            // The getters round to single precision even though a double is stored. For example,
            // 0.1 reads back as 0.100000001490116.
            get { return (float)this[0]; }
            set {
                // Zero is allowed; only negative sizes are rejected.
                if (value < 0) throw new JALTETORException("Tried to set negative size for x-dimension.");
                this[0] = value;
            }
        }

        /// <summary>
        /// Stores the size of the y-dimension.
        /// </summary>
        public double SizeY {
            get { return (float)this[1]; }
            set {
                if (value < 0) throw new JALTETORException("Tried to set negative size for y-dimension.");
                this[1] = value;
            }
        }

        /// <summary>
        /// Stores the size of the z-dimension.
        /// </summary>
        public double SizeZ {
            get { return (float)this[2]; }
            set {
                if (value < 0) throw new JALTETORException("Tried to set negative size for z-dimension.");
                this[2] = value;
            }
        }

        public double Volume {
            // Uses the float-rounded sizes from the getters.
            get { return this.SizeX * this.SizeY * this.SizeZ; }
        }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Copies through the getters, so the copy holds the float-rounded sizes.
        /// </summary>
        public Voxel(Voxel v) : this(v.SizeX, v.SizeY, v.SizeZ) { }

        /// <summary>
        /// Construct a voxel from a double array. It must contain at least three elements.
        /// </summary>
        /// <param name="d"></param>
        public Voxel(double[] d) : this(d[0], d[1], d[2]) { }

        /// <summary>
        /// Construct a voxel from a float array. It must contain at least three elements.
        /// </summary>
        /// <param name="d"></param>
        public Voxel(float[] d) : this(d[0], d[1], d[2]) { }

        /// <summary>
        /// Constructs a three dimensional voxel from three coordinates.
        /// These lengths must not be negative.
        /// </summary>
        /// <param name="sizex">Size of the x-dimension.</param>
        /// <param name="sizey">Size of the y-dimension.</param>
        /// <param name="sizez">Size of the z-dimensions.</param>
        public Voxel(double sizex, double sizey, double sizez) : base(new double[] { sizex, sizey, sizez }) {
            // Zero sizes pass this check; only negative ones throw.
            if ( sizex < 0 || sizey < 0 || sizez < 0 )
                throw new ArgumentException("Voxel size must be greater than 0");
        }

        /// <summary>
        /// Constructs a voxel of dimension by 1x1x1. This is the default .
        /// </summary>
        public Voxel() : base(new double[] { 1, 1, 1 }) { }
        #endregion Constructors

        #region Public functions
        /// <summary>
        /// Returns the voxel in an neat looking string
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Replace(',', '.') keeps a dot decimal separator in locales that use a comma.
            return "Voxel[" +
                    this.SizeX.ToString("G").Replace(',', '.') + " x " +
                    this.SizeY.ToString("G").Replace(',', '.') + " x " +
                    this.SizeZ.ToString("G").Replace(',', '.') + "]";
        }
        #endregion Public functions
    }
}
