/*
 * Tests DICOM transform rules that change a DcmDataset in place. Four of the rules are string
 * rules: trimming, per-value truncation, and upper or lower case. The database rule runs a
 * parameterised SQL statement through ODBC against a SQLite file. It binds parameter tags to the
 * `?` placeholders in order and writes the result columns back into output tags. The same database
 * rule type also creates the table and inserts rows when it is given no output tags.
 */
using System;
using System.IO;
using mDcm.Data;
using Xunit;

namespace ValleVik.Tests.Dicom
{
	public class TransformRuleTests
	{
		[Fact]
		public void TrimTruncateUpperLower()
		{
			DcmDataset ds = new DcmDataset();
			ds.AddElementWithValueString(DicomTags.PatientID, "00123000");
			// The backslash separates two values, so truncation works on each value and gives DYN
			// and IMA rather than a single three-character string.
			ds.AddElementWithValueString(DicomTags.SeriesType, "DYNAMIC\\IMAGE");
			ds.AddElementWithValueString(DicomTags.PatientsName, "Doe^John");
			ds.AddElementWithValueString(DicomTags.InstitutionName, "Valle Hospital");

			IDicomTransformRule[] rules = {
				new TrimStringDicomTransformRule(DicomTags.PatientID, DicomTrimPosition.Start, "0"),
				new TruncateDicomTransformRule(DicomTags.SeriesType, 3),
				new ToUpperDicomTransformRule(DicomTags.PatientsName),
				new ToLowerDicomTransformRule(DicomTags.InstitutionName),
				new ToUpperDicomTransformRule(DicomTags.StudyDescription),
			};
			foreach (IDicomTransformRule r in rules)
				r.Transform(ds);

			// A Start trim strips leading zeros only, so "00123000" becomes "123000". The Both
			// trim below then also strips the trailing zeros, giving "123".
			Assert.Equal("123000", ds.GetValueString(DicomTags.PatientID));
			Assert.Equal(new[] { "DYN", "IMA" }, ds.GetCS(DicomTags.SeriesType).GetValues());
			Assert.Equal("DOE^JOHN", ds.GetPN(DicomTags.PatientsName).GetValueString());
			Assert.Equal("valle hospital", ds.GetLO(DicomTags.InstitutionName).GetValueString());
			Assert.False(ds.Contains(DicomTags.StudyDescription));

			new TrimStringDicomTransformRule(DicomTags.PatientID, DicomTrimPosition.Both, "0").Transform(ds);
			Assert.Equal("123", ds.GetValueString(DicomTags.PatientID));

			// ToString quotes the tag as (group,element) with its name, then describes the action.
			Assert.Equal("'(0010,0020) Patient ID' trim '0' from start", rules[0].ToString());
			Assert.Equal("'(0054,1000) Series Type' truncate to 3 characters", rules[1].ToString());
			Assert.Equal("'(0010,0010) Patient's Name' to upper case", rules[2].ToString());
			Assert.Equal("'(0008,0080) Institution Name' to lower case", rules[3].ToString());
		}

		[Fact]
		public void DatabaseLookupThroughOdbc()
		{
			// A fresh directory per run means the database file and its table never already exist.
			// The finally block removes it even when an assertion fails.
			string dir = Path.Combine(Path.GetTempPath(), "vv-d7-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// The Driver keyword makes ODBC pick an installed driver by that name, so the test
				// needs a SQLite3 ODBC driver on the machine.
				string conn = "Driver=SQLite3;Database=" + Path.Combine(dir, "patients.db");
				DicomTag[] none = new DicomTag[0];
				DicomTag[] byId = { DicomTags.PatientID };
				DicomTag[] row = { DicomTags.PatientID, DicomTags.PatientsName, DicomTags.PatientsWeight };
				DcmDataset patient = new DcmDataset();
				patient.AddElementWithValueString(DicomTags.PatientID, "P7");
				patient.AddElementWithValueString(DicomTags.PatientsName, "Doe^Jane");
				patient.AddElementWithValueString(DicomTags.PatientsWeight, "72");
				DcmDataset ds = new DcmDataset();
				ds.AddElementWithValueString(DicomTags.PatientID, "P7");

				// With no output and no parameter tags the statement is just executed; the dataset
				// only serves as the required argument.
				new DatabaseQueryTransformRule(conn, DatabaseType.Odbc, "CREATE TABLE pat (id TEXT, name TEXT, weight INTEGER)", none, none).Transform(ds);
				// The three row tags bind in order to the three placeholders, with values taken
				// from the patient dataset.
				new DatabaseQueryTransformRule(conn, DatabaseType.Odbc, "INSERT INTO pat VALUES (?, ?, ?)", none, row).Transform(patient);

				DicomTag[] output = { DicomTags.PatientsName, DicomTags.PatientsWeight };
				// PatientID fills the single placeholder, and the two selected columns map by
				// position onto PatientsName and PatientsWeight.
				var lookup = new DatabaseQueryTransformRule(conn, DatabaseType.Odbc, "SELECT name, weight FROM pat WHERE id = ?", output, byId);
				lookup.Transform(ds);
				Assert.Equal("Doe^Jane", ds.GetString(DicomTags.PatientsName, null));
				// The INTEGER column value 72 is stored in the weight tag and reads back as 72.0.
				Assert.Equal(72.0, ds.GetDouble(DicomTags.PatientsWeight, 0));

				// A NULL column leaves its tag out and the other columns are still set.
				patient.GetElement(DicomTags.PatientID).SetValueString("P8");
				// This row has no weight, so its weight column is NULL.
				new DatabaseQueryTransformRule(conn, DatabaseType.Odbc, "INSERT INTO pat (id, name) VALUES (?, ?)", none, new[] { DicomTags.PatientID, DicomTags.PatientsName }).Transform(patient);
				DcmDataset p8 = new DcmDataset();
				p8.AddElementWithValueString(DicomTags.PatientID, "P8");
				lookup.Transform(p8);
				Assert.Equal("Doe^Jane", p8.GetString(DicomTags.PatientsName, null));
				Assert.False(p8.Contains(DicomTags.PatientsWeight));

				// An absent parameter tag binds "" (not null), so the query runs, finds no row and
				// leaves the dataset as it was.
				DcmDataset noId = new DcmDataset();
				lookup.Transform(noId);
				Assert.Empty(noId.Elements);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
