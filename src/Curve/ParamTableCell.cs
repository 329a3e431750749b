namespace ValleVik.Curve
{
    /// <summary>
    /// Table cell holding the fitted parameters of one FIT file row. Value stays NaN.
    /// </summary>
    public class ParamTableCell : TableCell
    {
        public double[] Parameters;

        public ParamTableCell(double[] parameters)
        {
            Parameters = parameters;
        }

        public override TableCell Clone()
        {
            return new ParamTableCell((double[])Parameters.Clone());
        }

        /// <summary>
        /// Equal when the parameter arrays hold the same values (NaN equals NaN).
        /// </summary>
        public override bool Equals(object obj)
        {
            ParamTableCell other = obj as ParamTableCell;
            if ((object)other == null || other.Parameters.Length != Parameters.Length)
                return false;
            for (int i = 0; i < Parameters.Length; i++)
                if (!DoubleCheck(Parameters[i], other.Parameters[i]))
                    return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
