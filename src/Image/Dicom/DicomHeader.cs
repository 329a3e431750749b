using mDcm.Data;

namespace ValleVik.Image.Dicom
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using ValleVik.Common;

    /// <summary>
    /// ImageHeader-type for Dicom files
    /// </summary>
    public class DicomHeader : ImageHeader, INativeHeader, ITreeNode, IEnumerable<DicomSliceHeader>
    {
        /// <summary>
        /// Owned by this instance, so reads on other instances cannot wake it. Each constructor
        /// scan blocks on it until the scanner's Complete handler sets it.
        /// </summary>
        private AutoResetEvent waitEvent = new AutoResetEvent(false);

        private DicomDataSetWrapper baseHeader;
        private List<DicomSliceHeader> fileHeaders = new List<DicomSliceHeader>();

        /// <summary>
        /// Creates a Dicom header by reading Dicom files in the specified
        /// directory.
        /// </summary>
        /// <param name="basePath">Directory to be read.</param>
        public DicomHeader(string basePath)
        {
            // A path that is not an existing directory is split into folder and file-name prefix.
            // "C:\scans\IM" scans "C:\scans" with pattern "IM*", while an existing directory scans
            // with "*".
            string dir;
            string pattern;
            if (!Directory.Exists(basePath))
            {
                dir = Path.GetDirectoryName(basePath);
                pattern = Path.GetFileName(basePath);
            }
            else
            {
                dir = basePath;
                pattern = string.Empty;
            }

            // The wildcard is always appended, so the scan matches files whose names start with
            // the given prefix.
            pattern = pattern + '*';

            // First pass: find one file with pixel data to act as the base header. The handler
            // stops the scanner as soon as one is found.
            var scanner = new DicomFileScanner(pattern);
            scanner.FileFound += BaseHeaderFound;
            scanner.Complete += BaseHeaderReady;
            // Reset before Start: the scan runs on its own thread and may complete at once.
            waitEvent.Reset();
            scanner.Start(dir);

            // Blocks the constructor until BaseHeaderReady fires. Slice reading below needs
            // SeriesUid, which is read from the base header.
            waitEvent.WaitOne();

            if (object.ReferenceEquals(baseHeader, null))
            {
                Logger.Log.Error(this, "No supported Dicom images found");
            }

            // Second pass over the same folder and pattern. It collects only files of the base
            // header's series and sorts them once the scan completes.
            ReadSliceHeaders(dir, pattern, SeriesUid);
        }

        /// <summary>
        /// Creates a new Dicom header from the specified template with new
        /// study and series UIDs.
        /// </summary>
        /// <param name="h">Template header.</param>
        /// <param name="studyUid">New study UID.</param>
        /// <param name="seriesUid">New series UID.</param>
        public DicomHeader(ImageHeader h, string studyUid, string seriesUid)
        {
            // The template is built from the source header. Slice headers are created before the
            // header values are copied, so the copied values reach slices that already exist.
            var m = h.Modality;

            var template = new PETTemplate(h);
            var ds = template.CreateDataSet();

            baseHeader = new DicomDataSetWrapper(ds);
            BaseDataSet.GetUI(DicomTags.StudyInstanceUID).SetValueString(studyUid);
            BaseDataSet.GetUI(DicomTags.SeriesInstanceUID).SetValueString(seriesUid);

            // Slices must exist before CopyHeaderValues runs, because setters such as FrameTimes
            // write into fileHeaders by index.
            CreateSliceHeaders(h);
            CopyHeaderValues(h);
        }

        /// <summary>
        /// Creates a Dicom header from the specified template with new
        /// series UID.
        /// </summary>
        /// <param name="h">Template header.</param>
        public DicomHeader(ImageHeader h)
        {
            var m = h.Modality;

            var template = new PETTemplate(h);
            var ds = template.CreateDataSet();

            baseHeader = new DicomDataSetWrapper(ds);
            // A fresh study UID is generated. The series UID is derived from it plus the current
            // ticks modulo 65535, giving a suffix from 0 to 65534.
            var studyUid = DicomUID.Generate();
            var seriesUid = DicomUID.Generate(studyUid, DateTime.Now.Ticks % 65535);
            BaseDataSet.GetUI(DicomTags.StudyInstanceUID).SetUID(studyUid);
            BaseDataSet.GetUI(DicomTags.SeriesInstanceUID).SetUID(seriesUid);

            CreateSliceHeaders(h);
            CopyHeaderValues(h);
        }

        #region Plane headers

        /// <summary>
        /// List of individual slices / one per plane. For static images, the
        /// number of planes equals the number of files in the directory(s).
        /// </summary>
        public IEnumerable<DicomSliceHeader> PlaneHeaders { get { return fileHeaders; } }

        /// <summary>
        /// Gets the DicomHeader that represents a specified plane/slice.
        /// </summary>
        /// <param name="i">Plane number.</param>
        /// <returns>Slice header.</returns>
        public DicomSliceHeader GetPlaneHeader(int i)
        {
            return fileHeaders[i];
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Complete handler for the base-header scan. It releases the constructor waiting on
        /// waitEvent.
        /// </summary>
        private void BaseHeaderReady(DicomFileScanner scanner)
        {
            waitEvent.Set();
        }

        /// <summary>
        /// The first dataset carrying PixelData becomes the base header. Stopping the scanner keeps
        /// later files from replacing it.
        /// </summary>
        private void BaseHeaderFound(DicomFileScanner scanner, DcmDataset dataset, String fileName)
        {
            if (IsSupportedImage(dataset))
            {
                baseHeader = new DicomDataSetWrapper(dataset);
                scanner.Stop();
            }
        }

        /// <summary>
        /// Checks whether the dataset contains pixel data.
        /// </summary>
        /// <param name="ds">Dataset to check</param>
        /// <returns>True, if the dataset contains pixel data</returns>
        private bool IsSupportedImage(DcmDataset ds)
        {
            return ds.Contains(DicomTags.PixelData);
        }

        /// <summary>
        /// Creates individual plane headers based on the supplied ImageHeader.
        /// Should be called after all global header data has been loaded, since
        /// some default values are read when the plane headers are created.
        ///
        /// Plane headers are incomplete, since no information on slice positions
        /// has been loaded - sorting the individual slices must be done after the
        /// scan has completed.
        /// </summary>
        /// <param name="h">ImageHeader that the plane headers are based on</param>
        private void CreateSliceHeaders(ImageHeader h)
        {
            // Order is frame-major: all planes of frame 0, then all planes of frame 1, and so on.
            // The FrameTimes setter and GetPlaneHeader depend on this layout. Two frames of three
            // planes give indices 0-2 for frame 0 and 3-5 for frame 1.
            fileHeaders.Clear();
            for (int f = 0; f < h.Dimensions.Frames; f++)
            {
                for (int p = 0; p < h.Dimensions.Planes; p++)
                {
                    fileHeaders.Add(new DicomSliceHeader(h, h.ZDirection, 
                        h.VoxelSize.SizeZ, p, f, h.FrameTimes));
                }
            }
        }

        /// <summary>
        /// Fills fileHeaders from disk. The list is cleared first so a rescan never appends to
        /// earlier slices.
        /// </summary>
        private void ReadSliceHeaders(String dir, String pattern, DicomUID uid)
        {
            fileHeaders.Clear();

            var scanner = new DicomFileScanner(pattern);
            scanner.FileFound += SliceFound;
            scanner.Complete += ScanReady;
            waitEvent.Reset();
            scanner.Start(dir);

            // Waits until ScanReady has sorted the list and set the event.
            waitEvent.WaitOne();
        }

        /// <summary>
        /// Sorting happens here, after every file has been added. Before this point the list is in
        /// file-system order. Each slice then takes its place in the list as its index, the plane
        /// it holds in the image, so that a rewrite takes the right plane for each file.
        /// </summary>
        private void ScanReady(DicomFileScanner scanner)
        {
            fileHeaders.Sort(SliceSort);
            for (int i = 0; i < fileHeaders.Count; i++)
                fileHeaders[i].SetSliceIndex(i);
            waitEvent.Set();
        }

        /// <summary>
        /// Sort keys in order: DICOM slice index; for dynamic series, the RR lower bound and then
        /// frame start; then z position along the slice normal; then the other slice index. Null
        /// entries sort to the end.
        /// </summary>
        private int SliceSort(DicomSliceHeader a, DicomSliceHeader b)
        {
            if (a == null)
            {
                if (b == null) return 0;
                else return 1;
            }
            else
            {
                if (b == null) return -1;
            }

            int i = 0;

            i = a.DcmSliceIndex.CompareTo(b.DcmSliceIndex);

            // Only dynamic series use timing as a tie-breaker. Slices of a static series that
            // share an index fall through to z position.
            if (i == 0 && AcquisitionType == AcquisitionType.Dynamic)
            {
                i = a.LowRR.CompareTo(b.LowRR);
                if (i == 0)
                    i = a.FrameStart.CompareTo(b.FrameStart);
            }

            // GetZPosition is passed this header, so it can use header-level values such as the
            // orientation during sorting.
            if (i == 0)
                i = a.GetZPosition(this).CompareTo(b.GetZPosition(this));

            if (i == 0)
                i = a.JaltetorSliceIndex.CompareTo(b.JaltetorSliceIndex);

            return i;
        }

        /// <summary>
        /// Called for every slice found during file scan. Slice headers are created
        /// and stored in the List.
        /// </summary>
        /// <param name="scanner"></param>
        /// <param name="dataset"></param>
        /// <param name="fileName"></param>
        private void SliceFound(DicomFileScanner scanner, DcmDataset dataset, String fileName)
        {
            // Files of other series in the same folder are skipped. Only slices whose series UID
            // equals the base header's are kept.
            if (dataset.GetUI(DicomTags.SeriesInstanceUID).GetUID().Equals(SeriesUid))
            {
                fileHeaders.Add(new DicomSliceHeader(dataset, this, new FileInfo(fileName)));
            }
        }

        #endregion

        #region Dataset value access methods

        /// <summary>
        /// The top-level tag is tried first. If it still equals the default, the first sequence
        /// item with a non-zero value wins. If no item qualifies, the last item's value is
        /// returned.
        /// </summary>
        private double DoubleFromSequence(DicomTag sqTag, DicomTag tag, double def)
        {
            var d = BaseDataSet.GetDouble(tag, def);
            if (d == def && BaseDataSet.Contains(sqTag))
            {
                foreach (var dcmSq in BaseDataSet.GetSQ(sqTag).SequenceItems)
                {
                    d = dcmSq.Dataset.GetDouble(tag, def);
                    if (d != 0.0)
                        return d;
                }
            }

            return d;
        }

        /// <summary>
        /// Same lookup as DoubleFromSequence, except that an item wins when its value differs from
        /// the default.
        /// </summary>
        private string StringFromSequence(DicomTag sqTag, DicomTag tag, string def)
        {
            var s = BaseDataSet.GetString(tag, def);
            if (s == def && BaseDataSet.Contains(sqTag))
            {
                foreach (DcmItemSequenceItem dcmSq in BaseDataSet.GetSQ(sqTag).SequenceItems)
                {
                    s = dcmSq.Dataset.GetString(tag, def);
                    if (s != def)
                        return s;
                }
            }

            return s;
        }

        /// <summary>
        /// Returns the top-level date, else the first sequence item whose date differs from the
        /// default, else the default.
        /// </summary>
        private DateTime DateFromSequence(DicomTag sqTag, DicomTag tag, DateTime def)
        {
            var dt = BaseDataSet.GetDateTime(tag, def);
            if (dt == def && BaseDataSet.Contains(sqTag))
            {
                foreach (var dcmSq in BaseDataSet.GetSQ(sqTag).SequenceItems)
                {
                    dt = dcmSq.Dataset.GetDateTime(tag, def);
                    if (dt != def)
                        return dt;
                }
            }

            return dt;
        }

        /// <summary>
        /// If the sequence exists, the value is written into every item and the top-level tag is
        /// left alone. Otherwise it is written at top level. The other ...ToSequence helpers follow
        /// the same rule.
        /// </summary>
        private void DateToSequence(DicomTag sqTag, DicomTag tag, DateTime dt)
        {
            if (BaseDataSet.Contains(sqTag))
            {
                foreach (var dcmSq in BaseDataSet.GetSQ(sqTag).SequenceItems)
                {
                    if (!dcmSq.Dataset.Contains(tag)) dcmSq.Dataset.AddElement(tag);
                    dcmSq.Dataset.GetDA(tag).SetDateTime(dt);
                }
            }
            else
            {
                AddDate(tag, dt);
            }
        }

        private void DateTimeToSequence(DicomTag sqTag, DicomTag tag, DateTime dt)
        {
            if (BaseDataSet.Contains(sqTag))
            {
                foreach (var dcmSq in BaseDataSet.GetSQ(sqTag).SequenceItems)
                {
                    if (!dcmSq.Dataset.Contains(tag)) dcmSq.Dataset.AddElement(tag);
                    dcmSq.Dataset.GetDT(tag).SetDateTime(dt);
                }
            }
            else
            {
                AddDateTime(tag, dt);
            }
        }

        private void TimeToSequence(DicomTag sqTag, DicomTag tag, DateTime dt)
        {
            if (BaseDataSet.Contains(sqTag))
            {
                foreach (var dcmSq in BaseDataSet.GetSQ(sqTag).SequenceItems)
                {
                    if (!dcmSq.Dataset.Contains(tag)) dcmSq.Dataset.AddElement(tag);
                    dcmSq.Dataset.GetTM(tag).SetDateTime(dt);
                }
            }
            else
            {
                AddTime(tag, dt);
            }
        }

        private void LStringToSequence(DicomTag sqTag, DicomTag tag, string s)
        {
            if (BaseDataSet.Contains(sqTag))
            {
                foreach (var dcmSq in BaseDataSet.GetSQ(sqTag).SequenceItems)
                {
                    if (!dcmSq.Dataset.Contains(tag)) dcmSq.Dataset.AddElement(tag);
                    dcmSq.Dataset.GetLO(tag).SetValue(s);
                }
            }
            else
            {
                AddLongString(tag, s);
            }
        }

        private void SStringToSequence(DicomTag sqTag, DicomTag tag, string s)
        {
            if (BaseDataSet.Contains(sqTag))
            {
                foreach (var dcmSq in BaseDataSet.GetSQ(sqTag).SequenceItems)
                {
                    if (!dcmSq.Dataset.Contains(tag)) dcmSq.Dataset.AddElement(tag);
                    dcmSq.Dataset.GetSH(tag).SetValue(s);
                }
            }
            else
            {
                AddShortString(tag, s);
            }
        }

        private void DecimalToSequence(DicomTag sqTag, DicomTag tag, double d)
        {
            if (BaseDataSet.Contains(sqTag))
            {
                foreach (var dcmSq in BaseDataSet.GetSQ(sqTag).SequenceItems)
                {
                    if (!dcmSq.Dataset.Contains(tag)) dcmSq.Dataset.AddElement(tag);
                    dcmSq.Dataset.GetDS(tag).SetDouble(d);
                }
            }
            else
            {
                AddDecimal(tag, d);
            }
        }

        /// <summary>
        /// These Add helpers create the element if it is missing and then overwrite its value, so
        /// repeated sets never duplicate a tag.
        /// </summary>
        private void AddDateTime(DicomTag tag, DateTime dt)
        {
            if (!BaseDataSet.Contains(tag)) BaseDataSet.AddElement(tag);
            BaseDataSet.GetDT(tag).SetDateTime(dt);
        }

        private void AddDate(DicomTag tag, DateTime dt)
        {
            if (!BaseDataSet.Contains(tag)) BaseDataSet.AddElement(tag);
            BaseDataSet.GetDA(tag).SetDateTime(dt);
        }

        private void AddTime(DicomTag tag, DateTime dt)
        {
            if (!BaseDataSet.Contains(tag)) BaseDataSet.AddElement(tag);
            BaseDataSet.GetTM(tag).SetDateTime(dt);
        }

        private void AddDecimal(DicomTag tag, double d)
        {
            if (!BaseDataSet.Contains(tag)) BaseDataSet.AddElement(tag);
            BaseDataSet.GetDS(tag).SetDouble(d);
        }

        private void AddLongString(DicomTag tag, string s)
        {
            if (!BaseDataSet.Contains(tag)) BaseDataSet.AddElement(tag);
            BaseDataSet.GetLO(tag).SetValue(s);
        }

        private void AddShortString(DicomTag tag, string s)
        {
            if (!BaseDataSet.Contains(tag)) BaseDataSet.AddElement(tag);
            BaseDataSet.GetSH(tag).SetValue(s);
        }

        private void AddLongText(DicomTag tag, string s)
        {
            if (!BaseDataSet.Contains(tag)) BaseDataSet.AddElement(tag);
            BaseDataSet.GetLT(tag).SetValue(s);
        }

        private void AddCodeString(DicomTag tag, string s)
        {
            if (!BaseDataSet.Contains(tag)) BaseDataSet.AddElement(tag);
            BaseDataSet.GetCS(tag).SetValue(s);
        }

        private void AddPersonName(DicomTag tag, PersonName p)
        {
            if (!BaseDataSet.Contains(tag)) BaseDataSet.AddElement(tag);
            BaseDataSet.GetPN(tag).SetValue(DicomUtils.CreateDicomName(p));
        }

        #endregion

        #region Get/set-Wrappers

        /// <summary>
        /// Node that contains the DicomHeader itself and the individual plane headers
        /// as children nodes.
        /// </summary>
        public ITreeNode NativeHeaders { get { return this; } }

        /// <summary>
        /// DataSet that represents the base (first) Dicom file read by this header.
        /// </summary>
        public DcmDataset BaseDataSet { get { return baseHeader.DataSet; } }

        #region ITreeNode Members

        /// <summary>
        /// A new list is built on every read. The base header comes first, followed by the slices
        /// in sorted order.
        /// </summary>
        IList<ITreeNode> ITreeNode.Childs
        {
            get
            {
                var childs = new List<ITreeNode>();
                childs.Add(baseHeader);
                foreach (var slice in fileHeaders)
                {
                    childs.Add(slice);
                }

                return childs;
            }
        }

        string ITreeNode.Name
        {
            get { return String.Empty; }
        }

        object ITreeNode.Value
        {
            get { return null; }
            set {}
        }

        #endregion

        /// <summary>
        /// Gets a DICOM UID of the series.
        /// </summary>
        public DicomUID SeriesUid { get { return BaseDataSet.GetUID(DicomTags.SeriesInstanceUID); } }

        /// <summary>
        /// Gets or sets the start times of the image frames. Attempts to set
        /// the frame times by setting individual slice header within the images.
        /// All slices in the image will receive the same start and end time.
        /// </summary>
        public override IStartEndTimeSeries FrameTimes
        {
            // Relies on fileHeaders being sorted so that slices of one frame are adjacent. A new
            // frame starts whenever FrameStart changes. Starts of 0,0,0,60,60,60 with 2 frames
            // give the starts 0 and 60 ms.
            get
            {
                int frames = Dimensions.Frames;
                var starts = new double[frames];
                var ends = new double[frames];

                double lastFrame = Double.MinValue;
                int i = 0;

                foreach (var s in fileHeaders)
                {
                    // Frames beyond Dimensions.Frames are ignored. Unfilled entries stay at 0 when
                    // fewer distinct starts exist than frames.
                    if (s.FrameStart.Value != lastFrame && i < frames)
                    {
                        starts[i] = s.FrameStart.Convert(TimeUnit.Millisecond);
                        ends[i] = (s.FrameStart + s.FrameDuration).Convert(TimeUnit.Millisecond);
                        lastFrame = s.FrameStart.Value;
                        i++;
                    }
                }

                return new StartEndTimeSeries(starts, ends, TimeUnit.Millisecond);
            }
            set
            {
                // Missing starts or durations default to 0. Every plane of frame i receives the
                // same start and duration.
                var starts = value.StartTimes.GetValues(TimeUnit.Millisecond);
                var durations = value.Durations.GetValues(TimeUnit.Millisecond);

                // k walks fileHeaders frame-major, so frames*planes slices must exist.
                int k = 0;
                for (int i = 0; i < Dimensions.Frames; i++)
                {
                    double start = 0;
                    double duration = 0;
                    if (i < starts.Length) start = starts[i];
                    if (i < durations.Length) duration = durations[i];

                    TimeQuantity startTime = new TimeQuantity(start, TimeUnit.Millisecond);
                    TimeQuantity durTime = new TimeQuantity(duration, TimeUnit.Millisecond);

                    for (int j = 0; j < Dimensions.Planes; j++)
                    {
                        fileHeaders[k].FrameStart = startTime;
                        fileHeaders[k++].FrameDuration = durTime;
                    }
                }
            }
        }

        /// <summary>
        /// Sets or gets the Datatype of the dataset.
        /// In Dicom, this is determined by the PixelRepresentation-, BitsAllocated-
        /// and HighBit-tags. In the case of a signed integer, the RescaleSlope and
        /// RescaleIntercept values are checked for non-0/1-values.
        /// </summary>
        public override DataType Datatype
        {
            get
            {
                return DicomUtils.DicomToDataType(BaseDataSet);
            }
            set
            {
                DicomUtils.SetDataType(BaseDataSet, value);
            }
        }

        /// <summary>
        /// Sets or gets the dimensions of the image (number of voxels in each direction).
        /// For gated studies the TimeSlots are also taken into account.
        /// </summary>
        public override Dimensions Dimensions
        {
            get
            {
                ushort cols = BaseDataSet.GetUInt16(DicomTags.Columns, 0);
                ushort rows = BaseDataSet.GetUInt16(DicomTags.Rows, 0);
                // A missing tag yields 1 for frames, planes, gates and slots, and 0 for columns
                // and rows.
                ushort frames = BaseDataSet.GetUInt16(DicomTags.NumberOfTimeSlices, 1);
                ushort planes = BaseDataSet.GetUInt16(DicomTags.NumberOfSlices, 1);
                ushort gates = BaseDataSet.GetUInt16(DicomTags.NumberOfTimeSlots, 1);
                ushort slots = BaseDataSet.GetUInt16(DicomTags.NumberOfRRIntervals, 1);

                // Heart-Gated Acquisition combines cardiac gating and dynamic frames so values
                // given in tags 'Number of Time Slots / Number of RR Intervals' can be exchanged
                // between different firmware/software versions. To solve this problem we only 
                // need to count the frames we can find in self-defined tag 'NumberOfTimeSlices'.
                if (frames < 2)
                    frames = (ushort)(gates * slots);

                // A CT series without frame tags is split by time instead. Planes are the slices
                // sharing the first slice's start time. For example, 300 slices with 100 at the
                // first start give 100 planes and 3 frames. This requires at least one slice.
                if (frames < 2 && Modality == ImageModality.ComputedTomography)
                {
                    planes = 0;
                    var lastFrame = fileHeaders[0].FrameStart.Value;
                    foreach (DicomSliceHeader h in fileHeaders)
                    {
                        if ((double)(Quantity)h.FrameStart == lastFrame)
                            planes++;
                    }

                    frames = (ushort)(fileHeaders.Count / (int)planes);
                }

                Dimensions tmp = new Dimensions(cols, rows, planes, frames);
                // The raw counts are passed with the slice list for final adjustment.
                return DicomUtils.CalculateDicomDimensions(tmp, fileHeaders);
            }
            set
            {
                BaseDataSet.GetUS(DicomTags.Columns).SetValue((ushort)value.Columns);
                BaseDataSet.GetUS(DicomTags.Rows).SetValue((ushort)value.Rows);
                BaseDataSet.GetUS(DicomTags.NumberOfSlices).SetValue((ushort)value.Planes);
                BaseDataSet.GetUS(DicomTags.NumberOfTimeSlices).SetValue((ushort)value.Frames);
                // NumberOfFrames is only updated when it already exists. It is never added here.
                if (BaseDataSet.Contains(DicomTags.NumberOfFrames))
                {
                    BaseDataSet.GetIS(DicomTags.NumberOfFrames).SetInt32(value.Frames);
                }
            }
        }

        /// <summary>
        /// Gets or sets the origo of the image, i.e. the 3D position of the first cell
        /// (index 0,0,0) in mm.
        /// </summary>
        /// <remarks>
        /// Set the origin before loading slices to get the correct origo for multi-file
        /// files since this is required in the sorting phase (which occurs during load) to
        /// determine frame heights and correct slice placement (eg. foot first / head first).
        /// </remarks>
        public override Point Origin
        {
            get
            {
                // Returns the position of the first sorted slice. With no slices, the index throws
                // and the base class value is used instead.
                try
                {
                    return fileHeaders[0].SlicePosition; 
                }
                catch
                {
                    return base.Origin;
                }
            }
            set
            {
                // ImagePositionPatient is written on the base dataset only. Slices keep their own
                // positions.
                BaseDataSet.GetDS(DicomTags.ImagePositionPatient).SetDoubles((double[])(Vector)value);
            }
        }

        /// <summary>
        /// Sets or gets the voxel dimensions.
        /// </summary>
        public override Voxel VoxelSize
        {
            get
            {
                // PixelSpacing holds the row spacing (Y) first and the column spacing (X) second,
                // which is why the indices are swapped below.
                float[] size = BaseDataSet.GetDS(DicomTags.PixelSpacing).GetFloats();
                var z = BaseDataSet.GetFloat(DicomTags.SliceThickness, 1);

                // Dicom does not always save correct protocol/used value of thickness tag when spiral is used.
                // We read both single slice thickness and the necessary distance between the first and last
                // slice for whole body scans, length / #slices is calculated and used as slice thickness.

                if (Dimensions.Planes > 1 && fileHeaders.Count > 1)
                {
                    try
                    {
                        // Replaces SliceThickness with the mean spacing between the first slice
                        // and the last plane. With 5 planes at z 0 and 10, the thickness is 10/4 =
                        // 2.5. On any error the tag value is kept.
                        int s = Dimensions.Planes - 1;
                        z = Convert.ToSingle(Math.Abs(fileHeaders[s].GetZPosition(this) - fileHeaders[0].GetZPosition(this)) / s);
                    }
                    catch
                    {
                    }
                }

                // Values are ordered X, Y, Z: the column spacing, the row spacing, then the
                // derived thickness.
                return new Voxel(size[1], size[0], z);
            }
            set
            {
                // Written back in DICOM order, Y then X, matching the getter.
                BaseDataSet.GetDS(DicomTags.PixelSpacing).SetDoubles(new double[] { value.SizeY, value.SizeX });
                BaseDataSet.GetDS(DicomTags.SliceThickness).SetDouble(value.SizeZ);
            }
        }

        /// <summary>
        /// Sets or gets the starting time of the dose administration.
        /// </summary>
        public override DateTime DoseStartTime
        {
            get
            {
                // The combined date-time is preferred. Only if it is absent is the time-only tag
                // used.
                DateTime dt = DateFromSequence(DicomTags.RadiopharmaceuticalInformationSequence,
                    DicomTags.RadiopharmaceuticalStartDateTime, DefaultTime);

                if (dt == DefaultTime)
                {
                    dt = DateFromSequence(DicomTags.RadiopharmaceuticalInformationSequence,
                    DicomTags.RadiopharmaceuticalStartTime, DefaultTime);
                }

                return dt;
            }
            set
            {
                // Both the time and the date-time forms are written, so either lookup in the
                // getter finds the value.
                TimeToSequence(DicomTags.RadiopharmaceuticalInformationSequence,
                    DicomTags.RadiopharmaceuticalStartTime, value);
                DateTimeToSequence(DicomTags.RadiopharmaceuticalInformationSequence,
                    DicomTags.RadiopharmaceuticalStartDateTime, value);
            }
        }

        /// <summary>
        /// Gets or sets a Vector representing the X direction of the matrix in space.
        /// </summary>
        public override Point XDirection
        {
            get
            {
                // ImageOrientationPatient holds six values: the X direction in 0-2 and the Y
                // direction in 3-5.
                double[] dirs = BaseDataSet.GetDS(DicomTags.ImageOrientationPatient).GetDoubles();
                return new Point(dirs[0], dirs[1], dirs[2]);
            }
            set
            {
                // A missing orientation is created as six zeros first, so that writing one half
                // leaves the other half zero.
                if (!BaseDataSet.Contains(DicomTags.ImageOrientationPatient))
                {
                    BaseDataSet.AddElement(DicomTags.ImageOrientationPatient);
                    BaseDataSet.GetDS(DicomTags.ImageOrientationPatient).SetDoubles(new double[6]);
                }

                var dcm = BaseDataSet.GetDS(DicomTags.ImageOrientationPatient);
                var dirs = dcm.GetDoubles();
                Array.Copy((double[])(Vector)value, dirs, 3);
                dcm.SetDoubles(dirs);
            }
        }

        /// <summary>
        /// Gets or sets a Vector representing the Y direction of the matrix in space.
        /// </summary>
        public override Point YDirection
        {
            get
            {
                double[] dirs = BaseDataSet.GetDS(DicomTags.ImageOrientationPatient).GetDoubles();
                return new Point(dirs[3], dirs[4], dirs[5]);
            }
            set
            {
                if (!BaseDataSet.Contains(DicomTags.ImageOrientationPatient))
                {
                    BaseDataSet.AddElement(DicomTags.ImageOrientationPatient);
                    BaseDataSet.GetDS(DicomTags.ImageOrientationPatient).SetDoubles(new double[6]);
                }

                var dcm = BaseDataSet.GetDS(DicomTags.ImageOrientationPatient);
                var dirs = dcm.GetDoubles();
                Array.Copy((double[])(Vector)value, 0, dirs, 3, 3);
                dcm.SetDoubles(dirs);
            }
        }

        /// <summary>
        /// Calculates and returns a Vecor representing the Zdirection of the 
        /// matrix in space.
        /// </summary>
        public override Point ZDirection
        {
            get
            {
                // Derived as X × Y. The setter ignores its value because Z always follows from the
                // other two directions.
                return Point.Cross((IPoint3Dd)XDirection, (IPoint3Dd)YDirection);
            }
            set { }
        }

        /// <summary>
        /// Sets or gets the name of the Institution/Organization/Hospital where
        /// the image was aquired.
        /// </summary>
        public override string Facility
        {
            get
            {
                return BaseDataSet.GetString(DicomTags.InstitutionName, String.Empty);
            }
            set
            {
                AddLongString(DicomTags.InstitutionName, value);
            }
        }

        /// <summary>
        /// Sets or gets the datatype x unit used in the image, i.e. Bq/ml, 1/cm, counts etc.
        /// </summary>
        public override DataUnit Dataunit
        {
            get
            {
                return DataUnit.Parse(BaseDataSet.GetString(DicomTags.Units, String.Empty));
            }
            set
            {
                AddCodeString(DicomTags.Units, DataUnitToDicom(value));
            }
        }

        private static String DataUnitToDicom(DataUnit d)
        {
            // Bq/ml is written as the DICOM code "BQML". Other units use their own unit string.
            if (d.Equals(DataUnit.BecquerelsPerMillilitre))
                return "BQML";
            return d.UnitString;
        }

        /// <summary>
        /// Sets or gets the quantity of the Radiopharmaceutical injected.
        /// </summary>
        public override DataQuantity InjectedDose
        {
            get
            {
                // RadionuclideTotalDose is read as MBq. Only if it is zero or missing are
                // DoseValue and DoseUnits used, with the unit parsed from the text.
                double dose = DoubleFromSequence(DicomTags.RadiopharmaceuticalInformationSequence,
                    DicomTags.RadionuclideTotalDose, 0.0);
                DataUnit doseUnit = DataUnit.MegaBecquerel;
                if (dose == 0.0)
                {
                    dose = DoubleFromSequence(DicomTags.RadiopharmaceuticalInformationSequence,
                        DicomTags.DoseValue, 0.0);

                    DataUnit tmp = DataUnit.Parse(StringFromSequence(
                        DicomTags.RadiopharmaceuticalInformationSequence,
                        DicomTags.DoseUnits, String.Empty));
                    doseUnit = tmp;
                }

                return new DataQuantity(dose, doseUnit);
            }
            set
            {
                // The total dose is written only for units convertible to MBq. DoseValue and
                // DoseUnits are always written in the caller's unit.
                if (DataUnit.AreConvertible(value.Unit, DataUnit.MegaBecquerel))
                {
                    DecimalToSequence(DicomTags.RadiopharmaceuticalInformationSequence,
                        DicomTags.RadionuclideTotalDose, value.Convert(DataUnit.MegaBecquerel));
                }
                AddDecimal(DicomTags.DoseValue, value.Value);
                AddCodeString(DicomTags.DoseUnits, value.Unit.UnitString);
            }
        }

        /// <summary>
        /// Gets or sets a property indicating the type of scan the image originates from.
        /// Reads the dicom tag SeriesType to determine Static/Dynamic-type images.
        /// </summary>
        public override AcquisitionType AcquisitionType
        {
            get
            {
                // SeriesType has two values, which are joined before matching. "DYNAMIC" and
                // "GATED" in either value both count as dynamic.
                var seriesType = BaseDataSet.GetStringArray(DicomTags.SeriesType, new string[] { String.Empty, String.Empty });

                string st = String.Concat(seriesType);

                if (st != null)
                {
                    st = st.Trim().ToUpperInvariant();
                    if (st.Contains("DYNAMIC") || st.Contains("GATED"))
                        return ValleVik.Image.AcquisitionType.Dynamic;
                }

                // MR and CT series with more than one frame count as dynamic even without a
                // SeriesType tag.
                if (Dimensions.Frames > 1 && Modality == ImageModality.MagneticResonance)
                    return ValleVik.Image.AcquisitionType.Dynamic;

                // For CT, we can use iteration time and extrapolate
                if (Dimensions.Frames > 1 && Modality == ImageModality.ComputedTomography)
                    return ValleVik.Image.AcquisitionType.Dynamic;

                return ValleVik.Image.AcquisitionType.Static;
            }
            set
            {
                DcmCodeString cs = BaseDataSet.GetCS(DicomTags.SeriesType);
                var values = cs.GetValues();
                // When fewer than two values exist, the second defaults to "IMAGE". Otherwise the
                // existing second value is kept and only the first is replaced.
                if (values.Length < 2)
                {
                    values = new string[2];
                    values[1] = "IMAGE";
                }

                if (value == ValleVik.Image.AcquisitionType.Dynamic)
                {
                    values[0] = "DYNAMIC";
                }
                else
                {
                    values[0] = "STATIC";
                }

                cs.SetValues(values);
            }
        }

        public override string StudyDescription
        {
            get
            {
                return BaseDataSet.GetString(DicomTags.StudyDescription, String.Empty);
            }
            set
            {
                AddLongString(DicomTags.StudyDescription, value);
            }
        }

        public override Isotope Isotope
        {
            get
            {
                string id = Radiopharma;

                // For an unrecognised radiopharmaceutical, an isotope is built from the stored
                // half-life in seconds, which is 0 if absent.
                Isotope iso = Isotope.Parse(id);
                if (iso == Isotope.Unknown)
                {
                    double hl = DoubleFromSequence(DicomTags.RadiopharmaceuticalInformationSequence,
                        DicomTags.RadionuclideHalfLife, 0.0);
                    iso = new Isotope(id, new TimeQuantity(hl, TimeUnit.Second), 1.0);
                }

                return iso;
            }
            set
            {
            }
        }

        /// <summary>
        /// Sets of gets the ScanMode, i.e. type of scan used.
        /// </summary>
        public override ImageModality Modality
        {
            get
            {
                string dcmModality = BaseDataSet.GetString(DicomTags.Modality, String.Empty).ToUpperInvariant();
                if (dcmModality == String.Empty) return ImageModality.Unknown;

                // Substring checks are applied in this order, so a value containing both "PT" and
                // "CT" maps to PET.
                if (dcmModality.Contains("PT")) return ImageModality.PositronEmissionTomography;
                if (dcmModality.Contains("CT")) return ImageModality.ComputedTomography;
                if (dcmModality.Contains("MR")) return ImageModality.MagneticResonance;
                if (dcmModality.Contains("NM")) return ImageModality.NuclearMedicine;

                return ImageModality.Other;
            }
            set
            {
                if (!BaseDataSet.Contains(DicomTags.Modality)) BaseDataSet.AddElement(DicomTags.Modality);
                string dcmModality;
                switch (value)
                {
                    case ImageModality.ComputedTomography:
                        dcmModality = "CT";
                        break;
                    case ImageModality.PositronEmissionTomography:
                        dcmModality = "PT";
                        break;
                    case ImageModality.MagneticResonance:
                        dcmModality = "MR";
                        break;
                    case ImageModality.NuclearMedicine:
                        dcmModality = "NM";
                        break;
                    case ImageModality.Other:
                        dcmModality = "OT";
                        break;
                    // Unknown and unlisted modalities are written as an empty string.
                    default:
                        dcmModality = String.Empty;
                        break;
                }

                BaseDataSet.GetCS(DicomTags.Modality).SetValue(dcmModality);
            }
        }

        /// <summary>
        /// Gets or sets the id-string of the Radiopharmaceutical.
        /// </summary>
        public override string Radiopharma
        {
            get
            {
                return StringFromSequence(DicomTags.RadiopharmaceuticalInformationSequence, DicomTags.Radiopharmaceutical, String.Empty);
            }
            set
            {
                LStringToSequence(DicomTags.RadiopharmaceuticalInformationSequence, DicomTags.Radiopharmaceutical, value);
            }
        }

        public override string SystemDescription
        {
            get
            {
                return BaseDataSet.GetString(DicomTags.StationName, String.Empty);
            }
            set
            {
                AddShortString(DicomTags.StationName, value);
            }
        }

        /// <summary>
        /// Gets or sets information related to the Patient.
        /// </summary>
        public override PersonInfo PatientInfo
        {
            get
            {
                var pi = new PersonInfo();
                pi.Name = DicomUtils.CreatePersonName(BaseDataSet.GetString(DicomTags.PatientsName, String.Empty));
                pi.Birthday = BaseDataSet.GetDateTime(DicomTags.PatientsBirthDate, DefaultTime);
                pi.Description = BaseDataSet.GetString(DicomTags.PatientComments, String.Empty);
                pi.Height = BaseDataSet.GetFloat(DicomTags.PatientsSize, 0);
                pi.Weight = BaseDataSet.GetFloat(DicomTags.PatientsWeight, 0);
                String s = BaseDataSet.GetString(DicomTags.PatientsSex, String.Empty);
                // "M" is checked before "F". Any other value, including "O", reads back as
                // Unknown.
                if (s.Contains("M")) pi.Sex = Sex.Male;
                else if (s.Contains("F")) pi.Sex = Sex.Female;
                else pi.Sex = Sex.Unknown;
                pi.Id = BaseDataSet.GetString(DicomTags.PatientID, String.Empty);
                pi.SecondaryId = BaseDataSet.GetString(DicomTags.AccessionNumber, String.Empty);

                return pi;
            }
            set
            {
                AddPersonName(DicomTags.PatientsName, value.Name);
                AddDate(DicomTags.PatientsBirthDate, value.Birthday);
                AddDecimal(DicomTags.PatientsSize, value.Height);
                AddDecimal(DicomTags.PatientsWeight, value.Weight);
                AddLongText(DicomTags.PatientComments, value.Description);
                AddLongString(DicomTags.PatientID, value.Id);
                AddShortString(DicomTags.AccessionNumber, value.SecondaryId);
                switch (value.Sex)
                {
                    case Sex.Male:
                        AddCodeString(DicomTags.PatientsSex, "M");
                        break;
                    case Sex.Female:
                        AddCodeString(DicomTags.PatientsSex, "F");
                        break;
                    default:
                        // Every value other than male or female is stored as "O".
                        AddCodeString(DicomTags.PatientsSex, "O");
                        break;
                }
            }
        }

        public override PersonName Operator
        {
            get
            {
                return DicomUtils.CreatePersonName(BaseDataSet.GetString(DicomTags.OperatorsName, String.Empty));
            }
            set
            {
                AddPersonName(DicomTags.OperatorsName, value);
            }
        }

        public override PersonName Physician
        {
            get
            {
                return DicomUtils.CreatePersonName(BaseDataSet.GetString(DicomTags.PerformingPhysiciansName, String.Empty));
            }
            set
            {
                AddPersonName(DicomTags.PerformingPhysiciansName, value);
            }
        }

        public override DateTime ScanStartTime
        {
            get
            {
                // Date and time live in separate tags and are recombined. If a tag is missing, its
                // part comes from DefaultTime.
                var d = BaseDataSet.GetDateTime(DicomTags.AcquisitionDate, DefaultTime).Date;
                var t = BaseDataSet.GetDateTime(DicomTags.AcquisitionTime, DefaultTime).TimeOfDay;

                return d + t;
            }
            set
            {
                // The date tag receives only the date part. The time tag receives the full value,
                // from which only the time is read back.
                AddDate(DicomTags.AcquisitionDate, value.Date);
                AddTime(DicomTags.AcquisitionTime, value);
            }
        }

        public override DateTime StudyStartTime
        {
            get
            {
                var d = BaseDataSet.GetDateTime(DicomTags.StudyDate, DefaultTime).Date;
                var t = BaseDataSet.GetDateTime(DicomTags.StudyTime, DefaultTime).TimeOfDay;

                return d + t;
            }
            set
            {
                AddDate(DicomTags.StudyDate, value.Date);
                AddTime(DicomTags.StudyTime, value);
            }
        }

        #endregion

        #region IEnumerable<DicomSliceHeader> members

        /// <summary>
        /// Enumerates the slices in their current sorted order.
        /// </summary>
        public IEnumerator<DicomSliceHeader> GetEnumerator()
        {
            foreach (ITreeNode n in this.fileHeaders)
            {
                yield return n as DicomSliceHeader;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
