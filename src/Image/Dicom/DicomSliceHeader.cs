/*
 * Holds one slice's metadata (file, pixel offset, frame timing, position, rescaling and two
 * indices) and writes that slice as a single-frame DICOM file. It is built either from a dataset
 * read from disk, or from an in-memory image header plus a plane and frame number before writing.
 * DicomFile calls WriteToFile for every slice header of a series and then ClearBuffers. It also
 * reads PixelDataStreamPosition, UnderlyingFile and SliceScaling back to locate and scale each
 * plane's pixels. Childs and Name show the slice as a node in a header tree.
 */
using System.IO;
using mDcm;
using mDcm.Data;
using ValleVik.Common;
using System;
using System.Collections.Generic;

namespace ValleVik.Image.Dicom
{
    public class DicomSliceHeader : ITreeNode
    {
        private FileInfo underlyingFile;
        private long dataPosition;
        private TimeQuantity frameStart;
        private TimeQuantity frameDuration;
        private int lowRR;

        private int imageIndex;
        private int jaltetorImageIndex;
        private ValleVik.Common.Point slicePosition;
        private Scaling scaling;

        /// <summary>
        /// Added to the stream position of the PixelData element to reach the first pixel byte:
        /// tag, VR, reserved bytes and length in explicit VR; tag and length in implicit VR.
        /// </summary>
        private const int PixelDataTagOffset = 12;  //offset of first dataaccess to the stream position of PixelData tag
        /// <summary>
        /// Explicit VR adds 4 bytes (VR plus reserved bytes) to the 8 bytes of tag and length,
        /// which gives 12.
        /// </summary>
        private const int ImplicitVRPixelDataTagOffset = 8;

        /// <summary>
        /// The file is set only after the dataset constructor runs, because that constructor does
        /// not set it.
        /// </summary>
        public DicomSliceHeader(DcmDataset ds, DicomHeader h, FileInfo f) : this(ds, h) { this.underlyingFile = f; }

        /// <summary>
        /// Creates a dicom slice header from an jaltetor image header.
        /// </summary>
        /// <param name="h"></param>
        /// <param name="zDir"></param>
        /// <param name="sliceThickness"></param>
        /// <param name="p"></param>
        /// <param name="f"></param>
        /// <param name="t"></param>
        public DicomSliceHeader(ImageHeader h, Point zDir, double sliceThickness, int p, int f, IStartEndTimeSeries t)
        {
            // Planes are numbered frame by frame: with 10 planes, frame 2 and plane 3 give 10*2+3
            // = 23; checked throws OverflowException instead of wrapping.
            jaltetorImageIndex = checked(h.Dimensions.Planes * f + p);
            if (DicomUtils.HasRightHandedCoordinates(h))
            {
                imageIndex = jaltetorImageIndex;
            }
            else
            { //DICOM would be left handed
                // The plane order within the frame is reversed: with 10 planes, frame 2 and plane
                // 3 give 20+10-3-1 = 26.
                imageIndex = checked(h.Dimensions.Planes * f + h.Dimensions.Planes - p - 1);
            }

            // Slice p lies p thicknesses from the origin along zDir, e.g. a thickness of 2 and p =
            // 3 give origin + 6*zDir.
            slicePosition = zDir * sliceThickness * p + h.Origin;

            double dur = 0;
            double start = 0;
            // Frames without a duration entry keep a start and duration of 0.
            if (t.Durations.Length > f)
            {
                dur = t.Durations.GetValues()[f];
                start = t.StartTimes.GetValues()[f];
            }

            frameDuration = new TimeQuantity(dur, t.Unit);
            frameStart = new TimeQuantity(start, t.Unit);
        }

