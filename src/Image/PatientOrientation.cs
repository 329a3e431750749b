using System;

using ValleVik.Common;

namespace ValleVik.Image
{
    /// <summary>
    /// Patient orientation.
    /// </summary>
    public class PatientOrientation : IEquatable<PatientOrientation>, ICloneable
    {
        /// <summary>
        /// Single orientations.
        /// </summary>
        private static readonly Vector x = Vector.Unit(3, 0);
        /// <summary>
        /// Unit vectors along the three axes; a flag set to true negates the matching vector.
        /// </summary>
        private static readonly Vector y = Vector.Unit(3, 1);
        private static readonly Vector z = Vector.Unit(3, 2);

        public readonly bool RightToLeft;
        public readonly bool AnteriorToPosterior;
        public readonly bool SuperiorToInferior;

        //Useful combinations
        public static readonly PatientOrientation RAS = new PatientOrientation();
        public static readonly PatientOrientation RAI = new PatientOrientation(false, false, true);
        public static readonly PatientOrientation RPS = new PatientOrientation(false, true, false);
        public static readonly PatientOrientation RPI = new PatientOrientation(false, true, true);
        public static readonly PatientOrientation LAS = new PatientOrientation(true, false, false);
        public static readonly PatientOrientation LAI = new PatientOrientation(true, false, true);
        public static readonly PatientOrientation LPS = new PatientOrientation(true, true, false);
        public static readonly PatientOrientation LPI = new PatientOrientation(true, true, true);

        /// <summary>
        /// Radiological is LAS and Neurological is RAI; HRRT shares the radiological instance.
        /// </summary>
        public static readonly PatientOrientation Radiological = LAS;
        public static readonly PatientOrientation Neurological = RAI;
        public static readonly PatientOrientation HRRT = Radiological;
        /// <summary>
        /// Constructor for FBP-Orientation. All must be false.
        /// </summary>
        public PatientOrientation() : this(false, false, false) { }

        public PatientOrientation(bool rightLeft, bool anteriorPosterior, bool superiorInferior)
        {
            this.RightToLeft = rightLeft;
            this.AnteriorToPosterior = anteriorPosterior;
            this.SuperiorToInferior = superiorInferior;
        }

        public PatientOrientation(PatientOrientation o)
            : this(o.RightToLeft, o.AnteriorToPosterior, o.SuperiorToInferior) { }

        /// <summary>
        /// Creates a flipped orientation. 
        /// If a flip flag is true, the orientation will be flipped for this axis.
        /// </summary>
        /// <param name="flipX">Right to Left</param>
        /// <param name="flipY">Anterior to Posterior</param>
        /// <param name="flipZ">Superior to Inferior</param>
        /// <returns>Flipped orientation</returns>
        public PatientOrientation Flip(bool flipX, bool flipY, bool flipZ)
        {
            // XOR flips only the requested axes, so flipping the same axis twice gives back the
            // starting orientation.
            return new PatientOrientation(this.RightToLeft ^ flipX, this.AnteriorToPosterior ^ flipY, this.SuperiorToInferior ^ flipZ);
        }

        #region IEquatable<PatientOrientation> Members
        /// <summary>
        /// Test for equality.
        /// </summary>
        /// <param name="other">Other object</param>
        /// <returns>True if equals false otherwise</returns>
        public bool Equals(PatientOrientation other)
        {
            // Only the three flags are compared; a null argument throws. Equals(object) and
            // GetHashCode are not overridden, so hashed collections still compare by reference.
            return RightToLeft == other.RightToLeft &&
                AnteriorToPosterior == other.AnteriorToPosterior &&
                SuperiorToInferior == other.SuperiorToInferior;
        }
        #endregion

        #region IClonable
        /// <summary>
        /// Creates a clone of the orientation.
        /// </summary>
        /// <returns>Clone</returns>
        public object Clone()
        {
            return new PatientOrientation(this);
        }

        #endregion

        #region Axis properties
        /// <summary>
        /// Direction of the right to left axis.
        /// </summary>
        public Vector XDirection { get { return RightToLeft ? -x : x; } }
        /// <summary>
        /// Direction of the anterior to posterior axis.
        /// </summary>
        public Vector YDirection { get { return AnteriorToPosterior ? -y : y; } }
        /// <summary>
        /// Direction of the superior to inferior axis.
        /// </summary>
        public Vector ZDirection { get { return SuperiorToInferior ? -z : z; } }
        #endregion

        #region Describing Methods
        /// <summary>
        /// One letter per axis in X, Y, Z order, e.g. flags (true, false, true) give "LAI".
        /// </summary>
        public override string ToString()
        {
            String retVal = String.Empty;
            retVal += (RightToLeft ? 'L' : 'R');
            retVal += (AnteriorToPosterior ? 'P' : 'A');
            retVal += (SuperiorToInferior ? 'I' : 'S');
            return retVal;
        }
        #endregion
    }
}
