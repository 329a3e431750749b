/*
 * Round-trip tests for the curve file formats. Each test writes one of the sample texts in Samples
 * into a fresh temporary folder, reads it with the matching reader or with the detecting
 * CurveFile.ReadFile, and checks the parsed times, values and header fields. It then writes a copy
 * and reads that back to compare the tables. CurveFileRuleTests feeds malformed or unusual
 * variants of the same samples and expects the readers to refuse them or to fall back. Each test
 * class makes a folder in its field initializer and removes it in Dispose, and xUnit builds a new
 * instance per test, so tests never share files.
 */
using System;
using System.Globalization;
using System.IO;
using ValleVik.Common;
using ValleVik.Curve;
using ValleVik.Data.Sif;
using Xunit;

namespace ValleVik.Tests.Curve
{
	/// <summary>
	/// Small curve files of each format, written by the tests into a fresh folder.
	/// </summary>
	public static class Samples
	{
		/// <summary>
		/// Two comment lines carry the units, then each row is a time in minutes and two curve
		/// values; the "." in the last row is a missing value, read as NaN.
		/// </summary>
		public const string PlainDft = "# Time units: min\n# Activity units: kBq/ml\n0.5  1.0  2.0\n1.5  3.0  4.0\n3.0  2.5  .\n";
		/// <summary>
		/// Four header rows give the curve names, the secondary names, the unit, and the time unit
		/// with each curve's ROI size; each data row then has a frame start, a frame end and one
		/// value per curve, so the second row is the frame from 1 to 3 minutes.
		/// </summary>
		public const string RegionalDft = "DFT         cer       put\nstudy1      dx        sin\nkBq/ml      1         1\nTimes (min) 100       200\n0.0   1.0   1.0       2.0\n1.0   3.0   3.0       4.0\n";
		/// <summary>
		/// Header comments give the injection time, isotope, calibration coefficient and units;
		/// each row holds one time and one value.
		/// </summary>
		public const string PlasmaDft = "# Injection time: 2005-08-10 12:35:48\n# Isotope: F-18\n# Calibration coefficient: 0.5\n# Activity units: kBq/ml\n# Time units: min\n0.5   10.0\n1.5   20.0\n3.0   15.0\n";
		/// <summary>
		/// After the comment, the first number is the sample count per curve; each row is time,
		/// value, weight and curve number, so the six rows make two curves of three samples, the
		/// second weighted 0.5.
		/// </summary>
		public const string Idwc = "# tiny example\n3\n0.5 1.0 1.0 1\n1.5 2.0 1.0 1\n3.0 1.5 1.0 1\n0.5 4.0 0.5 2\n1.5 5.0 0.5 2\n3.0 4.5 0.5 2\n";
		/// <summary>
		/// The second data row is its own constant so WrongColumnCountsAreRefused can swap it for a
		/// short row.
		/// </summary>
		public const string CptRow2 = "2     5     1     4.9312E-02   100    5.8288E+01   17.7    9.0    9.0    5.0E+01    0.0E+00\n";
		/// <summary>
		/// Comment lines carry the software description and the ROI name, and the title row names
		/// the columns; each data row's Offset and Duration become the frame start and end.
		/// </summary>
		public const string Cpt = "# Test software 1.0\n# created at Jan 15 2008 10:35:52\n# ROI initially defined on file: \"a.v\"\n# associated project file: \"a.proj\"\n# project signature: \"x\"\n# Display Size: 256\n# Sampling Size: 256\n# Interpolation: Linear\n# Zoom Method: Simple\n# ROI Width (+/- Planes): 0\n# Interpolation: Simple Average\n# Units: nci\n\n# Using ROI \"D1\" (TRANSAXIAL), size: 100 pixels (one slice)\nFrame Cut   ROI ID        ROI Avg    #pixels    ROI Total   %Stdev    Offset   Duration   ROI Surf.     ROI Vol.\n1     5     1     1.0141E-02   100    1.1988E+01   25.1    0.0    9.0    5.0E+01    0.0E+00\n" + CptRow2;
		/// <summary>
		/// The row starting with SD holds standard deviations for the region row above it, and the
		/// # Units line gives one unit per parameter.
		/// </summary>
		public const string Res = "fitprog 1.0 (c) Someone\nDate:             2008-01-15 10:35:52\nData file:        tiny.dft\nConcentration:    kBq/ml\nData was not weighted.\n\nRegion                K1               k2\n# Units :             ml/min/ml        1/min\ncer dx 1              0.10000000       0.20000000\n  SD    .     .       0.01000000       0.02000000\nput sin 1             0.30000000       0.40000000\n";
		/// <summary>
		/// The title row is a separate constant so tests can rebuild a FIT file around a different
		/// data row.
		/// </summary>
		public const string FitTitle = "Region        Plane  Start   End     dataNr WSS       parNr Type Parameters\n";
		/// <summary>
		/// The data row gives region, secondary name, plane, start, end, data count, WSS, parameter
		/// count and type, then exactly the two parameter values its count declares.
		/// </summary>
		public const string Fit = "FIT1  fitprogram\nDate:             2008-01-15 10:35:52\nNr of VOIs:       1\n" + FitTitle + "cer    dx     1        0.000  60.000     10 1.00E-003      2 0002 1.000000E+000 2.000000E-001\n";

