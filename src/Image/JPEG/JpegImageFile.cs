/*
 * Reads a bitmap file as a single-channel float image and refuses to write one. ReadHeader builds
 * a JpegHeader from a System.Drawing Bitmap, and ReadImageData opens the file again and wraps it
 * in BitmapReader. BitmapReader yields each pixel's brightness, from 0 to 1, in row-major order.
 * Because ReadImageData is overridden without calling the base, no store redirection happens, so
 * the throwing plane-position hook is never reached when reading.
 */
using System;
using System.IO;
using System.Drawing;
using ValleVik.Common;
using ValleVik.Image.Ecat;
using ValleVik.Data.Sif;

namespace ValleVik.Image.JPEG
{
    internal class JpegImageFile : ImageFile
    {
        protected override void ReadImageData(string basePath, bool readAllData)
        {
            // readAllData is ignored; pixels are read on demand through BitmapReader.
            Bitmap bm = new Bitmap(basePath);
            Image = new Image(new BitmapReader(bm), Header.Dimensions, Header.Datatype);
        }
        protected override ScalingType ScalingType => ScalingType.ImageScaling;

        protected override ImageFileType FileType => ImageFileType.BitMap;

        protected override ImageHeader CopyHeader(ImageHeader h)
        {
            throw new NotSupportedException("Bitmap headers cannot be copied");
        }

        protected override ImageHeader ReadHeader(string basePath)
        {
            Bitmap bm = new Bitmap(basePath);
            return new JpegHeader(bm);
        }

        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath)
        {
            throw new NotSupportedException("Writing bitmap images is not supported");
        }

        protected override FileInfo GetDataFileForPlane(int i, string basePath)
        {
            return new FileInfo(basePath);
        }

        protected override int GetFilePositionForPlane(int i)
        {
            throw new NotSupportedException("Bitmap images have no plane file positions");
        }

        protected override ValleVik.Image.Scaling GetScalingForPlane(int i)
        {
            return new Scaling();
        }

        /// <summary>
        /// A pixel index maps to x = index % Width and y = index / Width.
        /// </summary>
        private class BitmapReader : IArray<float>, IReadable<float>
        {
            private Bitmap bm;
            private long readPos;

            public BitmapReader(Bitmap b)
            {
                bm = b;
            }

            public long Length
            {
                get { return bm.Width * bm.Height; }
            }

            public int Read(float[] buffer, int index, long position, int count)
            {
                int read = 0;
                // Reading can start mid-row: with Width 100, position 250 begins at x 50 of row 2.
                // Later rows restart at x 0 until count values have been read or the bitmap ends.
                int x = (int)(position % bm.Width);
                int y = (int)(position / bm.Width);
                for (; y < bm.Height; y++)
                {
                    for (; x < bm.Width && read < count; x++)
                    {
                        buffer[index++] = bm.GetPixel(x, y).GetBrightness();
                        read++;
                    }
                    x = 0;
                }
                return read;
            }

            public float this[int index]
            {
                get
                {
                    int x = index % bm.Width;
                    int y = index / bm.Width;
                    return bm.GetPixel(x, y).GetBrightness();
                }
            }

            public int Read(float[] buffer, int index, int length)
            {
                // Sequential reads continue from readPos, which ResetRead sets back to 0.
                int read = Read(buffer, index, readPos, length);
                readPos += read;
                return read;
            }

            public void ResetRead()
            {
                readPos = 0;
            }
        }
    }
}
