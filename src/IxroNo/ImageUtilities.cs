/*
 * Combines chosen frames of a dynamic image voxel by voxel into one single-frame image, by sum,
 * duration-weighted integral or average, minimum or maximum, or copies the frames out unchanged.
 * Each private Frame helper returns a float array of one frame's size. The public wrappers put
 * that array in an Image with the input's frame dimensions and data type. Companion methods build
 * the matching frame time series.
 */
using System;
using System.Collections.Generic;
using ValleVik.Common;
using ValleVik.Image;

namespace IxroNo {
	/// <summary>
	/// Class to convert a dynamic image to a single image by operations such as sum or average. Such utility methods include additional variables
	/// to scale by time units or extract selected frames (using arrays or lists).
	/// </summary>
	public static class ImageUtilities {
		public static IStartEndTimeSeries SelectFrameTimes(IStartEndTimeSeries times, IEnumerable<int> frames) {
			List<double> newstartvals = new List<double>();
			List<double> newendvals = new List<double>();
			foreach (int i in frames) {
				newstartvals.Add(times.StartTimes.GetValue(i));
				newendvals.Add(times.EndTimes.GetValue(i));
			}
			return new StartEndTimeSeries(newstartvals.ToArray(), newendvals.ToArray(), times.Unit);
		}

		/// <summary>
		/// Spans the chosen frames with one frame from the earliest start to the latest end, so
		/// frames 0–60 and 60–120 give 0–120; any gap between them is included. With no frames the
		/// start stays Double.MaxValue and the end Double.MinValue.
		/// </summary>
		public static IStartEndTimeSeries GetTotalTime(IStartEndTimeSeries times, IEnumerable<int> frames) {
			double minst = Double.MaxValue;
			double maxend = Double.MinValue;

			foreach (int i in frames) {
				double istart = times.StartTimes.GetValue(i);
				double iend = times.EndTimes.GetValue(i);

				if (istart < minst) minst = istart;
				if (iend > maxend) maxend = iend;
			}
			double[] starts = { minst };
			double[] ends = { maxend };

			return new StartEndTimeSeries(starts, ends, times.Unit);
		}

		static float[] FrameMax(Image img, IEnumerable<int> frames) {
			float[] result = new float[img.Dimensions.FrameSize];

			bool first = true;



			foreach (int i in frames) {
				Image frame = img.GetFrame(i);

				// The first listed frame seeds the result, so values below zero can survive; with
				// no frames the result stays all zeros.
				if (first) {
					frame.Read(result, 0, img.Dimensions.FrameSize);
					first = false;
				}
				else {
					int j = 0;
					foreach (float v in frame) {
						if (v > result[j]) result[j] = v;
						j++;
					}
				}
			}
			return result;
		}

		static float[] FrameMin(Image img, IEnumerable<int> frames) {
			float[] result = new float[img.Dimensions.FrameSize];

			bool first = true;



			foreach (int i in frames) {
				Image frame = img.GetFrame(i);

				if (first) {
					frame.Read(result,0,img.Dimensions.FrameSize);
					first = false;
				}
				else {
					int j = 0;
					foreach (float v in frame) {
						if (v < result[j]) result[j] = v;
						j++;
					}
				}
			}
			return result;
		}

		static float[] FrameSum(Image img, IEnumerable<int> frames) {
			float[] result = new float[img.Dimensions.FrameSize];

			// This is a plain sum that ignores frame durations; the result starts at zero.
			foreach (int f in frames) {
				int i = 0;
				Image frame = img.GetFrame(f);
				foreach (float v in frame) {
					result[i++] += v;
				}
			}

			return result;
		}

		static float[] FrameIntegral(Image img, IStartEndTimeSeries times, IEnumerable<int> frames, TimeUnit tu) {
			float[] result = new float[img.Dimensions.FrameSize];

			// Durations are converted to tu and indexed by frame number; a voxel of 5 in a
			// 2-minute frame adds 10 when tu is Minute.
			double[] durations = times.Durations.GetValues(tu);

			foreach (int f in frames) {
				float dur = (float)durations[f];
				int i = 0;
				Image frame = img.GetFrame(f);
				foreach (float v in frame) {
					result[i++] += v * dur;
				}
			}

			return result;
		}

		public static Image SelectFrames(Image img, IList<int> frames) {
			Dimensions d = new Dimensions(img.Dimensions.Columns, img.Dimensions.Rows, img.Dimensions.Planes, frames.Count);

			// Frames are copied in list order, so any repeats or reordering in frames carry into
			// the new image.
			Image newimg = new Image(d, img.DataType);

			int c1 = 0;
			foreach (int f in frames) {
				newimg.SetFrame(c1++, img.GetFrame(f));
			}
			return newimg;
		}

		public static Image IntFrames(Image img, IStartEndTimeSeries times, TimeUnit tu, IEnumerable<int> frames) {
			float[] result = FrameIntegral(img, times, frames, tu);
			return new Image(result, img.Dimensions.FrameDimensions, img.DataType);
		}

		public static Image MinFrames(Image img, IEnumerable<int> frames) {
			float[] result = FrameMin(img, frames);
			return new Image(result, img.Dimensions.FrameDimensions, img.DataType);
		}

		public static Image MaxFrames(Image img, IEnumerable<int> frames) {
			float[] result = FrameMax(img, frames);
			return new Image(result, img.Dimensions.FrameDimensions, img.DataType);
		}

		//Averages frames using times
		public static Image AvgFrames(Image img, IStartEndTimeSeries times, IEnumerable<int> frames) {
			// Sums the chosen durations in the series' own unit, the same unit the integral below
			// uses, so the units cancel. Values of 10 over 60 s and 20 over 120 s give
			// (600+2400)/180 ≈ 16.7.
			double[] durations = times.Durations.GetValues();
			double sum = 0;
			foreach (int i in frames) {
				sum += durations[i];
			}

			float[] result = FrameIntegral(img, times, frames, times.Unit);

			for (int i = 0; i < result.Length; i++) {
				result[i] /= (float)sum;
			}

			return new Image(result, img.Dimensions.FrameDimensions, img.DataType);
		}

		public static Image SumFrames(Image img, IEnumerable<int> frames) {
			float[] result = FrameSum(img, frames);
			return new Image(result, img.Dimensions.FrameDimensions, img.DataType);
		}
	}
}