		public static string Dir()
		{
			// A GUID with no separators makes each call's folder name unique.
			string d = Path.Combine(Path.GetTempPath(), "vv-curve-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			return d;
		}

		public static string Write(string dir, string name, string text)
		{
			// Writes the text unchanged and returns the full path, so callers can hand the result
			// straight to a reader.
			string f = Path.Combine(dir, name);
			File.WriteAllText(f, text);
			return f;
		}

		public static void InCulture(string name, Action a)
		{
			// The culture is saved before the switch and restored in finally, so an action that
			// throws cannot leave later code on this thread formatting numbers and dates the other
			// way.
			CultureInfo c = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo(name);
			try { a(); } finally { CultureInfo.CurrentCulture = c; }
		}
	}

	public class CurveFileTests : IDisposable
	{
		/// <summary>
		/// Runs Samples.Dir once per instance; xUnit makes one instance per test and then calls
		/// Dispose, which deletes the folder recursively with everything the test wrote.
		/// </summary>
		private readonly string dir = Samples.Dir();

		public void Dispose() { Directory.Delete(dir, true); }

		[Fact]
		public void AnyCurveFileIsDetectedAndRead()
		{
			// A DFT without the regional title rows is detected as Unknown_DFT, while the regional
			// DFT, IDWC and CPT samples are each detected as their own type.
			Assert.Equal(CurveFileType.Unknown_DFT, CurveFile.ResolveFileFormat(Samples.Write(dir, "a.dft", Samples.PlainDft)));
			Assert.Equal(CurveFileType.Regional_DFT, CurveFile.ResolveFileFormat(Samples.Write(dir, "r.dft", Samples.RegionalDft)));
			Assert.Equal(CurveFileType.IDWC, CurveFile.ResolveFileFormat(Samples.Write(dir, "t.idwc", Samples.Idwc)));
			Assert.Equal(CurveFileType.CPT, CurveFile.ResolveFileFormat(Samples.Write(dir, "t.cpt", Samples.Cpt)));
			// The static DFTCurveFile.ReadFile returns the regional subclass for a file with the
			// regional header; Assert.IsType checks the type and hands back the cast object.
			Assert.Equal(CurveFileType.Regional_DFT, Assert.IsType<DFTRegionalCurveFile>(DFTCurveFile.ReadFile(Path.Combine(dir, "r.dft"))).FileType);
			Assert.Equal(CurveFileType.CPT, Assert.IsType<CPTCurveFile>(CurveFile.ReadFile(Path.Combine(dir, "t.cpt"))).FileType);
			// The program reads a blood or plasma curve this way into a series in seconds.
			CurveFile plasma = CurveFile.ReadFile(Samples.Write(dir, "p.dft", Samples.PlasmaDft));
			Assert.IsType<DFTPlasmaCurveFile>(plasma);
			// The plasma times are 0.5, 1.5 and 3.0 minutes; asking the time series for seconds
			// gives 30, 90 and 180.
			Assert.Equal(new[] { 30.0, 90.0, 180.0 }, plasma.Curves.GetTimeSeries().GetValues(TimeUnit.Second));
			Assert.Equal(new[] { 10.0, 20.0, 15.0 }, plasma.Curves.GetValues()[0]);
		}

