// Small working replacement of the outside DICOM library that the project calls (namespaces mDcm.*),
// written from its callers, with only the members they use.
namespace mDcm.Data
{
    /// <summary>The image pixel attributes of a dataset and its pixel data element.</summary>
    public class DcmPixelData
    {
        public DcmPixelData(DcmDataset dataset)
        {
            ImageWidth = dataset.GetUInt16(DicomTags.Columns, 0);
            ImageHeight = dataset.GetUInt16(DicomTags.Rows, 0);
            SamplesPerPixel = dataset.GetUInt16(DicomTags.SamplesPerPixel, 1);
            NumberOfFrames = dataset.GetInt32(DicomTags.NumberOfFrames, 1);
            RescaleSlope = dataset.GetDouble(DicomTags.RescaleSlope, 1);
            RescaleIntercept = dataset.GetDouble(DicomTags.RescaleIntercept, 0);
            PixelDataElement = dataset.GetElement(DicomTags.PixelData);
        }

        public DcmElement PixelDataElement { get; set; }

        public ushort ImageWidth { get; set; }

        public ushort ImageHeight { get; set; }

        public ushort SamplesPerPixel { get; set; }

        public int NumberOfFrames { get; set; }

        public double RescaleSlope { get; set; }

        public double RescaleIntercept { get; set; }

        /// <summary>Stores the pixel bytes, in the machine's (little endian) order, in the pixel data element.</summary>
        public void SetData(byte[] data)
        {
            if (PixelDataElement == null) PixelDataElement = DcmElement.Create(DicomTags.PixelData);
            PixelDataElement.SetBytes(data, null);
        }

        /// <summary>Writes the attributes and the pixel data element into the dataset. Number of Frames
        /// only when above 1 or already there.</summary>
        public void UpdateDataset(DcmDataset dataset)
        {
            AddUS(dataset, DicomTags.Columns, ImageWidth);
            AddUS(dataset, DicomTags.Rows, ImageHeight);
            AddUS(dataset, DicomTags.SamplesPerPixel, SamplesPerPixel);
            if (NumberOfFrames > 1 || dataset.Contains(DicomTags.NumberOfFrames))
            {
                DcmIntegerString frames = new DcmIntegerString(DicomTags.NumberOfFrames);
                frames.SetInt32(NumberOfFrames);
                dataset.AddItem(frames);
            }
            AddDS(dataset, DicomTags.RescaleSlope, RescaleSlope);
            AddDS(dataset, DicomTags.RescaleIntercept, RescaleIntercept);
            if (PixelDataElement != null) dataset.AddItem(PixelDataElement);
        }

        private static void AddUS(DcmDataset dataset, DicomTag tag, ushort v)
        {
            DcmUnsignedShort e = new DcmUnsignedShort(tag);
            e.SetValue(v);
            dataset.AddItem(e);
        }

        private static void AddDS(DcmDataset dataset, DicomTag tag, double v)
        {
            DcmDecimalString e = new DcmDecimalString(tag);
            e.SetDouble(v);
            dataset.AddItem(e);
        }
    }
}
