/*
 * Holds the four descriptive fields of a curve: a name, a secondary name, a plane and an ROI size.
 * Instances are built from explicit values, copied field by field from another header (which Clone
 * uses), or filled with placeholder defaults. Equals compares the strings by value and the sizes
 * numerically, and ToString writes each field on its own line, ending with a dashed separator.
 */
using System;

namespace ValleVik.Curve
{
    public class CurveHeader
    {
        public string curveName;
        public string secondaryName;
        public string plane;
        public double ROIsize;

        public CurveHeader(string curveName, string secondaryCurveName, string plane, double ROIsize)
        {
            this.curveName = curveName;
            this.secondaryName = secondaryCurveName;
            this.plane = plane;
            this.ROIsize = ROIsize;
        }

        public CurveHeader(CurveHeader chead)
        {
            this.curveName = chead.curveName;
            this.secondaryName = chead.secondaryName;
            this.plane = chead.plane;
            this.ROIsize = chead.ROIsize;
        }

        public CurveHeader()
        {
            curveName = ".";
            plane = ".";
            // NaN stands for an unknown size, and Equals counts two NaN sizes as a match.
            ROIsize = Double.NaN;
            secondaryName = ".";

        }

        public CurveHeader Clone()
        {
            return new CurveHeader(this);
        }

        public bool Equals(CurveHeader obj)
        {
            // A null argument, or a null string field in the argument, throws
            // NullReferenceException on the first comparison that reaches it.
            CurveHeader c = (CurveHeader)obj;

            if (! c.curveName.Equals(this.curveName)) return false;
            if (!c.secondaryName.Equals(this.secondaryName)) return false;
            if (! c.plane.Equals(this.plane)) return false;

            // The size check is skipped only when both sizes are NaN; if just one is NaN, NaN !=
            // 5.0 is true and the method returns false.
            if (!Double.IsNaN(c.ROIsize) || !Double.IsNaN(this.ROIsize))
            {
                if (c.ROIsize != this.ROIsize) return false;
            }

            return true;
        }

        public override String ToString()
        {
            return curveName + "\n" + secondaryName + "\n" + plane + "\n" + ROIsize + "\n------\n";
        }

    }
}