		[Fact]
		public void UnsupportedFilesAreNotDetected()
		{
			// IF is detected by its extension but not read, and XML curve files are not read.
			Assert.Equal(CurveFileType.IF, CurveFile.ResolveFileFormat(Samples.Write(dir, "a.if", "IF file\n")));
			string xml = Samples.Write(dir, "a.xml", "<curves/>\n");
			// Detection returns UnknownFileType without throwing, while ReadFile on the same file
			// throws JALTETORException.
			Assert.Equal(CurveFileType.UnknownFileType, CurveFile.ResolveFileFormat(xml));
			Assert.Throws<JALTETORException>(() => CurveFile.ReadFile(xml));
		}

		[Fact]
		public void PlainDftReadsAndWritesBack()
		{
			DFTCurveFile dft = new DFTCurveFile(Samples.Write(dir, "a.dft", Samples.PlainDft));
			dft.ReadFile();
			// Times are held in milliseconds: 0.5 minute becomes 30000.
			Assert.Equal(new[] { 30000.0, 90000.0, 180000.0 }, dft.Curves.GetTimes());
			Assert.Equal("kBq/ml", dft.Curves.Unit.UnitString);
			// Index 1 is the second curve, and its "." in the last row reads as NaN.
			Assert.Equal(new[] { 2.0, 4.0, double.NaN }, dft.Curves.GetValues()[1]);
			// Only the two # lines count as comments, not the data rows.
			Assert.Equal(2, dft.Comments.Length);

			string copy = Path.Combine(dir, "b.dft");
			// The copy goes to a separate path, and reading it must give an equal table and the
			// same two comments.
			dft.WriteFile(copy);
			DFTCurveFile back = new DFTCurveFile(copy);
			back.ReadFile();
			Assert.True(TACTable.Equals(dft.Curves, back.Curves));
			Assert.Equal(2, back.Comments.Length);
		}

		[Fact]
		public void RegionalDftReadsAndWritesBack()
		{
			DFTRegionalCurveFile dft = new DFTRegionalCurveFile(Samples.Write(dir, "r.dft", Samples.RegionalDft));
			dft.ReadFile();
			RegionalTACTable t = dft.Curves;
			// Regional rows have a start and an end, so the time type is START_END and the second
			// frame ends at 3 minutes, 180000 ms.
			Assert.Equal(FrameTimeCell.FrameTimetype.START_END, t.Timetype);
			Assert.Equal(180000.0, t.GetTimeCell(1).end_time);
			Assert.Equal("kBq/ml", t.Unit.UnitString);
			// curveheader[1] is the second curve, whose name, secondary name and ROI size come
			// from the first, second and fourth header rows.
			Assert.Equal("put", t.curveheader[1].curveName);
			Assert.Equal("sin", t.curveheader[1].secondaryName);
			Assert.Equal(200.0, t.curveheader[1].ROIsize);
			Assert.Equal(new[] { 2.0, 4.0 }, t.GetValues()[1]);

			string copy = Path.Combine(dir, "s.dft");
			dft.WriteFile(copy);
			DFTRegionalCurveFile back = new DFTRegionalCurveFile(copy);
			back.ReadFile();
			Assert.True(RegionalTACTable.Equals(t, back.Curves));
		}

		[Fact]
		public void PlasmaDftReadsAndWritesBack()
		{
			DFTPlasmaCurveFile dft = new DFTPlasmaCurveFile(Samples.Write(dir, "p.dft", Samples.PlasmaDft));
			dft.ReadFile();
			// The # lines are parsed into typed values: the injection time into a DateTime, the
			// coefficient into a number, and the time unit into the shared TimeUnit.Minute
			// instance, which Assert.Same checks by reference.
			Assert.Equal(new DateTime(2005, 8, 10, 12, 35, 48), dft.dftFileheader.InjectionTime);
			Assert.Equal("F-18", dft.dftFileheader.Isotope);
			Assert.Equal(0.5, dft.dftFileheader.CalibrationCoefficient);
			Assert.Equal("kBq/ml", dft.dftFileheader.ActivityUnit.UnitString);
			Assert.Same(TimeUnit.Minute, dft.dftFileheader.timeunit);
			Assert.Equal(new[] { 30000.0, 90000.0, 180000.0 }, dft.Curves.GetTimes());

			string copy = Path.Combine(dir, "q.dft");
			// The copy is written under en-US; read back, its curves, injection time and isotope
			// must match.
			Samples.InCulture("en-US", () => dft.WriteFile(copy));
			DFTPlasmaCurveFile back = new DFTPlasmaCurveFile(copy);
			back.ReadFile();
			Assert.True(TACTable.Equals(dft.Curves, back.Curves));
			Assert.Equal(dft.dftFileheader.InjectionTime, back.dftFileheader.InjectionTime);
			Assert.Equal("F-18", back.dftFileheader.Isotope);
		}

