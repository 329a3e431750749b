/*
 * Declares masks as multi-dimensional objects that enumerate int indices and answer by index
 * whether a position is set; the packed form also exposes an int array.
 */
using System.Collections ;
using System.Collections.Generic ;

namespace ValleVik.Image.Masks {

    public interface IMask : ValleVik.Common.IMultiDimensionObject, IEnumerable<int>, IEnumerable {
        IEnumerable<int> MaskIndex { get ; }
        bool this[int i] { get ; }
    }

    public interface IPackedMask : IMask, ValleVik.Common.IMultiDimensionObject, IEnumerable<int>, IEnumerable {
        int[] Mask { get ; }
    }
}
