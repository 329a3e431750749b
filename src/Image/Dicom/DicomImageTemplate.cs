/*
 * Builds the DICOM attributes of one image from an ImageHeader, holding each attribute as a public
 * field marked with its tag, and CreateDataSet turns those fields into a DcmDataset. The
 * parameterless constructor sets fixed defaults, and the header constructor chains to it before
 * filling in patient, study, series, geometry and pixel-format values. UIDs form a chain: the
 * study UID comes from a per-instance base UID plus a hash, the series UID from the study UID, the
 * SOP instance UID from the series UID, and the frame of reference reuses the series UID. Neither
 * constructor sets PixelData.
 */
using System;
using System.Globalization;

using mDcm.Data;

namespace ValleVik.Image.Dicom
{
  class DicomImageTemplate
  {
    public DicomImageTemplate()
    {
      PositionReferenceIndicator.SetValue("orbital meatal line");
      SamplesPerPixel.SetValue((int)1);
      PhotometricInterpretation.SetValue("MONOCHROME2");
      // Ticks are positive, so the remainder lies in 0 to int.MaxValue - 1 and always fits the int
      // cast.
      SeriesNumber.SetInt32((int)(DateTime.Now.Ticks % int.MaxValue));
      InstanceNumber.SetInt32((int)0);
    }

    /// <summary>
    /// The order of steps matters, because later UIDs are read back from fields set earlier: series
    /// needs study, and both frame of reference and SOP instance need series.
    /// </summary>
    public DicomImageTemplate(ImageHeader h)
        : this()
    {
      PatientsName.SetValue((string)h.PatientInfo.Name);
      PatientID.SetValue(h.PatientInfo.Id);
      PatientsBirthDate.SetDateTime(h.PatientInfo.Birthday);
      PatientsSex.SetValue("" + h.PatientInfo.Sex);

      int PatID = h.PatientInfo.Id.GetHashCode();
      // XOR of the two hash codes, made positive and reduced to 0..65534. For example, an XOR of
      // -70000 gives 70000, and 70000 % 65535 = 4465. The same number becomes StudyID further
      // down.
      int hash = Math.Abs(PatID ^ h.StudyStartTime.GetHashCode()) % 65535;

      // baseUid is assigned by its field initializer, so it is ready here, and each template gets
      // its own base.
      StudyInstanceUID.SetUID(DicomUID.Generate(baseUid, hash));
      StudyDate.SetDateTime(h.StudyStartTime);
      StudyTime.SetDateTime(h.StudyStartTime);
      ReferringPhysiciansName.SetValue(h.Physician.FullName);

      StudyID.SetValue("" + hash);

      AccessionNumber.SetValue(h.PatientInfo.SecondaryId);
      Modality.SetValue("" + h.Modality);
      // The series UID extends the study UID, and the frame of reference below is the same UID, so
      // every image from this template shares one frame.
      SeriesInstanceUID.SetUID(DicomUID.Generate(StudyInstanceUID.GetUID(), 0));
      Manufacturer.SetValue(h.SystemDescription);
      FrameOfReferenceUID.SetUID(SeriesInstanceUID.GetUID());

      ContentDate.SetDateTime(h.StudyStartTime);
      ContentTime.SetDateTime(h.StudyStartTime);

      // DICOM lists pixel spacing as row spacing and then column spacing, so the Y size comes
      // first.
      PixelSpacing.SetDoubles(new double[] { h.VoxelSize.SizeY, h.VoxelSize.SizeX });

      // The six slots hold row direction cosines in 0..2 and column direction cosines in 3..5, the
      // layout ImageOrientationPatient expects.
      var rot = new double[6];
      Array.Copy((double[])h.XDirection, rot, 3);
      Array.Copy((double[])h.YDirection, 0, rot, 3, 3);
      ImageOrientationPatient.SetDoubles(rot);
      ImagePositionPatient.SetDoubles((double[])h.Origin);

      SliceThickness.SetDouble(h.VoxelSize.SizeZ);

      // In an unchecked context the ushort cast keeps only the low 16 bits, so dimensions must lie
      // in 0..65535.
      Rows.SetValue((ushort)h.Dimensions.Rows);
      Columns.SetValue((ushort)h.Dimensions.Columns);

      // Stored bits equal allocated bits and the high bit is the top one, so 16 bits gives HighBit
      // 15. Bits must be at least 1, or the subtraction wraps.
      ushort Bits = h.Datatype.Encoding.BitsPerValue;
      BitsAllocated.SetValue(Bits);
      BitsStored.SetValue(Bits);
      HighBit.SetValue((ushort)(Bits - 1));

      // Under DICOM, 1 marks two's-complement signed samples and 0 marks unsigned ones.
      PixelRepresentation.SetValue((ushort)(h.Datatype.Encoding.IsSignedType ? 1 : 0));

      SOPInstanceUID.SetUID(DicomUID.Generate(SeriesInstanceUID.GetUID(), 0));
      // The SOP class is fixed to PET image storage whatever Modality holds.
      SOPClassUID.SetUID(DicomUID.PositronEmissionTomographyImageStorage);
    }

