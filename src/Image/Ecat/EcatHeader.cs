/*
 * Base class for ECAT headers. It holds the main header, the subheader list and the matrix
 * directory that subclasses fill, plus the static conversions they use between ECAT codes and the
 * generic header types. Times come in two integer forms: seconds since EcatBaseTime, and a decimal
 * year-month-day number. EcatToDateTime tells the two apart by whether the digits form a plausible
 * date. Orientation and origin are fixed here and ignore writes, and NativeHeaders dumps the raw
 * fields of every header through reflection.
 */
using System;
using System.Collections.Generic;
using ValleVik.Common;
namespace ValleVik.Image.Ecat
{
    /* Base class for handling Ecat image headers     */
    abstract class EcatHeader : ImageHeader
    {
        /// <summary>
        /// Reference point for the seconds form that DateTimeToEcatSeconds writes and
        /// EcatToDateTime reads, with local DateTimeKind.
        /// </summary>
        public static readonly DateTime EcatBaseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
        /* List of EcatBaseHeader with imagesubheaders    */
        protected List<EcatBaseHeader> imageHeaders = new List<EcatBaseHeader>();

        /// <summary>
        /// Typed as the base header, so subclasses cast it to their own main-header type when
        /// reading it.
        /// </summary>
        protected EcatBaseHeader mainHeader;

        /* Matrix directory containing eventual shared frames and frames indices */
        protected EcatMatrixDirectory matrixDirectory;

        public EcatMatrixDirectory MatrixDirectory
        {
            get { return matrixDirectory; }
            set  { matrixDirectory = value; }
        }

        /// <summary>
        /// The axes are fixed and the setters discard their input, so orientation values copied by
        /// CopyHeaderValues have no effect on ECAT headers.
        /// </summary>
        public override Point XDirection
        {
            get { return new Point(1, 0, 0); }
            set {}
        }

        public override Point YDirection
        {
            get { return new Point(0, 1, 0); }
            set { }
        }

        public override Point ZDirection
        {
            get { return new Point(0, 0, -1); }
            set { }
        }

        public override Point Origin
        {
            // Z starts at the far end of the stack, because ZDirection points to negative Z. For
            // example, 47 planes of size 3 give an origin Z of 46 * 3 = 138, and the last plane
            // lands at 0.
            get { return new Point(0, 0, (Dimensions.Planes - 1) * VoxelSize.SizeZ); }
            set { }
        }

        public ITreeNode NativeHeaders
        {
            get
            {
                HeaderNode h = new HeaderNode("Ecat header", null);
                HeaderNode nh = new HeaderNode("Main header", null);
                // A new tree is built on every read, starting with the main header's
                // HeaderAttribute properties and followed by one node per subheader.
                nh.Add(ListProperties(mainHeader));
                h.Add(nh);
                int i = 1;
                // Image headers are numbered from 1.
                foreach (EcatBaseHeader img in imageHeaders)
                {
                    nh = new HeaderNode("Image header " + (i++), null);
                    nh.Add(ListProperties(img));
                    h.Add(nh);
                }
                return h;
            }
        }

        /* Make a DateTime object from an Ecat date    */
        public static DateTime EcatToDateTime(int t)
        {
            // The integer is split as a decimal number: the last two digits are the day, the next
            // two are the month, and the rest is the year.
            int tmp = t;
            int s = tmp % 100;
            tmp /= 100;
            int m = tmp % 100;
            int h = tmp / 100;
            // Anything that is not a day 1 to 31, a month 1 to 12 and a year between 1000 and the
            // current year is treated as seconds. For example, t = 86400 has day digits 00 and is
            // therefore read as one day after EcatBaseTime.
            if (!(s >= 1 && s <= 31 &&
                   m >= 1 && m <= 12 &&
                   h <= DateTime.Now.Year) ||
                    h < 1000)
            {
                return EcatBaseTime + new TimeSpan(0, 0, t);
            }
            return new DateTime(h, m, s, 0, 0, 0, DateTimeKind.Local);
        }

