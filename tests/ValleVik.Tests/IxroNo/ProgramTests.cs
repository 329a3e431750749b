/*
 * Runs the IxroNo command-line entry point end to end. Each test writes tiny synthetic images of
 * four voxels per frame into a per-test temporary directory. It then calls Program.Main with a
 * command and options and checks the exit code: 0 on success, 1 for the usage and input errors
 * tested. Finally it reads the output voxels and frame times back. Write builds the header (frame
 * times, units, static or dynamic) and Values flattens a file's image in voxel order. xUnit
 * creates a new instance per test, so each test's TempDir is disposed after it.
 */
using System;
using System.IO;
using System.Linq;
using IxroNo;
using ValleVik.Common;
using ValleVik.Image;
using ValleVik.ROI;
using ValleVik.Tests.Image;
using Xunit;

namespace ValleVik.Tests.IxroNo
{
	using Img = ValleVik.Image.Image;
	using FileType = ValleVik.Image.ImageFile.ImageFileType;

	public class ProgramTests : IDisposable
	{
		readonly TempDir dir = new TempDir();
		public void Dispose() { dir.Dispose(); }

		/// <summary>
		/// A NIfTI image of 2x1x2 voxels (or 4x1x1 with one plane) whose voxel i of frame f holds value(f, i).
		/// </summary>
		string Write(string name, double[] starts, double[] ends, Func<int, int, float> value, FileType t = FileType.Nifti, int planes = 2)
		{
			// With planes 2 this is 2x1x2, with planes 1 it is 4x1x1, and the frame count is the
			// number of start times.
			Dimensions d = new Dimensions(4 / planes, 1, planes, starts.Length);
			GenericHeader h = new GenericHeader(d, (DataEncoding)DataEncoding.SupportedTypes.Float32Bits);
			h.FrameTimes = new StartEndTimeSeries(starts, ends, TimeUnit.Second);
			h.AcquisitionType = starts.Length > 1 ? AcquisitionType.Dynamic : AcquisitionType.Static;
			h.Dataunit = DataUnit.KiloBecquerelsPerMillilitre;
			// Every frame holds 4 voxels, so flat index i belongs to frame i / 4 at voxel i % 4.
			float[] v = Enumerable.Range(0, (int)d.Voxels).Select(i => value(i / 4, i % 4)).ToArray();
			ImageFile.Create(h, new Img(v, d, (DataEncoding)DataEncoding.SupportedTypes.Float32Bits), t).WriteFile(dir[name]);
			// A NIfTI image written under a plain name is read back through name + ".hdr"; other
			// types use the name as given.
			return t == FileType.Nifti ? dir[name + ".hdr"] : dir[name];
		}

		static float[] Values(string fn)
		{
			ImageFile f = ImageFile.Open(fn);
			return Enumerable.Range(0, (int)f.Header.Dimensions.Voxels).Select(i => f.Image[i]).ToArray();
		}

		string ThreeFrames()
		{
			float[] frame = { 1, 4, 2 };
			// Voxel i of frame f is frame[f]*(i+1): frame 0 is 1,2,3,4, frame 1 is 4,8,12,16 and
			// frame 2 is 2,4,6,8. Frame durations are 60, 120 and 60 s.
			return Write("dyn", new double[] { 0, 60, 180 }, new double[] { 60, 180, 240 }, (f, i) => frame[f] * (i + 1));
		}

