// Small working replacement of the outside DICOM library that the project calls (namespaces mDcm.*),
// written from its callers, with only the members they use.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using mDcm.IO;

namespace mDcm.Data
{
    /// <summary>A DICOM Part 10 file: 128-byte preamble, "DICM", file meta information (group 0002,
    /// explicit VR little endian), then the dataset.</summary>
    public class DicomFileFormat
    {
        private const uint UndefinedLength = 0xFFFFFFFF;
        private const string ImplementationClassUID = "2.25.265978684436984527279681531999477023728";

        public DicomFileFormat(DcmDataset dataset) { Dataset = dataset; }

        internal DcmDataset Dataset { get; private set; }

        /// <summary>Writes the file in explicit VR little endian: tags ascending, sequences and items of
        /// undefined length, odd values padded. The dataset's own group 0002 and group lengths are left
        /// out, and so is whatever follows Pixel Data, so that it ends the file. Returns the file length.</summary>
        public long Save(string path, DicomWriteOptions options)
        {
            // The options argument is ignored in this stub, which always writes explicit VR little
            // endian with undefined length sequences and no group lengths, while the real
            // library's write options control those choices.
            MemoryStream meta = new MemoryStream();
            BinaryWriter mw = new BinaryWriter(meta);
            WriteValue(mw, DicomTags.FileMetaInformationVersion, DicomVR.OB, new byte[] { 0, 1 });
            WriteValue(mw, DicomTags.MediaStorageSOPClassUID, DicomVR.UI, Encoding.ASCII.GetBytes(Dataset.GetString(DicomTags.SOPClassUID, string.Empty)));
            WriteValue(mw, DicomTags.MediaStorageSOPInstanceUID, DicomVR.UI, Encoding.ASCII.GetBytes(Dataset.GetString(DicomTags.SOPInstanceUID, string.Empty)));
            WriteValue(mw, DicomTags.TransferSyntaxUID, DicomVR.UI, Encoding.ASCII.GetBytes(DicomTransferSyntax.ExplicitVRLittleEndian.UID));
            WriteValue(mw, DicomTags.ImplementationClassUID, DicomVR.UI, Encoding.ASCII.GetBytes(ImplementationClassUID));

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                BinaryWriter w = new BinaryWriter(fs);
                w.Write(new byte[128]);
                w.Write(Encoding.ASCII.GetBytes("DICM"));
                byte[] length = new byte[4];
                BinaryPrimitives.WriteUInt32LittleEndian(length, (uint)meta.Length);
                WriteValue(w, DicomTags.FileMetaInformationGroupLength, DicomVR.UL, length);
                w.Write(meta.ToArray());
                WriteDataset(w, Dataset, Encoding.Latin1);
                w.Flush();
                return fs.Length;
            }
        }

        private static void WriteDataset(BinaryWriter w, DcmDataset ds, Encoding enc)
        {
            enc = CharacterSet(ds.GetString(DicomTags.SpecificCharacterSet, null), enc);
            foreach (DcmItem item in ds.Elements)
            {
                DicomTag tag = item.Tag;
                // Everything after Pixel Data is dropped only because of this stub; the real
                // library writes the whole dataset.
                if (tag.Group == 2 || tag.Element == 0 || tag.CompareTo(DicomTags.PixelData) > 0) continue;
                DcmItemSequence seq = item as DcmItemSequence;
                if (seq == null)
                {
                    WriteValue(w, tag, item.VR, ((DcmElement)item).GetBytes(enc));
                    continue;
                }
                WriteHeader(w, tag, DicomVR.SQ, UndefinedLength);
                foreach (DcmItemSequenceItem i in seq.SequenceItems)
                {
                    WriteHeader(w, DicomTags.Item, null, UndefinedLength);
                    WriteDataset(w, i.Dataset, enc);
                    WriteHeader(w, DicomTags.ItemDelimitationItem, null, 0);
                }
                WriteHeader(w, DicomTags.SequenceDelimitationItem, null, 0);
            }
        }

