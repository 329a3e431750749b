/*
 * Reduces a multi-frame image to one result image and builds its header. The caller sets Img,
 * ImgHeader, Frames and optionally Operation and TUnit, then calls Run. Run dispatches to
 * ImageUtilities and fills OutputImage and OutputHeader.
 */
using System.Collections.Generic;
using ValleVik.Image;
using ValleVik.Common;

namespace IxroNo {
	public class ImageCalculator {
		public enum FrameOperation : byte {NoOperation, FrameSum, FrameAverage, FrameIntegral, FrameMinimum, FrameMaximum}

		public Image Img;
		public ImageHeader ImgHeader;

		public TimeUnit TUnit = TimeUnit.Minute;
		public FrameOperation Operation = FrameOperation.FrameSum;

		public IEnumerable<int> Frames;

		public Image OutputImage;
		public ImageHeader OutputHeader;



		public bool Run() {
			Image img = Img;

			// Starts from a copy of the input header; its frame times, dimensions and data unit
			// are then overwritten below.
			OutputHeader = new GenericHeader(ImgHeader);

			IStartEndTimeSeries ts = ImgHeader.FrameTimes;

			DataUnit unit = ImgHeader.Dataunit;

			switch (Operation) {
				case FrameOperation.FrameAverage:
					OutputImage = ImageUtilities.AvgFrames(img, ts, Frames);
					OutputHeader.FrameTimes = ImageUtilities.GetTotalTime(ts, Frames);
					break;
				case FrameOperation.FrameIntegral:
					OutputImage = ImageUtilities.IntFrames(img, ts, TUnit, Frames);
					// The integral multiplies each voxel by its frame duration in TUnit, so the
					// data unit gains a time factor.
					unit = unit * TUnit;
					OutputHeader.FrameTimes = ImageUtilities.GetTotalTime(ts, Frames);
					break;
				case FrameOperation.FrameSum:
					OutputImage = ImageUtilities.SumFrames(img, Frames);
					OutputHeader.FrameTimes = ImageUtilities.GetTotalTime(ts, Frames);
					break;
				case FrameOperation.FrameMinimum:
					OutputImage = ImageUtilities.MinFrames(img, Frames);
					OutputHeader.FrameTimes = ImageUtilities.GetTotalTime(ts, Frames);
					break;
				case FrameOperation.FrameMaximum:
					OutputImage = ImageUtilities.MaxFrames(img, Frames);
					OutputHeader.FrameTimes = ImageUtilities.GetTotalTime(ts, Frames);
					break;
				// NoOperation keeps the selected frames with their own start and end times instead
				// of collapsing them into one frame.
				default:
					OutputImage = ImageUtilities.SelectFrames(img, new List<int>(Frames));
					OutputHeader.FrameTimes = ImageUtilities.SelectFrameTimes(ts,Frames);
					break;
			}

			OutputHeader.Dimensions = OutputImage.Dimensions;
			OutputHeader.Dataunit = unit;
			
			return true;
		}
	}
}