		[Fact]
		public void FrameOperations()
		{
			string img = ThreeFrames();
			Assert.Equal(0, Program.Main(new[] { "sum", img, "-o", dir["sum"] }));
			// Voxel 0 sums to 1+4+2 = 7.
			Assert.Equal(7f, Values(dir["sum.hdr"])[0]);
			Assert.Equal(0, Program.Main(new[] { "avg", img, "-o", dir["avg"] }));
			// The average is weighted by frame duration: (1*60 + 4*120 + 2*60)/240 = 2.75.
			Assert.Equal((60 + 480 + 120) / 240f, Values(dir["avg.hdr"])[0], 4);
			Assert.Equal(0, Program.Main(new[] { "int", img, "-u", "s", "-o", dir["int"] }));
			// Integrated in seconds, voxel 1 (values 2, 8, 4) gives 2*60 + 8*120 + 4*60 = 1320.
			Assert.Equal(1320f, Values(dir["int.hdr"])[1], 2);
			Assert.Equal(0, Program.Main(new[] { "min", img, "-o", dir["min"] }));
			Assert.Equal(3f, Values(dir["min.hdr"])[2]);
			Assert.Equal(0, Program.Main(new[] { "max", img, "--frames", "0", "1", "-o", dir["max"] }));
			// Over frames 0 and 1, voxel 3 holds 4 and 16, so the maximum is 16. The single output
			// frame spans from the start of frame 0 to the end of frame 1, 0 to 180 s.
			Assert.Equal(16f, Values(dir["max.hdr"])[3]);
			ImageFile max = ImageFile.Open(dir["max.hdr"]);
			Assert.Equal(new double[] { 0, 180 }, new[] { max.Header.FrameTimes.StartTimes.GetValue(0), max.Header.FrameTimes.EndTimes.GetValue(0) });
			Assert.Equal(0, Program.Main(new[] { "select", img, "--frames", "1", "2", "-o", dir["sel"] }));
			// Frames 1 and 2 are copied whole and keep their start times, 60 and 180 s.
			Assert.Equal(new float[] { 4, 8, 12, 16, 2, 4, 6, 8 }, Values(dir["sel.hdr"]));
			Assert.Equal(new double[] { 60, 180 }, ImageFile.Open(dir["sel.hdr"]).Header.FrameTimes.StartTimes.GetValues(TimeUnit.Second));
			// One plane of 4 voxels with value 4f+i, so frames 1 and 2 hold 4 to 11 in order.
			string flat = Write("flat", new double[] { 0, 60, 180 }, new double[] { 60, 180, 240 }, (f, i) => 4 * f + i, planes: 1);
			Assert.Equal(0, Program.Main(new[] { "select", flat, "--frames", "1", "2", "-o", dir["flatsel"] }));
			Assert.Equal(Enumerable.Range(4, 8).Select(v => (float)v), Values(dir["flatsel.hdr"]));
		}

		[Fact]
		public void CombineSortsFramesByStartTime()
		{
			// Late frames hold 3 and 4 and start at 120 and 180 s. Early frames hold 1 and 2 and
			// start at 0 and 60 s. They are passed late first, so the order 1,2,3,4 shows the
			// frames were sorted by start time.
			string late = Write("late", new double[] { 120, 180 }, new double[] { 180, 240 }, (f, i) => f + 3);
			string early = Write("early", new double[] { 0, 60 }, new double[] { 60, 120 }, (f, i) => f + 1);
			Assert.Equal(0, Program.Main(new[] { "combine", late, early, "-o", dir["all"] }));
			ImageFile all = ImageFile.Open(dir["all.hdr"]);
			Assert.Equal(new double[] { 0, 60, 120, 180 }, all.Header.FrameTimes.StartTimes.GetValues(TimeUnit.Second));
			Assert.Equal(new float[] { 1, 2, 3, 4 }, new[] { all.Image[0], all.Image[4], all.Image[8], all.Image[12] });
			// The three-frame image's frames overlap the late image's in time, and this
			// combination must fail with exit code 1.
			Assert.Equal(1, Program.Main(new[] { "combine", late, ThreeFrames(), "-o", dir["x"] }));
		}

