using System;
using ValleVik;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;


namespace ValleVik.ROI
{
	/// <summary>
	/// ImageToolROIFile class is specifically made from ImageTool program file format.
	/// </summary>
	public class ImageToolROIFile : ROIFile
	{
		class EcatMatval : IComparable
		{
			public int matrix_id;
			/// <summary>
			/// Frame, plane, gate, data and bed are bit fields packed into one matrix id; plane and
			/// data each take their high bits from a second position.
			/// </summary>
			public int frame    { get { return (matrix_id & 511); } }
			public int plane    { get { return ((matrix_id >> 16) & 255) + ((matrix_id>>1)&768); } }
			public int gate     { get { return ((matrix_id >> 24) & 63); } }
			public int data     { get { return ((matrix_id >> 30) & 3) + ((matrix_id>>9)&4); } }
			public int bed      { get { return ((matrix_id >> 12) & 15); } }
			public static int ecat7_val_to_id(int frame, int plane, int gate, int data, int bed)
			{
				// Inverse of the getters above. Example: frame 1, plane 2, all others 0 gives
				// 0x20001.
				return ((bed & 15)<<12) | (frame & 511) | ((gate & 63)<<24) | ((plane & 255)<<16) | ((plane & 768)<<1) | ((data & 3)<<30) | ((data & 4)<<9);
			}
			public EcatMatval(int matrix_id)
			{
				this.matrix_id = matrix_id;
				if (this.frame < 0 || this.frame > 65535) ValleVik.Common.Logger.Log.Error(this, "frame value would be out of bounds");
				if (this.plane < 0 || this.plane > 65535) ValleVik.Common.Logger.Log.Error(this, "plane value would be out of bounds");
				if (this.gate < 0  || this.gate > 65535)  ValleVik.Common.Logger.Log.Error(this, "gate value would be out of bounds");
				if (this.data < 0  || this.data > 65535)  ValleVik.Common.Logger.Log.Error(this, "tacs value would be out of bounds");
				if (this.bed < 0   || this.bed > 65535)   ValleVik.Common.Logger.Log.Error(this, "bed value would be out of bounds");
			}
			public EcatMatval(int frame, int plane, int gate, int data, int bed)
				: this(ecat7_val_to_id(frame, plane, gate, data, bed)) {}
			public override string ToString()
			{
				return "Matval[frame=" + this.frame + " plane=" + this.plane + " gate=" + this.gate + " tacs=" + this.data + " bed=" + this.bed + "]";
			}
			public int CompareTo(object obj)
			{    
				int r = 0;
				if (obj is EcatMatval)
				{
					EcatMatval other = obj as EcatMatval;
					// Ordering is by bed, then gate, frame and plane; the data field plays no part
					// in it.
					r = this.bed.CompareTo(other.bed);
					if (r != 0) return r;
					r = this.gate.CompareTo(other.gate);
					if (r != 0) return r;
					r = this.frame.CompareTo(other.frame);
					if (r != 0) return r;
					r = this.plane.CompareTo(other.plane);
					return r;
				}
				else
				{
					ValleVik.Common.Logger.Log.Error(this, "Not a matrix id");
				}
				return r;
			}
		}

		/// <summary>
		/// This class is only an container for the image tool file header values
		/// </summary>
		public class ImageToolHeader
		{
			public string imageFile;
			// 1 unless set, so that ROIs written without a header read back at their own pixels.
			public double zoomfactor = 1;
			public double recZoom;
			public int    MatrixNumber;
			public ROI_Type   ROItype;
			public int    OriginX;
			public int    OriginY;
			public int    OriginZ;
			public int    width;
			public int    height;
			public int    ROInumber;
			public int    numPoints;
		}

		// Member variables
		public ImageToolHeader ImagetoolHeader = new ImageToolHeader();
		// Private constants
		private static readonly char[] separators = new char[]{' ', '\r','\n'};

		/// <summary>
		/// Writes the data to the file, which also is defined in the constructor.
		/// </summary>
		/// <param name="vois">Volume-of-interests</param>
		public override void WriteFile(ref List<VOI> vois)
		{
			if (filename == null)
			{
				Common.Logger.Log.Error(this, "Filename is null");
			}
			FileStream traceFile = new FileStream(filename, FileMode.Create, FileAccess.Write);
			using (StreamWriter writer = new StreamWriter(traceFile, new ASCIIEncoding()) {AutoFlush = true} ) 
				writer.Write(WriteData(vois));
			traceFile.Close();
		}

		/// <summary>
		/// Reads the data from the file.
		/// </summary>
		public override void ReadFile()
		{
			if (!CheckFormat())
			{
				Common.Logger.Log.Error(this, "File " + filename + " was not in correct ImageTool ROI format.");
			}
			this.Filetype = ROIFile.FileType.ImageTool;
			FileStream ImageToolROIFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
			StreamReader reader = new StreamReader(ImageToolROIFile, new ASCIIEncoding());
			string text = reader.ReadToEnd();
			ImageToolROIFile.Close();
			ReadData(text);
		}

