using System.IO;
using System.Collections.Generic;
using ValleVik;
using ValleVik.Image;
using ValleVik.Common;

namespace IxroNo {
	/// <summary>
	/// Does a change of origin on a set of images based on a registration image
	/// </summary>
	public class ImageConverter {
		public string RegistrationImage = string.Empty;

		public IOProcessEventHandler ProgressHandler;

		public IEnumerable<string> InputFileNames;
		public string OutputDirectory;

		public bool Run() {

			// With no registration image, each input keeps its own origin and is only rewritten.
			bool UseRegistrationImg = !string.IsNullOrEmpty(RegistrationImage);
			ImageHeader RegHeader = null;

			if (UseRegistrationImg) {
				// The registration image is opened once, outside the loop.
				RegHeader = ImageFile.Open(RegistrationImage, false).Header;
			}

			// The handler is added to a static event and never removed, so each Run adds another
			// subscription.
			if(ProgressHandler != null) ImageFile.IOProgress += ProgressHandler;

			foreach (string fn in InputFileNames) {
				string outfn = OutputDirectory + Path.DirectorySeparatorChar + Path.GetFileName(fn);

				ImageFile img1 = ImageFile.Open(fn);

				Point origin, middle;

				if (UseRegistrationImg) {
					// Recomputed per file though it depends only on RegHeader.
					middle = CalculateMiddle(RegHeader);
					origin = CalculateOriginFromMiddle(img1.Header, middle);
				}
				else {
					origin = img1.Header.Origin;
				}

				// Output is always InterFile whatever the input format, under the input file name.
				img1 = ImageFile.Create(new GenericHeader(img1.Header) { Origin = origin }, img1.Image, ImageFile.ImageFileType.Interfile);//always output in .h33 format
				img1.WriteFile(outfn);
			}

			return true;
			
		}

		/// <summary>
		/// Calculates the origin needed from a middle point and a header with dimensions (middle point is origin + sum[(vector * dimension * voxelsize)/2] )
		/// </summary>
		/// <returns>Origin as a point in 3d space</returns>
		static Point CalculateOriginFromMiddle(ImageHeader h, Point m) {
			Point orig;
			// Inverse of CalculateMiddle: the origin is chosen so that this image's centre equals
			// m.
			orig = m - (h.XDirection * h.Dimensions.Columns * h.VoxelSize.SizeX + h.YDirection * h.Dimensions.Rows * h.VoxelSize.SizeY +
				h.ZDirection * h.Dimensions.Planes * h.VoxelSize.SizeZ) / 2;
			return orig;
		}
		
		/// <summary>
		/// Calculates the middle point from the origin by summing all scan values (vector * dimension * voxelsize)/2
		/// </summary>
		/// <returns>Point</returns>
		static Point CalculateMiddle(ImageHeader h) {
			Point middle;
			// Centre equals origin plus half the extent along each axis direction; for example 128
			// columns of 2 mm along X add 128 mm.
			middle = h.Origin + (h.XDirection * h.Dimensions.Columns * h.VoxelSize.SizeX + h.YDirection * h.Dimensions.Rows * h.VoxelSize.SizeY +
				h.ZDirection * h.Dimensions.Planes * h.VoxelSize.SizeZ) / 2;
			return middle;
		}


	}

}
