// Small working replacement of the outside DICOM library that the project calls (namespaces mDcm.*),
// written from its callers, with only the members they use.
using System;
using System.Collections.Generic;

namespace mDcm.Data
{
    /// <summary>A data element tag (group, element); equal, hashed and ordered by its value.</summary>
    [Serializable]
    public sealed class DicomTag : IComparable<DicomTag>, IEquatable<DicomTag>
    {
        private readonly uint card;

        public DicomTag(ushort group, ushort element) { card = ((uint)group << 16) | element; }

        public DicomTag(uint card) { this.card = card; }

        internal ushort Group { get { return (ushort)(card >> 16); } }

        internal ushort Element { get { return (ushort)card; } }

        /// <summary>Name and default VR from the dictionary; "Unknown" and UN for tags it lacks.</summary>
        public DcmDictionaryEntry Entry { get { return DicomTags.Lookup(this); } }

        public int CompareTo(DicomTag other) { return card.CompareTo(other.card); }

        public bool Equals(DicomTag other) { return !ReferenceEquals(other, null) && card == other.card; }

        public override bool Equals(object obj) { return Equals(obj as DicomTag); }

        public override int GetHashCode() { return (int)card; }

        public override string ToString() { return string.Format("({0:X4},{1:X4})", Group, Element); }
    }

    public sealed class DcmDictionaryEntry
    {
        internal DcmDictionaryEntry(string name, DicomVR vr) { Name = name; DefaultVR = vr; }

        public string Name { get; private set; }

        internal DicomVR DefaultVR { get; private set; }
    }

    /// <summary>The tags the project uses, with their names and VRs from DICOM PS3.6.</summary>
    public static class DicomTags
    {
        private static readonly Dictionary<DicomTag, DcmDictionaryEntry> entries = new Dictionary<DicomTag, DcmDictionaryEntry>();
        private static readonly DcmDictionaryEntry groupLength = new DcmDictionaryEntry("Group Length", DicomVR.UL);
        private static readonly DcmDictionaryEntry unknown = new DcmDictionaryEntry("Unknown", DicomVR.UN);

        private static DicomTag T(uint card, string vr, string name)
        {
            DicomTag tag = new DicomTag(card);
            entries[tag] = new DcmDictionaryEntry(name, DicomVR.Parse(vr));
            return tag;
        }

        internal static DcmDictionaryEntry Lookup(DicomTag tag)
        {
            DcmDictionaryEntry e;
            if (entries.TryGetValue(tag, out e)) return e;
            // Only the tags listed below are in this stub's dictionary, so any other tag gets
            // "Unknown" and UN. When such a tag is read in implicit VR, its bytes stay raw, or the
            // value is read as a sequence if its length is undefined. The real library's
            // dictionary covers the tags of the whole standard, so those tags get their real names
            // and VRs.
            return tag.Element == 0 ? groupLength : unknown;
        }

        internal static readonly DicomTag FileMetaInformationGroupLength = T(0x00020000, "UL", "File Meta Information Group Length");
        internal static readonly DicomTag FileMetaInformationVersion = T(0x00020001, "OB", "File Meta Information Version");
        internal static readonly DicomTag MediaStorageSOPClassUID = T(0x00020002, "UI", "Media Storage SOP Class UID");
        internal static readonly DicomTag MediaStorageSOPInstanceUID = T(0x00020003, "UI", "Media Storage SOP Instance UID");
        internal static readonly DicomTag TransferSyntaxUID = T(0x00020010, "UI", "Transfer Syntax UID");
        internal static readonly DicomTag ImplementationClassUID = T(0x00020012, "UI", "Implementation Class UID");
        internal static readonly DicomTag Item = T(0xFFFEE000, "UN", "Item");
        internal static readonly DicomTag ItemDelimitationItem = T(0xFFFEE00D, "UN", "Item Delimitation Item");
        internal static readonly DicomTag SequenceDelimitationItem = T(0xFFFEE0DD, "UN", "Sequence Delimitation Item");

