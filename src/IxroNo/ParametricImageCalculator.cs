using ValleVik;
using ValleVik.Image;
using ValleVik.Image.Masks;
using ValleVik.Modeling;
using ValleVik.Common;

namespace IxroNo {
	public class ParametricImageCalculator {
		IOProgressEventArgs e = new IOProgressEventArgs(0);
		public IMask Mask;
		public Image Image;
		public ImageHeader Header;
		public SingleFitProcess Fit;
		public int ParameterIndex;
		
		public IOProcessEventHandler ProgressHandler;
		public Image OutputImage;

		private void RaiseProgressEvent(float p) {
			if (ProgressHandler != null) {
				e.percent = p;
				ProgressHandler(this, e);
			}
		}

		public bool Run() {

			//Set a default mask that is everything if one is not supplied
			if (Mask == null) Mask = MaskUtils.Invert(new PackedMask(Image.Dimensions.FrameDimensions));

			//Initialize output array
			float[] outvalues = new float[Image.Dimensions.FrameSize];

			//Initialize a tissue timeseries
			float[] TissueValues = new float[Image.Dimensions.Frames];
			// The fit reads the TissueValues buffer; GetCurve refills its values for each voxel.
			Fit.MeasuredData = new TimeDataSeries(new DataSeries(TissueValues, Header.Dataunit), Header.FrameTimes);
			// Init runs once, before the loop, so it must not depend on voxel values.
			Fit.Init(); //Initialize the fit procedure (should only depend on data formats not data values)



			foreach (int i in Mask.MaskIndex) {

				// Writes voxel i's time curve into the fit's own data buffer in place.
				Image.GetCurve(Fit.MeasuredData.Values.GetValues(), 0, i);

				ParameterList ret = Fit.Run();
				outvalues[i] = (float)ret[ParameterIndex].Value;

				// Reset before the next voxel so fitted state from this one is not carried over.
				Fit.Reset();

				// Reports progress by voxel index, not by count of masked voxels, so a sparse mask
				// may never reach 1.
				RaiseProgressEvent((float)i / (float)Image.Dimensions.FrameSize);

			}

			// Voxels outside the mask stay 0.
			OutputImage = new Image(outvalues, Image.Dimensions.FrameDimensions, DataType.Default);

			return true;
		}
	}
}
