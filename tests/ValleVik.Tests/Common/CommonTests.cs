/*
 * Unit tests for the common layer: unit parsing and conversion, quantities, time and data series,
 * filtered tree views, the logger, matrix and vector algebra, statistics, object dumps and
 * progress text. Each test builds small inputs whose results can be worked out by hand and asserts
 * them exactly or to a stated number of decimals. The logger test adds a handler to the static
 * Logger.Log and removes it in a finally block, so no handler stays behind for other tests.
 */
using System;
using System.Linq;
using ValleVik;
using ValleVik.Common;
using ValleVik.Statistics;
using Xunit;

namespace ValleVik.Tests.Common
{
	public class UnitTests
	{
		[Fact]
		public void UnitsParseNameAndConvert()
		{
			DataUnit kbq = DataUnit.Parse("kBq/ml");
			Assert.Equal("kBq/ml", kbq.UnitString);
			// One mCi is 3.7e7 Bq, so 1 mCi/ml gives 37000 kBq/ml, checked to 6 decimals.
			Assert.Equal(37000.0, Unit.ConvertValue(DataUnit.MilliCuriePerMillilitre, kbq, 1.0), 6);
			Assert.Equal(2.0, Unit.ConvertValue(TimeUnit.Second, TimeUnit.Minute, 120.0), 12);
			Assert.Equal("ml/(ml*min)", DataUnit.MillilitresPerMillilitreMinutes.UnitString);
			Assert.Equal("mmol/l", DataUnit.Parse("mmol/l").UnitString);
			Assert.Equal("kBq*min/ml", (kbq * TimeUnit.Minute).UnitString);
		}

		[Fact]
		public void AliasesPrefixesAndEquality()
		{
			// Assert.Same shows that an alias parses to the predefined instance, not to a copy.
			Assert.Same(TimeUnit.Microsecond, TimeUnit.Parse("us"));
			Assert.Same(DataUnit.MegaBecquerel, DataUnit.Parse("MBq"));
			Assert.Equal("mBq", DataUnit.Parse("mBq").UnitString);
			Assert.True(DataUnit.Parse("ml/(g*min)") == DataUnit.MillilitresPerGramMinutes);
			// Lower-case input still parses to a unit equal to KiloBecquerel under ==.
			Assert.True(DataUnit.Parse("kbq") == DataUnit.KiloBecquerel);
			Assert.True(DataUnit.Count != DataUnit.None);
			Assert.False(DataUnit.Unknown == null);
			Assert.Equal(0.0254, Unit.ConvertValue(DataUnit.Inch, DataUnit.Metre, 1.0), 12);
			// Every unit that GetConvertibleSIUnits returns must convert to Becquerel.
			Assert.All(DataUnit.Becquerel.GetConvertibleSIUnits(), u => Assert.True(Unit.AreConvertible(u, DataUnit.Becquerel)));
		}

		[Fact]
		public void IncompatibleUnitsAreRefused()
		{
			Assert.False(Unit.AreConvertible(DataUnit.Unknown, TimeUnit.Unknown));
			// Mass and volume cannot be converted; without a fallback the call throws, and with
			// one it returns the fallback.
			Assert.Throws<JALTETORException>(() => Unit.ConvertValue(DataUnit.Gram, DataUnit.Litre, 1.0));
			Assert.Equal(-1.0, Unit.ConvertValue(DataUnit.Gram, DataUnit.Litre, 1.0, -1.0));
			// Unknown to Unknown passes the value through unchanged.
			Assert.Equal(5.0, Unit.ConvertValue(DataUnit.Unknown, DataUnit.Unknown, 5.0));
			Assert.Equal(new[] { 1000.0, 2000.0 }, Unit.ConvertValue(DataUnit.Litre, DataUnit.Millilitre, new[] { 1.0, 2.0 }));
		}

		[Fact]
		public void QuantitiesAddCompareAndConvert()
		{
			// 1 min plus 30 s gives 90 s, whatever unit the sum is kept in.
			TimeQuantity t = new TimeQuantity(1, TimeUnit.Minute) + new TimeQuantity(30, TimeUnit.Second);
			Assert.Equal(90.0, t.Convert(TimeUnit.Second), 9);
			// 1 kBq is 1000 Bq, so it compares above 999 Bq across units.
			Assert.True(new DataQuantity(1, DataUnit.KiloBecquerel).CompareTo(new DataQuantity(999, DataUnit.Becquerel)) > 0);
			Assert.IsType<TimeQuantity>(Quantity.Create(2, TimeUnit.Hour));
		}
	}

