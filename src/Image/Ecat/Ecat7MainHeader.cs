/*
 * Gives typed access to the fields of the ECAT 7 main header. Each property reads or writes one
 * value at a fixed byte offset through the Get and Set helpers of EcatBaseHeader, so the
 * properties cover separate byte ranges and can be set in any order. Both constructors pass block
 * number 1 and big-endian order to the base, and the second also passes a file.
 */
namespace ValleVik.Image.Ecat
{
    /// <summary>
    /// ECAT 7 main header, always block 1, big-endian with IEEE floats. Times are seconds after
    /// 1970 and the birth date is yyyymmdd.
    /// </summary>
    internal class Ecat7MainHeader : EcatBaseHeader
    {
        /// <summary>
        /// Header not tied to a file; the base gets block 1 and big-endian order.
        /// </summary>
        public Ecat7MainHeader() : base(1, ByteOrder.BigEndian) { }
        /// <summary>
        /// Same block and byte order, with the given file passed to the base.
        /// </summary>
        public Ecat7MainHeader(System.IO.FileInfo f) : base(f, 1, ByteOrder.BigEndian) { }

        [Header]
        public string MagicNumber
        {
            get { return GetAsciiString(0, 14); }
            set { SetAsciiString(0, 14, value); }
        }
        [Header]
        public short SystemType
        {
            // SystemType and FileType are adjacent 2-byte shorts at offsets 48 and 50.
            get { return GetShort(48); }
            set { SetShort(48, value); }
        }
        [Header]
        public EcatImageType FileType
        {
            // The short is cast to the enum with no range check, so a code with no named member
            // comes back as a plain number.
            get { return (EcatImageType)GetShort(50); }
            set { SetShort(50, (short)value); }
        }
        [Header]
        public int ScanStartTime
        {
            // Raw int; turning it into a DateTime is left to callers.
            get { return GetInt(62); }
            set { SetInt(62, value); }
        }
        [Header]
        public string IsotopeName
        {
            // Eight bytes at 66 to 73, ending just before the half-life float at 74.
            get { return GetAsciiString(66, 8); }
            set { SetAsciiString(66, 8, value); }
        }
        [Header]
        public float IsotopeHalflife
        {
            get { return GetFloat(74); }
            set { SetFloat(74, value); }
        }
        [Header]
        public string Radiopharmaceutical
        {
            get { return GetAsciiString(78, 32); }
            set { SetAsciiString(78, 32, value); }
        }
        [Header]
        public float CalibrationFactor
        {
            get { return GetFloat(144); }
            set { SetFloat(144, value); }
        }
        [Header]
        public string PatientId
        {
            get { return GetAsciiString(166, 16); }
            set { SetAsciiString(166, 16, value); }
        }
        [Header]
        public string PatientName
        {
            get { return GetAsciiString(182, 32); }
            set { SetAsciiString(182, 32, value); }
        }
        [Header]
        public EcatPatientSex PatientSex
        {
            // Sex and dexterity are single bytes at 214 and 215, and each is cast to its enum with
            // no check.
            get { return (EcatPatientSex)GetByte(214); }
            set { SetByte(214, (byte)value); }
        }
        [Header]
        public EcatPatientDexterity PatientDexterity
        {
            get { return (EcatPatientDexterity)GetByte(215); }
            set { SetByte(215, (byte)value); }
        }
        /// <summary>
        /// Stored as a float; typed double as the patient data is.
        /// </summary>
        [Header]
        public double PatientHeight
        {
            // Widened on read and narrowed on write, so 1.8 set here reads back as the nearest
            // float, about 1.79999995.
            get { return GetFloat(220); }
            set { SetFloat(220, (float)value); }
        }
        [Header]
        public double PatientWeight
        {
            get { return GetFloat(224); }
            set { SetFloat(224, (float)value); }
        }
        [Header]
        public int PatientBirthDate
        {
            get { return GetInt(228); }
            set { SetInt(228, value); }
        }
        [Header]
        public string PhysicianName
        {
            get { return GetAsciiString(232, 32); }
            set { SetAsciiString(232, 32, value); }
        }
        [Header]
        public string OperatorName
        {
            get { return GetAsciiString(264, 32); }
            set { SetAsciiString(264, 32, value); }
        }
        [Header]
        public string StudyDescription
        {
            get { return GetAsciiString(296, 32); }
            set { SetAsciiString(296, 32, value); }
        }
        [Header]
        public EcatAcquisitionType AcquisitionType
        {
            // Cast with no check, like FileType, so codes outside the enum come back as numbers.
            get { return (EcatAcquisitionType)GetShort(328); }
            set { SetShort(328, (short)value); }
        }
        [Header]
        public string FacilityName
        {
            // 20 bytes at 332, so the field ends at 351 and NumPlanes starts at 352.
            get { return GetAsciiString(332, 20); }
            set { SetAsciiString(332, 20, value); }
        }
        [Header]
        public short NumPlanes
        {
            // NumPlanes, NumFrames, NumGates and NumBedPos are consecutive shorts at 352, 354, 356
            // and 358.
            get { return GetShort(352); }
            set { SetShort(352, value); }
        }
        [Header]
        public short NumFrames
        {
            get { return GetShort(354); }
            set { SetShort(354, value); }
        }
        [Header]
        public short NumGates
        {
            get { return GetShort(356); }
            set { SetShort(356, value); }
        }
        [Header]
        public short NumBedPos
        {
            get { return GetShort(358); }
            set { SetShort(358, value); }
        }
        [Header]
        public float BranchingFraction
        {
            // No property here maps bytes 360 to 449; BranchingFraction is the float at 450.
            get { return GetFloat(450); }
            set { SetFloat(450, value); }
        }
        [Header]
        public int DoseStartTime
        {
            // DoseStartTime is the int at 454 to 457, directly followed by the Dosage float at
            // 458.
            get { return GetInt(454); }
            set { SetInt(454, value); }
        }
        [Header]
        public float Dosage
        {
            get { return GetFloat(458); }
            set { SetFloat(458, value); }
        }
        [Header]
        public string DataUnits
        {
            // 32 bytes from 466, ending at byte 497.
            get { return GetAsciiString(466, 32); }
            set { SetAsciiString(466, 32, value); }
        }

        public override string Name
        {
            // The same fixed text for every instance.
            get { return "Ecat 7 main header"; }
        }
    }
}
