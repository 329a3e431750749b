/*
 * Tests of operations on images and headers. They cover metadata kept through Ecat7, microPET and
 * Interfile, sub-images, flips and indexing, Nifti orientation and the Ecat7 header layout. Also
 * covered are curves taken across frames, format conversion, SIF and unit side files, packed
 * masks, isotopes and corrections, progress events, encodings in memory, and geometry. Values
 * builds the same 3i + 1 image as ImageFileTests.Make, indexed by column, then row, then plane,
 * then frame over 4×3×2×3; TempDir is used wherever files are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValleVik;
using ValleVik.Common;
using ValleVik.Data.Sif;
using ValleVik.Image;
using ValleVik.Image.Masks;
using ValleVik.Image.Utility;
using Xunit;

namespace ValleVik.Tests.Image
{
	using Img = ValleVik.Image.Image;
	using FileType = ValleVik.Image.ImageFile.ImageFileType;

	public class ImageOperationTests
	{
		static Img Values(Dimensions d, DataEncoding e) => new Img(Enumerable.Range(0, (int)d.Voxels).Select(i => 3f * i + 1).ToArray(), d, e);

		[Theory]
		[InlineData(FileType.Ecat7, "e.v")]
		[InlineData(FileType.MicroPET, "m.img")]
		[InlineData(FileType.Interfile, "i")]
		public void HeaderMetadataIsKept(FileType t, string name)
		{
			using (TempDir dir = new TempDir())
			{
				ImageFile f = ImageFileTests.Make(t);
				f.Header.PatientInfo = new PersonInfo(new PersonName("Doe, John"), "p12", "", Sex.Female, new DateTime(1950, 3, 4), 1.7, 70, "");
				f.Header.Isotope = Isotope.Parse("18F");
				f.Header.InjectedDose = new DataQuantity(370, DataUnit.MegaBecquerel);
				f.Header.StudyDescription = "study";
				f.Header.StudyStartTime = new DateTime(2020, 4, 3, 14, 30, 5, DateTimeKind.Local);
				f.WriteFile(dir[name]);
				ImageHeader h = ImageFile.Open(dir[name]).Header;
				Assert.Equal("p12", h.PatientInfo.Id);
				// The isotope name is compared ignoring case, and its half-life in seconds is the
				// F-18 value, 6586.2.
				Assert.Equal("F-18", h.Isotope.Name, true);
				Assert.Equal(6586.2, h.Isotope.Halflife(TimeUnit.Second), 1);
				Assert.Equal(370, h.InjectedDose.Convert(DataUnit.MegaBecquerel), 2);
				Assert.Equal("study", h.StudyDescription);
				// DateTime equality ignores Kind, so the Local time written compares equal to this
				// Unspecified one.
				Assert.Equal(new DateTime(2020, 4, 3, 14, 30, 5), h.StudyStartTime);
				// The same id is also reached through the header's field indexer.
				Assert.Equal("p12", h[HeaderValue.HeaderField.PatientId].GetString(""));
				Assert.NotEmpty(h.Childs);
			}
		}

		[Fact]
		public void SubImagesAndEditing()
		{
			Img img = Values(ImageFileTests.Dims, DataEncoding.Int16Bits);
			// Frame 1 starts at voxel 24 (3 × 24 + 1 = 73), and plane 3 counts across frames, so
			// it starts at voxel 36 (109).
			Assert.Equal(73, img.GetFrame(1)[0], 2);
			Assert.Equal(109, img.GetPlane(3)[0], 2);
			// The second array is an exclusive end: 3 − 1, 3 − 1, 2 − 0 and 2 − 1 give 2×2×2×1.
			Img c = img.Crop(new[] { 1, 1, 0, 1 }, new[] { 3, 3, 2, 2 });
			Assert.Equal(new[] { 2, 2, 2, 1 }, new[] { c.Dimensions.Columns, c.Dimensions.Rows, c.Dimensions.Planes, c.Dimensions.Frames });
			// c[0] is column 1, row 1, plane 0, frame 1, which is index 1 + 4 + 24 = 29; c[7] is
			// column 2, row 2, plane 1, frame 1, which is 2 + 8 + 12 + 24 = 46.
			Assert.Equal(3 * (1 + 4 + 24) + 1, c[0], 2);
			Assert.Equal(3 * (2 + 8 + 12 + 24) + 1, c[7], 2);
			// Only frame 2, voxels 48 to 71, is doubled; voxel 47 in frame 1 keeps its value.
			img.MultiplyFrame(2, 2);
			Assert.Equal(2 * (3 * 48 + 1), img[48], 1);
			Assert.Equal(3 * 47 + 1, img[47], 2);
			img.SetFrame(0, img.GetFrame(2));
			Assert.Equal(img[48], img[0]);
			float[] b = img.ToArray();
			img.WriteScaled(b, 0);
			Assert.Equal(3 * 47 + 1, b[47]); // the caller's buffer keeps its values
			Img n = Values(ImageFileTests.Dims, DataEncoding.Int16Bits);
			n.Multiply(-1); // a negative slope turns the order of the stored values round
			Assert.Equal(-(3 * 71 + 1), n.Min, 1);
			Assert.Equal(-1, n.Max, 1);
			n.Multiply(2); // statistics follow the change
			Assert.Equal(-2, n.Max, 1);
		}

		[Fact]
		public void FlipsAddUpAndCoordinatesIndexAllAxes()
		{
			Img img = Values(ImageFileTests.Dims, DataEncoding.Int16Bits);
			// Column 1, row 2, plane 1, frame 2 is index 1 + 4·2 + 12·1 + 24·2 = 69.
			Assert.Equal(3 * (1 + 4 * 2 + 12 * 1 + 24 * 2) + 1, img[new[] { 1, 2, 1, 2 }], 2);
			img.FlipRows();
			// With the rows flipped, the first voxel is row 2, column 0: index 8.
			Assert.Equal(3 * 8 + 1, img.First(), 2);
			float[] all = new float[72];
			img.ReadScaled(all, 0); // rows flipped into a float buffer over 16-bit values
			Assert.Equal(img, all);
			img.FlipColumns();
			// With the columns flipped too, it is row 2, column 3: index 11.
			Assert.Equal(3 * 11 + 1, img.First(), 2);
			img.FlipPlanes();
			// With the planes flipped, it is plane 1 of frame 0: index 12 + 11 = 23.
			Assert.Equal(3 * (12 + 11) + 1, img.First(), 2);
			// Plane 2 is frame 1's first plane, stored second in that frame, with rows and columns flipped.
			Assert.Equal(3 * 47 + 1, img.GetPlane(2)[0], 2);
			// A crop keeps each plane's own scaling: planes differ in scale here.
			Img c = img.Crop(new[] { 0, 0, 0, 0 }, new[] { 4, 3, 1, 1 });
			// The crop's first voxel is the flipped first voxel, index 23.
			Assert.Equal(3 * 23 + 1, c.First(), 2);
			// Every read path follows the flips, as enumeration does.
			img.FlipFrames();
			float[] read = new float[72];
			img.Read(read, 0, 0L, 72);
			// After the frames are flipped as well, Read, the indexer and GetFrame must all agree
			// with enumeration.
			Assert.Equal(img, read);
			Assert.Equal(img, Enumerable.Range(0, 72).Select(i => img[i]));
			Assert.Equal(img.Take(24), img.GetFrame(0));
		}

		[Fact] // a constant image (slope 0) and rotated axes, from the qform and from an sform-only header
		public void NiftiKeepsConstantValuesAndAxes()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFile f = ImageFileTests.Make(FileType.Nifti);
				f.Image = new Img(Enumerable.Repeat(5f, 72).ToArray(), Dims, DataEncoding.Int16Bits);
				double c = Math.Sqrt(0.75);
				f.Header.XDirection = new Point(c, 0, -0.5);
				f.Header.ZDirection = new Point(0.5, 0, c);
				f.WriteFile(dir["n"]);
				ImageFile r = ImageFile.Open(dir["n.hdr"]);
				// Every voxel of the constant image must come back as 5.
				Assert.All(r.Image, v => Assert.Equal(5, v));
				ImageHeader h = r.Header;
				// The directions form a 30° turn about y (cos 30° = √0.75, sin 30° = 0.5), and y
				// must come back as 0, 1, 0, each value compared at three decimals.
				Assert.Equal(new[] { c, 0, -0.5, 0, 1, 0, 0.5, 0, c }.Select(v => Math.Round(v, 3)), new[] { h.XDirection, h.YDirection, h.ZDirection }.SelectMany(p => p.ToArray()).Select(v => Math.Round(v, 3)));

				byte[] b = File.ReadAllBytes(dir["n.hdr"]);
				new byte[] { 0, 0, 1, 0 }.CopyTo(b, 252); // qform_code 0, sform_code 1
				// The 12 floats fill srow_x, srow_y and srow_z, which NIfTI-1 stores as 48 bytes
				// from byte 280.
				Buffer.BlockCopy(new[] { 0.866f, -0.5f, 0, 0, 0.5f, 0.866f, 0, 0, 0, 0, 1, 0 }, 0, b, 280, 48);
				File.WriteAllBytes(dir["n.hdr"], b);
				// The expected x direction is the first column of these rows, 0.866, 0.5, 0, with
				// its sign turned.
				Assert.Equal(new[] { -0.866, -0.5, 0 }, ImageFile.Open(dir["n.hdr"]).Header.XDirection.ToArray().Select(v => Math.Round(v, 3)));
			}
		}

		[Fact] // the main header gives the volume file type, each subheader the volume's three dimensions
		public void Ecat7HeadersDescribeTheVolume()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFileTests.Make(FileType.Ecat7).WriteFile(dir["e.v"]);
				byte[] b = File.ReadAllBytes(dir["e.v"]);
				// s16 reads a big-endian 16-bit value at a byte offset.
				Func<int, int> s16 = i => b[i] << 8 | b[i + 1];
				// Blocks are 512 bytes and the stored block number counts from 1, hence the − 1.
				int sub = 512 * (b[535] - 1); // the first directory entry's subheader block
				// Offset 50 of the main header must hold 7, and the subheader fields at 4, 6 and 8
				// give 4, 3 and 2: the columns, rows and planes.
				Assert.Equal(new[] { 7, 3, 4, 3, 2 }, new[] { s16(50), s16(sub + 2), s16(sub + 4), s16(sub + 6), s16(sub + 8) });
			}
		}

		[Fact]
		public void CurvesFromAnImage()
		{
			Img img = Values(ImageFileTests.Dims, DataEncoding.Int16Bits);
			float[] c = new float[3];
			// The expected values are voxels 17, 41 and 65, one per frame and 24 apart; 17 is one
			// plane of 12 voxels plus 5.
			img.GetCurve(c, 0, 1, 5);
			Assert.Equal(new float[] { 3 * 17 + 1, 3 * 41 + 1, 3 * 65 + 1 }, c.Select(v => (float)Math.Round(v, 2)));
			Assert.Equal(new double[] { 3 * 17 + 1, 3 * 41 + 1, 3 * 65 + 1 }, ImageCurve.GetCurve(img, 17).GetValues().Select(v => Math.Round(v, 2)));
			// There is one curve per voxel of a frame, so 24.
			Assert.Equal(24, ImageCurve.GetCurves(img).Count());
		}

		[Fact]
		public void ConvertBetweenFormats()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFileTests.Make(FileType.Ecat7).WriteFile(dir["e.v"]);
				// Read followed by WriteFile with an explicit type converts the Ecat7 file to
				// Interfile.
				ImageFile.Read(dir["e.v"]).WriteFile(dir["i"], FileType.Interfile);
				ImageFileTests.AssertSame(ImageFile.Open(dir["i"]));
			}
		}

		[Fact]
		public void ConversionConvertsValuesToTheFormatsEncoding()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFile f = ImageFileTests.Make(FileType.Interfile);
				f.Header.Datatype = DataEncoding.Float64Bits;
				f.Image = Values(ImageFileTests.Dims, DataEncoding.Float64Bits);
				f.WriteFile(dir["i"]);
				ImageFile r = ImageFile.Open(dir["i"]);
				// Interfile stores the values as 32-bit floats even though the header asked for
				// 64-bit.
				Assert.Equal(DataEncoding.Float32Bits, r.Header.Datatype.Encoding);
				ImageFileTests.AssertSame(r);
			}
		}

		[Fact]
		public void SifAndUnitSideFiles()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFile f = ImageFileTests.Make(FileType.Analyze75);
				f.WriteFile(dir["a"]);
				// The .unt file beside the Analyze files sets the unit read back.
				File.WriteAllText(dir["a.unt"], "kBq/ml\n");
				ImageFile r = ImageFile.Open(dir["a.img"]);
				Assert.Equal("kBq/ml", r.Header.Dataunit.UnitString);
				Assert.Equal(new double[] { 0, 60, 120 }, r.Header.FrameTimes.StartTimes.GetValues(TimeUnit.Second));

				SifFile sif = new SifFile();
				// Writing the Analyze file also left a.sif beside it.
				sif.ReadFile(dir["a.sif"]);
				Assert.Equal(new double[] { 60, 120, 180 }, sif.Times.EndTimes.GetValues(TimeUnit.Second));
				// Prompts are the frame mean times the duration in ms times 100.
				Assert.InRange(sif.Prompts[1] / ((3 * 35.5 + 1) * 60000 * 100), 0.9999, 1.0001);
				sif.Times = new StartEndTimeSeries(new double[] { 0, 10, 20 }, new double[] { 10, 20, 40 }, TimeUnit.Second);
				sif.WriteFile(dir["a.sif"]);
				// ReadTimesFromSif replaces the frame times with those of the rewritten SIF, so
				// the durations are 10, 10 and 20 s.
				r.ReadTimesFromSif(dir["a.img"]);
				Assert.Equal(new double[] { 10, 10, 20 }, r.Header.FrameTimes.Durations.GetValues(TimeUnit.Second));
			}
		}

		[Fact]
		public void MaskAlgebra()
		{
			Dimensions d = new Dimensions(4, 3, 2);
			// The runs alternate in sign, negative for unmasked voxels and positive for masked
			// ones, so a covers voxels 3 to 7 and b voxels 6 to 9 out of 24.
			PackedMask a = new PackedMask(d, new[] { -3, 5, -16 });
			PackedMask b = new PackedMask(d, new[] { -6, 4, -14 });
			Assert.Equal(5, a.MaskedVoxelCount);
			Assert.True(a[7] && !a[8]);
			// The union is 3 to 9, a without b is 3 to 5, and inverting a's 5 voxels leaves 19.
			Assert.Equal(Enumerable.Range(3, 7), MaskUtils.Union(a, b).MaskIndex);
			Assert.Equal(new[] { 3, 4, 5 }, MaskUtils.Exclude(a, b).MaskIndex);
			Assert.Equal(19, MaskUtils.Invert(a).MaskedVoxelCount);
			// Masks with different dimensions cannot be combined.
			Assert.Throws<JALTETORException>(() => MaskUtils.Union(a, new PackedMask(new Dimensions(4, 6, 1), new[] { -24 })));
		}

		[Fact]
		public void CorrectionsDecayAndIsotopes()
		{
			Assert.Equal(6586.2, Isotope.Parse("18F").Halflife(TimeUnit.Second), 6);
			// Different spellings of the same isotope return the same instance, while a tracer
			// name such as FDG gives Unknown.
			Assert.Same(Isotope.Parse("F-18"), Isotope.Parse("[18F]"));
			Assert.Equal(122.24 / 60, Isotope.O15.Halflife(TimeUnit.Minute), 6);
			Assert.Same(Isotope.Unknown, Isotope.Parse("FDG"));
			ImageCorrection[] cs = {
				new ImageCorrection(ImageCorrection.CorrectionType.Decay, 2, false),
				new ImageCorrection(ImageCorrection.CorrectionType.Calibration, 3, true) };
			// With false, only the decay coefficient 2 is combined; with true, both are, 2 × 3 =
			// 6.
			Assert.Equal(2, ImageCorrection.CombinedCorrection(cs, false).Coefficient);
			Assert.Equal(6, ImageCorrection.CombinedCorrection(cs, true).Coefficient);
			Assert.True(ImageCorrection.CombinedCorrection(cs, true).IsCorrectedWith(ImageCorrection.CorrectionType.Decay | ImageCorrection.CorrectionType.Calibration));
			Img img = Values(ImageFileTests.Dims, DataEncoding.Int16Bits);
			// Only the factor 2 is applied, so voxel 5 goes from 16 to 32.
			ImageCorrection.ApplyCorrections(cs, img);
			Assert.Equal(2 * (3 * 5 + 1), img[5], 2);
			ImageCorrection.ApplyCorrections(cs, img); // already applied: no second multiply
			Assert.Equal(2 * (3 * 5 + 1), img[5], 2);
		}

		[Fact]
		public void ProgressIsReported()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFile f = ImageFileTests.Make(FileType.Nifti);
				List<IOProgressEventArgs> seen = new List<IOProgressEventArgs>();
				// IOProgress is static, so events are filtered by sender and the handler is
				// removed in finally, which keeps other tests' writes out of the count.
				IOProcessEventHandler h = (s, e) => { if (s == f) seen.Add(e); };
				ImageFile.IOProgress += h;
				try { f.WriteFile(dir["n"]); }
				finally { ImageFile.IOProgress -= h; }
				// The count is one event per plane of the whole image plus one final Ready event.
				Assert.Equal(Dims.TotalPlanes + 1, seen.Count);
				Assert.Equal(IOProgressEventArgs.OperationStatus.Ready, seen.Last().Status);
				Assert.Equal(IOProgressEventArgs.OperationType.Write, seen.Last().Operation);

				ImageFile r = ImageFile.Open(dir["n.hdr"]);
				int loads = 0;
				r.Image.IOProgress += (s, e) => loads++;
				// Loading reports through the image's own event, again once per plane plus one.
				r.Image.Load();
				Assert.Equal(Dims.TotalPlanes + 1, loads);
			}
		}

		static Dimensions Dims => ImageFileTests.Dims;

		[Theory]
		[InlineData(DataEncoding.SupportedTypes.Float32Bits)]
		[InlineData(DataEncoding.SupportedTypes.Float64Bits)]
		[InlineData(DataEncoding.SupportedTypes.Int32Bits)]
		[InlineData(DataEncoding.SupportedTypes.Int64Bits)]
		public void ImagesInMemory(DataEncoding.SupportedTypes t)
		{
			Img img = Values(Dims, t);
			Assert.Equal(1, img.Min, 1);
			Assert.Equal(3 * 71 + 1, img.Max, 1);
			// The sum of 3i + 1 for i from 0 to 71 is 3 × 2556 + 72 = 7740.
			Assert.Equal(Enumerable.Range(0, 72).Sum(i => 3.0 * i + 1), img.Sum, 0);
			Assert.Equal(3 * 70 + 1, img[70], 1);
			// Create with only dimensions and an encoding gives an image of zeros.
			Assert.All(ImageFile.Create(Dims, t, FileType.Ecat7).Image, v => Assert.Equal(0, v));
		}

		[Fact]
		public void GeometryAndOrientation()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFile f = ImageFileTests.Make(FileType.Nifti);
				f.Header.Origin = new Point(10, 20, 30);
				f.WriteFile(dir["n"]);
				ImageHeader h = ImageFile.Open(dir["n.hdr"]).Header;
				Assert.Equal(new double[] { 10, 20, 30 }, h.Origin.ToArray().Select(v => Math.Round(v, 3)));
				Assert.Equal(new double[] { 1, 0, 0 }, h.XDirection.ToArray().Select(v => Math.Round(v, 6)));
				h.Origin = new Point(1, 2, 3);
				// Setting Origin on a header stores the point exactly.
				Assert.Equal(new double[] { 1, 2, 3 }, h.Origin.ToArray());

				f = ImageFileTests.Make(FileType.MicroPET);
				f.Header.Origin = new Point(10, 20, 30);
				f.WriteFile(dir["m"]);
				h = ImageFile.Open(dir["m.img"]).Header;
				Assert.Equal(new double[] { 10, 20, 30 }, h.Origin.ToArray().Select(v => Math.Round(v, 3)));

				ImageFileTests.Make(FileType.Ecat7).WriteFile(dir["e.v"]);
				h = ImageFile.Open(dir["e.v"]).Header;
				// An Ecat7 file written with no origin set reads back with origin 0, 0, 3 and a z
				// direction whose Z is −1.
				Assert.Equal(new double[] { 0, 0, 3 }, h.Origin.ToArray().Select(v => Math.Round(v, 4)));
				Assert.Equal(-1, h.ZDirection.Z);
			}
		}
	}
}
