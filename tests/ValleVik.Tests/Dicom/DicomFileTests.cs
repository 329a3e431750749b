using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using mDcm.Data;
using ValleVik;
using ValleVik.Common;
using ValleVik.Image;
using ValleVik.Image.Dicom;
using ValleVik.Tests.Image;
using Xunit;

namespace ValleVik.Tests.Dicom
{
	using FileType = ValleVik.Image.ImageFile.ImageFileType;

	public class DicomFileTests
	{
		/// <summary>
		/// Runs f on a thread of its own and fails, rather than hang, if it takes over 30 s.
		/// </summary>
		static T Within<T>(Func<T> f)
		{
			Task<T> t = Task.Run(f);
			Assert.True(t.Wait(TimeSpan.FromSeconds(30)), "hangs");
			return t.Result;
		}

		/// <summary>
		/// ImageFileTests' 4x3x2 image of 3 frames as DICOM, with patient data and F-18, written as dir/s_000001..6.
		/// </summary>
		static ImageFile WriteSeries(TempDir dir, string name = "s")
		{
			ImageFile src = ImageFileTests.Make(FileType.RawImage);
			src.Header.PatientInfo = new PersonInfo(new PersonName("Doe, John"), "p12", "", Sex.Female, new DateTime(1950, 3, 4), 1.7, 70, "");
			src.Header.Isotope = Isotope.Parse("F-18");
			Assert.Equal(1, src.Image[0]); // values read before writing are written all the same
			ImageFile f = ImageFile.Create(src.Header, src.Image, FileType.Dicom);
			f.WriteFile(dir[name]);
			return f;
		}

		static DicomHeader Read(string path) => (DicomHeader)Within(() => ImageFile.Read(path)).Header;

		[Fact]
		public void SeriesIsDetectedByPrefixFolderAndFile()
		{
			using (TempDir dir = new TempDir())
			{
				WriteSeries(dir);
				Assert.Equal(FileType.Dicom, Within(() => ImageFile.GetFileType(dir["s"])));
				Assert.Equal(FileType.Dicom, Within(() => ImageFile.GetFileType(dir.Path)));
				Assert.Equal(FileType.Dicom, Within(() => ImageFile.GetFileType(dir["s_000004"])));
				Assert.False(Within(() => DicomFile.CheckFormat(dir["t"])));
			}
		}

		[Fact] // a folder path reads the planes from that folder
		public void SeriesIsReadAsFolderAndAsPrefix()
		{
			using (TempDir dir = new TempDir())
			{
				WriteSeries(dir);
				foreach (string path in new[] { dir.Path, dir["s"] })
				{
					ImageFile r = Within(() => ImageFile.Read(path));
					ImageFileTests.AssertSame(r);
					PersonInfo p = r.Header.PatientInfo;
					Assert.Equal(new object[] { "p12", "Doe", "John", Sex.Female, new DateTime(1950, 3, 4) }, new object[] { p.Id, p.Name.LastName, p.Name.FirstNames, p.Sex, p.Birthday });
					Assert.Equal(70, p.Weight, 3);
					Assert.Equal(6586.2, r.Header.Isotope.Halflife(TimeUnit.Second), 1);
					Assert.Equal(AcquisitionType.Dynamic, r.Header.AcquisitionType);
				}
			}
		}

		[Fact] // one file of a series is read as the one plane it holds
		public void OneFileOfASeriesIsReadAlone()
		{
			using (TempDir dir = new TempDir())
			{
				WriteSeries(dir);
				ImageFile r = Within(() => ImageFile.Read(dir["s_000004"]));
				Dimensions d = r.Header.Dimensions;
				Assert.Equal(new[] { 4, 3, 1, 1 }, new[] { d.Columns, d.Rows, d.Planes, d.Frames });
				Assert.Equal(3 * 36 + 1, r.Image[0], 1);
			}
		}

		[Fact]
		public void HeaderTreeHoldsTheDatasetAndEachSlice()
		{
			using (TempDir dir = new TempDir())
			{
				WriteSeries(dir);
				ITreeNode[] nodes = ((ITreeNode)Read(dir["s"])).Childs.ToArray();
				Assert.Equal(new[] { "Dicom header", "Slice 1", "Slice 2", "Slice 3", "Slice 4", "Slice 5", "Slice 6" }, nodes.Select(n => n.Name));
				Assert.Equal("p12", nodes[0].Childs.Single(n => n.Name == "(0010,0020) Patient ID").Value);
				ITreeNode rp = nodes[0].Childs.Single(n => n.Name == "(0054,0016) Radiopharmaceutical Information Sequence");
				Assert.Equal("6586.2", rp.Childs.Single().Childs.Single(n => n.Name == "(0018,1075) Radionuclide Half Life").Value);
				Assert.Equal(60000.0, nodes[4].Childs.Single(n => n.Name == "Frame start").Value is TimeQuantity t ? t.Convert(TimeUnit.Millisecond) : 0);
			}
		}

		[Fact]
		public void DicomIsCreatedInMemoryWithTheGivenUids()
		{
			DicomFile f = DicomFile.CreateDicom(new Dimensions(4, 3, 2, 3), DataEncoding.Int16Bits, "1.2.3", "1.2.3.4");
			DicomHeader h = (DicomHeader)f.Header;
			Assert.Equal(new[] { 4, 3, 2, 3 }, new[] { h.Dimensions.Columns, h.Dimensions.Rows, h.Dimensions.Planes, h.Dimensions.Frames });
			Assert.Equal("1.2.3", f.BaseDataSet.GetString(DicomTags.StudyInstanceUID, null));
			Assert.Equal("1.2.3.4", h.SeriesUid.ToString());
			Assert.Equal(Enumerable.Range(1, 6), h.PlaneHeaders.Select(s => s.DcmSliceIndex));
			Assert.Equal(DataEncoding.Int16Bits, h.Datatype.Encoding);
		}

