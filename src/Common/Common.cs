/*
 * Declares shared contracts that hold no state or logic of their own: notification delegates, an
 * error level, value-type arrays that can be read in blocks or indexed, series and plots that pair
 * values with units and reference axes, a matrix, change-notifying values and tree nodes, and
 * small geometry and value wrappers. The image interfaces build on the array, series and tree
 * types here. Several interfaces redeclare an inherited member with new to narrow its type. An
 * implementer then supplies both the inherited and the narrowed member, one of them usually
 * explicitly.
 */
using System ;
using System.Collections ;
using System.Collections.Generic ;
using System.ComponentModel ;

namespace ValleVik.Common {

    /// <summary>
    /// Takes the same Stack&lt;string&gt; type as RecursiveValueNotify, so a stack received there
    /// can be passed to this handler as is.
    /// </summary>
    public delegate void ChildValueChangedHandler ( Stack<string> nodeNames ) ;

    public delegate void TriggerEvent ( ) ;

    /// <summary>
    /// EmptyDelegate has the same empty signature as TriggerEvent, but C# delegate types never
    /// convert into one another, so an instance of one cannot be stored where the other is
    /// expected.
    /// </summary>
    public static class Delegates {
        public delegate void EmptyDelegate ( ) ;
    }

    /// <summary>
    /// Numeric order runs Message &lt; Warn &lt; Error, so a test such as level &gt;=
    /// ErrorLevel.Warn selects the two higher levels.
    /// </summary>
    public enum ErrorLevel : byte {
        Message = 0,
        Warn = 1,
        Error = 2,
    }

    /// <summary>
    /// The constraint limits T to value types implementing IConvertible and IComparable, such as
    /// the numeric primitives, so these arrays hold plain values rather than references.
    /// </summary>
    public interface IReadable<T> where T : struct, IConvertible, IComparable {
        void ResetRead ( ) ;
        int Read ( T[] buffer, int index, int length ) ;
    }

    /// <summary>
    /// Length is a long while the indexer takes an int, so elements past int.MaxValue are reachable
    /// only through the Read overload whose position is a long.
    /// </summary>
    public interface IArray<T> : IReadable<T> where T : struct, IConvertible, IComparable {
        long Length { get ; }
        T this[int index] { get ; }
        int Read ( T[] buffer, int index, long position, int count ) ;
    }

    public interface IWritableArray<T> : IArray<T>, IReadable<T> where T : struct, IConvertible, IComparable {
        /// <summary>
        /// A single public get/set indexer on an implementing class satisfies both this one and the
        /// get-only one in IArray; code holding an IArray still sees only the getter.
        /// </summary>
        new T this[int index] { get ; set ; }
    }

    public interface IMultiDimensionObject {
        int[] Dimensions { get ; }
    }

    public interface IMultiDimensionArray<T> : IArray<T>, IReadable<T>, IMultiDimensionObject where T : struct, IConvertible, IComparable {
        T this[int[] coordinates] { get ; }
    }

    public interface IMultiDimensionWritableArray<T> : IMultiDimensionArray<T>, IMultiDimensionObject, IWritableArray<T>, IArray<T>, IReadable<T> where T : struct, IConvertible, IComparable {
        new T this[int[] coordinates] { get ; set ; }
    }

    internal interface IUpdateReporting {
        event Changed Update ;
    }

    internal interface ICurve : IArray<double>, IReadable<double>, IUpdateReporting {
        Unit Unit { get ; }
    }

    internal interface ICurvePlot : IUpdateReporting {
        ICurve Values { get ; }
        ICurve ReferenceValues { get ; }
    }

    public interface ISeries : ICloneable, IEnumerable<double>, IEnumerable {
        double[] GetValues ( Unit u ) ;
        double[] GetValues ( ) ;
        Unit Unit { get ; }
        int Length { get ; }
    }

    public interface IDataSeries : ISeries, ICloneable, IEnumerable<double>, IEnumerable {
        double[] GetValues ( DataUnit u ) ;
        /// <summary>
        /// Hides ISeries.Unit with the narrower DataUnit: the same object answers Unit through
        /// ISeries and DataUnit through IDataSeries, so an implementer provides two Unit members.
        /// </summary>
        new DataUnit Unit { get ; }
    }

