/*
 * Tests that each image file format the library writes is detected, opened and read back with the
 * same geometry, frame times and voxel values. Further tests cover Interfile header handling,
 * microPET calibration units, raw data files, the bitmap fallback and Ecat63 detection. Make
 * builds a small dynamic image in memory, and AssertSame checks a file read back against it.
 * TempDir gives each test its own folder and deletes it on Dispose.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using ValleVik;
using ValleVik.Common;
using ValleVik.Image;
using ValleVik.Image.Interfile;
using Xunit;

#pragma warning disable CA1416 // System.Drawing runs on Linux with libgdiplus and EnableUnixSupport

namespace ValleVik.Tests.Image
{
	using ValleVik.Image;
	using Img = ValleVik.Image.Image;
	using FileType = ValleVik.Image.ImageFile.ImageFileType;

	/// <summary>
	/// A folder of its own under the temp path.
	/// </summary>
	public sealed class TempDir : IDisposable
	{
		/// <summary>
		/// A GUID without separators keeps each folder unique, and the indexer joins a file name
		/// onto it.
		/// </summary>
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vv" + Guid.NewGuid().ToString("n"));
		public TempDir() { Directory.CreateDirectory(Path); }
		public string this[string name] => System.IO.Path.Combine(Path, name);
		/// <summary>
		/// Deletes recursively, taking every file the test wrote.
		/// </summary>
		public void Dispose() { Directory.Delete(Path, true); }
	}

	public class ImageFileTests
	{
		/// <summary>
		/// 4 columns, 3 rows, 2 planes and 3 frames: 12 voxels per plane, 24 per frame, 72 in all.
		/// </summary>
		internal static readonly Dimensions Dims = new Dimensions(4, 3, 2, 3);

		/// <summary>
		/// 4x3x2 planes, 3 frames of 60 s, voxels 2x2x3 mm, value 3i+1 at voxel i.
		/// </summary>
		internal static ImageFile Make(FileType t, DataEncoding.SupportedTypes e = DataEncoding.SupportedTypes.Int16Bits)
		{
			GenericHeader h = new GenericHeader(Dims, (DataEncoding)e);
			h.VoxelSize = new Voxel(2, 2, 3);
			h.FrameTimes = new StartEndTimeSeries(new double[] { 0, 60, 120 }, new double[] { 60, 120, 180 }, TimeUnit.Second);
			h.AcquisitionType = AcquisitionType.Dynamic;
			// Voxel i holds 3i + 1, so the whole-number values run from 1 to 214.
			float[] v = Enumerable.Range(0, (int)Dims.Voxels).Select(i => 3f * i + 1).ToArray();
			return ImageFile.Create(h, new Img(v, Dims, (DataEncoding)e), t);
		}

		internal static void AssertSame(ImageFile r)
		{
			Dimensions d = r.Header.Dimensions;
			Assert.Equal(new[] { 4, 3, 2, 3 }, new[] { d.Columns, d.Rows, d.Planes, d.Frames });
			Assert.Equal(2, r.Header.VoxelSize.SizeX, 4);
			Assert.Equal(2, r.Header.VoxelSize.SizeY, 4);
			Assert.Equal(3, r.Header.VoxelSize.SizeZ, 4);
			Assert.Equal(new double[] { 0, 60, 120 }, r.Header.FrameTimes.StartTimes.GetValues(TimeUnit.Second));
			Assert.Equal(new double[] { 60, 60, 60 }, r.Header.FrameTimes.Durations.GetValues(TimeUnit.Second));
			// Make stores 16-bit values by default, so each voxel is compared within 0.05, not
			// exactly.
			for (int i = 0; i < Dims.Voxels; i++)
				Assert.True(Math.Abs(r.Image[i] - (3 * i + 1)) < 0.05, "voxel " + i + ": " + r.Image[i]);
		}

		[Theory]
		[InlineData(FileType.Analyze75, "a", "a.hdr")]
		[InlineData(FileType.Nifti, "n", "n.img")]
		[InlineData(FileType.Ecat7, "e.v", "e.v")]
		[InlineData(FileType.Ecat63, "e.img", "e.img")]
		[InlineData(FileType.Interfile, "i", "i")]
		[InlineData(FileType.MicroPET, "m", "m.img")]
		public void EachFormatIsWrittenDetectedAndReadBack(FileType t, string name, string open)
		{
			using (TempDir dir = new TempDir())
			{
				Make(t).WriteFile(dir[name]);
				Assert.Equal(t, ImageFile.GetFileType(dir[open]));
				AssertSame(ImageFile.Open(dir[open]));
			}
		}
	
		[Fact] // Interfile keeps the case of values and the dose time, and takes only its own frames
		public void InterfileKeepsCaseDoseTimeAndOwnFrames()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFile f = Make(FileType.Interfile);
				f.Header.PatientInfo = new PersonInfo(new PersonName("Doe, John"), "P0042", "", Sex.Male, new DateTime(1950, 3, 4), 1.7, 70, "");
				f.Header.Modality = ImageModality.PositronEmissionTomography;
				f.Header.StudyStartTime = new DateTime(2020, 4, 3, 14, 30, 0);
				f.Header.DoseStartTime = new DateTime(2020, 4, 3, 14, 28, 0);
				f.Header.InjectedDose = new DataQuantity(370.5, DataUnit.MegaBecquerel);
				// Scan12 begins with Scan1, so opening Scan1 must not pick up Scan12's files.
				f.WriteFile(dir["Scan1"]);
				Make(FileType.Interfile, DataEncoding.SupportedTypes.Float32Bits).WriteFile(dir["Scan12"]);
				ImageFile r = ImageFile.Open(dir["Scan1"]);
				AssertSame(r);
				Assert.Equal("P0042", r.Header.PatientInfo.Id);
				Assert.Equal(ImageModality.PositronEmissionTomography, r.Header.Modality);
				Assert.Equal(new DateTime(2020, 4, 3, 14, 28, 0), r.Header.DoseStartTime);
				Assert.Equal(370.5, r.Header.InjectedDose.Value, 3);
				string cwd = Directory.GetCurrentDirectory();
				// The current directory is shared by the whole process, so it is restored in
				// finally.
				Directory.SetCurrentDirectory(dir.Path);
				try { AssertSame(ImageFile.Open("Scan1")); } // a bare name, in the current folder
				finally { Directory.SetCurrentDirectory(cwd); }
				foreach (string h in Directory.GetFiles(dir.Path, "Scan12*.hdr")) // 4-byte values in a "signed integer" format are integers
				{
					// The header now declares signed integers, and each 4-byte big-endian float in
					// the data file, whose path is the header path without .hdr, is rewritten as
					// the matching Int32; the values are whole, so nothing is lost.
					File.WriteAllText(h, File.ReadAllText(h).Replace("!number format:=signed", "!number format:=signed integer"));
					byte[] b = File.ReadAllBytes(h[..^4]);
					for (int i = 0; i < b.Length; i += 4)
						BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(i), (int)BinaryPrimitives.ReadSingleBigEndian(b.AsSpan(i)));
					File.WriteAllBytes(h[..^4], b);
				}
				AssertSame(ImageFile.Open(dir["Scan12"]));
			}
			// an entry read past the last line has no values; markers sort to the ends from either side
			InterfileHeaderEntry none = new InterfileHeaderEntry(new StringReader("")), entry = new InterfileHeaderEntry("a", "1");
			Assert.Equal("", none.Value);
			Assert.Empty(none.GetInts());
			// !INTERFILE sorts before an ordinary entry, and !END OF INTERFILE sorts after it.
			Assert.True(entry.CompareTo(new InterfileHeaderEntry("!INTERFILE")) > 0 && entry.CompareTo(new InterfileHeaderEntry("!END OF INTERFILE")) < 0);
		}

		[Fact] // microPET values are stored in the unit of the calibration code written
		public void MicroPETStoresValuesInItsCalibrationUnit()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFile f = Make(FileType.MicroPET);
				f.Header.Dataunit = DataUnit.KiloBecquerelsPerMillilitre;
				f.WriteFile(dir["m"]);
				ImageFile r = ImageFile.Open(dir["m.img"]);
				// Voxel 2 holds 7, and converted to kBq/ml it reads 7 again.
				Assert.Equal(7, Unit.ConvertValue(r.Header.Dataunit, DataUnit.KiloBecquerelsPerMillilitre, r.Image[2]), 2);
				// Changing the header's calibration code to 1 changes the unit read back: a stored
				// 1 then converts to 37 Bq/ml.
				File.WriteAllText(dir["m.img.hdr"], File.ReadAllText(dir["m.img.hdr"]).Replace("calibration_units 2", "calibration_units 1"));
				Assert.Equal(37, Unit.ConvertValue(ImageFile.Open(dir["m.img"]).Header.Dataunit, DataUnit.BecquerelsPerMillilitre, 1), 6);
			}
		}

		[Fact] // raw images: the values themselves at the path, header text beside it
		public void RawIsWrittenAndReadWithItsHeaderText()
		{
			using (TempDir dir = new TempDir())
			{
				Make(FileType.RawImage, DataEncoding.SupportedTypes.Float32Bits).WriteFile(dir["r.raw"]);
				// The data file holds only the values: 4 bytes per float times 72 voxels, 288
				// bytes.
				Assert.Equal(4 * Dims.Voxels, new FileInfo(dir["r.raw"]).Length);
				AssertSame(ImageFile.Open(dir["r.raw"], true, FileType.RawImage));
				// Opened through a header name, the raw reader finds no file.
				Assert.Throws<FileNotFoundException>(() => ImageFile.Open(dir["r.hdr"], true, FileType.RawImage));
			}
		}

		[Fact] // what no format claims is read as a bitmap
		public void PngIsReadAsABitmap()
		{
			using (TempDir dir = new TempDir())
			{
				using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(3, 2))
				{
					b.SetPixel(0, 0, System.Drawing.Color.White);
					b.SetPixel(2, 1, System.Drawing.Color.FromArgb(128, 128, 128));
					b.Save(dir["p.png"], System.Drawing.Imaging.ImageFormat.Png);
				}
				Assert.Equal(FileType.BitMap, ImageFile.GetFileType(dir["p.png"]));
				ImageFile f = ImageFile.Open(dir["p.png"]);
				Assert.Equal(new[] { 3, 2, 1 }, new[] { f.Header.Dimensions.Columns, f.Header.Dimensions.Rows, f.Header.Dimensions.Planes });
				// Pixel (0,0) is white and reads 1, pixel (1,0) was never set and reads 0, and
				// index 5 (row 1, column 2) reads 128/255.
				Assert.Equal(1, f.Image[0], 3);
				Assert.Equal(0, f.Image[1], 3);
				Assert.Equal(128 / 255.0, f.Image[5], 3);
				// A bitmap cannot be written.
				Assert.Throws<NotSupportedException>(() => f.WriteFile(dir["q"]));
			}
		}

		[Fact]
		public void Ecat63CheckRejectsEveryOtherFormatAndNeverThrows()
		{
			using (TempDir dir = new TempDir())
			{
				Make(FileType.Ecat7).WriteFile(dir["e.v"]);
				Make(FileType.Nifti).WriteFile(dir["n"]);
				Make(FileType.MicroPET).WriteFile(dir["m"]);
				File.WriteAllText(dir["t.txt"], new string('x', 3000));
				File.WriteAllBytes(dir["z.bin"], new byte[4000]);
				// The list covers other formats' headers and data files, text, zeros, a missing
				// file and the folder itself, since dir[""] is the folder path; CheckFormat must
				// return false for each.
				foreach (string f in new[] { "e.v", "n.hdr", "n.img", "m.img", "m.img.hdr", "t.txt", "z.bin", "none", "" })
					Assert.False(ValleVik.Image.Ecat.Ecat63File.CheckFormat(dir[f]), f);
				// A text file that no format claims falls through to BitMap.
				Assert.Equal(FileType.BitMap, ImageFile.GetFileType(dir["t.txt"]));
			}
		}
	}
}