        public static readonly DicomTag SpecificCharacterSet = T(0x00080005, "CS", "Specific Character Set");
        public static readonly DicomTag SOPClassUID = T(0x00080016, "UI", "SOP Class UID");
        public static readonly DicomTag SOPInstanceUID = T(0x00080018, "UI", "SOP Instance UID");
        public static readonly DicomTag StudyDate = T(0x00080020, "DA", "Study Date");
        public static readonly DicomTag AcquisitionDate = T(0x00080022, "DA", "Acquisition Date");
        public static readonly DicomTag ContentDate = T(0x00080023, "DA", "Content Date");
        public static readonly DicomTag StudyTime = T(0x00080030, "TM", "Study Time");
        public static readonly DicomTag AcquisitionTime = T(0x00080032, "TM", "Acquisition Time");
        public static readonly DicomTag ContentTime = T(0x00080033, "TM", "Content Time");
        public static readonly DicomTag AccessionNumber = T(0x00080050, "SH", "Accession Number");
        public static readonly DicomTag Modality = T(0x00080060, "CS", "Modality");
        public static readonly DicomTag Manufacturer = T(0x00080070, "LO", "Manufacturer");
        public static readonly DicomTag InstitutionName = T(0x00080080, "LO", "Institution Name");
        public static readonly DicomTag ReferringPhysiciansName = T(0x00080090, "PN", "Referring Physician's Name");
        public static readonly DicomTag CodeValue = T(0x00080100, "SH", "Code Value");
        public static readonly DicomTag CodingSchemeDesignator = T(0x00080102, "SH", "Coding Scheme Designator");
        public static readonly DicomTag CodeMeaning = T(0x00080104, "LO", "Code Meaning");
        public static readonly DicomTag StationName = T(0x00081010, "SH", "Station Name");
        public static readonly DicomTag StudyDescription = T(0x00081030, "LO", "Study Description");
        public static readonly DicomTag PerformingPhysiciansName = T(0x00081050, "PN", "Performing Physician's Name");
        public static readonly DicomTag OperatorsName = T(0x00081070, "PN", "Operators' Name");

        public static readonly DicomTag PatientsName = T(0x00100010, "PN", "Patient's Name");
        public static readonly DicomTag PatientID = T(0x00100020, "LO", "Patient ID");
        public static readonly DicomTag PatientsBirthDate = T(0x00100030, "DA", "Patient's Birth Date");
        public static readonly DicomTag PatientsSex = T(0x00100040, "CS", "Patient's Sex");
        public static readonly DicomTag PatientsSize = T(0x00101020, "DS", "Patient's Size");
        public static readonly DicomTag PatientsWeight = T(0x00101030, "DS", "Patient's Weight");
        public static readonly DicomTag PatientComments = T(0x00104000, "LT", "Patient Comments");

        public static readonly DicomTag Radiopharmaceutical = T(0x00180031, "LO", "Radiopharmaceutical");
        public static readonly DicomTag SliceThickness = T(0x00180050, "DS", "Slice Thickness");
        public static readonly DicomTag EchoTime = T(0x00180081, "DS", "Echo Time");
        public static readonly DicomTag TriggerTime = T(0x00181060, "DS", "Trigger Time");
        public static readonly DicomTag RadiopharmaceuticalStartTime = T(0x00181072, "TM", "Radiopharmaceutical Start Time");
        public static readonly DicomTag RadionuclideTotalDose = T(0x00181074, "DS", "Radionuclide Total Dose");
        public static readonly DicomTag RadionuclideHalfLife = T(0x00181075, "DS", "Radionuclide Half Life");
        public static readonly DicomTag RadiopharmaceuticalStartDateTime = T(0x00181078, "DT", "Radiopharmaceutical Start DateTime");
        public static readonly DicomTag LowRRValue = T(0x00181081, "IS", "Low R-R Value");
        public static readonly DicomTag ActualFrameDuration = T(0x00181242, "IS", "Actual Frame Duration");

