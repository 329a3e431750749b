using System;
using System.Collections.Generic;
using System.Text;
using ValleVik.Image;
using ValleVik.Common;

namespace IxroNo{
	public class ImageCombine {
		public IEnumerable<ImageFile> Images;

		public Image CombinedImage;
		public ImageHeader CombinedHeader;

		public bool Run() {
			
			//Checks and Stores frames and startime/endtime info
			//builds a List of framestructs
			//Where each framestruct contains a frame and endtime and a starttime

			List<FrameStruct> framesandtimes = new List<FrameStruct>();

			ImageHeader firsthdr = null;

			// Every image must share the first image's dimensions; one mismatch makes Run return
			// false with no output set.
			foreach (ImageFile image in Images) {
				if (firsthdr == null) {
					firsthdr = image.Header;
				}
				else if (!image.Header.Dimensions.Equals(firsthdr.Dimensions)) {
					//Input image has different dimensions
					return false;
				}
				int c = 0;
				foreach (Image frame in image.Image.FrameList) {
					FrameStruct tempts;
					tempts.FrameImage = frame;
					// Frame c's times come from the same index c, so frame order and time order in
					// each file must agree.
					tempts.FrameStartTime = new TimeQuantity(image.Header.FrameTimes.StartTimes.GetValue(c), image.Header.FrameTimes.Unit);
					tempts.FrameEndTime = new TimeQuantity(image.Header.FrameTimes.EndTimes.GetValue(c), image.Header.FrameTimes.Unit);
					framesandtimes.Add(tempts);

					c++;
				}
			}

			// Sorts by start time only; frames with equal starts have no defined order.
			framesandtimes.Sort();

			//Create the framesandtimes into an output imagefile
			Dimensions olddim = firsthdr.Dimensions.FrameDimensions;
			// A single frame's dimensions with the total frame count across all inputs as the frame axis.
			Dimensions totaldim = new Dimensions(olddim.Columns, olddim.Rows, olddim.Planes, framesandtimes.Count); //new dimensions for output image

			CombinedImage = new Image(totaldim, firsthdr.Datatype);

			for (int c = 0; c < framesandtimes.Count; c++) {
				CombinedImage.SetFrame(c, framesandtimes[c].FrameImage);
			}

			CombinedHeader = new GenericHeader(firsthdr);
			CombinedHeader.Dimensions = totaldim;
			// Times are stored in seconds whatever the input units, since each input may use a
			// different unit.
			CombinedHeader.FrameTimes = FrameStruct.CreateSeries(framesandtimes);

			return true;
		}

		private struct FrameStruct : IComparable<FrameStruct> {
			public Image FrameImage;
			public TimeQuantity FrameStartTime;
			public TimeQuantity FrameEndTime;

			public int CompareTo(FrameStruct other) {
				return this.FrameStartTime.CompareTo(other.FrameStartTime);
			}

			public static IStartEndTimeSeries CreateSeries(IEnumerable<FrameStruct> frames) {
				List<double> starts = new List<double>();
				List<double> ends = new List<double>();

				foreach (FrameStruct f in frames) {
					starts.Add(f.FrameStartTime.Convert(TimeUnit.Second));
					ends.Add(f.FrameEndTime.Convert(TimeUnit.Second));
				}

				return new StartEndTimeSeries(starts.ToArray(), ends.ToArray(), TimeUnit.Second);
			}
		}

	}
}