        /// <summary>
        /// Creates a slice header for an existing Dicom slice.
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="h"></param>
        public DicomSliceHeader(DcmDataset ds, DicomHeader h)
        {
            dataPosition = ds.GetElement(DicomTags.PixelData).StreamPosition;
            // The element's stream position points at its tag, so the tag offset is added to reach
            // the first pixel byte; e.g. 1000 in explicit VR becomes 1012.
            dataPosition += ds.InternalTransferSyntax.IsExplicitVR ? PixelDataTagOffset : ImplicitVRPixelDataTagOffset;
            DcmDecimalString ds1 = ds.GetDS(DicomTags.FrameReferenceTime);
            if (ds1 != null)
            {
                frameStart = new TimeQuantity(ds1.GetDouble(), TimeUnit.Millisecond);
            }
            else
            {
                // Without FrameReferenceTime the start falls back to TriggerTime, then to
                // EchoTime, each taken only while the value so far is 0.
                frameStart = new TimeQuantity(ds.GetDouble(DicomTags.TriggerTime, 0), TimeUnit.Millisecond);
                if (frameStart.Value == 0)
                {
                    frameStart = new TimeQuantity(ds.GetDouble(DicomTags.EchoTime, 0), TimeUnit.Millisecond);
                }

                // For CT the last fallback is the acquisition time of day in seconds, so slices of
                // one acquisition order by clock time.
                if (frameStart.Value == 0 && h.Modality == ImageModality.ComputedTomography)
                {
                    //take time of day
                    frameStart = new TimeQuantity(ds.GetDateTime(DicomTags.AcquisitionTime, ImageHeader.DefaultTime).TimeOfDay.TotalSeconds, TimeUnit.Second);
                }
            }
            frameDuration = new TimeQuantity(ds.GetInt32(DicomTags.ActualFrameDuration, 0), TimeUnit.Millisecond);
            this.lowRR = ds.GetInt32(DicomTags.LowRRValue, 0);
            // Read indices are taken as they are and not reordered for handedness as in the other
            // constructor. They are 1-based and only sort the slices: once sorted, DicomHeader
            // sets each slice's index to its place in the series.
            imageIndex = ds.GetUInt16(DicomTags.ImageIndex, 0);
            jaltetorImageIndex = imageIndex;
            double[] pos = ds.GetDS(DicomTags.ImagePositionPatient).GetDoubles();
            slicePosition = new Point(pos);
            // With no rescale tags the defaults, slope 1 and intercept 0, leave pixel values
            // unchanged.
            double dslope = ds.GetDouble(DicomTags.RescaleSlope, 1);
            double dicpt = ds.GetDouble(DicomTags.RescaleIntercept, 0);
            scaling = new Scaling(dslope, dicpt);

        }

        #region write image
        /// <summary>
        /// These static buffers are shared by every slice header, and ClearBuffers releases them
        /// once a whole series is written.
        /// </summary>
        private static float[] floatBuffer;
        private static System.Array intBuffer;

        internal static void ClearBuffers() { floatBuffer = null; intBuffer = null; }

        public void WriteToFile(DicomHeader header, ValleVik.Image.Image img, System.IO.FileInfo f)
        {
            // A clone is edited so that the shared base dataset stays the same for the next slice.
            DcmDataset ds1 = header.BaseDataSet.Clone();
            this.underlyingFile = f;
            DcmPixelData px = new DcmPixelData(ds1);
            px.PixelDataElement = DcmElement.Create(DicomTags.PixelData, DicomVR.OW);
            px.ImageHeight = (ushort)(header.Dimensions.Rows);
            px.ImageWidth = (ushort)(header.Dimensions.Columns);
            px.NumberOfFrames = 1;
            px.SamplesPerPixel = 1;
            int n = header.Dimensions.PlaneSize;
            int m = checked(header.Datatype.Encoding.BytesPerValue * n);
            // The buffer starts as zeros of one plane's byte size, so a null image writes the
            // header with blank pixels.
            byte[] ba = new byte[m];
            if (img != null)
            { //null means just write header
                // The pixels are fetched with the 0-based image plane index, not the 1-based DICOM
                // index.
                ba = img.GetBytes(JaltetorSliceIndex);
                // The image's scaling for this plane also replaces the slice's own scaling, so the
                // rescale tags written below match.
                SliceScaling = img.GetScaling(JaltetorSliceIndex);
                px.RescaleSlope = SliceScaling.Slope;
                px.RescaleIntercept = SliceScaling.Intercept;
            }

            px.SetData(ba);
            px.UpdateDataset(ds1);

            // Frame times are written only if the base dataset already carries these tags.
            if (ds1.Contains(DicomTags.FrameReferenceTime))
            {
                ds1.GetDS(DicomTags.FrameReferenceTime).SetDouble(frameStart.Convert(TimeUnit.Millisecond));
            }
            if (ds1.Contains(DicomTags.ActualFrameDuration))
            {
                ds1.GetIS(DicomTags.ActualFrameDuration).SetInt32(checked((int)frameDuration.Convert(TimeUnit.Millisecond)));
            }
            // Instance number, image index and the generated SOP instance UID all use the 1-based
            // index, e.g. plane 0 becomes instance 1.
            ds1.GetIS(DicomTags.InstanceNumber).SetInt32(DcmSliceIndex);
            ds1.GetUS(DicomTags.ImageIndex).SetValue((ushort)(DcmSliceIndex));
            ds1.GetUI(DicomTags.SOPInstanceUID).SetUID(DicomUID.Generate(header.SeriesUid, DcmSliceIndex));
            ds1.GetDS(DicomTags.ImagePositionPatient).SetDoubles((double[])(Vector)SlicePosition);

            ds1.GetDS(DicomTags.RescaleSlope).SetDouble(SliceScaling.Slope);
            ds1.GetDS(DicomTags.RescaleIntercept).SetDouble(SliceScaling.Intercept);

            uint pixelLen = checked((uint)(header.Dimensions.PlaneSize * header.Datatype.Encoding.BytesPerValue));

            DicomFileFormat ff = new DicomFileFormat(ds1);
            // The stored pixel offset is Save's return value less the pixel byte count; a 256x256
            // plane of 2-byte values gives pixelLen 131072.
            dataPosition = ff.Save(f.FullName, DicomWriteOptions.Default) - pixelLen;
        }
        #endregion