		[Fact] // one Part-10 file per plane, named by its 1-based index, pixels at the recorded offset
		public void EachPlaneIsWrittenToItsOwnFile()
		{
			using (TempDir dir = new TempDir())
			{
				ImageFile f = WriteSeries(dir);
				DicomHeader h = (DicomHeader)f.Header;
				for (int i = 0; i < 6; i++)
				{
					DicomSliceHeader s = h.GetPlaneHeader(i);
					byte[] b = File.ReadAllBytes(dir["s_00000" + (i + 1)]);
					Assert.Equal("DICM", System.Text.Encoding.ASCII.GetString(b, 128, 4));
					Assert.Equal(b.Length, s.PixelDataStreamPosition + 24);
					for (int k = 0; k < 12; k++)
						Assert.Equal(3 * (12 * i + k) + 1, s.SliceScaling.Scale(BitConverter.ToInt16(b, (int)s.PixelDataStreamPosition + 2 * k)), 1);
				}
				DcmDataset ds = Within(() => new DicomHeader(dir["s_000005"])).BaseDataSet;
				Assert.Equal(h.SeriesUid + ".5", ds.GetString(DicomTags.SOPInstanceUID, null));
				Assert.Equal(5, ds.GetUInt16(DicomTags.ImageIndex, 0));
				Assert.Equal(120000, ds.GetDouble(DicomTags.FrameReferenceTime, 0));
				Assert.Equal(60000, ds.GetInt32(DicomTags.ActualFrameDuration, 0));
			}
		}

		/// <summary>
		/// A 4x3 PET plane written by DicomFile (values 10i-20, voxel 1.5x2x2.5 mm, origin -10,5,20, frame 30-120 s,
		/// F-18, patient "Vik^Anna" fx1), turned once into the other transfer syntaxes with dcmtk's
		/// `dcmconv +ti` and `dcmconv +tb`. Implicit VR puts the pixels 8 bytes after the tag, not 12.
		/// </summary>
		[Theory]
		[InlineData("implicit_le.dcm", false)]
		[InlineData("explicit_be.dcm", true)]
		public void SamplesInOtherTransferSyntaxesAreRead(string name, bool bigEndian)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Data", "Dicom", name);
			Assert.Equal(FileType.Dicom, Within(() => ImageFile.GetFileType(path)));
			ImageFile r = Within(() => ImageFile.Read(path));
			ImageHeader h = r.Header;
			Assert.Equal(new[] { 4, 3, 1, 1 }, new[] { h.Dimensions.Columns, h.Dimensions.Rows, h.Dimensions.Planes, h.Dimensions.Frames });
			Assert.Equal(bigEndian ? ByteOrder.BigEndian : ByteOrder.LittleEndian, h.Datatype.ByteOrder);
			Assert.Equal(new[] { 1.5, 2, 2.5 }, new[] { h.VoxelSize.SizeX, h.VoxelSize.SizeY, h.VoxelSize.SizeZ });
			Assert.Equal(new double[] { -10, 5, 20 }, (double[])(Vector)h.Origin);
			Assert.Equal(new double[] { 30 }, h.FrameTimes.StartTimes.GetValues(TimeUnit.Second));
			Assert.Equal(new double[] { 90 }, h.FrameTimes.Durations.GetValues(TimeUnit.Second));
			Assert.Equal("fx1", h.PatientInfo.Id);
			Assert.Equal("Vik", h.PatientInfo.Name.LastName);
			Assert.Equal(6586.2, h.Isotope.Halflife(TimeUnit.Second), 1);
			Assert.Equal(ImageModality.PositronEmissionTomography, h.Modality);
			for (int i = 0; i < 12; i++)
				Assert.True(Math.Abs(r.Image[i] - (10 * i - 20)) < 0.01, "voxel " + i + ": " + r.Image[i]);
		}

		[Fact] // each rewritten file holds its own plane
		public void SeriesReadFromDicomIsRewritten()
		{
			using (TempDir dir = new TempDir())
			{
				WriteSeries(dir);
				ImageFile r = Within(() => ImageFile.Read(dir["s"]));
				r.WriteFile(dir["t"]);
				Assert.Equal(6, Directory.GetFiles(dir.Path, "t_*").Length);
				ImageFileTests.AssertSame(Within(() => ImageFile.Read(dir["t"])));
			}
		}

		[Fact] // the scan keeps to the base header's series and passes over files that are not DICOM
		public void FolderReadKeepsToOneSeries()
		{
			using (TempDir dir = new TempDir())
			{
				WriteSeries(dir, "a");
				WriteSeries(dir, "b");
				File.WriteAllText(dir["notes.txt"], "not DICOM");
				ImageFileTests.AssertSame(Within(() => ImageFile.Read(dir.Path)));
			}
		}

		[Fact] // the scan always completes, so an empty or missing folder neither hangs nor passes as DICOM
		public void FolderWithoutDicomIsNotDetectedNorRead()
		{
			using (TempDir dir = new TempDir())
			{
				File.WriteAllText(dir["notes.txt"], "not DICOM");
				Assert.False(Within(() => DicomFile.CheckFormat(dir.Path)));
				Assert.False(Within(() => DicomFile.CheckFormat(dir["missing/x"])));
				Exception e = Within(() => Record.Exception(() => ImageFile.Open(dir.Path, true, FileType.Dicom)));
				Assert.IsType<JALTETORException>(e);
			}
		}
	}
}
