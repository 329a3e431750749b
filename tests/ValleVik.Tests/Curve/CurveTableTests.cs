/*
 * Unit tests for the in-memory curve tables and their cells: TACTable and RegionalTACTable rows
 * and columns, TAC curves with their headers and comparers, ParameterTable lookups, and the
 * arithmetic, comparison and error rules of the cell types. No files are touched; each test builds
 * its tables from the Mid, Frame and Cells helpers, with times in milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValleVik.Common;
using ValleVik.Curve;
using Xunit;

namespace ValleVik.Tests.Curve
{
	public class CurveTableTests
	{
		/// <summary>
		/// Mid builds a frame with only a mid time, Frame builds one with a start and an end, and
		/// Cells wraps plain values in TableCells.
		/// </summary>
		static FrameTimeCell Mid(double t) { return new FrameTimeCell(FrameTimeCell.FrameTimetype.MID) { mid_time = t }; }
		static FrameTimeCell Frame(double s, double e) { return new FrameTimeCell(FrameTimeCell.FrameTimetype.START_END, s, e); }
		static TableCell[] Cells(params double[] v) { return v.Select(x => new TableCell(x)).ToArray(); }

		[Fact]
		public void TacTableOperations()
		{
			TACTable t = new TACTable(FrameTimeCell.FrameTimetype.MID, 2);
			t.AddRow(Mid(15000), Cells(3, 4));
			t.AddRow(Mid(5000), Cells(1, double.NaN));
			// The rows were added out of order, and SortRows(false) puts 5000 before 15000.
			t.SortRows(false);
			Assert.Equal(new[] { 5000.0, 15000.0 }, t.GetTimes());
			// From mid times of 5 s and 15 s, the converted frames end at 10 s and 20 s, matching
			// frames of 0–10 s and 10–20 s.
			t.UpdateFrameTimes(FrameTimeCell.FrameTimetype.START_END);
			IStartEndTimeSeries s = (IStartEndTimeSeries)t.GetTimeSeries();
			Assert.Equal(new[] { 10.0, 20.0 }, s.EndTimes.GetValues(TimeUnit.Second));
			t.Unit = DataUnit.KiloBecquerelsPerMillilitre;
			// Converting kBq/ml to Bq/ml multiplies by 1000, so column 0 goes from 1 and 3 to 1000
			// and 3000.
			t.UnitConversion(DataUnit.BecquerelsPerMillilitre);
			Assert.Equal(new[] { 1000.0, 3000.0 }, t.GetValues()[0]);
			// The NaN is left out of the minimum and maximum and counted once as missing.
			Assert.Equal(new[] { 1000.0, 4000.0 }, t.GetMinMax());
			Assert.Equal(1, t.GetNrOfNA());

			TACTable c = t.Clone();
			Assert.True(TACTable.Equals(t, c));
			// Catenating the clone appends its two columns, giving four.
			t.Catenate(c);
			Assert.Equal(4, t.Columns);
			t.DeleteColumn(0);
			Assert.False(TACTable.Equals(t, c));
			// Halving the times moves frame 1's start from 10000 to 5000 ms.
			t.MultiplyFrames(0.5);
			Assert.Equal(5000.0, t.GetTimeCell(1).start_time);
		}

		[Fact]
		public void TacTableRules()
		{
			TACTable t = new TACTable(FrameTimeCell.FrameTimetype.START_END, 1);
			// A row with two cells does not fit a one-column table.
			Assert.Throws<TPCTACTableException>(() => t.AddRow(Frame(0, 1), Cells(1, 2)));
			t.AddRow(Frame(0, 10), Cells(1));
			t.AddRow(Frame(5, 15), Cells(2));
			t.AddRow(Frame(20, 30), Cells(3));
			// Of overlapping frames the last one stays.
			t.DelFrameOverlap();
			Assert.Equal(new[] { 2.0, 3.0 }, t.GetValues()[0]);
			// There is no column 1 in a one-column table.
			Assert.Throws<TPCTACTableException>(() => t.GetTAC(1));
			// A table with one frame cannot be joined to one with two rows.
			Assert.Throws<TPCTACTableException>(() => t.Catenate(new TACTable(new[] { Frame(0, 1) })));
			Assert.Throws<ArgumentException>(() => t.UnitConversion(DataUnit.Unknown));
		}

		[Fact]
		public void RegionalTableKeepsHeadersWithColumns()
		{
			RegionalTACTable r = new RegionalTACTable(new[] { Frame(0, 10), Frame(10, 20), Frame(20, 30) });
			r.AddColumn(new TAC(new CurveHeader("put", "sin", "1", 200), Cells(1, 2, 3)));
			r.AddColumn(new TAC(new CurveHeader("cer", "sin", "2", 9), Cells(7, 8, 9)));
			r.AddColumnAt(1, new TAC(new CurveHeader("cer", "dx", "1", 100), Cells(4, 5, 6)));
			// With no field given, DFTTACComparer sorts by curve name, and the inserted cer dx
			// column ends up first.
			r.SortColumns(new DFTTACComparer());
			Assert.Equal(new[] { "cer", "cer", "put" }, r.curveheader.Select(h => h.curveName));
			Assert.Equal(new[] { 4.0, 5.0, 6.0 }, r.GetColumn(0).GetValues());
			// DftSelectRegions returns the indexes of the columns whose name matches.
			Assert.Equal(new[] { 0, 1 }, r.DftSelectRegions("cer"));
			Assert.Equal(2, r.Find("sin", new DFTTACComparer(DFTTACComparer.CompareField.SecondaryName)).Count);

			RegionalTACTable c = r.Clone();
			Assert.True(RegionalTACTable.Equals(r, c));
			// Only the frame from 10 to 20 lies inside the range, so one row stays.
			r.FitTime(10, 20);
			Assert.Equal(1, r.Rows);
			Assert.Equal(10.0, r.GetTimeCell(0).start_time);
			r.DeleteColumn(0);
			Assert.Equal("sin", r.GetColumn(0).Header.secondaryName);
			// After column 0 is deleted, the cer sin column is first and keeps only its middle
			// value, 8.
			Assert.Equal(new[] { 8.0 }, r.GetColumn(0).GetValues());
			// The clone was not trimmed, and a negative start is refused.
			Assert.Throws<JALTETORException>(() => c.FitTime(-1, 20));
		}

		[Fact]
		public void TacsCompareAndAreFound()
		{
			TAC big = new TAC(new CurveHeader("cerebellum", "dx", "10", 10), Cells(1));
			TAC small = new TAC(new CurveHeader("put", "sin", "9", 9), Cells(1));
			List<TAC> l = new List<TAC> { big, small };
			l.Sort(new DFTTACComparer(DFTTACComparer.CompareField.ROISize));
			Assert.Same(small, l[0]);
			// Planes are compared as text: "10" sorts before "9", so big comes first.
			l.Sort(new DFTTACComparer(DFTTACComparer.CompareField.Plane));
			Assert.Same(big, l[0]);

			DFTTACComparer byName = new DFTTACComparer { FindValue = "cer" };
			// The find value "cer" matches the name "cerebellum".
			Assert.True(byName.GetFindFunction()(big));
			DFTTACComparer bySize = new DFTTACComparer(DFTTACComparer.CompareField.ROISize) { FindValue = "9" };
			// For ROISize the find value must be a number: the string "9" does not match a size of
			// 9, but the double 9.0 does.
			Assert.False(bySize.GetFindFunction()(small));
			bySize.FindValue = 9.0;
			Assert.True(bySize.GetFindFunction()(small));
			// Here the base TACComparer's find function returns false.
			Assert.False(new TACComparer().GetFindFunction()(small));
			Assert.True(TAC.Equals(big, new TAC(big)));
			Assert.False(TAC.Equals(big, new TAC(small.Header, big.ToArray())));
			Assert.False(TAC.Equals(big, new TAC(null, Cells(2))));
		}

		[Fact]
		public void SingleTacConversions()
		{
			TableCell[] cells = { new WeightedTableCell(1, 2), new TableCell(3) };
			TAC t = new TAC(null, cells);
			// Changing the array after construction does not change t, which still reads 1.0; the
			// cast made later sees the 9.
			cells[0].Value = 9;
			Assert.Equal(new[] { 1.0, 3.0 }, (double[])t);
			// A null header becomes one whose curve name is ".".
			Assert.Equal(".", t.Header.curveName);
			Vector v = (Vector)t;
			Assert.Equal(2, v.Length);
			Assert.Equal(3.0, v[1]);
			TAC u = (TAC)cells;
			u.Add(new TableCell(5));
			Assert.Equal(3, u.Length);
			// The cast and Add keep the values in order: 9, 3, then the added 5.
			Assert.Equal(new[] { 9.0, 3.0, 5.0 }, u.ToArray().Select(c => c.Value));
		}

		[Fact]
		public void ParameterTableOperations()
		{
			ParameterTable p = new ParameterTable(new[] { "K1", "k2" }, new[] { "ml/min/ml", "1/min" });
			p.Regions.Add(new RegionCell(new RegionCell.RegionStruct("cer", "dx", "1")), Cells(0.1, 0.2));
			p.Regions.Add(new RegionCell(new RegionCell.RegionStruct("put")), Cells(0.3, 0.05));
			// Parameter and region names are found without regard to case: K2 finds k2, and PUT
			// finds put.
			Assert.Equal(0.2, p.Parameters.Get("K2", 0).Value);
			Assert.Equal(1, p.Regions.GetIndex("PUT"));
			Assert.Equal(new[] { "ml/min/ml", "1/min" }, p.Parameter_Units);

			ParameterTable q = new ParameterTable(new[] { "K1", "k2" });
			q.Regions.Add(new RegionCell(new RegionCell.RegionStruct("cer", "dx", "1")), Cells(0.1, 0.2));
			q.Regions.Add(new RegionCell(new RegionCell.RegionStruct("put")), Cells(0.3, 0.05));
			// q has no units yet equals p, so units are not part of the comparison.
			Assert.True(p.Equals(q));
			Assert.Contains("0.05", q.ToString());

			p.Regions.GetParameters("cer")[0].Value = 99;
			// Changing a cell returned by GetParameters does not reach the table: p[0, 0] stays
			// 0.1.
			Assert.Equal(0.1, p[0, 0].Value);
			// Sorting by k2 with false puts put (0.05) before cer (0.2).
			p.Parameters.Sort("k2", false);
			Assert.Equal("put", p.Regions.GetHeader(0).Region.Name);
			Assert.False(p.Equals(q));
			// Find keeps only the parameters whose name contains "1", here just K1.
			ParameterTable f = p.Parameters.Find("1");
			Assert.Equal("K1", f.Parameters.GetName(0));
			Assert.Equal(1, f.Parameters.Count);
			p.Parameters.Remove(0);
			Assert.Equal("k2", p.Parameters.GetName(0));
			Assert.Throws<JALTETORParameterTableException>(() => p.Parameters.Add("K3"));
			// After the removal one parameter is left, so a region with two values is refused.
			Assert.Throws<JALTETORParameterTableException>(() => p.Regions.Add(new RegionCell(), Cells(1, 2)));
			Assert.Throws<JALTETORParameterTableException>(() => p.Regions.GetIndex("none"));
		}

		[Fact]
		public void CellsCompareAndScale()
		{
			Assert.True(new TableCell().Equals(new TableCell()));
			// TableCell.Equals compares values, but == on two new cells is false.
			Assert.False(new TableCell() == new TableCell());
			Assert.True(new TableCell(1) < new TableCell(2));
			WeightedTableCell w = new WeightedTableCell(1, 2), none = null;
			// WeightedTableCell's == compares values and copes with null on either side.
			Assert.True(w == new WeightedTableCell(1, 2));
			Assert.False(w.Equals(null) || w.Equals(new TableCell(1)) || w == null || none == w);
			Assert.True(none == null);
			// WeightedValue is the value times the weight: 1 × 2 = 2.
			Assert.Equal(2.0, new WeightedTableCell(1, 2).WeightedValue);

			FrameTimeCell a = Frame(0, 5), b = Frame(5, 10);
			// Frames that only touch, 0–5 and 5–10, do not overlap.
			Assert.False(a.doOverlap(b));
			Assert.True(a.doOverlap(Frame(4, 6)));
			Assert.True(a < b);
			Assert.Equal(-1, a.CompareTo(b));
			// Multiplying scales both ends (5 × 60 = 300), and dividing by 60 gives back a frame
			// equal to a.
			FrameTimeCell m = a * 60;
			Assert.Equal(300.0, m.end_time);
			Assert.Equal(a, m / 60);
			Assert.Equal(2.5, (Mid(5) / 2).mid_time);

			RegionCell r = new RegionCell(new RegionCell.RegionStruct("cer", "dx", "1"), true);
			Assert.True(r.Equals(r.Clone()));
			Assert.True(r.CompareTo(new RegionCell(new RegionCell.RegionStruct("put"))) < 0);
			RESCell res = new RESCell(1, 0.1);
			Assert.True(res.Equals(res.Clone()));
			// A RESCell with an SD differs from one without.
			Assert.False(res.Equals(new RESCell(1)));
		}

		[Fact]
		public void CellsRefuseWrongUse()
		{
			FrameTimeCell a = Frame(0, 5);
			// A START_END frame has no mid time to read.
			Assert.Throws<JALTETORException>(() => a.mid_time);
			// An end before the start is refused.
			Assert.Throws<JALTETORException>(() => Frame(5, 0));
			Assert.Throws<JALTETORException>(() => a.CompareTo(Mid(1)));
			// A TableCell compares only with other cells, not with a double.
			Assert.Throws<JALTETORTableCellException>(() => new TableCell(1).CompareTo(1.0));
		}
	}
}
