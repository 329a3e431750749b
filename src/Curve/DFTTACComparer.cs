using System;
using System.Collections;
using System.Collections.Generic;

namespace ValleVik.Curve
{
    /// <summary>
    /// Generic comparer of TACs that have DFTTACHeaders as a header object.
    /// Supports header comparison with compile-time type checking.
    /// Compares a header class field just like the <see cref="TACComparer"/>  with the similar enum name.
    /// </summary>
    public class DFTTACComparer : TACComparer, IComparer<TAC>
    {

        #region Enums

        /// <summary>
        /// Generic header fields.
        /// </summary>
        public enum CompareField
        {
            /// <summary>
            /// Compare by <see cref="DFTTACHeader.curveName"/> (and secondary name).
            /// </summary>
            CurveName,
            /// <summary>
            /// Compare by <see cref="DFTHeader.secondaryName"/>.
            /// </summary>
            SecondaryName,
            /// <summary>
            /// Compare by <see cref="DFTTACHeader.ROIsize"/>.
            /// </summary>
            ROISize,
            /// <summary>
            /// Compare by <see cref="DFTTACHeader.plane"/>.
            /// </summary>
            Plane
        }

        #endregion

        private CompareField compareElement;

        #region Constructors

        /// <summary>
        /// Construct a comparer instance that will compare the header member <see cref="DFTTACHeader.curveName"/> (and secondary name).
        /// </summary>
        public DFTTACComparer()
        {
            this.compareElement = CompareField.CurveName;
        }
        /// <summary>
        /// Construct a comparer instance that will compare a <see cref="CompareField"/> member of the <see cref="DFTTACHeader"/> header.
        /// </summary>
        /// <param name="cf">The member to compare.</param>
        public DFTTACComparer(CompareField cf)
        {
            this.compareElement = cf;
        }

        #endregion

        #region IComparer members
        int IComparer<TAC>.Compare(TAC o1, TAC o2)
        {
            // When either header is null, the error is logged and the method falls through to
            // return 0, so the pair counts as equal instead of throwing.
            if (o2.Header != null && o1.Header != null)
            {
                switch (this.compareElement)
                {
                    case CompareField.CurveName:
                        // The curve name and secondary name are joined with a space and compared
                        // ordinally, so two curves with the same name are ordered by their
                        // secondary name.
                        return string.Compare(o1.Header.curveName + " " + o1.Header.secondaryName,
                                              o2.Header.curveName + " " + o2.Header.secondaryName, StringComparison.Ordinal);
                    case CompareField.SecondaryName:
                        return string.Compare(o1.Header.secondaryName, o2.Header.secondaryName);
                    case CompareField.Plane:
                        return string.Compare(o1.Header.plane, o2.Header.plane);
                    case CompareField.ROISize:
                        // Only the ROI-size field is numeric; it is compared as a number, so 9
                        // sorts before 10, which a string compare would not do.
                        return Comparer.DefaultInvariant.Compare(o1.Header.ROIsize, o2.Header.ROIsize);
                }
            }
            else
            {
                Common.Logger.Log.Error(this, "Cannot compare different header types. All headers must be same type.");
            }
            // A field with no case in the switch also returns 0, so such TACs keep their relative
            // order only if the sort is stable.
            return 0;
        }

        //TACComparer
        public override Predicate<TAC> GetFindFunction()
        {
            // Each search field gets its own predicate; FindNone covers any field without a match
            // here.
            if (this.compareElement == CompareField.CurveName)
            {
                return FindByName;
            }
            else if (this.compareElement == CompareField.SecondaryName)
            {
                return FindBySecondaryName;
            }
            else if (this.compareElement == CompareField.Plane)
            {
                return FindByPlane;
            }
            else if (this.compareElement == CompareField.ROISize)
            {
                return FindByROI;
            }
            else
            {
                return FindNone;
            }
        }

        bool FindByName(TAC t)
        {
            // A FindValue of the wrong type (for example a double for a name search) matches
            // nothing, rather than throwing.
            if (!(this.FindValue is string))
                return false;
            // This is a case-sensitive substring match, so "cer" finds "cerebellum"; it is not a
            // test for equality.
            return (t.Header.curveName.Contains(this.FindValue as string));
        }

        bool FindBySecondaryName(TAC t)
        {
            if (!(this.FindValue is string))
                return false;
            return (t.Header.secondaryName.Contains(this.FindValue as string));
        }

        bool FindByPlane(TAC t)
        {
            if (!(this.FindValue is string))
                return false;
            return (t.Header.plane.Contains(this.FindValue as string));
        }

        bool FindByROI(TAC t)
        {
            if (!(this.FindValue is double))
                return false;
            // The ROI size must be exactly equal as a double, so a value that went through
            // rounding may fail to match.
            return (t.Header.ROIsize == (double)this.FindValue);
        }

        #endregion
    }
}