    /// <summary>
    /// Hands this object to SaveDicomFields on a new dataset. Because the method is virtual,
    /// derived templates can add elements after the fields are saved.
    /// </summary>
    public virtual DcmDataset CreateDataSet()
    {
      DcmDataset ds = new DcmDataset();
      ds.SaveDicomFields(this);
      return ds;
    }

    /// <summary>
    /// Builds a sequence under the given tag holding one item: empty CodeValue and CodeMeaning
    /// elements plus a CodingSchemeDesignator already filled in.
    /// </summary>
    protected static DcmItemSequence CreateCodeSequence(DicomTag tag)
    {
      DcmDataset ds = new DcmDataset();
      ds.AddItem(new DcmShortString(DicomTags.CodeValue));
      ds.AddItem(new DcmShortString(DicomTags.CodeMeaning));
      DcmShortString csdv = new DcmShortString(DicomTags.CodingSchemeDesignator);
      csdv.SetValue("99SDM");
      ds.AddItem(csdv);

      DcmItemSequence seq = new DcmItemSequence(tag);
      seq.AddSequenceItem(ds);
      return seq;
    }

    private DicomUID baseUid = DicomUID.Generate();

    [DicomField(0x00100010u)]
    public DcmPersonName PatientsName = new DcmPersonName(DicomTags.PatientsName);
    [DicomField(0x00100020u)]
    public DcmLongString PatientID = new DcmLongString(DicomTags.PatientID);
    [DicomField(0x00100030u)]
    public DcmDate PatientsBirthDate = new DcmDate(DicomTags.PatientsBirthDate);
    [DicomField(0x00100040u)]
    public DcmCodeString PatientsSex = new DcmCodeString(DicomTags.PatientsSex);

    [DicomField(0x0020000Du)]
    public DcmUniqueIdentifier StudyInstanceUID = new DcmUniqueIdentifier(DicomTags.StudyInstanceUID);
    [DicomField(0x00080020u)]
    public DcmDate StudyDate = new DcmDate(DicomTags.StudyDate);
    [DicomField(0x00080030u)]
    public DcmTime StudyTime = new DcmTime(DicomTags.StudyTime);
    [DicomField(0x00080090u)]
    public DcmPersonName ReferringPhysiciansName = new DcmPersonName(DicomTags.ReferringPhysiciansName);
    [DicomField(0x00200010u)]
    public DcmShortString StudyID = new DcmShortString(DicomTags.StudyID);
    [DicomField(0x00080050u)]
    public DcmShortString AccessionNumber = new DcmShortString(DicomTags.AccessionNumber);

