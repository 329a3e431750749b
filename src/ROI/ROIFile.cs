using System;
using System.Collections.Generic;
using System.IO;
using ValleVik.Common;

/// <summary>
/// ROI=(region of interest) file library.
/// Defines a classes to read and write different formats
/// of ROIs.
/// </summary>
namespace ValleVik.ROI
{
	/// <summary>
	/// Base class for ROI-files. Defines an enumeration
	/// to represent the different filetypes and extends the functionality
	/// of JALTETORFile. Subclasses must implement WriteFile(ref List<VOI> vois) method.
	/// </summary>
	public abstract class ROIFile : JALTETORFile
	{
		/// <summary>
		/// Types of different supported ROI file formats.
		/// </summary>
		public enum FileType :int
		{ 
			/// <summary>
			/// GEMS Vinci ROI format.
			/// </summary>
			Vinci, 
			/// <summary>
			/// JALTETOR text format.
			/// </summary>
			Imadeus, 
			/// <summary>
			/// DICOM extension format.
			/// </summary>
			DICOM_RTStruct,
			/// <summary>
			/// Image tool ROI format.
			/// </summary>
			ImageTool,
			/// <summary>
			/// Format is unknown.
			/// </summary>
			Unknown };

		/// <summary>
		/// The ROIs (VOIs) are stored here.
		/// </summary>
		public List<VOI> VOIs = new List<VOI>();

		/// <summary>
		/// The file format.
		/// </summary>
		public FileType Filetype = FileType.Unknown;

		/// <summary>
		/// Creates a new instance of ROIFile, base class.
		/// </summary>
		public ROIFile()
		{
			filename = null;
		}

		/// <summary>
		/// Creates a new instance of ROIFile, base class.
		/// </summary>
		/// <param name="filename"></param>
		public ROIFile(string filename)
		{
			this.filename = filename;
		}

		/// <summary>
		/// Write an ROI file by using VOI stored in VOIs list.
		/// </summary>
		public override void WriteFile()
		{
			WriteFile(ref VOIs);
		}

		/// <summary>
		/// Abstract WriteFile() to be implemented by inherited class.
		/// The ROI (VOI) values are read from the vois array.
		/// </summary>
		/// <param name="vois"></param>
		public abstract void WriteFile(ref List<VOI> vois);

		/// <summary>
		/// Write an ROI file with given name.
		/// </summary>
		/// <param name="fileName"></param>
		public void WriteFile(string fileName)
		{
			this.filename = fileName;
			WriteFile();
		}

		/// <summary>
		/// Write an ROI file of given format. This static method writes VOIs in given file.
		/// </summary>
		/// <param name="roifile"></param>
		public static void WriteFile(ROIFile roifile)
		{
			// Only the Imadeus and ImageTool formats can be written here; the file name and VOIs
			// list are handed to a new instance of that type, so the list object is shared, not
			// copied.
			switch (roifile.Filetype)
			{
				case FileType.Imadeus:
					new ImadeusROIFile(roifile.filename) { VOIs = roifile.VOIs}.WriteFile();
					break;
				case FileType.ImageTool:
					new ImageToolROIFile(roifile.filename) { VOIs = roifile.VOIs }.WriteFile();
					break;
				default:
					throw new JALTETORException("Cannot write ROIs with this method since type " + roifile.Filetype + " is not currently supported.");
			}
		}

		/// <summary>
		/// Read an ROIfile and returns file object of right type (casted).
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static ROIFile ReadFile(string filename)
		{		
			FileType type;
			try
			{
				// Any failure during detection, including a null file name, is rethrown as a
				// JALTETORException that names the file.
				type = ROIFile.ResolveFormat(filename);
			}
			catch (Exception)
			{
				throw new JALTETORException("Failed to recognize file " + filename);
			}
			// Every format other than Imadeus and ImageTool, including Unknown, ends in an
			// exception rather than a null result.
			switch (type)
			{
				case FileType.Imadeus:
					ImadeusROIFile irf = new ImadeusROIFile(filename);
					irf.ReadFile();
					return irf;
				case FileType.ImageTool:
					ImageToolROIFile itf = new ImageToolROIFile(filename);
					itf.ReadFile();
					return itf;
				default:
					throw new JALTETORException("Cannot read ROIs with this method since type " + type + " is not currently supported."); 
			}
		}

		/// <summary>
		/// Returns a list of supported formats.
		/// </summary>
		/// <returns></returns>
		public static List<FileType> GetSupportedFormats()
		{
			// This list also names DICOM_RTStruct, which neither ReadFile nor WriteFile(ROIFile)
			// accepts.
			return new List<FileType>() { FileType.ImageTool, FileType.Imadeus, FileType.DICOM_RTStruct };
		}



		/// <summary>
		/// Resolves format from file by trying to read differently.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static FileType ResolveFormat(string filename)
		{
			if (filename == null)
			{
				throw new TPCROIFileException("You have not given filename");
			}
			// A missing file gives Unknown instead of an exception; only a null name throws.
			if (!File.Exists(filename))
			{
				return FileType.Unknown;
			}
			
			FileType ft = FileType.Unknown;
			
			ROIFile rf;
			// Imadeus is tried before ImageTool, so a file that passes both checks is reported as
			// Imadeus.
			if (ft == FileType.Unknown)
			{
				rf = new ImadeusROIFile(filename);
				if (rf.CheckFormat())
				{
					ft = FileType.Imadeus;
				}	
			}

			if (ft == FileType.Unknown)
			{
				rf = new ImageToolROIFile(filename);
				if (rf.CheckFormat())
				{
					ft = FileType.ImageTool;
				}
			}

			if (ft != FileType.Unknown)
			{
				return ft;
			}
			return FileType.Unknown;
		}

		/// <summary>
		/// Checks if the ROI is readable by ValleVik.
		/// </summary>
		/// <returns></returns>
		public virtual bool CheckFormat()
		{
			// Subclasses override this with their own check; this base version runs full detection
			// again on the file name.
			if (ResolveFormat(this.filename) == FileType.Unknown)
			{
				return false;
			}
			return true;
		}
	}
}
