/*
 * Keeps a running minimum for each element across AddValue calls. Every slot starts at
 * double.MaxValue, so the first value replaces it. GetResult returns the live array, not a copy.
 */
using ValleVik.Image;

namespace ValleVik.ROI
{
    /// <summary>
    /// A <c>ROICalculator_Min</c> object calculates the minimum
    /// of all ROI values.
    /// </summary>
    public class ROICalculator_Min : ROICalculator
    {
        double[] res;

        public ROICalculator_Min()
        {
            SetLength(1);
        }

        public ROICalculator_Min(int length)
        {
            SetLength(length);
        }

        public override void SetLength(int length)
        {
            Length = length;
            res = new double[Length];
            for (int i = 0; i < Length; i++)
            {
                res[i] = double.MaxValue;
            }
        }

        public override void AddValue(float[] value)
        {
            for (int i = 0; i < Length; i++)
            {
                // The loop reads Length entries, so value must hold at least that many; NaN never
                // replaces a minimum.
                if (value[i] < res[i]) res[i] = value[i];
            }
        }

        public override double[] GetResult()
        {
            return res;
        }
    }
}
