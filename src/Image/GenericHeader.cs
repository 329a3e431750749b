/*
 * Stores each image header value in a private field behind plain get and set overrides of
 * ImageHeader, starting from the defaults in the field initializers. Constructors either keep
 * those defaults, set dimensions and data type with a matching frame time series, or copy another
 * header through CopyHeaderValues once the defaults are in place. WriteHeader dumps the header's
 * child nodes as name := value lines between comment lines.
 */
using System.IO;

namespace ValleVik.Image
{
	using System;
	using System.Collections.Generic;
	using ValleVik;
	using ValleVik.Common;

	/// <summary>
	/// Simple Generic Header, which fully implements the ImageHeader class
	/// </summary>
	public class GenericHeader : ImageHeader, ISystemHeader, INuclearMedicineHeader, IStudyHeader, IDataHeader, IReconstructionHeader
	{
		#region constructors

		public GenericHeader() {}

		public GenericHeader(Dimensions d, DataType e)
		{
			this.dims = d;
			this.dataType = e;
			// The frame time series is sized from d.Frames; setting Dimensions later through the
			// property leaves FrameTimes as it was.
			this.frameTimes = new StartEndTimeSeries(d.Frames, TimeUnit.Millisecond);
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="h">Header to copy</param>
		public GenericHeader(ImageHeader h)
			: this()
		{
			// this() runs the field initializers first, so any value CopyHeaderValues does not set
			// keeps its default.
			CopyHeaderValues(h);
		}

		public GenericHeader(IImageHeader h)
            : this()
		{
			CopyHeaderValues(h);
		}

		#endregion

		#region stream interface

		/// <summary>
		/// A line holding only this marker frames the banner lines, which have no := and so are
		/// skipped by a reader that takes only field := value lines, such as RawImageHeader's
		/// HeaderText.
		/// </summary>
		private const string Comment = "#";

		public void WriteHeader(string path)
		{
			// FileMode.Create replaces any existing file, and the using block flushes and closes
			// the writer together with its stream.
			using ( StreamWriter writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write)) )
			{
				writer.WriteLine(Comment);
				writer.WriteLine("# Start ValleVik image information");
				writer.WriteLine(Comment);
				foreach(ITreeNode n in Childs)
					writer.WriteLine("{0} := {1}", n.Name, n.Value);
				writer.WriteLine(Comment);
				writer.WriteLine("# End ValleVik image information");
				writer.WriteLine(Comment);
			}
		}

		#endregion

		#region member variables

		/// <summary>
		/// No initializer, so modality starts at its enum's default value.
		/// </summary>
		ImageModality modality;
		Point origin = new Point();
		PatientOrientation orientation = PatientOrientation.Radiological;
		string description = string.Empty;
		PersonInfo patientInfo = new PersonInfo();
		string radiopharma = string.Empty;
		/// <summary>
		/// Dose starts at zero megabecquerel, and the times below start at ImageHeader.DefaultTime
		/// until set.
		/// </summary>
		DataQuantity dose = new DataQuantity(0, DataUnit.MegaBecquerel);
		DateTime injectionTime = ImageHeader.DefaultTime;
		Dimensions dims = new Dimensions();
		Voxel size = new Voxel();
		DataUnit dataUnit = DataUnit.Unknown;
		DataType dataType = DataType.Default;
		Isotope isotope = Isotope.Unknown;
		/// <summary>
		/// An empty series, so a header made by the default constructor has no frame times even if
		/// Dimensions is set later.
		/// </summary>
		IStartEndTimeSeries frameTimes = new StartEndTimeSeries(0, TimeUnit.Millisecond);
		AcquisitionType imageType = AcquisitionType.Static;
		string systemDescription = string.Empty;
		string facility = string.Empty;
		DateTime studyStart = ImageHeader.DefaultTime;
		PersonName physicianName = PersonName.Empty;
		PersonName operatorName = PersonName.Empty;
		/// <summary>
		/// The axes start as the unit vectors along x, y and z.
		/// </summary>
		Point xDirection = new Point(1, 0, 0);
		Point yDirection = new Point(0, 1, 0);
		Point zDirection = new Point(0, 0, 1);
		/// <summary>
		/// An empty array rather than null, so Corrections can be enumerated without a null check.
		/// </summary>
		IEnumerable<ImageCorrection> corrections = new ImageCorrection[0];

		#endregion

		#region accessors

		public override PatientOrientation PatientOrientation
		{
			get { return orientation; }
			set { this.orientation = value; }
		}

		public override Point Origin
		{
			get { return origin; }
			set { this.origin = value; }
		}

		public override AcquisitionType AcquisitionType
		{
			get { return imageType; }
			set { imageType = value; }
		}

		public override Point XDirection
		{
			get { return xDirection; }
			set { xDirection = value; }
		}

		public override Point YDirection
		{
			get { return yDirection; }
			set { yDirection = value; }
		}

		public override Point ZDirection
		{
			get { return zDirection; }
			set { zDirection = value; }
		}

		/// <summary>
		/// The setter stores the series as given, with no check that its length matches
		/// Dimensions.Frames.
		/// </summary>
		public override IStartEndTimeSeries FrameTimes
		{
			get { return frameTimes; }
			set { this.frameTimes = value; }
		}

		public override Dimensions Dimensions
		{
			get { return dims; }
			set { this.dims = value; }
		}

		public override DateTime DoseStartTime
		{
			get { return injectionTime; }
			set { this.injectionTime = value; }
		}

		public override DataQuantity InjectedDose
		{
			get { return dose; }
			set { this.dose = value; }
		}

		public override string Radiopharma
		{
			get { return radiopharma; }
			set { this.radiopharma = value; }
		}

		public override Isotope Isotope
		{
			get { return isotope; }
			set { this.isotope = value; }
		}

		public override PersonInfo PatientInfo
		{
			get { return patientInfo; }
			set { this.patientInfo = value; }
		}

		public override Voxel VoxelSize
		{
			get { return size; }
			set { this.size = value; }
		}

		public override string StudyDescription
		{
			get { return description; }
			set { this.description = value; }
		}

		public override DataType Datatype
		{
			get { return dataType; }
			set { this.dataType = value; }
		}

		public override DataUnit Dataunit
		{
			get { return dataUnit; }
			set { this.dataUnit = value; }
		}

		public override ImageModality Modality
		{
			get { return modality; }
			set { this.modality = value; }
		}

		public override DateTime StudyStartTime
		{
			get { return studyStart; }
			set { this.studyStart = value; }
		}

		public override PersonName Physician
		{
			get { return physicianName; }
			set { this.physicianName = value; }
		}

		public override PersonName Operator
		{
			get { return operatorName; }
			set { this.operatorName = value; }
		}

		public override string Facility
		{
			get { return facility; }
			set { this.facility = value; }
		}

		public override string SystemDescription
		{
			get { return systemDescription; }
			set { this.systemDescription = value; }
		}

		public override IEnumerable<ImageCorrection> Corrections
		{
			get { return corrections; }
			set { this.corrections = value; }
		}

		#endregion
	}
}
