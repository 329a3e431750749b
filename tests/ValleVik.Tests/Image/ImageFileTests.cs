using System;
using System.IO;
using System.Linq;
using ValleVik;
using ValleVik.Common;
using ValleVik.Image;
using Xunit;

namespace ValleVik.Tests.Image
{
	using ValleVik.Image;
	using Img = ValleVik.Image.Image;
	using FileType = ValleVik.Image.ImageFile.ImageFileType;

	/// <summary>
	/// A folder of its own under the temp path, lower case (Interfile lower-cases the data file names it reads).
	/// </summary>
	public sealed class TempDir : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vv" + Guid.NewGuid().ToString("n"));
		public TempDir() { Directory.CreateDirectory(Path); }
		public string this[string name] => System.IO.Path.Combine(Path, name);
		public void Dispose() { Directory.Delete(Path, true); }
	}

	public class ImageFileTests
	{
		internal static readonly Dimensions Dims = new Dimensions(4, 3, 2, 3);

		/// <summary>
		/// 4x3x2 planes, 3 frames of 60 s, voxels 2x2x3 mm, value 3i+1 at voxel i.
		/// </summary>
		internal static ImageFile Make(FileType t)
		{
			GenericHeader h = new GenericHeader(Dims, DataEncoding.Int16Bits);
			h.VoxelSize = new Voxel(2, 2, 3);
			h.FrameTimes = new StartEndTimeSeries(new double[] { 0, 60, 120 }, new double[] { 60, 120, 180 }, TimeUnit.Second);
			h.AcquisitionType = AcquisitionType.Dynamic;
			float[] v = Enumerable.Range(0, (int)Dims.Voxels).Select(i => 3f * i + 1).ToArray();
			return ImageFile.Create(h, new Img(v, Dims, DataEncoding.Int16Bits), t);
		}

		internal static void AssertSame(ImageFile r)
		{
			Dimensions d = r.Header.Dimensions;
			Assert.Equal(new[] { 4, 3, 2, 3 }, new[] { d.Columns, d.Rows, d.Planes, d.Frames });
			Assert.Equal(2, r.Header.VoxelSize.SizeX, 4);
			Assert.Equal(2, r.Header.VoxelSize.SizeY, 4);
			Assert.Equal(3, r.Header.VoxelSize.SizeZ, 4);
			Assert.Equal(new double[] { 0, 60, 120 }, r.Header.FrameTimes.StartTimes.GetValues(TimeUnit.Second));
			Assert.Equal(new double[] { 60, 60, 60 }, r.Header.FrameTimes.Durations.GetValues(TimeUnit.Second));
			for (int i = 0; i < Dims.Voxels; i++)
				Assert.True(Math.Abs(r.Image[i] - (3 * i + 1)) < 0.05, "voxel " + i + ": " + r.Image[i]);
		}

		[Theory] // I1, I3, I6, I12
		[InlineData(FileType.Analyze75, "a", "a.hdr")]
		[InlineData(FileType.Nifti, "n", "n.img")]
		[InlineData(FileType.Ecat7, "e.v", "e.v")]
		[InlineData(FileType.Ecat63, "e.img", "e.img")]
		[InlineData(FileType.Interfile, "i", "i")]
		[InlineData(FileType.MicroPET, "m", "m.img")]
		public void EachFormatIsWrittenDetectedAndReadBack(FileType t, string name, string open)
		{
			using (TempDir dir = new TempDir())
			{
				Make(t).WriteFile(dir[name]);
				Assert.Equal(t, ImageFile.GetFileType(dir[open]));
				AssertSame(ImageFile.Open(dir[open]));
			}
		}
	}
}
