using System;

namespace ValleVik.Curve
{
    /// <summary>
    /// Describes a region.
    /// </summary>
    /// <note>The member <see cref="SD"/> might become obsolete in future programming versions because
    /// a region will have one value and optional CL, where <see cref="SD"/> and CL can be used at the same time.
    /// </note>
    public class RegionCell : TableCell
    {
        /// <summary>
        /// Describes a region with name and position on a slice or in the middle of the volume (called "CENTER")
        /// </summary>
        public struct RegionStruct
        {
            /// <summary>
            /// Name of the region, e. g. "lung"
            /// </summary>
            public string Name;
            /// <summary>
            /// Name of the secondary region, e. g. position of the lung (so far, only "left" and "right" are supported).
            /// </summary>
            public string SecondaryName;
            /// <summary>
            /// Slice number of the region, e. g. 3. In case of a region in the middle, the <see cref="Name"/> "CENTER" is used.
            /// </summary>
            public string Plane;
            /// <summary>
            /// A region with name, secondary name and plane.
            /// </summary>
            /// <param name="name"></param>
            /// <param name="Secondary_name"></param>
            /// <param name="plane"></param>
            public RegionStruct(string name, string Secondary_name, string plane)
            {
                Name = name;
                SecondaryName = Secondary_name;
                Plane = plane;
            }

            /// <summary>
            /// A region with a name, but without position information.
            /// </summary>
            /// <param name="name"></param>
            public RegionStruct(string name)
            {
                // "." marks a missing secondary name and plane.
                Name = name; SecondaryName = "."; Plane = ".";
            }
        }
        /// <summary>
        /// Region declaration, combining <see cref="Value"/> with position information.
        /// </summary>
        public RegionStruct Region;
        /// <summary>
        /// Whether the <see cref="TableCell.Value"/> is a standard deviation (typically, standard error of the mean (SEM)) or not.
        /// </summary>
        public bool SD;
        /// <summary>
        /// Upper confidence level, can be NaN of course. Not to be used with <see cref="SD"/>. In preparation.
        /// </summary>
        public double CL_upper;
        /// <summary>
        /// Lower confidence level, can be NaN of course. Not to be used with <see cref="SD"/>. In preparation.
        /// </summary>
        public double CL_lower;
        /// <summary>
        /// Creates a new <see cref="RegionCell"/> with a certain position declaration.
        /// </summary>
        /// <param name="reg"></param>
        public RegionCell(RegionCell.RegionStruct reg)
        {
            // Confidence levels start as NaN, meaning unset.
            Region = reg;
            SD = false;
            CL_upper = double.NaN;
            CL_lower = double.NaN;
            
        }
        /// <summary>
        /// Creates a empty <see cref="RegionCell"/> with only name and position information.
        /// </summary>
        public RegionCell()
        {
            // All fields use "." as the missing marker, so Equals can compare them without null
            // checks.
            Region.Name = ".";
            Region.Plane = ".";
            Region.SecondaryName = ".";
            SD = false;
            CL_upper = double.NaN;
            CL_lower = double.NaN;
        }
      
        public override string ToString() { return Region.Name; }
        /// <summary>
        /// Creates a new <see cref="RegionCell"/> with a certain position declaration and <see cref="SD"/> setting.
        /// </summary>
        /// <param name="reg"></param>
        /// <param name="sd"></param>
        public RegionCell(RegionCell.RegionStruct reg, bool sd)
        {
            Region = reg;
            SD = sd;
            CL_upper = double.NaN;
            CL_lower = double.NaN;
        }
        /// <summary>
        /// Creates a new <see cref="RegionCell"/> with position declaration, <see cref="CL_lower"/>, <see cref="CL_upper"/> and <see cref="SD"/>.
        /// </summary>
        /// <param name="reg"></param>
        /// <param name="sd"></param>
        public RegionCell(RegionCell.RegionStruct reg, bool sd, double cl_upper, double cl_lower)
        {
            Region = reg;
            SD = sd;
            CL_upper = cl_upper;
            CL_lower = cl_lower;
        }
        /// <summary>
        /// Creates a copy of this <see cref="RegionCell"/> with identical region, <see cref="Value"/>, <see cref="SD"/>
        /// and confidence levels.
        /// </summary>
        /// <returns></returns>
        public override TableCell Clone()
        {
            // Copies field by field into a fresh cell, so the copy shares no state beyond the
            // strings.
            RegionCell newrow = new RegionCell();
            newrow.Region.Name = this.Region.Name;
            newrow.Region.SecondaryName = this.Region.SecondaryName;
            newrow.Region.Plane = this.Region.Plane;
            newrow.SD = this.SD;
            newrow.Value = this.Value;
            newrow.CL_lower = this.CL_lower;
            newrow.CL_upper = this.CL_upper;
            return newrow;
        }
        /// <summary>
        /// Compares confidence levels, SD flag, value and all three region strings; a region string
        /// that is null on this cell throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is RegionCell))
            {
                return false;
            }
            RegionCell reg = obj as RegionCell;
            if (! DoubleCheck(this.CL_lower, reg.CL_lower))
            {
                return false;
            }
            if (!DoubleCheck(this.CL_upper, reg.CL_upper))
            {
                return false;
            }
            if (this.SD != reg.SD)
            {
                return false;
            }
            if (!DoubleCheck(this.Value, reg.Value))
            { 
                return false;
            }
            if (!this.Region.Name.Equals(reg.Region.Name))
            {
                return false;
            }
            if (!this.Region.SecondaryName.Equals(reg.Region.SecondaryName))
            {
                return false;
            }
            if (!this.Region.Plane.Equals(reg.Region.Plane))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Orders by primary region name only, so cells differing in plane or secondary name
        /// compare as equal.
        /// </summary>
        public override int CompareTo(object obj)
        {
            if (!(obj is RegionCell))
            {
                throw new JALTETORTableCellException("Cannot compare region_cell to other than region_cell.");
            }
            return String.Compare(this.Region.Name, ((RegionCell)obj).Region.Name);
        }
        /// <summary>
        /// Uses the base hash while Equals is overridden, so equal cells may hash differently in
        /// dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