	public class SeriesTests
	{
		[Fact]
		public void SeriesConvertAndFramesKeepMidTimes()
		{
			DataSeries d = new DataSeries(new[] { 1.0, 2.0 }, DataUnit.KiloBecquerelsPerMillilitre);
			// Rounding to 9 decimals absorbs floating error from the kBq to Bq factor.
			Assert.Equal(new[] { 1000.0, 2000.0 }, d.GetValues(DataUnit.BecquerelsPerMillilitre).Select(v => Math.Round(v, 9)));
			// Frames 0-10 s and 10-20 s; the value of frame 1 is its mid time, 15 s.
			StartEndTimeSeries f = new StartEndTimeSeries(new[] { 0.0, 10.0 }, new[] { 10.0, 20.0 }, TimeUnit.Second);
			Assert.Equal(15.0, f.GetValue(1));
			// After Set, frame 1 spans 100-200 s: mid time 150 s, duration 100 s, and 150 s / 60 =
			// 2.5 min.
			f.Set(1, 100, 200, TimeUnit.Second);
			Assert.Equal(150.0, f.GetValue(1));
			Assert.Equal(100.0, f.Durations.GetValue(1));
			Assert.Equal(2.5, f.GetValues(TimeUnit.Minute)[1], 12);
		}

		[Fact]
		public void PlotConvertsTimesAndRefusesLengthMismatch()
		{
			TimeDataSeries p = new TimeDataSeries(new DataSeries(new[] { 3.0, 4.0 }), new TimeSeries(new[] { 30.0, 90.0 }, TimeUnit.Second));
			Assert.Equal(new[] { 0.5, 1.5 }, p.Times.GetValues(TimeUnit.Minute));
			// One data value against two times throws.
			Assert.Throws<JALTETORException>(() => new TimeDataSeries(new DataSeries(new[] { 3.0 }), new TimeSeries(new[] { 1.0, 2.0 })));
		}

		[Fact]
		public void TimeFrameListGivesTimesInAskedUnit()
		{
			var frames = new ValleVik.Common.Curves.TimeSeries(new[] {
				new ValleVik.Common.Curves.TimeFrame(0, 60, TimeUnit.Second),
				new ValleVik.Common.Curves.TimeFrame(1, 3, TimeUnit.Minute) });
			// Frames 0-60 s and 1-3 min have mid times 0.5 and 2 min and durations 60 and 120 s.
			Assert.Equal(new[] { 0.5, 2.0 }, frames.GetMidTimes(TimeUnit.Minute));
			Assert.Equal(new[] { 60.0, 120.0 }, frames.GetDurations(TimeUnit.Second));
		}
	}

	public class TreeTests
	{
		[Fact]
		public void FilteredViewFollowsTheSource()
		{
			BasicTreeNode root = new BasicTreeNode("root", 1);
			// The view is made before any child exists, so these asserts show that it follows
			// later changes to the source.
			ITreeNode view = TreeCalculator.SubTree(root, typeof(BasicTreeNode));
			BasicTreeNode child = new BasicTreeNode("a", 2);
			root.Childs.Add(child);
			child.Childs.Add(new BasicTreeNode("b", 3));
			Assert.Single(view.Childs);
			Assert.Single(view.Childs[0].Childs);
			// MakeList counts root, a and b.
			Assert.Equal(3, TreeCalculator.MakeList(root).Length);
		}

		[Fact]
		public void AddedChildWithPassingDescendantIsKeptUntilItStopsPassing()
		{
			BasicTreeNode root = new BasicTreeNode("root", "x");
			// Nodes that are not BasicTreeNode pass, and so do nodes with an int value; "a" fails
			// itself but is kept for its child "b" with value 5.
			IObjectFilter ints = new OrFilter(new NotFilter(new NodePassFilter(typeof(BasicTreeNode))), new ValueIsInt());
			ITreeNode view = TreeCalculator.SubTree(root, ints);
			root.Childs.Add(new BasicTreeNode("a", "no", new BasicTreeNode("b", 5)));
			Assert.Single(view.Childs);
			Assert.Equal("b", view.Childs[0].Childs[0].Name);
			((BasicTreeNode)root.Childs[0].Childs[0]).Value = "s";
			// Once b's value becomes a string, neither a nor b passes, so the view loses a.
			Assert.Empty(view.Childs);
		}

		class ValueIsInt : IObjectFilter
		{
			public bool Filter(object o) { return (o as ITreeNode)?.Value is int; }
			public T[] Filter<T>(System.Collections.Generic.IEnumerable<T> objects) { return objects.Where(o => Filter(o)).ToArray(); }
		}
	}

