/*
 * Maps named header fields onto fixed byte offsets of one header block that is read in
 * little-endian order. Each getter decodes from that block and each setter encodes into it through
 * the base class helpers. The fields are laid end to end: each offset is the previous offset plus
 * the previous width, which is 2 bytes for a short, 4 for a float, 1 for a char and the given
 * length for a string. The last field, Fill2, therefore ends at byte 512. Floats go through the
 * VAX float helpers, unlike the Ecat 7 image header, which reads plain floats in big-endian order.
 */
namespace ValleVik.Image.Ecat
{
    /// <summary>
    /// Declares no fields of its own, so every property reads and writes through the base class at
    /// a fixed offset.
    /// </summary>
    internal class Ecat63MainHeader : EcatBaseHeader
    {
        /// <summary>
        /// Each constructor fixes the block argument at 1 and the byte order at little-endian,
        /// whereas the Ecat 7 image header takes its block from the caller. The three forms differ
        /// only in the source passed on: none, a byte array or a file.
        /// </summary>
        public Ecat63MainHeader() : base(1, ByteOrder.LittleEndian) { }
        public Ecat63MainHeader(byte[] bytes) : base(bytes, 1, ByteOrder.LittleEndian) { }
        public Ecat63MainHeader(System.IO.FileInfo f) : base(f, 1, ByteOrder.LittleEndian) { }

