using System;
using System.Collections.Generic;

namespace ValleVik.ROI
{
    /// <summary>
    /// <para>
    /// A ROIStack is a collection of ROIs (<see cref="ROI">ROI</see>)
    /// organised into a stack-like structure.
    /// </para>
    /// <para>
    /// ROIs in the stack can be accessed either by iterating over the stack
    /// or by using its index.
    /// </para>
    /// </summary>
    public class ROIStack : VOI
    {
       /// <summary>
        /// Adds an existing ROI to the stack
        /// <para>
        /// The specified ROI is added to the end of the stack.
        /// </para>
        /// </summary>
        /// <param name="roi">roi is the ROI to add to the stack</param>
        /// <seealso cref="ROI">ROI</seealso>
        public void Add(ROI roi) {
            ROIs.Add(roi);
        }

        /// <summary>
        /// Sets a ROI at a specified location in the stack
        /// <para>
        /// This function inserts a roi at an index <i>i</i>.
        /// If the index is out of bounds, an exception is thrown.
        /// </para>
        /// </summary>
        /// <param name="i">The index <i>i</i> should be
        /// specified as <code>0 &lt;= i &lt; number of ROIs</code></param>
        /// <param name="roi">The ROI to insert at the index</param>
        /// 
        public void SetRoi(int i, ROI roi)
        {
            // An empty stack always throws here, and i == Count is rejected, so SetRoi cannot
            // append; Add does that.
            if (i < 0 || i >= ROIs.Count)
            {
                throw new TPCROIException("Remove: Index out of bounds.");
            }
            // Inserts before element i rather than replacing it. The stack grows by one and later
            // ROIs shift up.
            ROIs.Insert(i, roi);
        }


        /// <summary>
        /// Retrieves an existing ROI at a specific location in the stack
        /// <para>
        /// This function is specified to return a roi at an index <i>ROInum</i>.
        /// If the index is out of bounds, an exception is thrown.
        /// </para>
        /// </summary>
        /// <param name="ROInum">The index should be
        /// specified as <code>0 &lt;= ROInum &lt; number of ROIs</code></param>
        public ROI GetRoi(int ROInum)
        {
            if (ROInum < 0 || ROInum >= ROIs.Count)
            {
                throw new TPCROIException("Remove: Index out of bounds.");
            }
            return ROIs[ROInum];
        }

        /// <summary>
        /// Number of ROIs in the stack
        /// </summary>
        public int Count
        {
            get
            {
                return ROIs.Count;
            }
        }

        /// <summary>
        /// Removes a ROI and shifts others down
        /// <para>
        /// This function removes the ROI at
        /// a specified index, and shifts the rest of the ROIs down to use the
        /// opening created. The cost is linear compared to the number of ROIs.
        /// </para>
        /// </summary>
        /// <param name="ROInum">ROInum is the ROI to be removed. The index is specified
        /// in the range <code>0 </code>&lt;=<code> index &lt; </code>number of ROIs
        /// for the object</param>
        public void Remove(int ROInum)
        {
            if (ROInum < 0 || ROInum >= ROIs.Count)
            {
                throw new TPCROIException("Remove: Index out of bounds.");
            }
            ROIs.RemoveAt(ROInum); 
        }

        /// <summary>
        /// Retrieves/sets a ROI at a specified location.
        /// </summary>
        /// <param name="i">The index <i>i</i> should be
        /// specified as <code>0 &lt;= i &lt; number of ROIs</code></param>
        
        public ROI this[int i]
        {
            get
            {
                // There is no check of its own; an index outside 0..Count-1 throws
                // ArgumentOutOfRangeException from the list.
                return (ROI)ROIs[i];
            }
            set
            {
                // Stores the result of Clone, unlike Add, SetRoi and Catenate, which store the
                // given reference. A null value throws.
                ROIs[i] = (ROI)value.Clone();
            }
        }

        /// <summary>
        /// Iterator for a ROIStack. See: IEnumerable
        /// </summary>
        public IEnumerator<ROI> GetEnumerator() {
            for (int i = 0; i < ROIs.Count; i++)
                yield return ((ROI)ROIs[i]);
        }

        /// <summary>
        /// Returns all rois located at a given slice/plane.
        /// </summary>
        /// <param name="z">The plane number starting from 0.</param>
        /// <returns>An array of rois</returns>
        public virtual ROI[] GetRois(int z) {
            List<ROI> l = new List<ROI>();
            foreach (ROI r in ROIs)
                if (r.Location.Z == z)
                    l.Add(r);
            return l.ToArray();
        }

        /// <summary>
        /// Combines two ROIStacks. The new stacks elements are appended to the end
        /// of the stack that catenate is called on.
        /// 
        /// Note that elements of stack is not cloned.
        /// </summary>
        /// <param name="stack"></param>
        public void Catenate(ROIStack stack)
        {
            if (stack == null) {
                throw new TPCROIException("Catenate: Cannot catenate null VOI.");
            }
            // The same ROI objects end up in both stacks, so a change through one stack shows in
            // the other.
            ROIs.AddRange(stack.ROIs);
        }

        public override void Fill(ref MaskImage mask, Maskable.Fill_Method method) {
            // Every ROI fills the same mask, in stack order.
            foreach (ROI r in ROIs)
                r.Fill(ref mask, method);
        }

        public override void GetBoundingBox(out double[] low, out double[] high) {
            // Starts at the opposite extremes. An empty stack returns low = MaxValue and high =
            // MinValue on every axis.
            low = new double[]{double.MaxValue,double.MaxValue,double.MaxValue };
            high = new double[]{double.MinValue,double.MinValue,double.MinValue };

            double[] l2, h2;
            foreach (ROI r in ROIs) {
                r.GetBoundingBox(out l2, out h2);
                if (l2[0] < low[0]) low[0] = l2[0];
                if (l2[1] < low[1]) low[1] = l2[1];
                // The z extent comes from each ROI's location, not from its own bounding box.
                if (r.Location[2] < low[2]) low[2] = r.Location[2];
                if (h2[0] > high[0]) high[0] = h2[0];
                if (h2[1] > high[1]) high[1] = h2[1];
                if (r.Location[2] > high[2]) high[2] = r.Location[2];
            }
        }

        #region Internal helper variables
        /// <summary>
        /// This is where the stack resides.
        /// </summary>
        protected List<ROI> ROIs = new List<ROI>();
        #endregion Internal helper variables
    }
}
