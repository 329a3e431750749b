/*
 * Tests region-of-interest handling. It reads and writes the Imadeus and ImageTool file formats
 * and fills masks from each shape. It also checks mask arithmetic and line rasterising, editing of
 * ROI stacks, and the vector calculators. Each ROIFileTests instance writes its files into a
 * temporary directory of its own and deletes it in Dispose. The file tests follow the path from a
 * ROI file to a byte mask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValleVik.Common;
using ValleVik.Image;
using ValleVik.ROI;
using Xunit;
using static ValleVik.Tests.ROI.Stacks;

namespace ValleVik.Tests.ROI
{
	static class Stacks
	{
		/// <summary>
		/// Applies f to every ROI of the stack by index and collects the results in order.
		/// </summary>
		public static T[] Each<T>(ROIStack s, Func<ValleVik.ROI.ROI, T> f)
		{
			return Enumerable.Range(0, s.Count).Select(i => f(s[i])).ToArray();
		}
	}

	public class ROIFileTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own directory.
		/// </summary>
		readonly string dir = Directory.CreateTempSubdirectory("roi").FullName;

		public void Dispose() { Directory.Delete(dir, true); }

		/// <summary>
		/// A trace located at (0, 0, z) whose four corners are given relative to that location.
		/// </summary>
		static TraceROI Square(int z, int x0, int y0, int size)
		{
			TraceROI t = new TraceROI(0, 0, z);
			t.AddPoint(x0, y0); t.AddPoint(x0 + size, y0); t.AddPoint(x0 + size, y0 + size); t.AddPoint(x0, y0 + size);
			return t;
		}

		[Fact]
		public void ReadsImadeusFileOfAnotherProgram()
		{
			string fn = Path.Combine(dir, "a.txt");
			File.WriteAllText(fn, "[Definition]\r\nRegions=1\r\nImage=struct-t1.raw\r\nRawImage=dicom\r\nName=saved\r\n" +
				"Orientation=map\r\nOrient=3\r\nXResolution=256\r\nYResolution=192\r\nZResolution=29\r\nXVoxelDim=0.9765625\r\n" +
				"YVoxelDim=0.9765625\r\nZVoxelDim=4.2\r\nXFlip=0\r\nYFlip=0\r\nZFlip=1\r\nXOri=0\r\nYOri=0\r\nZOri=0\r\nComment=\r\n\r\n" +
				"[ROI1]\r\nName=cortex\r\nnRegion=1\r\nColor=255\r\ncol=0\r\n\r\nRegion1=4,2,3, 10.00, 11.00, 20.00, 11.00, 20.00, 21.00\r\n\r\n" +
				"[Combinations]\r\nComb0=both 0 1 cortex \r\n\r\n");
			Assert.Equal(ROIFile.FileType.Imadeus, ROIFile.ResolveFormat(fn));
			ImadeusROIFile f = (ImadeusROIFile)ROIFile.ReadFile(fn);
			Assert.Equal("struct-t1.raw", f.Header.Image);
			Assert.Equal("dicom", f.Header.RawImage);
			Assert.Equal(0.9765625f, f.Header.XVoxelDim);
			ROIStack s = (ROIStack)f.VOIs.Single();
			Assert.Equal("cortex", s.Name);
			// The single colour value is read back as a three-byte colour with the other two bytes
			// zero.
			Assert.Equal(new byte[] { 255, 0, 0 }, s.Color);
			TraceROI t = (TraceROI)s[0];
			Assert.Equal(25, t.Location.Z); // ZFlip: 29 - 4
			Assert.Equal(new[] { 10.0, 10, 20, 10, 20, 20 }, t.Points.SelectMany(p => new[] { p.X, p.Y }));
			Assert.Equal(new[] { "cortex" }, f.Combinations.Single().ROIs);
		}

		[Fact]
		public void WritesImadeusAndReadsItBack()
		{
			ROIStack s = new ROIStack() { Name = "two", Color = new byte[] { 1, 2, 3 } };
			s.Add(Square(0, 2, 2, 2));
			s.Add(Square(2, 5, 6, 3));
			string fn = Path.Combine(dir, "b.txt");
			ImadeusROIFile w = new ImadeusROIFile(fn) { VOIs = { s } };
			w.Header.Image = "pet.v";
			w.Header.ZVoxelDim = 2.5f;
			w.WriteFile();

			ImadeusROIFile r = (ImadeusROIFile)ROIFile.ReadFile(fn);
			Assert.Equal("pet.v", r.Header.Image);
			Assert.Equal(2.5f, r.Header.ZVoxelDim);
			Assert.Equal(ValleVik.Version.LibraryVersion, r.Header.Version);
			ROIStack b = (ROIStack)r.VOIs.Single();
			Assert.Equal(new byte[] { 1, 2, 3 }, b.Color);
			Assert.Equal(2, b.Count);
			Assert.Equal(2, b[1].Location.Z);
			// The second square must round-trip with the same points and plane.
			Assert.Equal(s[1].ToString(), b[1].ToString());
			byte[] mask = new byte[10 * 10 * 3]; // as ixrono turns a ROI file into a mask
			r.VOIs[0].Fill(ref mask, new Dimensions(10, 10, 3));
			// Corners are included, so a side of 2 covers 3 × 3 = 9 voxels and a side of 3 covers
			// 4 × 4 = 16.
			Assert.Equal(9 + 16, mask.Count(v => v == 1));

			// Conversion: the static writer hands the VOIs to a file of the type asked for.
			r.Filetype = ROIFile.FileType.ImageTool;
			// Changing Filetype and filename and then calling the static WriteFile writes the same
			// VOIs in the other format.
			r.filename = Path.Combine(dir, "b.roi");
			ROIFile.WriteFile(r);
			Assert.Equal(s[1].ToString(), ((ROIStack)ROIFile.ReadFile(r.filename).VOIs.Single())[1].ToString());
		}

		[Fact]
		public void WritesImageToolAndReadsItBack()
		{
			ROIStack s = new ROIStack();
			s.Add(new RectangleROI("a box", 2, 3, 1, 4, 5));
			s.Add(new CircleROI(10, 11, 2, 3) { ROIName = "c" });
			s.Add(new EllipseROI(5, 6, 0, 4, 2) { ROIName = "e" });
			TraceROI t = Square(1, 2, 2, 3);
			t.ROIName = "t";
			s.Add(t);
			string fn = Path.Combine(dir, "c.roi");
			new ImageToolROIFile(fn) { VOIs = { s } }.WriteFile();

			Assert.Equal(ROIFile.FileType.ImageTool, ROIFile.ResolveFormat(fn));
			ROIStack b = (ROIStack)ROIFile.ReadFile(fn).VOIs.Single();
			// Each shape type and name comes back in the order written.
			Assert.Equal(new[] { ROI_Type.Rectangle, ROI_Type.Circle, ROI_Type.Ellipse, ROI_Type.Trace }, Each(b, r => r.RoiType));
			Assert.Equal(new[] { "a box", "c", "e", "t" }, Each(b, r => r.ROIName));
			for (int i = 0; i < 4; i++)
				Assert.Equal(s[i].Location.ToArray(), b[i].Location.ToArray());
			Assert.Equal(new[] { 4.0, 5 }, new[] { ((RectangleROI)b[0]).Width, ((RectangleROI)b[0]).Height });
			Assert.Equal(3, ((CircleROI)b[1]).Radius);
			Assert.Equal(4, ((IGeometricalROI)b[2]).Width);
			Assert.Equal(t.ToString(), b[3].ToString());

			List<VOI> given = new List<VOI> { s };
			// The list passed in is written instead of the file object's own VOIs.
			new ImageToolROIFile(fn).WriteFile(ref given); // the given regions, not the object's own
			Assert.Equal(4, ((ROIStack)ROIFile.ReadFile(fn).VOIs.Single()).Count);
		}

		[Fact]
		public void UnknownFilesAndUnwritableShapesAreRefused()
		{
			string fn = Path.Combine(dir, "d.txt");
			File.WriteAllText(fn, "not a ROI file\r\n");
			// A missing file is reported as Unknown rather than throwing.
			Assert.Equal(ROIFile.FileType.Unknown, ROIFile.ResolveFormat(fn));
			Assert.Equal(ROIFile.FileType.Unknown, ROIFile.ResolveFormat(fn + ".missing"));
			// Only reading the unknown file, or a null name, throws.
			Assert.Throws<JALTETORException>(() => ROIFile.ReadFile(fn));
			Assert.Throws<JALTETORException>(() => ROIFile.ReadFile(null));
			ROIStack s = new ROIStack();
			s.Add(new CircleROI(1, 1, 0, 1));
			// A circle cannot be written in the Imadeus format, so writing throws.
			Assert.Throws<TPCROIFileException>(() => new ImadeusROIFile(fn) { VOIs = { s } }.WriteFile());
		}
	}

	public class MaskTests
	{
		/// <summary>
		/// Fills a 20 × 20 × 3 mask and counts the voxels set.
		/// </summary>
		static int Volume(Maskable m)
		{
			MaskImage mask = new MaskImage(20, 20, 3);
			m.Fill(ref mask);
			return mask.GetVolume();
		}

		[Fact]
		public void EachShapeFillsItsVoxels()
		{
			// A circle of radius 3 fills 37 voxels.
			Assert.Equal(37, Volume(new CircleROI(10, 10, 1, 3)));
			// Width and height 4 with inclusive edges give 5 × 5 = 25.
			Assert.Equal(25, Volume(new RectangleROI("r", 2, 3, 1, 4, 4))); // edges included
			// Width 5 along X and height 2 give 6 × 3 = 18.
			Assert.Equal(18, Volume(new RectangleROI("r", 2, 3, 2, 5, 2))); // Width along X
			Assert.Equal(11, Volume(new EllipseROI(10, 10, 0, 4, 2))); // full width 4, height 2: x 8..12, y 9..11
			Assert.Equal(59, Volume(new EllipseROI(10, 10, 0, 10, 6))); // x 5..15, y 7..13
			MaskImage big = new MaskImage(100, 100, 1);
			// On the column x = 50, every row from 21 to 79 must be set.
			new EllipseROI(50, 50, 0, 80, 60).Fill(ref big); // semi-axes over 16 pixels: no row left out
			for (int y = 21; y < 80; y++)
				Assert.Equal(1f, big[50, y, 0]);
			TraceROI t = new TraceROI(0, 0, 2);
			t.AddPoint(2, 2); t.AddPoint(6, 2); t.AddPoint(6, 6); t.AddPoint(2, 6);
			// Corners from 2 to 6 with edges included give 5 × 5 = 25.
			Assert.Equal(25, Volume(t));
		}

		[Fact]
		public void RectangleFillSetsTheBoxOnItsPlane()
		{
			MaskImage mask = new MaskImage(10, 10, 2);
			// The box starts at (2, 3) on plane 1, so it spans x 2–7 and y 3–5.
			RectangleROI r = new RectangleROI("r", 2, 3, 1, 5, 2);
			r.Fill(ref mask);
			r.GetBoundingBox(out double[] low, out double[] high);
			Assert.Equal(new[] { 2.0, 3, 1 }, low);
			Assert.Equal(new[] { 7.0, 5, 1 }, high);
			// Only plane 1 is written; the other plane stays zero.
			for (int y = 0; y < 10; y++)
				for (int x = 0; x < 10; x++)
					Assert.Equal(x >= 2 && x <= 7 && y >= 3 && y <= 5 ? 1f : 0f, mask[x, y, 1]);
		}

		[Fact]
		public void VOIFillsAByteMaskOneByteAVoxel() // the path ixrono takes from a ROI file
		{
			// Two 3 × 3 squares on plane 1, at x 2–4 and 6–8.
			ROIStack s = new ROIStack();
			foreach (int x in new[] { 2, 6 })
			{
				TraceROI t = new TraceROI(0, 0, 1);
				t.AddPoint(x, 2); t.AddPoint(x + 2, 2); t.AddPoint(x + 2, 4); t.AddPoint(x, 4);
				s.Add(t);
			}
			Dimensions dims = new Dimensions(10, 10, 3);
			byte[] mask = new byte[100 * 3];
			s.Fill(ref mask, dims);
			// 9 + 9 = 18 voxels, all inside the second 100-byte plane.
			Assert.Equal(18, mask.Count(b => b == 1));
			Assert.Equal(18, mask.Skip(100).Take(100).Count(b => b != 0));
			// The offset 100 + 3·10 + 7 is x = 7, y = 3 on plane 1, inside the second square.
			Assert.Equal(1, mask[100 + 3 * 10 + 7]);
			// Dimensions 10 × 10 × 2 do not match the 300-byte array, so Fill throws.
			Assert.Throws<ArgumentException>(() => s.Fill(ref mask, new Dimensions(10, 10, 2)));
			Assert.Throws<JALTETORException>(() => s.Fill(ref mask, dims, Maskable.Fill_Method.Shape));
		}

		/// <summary>
		/// A 10 × 1 × 1 mask with ones from `from` to `to`, both ends included.
		/// </summary>
		static MaskImage Run(int from, int to)
		{
			MaskImage m = new MaskImage(10, 1, 1);
			for (int i = from; i <= to; i++) m[i] = 1;
			return m;
		}

		[Fact]
		public void MaskAlgebraAndMeasures()
		{
			MaskImage a = Run(0, 5); // the operands stay as they were
			// 0–5 and 3–8 overlap in 3–5, which is 3 voxels; the union 0–8 is 9; the symmetric
			// difference 0–2 plus 6–8 is 6.
			Assert.Equal(3, (a & Run(3, 8)).GetVolume());
			Assert.Equal(9, (a | Run(3, 8)).GetVolume());
			Assert.Equal(6, (a ^ Run(3, 8)).GetVolume());
			a = Run(0, 4);
			// Five ones out of ten voxels give a mean of 0.5.
			Assert.Equal(0.5f, a.GetMean());
			Assert.Equal(new[] { 0f, 1f }, a.GetMinMax());
			Assert.Equal(new[] { 1f, 1f }, Run(0, 9).GetMinMax());
			Assert.Equal(0f, new MaskImage(10, 1, 1).GetMax());
			Assert.True(a.Equals(Run(0, 4)));
			Assert.False(a.Equals(Run(0, 3)));
			a.Multiply(2);
			// Multiplying by 2 leaves the volume at 5; multiplying by 0 clears it.
			Assert.Equal(5, a.GetVolume());
			a.Multiply(0);
			Assert.Equal(0, a.GetVolume());
			// Masks of different dimensions cannot be combined.
			Assert.Throws<JALTETORException>(() => Run(0, 1) & new MaskImage(5, 2, 1));
		}

		[Fact]
		public void LinesAreRasterised()
		{
			MaskImage mask = new MaskImage(10, 10, 3);
			var line = ImageUtils.maskBresenhamLine2D(ref mask, new Point(0, 0, 1), new Point(4, 2, 1));
			// From (0,0) to (4,2) the line steps once in y for every two steps in x.
			Assert.Equal(new[] { 0.0, 1, 2, 3, 4 }, line.Select(p => p.X));
			Assert.Equal(new[] { 0.0, 0, 1, 1, 2 }, line.Select(p => p.Y));
			Assert.Equal(5, mask.GetVolume());
			Assert.Equal(1f, mask[4, 2, 1]);
			// The 3D line starts outside the mask, and only its 3 in-bounds points are returned
			// and set.
			var line3 = ImageUtils.maskBresenhamLine3D(ref mask, new Point(-2, 0, 0), new Point(2, 2, 2));
			Assert.Equal(3, line3.Count); // points outside the mask are left out
			Assert.Equal(new[] { 2.0, 2, 2 }, line3.Last().ToArray());
			Assert.Empty(ImageUtils.maskBresenhamLine2D(ref mask, new Point(12, 0, 0), new Point(12, 5, 2))); // fixed coordinate outside
			Assert.Empty(ImageUtils.maskBresenhamLine2D(ref mask, new Point(0, 12, 0), new Point(5, 12, 2)));
			Assert.Empty(ImageUtils.maskBresenhamLine2D(ref mask, new Point(0, 0, 3), new Point(5, 3, 3)));
			// 5 + 3 = 8; the three lines with an out-of-range fixed coordinate set nothing.
			Assert.Equal(8, mask.GetVolume());
			// 3 inverted within the range 0 to 10 gives 7, that is 0 + 10 − 3.
			Assert.Equal(7f, ImageUtils.InverseOperation(3, new float[] { 0, 10 }));
			Assert.Equal(0.5f, ImageUtils.NormalizationOperation(7, new float[] { -2, 0.1f }), 6);
		}
	}

	public class StackTests
	{
		[Fact]
		public void BuildsAndEditsStacks()
		{
			ROIStack s = new ROIStack() { Name = "v" };
			s.Add(new TraceROI(0, 0, 1));
			CircleROI c = new CircleROI(5, 6, 2, 3);
			s[0] = c;
			// The indexer stores a copy, not the given object.
			Assert.NotSame(c, s[0]);
			Assert.Equal(new[] { 5.0, 6, 2 }, s[0].Location.ToArray());
			// SetRoi inserts at index 0 and shifts the circle to index 1.
			s.SetRoi(0, new RectangleROI("r", 1, 1, 1, 2, 2)); // inserts
			Assert.Equal(2, s.Count);
			Assert.Same(c.GetType(), s.GetRoi(1).GetType());
			// GetRois returns the single ROI on plane 2, the circle.
			Assert.Single(s.GetRois(2));
			ROIStack o = new ROIStack();
			o.Add(new EllipseROI(0, 0, 4, 2, 2));
			s.Catenate(o);
			s.GetBoundingBox(out double[] low, out double[] high);
			Assert.Equal(new[] { -1.0, -1, 1 }, low);
			// The ellipse at (0, 0, 4) gives low −1 and z 4. The circle at (5, 6) with radius 3
			// gives high 8 and 9, and the rectangle spans plane 1.
			Assert.Equal(new[] { 8.0, 9, 4 }, high);
			s.Remove(0);
			Assert.Equal(new[] { ROI_Type.Circle, ROI_Type.Ellipse }, Each(s, r => r.RoiType));

			TraceROI t = new TraceROI(0, 0, 3);
			t.AddPoint(1, 2); t.AddPoint(new Point(3, 4, 3)); t.AddPoint(5, 6);
			// Removing the middle point leaves (1,2) and (5,6). The next line replaces (5,6) with
			// (7,8).
			t.RemovePoint(1);
			t[1] = new Point(7, 8, 3);
			TraceROI tc = (TraceROI)t.Clone();
			Assert.Equal(" (1.0000, 2.0000, 3.0000) (7.0000, 8.0000, 3.0000)", tc.ToString());
			tc[0].X = 9;
			// Clone copies the points, so changing the clone leaves the original unchanged.
			Assert.Equal(1.0, t[0].X);
			t.Location.X = 10; // points are offsets from Location
			t.GetBoundingBox(out low, out high);
			Assert.Equal(new[] { 11.0, 2, 3 }, low);
			// The points are 1–7 in x, so Location.X = 10 moves the box to x 11–17.
			Assert.Equal(new[] { 17.0, 8, 3 }, high);
		}

		[Fact]
		public void BadIndicesThrow()
		{
			ROIStack s = new ROIStack();
			Assert.Throws<TPCROIException>(() => s.SetRoi(0, new TraceROI()));
			Assert.Throws<TPCROIException>(() => s.GetRoi(0));
			Assert.Throws<TPCROIException>(() => s.Remove(0));
			Assert.Throws<TPCROIException>(() => s.Catenate(null));
			// A colour must have three bytes.
			Assert.Throws<InvalidOperationException>(() => s.Color = new byte[2]);
			Assert.Throws<JALTETORException>(() => new TraceROI().RemovePoint(0));
		}
	}

	public class CalculatorTests
	{
		static double[] Result(ROICalculator.func f)
		{
			// Calculators for vectors of length 2, fed the samples (1, 2) and (3, 6).
			ROICalculator c = ROICalculator.Create(f, 2);
			c.AddValue(new float[] { 1, 2 });
			c.AddValue(new float[] { 3, 6 });
			return c.GetResult();
		}

		[Fact]
		public void CalculatorsOnKnownVectors()
		{
			Assert.Equal(new[] { 2.0, 4 }, Result(ROICalculator.func.Mean));
			Assert.Equal(new[] { 3.0, 6 }, Result(ROICalculator.func.Max));
			Assert.Equal(new[] { 1.0, 2 }, Result(ROICalculator.func.Min));
			// Population statistics: var x = 1, var y = 4, cov = (−1·−2 + 1·2)/2 = 2.
			Assert.Equal(new[] { 1.0, 2, 2, 4 }, Result(ROICalculator.func.Covariance));
			// Standard_Deviation has no calculator, so Create returns null.
			Assert.Null(ROICalculator.Create(ROICalculator.func.Standard_Deviation));
			ROICalculator c = ROICalculator.Create(ROICalculator.func.Covariance);
			c.AddValue(new float[] { 5 });
			c.SetLength(1);
			c.AddValue(new float[] { 1 });
			c.AddValue(new float[] { 3 });
			// Only 1 and 3 count, with variance 1. The earlier 5 would have made it 8/3, so
			// SetLength discards it.
			Assert.Equal(new[] { 1.0 }, c.GetResult());
		}
	}
}
