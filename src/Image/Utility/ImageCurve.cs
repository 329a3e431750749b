using System.Collections.Generic;
using ValleVik.Common;

namespace ValleVik.Image.Utility
{
    /// <summary>
    /// Utility for handling curves of images.
    /// </summary>
    public static class ImageCurve
    {
        /// <summary>
        /// Gets a curve of given image along the specified index.
        /// </summary>
        /// <param name="img">Image.</param>
        /// <param name="index">Index of the curve to get.</param>
        /// <returns>The fetched curve.</returns>
        public static ISeries GetCurve(Image img, int index)
        {
            // The curve has one value per frame; index is a flat voxel index within a single
            // frame.
            DataSeries temp = new DataSeries(img.Dimensions.Frames);
            double[] temp_curve = temp.GetValues();

            int i = 0;
            foreach (Image f in img.FrameList)
            {
                temp_curve[i] = f[index];
                i++;
            }

            return temp;
        }
        /// <summary>
        /// Gets all curves to an enumerator.
        /// </summary>
        /// <param name="img">Image whose curves are being fetched.</param>
        /// <returns>The enumerator for all curves.</returns>
        public static IEnumerable<ISeries> GetCurves(Image img)
        {
            // One curve is produced per voxel in a frame, and only lazily as the caller
            // enumerates, so each one walks all frames again.
            for (int i = 0; i < img.Dimensions.FrameSize; ++i)
            {
                yield return GetCurve(img, i);
            }
        }
    }
}