        private static void WriteValue(BinaryWriter w, DicomTag tag, DicomVR vr, byte[] value)
        {
            int pad = value.Length & 1;
            WriteHeader(w, tag, vr, (uint)(value.Length + pad));
            w.Write(value);
            if (pad == 1) w.Write(vr.PadByte);
        }

        /// <summary>Tag, VR and length; items and delimiters (vr null) have no VR.</summary>
        private static void WriteHeader(BinaryWriter w, DicomTag tag, DicomVR vr, uint length)
        {
            w.Write(tag.Group);
            w.Write(tag.Element);
            if (vr != null)
            {
                w.Write(Encoding.ASCII.GetBytes(vr.Code));
                if (!vr.Is32BitLength)
                {
                    w.Write(checked((ushort)length));
                    return;
                }
                w.Write((ushort)0);
            }
            w.Write(length);
        }

        /// <summary>UTF-8 for "ISO_IR 192", else Latin-1; inherited when the dataset names none.</summary>
        internal static Encoding CharacterSet(string specificCharacterSet, Encoding inherited)
        {
            if (specificCharacterSet == null) return inherited;
            return specificCharacterSet.Contains("ISO_IR 192") ? Encoding.UTF8 : Encoding.Latin1;
        }

        /// <summary>Reads a Part 10 file up to stopTag (all of it when null), Pixel Data's value skipped
        /// if asked. Null when the file has no "DICM" at 128; throws for a syntax that can't be read
        /// (deflated, encapsulated) or a broken file.</summary>
        internal static DcmDataset Load(string path, DicomTag stopTag, bool skipPixelData)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return new DicomStreamReader(fs, skipPixelData).ReadFile(stopTag);
            }
        }

        private class DicomStreamReader
        {
            private readonly Stream s;
            private readonly bool skipPixelData;
            private readonly byte[] buf = new byte[4];
            private bool big;

            internal DicomStreamReader(Stream s, bool skipPixelData)
            {
                this.s = s;
                this.skipPixelData = skipPixelData;
            }

            internal DcmDataset ReadFile(DicomTag stopTag)
            {
                byte[] head = new byte[132];
                if (s.Length < head.Length) return null;
                s.ReadExactly(head, 0, head.Length);
                if (Encoding.ASCII.GetString(head, 128, 4) != "DICM") return null;

                DcmDataset meta = new DcmDataset(DicomTransferSyntax.ExplicitVRLittleEndian);
                ReadDataset(meta, s.Length, new DicomTag(0x0002, 0xFFFF), Encoding.ASCII);
                string uid = meta.GetString(DicomTags.TransferSyntaxUID, string.Empty);
                DicomTransferSyntax syntax = DicomTransferSyntax.Lookup(uid);
                if (syntax == null) throw new NotSupportedException("Transfer syntax not supported: " + uid);

                DcmDataset ds = new DcmDataset(syntax);
                ReadDataset(ds, s.Length, stopTag, Encoding.Latin1);
                return ds;
            }

            private ushort U16()
            {
                s.ReadExactly(buf, 0, 2);
                return big ? BinaryPrimitives.ReadUInt16BigEndian(buf) : BinaryPrimitives.ReadUInt16LittleEndian(buf);
            }

            private uint U32()
            {
                s.ReadExactly(buf, 0, 4);
                return big ? BinaryPrimitives.ReadUInt32BigEndian(buf) : BinaryPrimitives.ReadUInt32LittleEndian(buf);
            }

            private void CheckLength(uint length)
            {
                if (length > s.Length - s.Position) throw new EndOfStreamException("Value runs past the end of the file");
            }

            /// <summary>Reads elements until end (a file offset; -1: until an item delimiter) or until a
            /// tag at or above stopTag, which is left unread.</summary>
            private void ReadDataset(DcmDataset ds, long end, DicomTag stopTag, Encoding enc)
            {
                DicomTransferSyntax syntax = ds.InternalTransferSyntax;
                while (end < 0 || s.Position < end)
                {
                    long pos = s.Position;
                    big = syntax.Endian == Endian.Big;
                    DicomTag tag = new DicomTag(U16(), U16());
                    if (tag.Equals(DicomTags.ItemDelimitationItem))
                    {
                        U32();
                        return;
                    }
                    if (stopTag != null && tag.CompareTo(stopTag) >= 0)
                    {
                        s.Position = pos;
                        return;
                    }

                    DicomVR vr;
                    uint length;
                    if (syntax.IsExplicitVR)
                    {
                        s.ReadExactly(buf, 0, 2);
                        string code = Encoding.ASCII.GetString(buf, 0, 2);
                        vr = DicomVR.Parse(code);
                        if (vr == null) throw new InvalidDataException("Unknown VR '" + code + "' at " + tag);
                        if (vr.Is32BitLength) s.ReadExactly(buf, 0, 2);
                        length = vr.Is32BitLength ? U32() : U16();
                    }
                    else
                    {
                        vr = tag.Entry.DefaultVR;
                        length = U32();
                    }

                    // An undefined length UN (or unknown tag in implicit VR) is a sequence in implicit VR little endian.
                    if (vr == DicomVR.SQ || (vr == DicomVR.UN && length == UndefinedLength))
                    {
                        DcmItemSequence seq = new DcmItemSequence(tag) { StreamPosition = pos };
                        ReadSequence(seq, vr == DicomVR.SQ ? syntax : DicomTransferSyntax.ImplicitVRLittleEndian, length, enc);
                        ds.AddItem(seq);
                        continue;
                    }
                    // In this stub an undefined length value that is not a sequence throws, so
                    // encapsulated pixel data can't be read; the real library reads such a value
                    // as a sequence of fragments.
                    if (length == UndefinedLength) throw new NotSupportedException("Encapsulated value in " + tag);

                    DcmElement e = DcmElement.Create(tag, vr);
                    e.StreamPosition = pos;
                    CheckLength(length);
                    if (skipPixelData && tag.Equals(DicomTags.PixelData))
                    {
                        s.Seek(length, SeekOrigin.Current);
                    }
                    else
                    {
                        byte[] value = new byte[length];
                        s.ReadExactly(value, 0, value.Length);
                        if (big && vr.UnitSize > 1)
                        {
                            for (int i = 0; i + vr.UnitSize <= value.Length; i += vr.UnitSize)
                                Array.Reverse(value, i, vr.UnitSize);
                        }
                        e.SetBytes(value, enc);
                    }
                    ds.AddItem(e);
                    if (tag.Equals(DicomTags.SpecificCharacterSet)) enc = CharacterSet(e.GetValueString(), enc);
                }
            }

            private void ReadSequence(DcmItemSequence seq, DicomTransferSyntax syntax, uint length, Encoding enc)
            {
                if (length != UndefinedLength) CheckLength(length);
                long end = length == UndefinedLength ? -1 : s.Position + length;
                while (end < 0 || s.Position < end)
                {
                    big = syntax.Endian == Endian.Big;
                    DicomTag tag = new DicomTag(U16(), U16());
                    uint itemLength = U32();
                    if (tag.Equals(DicomTags.SequenceDelimitationItem)) return;
                    if (!tag.Equals(DicomTags.Item)) throw new InvalidDataException("No item in sequence " + seq.Tag);
                    if (itemLength != UndefinedLength) CheckLength(itemLength);
                    DcmDataset item = new DcmDataset(syntax);
                    ReadDataset(item, itemLength == UndefinedLength ? -1 : s.Position + itemLength, null, enc);
                    seq.AddSequenceItem(item);
                }
            }
        }
    }
}
