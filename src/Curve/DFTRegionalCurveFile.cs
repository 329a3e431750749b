using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using ValleVik.Common;

namespace ValleVik.Curve
{
    public class DFTRegionalCurveFile : DFTCurveFile
    {

        public struct DFTRegionalFileHeader
        {
            public string StudyID;
            public string DFTHeading;
            public TimeUnit timeunit;
        }


        public DFTRegionalFileHeader dftFileheader;

		public new RegionalTACTable Curves {
			get {
                return (RegionalTACTable)curves;
			}
			set {
				curves = value;
			}
		}

        public DFTRegionalCurveFile(string filename) : base(filename)
        {
            init();
        }


        public DFTRegionalCurveFile()
        {
            init();
        }

        public DFTRegionalCurveFile(DFTRegionalCurveFile filein)
        {
            init(); 
            //the header, 
            dftFileheader.DFTHeading = filein.dftFileheader.DFTHeading;
            dftFileheader.StudyID = filein.dftFileheader.StudyID;
            dftFileheader.timeunit = filein.dftFileheader.timeunit;

            //file handling
            FileType = filein.FileType;

            //comments
            if(filein.Comments != null)
            {
                // init() sets up Comments before this point, so the source comments are appended
                // after any already present.
                int commsize = Comments.Length;
                System.Array.Resize(ref Comments, commsize+filein.Comments.Length);
                System.Array.Copy(filein.Comments, 0, Comments, commsize, filein.Comments.Length);
            }

            // Only timing and unit are taken over; headers and data values of the source are not
            // copied here.
            Curves = new RegionalTACTable(filein.Curves.GetTimeCells()); //constructing from timecells ensures that the timing is 
            //setting all internals of TAC, using sepearate assignments to increase readability
            Curves.Timetype = filein.Curves.Timetype;
            Curves.Unit = filein.Curves.Unit;
        }
	
		public static bool CheckFormat(string filename)
		{
			try {
				//probably faster with a FileStream instead of a StreamReader, but in this case StreamReader is 
			    //more convenient..    
			    string firstline;
			    using (StreamReader sr = new StreamReader(new FileStream(filename,FileMode.Open,FileAccess.Read),new ASCIIEncoding()))
			    {
			      firstline = sr.ReadLine();
			    }				
				// Only the first line is checked, ignoring case and leading whitespace; any read
				// or null-line failure counts as "not this format".
				return firstline.Trim().ToUpperInvariant().StartsWith("DFT");
			} catch {
				return false;
			}
		}

        public override void ReadFile()
        {
            if (filename == null)
                Logger.Log.Error(this, "File name was 'null'");

            // Clearing first means a second read starts from empty tables instead of appending
            // columns.
            init();

            string filedata;
            //read the entire file into a memory block
            using (StreamReader sr = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read), new ASCIIEncoding()))
            {
                filedata = sr.ReadToEnd();
            }
            //and parse the important information 
            StringReader reader = new StringReader(filedata);
            try
            {
                // Substring(0, 3) throws on a file whose trimmed text is shorter than three
                // characters; nothing here catches it, and the finally block still closes the
                // reader.
                if (!filedata.Trim().Substring(0, 3).Equals("DFT"))
                    Logger.Log.Error(this, "No correct 'DFT' header tag found.");
                else
                   readHeader(ref reader);

				// Curves are read even when the heading check fails, with the header defaults set
				// by init().
				readCurves(ref reader, dftFileheader.timeunit);
            }
          
