/*
 * Holds a multi-dimensional image as an array of ScaledPixelSource planes. The array is in storage
 * order: frame after frame, with Dimensions.Planes planes per frame and PlaneSize values per
 * plane, and each plane carries its own Scaling. Most reads go through the current ImageIndexer,
 * which maps a presented plane and pixel position to the stored one. The flip methods swap in a
 * ComplexIndexer that reverses columns, rows, planes or frames without moving any data. Sub-images
 * from GetPlane, GetFrame, FrameList and PlaneList wrap the same plane objects. Min, Max and Sum
 * are cached and recomputed on the next read after a Multiply call sets updateNeeded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ValleVik.Image;
using ValleVik.Common;

namespace ValleVik.Image
{
    /// <summary>
    /// Exposes the scaled pixel values as floats, both as a flat sequence in presented order and by
    /// plane and coordinate.
    /// </summary>
    public class Image : IEnumerable<float>, IMultiDimensionArray<float>, IArray<float>, IReadable<float>, IMultiDimensionObject
    {
        /// <summary>
        /// Plane p of stored frame f sits at index f * Dimensions.Planes + p; presented indexes
        /// reach this array only through the indexer.
        /// </summary>
        private ScaledPixelSource[] planes;
        private readonly Dimensions dims;
        /// <summary>
        /// min, max and sum are valid only while updateNeeded is false.
        /// </summary>
        private double min;
        private double max;
        private double sum;
        /// <summary>
        /// When set, planes are unloaded after they are read, cropped, enumerated or written.
        /// </summary>
        private bool autoUnload;
        /// <summary>
        /// Flip methods replace this reference rather than change the indexer in place, so
        /// sub-images keep the indexer they were given.
        /// </summary>
        private ImageIndexer indexer;
        private IOProcessEventHandler iop;
        /// <summary>
        /// Guards iop so that adding, removing and raising the event do not interleave.
        /// </summary>
        private object eventLock = new object();
        
        /// <summary>
        /// Starts true so the first Min, Max or Sum read computes the statistics.
        /// </summary>
        private bool updateNeeded = true;

        /// <summary>
        /// Next flat position for the sequential Read overload; ResetRead sets it back to 0.
        /// </summary>
        private int readPosition;

        #region "Constructor"

        /// <summary>
        /// Each plane reads from the same file at its own byte offset, with planes packed one after
        /// another.
        /// </summary>
        public Image(string file, Dimensions d, DataType dt) 
        {
            dims = d;
            planes = new ScaledPixelSource[Dimensions.TotalPlanes];
            int pos = 0;
            // With PlaneSize 65536 and 2 bytes per value, plane i starts at byte i * 131072.
            int step = Dimensions.PlaneSize * dt.Encoding.BytesPerValue;
            for (int i = 0; i < Dimensions.TotalPlanes; i++)
            {
                planes[i] = new ScaledPixelSource(file, pos, Dimensions.PlaneSize, dt);
                pos += step;
            }
            indexer = new ImageIndexer(this);
        }

        public Image(Dimensions d) : this(d, DataType.Default) { }

        public Image(Dimensions d, DataType dt)
        {
            dims = d;
            planes = new ScaledPixelSource[Dimensions.TotalPlanes];
            for (int i = 0; i < Dimensions.TotalPlanes; i++)
            {
                planes[i] = new ScaledPixelSource(Dimensions.PlaneSize, dt);
            }
            indexer = new ImageIndexer(this);
        }

        /// <summary>
        /// The source must supply TotalPlanes * PlaneSize values in storage order.
        /// </summary>
        public Image(IArray<float> a, Dimensions d, DataType dt)
        {
            dims = d;
            planes = new ScaledPixelSource[Dimensions.TotalPlanes];
            float[] buffer = new float[Dimensions.PlaneSize];
            // Rewinds the source so planes are filled from its first value.
            a.ResetRead();
            for (int i = 0; i < Dimensions.TotalPlanes; i++)
            {
                a.Read(buffer, 0, Dimensions.PlaneSize);
                // The scale factors come from this plane's values alone, so planes can end up with
                // different scalings; the same buffer is refilled for every plane.
                planes[i] = new ScaledPixelSource(buffer, dt.Encoding.CalculateScaleFactors(buffer, 0, Dimensions.PlaneSize, true), dt);
            }
            indexer = new ImageIndexer(this);
        }

        public Image(IArray<float> a, Dimensions d) : this(a, d, DataType.Default) { }

        /// <summary>
        /// Reads the list sequentially across planes, so it needs at least TotalPlanes * PlaneSize
        /// entries; each plane gets scale factors from its own values.
        /// </summary>
        public Image(IList<float> a, Dimensions d, DataType dt)
        {
            dims = d;
            planes = new ScaledPixelSource[Dimensions.TotalPlanes];
            float[] buffer = new float[Dimensions.PlaneSize];
            int index = 0;
            for (int i = 0; i < Dimensions.TotalPlanes; i++)
            {
                for (int j = 0; j < Dimensions.PlaneSize; j++)
                {
                    buffer[j] = a[index++];
                }
                planes[i] = new ScaledPixelSource(buffer, dt.Encoding.CalculateScaleFactors(buffer, 0, Dimensions.PlaneSize, true), dt);
            }
            indexer = new ImageIndexer(this);
        }

        /// <summary>
        /// Builds a sub-image around existing plane objects, placed in the order the sequence
        /// yields them, so both images share those planes.
        /// </summary>
        private Image(IEnumerable<ScaledPixelSource> s, Dimensions d)
        {
            dims = d;
            planes = new ScaledPixelSource[Dimensions.TotalPlanes];
            int index = 0;
            foreach (ScaledPixelSource p in s)
            {
                planes[index++] = p;
            }
            indexer = new ImageIndexer(this);
        }

        /// <summary>
        /// Single-plane form used by GetPlane and PlaneList.
        /// </summary>
        private Image(ScaledPixelSource s, Dimensions d) : this(new ScaledPixelSource[] {s}, d) { }

        #endregion

        #region "Basic ops"

        public bool AutoUnload
        {
            get { return autoUnload; }
            set { autoUnload = value; }
        }

        /// <summary>
        /// Works on storage indexes from start up to but not including end.
        /// </summary>
        private void UnloadPlanes(int start, int end)
        {
            for (int i = start; i < end; i++)
                planes[i].Unload();
        }

        public event IOProcessEventHandler IOProgress
        {
            add
            {
                lock (eventLock)
                {
                    iop = (IOProcessEventHandler)Delegate.Combine(iop, value);
                }
            }
            remove
            {
                lock (eventLock)
                {
                    iop = (IOProcessEventHandler)Delegate.Remove(iop, value);
                }
            }
        }

        /// <summary>
        /// Copies the handler under the lock and invokes it outside, so handlers never run while
        /// eventLock is held.
        /// </summary>
        protected void RaiseProgressEvent(object sender, IOProgressEventArgs e)
        {

            IOProcessEventHandler ioproc;
            lock (eventLock)
            {
                ioproc = iop;
            }
            if (ioproc != null)
            {
                ioproc(sender, e);
            }
        }

        public DataType DataType
        {
            // Taken from the first plane.
            get { return planes[0].DataType; }
        }

        public Dimensions Dimensions
        {
            get { return dims; }
        }

        public int PlaneSize
        {
            get { return Dimensions.PlaneSize; }
        }

        /// <summary>
        /// True when every plane's Scaling equals that of the first; a single-plane image always
        /// gives true.
        /// </summary>
        public bool UniformScaling
        {
            get
            {
                Scaling s = planes[0].Scaling;
                for (int i = 1; i < planes.Length; i++)
                {
                    if (!planes[i].Scaling.Equals(s))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reads the presented plane's native values and copies the row and column window
        /// [startColumn, endColumn) x [startRow, endRow) into a new plane of the same scaling.
        /// </summary>
        private ScaledPixelSource CropPlane(int plane, int startColumn, int startRow, int endColumn, int endRow)
        {
            Array a = indexer.GetPlane(plane).GetNativeValues();
            
            // Puts the stored values in presented row and column order so the window below is
            // taken in presented coordinates.
            indexer.ReorderPlane(a);

            int w = endColumn - startColumn;

            Array a2 = DataType.Encoding.CreateNativeArray(w * (endRow - startRow));

            int p1 = startRow * Dimensions.Columns;
            int p2 = 0;
            
            // With Columns 10, columns 2 to 5 and rows 1 to 3, w is 3 and the loop copies
            // a[12..14] and then a[22..24] into six values, stopping when p1 reaches 30.
            while (p1 < endRow * Dimensions.Columns)
            {
                Array.Copy(a, p1 + startColumn, a2, p2, w);
                p1 += Dimensions.Columns;
                p2 += w;
            }

            // Keeps the source plane's Scaling because the native values are copied unchanged.
            return new ScaledPixelSource(a2, indexer.GetPlane(plane).Scaling, DataType);
        }

        #endregion

        #region "Statistics"

        public long Length
        {
            get { return Dimensions.Voxels; }
        }

        /// <summary>
        /// Combines the per-plane Min, Max and Sum over every stored plane.
        /// </summary>
        private void UpdateStatistics()
        {

            // Starting at the opposite extremes lets the first plane's values replace them.
            min = Double.MaxValue;
            max = Double.MinValue;
            sum = 0;

            foreach (ScaledPixelSource p in planes)
            {
                double Max = p.Max;
                double Min = p.Min;

                sum += p.Sum;

                if (Max > max)
                    max = Max;

                if (Min < min)
                    min = Min;
            }

            updateNeeded = false;
        }

        public double Min
        {
            // Min, Max and Sum recompute only when flagged.
            get { if (updateNeeded) UpdateStatistics(); return min; }
        }

        public double Max
        {
            get { if (updateNeeded) UpdateStatistics(); return max; }
        }

        public double Sum
        {
            get { if (updateNeeded) UpdateStatistics(); return sum; }
        }

        #endregion

        #region "Image modification"

        /// <summary>
        /// Loops over Dimensions.Planes entries, so f and pos need at least that many elements;
        /// each i is a presented plane index.
        /// </summary>
        public void SetFiles(FileInfo[] f, int[] pos, DataType dt)
        {
            for (int i = 0; i < Dimensions.Planes; i++)
            {
                SetFile(i, f[i], pos[i], dt);
            }
        }

        /// <summary>
        /// p is a presented plane index, mapped to storage by the indexer.
        /// </summary>
        public void SetFile(int p, FileInfo f, int pos, DataType dt)
        {
            indexer.GetPlane(p).SetFile(f, pos, dt);
        }

        /// <summary>
        /// Flags the cached statistics because every value changes.
        /// </summary>
        public void Multiply(double c)
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.Multiply(c);
            }
            updateNeeded = true;
        }

        public void MultiplyPlane(int p, double c)
        {
            indexer.GetPlane(p).Multiply(c);
            updateNeeded = true;
        }

        /// <summary>
        /// f is a presented frame; only that frame's planes are scaled.
        /// </summary>
        public void MultiplyFrame(int f, double c)
        {
            foreach (ScaledPixelSource p in indexer.GetPlaneList(f))
            {
                p.Multiply(c);
            }
            updateNeeded = true;
        }

        /// <summary>
        /// Only replaces the Scaling of the frame's planes; unlike Rescale, stored values are not
        /// read out and saved back around the change.
        /// </summary>
        public void SetScalingByFrame(int f, Scaling s)
        {
            foreach (ScaledPixelSource p in indexer.GetPlaneList(f))
            {
                p.Scaling = s;
            }
        }

        public void SetScalingByPlane(int p, Scaling s)
        {
            indexer.GetPlane(p).Scaling = s;
        }

        /// <summary>
        /// Defaults to computing factors with an intercept.
        /// </summary>
        public void Rescale(bool uniformScaling)
        {
            Rescale(uniformScaling, true);
        }

        /// <summary>
        /// Without an intercept the scaling is a slope alone, for formats that store no intercept.
        /// </summary>
        internal void Rescale(bool uniformScaling, bool useIntercept)
        {
            // One scaling from the whole image's Min and Max is applied to every plane.
            if (uniformScaling)
            {
                Scaling s = DataType.Encoding.CalculateScaleFactors(Min, Max, useIntercept);
                Rescale(s);
            }
            else
            {
                // A single buffer is reused for each plane that needs re-encoding.
                float[] buffer = new float[PlaneSize];
                foreach (ScaledPixelSource p in planes)
                {
                    Scaling s = DataType.Encoding.CalculateScaleFactors(p.Min, p.Max, useIntercept);
                    // Planes whose scaling already matches are left untouched.
                    if (!p.Scaling.Equals(s))
                    {
                        // Values are read under the old scaling and saved under the new one, so
                        // they are re-encoded rather than reinterpreted.
                        p.GetScaledValues(buffer, 0);
                        p.Scaling = s;
                        p.SaveScaledValues(buffer, 0);
                    }
                }
            }
        }

        /// <summary>
        /// p is a presented plane index.
        /// </summary>
        public Scaling GetScaling(int p)
        {
            return indexer.GetPlane(p).Scaling;
        }

        /// <summary>
        /// Sets the same Scaling on every stored plane without re-encoding values; Rescale(Scaling)
        /// is the form that re-encodes.
        /// </summary>
        internal void SetScaling(Scaling s)
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.Scaling = s;
            }
        }

        /// <summary>
        /// Re-encodes every plane whose scaling differs from s, using the same read, set and save
        /// order as the per-plane branch above.
        /// </summary>
        internal void Rescale(Scaling s)
        {
            float[] buffer = new float[PlaneSize];
            foreach (ScaledPixelSource p in planes)
            {
                if (!p.Scaling.Equals(s))
                {
                    p.GetScaledValues(buffer, 0);
                    p.Scaling = s;
                    p.SaveScaledValues(buffer, 0);
                }
            }
        }

        /// <summary>
        /// PlaneList and FrameList wrap this image's own plane objects. Rescaling each of them
        /// rescales this image in place, and the returned scaling only records what was set. None
        /// stores the values themselves, with slope 1 and intercept 0.
        /// </summary>
        internal IImageScaling Rescale(ScalingType st, bool useIntercept)
        {
            // Chooses how finely scalings are computed: one per presented plane, one per frame, a
            // fixed identity scaling, or one for the whole image.
            switch (st)
            {
                // Each PlaneList entry is a single plane, so every plane gets its own uniform
                // rescale; the list follows PlaneList order.
                case ScalingType.PlaneScaling:
                    IList<Scaling> scaling = new List<Scaling>();
                    foreach (Image i in PlaneList)
                    {
                        i.Rescale(true, useIntercept);
                        scaling.Add(i.GetScaling(0));
                    }
                    return new FrameScaling(Dimensions, scaling);
                // Each frame sub-image is rescaled uniformly, so its first plane's scaling stands
                // for all planes of that frame.
                case ScalingType.FrameScaling:
                    scaling = new List<Scaling>();
                    foreach (Image i in FrameList)
                    {
                        i.Rescale(true, useIntercept);
                        scaling.Add(i.GetScaling(0));
                    }
                    return new FrameScaling(Dimensions, scaling);
                case ScalingType.None:
                    Rescale(new Scaling(1, 0));
                    return new ImageScaling(new Scaling(1, 0));
                // Any other type rescales the whole image to one scaling.
                default:
                    Rescale(true, useIntercept);
                    return new ImageScaling(GetScaling(0));
            }
        }


        #endregion

        #region "Image Extraction"

        /// <summary>
        /// Returns the plane's native values in stored order, without row or column reordering.
        /// </summary>
        internal Array GetNativeArray(int plane)
        {
            return indexer.GetPlane(plane).GetNativeValues();
        }

        internal byte[] GetBytes(int plane)
        {
            return indexer.GetPlane(plane).GetBytes();
        }

        /// <summary>
        /// position and count address the presented plane, and the indexer maps them to stored
        /// pixels.
        /// </summary>
        public void GetScaledValues(float[] scaled, int index, int p, int position, int count)
        {
            ScaledPixelSource pl = indexer.GetPlane(p);
            indexer.GetScaledValues(pl, scaled, index, position, count);
            if (autoUnload)
                pl.Unload();
        }

        public void GetScaledValues(float[] scaled, int index, int p)
        {
            GetScaledValues(scaled, index, p, 0, PlaneSize);
        }

        /// <summary>
        /// Writes one value per frame for presented plane p and in-plane index planeIndex, so curve
        /// needs Frames free slots from index.
        /// </summary>
        public void GetCurve(float[] curve, int index, int p, int planeIndex)
        {
            foreach (Image f in FrameList)
            {
                curve[index++] = f[p, planeIndex];
            }
        }

        /// <summary>
        /// With Columns 10, x 3 and y 2 give in-plane index 23.
        /// </summary>
        public void GetCurve(float[] curve, int index, int p, int x, int y)
        {
            int i = x + y * Dimensions.Columns;
            GetCurve(curve, index, p, i);
        }

        /// <summary>
        /// Splits a flat index within a frame: with PlaneSize 100, frameIndex 250 gives plane 2 and
        /// index 50.
        /// </summary>
        public void GetCurve(float[] curve, int index, int frameIndex)
        {
            GetCurve(curve, index, frameIndex / PlaneSize, frameIndex % PlaneSize);
        }

        /// <summary>
        /// Same as the float form, widening each value to double.
        /// </summary>
        public void GetCurve(double[] curve, int index, int p, int planeIndex)
        {
            foreach (Image f in FrameList)
            {
                curve[index++] = f[p, planeIndex];
            }
        }

        public void GetCurve(double[] curve, int index, int p, int x, int y)
        {
            int i = x + y * Dimensions.Columns;
            GetCurve(curve, index, p, i);
        }

        public void GetCurve(double[] curve, int index, int frameIndex)
        {
            GetCurve(curve, index, frameIndex / PlaneSize, frameIndex % PlaneSize);
        }

        #endregion

        #region "Sub and Superimaging"

        /// <summary>
        /// Wraps the stored plane behind presented plane i; Present gives the sub-image this
        /// image's row and column flips.
        /// </summary>
        public Image GetPlane(int i)
        {
            return indexer.Present(new Image(indexer.GetPlane(i), Dimensions.PlaneDimensions));
        }

        /// <summary>
        /// The frame's planes arrive already in presented plane order, so only in-plane flips need
        /// repeating.
        /// </summary>
        public Image GetFrame(int i)
        {
            return indexer.Present(new Image(indexer.GetPlaneList(i), Dimensions.FrameDimensions));
        }

        /// <summary>
        /// Puts i's first presented plane object into the slot behind presented plane p, after
        /// which both images share it.
        /// </summary>
        public void SetPlane(int p, Image i)
        {
            int index = indexer.GetPlaneIndex(p);
            planes[index] = i.indexer.GetPlane(0);
        }

        /// <summary>
        /// Fills the frame's slots in presented order from i's presented planes 0, 1, 2 and so on.
        /// </summary>
        public void SetFrame(int f, Image i)
        {
            int index = 0;
            foreach (int j in indexer.GetPlaneIndexes(f))
            {
                planes[j] = i.indexer.GetPlane(index++);
            }
        }

        /// <summary>
        /// startIndex and endIndex are ordered column, row, plane, frame, with exclusive ends; both
        /// need four entries, or index 3 throws IndexOutOfRangeException.
        /// </summary>
        public Image Crop(int[] startIndex, int[] endIndex)
        {
            if (startIndex.Length > 4 || endIndex.Length > 4)
                throw new ArgumentException("Cropping possible only in four dimensions");
            List<ScaledPixelSource> cp = new List<ScaledPixelSource>();
            int lastp = 0;
            // i is the plane offset of a frame; with 20 planes per frame, frames 1 to 3 give i =
            // 20 and 40.
            for (int i = startIndex[3] * Dimensions.Planes; i < endIndex[3] * Dimensions.Planes; i += Dimensions.Planes)
            {
                for (int j = startIndex[2]; j < endIndex[2]; j++)
                {
                    // p counts presented planes across frames, and CropPlane maps it through the
                    // indexer.
                    int p = i + j;
                    cp.Add(CropPlane(p, startIndex[0], startIndex[1], endIndex[0], endIndex[1]));
                    // Unloads the storage slots from the previous cropped plane up to this one
                    // once they have been copied.
                    if (autoUnload)
                        UnloadPlanes(lastp, p);
                    lastp = p;
                }
            }
            // Each dimension of the result is its cropped extent.
            int[] newDims = new int[startIndex.Length];
            for (int i = 0; i < newDims.Length; i++)
            {
                newDims[i] = endIndex[i] - startIndex[i];
            }
            return new Image(cp, (Dimensions)newDims);
        }

        #endregion

        #region "Image presentation"

        /// <summary>
        /// Flipping an axis twice restores the original order, because FlipIndexer negates the step
        /// again.
        /// </summary>
        public void FlipColumns()
        {
            indexer = indexer.Flip(true, false, false, false);
        }

        public void FlipRows()
        {
            indexer = indexer.Flip(false, true, false, false);
        }

        public void FlipPlanes()
        {
            indexer = indexer.Flip(false, false, true, false);
        }

        public void FlipFrames()
        {
            indexer = indexer.Flip(false, false, false, true);
        }

        #endregion

        #region "Stream Handling"

        /// <summary>
        /// p is a presented plane index.
        /// </summary>
        public void Load(int p)
        {
            indexer.GetPlane(p).Load();
        }

        public void Load()
        {
            // With 4 planes, progress reports 0.25, 0.5, 0.75 and 1.0, and then a final Ready
            // event.
            float increment = 1f / (float) planes.Length;
            IOProgressEventArgs iop = new IOProgressEventArgs(0f, "Image", IOProgressEventArgs.OperationType.Read);
            foreach (ScaledPixelSource p in planes)
            {
                p.Load();
                iop.percent += increment;
                RaiseProgressEvent(this, iop);
            }
            // Streams are closed only after every plane has loaded.
            foreach (ScaledPixelSource p in planes)
                p.CloseAllStreams();
            iop.Status = IOProgressEventArgs.OperationStatus.Ready;
            RaiseProgressEvent(this, iop);
        }

        public void Unload()
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.Unload();
            }
        }

        /// <summary>
        /// Fills planes in storage order from a buffer packed plane after plane, with no row or
        /// column reordering.
        /// </summary>
        public void WriteUnscaled(Array buffer, int offset)
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.SaveNativeValues(buffer, offset);
                offset += p.ValueLength;
            }
        }

        public void WriteScaled(float[] buffer, int offset)
        {
            WriteScaled(buffer, offset, false);
        }

        /// <summary>
        /// Each plane's scaling is computed from its own slice of the buffer before the values are
        /// saved.
        /// </summary>
        public void WriteScaled(float[] buffer, int offset, bool useIntercept)
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.Scaling = p.DataType.Encoding.CalculateScaleFactors(buffer, offset, p.ValueLength, useIntercept);
                p.SaveScaledValues(buffer, offset);
                offset += p.ValueLength;
            }
        }

        /// <summary>
        /// Every plane gets the same scaling s before its slice is saved.
        /// </summary>
        public void WriteScaled(float[] buffer, int offset, Scaling s)
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.Scaling = s;
                p.SaveScaledValues(buffer, offset);
                offset += p.ValueLength;
            }
        }

        /// <summary>
        /// position is passed to the stored plane as is, without GetIndex mapping.
        /// </summary>
        public void ReadScaled(int plane, float[] buffer, int offset, int position, int count)
        {
            indexer.GetPlane(plane).ReadScaled(buffer, offset, position, count);
        }

        /// <summary>
        /// Reads planes in storage order and then applies the indexer's row and column flips to
        /// each plane's block in the buffer.
        /// </summary>
        public void ReadScaled(float[] buffer, int offset)
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.ReadScaled(buffer, offset);
                indexer.ReorderPlane(buffer, offset);
                offset += PlaneSize;
            }
        }

        /// <summary>
        /// Like ReadScaled, but produces native values in the given encoding before reordering.
        /// </summary>
        public void ReadUnscaled(Array buffer, int offset, DataEncoding dt)
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.ReadUnscaled(buffer, offset, dt);
                indexer.ReorderPlane(buffer, offset);
                offset += PlaneSize;
            }
        }

        /// <summary>
        /// p is a presented plane; autoUnload decides whether the plane is unloaded after writing.
        /// </summary>
        public void WritePlaneToFile(int p)
        {
            indexer.GetPlane(p).WriteToStream(autoUnload);
        }

        public void CloseAllStreams()
        {
            foreach (ScaledPixelSource p in planes)
                p.CloseAllStreams();
        }

        public void WriteToFile()
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.WriteToStream(autoUnload);
            }
        }

        /// <summary>
        /// Planes are written back to back, with position advancing by each plane's byte length.
        /// </summary>
        public void WriteToStream(Stream s, int position)
        {
            foreach (ScaledPixelSource p in planes)
            {
                p.WriteToStream(s, position, autoUnload);
                position += p.ByteLength;
            }
        }

        #endregion

        #region "Image Enumeration"

        /// <summary>
        /// Yields every value in presented order; with autoUnload, each plane is unloaded after its
        /// last value.
        /// </summary>
        public IEnumerator<float> GetEnumerator()
        {
            foreach (float f in indexer.GetValues(autoUnload))
            {
                yield return (float) f;
            }
        }

        /// <summary>
        /// With PlaneSize 100, index 250 reads presented plane 2 at position 50.
        /// </summary>
        public float this[int index]
        {
            get
            {
                int planeSize = Dimensions.PlaneSize;
                return this[index / planeSize, index % planeSize];
            }
        }

        public float this[int plane, int index]
        {
            get
            {
                // Both the plane and the in-plane index are mapped to storage before the value is
                // scaled.
                return (float) indexer.GetPlane(plane).GetScaledValue(indexer.GetIndex(index));
            }
        }

        /// <summary>
        /// Splits a flat range across planes: with PlaneSize 100, position 250 and count 120, it
        /// reads 50 values from plane 2 starting at 50 and then 70 from plane 3 starting at 0.
        /// </summary>
        public int Read(float[] buffer, int index, long position, int count)
        {
            int planeSize = Dimensions.PlaneSize;
            int basePlane = (int)(position / planeSize);
            int baseLoc = (int)(position % planeSize);
            int loadSize = planeSize - baseLoc;
            int totalRead = 0;

            while (count > 0)
            {
                int read = (count > loadSize ? loadSize : count);
                GetScaledValues(buffer, index, basePlane++, baseLoc, read);
                count -= read;
                index += read;
                totalRead += read;
                // After the first partial plane, each read starts at 0 and can take a whole plane.
                loadSize = planeSize;
                baseLoc = 0;
            }
            return totalRead;
        }

        public void ResetRead()
        {
            readPosition = 0;
        }

        /// <summary>
        /// Continues from where the previous call stopped and advances by the number of values
        /// read.
        /// </summary>
        public int Read(float[] buffer, int index, int count)
        {
            int total = Read(buffer, index, readPosition, count);
            readPosition += total;
            return total;
        }
        #endregion

        /// <summary>
        /// Yields one sub-image per presented frame, each sharing this image's plane objects.
        /// </summary>
        public IEnumerable<Image> FrameList
        {
            get
            {
                Dimensions frame = Dimensions.GetSubDimension(DimensionNames.Frames);
                for (int fr = 0; fr < Dimensions.Frames; fr++)
                {
                    yield return indexer.Present(new Image(indexer.GetPlaneList(fr), frame));
                }
            }
        }

        /// <summary>
        /// Yields a single-plane sub-image for every presented plane, frame by frame.
        /// </summary>
        public IEnumerable<Image> PlaneList
        {
            get
            {
                Dimensions plane = Dimensions.GetSubDimension(DimensionNames.Planes);
                foreach (ScaledPixelSource p in indexer.GetPlaneList())
                {
                    yield return indexer.Present(new Image(p, plane));
                }
            }
        }

        public float this[int[] coordinates]
        {
            get
            {
                // Columns vary fastest: x + Columns * (y + Rows * (z + Planes * t)).
                int offset = 0;
                // With Columns 10 and Rows 5, coordinates (3, 2, 1) give 1, then 1 * 5 + 2 = 7,
                // then 7 * 10 + 3 = 73.
                for (int i = coordinates.Length - 1; i >= 0; i--)
                {
                    offset = offset * Dimensions[i] + coordinates[i];
                }
                return this[offset];
            }
        }

        /// <summary>
        /// Exposes the dimensions as an int array through the cast from Dimensions.
        /// </summary>
        int[] IMultiDimensionObject.Dimensions
        {
            get { return (int[])Dimensions; }
        }


        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region "Image Indexing

        /// <summary>
        /// Maps presented indexes to stored ones; this base form is the identity, and
        /// ComplexIndexer overrides the virtual members for flips.
        /// </summary>
        private class ImageIndexer
        {
            protected Image img;

            public ImageIndexer(Image i)
            {
                img = i;
            }

            /// <summary>
            /// Returns a new indexer that the caller must store. It starts from the flips already
            /// made, or from the image's full column, row, plane and frame ranges.
            /// </summary>
            public ImageIndexer Flip(bool c, bool r, bool p, bool f)
            {
                ComplexIndexer flipped = this as ComplexIndexer;
                ComplexIndexer ci = flipped != null ? new ComplexIndexer(flipped) : new ComplexIndexer(this);
                // Flips are applied to the copy, so the indexer this is called on is left
                // unchanged.
                ci.FlipIndexer(c, r, p, f);
                return ci;
            }

            public virtual int GetPlaneIndex(int plane)
            {
                return plane;
            }

            /// <summary>
            /// Maps a presented position within a plane to the stored one.
            /// </summary>
            public virtual int GetIndex(int index)
            {
                return index;
            }

            public virtual void GetScaledValues(ScaledPixelSource plane, float[] scaled, int index, int position, int count)
            {
                plane.GetScaledValues(scaled, index, position, count);
            }

            /// <summary>
            /// Gives a sub-image made of this image's planes the same row and column flips.
            /// </summary>
            public virtual Image Present(Image i)
            {
                return i;
            }

            /// <summary>
            /// The one place where a presented plane turns into a stored plane object.
            /// </summary>
            public ScaledPixelSource GetPlane(int plane)
            {
                return img.planes[GetPlaneIndex(plane)];
            }

            public IEnumerable<float> GetPlaneValues(int plane)
            {
                foreach (float f in GetPlaneValues(GetPlane(plane)))
                {
                    yield return f;
                }
            }

            public IEnumerable<float> GetFrameValues(int frame)
            {
                foreach (ScaledPixelSource p in GetPlaneList(frame))
                {
                    foreach (float f in GetPlaneValues(p))
                    {
                        yield return f;
                    }
                }
            }

            /// <summary>
            /// Walks presented planes frame by frame, yielding each plane's values before any
            /// unload.
            /// </summary>
            public IEnumerable<float> GetValues(bool autoUnload)
            {
                foreach (ScaledPixelSource p in GetPlaneList())
                {
                    foreach (float f in GetPlaneValues(p))
                    {
                        yield return f;
                    }
                    if (autoUnload)
                        p.Unload();
                }
            }

            /// <summary>
            /// Frames come from GetFrameIndex and planes from GetPlaneList(frame), so both follow
            /// the indexer's mapping.
            /// </summary>
            public IEnumerable<ScaledPixelSource> GetPlaneList()
            {
                foreach (int frame in GetFrameIndex())
                {
                    foreach (ScaledPixelSource p in GetPlaneList(frame))
                    {
                        yield return p;
                    }
                }
            }

            public virtual IEnumerable<float> GetPlaneValues(ScaledPixelSource plane)
            {
                return plane.GetPlaneValues();
            }

            public virtual IEnumerable<int> GetFrameIndex()
            {
                for (int i = 0; i < img.Dimensions.Frames; i++)
                {
                    yield return i;
                }
            }

            public IEnumerable<ScaledPixelSource> GetPlaneList(int frame)
            {
                foreach (int i in GetPlaneIndexes(frame))
                {
                    yield return img.planes[i];
                }
            }

            /// <summary>
            /// With 20 planes per frame, frame 3 yields storage indexes 60 to 79.
            /// </summary>
            public virtual IEnumerable<int> GetPlaneIndexes(int frame)
            {
                int start = img.Dimensions.Planes * frame;
                int end = start + img.Dimensions.Planes;
                for (int p = start; p < end; p++)
                {
                    yield return p;
                }
            }

            public void ReorderPlane(Array p)
            {
                ReorderPlane(p, 0);
            }

            /// <summary>
            /// Does nothing here because stored order already equals presented order.
            /// </summary>
            public virtual void ReorderPlane(Array plane, int offset)
            {

            }

            /// <summary>
            /// Describes each axis by a start, a length and a signed step; a negative step means
            /// that axis is presented in reverse.
            /// </summary>
            private class ComplexIndexer : ImageIndexer
            {
                private int columnStart;
                private int columnLength;
                private int columnStep;
                private int rowStart;
                private int rowLength;
                private int rowStep;
                private int planeStart;
                private int planeLength;
                private int planeStep;
                private int frameStart;
                private int frameLength;
                private int frameStep;
                private float[] planeArray;

                public ComplexIndexer(ImageIndexer i) : this(i.img) { }

                /// <summary>
                /// Starts with no offset, the full extent of each axis and step 1; axes beyond
                /// those in Dimensions default to length 1.
                /// </summary>
                public ComplexIndexer(Image i) : this(i, new int[0], (int[])i.Dimensions, new int[0]) { }

                public ComplexIndexer(Image i, int[] starts, int[] lengths, int[] steps) : base(i)
                {
                    columnStart = starts.Length > 0 ? starts[0] : 0;
                    rowStart = starts.Length > 1 ? starts[1] : 0;
                    planeStart = starts.Length > 2 ? starts[2] : 0;
                    frameStart = starts.Length > 3 ? starts[3] : 0;

                    columnLength = lengths.Length > 0 ? lengths[0] : 1;
                    rowLength = lengths.Length > 1 ? lengths[1] : 1;
                    planeLength = lengths.Length > 2 ? lengths[2] : 1;
                    frameLength = lengths.Length > 3 ? lengths[3] : 1;

                    columnStep = steps.Length > 0 ? steps[0] : 1;
                    rowStep = steps.Length > 1 ? steps[1] : 1;
                    planeStep = steps.Length > 2 ? steps[2] : 1;
                    frameStep = steps.Length > 3 ? steps[3] : 1;
                    
                    // Scratch buffer for one plane, reused by every GetPlaneValues call on this
                    // indexer.
                    planeArray = new float[i.PlaneSize];
                }

                public ComplexIndexer(ComplexIndexer i) : base(i.img)
                {
                    columnStart = i.columnStart;
                    columnLength = i.columnLength;
                    columnStep = i.columnStep;
                    rowStart = i.rowStart;
                    rowLength = i.rowLength;
                    rowStep = i.rowStep;
                    planeStart = i.planeStart;
                    planeLength = i.planeLength;
                    planeStep = i.planeStep;
                    frameStart = i.frameStart;
                    frameLength = i.frameLength;
                    frameStep = i.frameStep;
                    img = i.img;
                    planeArray = new float[img.PlaneSize];
                }

                /// <summary>
                /// Moves start to the far end and negates the step: columnStart 0, step 1 and
                /// length 10 become start 9, step -1, and a second flip gives 0 and 1 again.
                /// </summary>
                public void FlipIndexer(bool c, bool r, bool p, bool f)
                {
                    if (c)
                    {
                        columnStart = columnStart + columnStep * (columnLength - 1);
                        columnStep = 0 - columnStep;
                    }
                    if (r)
                    {
                        rowStart = rowStart + rowStep * (rowLength - 1);
                        rowStep = 0 - rowStep;
                    }
                    if (p)
                    {
                        planeStart = planeStart + planeStep * (planeLength - 1);
                        planeStep = 0 - planeStep;
                    }
                    if (f)
                    {
                        frameStart = frameStart + frameStep * (frameLength - 1);
                        frameStep = 0 - frameStep;
                    }
                }

                /// <summary>
                /// Maps a logical plane, counted across frames, to storage using the flipped starts
                /// and steps of the frame and of the plane within it.
                /// </summary>
                public override int GetPlaneIndex(int plane)
                {
                    int planes = img.Dimensions.Planes;
                    // With 20 planes per frame, frameStart 2 and frameStep -1 (3 frames flipped),
                    // plane 5 maps to (2 + 0) * 20 + 5 = 45.
                    return (frameStart + plane / planes * frameStep) * planes + planeStart + plane % planes * planeStep;
                }

                public override int GetIndex(int index)
                {
                    // Rows are presented columnLength wide but stored Columns wide; with 10
                    // columns flipped (start 9, step -1), index 12 maps to 1 * 10 + 9 - 2 = 17.
                    return (rowStart + index / columnLength * rowStep) * img.Dimensions.Columns + columnStart + index % columnLength * columnStep;
                }

                /// <summary>
                /// Maps every value on its own through GetIndex, because flipped positions are not
                /// contiguous in storage.
                /// </summary>
                public override void GetScaledValues(ScaledPixelSource plane, float[] scaled, int index, int position, int count)
                {
                    for (int i = 0; i < count; i++)
                        scaled[index + i] = (float)plane.GetScaledValue(GetIndex(position + i));
                }

                /// <summary>
                /// Only the column and row flips are passed on; the sub-image's planes were already
                /// chosen in presented order.
                /// </summary>
                public override Image Present(Image i)
                {
                    if (columnStep < 0)
                        i.FlipColumns();
                    if (rowStep < 0)
                        i.FlipRows();
                    return i;
                }

                /// <summary>
                /// Reads the whole stored plane into planeArray, then walks it in presented order,
                /// moving by rowSkip and columnStep.
                /// </summary>
                public override IEnumerable<float> GetPlaneValues(ScaledPixelSource plane)
                {
                    plane.GetScaledValues(planeArray, 0);
                    // Negative when rows are flipped, so rowi moves up a row at a time.
                    int rowSkip = img.Dimensions.Columns * rowStep;
                    int rowi = rowStart * img.Dimensions.Columns;
                    for (int ri = 0; ri < rowLength; ri++)
                    {
                        int coli = columnStart;
                        for (int ci = 0; ci < columnLength; ci++)
                        {
                            yield return planeArray[rowi + coli];
                            coli += columnStep;
                        }
                        rowi += rowSkip;
                    }
                }

                /// <summary>
                /// Always yields Dimensions.Planes indexes, starting at planeStart within the
                /// frame the presented frame maps to.
                /// </summary>
                public override IEnumerable<int> GetPlaneIndexes(int frame)
                {
                    // With 20 planes per frame, frameStart 2, frameStep -1 and planeStart 0,
                    // presented frame 1 starts at storage index 20.
                    int start = (frameStart + frame * frameStep) * img.Dimensions.Planes + planeStart;
                    int i = start;
                    for (int pi = 0; pi < img.Dimensions.Planes; pi++)
                    {
                        yield return i;
                        i += planeStep;
                    }
                }

                /// <summary>
                /// Reorders a plane that was read in stored order, in place, into presented row and
                /// column order.
                /// </summary>
                public override void ReorderPlane(Array plane, int offset)
                {
                    bool rowReverse = rowStep < 0;
                    bool columnReverse = columnStep < 0;

                    if (columnReverse || rowReverse)
                    {
                        // Columns only: each row is reversed. Rows only: whole rows are swapped
                        // end for end. Both: reversing the whole plane gives both flips at once.
                        if (!rowReverse)
                            Flip(plane, offset, img.PlaneSize, img.Dimensions.Columns, 1);
                        else if (!columnReverse)
                            Flip(plane, offset, img.PlaneSize, img.Dimensions.PlaneSize, img.Dimensions.Columns);
                        else
                            Array.Reverse(plane, offset, img.PlaneSize);
                    }
                }

                /// <summary>
                /// Within each block of blockSize values, swaps elementSize-long runs from both
                /// ends towards the middle; an elementSize of 1 reverses each block directly.
                /// </summary>
                private void Flip(Array a, int offset, int count, int blockSize, int elementSize)
                {
                    if (elementSize < 1)
                        return;
                    if (elementSize == 1)
                    {
                        for (int i = offset; i < offset + count; i += blockSize)
                        {
                            Array.Reverse(a, i, blockSize);
                        }
                        return;
                    }
                    // temp takes the element type of a, which is float for scaled reads and the
                    // native type for unscaled ones.
                    Array temp = Array.CreateInstance(a.GetType().GetElementType(), elementSize);
                    for (int i = offset; i < offset + count; i += blockSize)
                    {
                        // With PlaneSize 12 and Columns 4, only rows 0 and 2 are swapped (j 0, k
                        // 8), and the middle row stays in place because j and k meet at 4.
                        for (int j = i, k = i + blockSize - elementSize; j < k; j += elementSize, k -= elementSize)
                        {
                            Swap(a, j, k, temp);
                        }
                    }
                }

                /// <summary>
                /// Exchanges two runs of temp.Length elements by way of temp.
                /// </summary>
                private static void Swap(Array a, int index1, int index2, Array temp)
                {
                    Array.Copy(a, index1, temp, 0, temp.Length);
                    Array.Copy(a, index2, a, index1, temp.Length);
                    Array.Copy(temp, 0, a, index2, temp.Length);
                }
            }
        }

        #endregion


    }

}
