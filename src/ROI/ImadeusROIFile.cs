/*
 * Reads and writes an INI-like ROI text format. It has a [Definition] header, numbered [ROIn]
 * sections holding one traced contour per slice, and optional [Combinations] and [Creator]
 * sections. ReadFile checks the markers, splits the text at the first "\n[ROI1]", and fills Header
 * before ReadData, because ReadData needs Header.Regions, the resolutions and the flip flags.
 * Region data becomes ROIStack objects of TraceROI slices appended to the inherited VOIs list.
 * Writing emits the same sections in the same order from a VOI list, Header and Combinations,
 * using code page 1252.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using ValleVik.Common;

namespace ValleVik.ROI
{
	/// <summary>
	/// Imadeus definition format:
	/// [Definition]
	///Regions=5
	///Image=struct-t1.raw
	///RawImage=dicom
	///Name=thermalpSaved
	///Orientation=Thermalp map
	///Orient=3
	///XResolution=256
	///YResolution=192
	///ZResolution=29
	///XVoxelDim=0.9765625
	///YVoxelDim=0.9765625
	///ZVoxelDim=4.19999981
	///XFlip=0
	///YFlip=0
	///ZFlip=0
	///XOri=0
	///YOri=0
	///ZOri=0
	///Comment=    
	/// </summary>
	public class ImadeusROIFile : ROIFile
	{
		/// <summary>
		/// Filled by ReadHeader and ReadCreator and read back when writing, except Regions, which
		/// writing takes from the VOI count.
		/// </summary>
		public ImadeusHeader Header = new ImadeusHeader();
		public List<ROICombination> Combinations = new List<ROICombination>();
		/// <summary>
		/// Invariant culture makes written voxel sizes and coordinates always use '.' as the
		/// decimal separator, whatever the machine culture.
		/// </summary>
		private static System.Globalization.CultureInfo doubleformat = CultureInfo.InvariantCulture;

		public class ImadeusHeader
		{
			public int Regions = 0;
			public string Image = "";
			public string RawImage = "";
			public string Name = "";
			public string Orientation = "";
			public int Orient = 0;
			public int XResolution = 0;
			public int YResolution = 0;
			public int ZResolution = 0;
			public float XVoxelDim = 0;
			public float YVoxelDim = 0;
			public float ZVoxelDim = 0;
			public bool XFlip = false;
			public bool YFlip = false;
			public bool ZFlip = false;
			public int XOri = 0;
			public int YOri = 0;
			public int ZOri = 0;
			public string Comment = "";
			public string ProductName = "ValleVik";
			public string Version = ValleVik.Version.LibraryVersion;
			public string Copyright = "";

			/// <summary>
			/// Floats here use the current culture and flags are written as True/False, unlike
			/// WriteHeader, which uses invariant culture and writes flags as 0.
			/// </summary>
			public string GetDefinitionField()
			{
				string text = "[Definition]" +
							  "\r\nRegions=" + Regions +
							  "\r\nImage=" + Image + 
							  "\r\nRawImage=" + RawImage + 
							  "\r\nName=" + Name + 
							  "\r\nOrientation=" + Orientation + 
							  "\r\nOrient=" + Orient + 
							  "\r\nXResolution=" + XResolution + 
							  "\r\nYResolution=" + YResolution + 
							  "\r\nZResolution=" + ZResolution + 
							  "\r\nXVoxelDim=" + XVoxelDim + 
							  "\r\nYVoxelDim=" + YVoxelDim + 
							  "\r\nZVoxelDim=" + ZVoxelDim + 
							  "\r\nXFlip=" + XFlip + 
							  "\r\nYFlip=" + YFlip + 
							  "\r\nZFlip=" + ZFlip + 
							  "\r\nXOri=" + XOri + 
							  "\r\nYOri=" + YOri + 
							  "\r\nZOri=" + ZOri + 
							  "\r\nComment=" + Comment + "\r\n";
				return text;
			}

			public string GetCreatorField()
			{
				return "[Creator]\r\nProductName=" + ProductName + "\r\nVersion=" + Version + "\r\nProductName=" + ProductName + "\r\nCopyright=" + Copyright + "\r\n";
			}
		}

		public class ROICombination
		{		
			public string Name;
			public List<string> ROIs;
		
			public ROICombination()
			{
				// ReadCombinations stops when a Comb value is exactly ".".
				Name = ".";
				ROIs = new List<string>();
			}
		}

		/// <summary>
		/// Code page 1252, in which the files are read and written, needs this provider on .NET.
		/// </summary>
		static ImadeusROIFile()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="filename"></param>
		public ImadeusROIFile(string filename) : base(filename)
		{
			// The Imadeus type lets ROIFile's static WriteFile choose this class.
			this.Filetype = ROIFile.FileType.Imadeus;
		}

		/// <summary>
		/// Only checks that three markers occur anywhere in the text read as ASCII. Any read
		/// failure gives false; a null filename throws instead.
		/// </summary>
		public override bool CheckFormat()
		{
			if (filename == null)
			{
				throw new TPCROIFileException("You have not given filename");
			}
			try
			{
				string s = File.ReadAllText(this.filename, new ASCIIEncoding());
				if (!s.Contains("[Definition]")) return false;
				if (!s.Contains("XVoxelDim=")) return false;
				if (!s.Contains("XOri=")) return false;
			}
			catch
			{
				return false;
			}
			return true;
		}

		public override void WriteFile(ref List<VOI> vois)
		{
			if (filename == null)
			{
				throw new TPCROIFileException("You have not given filename");
			}
						
			// FileMode.Create truncates an existing file. The four sections must be written in
			// this order, because ReadFile splits the header from the region data at "\n[ROI1]".
			using (StreamWriter writer = new StreamWriter(
							 new FileStream(this.filename, FileMode.Create, FileAccess.Write),
							 System.Text.Encoding.GetEncoding(1252)))			
			{		
				writer.AutoFlush = true;
				writer.Write(WriteHeader(vois));
				writer.Write(WriteData(vois));					
				writer.Write(WriteCombinations());
				writer.Write(WriteCreator());			    
			}
		}

		/// <summary>
		/// Reads an Imadeus ROI-file.
		/// </summary>
		public override void ReadFile()
		{
			if (!CheckFormat())
			{
				throw new TPCROIFileException("ReadFile: The file " + filename + " was not in correct Imadeus ROI format.");
			}

			string filetext = File.ReadAllText(filename, System.Text.Encoding.GetEncoding(1252));
			
			string headerText = string.Empty, dataText = string.Empty;
			try
			{
				// The header is everything before the first "\n[ROI1]", and the data starts at
				// that newline. When the marker is absent, IndexOf gives -1, Substring throws, and
				// the catch reports a format error, even when Regions=0.
				headerText = filetext.Substring(0, filetext.IndexOf("\n[ROI1]"));
				dataText = filetext.Substring(filetext.IndexOf("\n[ROI1]"));
			}
			catch (Exception)
			{				 
				throw new TPCROIFileException("ReadFile: The file " + filename + " was not in correct Imadeus ROI format.");
			}
			ReadHeader(headerText);
			ReadData(dataText);									
			// Combinations and creator are searched in the whole text, since they follow the
			// region data.
			ReadCombinations(filetext);
			ReadCreator(filetext);
		}

		/// <summary>
		/// Builds the same text WriteFile would write, but from the VOIs field.
		/// </summary>
		public string GetContentsAsString()
		{
			return WriteHeader(VOIs) + WriteData(VOIs) + WriteCombinations() + WriteCreator();
		}

		private string WriteHeader(List<VOI> vois)
		{		
			StringBuilder builder = new StringBuilder();
			
			builder.Append("[Definition]" + "\r\n");
			// Regions is taken from the vois count, not from Header.Regions, so the value written
			// always matches the written sections.
			builder.Append("Regions=" + vois.Count + "\r\n");
			builder.Append("Image=" + Header.Image + "\r\n");
			builder.Append("RawImage=" + Header.RawImage + "\r\n");
			builder.Append("Name=" + Header.Name + "\r\n");
			builder.Append("Orientation=" + Header.Orientation + "\r\n");
			builder.Append("Orient=" + Header.Orient + "\r\n");
			builder.Append("XResolution=" + Header.XResolution + "\r\n");
			builder.Append("YResolution=" + Header.YResolution + "\r\n");
			builder.Append("ZResolution=" + Header.ZResolution + "\r\n");
			// Invariant culture here means ReadHeader sees '.' separators, which it converts
			// before parsing.
			builder.Append("XVoxelDim=" + Header.XVoxelDim.ToString(doubleformat) + "\r\n");
			builder.Append("YVoxelDim=" + Header.YVoxelDim.ToString(doubleformat) + "\r\n");
			builder.Append("ZVoxelDim=" + Header.ZVoxelDim.ToString(doubleformat) + "\r\n");
			// Flags are always written as 0. VOIToString throws if XFlip or YFlip is set, so no X
			// or Y flipping is ever written.
			builder.Append("XFlip=0" + "\r\n");
			builder.Append("YFlip=0" + "\r\n");
			builder.Append("ZFlip=0" + "\r\n");
			builder.Append("XOri=" + Header.XOri + "\r\n");
			builder.Append("YOri=" + Header.YOri + "\r\n");
			builder.Append("ZOri=" + Header.ZOri + "\r\n");
			builder.Append("Comment=" + Header.Comment + "\r\n");
			// The blank line ends the definition block before the first [ROI1].
			builder.Append("\r\n");
			
			return builder.ToString();
		}

		private void ReadHeader(string text)
		{
			// fi-FI parses ',' as the decimal separator. Each '.' is replaced with ',', so
			// "0.9765625" parses to 0.9765625 on any machine.
			System.Globalization.CultureInfo ci = new CultureInfo("fi-FI");
			this.Header.Regions = Convert.ToInt32(HelpFunctions.GetParameterFromText("Regions=",ref text));
			Header.Image = HelpFunctions.GetParameterFromText("Image=",ref text);
			Header.RawImage = HelpFunctions.GetParameterFromText("RawImage=",ref text);
			Header.Name = HelpFunctions.GetParameterFromText("Name=",ref text);
			Header.Orientation = HelpFunctions.GetParameterFromText("Orientation=", ref text);
			Header.Orient = Convert.ToInt32(HelpFunctions.GetParameterFromText("Orient=",ref text));
			Header.XResolution = Convert.ToInt32(HelpFunctions.GetParameterFromText("XResolution=",ref text));
			Header.YResolution = Convert.ToInt32(HelpFunctions.GetParameterFromText("YResolution=",ref text));
			Header.ZResolution = Convert.ToInt32(HelpFunctions.GetParameterFromText("ZResolution=",ref text));
			Header.XVoxelDim = (float)Convert.ToDouble(HelpFunctions.GetParameterFromText("XVoxelDim=",ref text).Replace('.',','),ci);
			Header.YVoxelDim = (float)Convert.ToDouble(HelpFunctions.GetParameterFromText("YVoxelDim=",ref text).Replace('.',','),ci);
			Header.ZVoxelDim = (float)Convert.ToDouble(HelpFunctions.GetParameterFromText("ZVoxelDim=",ref text).Replace('.',','),ci);
			// A flag is true only when its value is exactly "1"; any other text gives false.
			Header.XFlip = Convert.ToBoolean(HelpFunctions.GetParameterFromText("XFlip=",ref text).Equals("1"));
			Header.YFlip = Convert.ToBoolean(HelpFunctions.GetParameterFromText("YFlip=",ref text).Equals("1"));
			Header.ZFlip = Convert.ToBoolean(HelpFunctions.GetParameterFromText("ZFlip=",ref text).Equals("1"));
			Header.XOri = Convert.ToInt32(HelpFunctions.GetParameterFromText("XOri=",ref text));
			Header.YOri = Convert.ToInt32(HelpFunctions.GetParameterFromText("YOri=",ref text));
			Header.ZOri = Convert.ToInt32(HelpFunctions.GetParameterFromText("ZOri=",ref text));
			Header.Comment = HelpFunctions.GetParameterFromText("Comment=",ref text);
			return;
		}

		/// <summary>
		/// Reads ROI combinations from the [Combinations] section of text.
		/// </summary>
		/// <param name="text"></param>
		private void ReadCombinations(string text)
		{
			// Skips the [Combinations] line, then looks up Comb0=, Comb1= and so on in order. It
			// stops at end of text, at a line of four characters or fewer (such as a blank line),
			// or at a value of ".".
			if (text.Contains("[Combinations]"))
			{
				string textAt = text.Substring(text.IndexOf("[Combinations]"));
				StringReader reader = new StringReader(textAt);
				reader.ReadLine();
				bool ended = false;
				int combi = 0;
				while (!ended)
				{
					string line = reader.ReadLine();
					if (line == null) break;
					if (line.Length <= 4) { return; }
					string read = HelpFunctions.GetParameterFromText("Comb" + combi + "=", line);
					if (read.Equals(".")) { return; }
					ROICombination rc = new ROICombination();
					// Split on spaces, word 0 is the name, words 1 and 2 are the "0" and count
					// that WriteCombinations writes, and ROI names start at word 3. For example,
					// "Both 0 2 left right" gives name Both with ROIs left and right.
					string[] words = read.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					// A line with three words or fewer is dropped without advancing combi, so the
					// next line is still looked up under the same CombN key.
					if (words.Length > 3)
					{
						rc.Name = words[0];
						for (int part = 3; part < words.Length; part++)
						{
							rc.ROIs.Add(words[part]);
						}
						Combinations.Add(rc);
						combi++;
					}
				}
			}
		}

		private void ReadCreator(string text)
		{
			if (text.Contains("[Creator]"))
			{
				string textAt = text.Substring(text.IndexOf("[Creator]"));
				StringReader reader = new StringReader(textAt);
				reader.ReadLine();
				Header.ProductName = HelpFunctions.GetParameterFromText("ProductName=", reader.ReadLine());
				Header.Version = HelpFunctions.GetParameterFromText("Version=", reader.ReadLine());
				reader.ReadLine();
				Header.Copyright = HelpFunctions.GetParameterFromText("Copyright=", reader.ReadLine());
			}
		}

		/// <summary>
		/// Reads regions from text and fills VOIs array.
		/// </summary>
		/// <param name="text"></param>
		private void ReadData(string text)
		{
			if (Header.Regions == 0) { return; } //no regions to be read
			// Slice lines separate values with commas and spaces, so both act as delimiters.
			char[] delims = { ' ', ','};
			StringReader reader = new StringReader(text);
			string line = "";
				
			//check if [ROIN] in first line
			for (int i = 0; i < Header.Regions; i++)
			{
				// The next line with more than one character must contain [ROIn], with n counting
				// up from 1. Sections out of order throw.
				string[] words = ReadWordsFromLine(ref reader);
				if (words.Length > 0)
				{
					if (!words[0].Contains("[ROI" + (i + 1) + "]"))
					{
						throw new TPCROIFileException("ReadData: File was not in correct format.");
					}
				}
				ROIStack roi = new ROIStack();
				// The four lines after the section header must be Name=, nRegion=, Color= and
				// col=, in that order.
				line = reader.ReadLine();
				roi.Name = HelpFunctions.GetParameterFromText("Name=", line);
				line = reader.ReadLine();
				int numberOfSlices = Convert.ToInt32(HelpFunctions.GetParameterFromText("nRegion=", line));
				line = reader.ReadLine();
				int color = Convert.ToInt32(HelpFunctions.GetParameterFromText("Color=", line));
				line = reader.ReadLine();
				// When Color is 0, the col= value is used instead.
				if (color == 0) { color = Convert.ToInt32(HelpFunctions.GetParameterFromText("col=", line)); }
				// BitConverter uses machine byte order. On a little-endian machine, 255 gives
				// bytes 255,0,0,0, and the first three become the RGB color.
				byte[] rgba = BitConverter.GetBytes(color);

				roi.Color = new byte[] { rgba[0], rgba[1], rgba[2] };
				for (int count = 1; count <= numberOfSlices; count++)
				{					
					string roidata = HelpFunctions.ReadNextLine(ref reader);					
					// Text after '=' reads as slice, 2, point count, then x,y pairs. For example,
					// "12,2,3, 10.00, 21.00, …" gives slice 12 with 3 points.
					roidata = roidata.Substring(roidata.IndexOf("=") + 1);
					words = roidata.Split(delims, StringSplitOptions.RemoveEmptyEntries);
					int numberOfPoints = Convert.ToInt32(words[2]);	

					if (words.Length > 0)
					{						
						int slicenumber = Convert.ToInt32(words[0]);
						if (Header.ZFlip)
						{							
							// With ZFlip, slice 5 in a 29-slice volume becomes 29 - 5 = 24.
							slicenumber = Header.ZResolution - slicenumber;
						}
						TraceROI troi = new TraceROI(0, 0, slicenumber);
					    troi.Unit = DataUnit.Pixel;
						// Each slice is named by its position within the section (Region1, Region2
						// and so on), not by the name in the file.
						troi.ROIName = "Region" + count;
						for(int pointno = 0; pointno < numberOfPoints; pointno++)
						{
							//x-values start from the fourth column
                            double dx = HelpFunctions.StrToDouble(words[pointno * 2 + 3]);
							if (Header.XFlip)
							{								
                                // With XFlip and XResolution 256, x 10 becomes 256 - 1 - 10 = 245.
                                dx = Header.XResolution - 1 - dx;
							}
                            // Stored y is one less than the file value, and VOIToString adds the
                            // one back. With YFlip and YResolution 192, file y 11 gives 10, then
                            // 192 - 2 - 10 = 180.
                            double dy = HelpFunctions.StrToDouble(words[pointno * 2 + 4]) - 1;
							if (Header.YFlip)
							{								
								dy = Header.YResolution - 2 - dy;
							}
							troi.AddPoint(dx, dy);
						}
						roi.Add(troi);
					}
				}
				// VOIs is not cleared, so reading again appends to the regions already held.
				VOIs.Add(roi);
			}
			return;
		}

		/// <summary>
		/// Sections are numbered [ROI1] upward in list order, which matches the order ReadData
		/// requires.
		/// </summary>
		private string WriteData(List<VOI> vois)
		{
			StringBuilder builder = new StringBuilder();
			int regionNumber = 1;
			
			foreach (VOI voi in vois)
			{
				if (!(voi is ROIStack)) 
				{
					throw new TPCROIFileException("Cannot write data because Imadeus file format does not support other VOI types than ROIStack.");
				}
				builder.Append("[ROI" + regionNumber + "]"  + "\r\n");				
				builder.Append(VOIToString(voi as ROIStack));
				regionNumber++;
			}
			return builder.ToString();
		}

		private string VOIToString(ROIStack voi)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("Name=" + voi.Name + "\r\n");
			builder.Append("nRegion=" + voi.Count + "\r\n");
			// Packs RGB back into an int with a zero fourth byte, the reverse of ReadData's
			// BitConverter.GetBytes. Writing col=0 makes ReadData use Color.
			builder.Append("Color=" + BitConverter.ToInt32(new byte[] { voi.Color[0], voi.Color[1], voi.Color[2], (byte)0 }, 0).ToString() + "\r\n");
			builder.Append("col=" + 0 + "\r\n\r\n");
			if (Header.XFlip || Header.YFlip) { throw new Exception("Imadeus save with flips is not supported"); }
			int regionNumber = 1;
			foreach (ROI troi in voi)
			{
				if (!(troi is TraceROI))
				{
					throw new TPCROIFileException("Cannot write data because Imadeus file format does not support other ROI types than TraceROI.");
				}
				// Z is truncated to an integer slice. The literal 2 and the point count fill the
				// fields ReadData reads as words 1 and 2.
				builder.Append("Region" + regionNumber + "=" + (int)troi.Location.Z + ",2," + (troi as TraceROI).Points.Count + ", ");
				foreach (Point p in (troi as TraceROI).Points)
				{
					// Convert.ToInt32 rounds half to even before the value is printed with two
					// decimals. For example, point (10.4, 20.5) becomes x 10, and y 21.5 becomes
					// 22, written "10.00, 22.00".
					double x = Convert.ToInt32(p.X);
					double y = Convert.ToInt32(p.Y + 1);
					builder.Append(x.ToString("f2", doubleformat) + ", " + y.ToString("f2", doubleformat) + ", ");
				}
				// Drops the trailing ", " after the last point; with zero points, it drops the one
				// after the count.
				builder.Remove(builder.Length - 2,2);
				builder.Append("\r\n\r\n");
				regionNumber++;
			}
			return builder.ToString();
			
		}

		/// <summary>
		/// Writes nothing when there are no combinations, so ReadCombinations finds no section.
		/// Each line is the name, a 0, the ROI count, then the names, the layout ReadCombinations
		/// expects.
		/// </summary>
		private string WriteCombinations()
		{
			if (Combinations.Count > 0)
			{
				StringBuilder builder = new StringBuilder();
				builder.Append("[Combinations]\r\n");
				int combi = 0;
				foreach (ROICombination rc in Combinations)
				{
					builder.Append("Comb" + combi + "=" + rc.Name + " 0 " + rc.ROIs.Count + " ");
					foreach (string s in rc.ROIs)
					{
						builder.Append(s + " ");
					}
					builder.Append("\r\n");
					combi++;
				}
				builder.Append("\r\n");
				return builder.ToString();
			}
			return "";
		}

		private string WriteCreator()
		{
			// The blank line after the creator block ends the file.
			return Header.GetCreatorField() + "\r\n";
		}

		/// <summary>
		/// Read words from line. Keeps reading lines until a 
		/// line with words is found. Separating character is ' ', '\t'. Returns the words 
		/// as a List<string>.
		/// </summary>
		/// <param name="reader">StringReader type pointing the file.</param>
		/// <returns>List<string> if words found.</returns>
		protected string[] ReadWordsFromLine(ref StringReader reader)
		{
			// Trimmed lines of zero or one character count as empty and are skipped. The method
			// returns null once the text runs out.
			string line = "";
			bool nonEmpty = true;
			char[] separators = new char[] { ' ', '\t' };
			do
			{
				line = reader.ReadLine();
				if (line == null) { return null; }
				line = line.Trim();
				if (line.Length > 1)
				{
					nonEmpty = true;
				}
				else nonEmpty = false;
			}
			while (!nonEmpty);
			return line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
		}

		

	
	}
}