		/// <summary>
		/// Checks if the format is in right form.
		/// </summary>
		/// <returns>True if everything was OK</returns>
		public override bool CheckFormat()
		{
			if (filename == null)
			{
				Common.Logger.Log.Error(this, "You have not given filename");
			}
			FileStream ImageToolROIFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
			StreamReader reader = new StreamReader(ImageToolROIFile, new ASCIIEncoding());
			string text = reader.ReadToEnd();
			ImageToolROIFile.Close();
			StringReader textsreader = new System.IO.StringReader(text);
			string line = HelpFunctions.ReadNextLine(ref textsreader);
			if (line == null) return false;
			// A valid file starts with a '*' line of at least 13 space-separated fields.
			if (line[0] != '*')
			{
				return false;
			}
			string[] lineArray = line.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
			if(lineArray.Length < 13)
			{
				return false;
			}
			textsreader.Close();
			return true;
		}

		/// <summary>
		/// Gets Image tool ROI file details as string
		/// </summary>
		/// <returns>ImageTool ROI file as a string</returns>
		public override String ToString()
		{
			return "ImageToolROIFile[filename=" + this.filename + "]";
		}

		// The data is now written to the one long string
		string WriteData(IEnumerable<VOI> vois)
		{
			StringBuilder text = new StringBuilder();
			// The ordinal number of the VOI
			int VOIcount = 1;
			foreach (VOI v in vois)
			{
				if (!(v is ROIStack))
				{
					Common.Logger.Log.Error("Cannot write other than ROI stacks with ImageTool file format.");
				}
				ROIStack r = (ROIStack)v;
				foreach (ROI roi in r)
				{
					text.Append("*" + ImagetoolHeader.imageFile);
					text.Append(" " + ImagetoolHeader.zoomfactor.ToString("F6", CultureInfo.InvariantCulture));
					text.Append(" " + ImagetoolHeader.recZoom.ToString("F6", CultureInfo.InvariantCulture));
					// Matrix number
					EcatMatval iMatval = new EcatMatval(ImagetoolHeader.MatrixNumber);
					// The stored matrix id is written with its plane replaced by the ROI's
					// zero-based Z plus one.
					text.Append(" " + new EcatMatval(iMatval.frame, (int)roi.Location.Z + 1, iMatval.gate, iMatval.data, iMatval.bed).matrix_id);
					// ROI type
					text.Append(" " + (int)roi.RoiType);
					// The ROI number. In our scenario it is always one.
					text.Append(" 1");
					// Offset values for ROI. X position, and Y position.
					text.Append(" " + (int)(roi.Location.X * ImagetoolHeader.zoomfactor));
					text.Append(" " + (int)(roi.Location.Y * ImagetoolHeader.zoomfactor));
					if (roi is IGeometricalROI)
					{
						// Width and height of the ROI
						text.Append(" " + (int)((roi as IGeometricalROI).Width * ImagetoolHeader.zoomfactor));
						text.Append(" " + (int)((roi as IGeometricalROI).Height * ImagetoolHeader.zoomfactor));
					}
					else
					{
						text.Append(" " + 0);
						text.Append(" " + 0);
					}
					// Marker in ImageTool program
					text.Append(" " + 0);
					// ROI number 
					text.Append(" " + VOIcount);
					// ROI name with its terminator
					text.Append(" " + roi.ROIName + @"///0");
					// Points in trace or 0
					int pointsInTrace = 0;
					if (roi.RoiType == ROI_Type.Trace)
					{
						pointsInTrace = (roi as TraceROI).Count;
					}
					text.Append(" " + pointsInTrace);
					text.Append("\r\n");
					// Write trace point values here
					if (roi.RoiType == ROI_Type.Trace)
					{
						foreach (ValleVik.Common.Point p in (roi as TraceROI).Points)
						{
							text.Append((int)(p.X * ImagetoolHeader.zoomfactor) + " " + (int)(p.Y * ImagetoolHeader.zoomfactor) + " ");
						}
						text.Append("\r\n");
					}
				}
				// Increase ROI number
				VOIcount++;
			}
			return text.ToString();
		}

