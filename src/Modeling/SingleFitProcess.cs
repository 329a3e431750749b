/*
 * Base for fit processes that fit a single measured plot. Subclasses supply Init and Run, and
 * Reset by default just calls Init again.
 */
using System;
using static ValleVik.Common.Logger;
using ValleVik.Common;

namespace ValleVik.Modeling
{
	public abstract class SingleFitProcess : IFitProcess,IModelingComponent,ICloneable
	{
		[DataInput(Name = "Measured data", Description = "Data to fit to model", DefaultValue = false)]
		public IPlot MeasuredData;
        
        public IPlot LastFittedData
        {
            get { return MeasuredData; }
        }

        public abstract void Init();
		
		public abstract ParameterList Run();

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares MeasuredData and every other referenced
        /// object with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public virtual void Reset()
        {
            Init();
        }

        public override string ToString()
        {
            // Each subclass needs a FitProcess attribute, because indexing with [0] throws when
            // none is found.
            FitProcessAttribute attrib = (FitProcessAttribute)this.GetType().GetCustomAttributes(typeof(FitProcessAttribute), true)[0];
            return attrib.Name;
        }
    }
}