		[Fact]
		public void IdwcReadsAndWritesBack()
		{
			string src = Samples.Write(dir, "t.idwc", Samples.Idwc);
			IDWCCurveFile idwc = new IDWCCurveFile();
			idwc.ReadFile(src);
			// Unlike the DFT readers, the IDWC reader returns the times unscaled: 0.5, 1.5 and
			// 3.0.
			Assert.Equal(new[] { 0.5, 1.5, 3.0 }, idwc.Curves.GetTimes());
			Assert.Equal(new[] { 4.0, 5.0, 4.5 }, idwc.Curves.GetValues()[1]);
			// The cell at [1, 0] belongs to the second curve, whose rows carry weight 0.5, and it
			// is a WeightedTableCell.
			Assert.Equal(0.5, ((WeightedTableCell)idwc.Curves[1, 0]).Weight);

			// Written with no comments, the file starts with its sample count.
			string copy = Path.Combine(dir, "u.idwc");
			idwc.Comments = new string[0];
			// The second write to the same path finds the first file and leaves a .bak beside it;
			// the source file was never written to and gets none.
			idwc.WriteFile(copy);
			idwc.WriteFile(copy);
			Assert.True(File.Exists(copy + ".bak"));
			Assert.False(File.Exists(src + ".bak"));
			// Even with no comments, the generic reader still detects the copy as IDWC.
			CurveFile back = CurveFile.ReadFile(copy);
			Assert.IsType<IDWCCurveFile>(back);
			Assert.True(TACTable.Equals(idwc.Curves, back.Curves));
		}

		[Fact]
		public void CptReadsAndWritesBack()
		{
			CPTCurveFile cpt = new CPTCurveFile(Samples.Write(dir, "t.cpt", Samples.Cpt));
			cpt.ReadFile();
			// SoftwareDescription comes from the first comment line and ROIName from the quoted
			// name on the Using ROI line.
			Assert.Equal("Test software 1.0", cpt.Header.SoftwareDescription);
			Assert.Equal("D1", cpt.Header.ROIName);
			RegionalTACTable t = (RegionalTACTable)cpt.Curves;
			// Frame 2 has Offset 9.0 and Duration 9.0, giving a start of 9000 ms and an end of
			// 18000 ms.
			Assert.Equal(9000.0, t.GetTimeCell(1).start_time);
			Assert.Equal(18000.0, t.GetTimeCell(1).end_time);
			// Curve 0 holds the ROI Avg column and curve 2 the %Stdev column, one value per data
			// row; the Cut column becomes each header's plane and #pixels its ROI size.
			Assert.Equal(new[] { 1.0141E-02, 4.9312E-02 }, t.GetValues()[0]);
			Assert.Equal(new[] { 25.1, 17.7 }, t.GetValues()[2]);
			Assert.Equal("5", t.curveheader[0].plane);
			Assert.Equal(100.0, t.curveheader[2].ROIsize);
			// data rows whose frame numbers are padded with spaces
			string padded = Samples.Write(dir, "p.cpt", Samples.Cpt.Replace("\n1 ", "\n   1 ").Replace("\n2 ", "\n   2 "));
			Assert.True(TACTable.Equals(t, CurveFile.ReadFile(padded).Curves));

			// WriteFile with no argument writes to filename, so setting it first sends the copy to
			// u.cpt.
			cpt.filename = Path.Combine(dir, "u.cpt");
			cpt.WriteFile();
			CurveFile back = CurveFile.ReadFile(cpt.filename);
			Assert.True(TACTable.Equals(t, back.Curves));
			Assert.Equal("5", ((RegionalTACTable)back.Curves).curveheader[0].plane);
		}