    public interface ITimeSeries : ISeries, ICloneable, IEnumerable<double>, IEnumerable {
        double[] GetValues ( TimeUnit u ) ;
        /// <summary>
        /// The i-th value in the series' own unit.
        /// </summary>
        double GetValue ( int i ) ;
        new TimeUnit Unit { get ; }
    }

    public interface IMidTimeSeries : ITimeSeries, ISeries, ICloneable, IEnumerable<double>, IEnumerable {
        IMidTimeSeries MidTimes { get ; }
    }

    public interface IStartEndTimeSeries : IMidTimeSeries, ITimeSeries, ISeries, ICloneable, IEnumerable<double>, IEnumerable {
        ITimeSeries StartTimes { get ; }
        ITimeSeries EndTimes { get ; }
        ITimeSeries Durations { get ; }
    }

    public interface IPlot : ICloneable {
        IDataSeries Values { get ; }
        ISeries ReferenceValues { get ; }
        int Length { get ; }
    }

    public interface IDataPlot : IPlot, ICloneable {
        new IDataSeries ReferenceValues { get ; }
    }

    public interface ITimeDataSeries : IPlot, ICloneable {
        new ITimeSeries ReferenceValues { get ; }
        ITimeSeries Times { get ; }
    }

    public interface IDescribed {
        string Description { get ; }
    }

    public interface IHasAttributes {
        Attribute[] GetAttributes { get ; }
    }

    public interface IMatrix : ICloneable, IEquatable<IMatrix> {
        double this[int i, int j] { get ; set ; }
        /// <summary>
        /// GetRow and GetColumn return void, so any result reaches the caller only through the
        /// array r it passes in.
        /// </summary>
        void GetRow ( double[] r, int n ) ;
        void GetColumn ( double[] r, int n ) ;
        int ColumnCount { get ; }
        int RowCount { get ; }
    }

    public interface INotifiedValueBase {
        object Value { get ; set ; }
        /// <summary>
        /// TriggerEvent carries no arguments, so a handler reads Value itself to learn the new
        /// value.
        /// </summary>
        event TriggerEvent ValueChanged ;
    }

    public interface INotifiedValue<T> : INotifiedValueBase {
        new T Value { get ; set ; }
    }

    public interface ITreeNode {
        /// <summary>
        /// Childs is get-only, but the IList it returns has its own Add and Remove, so the child
        /// list can still change.
        /// </summary>
        IList<ITreeNode> Childs { get ; }
        string Name { get ; }
        object Value { get ; set ; }
    }

    public interface INotifyTreeChildChanged : ITreeNode {
        event ChildValueChangedHandler ReqValueChanged ;
        event ChildListChangedHandler ReqListChanged ;
        void RecursiveChildNotify ( Stack<string> nodeNames, ListChangedEventArgs e ) ;
        void RecursiveValueNotify ( Stack<string> nodeNames ) ;
        INotifyTreeChildChanged Parent { get ; set ; }
    }

    public interface ITypedNode : ITreeNode {
        Type ValueType { get ; }
    }

    public interface IUidNode : ITreeNode {
        string Uid { get ; }
    }

    public interface IObjectFilter {
        bool Filter ( object obj ) ;
        T[] Filter<T> ( IEnumerable<T> objects ) ;
    }

    public interface IPoint2Dd {
        double X { get ; set ; }
        double Y { get ; set ; }
        double[] ToArray ( ) ;
    }

    public interface IPoint3Dd : IPoint2Dd {
        double Z { get ; set ; }
    }

    public interface IPolygon2D {
        IPoint2Dd[] Points { get ; set ; }
        int[] Cells { get ; set ; }
    }

    public interface IPolygon3D {
        IPoint3Dd[] Points { get ; }
        int[] Cells { get ; }
    }

    public interface IValue<T> {
        T Value { get ; set ; }
    }

    public interface IQuantity : IValue<double> {
        Unit Unit { get ; set ; }
    }

    public interface IRangeValue<T> : IValue<T> {
        T Minimum { get ; set ; }
        T Maximum { get ; set ; }
    }

    public interface IWrappedItem {
        object UnderlyingItem { get ; }
    }
}