	public class LoggerTests
	{
		[Fact]
		public void ErrorsThrowAtThresholdAfterHandlers()
		{
			int seen = 0;
			// Only events sent by this test instance are counted.
			Logger.LogEventHandler h = (s, e) => { if (s == this) seen++; };
			Logger.Log.LogHandler += h;
			try {
				Logger.Log.Warn(this, "warn");
				Assert.Throws<JALTETORException>(() => Logger.Log.Error(this, "bad"));
				// Warn and Error are both counted, and the count is already 2 after the throw, so
				// handlers run before Error throws.
				Assert.Equal(2, seen);
			} finally { Logger.Log.LogHandler -= h; }
		}
	}

	public class AlgebraTests
	{
		[Fact]
		public void MatrixAndVectorProducts()
		{
			Matrix a = Matrix.CreateFromRows(new[] { 1.0, 2.0 }, new[] { 3.0, 4.0 });
			// a times the identity plus a is 2a, so element [1,1] is 2 * 4 = 8.
			Matrix p = a * Matrix.Identity(2) + a;
			Assert.Equal(8.0, p[1, 1]);
			// [1,2;3,4] times [1,1] gives [3,7]; the dot product below is 1*3 + 2*4 = 11.
			Vector v = a * (Vector)new[] { 1.0, 1.0 };
			Assert.Equal(new[] { 3.0, 7.0 }, (double[])v);
			Assert.Equal(11.0, (Vector)new[] { 1.0, 2.0 } * (Vector)new[] { 3.0, 4.0 });
			Assert.True(a.Equals((IMatrix)a.Clone()));
			// A 2x2 matrix times a 3x1 matrix has mismatched sizes.
			Assert.Throws<ArgumentException>(() => a * new Matrix(3, 1));
		}

		[Fact]
		public void VectorHelpersWorkInPlaceAndCopy()
		{
			double[] d = { 1.0, 2.0 };
			// The conversion copies the array, so changing d afterwards leaves v at 1.
			Vector v = d;
			d[0] = 9;
			Assert.Equal(1.0, v[0]);
			// Adds 1 in place: [9,2] becomes [10,3].
			Vector.Add(d, 1);
			Assert.Equal(new[] { 10.0, 3.0 }, d);
			// Writes d minus d back into d, giving zeros.
			Vector.Dif(d, d, ref d);
			Assert.Equal(new[] { 0.0, 0.0 }, d);
			Assert.Equal(5.0, Vector.Norm(new[] { 3.0, 4.0 }));
		}

		[Fact]
		public void PointCrossAndVoxelVolume()
		{
			Point z = Point.Cross(new Point(1, 0, 0), new Point(0, 1, 0));
			Assert.Equal(new[] { 0.0, 0.0, 1.0 }, z.ToArray());
			// (3,4,12) has length 13; once normalized its length is 1.
			Assert.Equal(1.0, Vector.Norm(Point.Normalize(new Point(3, 4, 12))), 12);
			Assert.Equal(new[] { 2.0, 3.0, 4.0 }, ((new Point(1, 2, 3) + new Point(3, 4, 5)) / 2).ToArray());
			Assert.Equal(6.0, new Voxel(1, 2, 3).Volume);
			Assert.Throws<ArgumentException>(() => new Voxel(-1, 1, 1));
		}
	}

	public class StatisticsAndMiscTests
	{
		[Fact]
		public void StatisticsOnKnownData()
		{
			// The sum is 40 over 8 values, mean 5.
			ArrayStatistics s = new ArrayStatistics(new[] { 2.0, 4.0, 4.0, 4.0, 5.0, 5.0, 7.0, 9.0 });
			Assert.Equal(5.0, s.Mean);
			// y = 2x + 1 exactly, so the slope is 2 and the constant is 1.
			Relations r = new Relations(new[] { 1.0, 2.0, 3.0 }, new[] { 3.0, 5.0, 7.0 });
			Assert.Equal(2.0, r.RegressionCoefficient, 12);
			Assert.Equal(1.0, r.RegressionConstant, 12);
			Assert.Equal(0.8427007929, Functions.ErrorFunction(1.0), 6);
		}

		[Fact]
		public void DumpCountsEachElementOnce()
		{
			// A limit of 12 prints all five elements; a limit of 4 gives only the length.
			Assert.Equal("[1 2 3 4 5]", DumpUtils.DumpObject(new[] { 1, 2, 3, 4, 5 }, 12));
			Assert.Equal("Array of length 5", DumpUtils.DumpObject(new[] { 1, 2, 3, 4, 5 }, 4));
			Assert.Equal("Array of 3 elements", DumpUtils.DumpSequence(new[] { 1, 2, 3 }, 2));
		}

		[Fact]
		public void ProgressText()
		{
			IOProgressEventArgs e = new IOProgressEventArgs(0.25f, "file", IOProgressEventArgs.OperationType.Read);
			// The fraction 0.25 is shown as a percentage with format "0".
			Assert.Equal("Read file : 25 %", e.ToString("0"));
		}
	}
}