		[Fact]
		public void ResReadsAndWritesBack()
		{
			RESFile res = new RESFile(Samples.Write(dir, "t.res", Samples.Res));
			res.ReadFile();
			// The program name is the first word of the first line; the date, data file and
			// concentration come from their labelled lines.
			Assert.Equal("fitprog", res.Header.ProgramName);
			Assert.Equal("tiny.dft", res.Header.DataFile);
			Assert.Equal(new DateTime(2008, 1, 15, 10, 35, 52), res.Header.Date);
			Assert.Equal(new[] { "ml/min/ml", "1/min" }, res.Data.Parameter_Units);
			// Get takes a parameter name and a region index: k2 of the second region, put, is 0.4.
			Assert.Equal(0.4, res.Data.Parameters.Get("k2", 1).Value);
			// The SD row under the first region gives it standard deviations, so its k2 cell is a
			// RESCell with SD 0.02 and its region header has SD set.
			Assert.Equal(0.02, ((RESCell)res.Data.Parameters.Get("k2", 0)).SD);
			Assert.True(res.Data.Regions.GetHeader(0).SD);

			// The copy is written under fi-FI, whose decimal separator is a comma; it must still
			// read back with equal data, date and concentration.
			Samples.InCulture("fi-FI", () => res.WriteFile(Path.Combine(dir, "u.res")));
			RESFile back = new RESFile();
			back.ReadFile(Path.Combine(dir, "u.res"));
			// The read-back file has exactly one comment.
			Assert.Single(back.Comments);
			Assert.True(res.Data.Equals(back.Data));
			Assert.Equal(res.Header.Date, back.Header.Date);
			Assert.Equal("kBq/ml", back.Header.Concentration);
		}

		[Fact]
		public void FitReadsAndWritesBack()
		{
			FITFile fit = new FITFile(Samples.Write(dir, "t.fit", Samples.Fit));
			fit.ReadFile();
			// Nr of VOIs gives the count; the data row fills the region, the time range and WSS,
			// and the trailing numbers go into one ParamTableCell stored under parameterNames.
			Assert.Equal(1, fit.Header.NumberOfVOIs);
			Assert.Equal("cer", fit.DataTable.Regions.GetHeader(0).Region.Name);
			Assert.Equal(60.0, fit.DataTable.Parameters.Get("End", 0).Value);
			Assert.Equal(0.001, fit.DataTable.Parameters.Get("WSS", 0).Value);
			Assert.Equal(new[] { 1.0, 0.2 }, ((ParamTableCell)fit.DataTable.Parameters.Get("parameterNames", 0)).Parameters);

			fit.filename = Path.Combine(dir, "u.fit");
			fit.WriteFile();
			// The second write keeps the first file as fit.filename plus .bak.
			fit.WriteFile();
			Assert.True(File.Exists(fit.filename + ".bak"));
			// The header text does not include the title row.
			Assert.DoesNotContain("Region", fit.Header.HeaderToString());
			FITFile back = new FITFile(fit.filename);
			back.ReadFile();
			Assert.True(fit.DataTable.Equals(back.DataTable));
			// A wide start or end and a long name keep a space before the next field.
			FITFile wide = new FITFile(Samples.Write(dir, "w.fit", Samples.Fit.Replace("cer    dx     1        0.000  60.000", "caudate caudate 1 120.000 3600.000")));
			wide.ReadFile();
			// With no argument, WriteFile overwrites w.fit itself.
			wide.WriteFile();
			back = new FITFile(wide.filename);
			back.ReadFile();
			Assert.True(wide.DataTable.Equals(back.DataTable));
		}

		[Fact]
		public void SifMadeInCodeReadsBack()
		{
			// SifFile(2) sizes the file for two frames, times and prompts are set directly, and
			// only the prompts are compared after the round trip.
			SifFile sif = new SifFile(2) { Times = new StartEndTimeSeries(new[] { 0.0, 60 }, new[] { 60.0, 120 }, TimeUnit.Second), Prompts = new[] { 1000.0, 2000 } };
			sif.WriteFile(Path.Combine(dir, "a.sif"));
			SifFile back = new SifFile();
			back.ReadFile(Path.Combine(dir, "a.sif"));
			Assert.Equal(sif.Prompts, back.Prompts);
		}
	}

	public class CurveFileRuleTests : IDisposable
	{
		/// <summary>
		/// As in CurveFileTests, each test gets its own folder, which Dispose removes.
		/// </summary>
		private readonly string dir = Samples.Dir();