        [Header]
        public string EcatFormat
        {
            // Fixed-width text of 14 bytes from offset 0, so Fill1 starts at 14.
            get { return GetAsciiString(0, 14); }
            set { SetAsciiString(0, 14, value); }
        }
        [Header]
        public string Fill1
        {
            get { return GetAsciiString(14, 14); }
            set { SetAsciiString(14, 14, value); }
        }
        [Header]
        public string OriginalFileName
        {
            // Takes 20 bytes from 28, ending where SwVersion starts at 48.
            get { return GetAsciiString(28, 20); }
            set { SetAsciiString(28, 20, value); }
        }
        [Header]
        public short SwVersion
        {
            // Each short takes two bytes, which gives the run of offsets 48, 50, 52 and 54.
            get { return GetShort(48); }
            set { SetShort(48, value); }
        }
        [Header]
        public short DataType
        {
            get { return GetShort(50); }
            set { SetShort(50, value); }
        }
        [Header]
        public short SystemType
        {
            get { return GetShort(52); }
            set { SetShort(52, value); }
        }
        [Header]
        public short FileType
        {
            get { return GetShort(54); }
            set { SetShort(54, value); }
        }
        [Header]
        public string NodeId
        {
            // Ten bytes from 56 end at 66, where the six scan-start shorts run from 66 to 76.
            get { return GetAsciiString(56, 10); }
            set { SetAsciiString(56, 10, value); }
        }
        [Header]
        public short ScanStartDay
        {
            get { return GetShort(66); }
            set { SetShort(66, value); }
        }
        [Header]
        public short ScanStartMonth
        {
            get { return GetShort(68); }
            set { SetShort(68, value); }
        }
        [Header]
        public short ScanStartYear
        {
            get { return GetShort(70); }
            set { SetShort(70, value); }
        }
        [Header]
        public short ScanStartHour
        {
            get { return GetShort(72); }
            set { SetShort(72, value); }
        }
        [Header]
        public short ScanStartMinute
        {
            get { return GetShort(74); }
            set { SetShort(74, value); }
        }
        [Header]
        public short ScanStartSecond
        {
            get { return GetShort(76); }
            set { SetShort(76, value); }
        }
        [Header]
        public string IsotopeCode
        {
            // Eight bytes from 78 end at 86, where the first VAX float begins.
            get { return GetAsciiString(78, 8); }
            set { SetAsciiString(78, 8, value); }
        }
        [Header]
        public float IsotopeHalflife
        {
            // A VAX float takes four bytes from 86, so Radiopharmaceutical follows at 90.
            get { return GetVaxFloat(86); }
            set { SetVaxFloat(86, value); }
        }
        [Header]
        public string Radiopharmaceutical
        {
            // Takes 32 bytes from 90 to 121, after which three VAX floats occupy 122, 126 and 130.
            get { return GetAsciiString(90, 32); }
            set { SetAsciiString(90, 32, value); }
        }
        [Header]
        public float GantryTilt
        {
            get { return GetVaxFloat(122); }
            set { SetVaxFloat(122, value); }
        }
        [Header]
        public float GantryRotation
        {
            get { return GetVaxFloat(126); }
            set { SetVaxFloat(126, value); }
        }
        [Header]
        public float BedElevation
        {
            get { return GetVaxFloat(130); }
            set { SetVaxFloat(130, value); }
        }
        [Header]
        public short RotSourceSpeed
        {
            // Three shorts at 134, 136 and 138 come before the field-of-view floats at 140 and
            // 144.
            get { return GetShort(134); }
            set { SetShort(134, value); }
        }
        [Header]
        public short WobbleSpeed
        {
            get { return GetShort(136); }
            set { SetShort(136, value); }
        }
        [Header]
        public short TransmSourceType
        {
            get { return GetShort(138); }
            set { SetShort(138, value); }
        }
        [Header]
        public float AxialFov
        {
            get { return GetVaxFloat(140); }
            set { SetVaxFloat(140, value); }
        }
        [Header]
        public float TransaxialFov
        {
            get { return GetVaxFloat(144); }
            set { SetVaxFloat(144, value); }
        }
        [Header]
        public short TransAxialSampMode
        {
            get { return GetShort(148); }
            set { SetShort(148, value); }
        }
        [Header]
        public short CoinSampMode
        {
            get { return GetShort(150); }
            set { SetShort(150, value); }
        }
        [Header]
        public short AxialSampMode
        {
            get { return GetShort(152); }
            set { SetShort(152, value); }
        }
        [Header]
        public float CalibrationFactor
        {
            // A float from 154 to 157, followed by two shorts at 158 and 160 and then StudyName at
            // 162.
            get { return GetVaxFloat(154); }
            set { SetVaxFloat(154, value); }
        }
        [Header]
        public short CalibrationUnits
        {
            get { return GetShort(158); }
            set { SetShort(158, value); }
        }
        [Header]
        public short CompressionCode
        {
            get { return GetShort(160); }
            set { SetShort(160, value); }
        }
        [Header]
        public string StudyName
        {
            get { return GetAsciiString(162, 12); }
            set { SetAsciiString(162, 12, value); }
        }
        [Header]
        public string PatientId
        {
            get { return GetAsciiString(174, 16); }
            set { SetAsciiString(174, 16, value); }
        }
        [Header]
        public string PatientName
        {
            get { return GetAsciiString(190, 32); }
            set { SetAsciiString(190, 32, value); }
        }
        [Header]
        public char PatientSex
        {
            // A single byte at 222, placed between PatientName, which ends there, and PatientAge
            // at 223.
            get { return GetAsciiChar(222); }
            set { SetAsciiChar(222, value); }
        }
        [Header]
        public string PatientAge
        {
            get { return GetAsciiString(223, 10); }
            set { SetAsciiString(223, 10, value); }
        }
        [Header]
        public string PatientHeight
        {
            get { return GetAsciiString(233, 10); }
            set { SetAsciiString(233, 10, value); }
        }
        [Header]
        public string PatientWeight
        {
            get { return GetAsciiString(243, 10); }
            set { SetAsciiString(243, 10, value); }
        }
        [Header]
        public char PatientDexterity
        {
            // A single byte at 253, with PatientWeight covering 243 to 252 before it.
            get { return GetAsciiChar(253); }
            set { SetAsciiChar(253, value); }
        }
        [Header]
        public string PhysicianName
        {
            get { return GetAsciiString(254, 32); }
            set { SetAsciiString(254, 32, value); }
        }
        [Header]
        public string OperatorName
        {
            get { return GetAsciiString(286, 32); }
            set { SetAsciiString(286, 32, value); }
        }
        [Header]
        public string StudyDescription
        {
            get { return GetAsciiString(318, 32); }
            set { SetAsciiString(318, 32, value); }
        }
        [Header]
        public short AcquisitionType
        {
            // StudyDescription covers 318 to 349, so the short fields resume at 350.
            get { return GetShort(350); }
            set { SetShort(350, value); }
        }
        [Header]
        public short BedType
        {
            get { return GetShort(352); }
            set { SetShort(352, value); }
        }
        [Header]
        public short SeptaType
        {
            get { return GetShort(354); }
            set { SetShort(354, value); }
        }
        [Header]
        public string FacilityName
        {
            get { return GetAsciiString(356, 20); }
            set { SetAsciiString(356, 20, value); }
        }
        [Header]
        public short NumPlanes
        {
            // NumPlanes, NumFrames, NumGates and NumBedPos are four consecutive shorts from 376 to
            // 383.
            get { return GetShort(376); }
            set { SetShort(376, value); }
        }
        [Header]
        public short NumFrames
        {
            get { return GetShort(378); }
            set { SetShort(378, value); }
        }
        [Header]
        public short NumGates
        {
            get { return GetShort(380); }
            set { SetShort(380, value); }
        }
        [Header]
        public short NumBedPos
        {
            get { return GetShort(382); }
            set { SetShort(382, value); }
        }
        [Header]
        public float InitialBedPosition
        {
            get { return GetVaxFloat(384); }
            set { SetVaxFloat(384, value); }
        }
        [Header]
        public float[] BedOffsets
        {
            // Fifteen floats of four bytes make 60 bytes from 388 to 447, which puts
            // PlaneSeparation at 448. These values are read through GetArray rather than the VAX
            // float helper.
            get { return GetArray<float>(388, 15, 4 * 15); }
            // The setter writes over the same 60-byte span starting at 388.
            set { SetArray(value, 388, 4 * 15); }
        }
        [Header]
        public float PlaneSeparation
        {
            get { return GetVaxFloat(448); }
            set { SetVaxFloat(448, value); }
        }
        [Header]
        public short LwrSctrThres
        {
            // Three threshold shorts at 452, 454 and 456 come before the Collimator float at 458.
            get { return GetShort(452); }
            set { SetShort(452, value); }
        }
        [Header]
        public short LwrTrueThres
        {
            get { return GetShort(454); }
            set { SetShort(454, value); }
        }
        [Header]
        public short UprTrueThres
        {
            get { return GetShort(456); }
            set { SetShort(456, value); }
        }
        [Header]
        public float Collimator
        {
            get { return GetVaxFloat(458); }
            set { SetVaxFloat(458, value); }
        }
        [Header]
        public string UserProcessCode
        {
            // Ten bytes from 462 end at 472, where Fill2 starts.
            get { return GetAsciiString(462, 10); }
            set { SetAsciiString(462, 10, value); }
        }
        /// <summary>
        /// Forty bytes from 472 to 511 close the block. Unlike the other members, this one has no
        /// [Header] attribute.
        /// </summary>
        public byte[] Fill2
        {
            get { return GetArray<byte>(472, 40, 40); }
            set { SetArray(value, 472, 40); }
        }

        public override string Name
        {
            get { return "Ecat 6.3 main header"; }
        }
    }
}
