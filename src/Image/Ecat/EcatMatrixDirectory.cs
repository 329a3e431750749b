/*
 * Lays out and reads the chain of ECAT matrix directory blocks that map each frame's matrix to its
 * header block and data range. Each EcatDirectoryBlock reads one block as ints. It has a four-int
 * header for free and used counts and neighbour links, then 31 entry slots of id, header block,
 * end block and status. One constructor plans a new file from dimensions and data type, packing
 * frames after the directory blocks. The other follows NextBlock links from block 2 until they
 * lead back there. The query methods walk every slot that is not Deleted, either in chain order or
 * sorted by frame then plane.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValleVik.Image.Ecat
{
    internal class EcatMatrixDirectory
    {
        /// <summary>
        /// Block number where the directory chain starts. Block n begins at byte (n-1)*BlockSize,
        /// so block 1 comes before it.
        /// </summary>
        private const int FirstBlock = 2;
        #region Properties

        /// <summary>
        /// One directory block: bytes 0 to 15 hold the header ints, and entry i (0 to 30) fills
        /// bytes 16+16i to 31+16i.
        /// </summary>
        public class EcatDirectoryBlock : EcatBlock
        {
            /// <summary>
            /// Stored as an int at entry offset 12, with Deleted = 0, Exists = 1 and NotWritten =
            /// 2. A slot whose status int is zero reads as Deleted and is skipped by every
            /// enumerator.
            /// </summary>
            public enum EcatMatrixStatus
            {
                Deleted,
                Exists,
                NotWritten
            }

            public int FreeEntries
            {
                get { return GetInt(0); }
                set { SetInt(0, value); }
            }

            public int NextBlock
            {
                get { return GetInt(4); }
                set { SetInt(4, value); }
            }

            public int PreviousBlock
            {
                get { return GetInt(8); }
                set { SetInt(8, value); }
            }

            public int UsedEntries
            {
                get { return GetInt(12); }
                set { SetInt(12, value); }
            }


            /// <summary>
            /// Entry fields sit at offsets +0 id, +4 header block, +8 end block and +12 status from
            /// 16+16i. No bounds check is made on i here.
            /// </summary>
            public int GetMatrixId(int i)
            {
                return GetInt(i*16 + 16);
            }

            public int GetSubheaderBlock(int i)
            {
                return GetInt(i*16 + 20);
            }

            public int GetMatrixEndBlock(int i)
            {
                return GetInt(i*16 + 24);
            }

            public EcatMatrixStatus GetMatrixStatus(int i)
            {
                return (EcatMatrixStatus)GetInt(i*16 + 28);
            }

            public void SetMatrixId(int i, int frame, int plane, int gate, int data, int bed)
            {
                // (i+1)*16 is the same offset as GetMatrixId's i*16+16.
                SetInt((i+1)*16, CreateMatrixId(frame, plane, gate, data, bed));
            }

            public int SetMatrixPosition(int i, int headerBlock, int matrixBytes)
            {
                // End block is the header block plus the blocks the data needs, rounded up. For
                // matrixBytes of exactly two blocks, (2*BlockSize-1)/BlockSize = 1, so the data
                // fills headerBlock+1 and headerBlock+2. With zero bytes, -1/BlockSize truncates
                // to 0, so one block is still reserved.
                int matrixBlocks = headerBlock + 1 + (matrixBytes - 1)/BlockSize;
                int position = i*16 + 20;
                SetInt(position, headerBlock);
                SetInt(position + 4, matrixBlocks);
                // Returns the first block after this matrix, which the caller uses as the next
                // header block.
                return matrixBlocks + 1;
            }

            public int SetMatrixEntry(int i, int headerBlock, int matrixSize)
            {
                SetMatrixStatus(i, EcatMatrixStatus.Exists);
                return SetMatrixPosition(i, headerBlock, matrixSize);
            }

            public void SetMatrixStatus(int i, EcatMatrixStatus s)
            {
                SetInt(i*16 + 28, (int)s);
            }

            #endregion

            public int GetMatrixDataStart(int i)
            {
                // Byte offset of the block just after the header. For header block 5 the data
                // starts at 5*BlockSize, while GetSubheaderPosition gives 4*BlockSize.
                return GetSubheaderBlock(i)*BlockSize;
            }

            public int GetSubheaderPosition(int i)
            {
                return (GetSubheaderBlock(i) - 1) * BlockSize;
            }

            private int CreateMatrixId(int frame, int plane, int gate, int data, int bed)
            {
                // Bit layout: frame bits 0 to 8, plane bits 8 and 9 moved to 9 and 10, data bit 2
                // to bit 11, bed to 12 to 15, low plane byte to 16 to 23, gate to 24 to 29, and
                // data bits 0 and 1 to 30 and 31. For example, frame 5 and plane 1 with the rest
                // zero gives 5 | 1<<16 = 65541.
                return (frame & 0x1FF 
                    | (plane & 0x300) << 1 
                    | (data & 4) << 9 
                    | (bed & 0x00F) << 12
                    | (plane & 0x0ff) << 16 
                    | (gate & 0x03F) << 24 
                    | (data & 3) << 30);
            }

            /// <summary>
            /// Yields the first data block of each live slot, which is the header block plus one.
            /// </summary>
            public IEnumerable<int> GetMatrixBlocks()
            {
                for (int i = 0; i < 31; i++)
                {
                    if (GetMatrixStatus(i) == EcatMatrixStatus.Deleted)
                        continue;
                    yield return GetSubheaderBlock(i) + 1;
                }
            }

            public IEnumerable<int> GetSubheaderBlocks()
            {
                for (int i = 0; i < 31; i++)
                {
                    if (GetMatrixStatus(i) == EcatMatrixStatus.Deleted)
                        continue;
                    yield return GetSubheaderBlock(i);
                }
            }

            /// <summary>
            /// Decodes only the frame and the low plane byte from the id. The high plane bits,
            /// gate, data and bed are dropped, so ids that differ only there sort as equal.
            /// </summary>
            private MatrixInfo GetMatrixInfo(int i)
            {
                int id = GetMatrixId(i);
                MatrixInfo mi;
                mi.Frame = id & 511;
                mi.Plane = (id >> 16) & 255;
                mi.DataStart = GetMatrixDataStart(i);
                mi.SubHeaderBlock = GetSubheaderBlock(i);
                return mi;
            }

            public IEnumerable<MatrixInfo> GetMatrixInfos()
            {
                // Built eagerly into a list so callers can AddRange and sort it.
                List<MatrixInfo> infos = new List<MatrixInfo>();
            
                for (int i = 0; i < 31; i++)
                {
                    if (GetMatrixStatus(i) == EcatMatrixStatus.Deleted)
                        continue;
                    infos.Add(GetMatrixInfo(i));
                }
                return infos;
            }

            public IEnumerable<int> GetSubheaderPositions()
            {
                for (int i = 0; i < 31; i++)
                {
                    if (GetMatrixStatus(i) == EcatMatrixStatus.Deleted)
                        continue;
                    yield return GetSubheaderPosition(i);
                }
            }

            public EcatDirectoryBlock(int bNumber, int entries, int prev, int next, ByteOrder bo)
                : this(bNumber, bo)
            {
                // Each block has 31 slots, so the free count is whatever remains after the used
                // ones.
                FreeEntries = 31 - entries;
                UsedEntries = entries;
                PreviousBlock = prev;
                NextBlock = next;
            }

            public EcatDirectoryBlock(int bNumber, ByteOrder bo): base(bNumber, bo)
            {
            }

            public EcatDirectoryBlock(byte[] bytes, int bNumber, ByteOrder bo): base(bytes, bNumber, bo)
            {
            }

            public EcatDirectoryBlock(FileInfo file, int block, ByteOrder bo): base(file, block, bo)
            {
            }
        }

        /// <summary>
        /// Sort key for matrices. Ordering uses frame and plane only, not where the data lies.
        /// </summary>
        public struct MatrixInfo : IComparable<MatrixInfo>
        {
            public int DataStart;
            public int Frame;
            public int Plane;
       
            public int SubHeaderBlock;

            /// <summary>
            /// The parameter order (frame, plane, subheader block, data start) differs from the
            /// field order.
            /// </summary>
            public MatrixInfo(int f, int p, int s, int d)
            {
                DataStart = d;
                Frame = f;
                Plane = p;
                SubHeaderBlock = s;
            }

            public int CompareTo(MatrixInfo other)
            {
                int result = Frame.CompareTo(other.Frame);
                if (result == 0)
                    result = Plane.CompareTo(other.Plane);
                return result;
            }
        }

        /// <summary>
        /// Directory blocks in chain order. Index 0 is the block at FirstBlock.
        /// </summary>
        private List<EcatDirectoryBlock> directoryList = new List<EcatDirectoryBlock>();

        public EcatMatrixDirectory(Dimensions dims, DataType dt)
        {
            int frames = dims.Frames;
            int block = FirstBlock;
            // Number of directory blocks needed at 31 frames each. For example, 70 frames gives 1
            // + 69/31 = 3 blocks, and 0 frames still gives 1 empty block.
            int entries = 1 + (frames - 1)/31;
            int matrixBytes = dims.FrameSize*dt.Encoding.BytesPerValue;
            // The first matrix header goes right after the directory blocks. With 3 directory
            // blocks at 2, 3 and 4, the first header is block 5.
            int currentBlockNumber = FirstBlock + entries;

            for (int i = 0; i < entries; i++)
            {
                // set frames per entry to frames left up to 31
                int thisEntry = frames > 31 ? 31 : frames;
                // Each block links to its numeric neighbours; the two ends are overwritten after
                // the loop.
                EcatDirectoryBlock currentBlock = new EcatDirectoryBlock(block,
                                                   thisEntry, block - 1, block + 1, dt.ByteOrder);
                for (int j = 0; j < thisEntry; j++)
                {
                    // Each entry returns the block after its data, which becomes the next frame's
                    // header block, so frames are packed back to back in entry order. The id
                    // names frame i*31+j+1, plane 1.
                    currentBlock.SetMatrixId(j, i * 31 + j + 1, 1, 0, 0, 0);
                    currentBlockNumber = 
                        currentBlock.SetMatrixEntry(j, currentBlockNumber, matrixBytes);
                }
                directoryList.Add(currentBlock);
                frames -= thisEntry;
                block++;                
            }
            directoryList[0].PreviousBlock = block;
            // Points the last block back at FirstBlock, which is the stop test the file-reading
            // constructor uses.
            directoryList[directoryList.Count - 1].NextBlock = FirstBlock;
        }

        /// <summary>
        /// Rebuilds the chain by following NextBlock from FirstBlock until a block points back to
        /// it.
        /// </summary>
        public EcatMatrixDirectory(FileInfo file, ByteOrder bo)
        {
            var current = new EcatDirectoryBlock(file, FirstBlock, bo);
            directoryList.Add(current);
            var visitedBlocks = new HashSet<int> { FirstBlock };
            while (current.NextBlock != FirstBlock)
            {
                int next = current.NextBlock;
                // A block reached twice means the links form a loop that never returns to
                // FirstBlock. Throwing here stops an endless read.
                if (!visitedBlocks.Add(next))
                    throw new InvalidDataException("ECAT matrix directory chain refers back to block " + next + ".");
                current = new EcatDirectoryBlock(file, next, bo);
                directoryList.Add(current);
            }
        }

        public void Write(Stream s)
        {
            // Blocks are written in chain order. Where each one lands in the stream depends on
            // EcatBlock.Write.
            foreach (var directoryBlock in directoryList)
            {
                directoryBlock.Write(s);
            }
        }

        /// <summary>
        /// Gathers live entries from all blocks and sorts them by frame then plane. List.Sort is
        /// not stable, so entries with equal frame and plane may come out in any order. The work
        /// runs when enumeration starts.
        /// </summary>
        public IEnumerable<int> GetSubheaderBlocks()
        {
            List<MatrixInfo> infos = new List<MatrixInfo>();
            foreach (var block in directoryList)
            {
                infos.AddRange(block.GetMatrixInfos());
            }
            infos.Sort();

            foreach (var matrixInfo in infos)
            {
                yield return matrixInfo.SubHeaderBlock;
            }
        }

        /// <summary>
        /// First data block of each live entry, in chain and slot order, without sorting. Its order
        /// can differ from the sorted methods.
        /// </summary>
        public IEnumerable<int> GetMatrixBlocks()
        {
            foreach (var entryBlocks in directoryList)
            {
                foreach (var matrixBlock in entryBlocks.GetMatrixBlocks())
                {
                    yield return matrixBlock;
                }
            }
        }

        /// <summary>
        /// Byte offsets of the headers in chain and slot order, without sorting.
        /// </summary>
        public IEnumerable<int> GetHeaderPositions()
        {
            foreach (var entryBlocks in directoryList)
            {
                foreach (var subheaderPosition in entryBlocks.GetSubheaderPositions())
                {
                    yield return subheaderPosition;
                }
            }
        }

        /// <summary>
        /// Same sort as GetSubheaderBlocks, but yields data byte offsets, so the two sequences line
        /// up entry for entry.
        /// </summary>
        public IEnumerable<int> GetMatrixPositions()
        {
            List<MatrixInfo> infos = new List<MatrixInfo>();
            foreach (var block in directoryList)
            {
                infos.AddRange(block.GetMatrixInfos());
            }
            infos.Sort();

            foreach (var matrixInfo in infos)
            {
                yield return matrixInfo.DataStart;
            }
        }

        /// <summary>
        /// Indexes by position in the chain, not by block number. A set replaces the list entry,
        /// and it only reaches the stream through Write.
        /// </summary>
        public EcatDirectoryBlock this[int i]
        {
            get { return directoryList[i]; }
            set { directoryList[i] = value; }
        }
    }
}