			finally
			{
				reader.Close();
			}
        }
	
        public override void WriteFile()
        {
            if (filename == null)
			{
				ValleVik.Common.Logger.Log.Error(this, "File name was 'null'");
                return;
			}
			WriteFile(this.filename);
        }

        public override void WriteFile(string filename)
        {
            using (StreamWriter sw = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write), new ASCIIEncoding()))
            {
                sw.AutoFlush = true;
				// Data is written in the header's time unit, which TimeConversion may have changed
				// without converting the stored times.
				sw.Write(GetHeaderAsString()+GetDataAsString(dftFileheader.timeunit));
            }
        }

        public override string ToString()
        {
            return "DFTRegionalCurveFile[filename=" + this.filename
                        + " filetype=" + this.FileType
                        + " comments=" + this.Comments + "]";
        }

        public string GetHeaderAsString()
        {
            StringBuilder builder = new StringBuilder();
            StringWriter writer = new StringWriter(builder);
            try
            {
			  // Any exception while building the header is logged and swallowed, leaving whatever
			  // text was already written.
			  if(Curves.curveheader!=null)//in this case we can't write a proper header
                    writeHeader(ref writer);
			} catch (Exception e)
			{
				ValleVik.Common.Logger.Log.Error(this, "DFT File header writing failed",e);	
			}

			finally {	writer.Flush(); writer.Close();	}

			return builder.ToString();
		}

        public void writeToStdOut()
        {
			Console.WriteLine(GetHeaderAsString()+GetDataAsString(dftFileheader.timeunit));
        }

		/// <summary>
		/// used to set the time-unit that the file should be written in,
		/// severely limited due to the fact that conversion factors between time-units are required.
		/// The current time set of the file is *not* changed based on this setting
		/// </summary>
		public void TimeConversion(TimeUnit time)
		{
			this.dftFileheader.timeunit = time;	
		}
		
		/// <summary>
		/// explicit cast to DFT-plasma, while there is header-information missing..
		/// the rest of the data is conserved
		/// </summary>
		/// <param name="d">
		/// A <see cref="DFTRegionalCurveFile"/>
		/// </param>
		/// <returns>
		/// A <see cref="DFTPlasmaCurveFile"/>
		/// </returns>
		public static explicit operator DFTPlasmaCurveFile(DFTRegionalCurveFile d) 
		{
			// The plasma file shares the same table and comments array as the source, so later
			// changes to either show in both.
			DFTPlasmaCurveFile res = new DFTPlasmaCurveFile();
		    //the plasma file internally uses a regional curvefile
			res.Curves = d.Curves;
			res.filename = d.filename;
			res.FileType= d.FileType;
			DFTPlasmaCurveFile.DFTPlasmaFileHeader dftp;
			// Only the time unit is carried over; the other plasma header fields keep their
			// defaults.
			dftp= new DFTPlasmaCurveFile.DFTPlasmaFileHeader();
			DFTRegionalCurveFile.DFTRegionalFileHeader dftr = d.dftFileheader;
			dftp.timeunit=dftr.timeunit;
			res.dftFileheader = dftp;			
			res.Comments = d.Comments;
			 
			return res;
		}

        private void init()
        {
            dftFileheader.DFTHeading = "DFT";
            FileType = CurveFileType.Regional_DFT;
            dftFileheader.StudyID = ".";
            dftFileheader.timeunit = TimeUnit.Unknown;

            Curves = new RegionalTACTable();
			// The base field is assigned as well, so the base class and this class refer to the
			// same table.
			curves = this.Curves;//so it gets overridden
        }

        private void readHeader(ref StringReader reader)
        {
            RegionalTACTable dftcurve = this.Curves;
			//setting default, while will only be overidden if indeed read
			FrameTimeCell.FrameTimetype timetype = FrameTimeCell.FrameTimetype.START; 
            //first determine the size!
            int size = 0;
            //the names of the ROIs
            string[] ROINames = null;
            //the ROIs secondaryname
            string[] ROISeconaryNames = null;
            //the ROIs Planes
            string[] ROIPlanes = null;
            //the pixel-sizes
            double[] ROIsizes = null;
            //phew, that's a lot of variables, and we have 4 lines just containing these things!
            string[] words;
            //read the first, mandatory line!, remember to skip the number here and later on
            try
            {
                words = ReadWordsFromLine(ref reader);
                // The column count comes only from this first line; the later lines fill arrays of
                // this size, so a later line with more words than the first throws and that whole
                // line is logged as failed.
                this.dftFileheader.DFTHeading = words[0];//the first word is the DFT-heading (mandatory)
                //the ROI names
                size = words.Length - 1; //first element is heading
            //after that, we assume that the arrays can be resized, and subsequent 'mandatory' lines
            //will be checked for errors using this assumptions
                ROINames = new string[size];
                ROISeconaryNames = new string[size];
                ROIPlanes = new string[size];
                ROIsizes = new double[size];

                // Sizes start as NaN, so a missing or failed fourth line leaves every size unknown
                // rather than zero.
                for (int i = 1; i < words.Length; i++)
                {
                    ROINames[i - 1] = words[i];
                    ROIsizes[i - 1] = double.NaN;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and parsing continues, so a bad first line leaves the arrays
                // null and the column loops below then throw from readHeader.
                Logger.Log.Error(this,"Failed to read DFT file header (line1): ",e );
            }
            //and the second line
            try
            {
                words = ReadWordsFromLine(ref reader);
                //the 'StudyId' (whatever that is, is found here
                this.dftFileheader.StudyID = words[0];
                //the ROI secondary names
                for (int i = 1; i < words.Length; i++)
                {
                    ROISeconaryNames[i - 1] = words[i];
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(this, "Failed to read DFT file header (line2): ", e);
            }
            //and the third!
            try
            {
                words = ReadWordsFromLine(ref reader);
                //the 'unit' as parsed hopefully from counts/ml
                string strunit = words[0];
				if(strunit.Equals("."))
                {
                    dftcurve.Unit=DataUnit.Unknown;
                } else
                {
				  dftcurve.Unit = DataUnit.Parse(strunit);
				}
                //the ROI planes
                for (int i = 1; i < words.Length; i++)
                {
                    ROIPlanes[i - 1] = words[i];
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(this, "Failed to read DFT file header (line3) ",e);
            }

            //and the final, and it's a meat one!
            try
            {
                // The fourth header line holds the time label, then the time unit, then one ROI
                // size per column, so ROI sizes start at word index 2, while the names, secondary
                // names and planes start at index 1.
                words = ReadWordsFromLine(ref reader);
				// Only a literal "Times" marks frames with start and end times; any other label,
				// including "Time", is read as one sample time per frame (MID), not START.
				if (words[0].Equals("Times"))
				{
					timetype = FrameTimeCell.FrameTimetype.START_END;
				}
				else {
					timetype = FrameTimeCell.FrameTimetype.MID;
				}
				//systematically reading the timeheader/time-format is a bit liberal,
				//now it is just checked for 'Times' and anything else will be regarded as a complete sample
                
                this.dftFileheader.timeunit = TimeUnit.Parse(words[1].Trim(new char[] { '(', ')' }));//it will be "Time (s)",
				// An unrecognised or missing unit falls back to seconds, so a file written with
				// TimeUnit.Unknown is read back as seconds.
				if(this.dftFileheader.timeunit==TimeUnit.Unknown) this.dftFileheader.timeunit=TimeUnit.Second;
                //the ROI sizes
                for (int i = 2; i < words.Length; i++)
                {
                    if (words[i].Equals("."))
                        ROIsizes[i - 2] = double.NaN;
                    else
                        ROIsizes[i - 2] = System.Convert.ToDouble(words[i], CultureInfo.InvariantCulture.NumberFormat);
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(this, "Failed to read DFT file header (line4) ",e);
            }

            //now we builds the new headers, we need to check for errors here ! columns-wise 
            for (int i = 0; i < size; i++)
            {
                // A header entry is built per column even when lines two to four were short;
                // missing secondary names and planes stay null.
                dftcurve.curveheader.Add(new CurveHeader(ROINames[i], ROISeconaryNames[i], ROIPlanes[i], ROIsizes[i]));
            }
            //..and create the new columns
            for (int i = 0; i < size; i++)
            {
                // One data column is added per header entry, keeping Columns and curveheader.Count
                // equal for the data reader.
                Curves.AddColumn();
            }

			// and transfer the type....
			Curves.Timetype = timetype;
        }

        private void writeHeader(ref StringWriter writer)
        {
            int size;

            //the Curvefile can't write everything if there is no curve-data
            if (this.Curves.Columns > 0)
            {
                // With data but no headers, blank headers are added to the table itself so the
                // header lines keep one field per column.
                if (this.Curves.curveheader.Count == 0)
                {//if the header is not set for the curve-data, we use prefabricated ones created on the fly
                    for (size = 0; size < this.Curves.Columns; size++)
                    {
                        this.Curves.curveheader.Add(new CurveHeader());
                    }
                }
            }

            List<CurveHeader> headers = new List<CurveHeader>();
            for (int i = 0; i < this.Curves.curveheader.Count; i++)
            {
                // Null entries are written as default headers so every column still gets a field.
                if (this.Curves.curveheader[i] != null)
                    headers.Add(new CurveHeader(this.Curves.curveheader[i]));
                else
                    headers.Add(new CurveHeader());
            }

            //now we start constructing the header
            writer.Write(FixStr(this.dftFileheader.DFTHeading, 20));
            foreach (CurveHeader h in headers)
            {
                writer.Write(FixStr(h.curveName,20));
            }
            writer.WriteLine();

            writer.Write(FixStr(this.dftFileheader.StudyID,20));
            foreach (CurveHeader h in headers)
            {
                writer.Write(FixStr(h.secondaryName,20));
            }
            writer.WriteLine();

            // "." stands for an unknown unit, which readHeader maps back to DataUnit.Unknown.
            if (this.Curves.Unit.Equals(DataUnit.Unknown))
            	writer.Write(FixStr(".",20));
            else
				writer.Write(FixStr(this.Curves.Unit.ToString(),20));            	
            foreach (CurveHeader h in headers)
            {
                writer.Write(FixStr(h.plane,20));
            }
            writer.WriteLine();
            //'times' time header
            {string timeunit = "("+this.dftFileheader.timeunit.ToString()+")";
            // Minutes and seconds get the short forms "(min)" and "(sec)"; other units use their
            // ToString() in parentheses.
            if(this.dftFileheader.timeunit==TimeUnit.Minute)  timeunit = "(min)"; 
            else if(this.dftFileheader.timeunit==TimeUnit.Second) timeunit="(sec)";		
			// "Times" is written for START_END and "Time" otherwise, matching the check in
			// readHeader so the time type survives a write and read.
			if(this.curves.Timetype== FrameTimeCell.FrameTimetype.START_END)
			{
				// This field is 22 wide, not 20, unlike the other header fields.
				writer.Write(FixStr("Times "+timeunit,22));
			} else {
				writer.Write(FixStr("Time "+timeunit,22));
			}
            foreach (CurveHeader h in headers)
            {
                if (double.IsNaN(h.ROIsize))
                    if (h.curveName.ToLowerInvariant().Equals("weight"))
                        writer.Write(FixStr(".",20));
                    else
                        writer.Write(FixStr(".",20));
                else
                    writer.Write(FixStr(h.ROIsize.ToString("e11", CultureInfo.InvariantCulture.NumberFormat), 20));
            }
            writer.WriteLine();}
        }
    }
}