    [DicomField(0x00080060u)]
    public DcmCodeString Modality = new DcmCodeString(DicomTags.Modality);
    [DicomField(0x0020000Eu)]
    public DcmUniqueIdentifier SeriesInstanceUID = new DcmUniqueIdentifier(DicomTags.SeriesInstanceUID);
    [DicomField(0x00200011u)]
    public DcmIntegerString SeriesNumber = new DcmIntegerString(DicomTags.SeriesNumber);
    [DicomField(0x00080070u)]
    public DcmLongString Manufacturer = new DcmLongString(DicomTags.Manufacturer);

    [DicomField(0x00200052u)]
    public DcmUniqueIdentifier FrameOfReferenceUID = new DcmUniqueIdentifier(DicomTags.FrameOfReferenceUID);
    [DicomField(0x00201040u)]
    public DcmLongString PositionReferenceIndicator = new DcmLongString(DicomTags.PositionReferenceIndicator);

    [DicomField(0x00200013u)]
    public DcmIntegerString InstanceNumber = new DcmIntegerString(DicomTags.InstanceNumber);

    [DicomField(0x00080023u)]
    public DcmDate ContentDate = new DcmDate(DicomTags.ContentDate);
    [DicomField(0x00080033u)]
    public DcmTime ContentTime = new DcmTime(DicomTags.ContentTime);

    [DicomField(0x00280030u)]
    public DcmDecimalString PixelSpacing = new DcmDecimalString(DicomTags.PixelSpacing);
    [DicomField(0x00200037u)]
    public DcmDecimalString ImageOrientationPatient = new DcmDecimalString(DicomTags.ImageOrientationPatient);
    [DicomField(0x00200032u)]
    public DcmDecimalString ImagePositionPatient = new DcmDecimalString(DicomTags.ImagePositionPatient);
    [DicomField(0x00180050u)]
    public DcmDecimalString SliceThickness = new DcmDecimalString(DicomTags.SliceThickness);

    [DicomField(0x00280002u)]
    public DcmUnsignedShort SamplesPerPixel = new DcmUnsignedShort(DicomTags.SamplesPerPixel);
    [DicomField(0x00280004u)]
    public DcmCodeString PhotometricInterpretation = new DcmCodeString(DicomTags.PhotometricInterpretation);
    [DicomField(0x00280010u)]
    public DcmUnsignedShort Rows = new DcmUnsignedShort(DicomTags.Rows);
    [DicomField(0x00280011u)]
    public DcmUnsignedShort Columns = new DcmUnsignedShort(DicomTags.Columns);

    [DicomField(0x00280100u)]
    public DcmUnsignedShort BitsAllocated = new DcmUnsignedShort(DicomTags.BitsAllocated);
    [DicomField(0x00280101u)]
    public DcmUnsignedShort BitsStored = new DcmUnsignedShort(DicomTags.BitsStored);
    [DicomField(0x00280102u)]
    public DcmUnsignedShort HighBit = new DcmUnsignedShort(DicomTags.HighBit);
    [DicomField(0x00280103u)]
    public DcmUnsignedShort PixelRepresentation = new DcmUnsignedShort(DicomTags.PixelRepresentation);

    /// <summary>
    /// Declared as DcmItem but created as an OtherWord element, and left empty by both
    /// constructors.
    /// </summary>
    [DicomField(0x7FE00010u)]
    public DcmItem PixelData = new DcmOtherWord(DicomTags.PixelData);

    [DicomField(0x00080016u)]
    public DcmUniqueIdentifier SOPClassUID = new DcmUniqueIdentifier(DicomTags.SOPClassUID);
    [DicomField(0x00080018u)]
    public DcmUniqueIdentifier SOPInstanceUID = new DcmUniqueIdentifier(DicomTags.SOPInstanceUID);

    /// <summary>
    /// Invariant culture, so derived classes can format numbers the same way whatever the current
    /// culture is.
    /// </summary>
    protected static readonly IFormatProvider Format = CultureInfo.InvariantCulture;
  }
}