		public void Dispose() { Directory.Delete(dir, true); }

		[Fact]
		public void DftRowsAndUnitRules()
		{
			// A title row is skipped, a missing time unit is minutes, "# unit :=" gives the data unit.
			DFTCurveFile dft = new DFTCurveFile(Samples.Write(dir, "a.dft", "# unit := Bq/cc\nTime reg1 reg2\n1.0 2.0 3.0\n"));
			dft.ReadFile();
			// With no time unit given, 1.0 is taken as minutes, which is 60000 ms.
			Assert.Equal(new[] { 60000.0 }, dft.Curves.GetTimes());
			// Bq/cc maps to the shared BecquerelsPerMillilitre instance.
			Assert.Same(DataUnit.BecquerelsPerMillilitre, dft.Curves.Unit);
			// Written in minutes, the times come back the same.
			dft.WriteFile(Path.Combine(dir, "b.dft"), TimeUnit.Minute);
			DFTCurveFile back = new DFTCurveFile(Path.Combine(dir, "b.dft"));
			back.ReadFile();
			Assert.Equal(new[] { 60000.0 }, back.Curves.GetTimes());
			// A row with too few values is refused.
			DFTCurveFile bad = new DFTCurveFile(Samples.Write(dir, "c.dft", "0.5 1.0 2.0\n1.5 3.0\n"));
			// The second row has one value fewer than the first, and reading fails with
			// IndexOutOfRangeException, not with a JALTETORException.
			Assert.Throws<IndexOutOfRangeException>(() => bad.ReadFile());
		}

		[Fact]
		public void TimeUnitsThatAreNotKnown()
		{
			// Regional files fall back to seconds; a plasma file can't convert an unknown unit.
			DFTRegionalCurveFile r = new DFTRegionalCurveFile(Samples.Write(dir, "r.dft", Samples.RegionalDft.Replace("(min)", "(fortnight)")));
			r.ReadFile();
			// The unknown unit is read as seconds, so the end 3.0 becomes 3000 ms, not 180000.
			Assert.Equal(3000.0, r.Curves.GetTimeCell(1).end_time);
			DFTPlasmaCurveFile p = new DFTPlasmaCurveFile(Samples.Write(dir, "p.dft", Samples.PlasmaDft.Replace("Time units: min", "Time units: h")));
			// A time unit given as h is not converted, and reading throws.
			Assert.Throws<JALTETORException>(() => p.ReadFile());
		}

		[Fact]
		public void WrongColumnCountsAreRefused()
		{
			// Each IDWC row needs four fields; ThrowsAny also accepts exceptions derived from
			// JALTETORException.
			Assert.ThrowsAny<JALTETORException>(() => new IDWCCurveFile().ReadFile(Samples.Write(dir, "t.idwc", "1\n0.5 1.0 1.0\n")));
			// CheckFormat returns false for the same file and does not throw.
			Assert.False(IDWCCurveFile.CheckFormat(Path.Combine(dir, "t.idwc")));
			// A CPT data row cut to five of its eleven fields is refused.
			Assert.Throws<JALTETORException>(() => new CPTCurveFile(Samples.Write(dir, "t.cpt", Samples.Cpt.Replace(Samples.CptRow2, "2 5 1 4.9E-02 100\n"))).ReadFile());
			// This keeps the header lines up to, but not including, the title row; the data row
			// added after it declares 2 parameters but gives only 1.0.
			string fit = Samples.Fit.Substring(0, Samples.Fit.IndexOf("Region"));
			Assert.Throws<JALTETORException>(() => new FITFile(Samples.Write(dir, "a.fit", fit + Samples.FitTitle + "cer dx 1 0 60 10 1E-3 2 2 1.0\n")).ReadFile());
			// Nr of VOIs says 2, but only one data row follows.
			Assert.Throws<JALTETORException>(() => new FITFile(Samples.Write(dir, "b.fit", Samples.Fit.Replace("VOIs:       1", "VOIs:       2"))).ReadFile());
			// Valid FIT content saved under a .txt name is still refused.
			Assert.Throws<JALTETORException>(() => new FITFile(Samples.Write(dir, "c.txt", Samples.Fit)).ReadFile());
		}
	}
}
