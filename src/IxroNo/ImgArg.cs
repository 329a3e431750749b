using System;
using System.Collections.Generic;
using ValleVik.Common;
using ValleVik.Image;
using ValleVik.Modeling;
using ValleVik.Modeling.Integrals;
using static ValleVik.Isotope;

namespace IxroNo {
	public class ImgArg {
		private const int LutLength = 2000;
		private static readonly double LN2 = Math.Log(2);

		public enum DataType : byte {Adipose, Brain, Muscle, Tissue, Other};

		public struct InputValues {
			public TimeQuantity StartTime;
			public TimeQuantity IntegrationInterval;
			public double PartititionCoefficient;
			public readonly DataQuantity MaximumBloodFlow;
			public int LookUpTableSize;

			/// <summary>
			/// Defaults start at time 0 with a LutLength-entry table.
			/// </summary>
			private InputValues(double ii, double pc, double mbf) : this(0, ii, pc, mbf, LutLength) { }

			public InputValues(double st,double ii, double pc, double mbf, int lts) {
				StartTime = new TimeQuantity(st, TimeUnit.Second);
				IntegrationInterval = new TimeQuantity(ii, TimeUnit.Second);
				PartititionCoefficient = pc;
				MaximumBloodFlow = new DataQuantity(mbf, DataUnit.MillilitresPerDesilitreMinutes);
				LookUpTableSize = lts;
			}

			#region Default Values
			/// <summary>
			/// Arguments are the integration interval in seconds, partition coefficient, and
			/// maximum flow.
			/// </summary>
			public static InputValues Adipose = new InputValues(90, 0.19, 50);
			public static InputValues Brain = new InputValues(90, 0.80, 200);
			public static InputValues Muscle = new InputValues(90, 0.99, 50);
			public static InputValues Tumor = new InputValues(240, 1.00, 200);
			#endregion
		}

		public InputValues Inputs;
		public ITimeDataSeries Blood;
		public ImageFile PetImageFile;

		public Image PerfusionImage;

		private static double HalfLifeToLambda(TimeQuantity hl) { return LN2 / hl.Convert(TimeUnit.Second); }

		private static double LambdaToFactor(double l, double ft) { return Math.Exp(l * ft); }

		private static double LambdaToFactor(double l, double ft, double fd){
			double l2 = Math.Abs(l);
			// Combines decay to the frame start, exp(l*ft), with the frame-average correction
			// l*fd/(1-exp(-l*fd)); a negative l gives the reciprocal.
			double factor = (LambdaToFactor(l2, ft) * l2 * fd) / (1 - Math.Exp(-l2 * fd));
			return l < 0 ? (1 / factor) : factor;
		}

		private static double Lambda {
			get { return HalfLifeToLambda(O15.HalfLife); }
		}

		private bool Static{
			get { return PetImageFile.Header.AcquisitionType == AcquisitionType.Static; }
		}

		private double DecayCorrection {
			get { return LambdaToFactor(Lambda, Inputs.StartTime.Value, Inputs.IntegrationInterval); }
		}

		private double[] CalculateTable() {
			//Lookup Table Calculation
			double[] table = new double[Inputs.LookUpTableSize];
			// Entry 0 stands for zero flow, so its value is zero.
			table[0] = 0;

			CM3TSeries model = new CM3TSeries();
			model.K1.Value = 0;
			model.K2.Value = 0;
			model.K3.Value = 0;
			model.K4.Value = 0;
			model.K5.Value = 0;
			model.K6.Value = 0;
			model.Ca = Blood;
			model.Init();
			// Step size for flow in ml/(ml*min), the model's K1 unit; table entry i holds flow
			// i*flowStep, and the last entry equals MaximumBloodFlow.
			double flowStep = Inputs.MaximumBloodFlow.Convert(DataUnit.MillilitresPerMillilitreMinutes) / (Inputs.LookUpTableSize - 1);
			for (int i = 1; i < Inputs.LookUpTableSize; i++) {
				model.K1.Value += flowStep;
				// K2 follows K1 through the partition coefficient at each step.
				model.K2.Value = model.K1.Value / Inputs.PartititionCoefficient;
				model.Simulate();

				//Do a static PET image correction
				if(Static){
					double[] values = model.Result.Values.GetValues();
					for (int j = 0; j < Blood.ReferenceValues.Length; j++) {
						// Applies decay to the simulated curve at each blood sample time so it
						// matches data that has no decay correction.
						values[j] *= LambdaToFactor(-Lambda, Blood.ReferenceValues.GetValue(j));
					}
				}

				IPlot integral = LinearIntegration.Integrate(model.Result);
				double start = ModelUtils.Interpolate(integral, Inputs.StartTime);
				double end = ModelUtils.Interpolate(integral, Inputs.StartTime + Inputs.IntegrationInterval);
				// Area under the model curve over the acquisition window.
				double value = end - start;

				//Correct for decay during the frame if
				//it is a static image
				if(Static){
					// Applied after the integral since it corrects over the whole frame.
					value *= DecayCorrection;
				}

				table[i] = value;
			}

			return table;
		}

		/// <summary>
		/// Fills PerfusionImage with the flow, in ml/(dl*min), whose simulated area over the
		/// integration window equals each voxel's measured area.
		/// </summary>
		public bool Run() {
			double[] table = CalculateTable();

			// The frames that overlap the integration window, integrated in seconds as the table is.
			IStartEndTimeSeries times = PetImageFile.Header.FrameTimes;
			double start = Inputs.StartTime.Convert(TimeUnit.Second);
			double end = start + Inputs.IntegrationInterval.Convert(TimeUnit.Second);
			double[] starts = times.StartTimes.GetValues(TimeUnit.Second);
			double[] ends = times.EndTimes.GetValues(TimeUnit.Second);
			List<int> frames = new List<int>();
			for (int i = 0; i < starts.Length; i++)
				if (starts[i] < end && ends[i] > start) frames.Add(i);
			Image area = ImageUtilities.IntFrames(PetImageFile.Image, times, TimeUnit.Second, frames);

			// Inverse look-up with linear interpolation between table entries.
			double step = Inputs.MaximumBloodFlow.Value / (Inputs.LookUpTableSize - 1);
			float[] flows = new float[area.Dimensions.FrameSize];
			int v = 0;
			foreach (float a in area) {
				int i = Array.BinarySearch(table, (double)a);
				if (i < 0) i = ~i - 1;
				i = Math.Max(0, Math.Min(i, table.Length - 2));
				double flow = step * (i + (a - table[i]) / (table[i + 1] - table[i]));
				flows[v++] = (float)Math.Max(0, Math.Min(flow, Inputs.MaximumBloodFlow.Value));
			}

			PerfusionImage = new Image(flows, area.Dimensions, ValleVik.Image.DataType.Default);
			return true;
		}
	}
}