        public static readonly DicomTag StudyInstanceUID = T(0x0020000D, "UI", "Study Instance UID");
        public static readonly DicomTag SeriesInstanceUID = T(0x0020000E, "UI", "Series Instance UID");
        public static readonly DicomTag StudyID = T(0x00200010, "SH", "Study ID");
        public static readonly DicomTag SeriesNumber = T(0x00200011, "IS", "Series Number");
        public static readonly DicomTag InstanceNumber = T(0x00200013, "IS", "Instance Number");
        public static readonly DicomTag ImagePositionPatient = T(0x00200032, "DS", "Image Position (Patient)");
        public static readonly DicomTag ImageOrientationPatient = T(0x00200037, "DS", "Image Orientation (Patient)");
        public static readonly DicomTag FrameOfReferenceUID = T(0x00200052, "UI", "Frame of Reference UID");
        public static readonly DicomTag PositionReferenceIndicator = T(0x00201040, "LO", "Position Reference Indicator");

        public static readonly DicomTag SamplesPerPixel = T(0x00280002, "US", "Samples per Pixel");
        public static readonly DicomTag PhotometricInterpretation = T(0x00280004, "CS", "Photometric Interpretation");
        public static readonly DicomTag NumberOfFrames = T(0x00280008, "IS", "Number of Frames");
        public static readonly DicomTag Rows = T(0x00280010, "US", "Rows");
        public static readonly DicomTag Columns = T(0x00280011, "US", "Columns");
        public static readonly DicomTag PixelSpacing = T(0x00280030, "DS", "Pixel Spacing");
        public static readonly DicomTag BitsAllocated = T(0x00280100, "US", "Bits Allocated");
        public static readonly DicomTag BitsStored = T(0x00280101, "US", "Bits Stored");
        public static readonly DicomTag HighBit = T(0x00280102, "US", "High Bit");
        public static readonly DicomTag PixelRepresentation = T(0x00280103, "US", "Pixel Representation");
        public static readonly DicomTag RescaleIntercept = T(0x00281052, "DS", "Rescale Intercept");
        public static readonly DicomTag RescaleSlope = T(0x00281053, "DS", "Rescale Slope");

        public static readonly DicomTag RadiopharmaceuticalInformationSequence = T(0x00540016, "SQ", "Radiopharmaceutical Information Sequence");
        public static readonly DicomTag NumberOfRRIntervals = T(0x00540061, "US", "Number of R-R Intervals");
        public static readonly DicomTag NumberOfTimeSlots = T(0x00540071, "US", "Number of Time Slots");
        public static readonly DicomTag NumberOfSlices = T(0x00540081, "US", "Number of Slices");
        public static readonly DicomTag NumberOfTimeSlices = T(0x00540101, "US", "Number of Time Slices");
        public static readonly DicomTag RadionuclideCodeSequence = T(0x00540300, "SQ", "Radionuclide Code Sequence");
        public static readonly DicomTag PatientOrientationCodeSequence = T(0x00540410, "SQ", "Patient Orientation Code Sequence");
        public static readonly DicomTag PatientGantryRelationshipCodeSequence = T(0x00540414, "SQ", "Patient Gantry Relationship Code Sequence");
        public static readonly DicomTag SeriesType = T(0x00541000, "CS", "Series Type");
        public static readonly DicomTag Units = T(0x00541001, "CS", "Units");
        public static readonly DicomTag FrameReferenceTime = T(0x00541300, "DS", "Frame Reference Time");
        public static readonly DicomTag ImageIndex = T(0x00541330, "US", "Image Index");

        public static readonly DicomTag DoseUnits = T(0x30040002, "CS", "Dose Units");
        public static readonly DicomTag DoseValue = T(0x30040012, "DS", "Dose Value");
        public static readonly DicomTag PixelData = T(0x7FE00010, "OW", "Pixel Data");
    }
}
