/*
 * Adds the PET elements to a DICOM image template, taking image counts, series type and the
 * isotope half-life from an image header and filling the scaling and timing elements with fixed
 * values.
 */
using System;

using mDcm.Data;
using ValleVik.Common;

namespace ValleVik.Image.Dicom
{
  /// <summary>
  /// The PET image attributes added to the image template: image counts, series type, per-slice
  /// index, scaling and timing, and the radiopharmaceutical information with the isotope's
  /// half-life, which the header keeps nowhere else.
  /// </summary>
  class PETTemplate : DicomImageTemplate
  {
    public PETTemplate(ImageHeader h)
        : base(h)
    {
      // The casts to ushort keep only 16 bits, so plane or frame counts above 65535 would be
      // stored wrapped in the default unchecked context.
      NumberOfSlices.SetValue((ushort)h.Dimensions.Planes);
      NumberOfTimeSlices.SetValue((ushort)h.Dimensions.Frames);
      // Only a Dynamic acquisition is written as DYNAMIC; every other acquisition type becomes
      // STATIC.
      SeriesType.SetValues(new string[] { h.AcquisitionType == AcquisitionType.Dynamic ? "DYNAMIC" : "STATIC", "IMAGE" });
      ImageIndex.SetValue((ushort)1);
      // Slope 1 and intercept 0 describe identity scaling, and frame reference time and duration
      // are set to zero here rather than taken from the header.
      RescaleSlope.SetDouble(1);
      RescaleIntercept.SetDouble(0);
      FrameReferenceTime.SetDouble(0);
      ActualFrameDuration.SetInt32(0);

      // The half-life is converted to seconds and written as decimal text with the inherited
      // Format into a dataset of its own. That dataset, together with a code sequence, becomes one
      // item of the radiopharmaceutical sequence.
      DcmDataset rp = new DcmDataset();
      DcmDecimalString halfLife = new DcmDecimalString(DicomTags.RadionuclideHalfLife);
      halfLife.SetValueString(h.Isotope.HalfLife.Convert(TimeUnit.Second).ToString(Format));
      rp.AddItem(halfLife);
      rp.AddItem(CreateCodeSequence(DicomTags.RadionuclideCodeSequence));
      RadiopharmaceuticalInformationSequence.AddSequenceItem(rp);
    }

    /// <summary>
    /// Field initialisers run before the constructor body, so every element below already exists
    /// when the constructor sets it.
    /// </summary>
    [DicomField(0x00540081u)]
    public DcmUnsignedShort NumberOfSlices = new DcmUnsignedShort(DicomTags.NumberOfSlices);
    [DicomField(0x00540101u)]
    public DcmUnsignedShort NumberOfTimeSlices = new DcmUnsignedShort(DicomTags.NumberOfTimeSlices);
    [DicomField(0x00541000u)]
    public DcmCodeString SeriesType = new DcmCodeString(DicomTags.SeriesType);
    [DicomField(0x00541330u)]
    public DcmUnsignedShort ImageIndex = new DcmUnsignedShort(DicomTags.ImageIndex);

    [DicomField(0x00281053u)]
    public DcmDecimalString RescaleSlope = new DcmDecimalString(DicomTags.RescaleSlope);
    [DicomField(0x00281052u)]
    public DcmDecimalString RescaleIntercept = new DcmDecimalString(DicomTags.RescaleIntercept);

    [DicomField(0x00541300u)]
    public DcmDecimalString FrameReferenceTime = new DcmDecimalString(DicomTags.FrameReferenceTime);
    [DicomField(0x00181242u)]
    public DcmIntegerString ActualFrameDuration = new DcmIntegerString(DicomTags.ActualFrameDuration);

    [DicomField(0x00540016u)]
    public DcmItemSequence RadiopharmaceuticalInformationSequence = new DcmItemSequence(DicomTags.RadiopharmaceuticalInformationSequence);
    [DicomField(0x00540410u)]
    public DcmItemSequence PatientOrientationCodeSequence = CreateCodeSequence(DicomTags.PatientOrientationCodeSequence);
    [DicomField(0x00540414u)]
    public DcmItemSequence PatientGantryRelationshipCodeSequence = CreateCodeSequence(DicomTags.PatientGantryRelationshipCodeSequence);
  }
}