		/// <summary>
		/// Reads words from the next line, but ignores unnecessary empty lines.
		/// </summary>
		/// <param name="reader">StreamReader</param>
		/// <returns>String array of the words</returns>
		protected string[] ReadWordsFromLine(ref System.IO.StringReader reader)
		{
			string line = "";
			bool r = true;
			char[] whitespace = new char[] { ' ', '\t' };
			do
			{
				line = reader.ReadLine();
				if (line == null)
				{
					return null;
				}
				line = line.Trim();
				// Lines of zero or one character after trimming are skipped.
				if (line.Length > 1)
				{
					r = true;
				}
				else
				{
					r = false;
				}
			}
			while (!r);
			return line.Split(whitespace, System.StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// ImageTool ROI file default constructor. Filename can be given in the set functions in super class
		/// </summary>
		public ImageToolROIFile() : base()
		{}

		/// <summary>
		/// ImageTool ROI file constructor.
		/// </summary>
		/// <param name="filename">Name of the ImageTool ROI file</param>
		public ImageToolROIFile(string filename) : base()
		{
			this.filename = filename;
		}

		private void ReadData(string text)
		{
			StringReader textReader = new StringReader(text);
			bool eof = false;
			int numOfLines = 0;
			ROIStack stack = new ROIStack();
			while (!eof)
			{
				string line = HelpFunctions.ReadNextLine(ref textReader);
				if (line != null)
				{
					// IMAGETOOL HEADER READING
					if (line[0] != '*')
					{
						Common.Logger.Log.Error(this, "The ImageTool file was not in correct format.");
					}
					// Read one line
					string[] lineArray = line.Split(separators);
					// Check that there is enough values on the line
					if (lineArray.Length < 13)
					{
						Common.Logger.Log.Error(this, "The ImageTool file was not in correct format.");
					}
					// These are checked to be present.
					ImagetoolHeader.imageFile   =            lineArray[0].Substring(1); // the 0th place has * char
					ImagetoolHeader.zoomfactor  = HelpFunctions.StrToDouble(lineArray[1]);
					ImagetoolHeader.recZoom     = HelpFunctions.StrToDouble(lineArray[2]);
					ImagetoolHeader.MatrixNumber= System.Convert.ToInt32(lineArray[3]);
					ImagetoolHeader.ROItype     =(ROI_Type)System.Convert.ToInt32(lineArray[4]);
					ImagetoolHeader.OriginX     = System.Convert.ToInt32(lineArray[6]);
					ImagetoolHeader.OriginY     = System.Convert.ToInt32(lineArray[7]);
					// The plane in the matrix id is one-based, and Z is stored zero-based.
					ImagetoolHeader.OriginZ     = new EcatMatval(ImagetoolHeader.MatrixNumber).plane-1;
					ImagetoolHeader.width       = System.Convert.ToInt32(lineArray[8]);
					ImagetoolHeader.height      = System.Convert.ToInt32(lineArray[9]);
					ImagetoolHeader.ROInumber   = System.Convert.ToInt32(lineArray[11]);
					ImagetoolHeader.numPoints   = System.Convert.ToInt32(lineArray[lineArray.Length-1]);

					string name = "";
					// The name may contain spaces, so it takes every field from 12 up to the point
					// count in the last field.
					for (int i = 12; i < lineArray.Length-1; ++i)
					{
						// We dont want white space in the beginning of the string
						if (i != 12) name += " ";
						name += lineArray[i];
					}
					ROI roi;
					switch (ImagetoolHeader.ROItype)
					{
						case ROI_Type.Rectangle :
							roi = new RectangleROI();
							(roi as RectangleROI).Width  = ImagetoolHeader.width / ImagetoolHeader.zoomfactor;
							(roi as RectangleROI).Height = ImagetoolHeader.height / ImagetoolHeader.zoomfactor;
							break;
						case ROI_Type.Circle :
							roi = new CircleROI(0,0,0, 0.5 * ImagetoolHeader.width / ImagetoolHeader.zoomfactor);
							break;
						case ROI_Type.Ellipse :
							roi = new EllipseROI(0,0,0, ImagetoolHeader.width / ImagetoolHeader.zoomfactor, ImagetoolHeader.height / ImagetoolHeader.zoomfactor);
							break;
						case ROI_Type.Trace :
							roi = new TraceROI();
							break;
						default :
							roi = null;
							break;
					}
					if (roi == null)
					{
						Common.Logger.Log.Error(this, "The ImageTool file was not in correct format.");
					}
					// A name without the ///0 marker makes IndexOf return -1 and Substring throw.
					roi.ROIName  = name.Substring(0, name.IndexOf("///0"));
					roi.Location.X = ImagetoolHeader.OriginX / ImagetoolHeader.zoomfactor;
					roi.Location.Y = ImagetoolHeader.OriginY / ImagetoolHeader.zoomfactor;
					roi.Location.Z = ImagetoolHeader.OriginZ;
					// ROI UNIT is always pixels in the ImageTool file. The variables now, are
					// presented corresponding to the pixel sizes of the ImageTool file.
					roi.Unit = Common.DataUnit.Pixel;

					if (ImagetoolHeader.ROItype == ROI_Type.Trace)
					{
						// A trace ROI is followed by one line of x y pairs in zoomed pixels, which
						// are divided back by the zoom factor.
						line = HelpFunctions.ReadNextLine(ref textReader);
						lineArray = line.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
						if (lineArray.Length/2 != ImagetoolHeader.numPoints)
						{
							Common.Logger.Log.Error(this, "The ImageTool file was not in correct format.");
						}
						for (int i = 0; i < ImagetoolHeader.numPoints; ++i)
						{
							(roi as TraceROI).AddPoint(HelpFunctions.StrToDouble(lineArray[i*2]) / ImagetoolHeader.zoomfactor,
														HelpFunctions.StrToDouble(lineArray[i*2+1]) / ImagetoolHeader.zoomfactor);
						}
					}
					stack.Add(roi);
					numOfLines++;
				}
				else
				{
					eof = true;
				}
			}
			// Every ROI of the file is put into one stack, which is added as a single VOI.
			this.VOIs.Add(stack);
		}
	}
}