        public FileInfo UnderlyingFile
        {
            get { return this.underlyingFile; }
            set { this.underlyingFile = value; }
        }

        public Scaling SliceScaling
        {
            get { return this.scaling; }
            set { this.scaling = value; }
        }

        public double GetZPosition(ImageHeader baseHeader)
        {
            // The offset from the header origin is projected onto the z direction: origin (0,0,0),
            // z (0,0,1) and position (5,5,12) give 12.
            return (Vector)(slicePosition - baseHeader.Origin) * (Vector)baseHeader.ZDirection;
        }

        public ValleVik.Common.Point SlicePosition
        {
            get
            {
                return this.slicePosition;
            }
        }

        public ValleVik.Common.TimeQuantity FrameStart
        {
            get
            {
                return this.frameStart;
            }
            set { frameStart = value; }
        }

        public ValleVik.Common.TimeQuantity FrameDuration
        {
            get
            {
                return this.frameDuration;
            }
            set { frameDuration = value; }
        }

        public int LowRR
        {
            get
            {
                return this.lowRR;
            }
            set { this.lowRR = value; }
        }

        /// <summary>
        /// DicomFile narrows this value to int with a checked cast when it reads plane data.
        /// </summary>
        public long PixelDataStreamPosition
        {
            get
            {
                return this.dataPosition;
            }
        }

        /// <summary>
        /// This is a 0-based plane index into the image; DcmSliceIndex is the 1-based DICOM index.
        /// </summary>
        public int JaltetorSliceIndex
        {
            get
            {
                return jaltetorImageIndex;
            }
        }

        /// <summary>
        /// Sets both indices to the slice's place in the sorted series, which is its plane in the image.
        /// </summary>
        internal void SetSliceIndex(int i)
        {
            // Both indices are set to the same value, so DcmSliceIndex becomes i + 1.
            imageIndex = jaltetorImageIndex = i;
        }

        public int DcmSliceIndex
        {
            get
            {
                return imageIndex + 1;
            }
        }

        public IList<ITreeNode> Childs
        {
            get
            {
                // A new list is built on every access, so changes to it have no effect on the
                // slice.
                IList<ITreeNode> ls = new List<ITreeNode>();
                ls.Add(new HeaderNode("Slice position", slicePosition));
                ls.Add(new HeaderNode("Image index", DcmSliceIndex));
                ls.Add(new HeaderNode("Frame start", FrameStart));
                ls.Add(new HeaderNode("Frame duration", FrameDuration));
                ls.Add(new HeaderNode("File", UnderlyingFile));
                return ls;
            }
        }

        public string Name
        {
            get
            {
                return "Slice " + DcmSliceIndex;
            }
        }

        /// <summary>
        /// The slice node has no value of its own: the getter always returns null and the setter
        /// ignores its input.
        /// </summary>
        public object Value
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
    }
}
