using System;
using System.Collections.Generic;
using ValleVik;
using ValleVik.Common;
using static ValleVik.Common.Logger;
using ValleVik.Image;

namespace ValleVik.Image.Dicom {
    internal static class DicomUtils {

        /// <summary>
        /// Translates a dicom string to a <see cref="DataUnit"/>
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static DataUnit DicomToDataUnit(string s) {
            // Removes the NUL and space padding that DICOM uses to reach an even value length.
            return DataUnit.Parse(s.Trim(new char[]{'\0',' '}));
        }

        /// <summary>
        /// Does this file store data in a right handed (x) (y) = (z) coordinate system?
        /// </summary>
        /// <returns></returns>
        public static bool HasRightHandedCoordinates(ImageHeader h) {
            // The sign of (X × Y) · Z decides handedness. Coplanar directions give 0 and count as
            // right-handed.
            double v = (Vector)Point.Cross(h.XDirection, h.YDirection) * (Vector)h.ZDirection;
            return v >= 0;
        }

        /// <summary>
        /// Calculates the image dimensions from the slice headers.
        /// </summary>
        /// <returns></returns>
        public static Dimensions CalculateDicomDimensions(Dimensions d, IList<DicomSliceHeader> slices) {
            int f = d.Frames;
            int p = d.Planes;
            // When the header's frames × planes differs from the slice count, frames are counted from
            // changes in FrameStart between neighbouring slices. For example, starts
            // 0,0,0,60,60,60 give f = 2 and p = 6 / 2 = 3. Slices must be ordered by frame, and
            // any remainder of the division is dropped.
            if (f * p != slices.Count) { // individual dicom files for each slice
                f = 1;
                // so count number of frames again
                for (int i = 1; i < slices.Count; i++) {
                    if (!slices[i - 1].FrameStart.Equals(slices[i].FrameStart))
                        ++f;
                }
                p = slices.Count / f;
            }
            return new Dimensions(new int[] { d.Columns, d.Rows, p, f });
        }

        /// <summary>
        /// Converts a datatype to dicom datatypes and writes these to a dicom dateset.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="ds"></param>
        public static void SetDataType(mDcm.Data.DcmDataset ds, DataType dt) {
            if (!dt.Encoding.IsIntegerType) {
                // A non-integer type is only logged; its bit count is still written below.
                Log.Error("Writing data type " + dt + " to Dicom not supported.");
            }
            ds.GetUS(mDcm.Data.DicomTags.BitsAllocated).SetValue(dt.Encoding.BitsPerValue);
            // PixelRepresentation 1 means signed and 0 means unsigned.
            ds.GetUS(mDcm.Data.DicomTags.PixelRepresentation).SetValue((ushort)(dt.Encoding.IsSignedType ? 1 : 0));
        }

        public static PersonName CreatePersonName(string n) {
            // Build patient name
            string[] sp = n.Split(new char[] { '^' });
            // '^' separates the name components.
            return new PersonName(sp);
        }

        public static string CreateDicomName(PersonName n) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (string str in n.Names)
                sb.Append(str + '^');
            // TrimEnd strips '^' from the end only, so empty trailing components vanish. For
            // example, {"Doe", "John", ""} gives "Doe^John".
            return sb.ToString().TrimEnd( new char[]{'^'} ); // Remove trailing ^
        }

        /// <summary>
        /// Determines the data type from the allocated bits, pixel representation and byte order of the dataset.
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static DataType DicomToDataType(mDcm.Data.DcmDataset ds) {
            DataEncoding de = DataType.Default.Encoding;

            // Datatype
            ushort ta = ds.GetUS(mDcm.Data.DicomTags.BitsAllocated).GetValue();
            bool issigned = ds.GetUS(mDcm.Data.DicomTags.PixelRepresentation).GetValue() != 0;
            switch (ta) {
                case 8:
                    de = issigned ? DataEncoding.Int8Bits : DataEncoding.UInt8Bits;
                    break;
                case 16:
                    de = issigned ? DataEncoding.Int16Bits : DataEncoding.UInt16Bits;
                    break;
                case 32:
                    de = issigned ? DataEncoding.Int32Bits : DataEncoding.UInt32Bits;
                    break;
                case 64:
                    de = issigned ? DataEncoding.Int64Bits : DataEncoding.UInt64Bits;
                    break;
                // An unsupported bit count is logged and DataType.Default's encoding is kept.
                default:
                    Log.Error("Unsupported datatype");
                    break;
            }

            // Endian
            ByteOrder bo = ds.InternalTransferSyntax.Endian == mDcm.IO.Endian.Big ?
                ByteOrder.BigEndian : ByteOrder.LittleEndian;

            return new DataType(de, bo);
        }
    }
}