        /* Convert a DateTime object into a Ecat date   */
        public static int DateTimeToEcatSeconds(DateTime dt)
        {
            // Times at or before EcatBaseTime give 0, including ImageHeader.DefaultTime. The cast
            // to int keeps the whole seconds.
            return (dt > EcatBaseTime) ? (int)(dt - EcatBaseTime).TotalSeconds : 0;
        }

        public static int DateTimeToEcatDate(DateTime dt)
        {
            // The result is year*10000 + month*100 + day, with the day in the last two digits and
            // the month in the two before them, which is the form EcatToDateTime recognizes as a
            // date.
            return dt.Day + 100 * dt.Month + 10000 * dt.Year;
        }

        protected static Sex EcatToPatientSex(EcatPatientSex s)
        {
            // Any code other than male or female, including unknown ones, maps to Sex.Unknown.
            switch (s)
            {
                case EcatPatientSex.SexMale:
                    return Sex.Male;
                case EcatPatientSex.SexFemale:
                    return Sex.Female;
                default:
                    return Sex.Unknown;
            }
        }

        protected static EcatPatientSex PatientSexToEcat(Sex s)
        {
            switch (s)
            {
                case Sex.Male:
                    return EcatPatientSex.SexMale;
                case Sex.Female:
                    return EcatPatientSex.SexFemale;
                default:
                    return EcatPatientSex.SexUnknown;
            }
        }

        /* Set the datatype for each image subheader      */
        protected static EcatDataType DataTypeToEcat(DataEncoding e)
        {
            // Signed and unsigned encodings of the same width share one ECAT code. When read back
            // through EcatToDataType, 8-bit comes out unsigned and 16- and 32-bit come out signed.
            // Any encoding not listed throws.
            switch ((DataEncoding.SupportedTypes)e)
            {
                case DataEncoding.SupportedTypes.Int8Bits:
                case DataEncoding.SupportedTypes.UInt8Bits:
                    return EcatDataType.ByteData;
                case DataEncoding.SupportedTypes.Int16Bits:
                case DataEncoding.SupportedTypes.UInt16Bits:
                    return EcatDataType.SunShort;
                case DataEncoding.SupportedTypes.Int32Bits:
                case DataEncoding.SupportedTypes.UInt32Bits:
                    return EcatDataType.SunLong;
                case DataEncoding.SupportedTypes.Float32Bits:
                    return EcatDataType.IeeeFloat;
                default:
                    throw new JALTETORException("Unsupported datatype");
            }
        }

        protected static DataType EcatToDataType(EcatDataType dt)
        {
            DataEncoding de;
            ByteOrder bo;
            switch (dt)
            {
                case EcatDataType.ByteData:
                    de = DataEncoding.UInt8Bits;
                    // Single bytes have no byte order, so the machine order is used.
                    bo = ByteOrder.MachineOrder;
                    break;
                case EcatDataType.VaxIx2:
                    de = DataEncoding.Int16Bits;
                    bo = ByteOrder.Vax;
                    break;
                case EcatDataType.SunShort:
                    de = DataEncoding.Int16Bits;
                    bo = ByteOrder.BigEndian;
                    break;
                case EcatDataType.VaxIx4:
                    de = DataEncoding.Int32Bits;
                    bo = ByteOrder.Vax;
                    break;
                case EcatDataType.SunLong:
                    de = DataEncoding.Int32Bits;
                    bo = ByteOrder.BigEndian;
                    break;
                case EcatDataType.IeeeFloat:
                    de = DataEncoding.Float32Bits;
                    bo = ByteOrder.BigEndian;
                    break;
                case EcatDataType.VaxRx4:
                    de = DataEncoding.Float32Bits;
                    bo = ByteOrder.Vax;
                    break;
                default:
                    throw new JALTETORException("Unsupported datatype");
            }

            return new DataType(de, bo);
        }
    }
}