		[Fact]
		public void ConvertWritesInterfileCopies()
		{
			string img = ThreeFrames(), reg = dir["reg.hdr"];
			ImageFile d = ImageFile.Open(img); // the same image, centre 10, 20, 30 mm away
			// The registration file is the same image with its origin moved by (10, 20, 30).
			ImageFile.Create(new GenericHeader(d.Header) { Origin = d.Header.Origin + new Point(10, 20, 30) }, d.Image, FileType.Nifti).WriteFile(dir["reg"]);
			Directory.CreateDirectory(dir["out"]);
			string copy = Path.Combine(dir["out"], "dyn.hdr");
			foreach (string[] args in new[] { new[] { "--reg", reg }, new string[0] }) {
				Assert.Equal(0, Program.Main(new[] { "convert", img, "-o", dir["out"] }.Concat(args).ToArray()));
				Assert.Equal(FileType.Interfile, ImageFile.GetFileType(copy));
				Assert.Equal(Values(img), Values(copy));
				Assert.Equal(new double[] { 0, 60, 180 }, ImageFile.Open(copy).Header.FrameTimes.StartTimes.GetValues(TimeUnit.Second));
				// With --reg, args.Length / 2 is 1 and the copy's origin moves by (10, 20, 30);
				// without it, the factor is 0 and the origin is unchanged.
				Assert.Equal((d.Header.Origin + new Point(10, 20, 30) * args.Length / 2).ToArray(), ImageFile.Open(copy).Header.Origin.ToArray());
			}
		}

		[Fact]
		public void ParametricSlopeInsideAMask()
		{
			double[] starts = { 0, 60, 120, 180 }, ends = { 60, 120, 180, 240 };
			// At frame mid-times of 0.5, 1.5, 2.5 and 3.5 minutes, voxel i rises by i+1 per
			// minute, so voxels 0 and 1 should give slopes 1 and 2.
			string img = Write("dyn", starts, ends, (f, i) => (float)(1 + (i + 1) * (f + 0.5)));
			// The mask is 1 for voxels 0 and 1 only, so voxels 2 and 3 must come out 0.
			string mask = Write("mask", new double[] { 0 }, new double[] { 1 }, (f, i) => i < 2 ? 1 : 0);
			Assert.Equal(0, Program.Main(new[] { "param", img, "--fit", "Linear regression", "-p", "0", "--mask", mask, "-o", dir["k"] }));
			float[] k = Values(dir["k.hdr"]);
			Assert.Equal(1f, k[0], 3);
			Assert.Equal(2f, k[1], 3);
			Assert.Equal(new float[] { 0, 0 }, k.Skip(2));
		}

		[Fact]
		public void ParametricK1OfACompartmentModel()
		{
			// Plasma 10 kBq/ml from time 0; one tissue compartment with K1 = 0.3 ml/(ml*min), k2 = 0.2 1/min, no blood volume.
			File.WriteAllText(dir["ca.dft"], "# Activity units: kBq/ml\n# Time units: sec\n" + string.Join("\n", Enumerable.Range(0, 121).Select(s => s * 10 + " 10.0")) + "\n");
			// Twenty one-minute frames; the plasma file covers 0 to 1200 s in 10 s steps.
			double[] starts = Enumerable.Range(0, 20).Select(f => 60.0 * f).ToArray();
			// This is the one-compartment response to constant plasma, K1*Ca/k2*(1-exp(-k2*t)) =
			// 15*(1-exp(-0.2*t)), taken at each frame's mid-time in minutes.
			string img = Write("dyn.v", starts, starts.Select(s => s + 60).ToArray(), (f, i) => (float)(0.3 * 10 / 0.2 * (1 - Math.Exp(-0.2 * (f + 0.5)))), FileType.Ecat7);
			Assert.Equal(0, Program.Main(new[] { "param", img, "--fit", "Customized fit", "--model", "1TCM", "--input", dir["ca.dft"], "-p", "0", "-o", dir["k1.v"] }));
			Assert.Equal(0.3f, Values(dir["k1.v"])[0], 2);
		}

