/*
 * Builds calculators that take float arrays through AddValue and report double arrays through
 * GetResult. Create maps a func value to a concrete calculator class.
 */
namespace ValleVik.ROI
{
    public abstract class ROICalculator
    {
        protected int Length;
        /// <summary>
        /// The length defaults to 1.
        /// </summary>
        public static ROICalculator Create(func function)
        {
            return Create(function, 1);
        }
        /// <summary>
        /// Standard_Deviation, and any value outside the enum, has no case and gives null, so
        /// callers must check the result.
        /// </summary>
        public static ROICalculator Create(func function, int length)
        {
            switch (function)
            {
                case func.Mean:
                    return new ROICalculator_Mean(length);
                case func.Max:
                    return new ROICalculator_Max(length);
                case func.Min:
                    return new ROICalculator_Min(length);
                case func.Covariance:
                    return new ROICalculator_Covariance(length);
                default:
                    return null;
            }
        }
        public enum func
        {
            Mean = 1,
            Max = 2,
            Min = 3,
            Standard_Deviation = 4,
            Covariance = 5
        }
        public abstract void AddValue(float[] value);
        public abstract double[] GetResult();
        public abstract void SetLength(int length);
    }
}
