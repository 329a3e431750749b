/*
 * A DICOM dataset transform that runs a stored SQL query over an ODBC or SQL Server connection. It
 * feeds the values of chosen dataset tags in as parameters and writes the columns of the first
 * result row back into other tags. The settings sit in plain fields exposed by properties, and
 * each Transform call opens, uses and closes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data;

namespace mDcm.Data
{
    [Serializable]
    public class DatabaseQueryTransformRule : IDicomTransformRule
    {
        string _connectionString = null;
        DatabaseType _dbType = DatabaseType.MsSql;
        string _query = null;
        /// <summary>
        /// Output tags map to result columns by position: the tag at index n receives column n.
        /// </summary>
        List<DicomTag> _output = new List<DicomTag>();
        List<DicomTag> _params = new List<DicomTag>();

        public DatabaseQueryTransformRule() { }

        public DatabaseQueryTransformRule(string connectionString, DatabaseType dbType, string query, DicomTag[] outputTags, DicomTag[] paramTags)
        {
            _connectionString = connectionString;
            _dbType = dbType;
            _query = query;
            _output = new List<DicomTag>(outputTags);
            _params = new List<DicomTag>(paramTags);
        }

        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }

            set
            {
                _connectionString = value;
            }
        }

        public DatabaseType ConnectionType
        {
            get
            {
                return _dbType;
            }

            set
            {
                _dbType = value;
            }
        }

        public string Query
        {
            get
            {
                return _query;
            }

            set
            {
                _query = value;
            }
        }

        public List<DicomTag> Output
        {
            get
            {
                return _output;
            }

            set
            {
                _output = value;
            }
        }

        public List<DicomTag> Parameters
        {
            get
            {
                return _params;
            }

            set
            {
                _params = value;
            }
        }

        public void Transform(DcmDataset dataset)
        {
            IDbConnection connection = null;

            try
            {
                switch (_dbType)
                {
                    case DatabaseType.Odbc:
                        connection = new OdbcConnection(_connectionString);
                        break;
                    case DatabaseType.MsSql:
                        connection = new SqlConnection(_connectionString);
                        break;
                }

                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.Connection = connection;
                    cmd.CommandText = _query;

                    // With parameter tags PatientID and StudyDate, the command gets @0 holding the
                    // PatientID value string and @1 holding the StudyDate value string.
                    for (int n = 0; n < _params.Count; n++)
                    {
                        string str = dataset.GetValueString(_params[n]);
                        IDbDataParameter param = cmd.CreateParameter();
                        param.ParameterName = string.Format("@{0}", n);
                        param.Value = str;

                        cmd.Parameters.Add(param);
                    }

                    connection.Open();

                    // With no output tags, the query runs only for its side effects and nothing is
                    // written to the dataset.
                    if (_output.Count == 0)
                    {
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        using (IDataReader rdr = cmd.ExecuteReader())
                        {
                            // Only the first row is used; any further rows are ignored, and an
                            // empty result leaves the dataset unchanged.
                            if (rdr.Read())
                            {
                                for (int n = 0; n < _output.Count; n++)
                                {
                                    // A database null leaves that tag untouched rather than
                                    // writing an empty value. For a row of NULL and 42 against two
                                    // output tags, only the second tag gets the string 42.
                                    if (rdr.IsDBNull(n))
                                        continue;
                                    // Invariant culture keeps numbers and dates from varying with
                                    // the machine's regional settings, so 1.5 is never written as
                                    // 1,5.
                                    string str = Convert.ToString(rdr.GetValue(n), System.Globalization.CultureInfo.InvariantCulture);
                                    dataset.AddElementWithValueString(_output[n], str);
                                }
                            }
                        }
                    }

                    connection.Close();
                    // Clearing the reference after a normal close means the finally block only
                    // does its cleanup when an exception has left the connection set.
                    connection = null;
                }
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Closed || connection.State == ConnectionState.Broken)
                        connection.Close();

                    connection.Dispose();
                }
            }

        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