		[Fact]
		public void ParametricMaskFromARoiFile()
		{
			// The activity falls as exp(-0.5 t) at mid-times in minutes, so a monoexponential fit
			// should give 0.5 inside the ROI.
			string img = Write("dyn", new double[] { 0, 60, 120 }, new double[] { 60, 120, 180 }, (f, i) => (float)(10 * Math.Exp(-0.5 * (f + 0.5))));
			TraceROI t = new TraceROI();
			foreach (double[] p in new[] { new[] { 0.0, 0.0 }, new[] { 1.0, 0.0 }, new[] { 1.0, 0.0 }, new[] { 0.0, 0.0 } })
				t.AddPoint(new Point(p[0], p[1], 0));
			ROIStack s = new ROIStack();
			s.Add(t);
			// A single VOI holding the one-trace stack is written out, and the file is then passed
			// to --mask.
			new ImadeusROIFile(dir["m.txt"]) { VOIs = { s } }.WriteFile();
			Assert.Equal(0, Program.Main(new[] { "param", img, "--fit", "Kmono", "--mask", dir["m.txt"], "-o", dir["k"] }));
			float[] k = Values(dir["k.hdr"]);
			Assert.Equal(0.5f, k[0], 3);
			Assert.Equal(0f, k[3]);
		}

		[Fact]
		public void PerfusionOfASimulatedFlow()
		{
			// Blood 10 kBq/ml from time 0, in seconds; one tissue compartment, K1 = 50 ml/(dl*min), p = 0.8 (brain).
			string blood = dir["blood.dft"];
			File.WriteAllText(blood, "# Activity units: kBq/ml\n# Time units: sec\n" + string.Join("\n", Enumerable.Range(0, 301).Select(s => s + " 10.0")) + "\n");
			// The static frame 0-90 s as the scanner gives it: decayed, then corrected for decay over the frame.
			double k1 = 0.5 / 60, k2 = k1 / 0.8, l = Math.Log(2) / 122.24, area = 0;
			// This is a midpoint sum in 0.01 s steps of the tissue curve times physical decay. k1
			// = 0.5/60 per second, k2 = k1/0.8, and l is the decay constant of a 122.24 s
			// half-life.
			for (double t = 0.005; t < 90; t += 0.01)
				area += 0.01 * k1 * 10 / k2 * (1 - Math.Exp(-k2 * t)) * Math.Exp(-l * t);
			// The factor l*T/(1-exp(-l*T)) with T = 90 corrects the frame's mean for decay over
			// the frame.
			area *= l * 90 / (1 - Math.Exp(-l * 90));
			float[] scale = { 0, 0.5f, 1, 4 };
			// Each voxel holds the mean frame activity scaled by 0, 0.5, 1 and 4.
			string img = Write("water.v", new double[] { 0 }, new double[] { 90 }, (f, i) => (float)(area / 90) * scale[i], FileType.Ecat7);
			Assert.Equal(0, Program.Main(new[] { "perf", img, "--input", blood, "--tissue", "Brain", "-o", dir["flow.v"] }));
			float[] flow = Values(dir["flow.v"]);
			Assert.Equal(0f, flow[0], 3);
			Assert.InRange(flow[2], 49.5f, 50.5f);
			// Flow is not proportional to counts: half the counts gives about 21 to 22 rather than
			// 25, and four times the counts gives exactly 200.
			Assert.InRange(flow[1], 21f, 22f);
			Assert.Equal(200f, flow[3]);
		}

		[Fact]
		public void UnknownOrMissingCommandGivesUsage()
		{
			// Each call ends in exit code 1. The cases are no arguments, an unknown command, a
			// missing -o, a missing --fit, an unknown fit name, a non-integer frame number and an
			// unknown option.
			Assert.Equal(1, Program.Main(new string[0]));
			Assert.Equal(1, Program.Main(new[] { "nosuch", "a.img" }));
			Assert.Equal(1, Program.Main(new[] { "sum", "a.img" }));
			Assert.Equal(1, Program.Main(new[] { "param", "a.img", "-o", "b" }));
			Assert.Equal(1, Program.Main(new[] { "param", ThreeFrames(), "--fit", "No such fit", "-o", dir["b"] }));
			Assert.Equal(1, Program.Main(new[] { "select", ThreeFrames(), "--frames", "1", "x", "-o", dir["b"] }));
			Assert.Equal(1, Program.Main(new[] { "sum", ThreeFrames(), "--bogus", "3", "-o", dir["b"] }));
		}
	}
}
