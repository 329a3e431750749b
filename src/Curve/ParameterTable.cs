using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;

namespace ValleVik.Curve
{
	/// <summary>
	/// Image table with parameters and a column for determining regions.
	/// Parameter table is a version of table that contains parameters and associated regions.
	/// Uses table as underlying data storage.
	/// </summary>
	public class ParameterTable
	{
		/// <summary>
		/// Container for parameters stored in the table.
		/// </summary>
		public Parameters_class Parameters;

		/// <summary>
		/// Container for Regions stored in the table.
		/// </summary>
		public Regions_class Regions;

		/// <summary>
		/// Returns a copy or sets the parameter units.
		/// </summary>
		private List<string> parameter_units;
		public string[] Parameter_Units
		{
			get
			{
				if (parameter_units == null)
					return null;
				// Returns a copy, so callers cannot change the stored list. Units are not adjusted
				// when parameters are added, removed or renamed, so keeping them aligned with
				// parameter indices is up to the caller.
				return parameter_units.ToArray();
			}
			set
			{
				// The array is copied. A null value makes the List constructor throw
				// ArgumentNullException.
				parameter_units = new List<string>(value);
			}
		}

		/// <summary>
		/// Underlying table that stores elements of the parameter table.
		/// </summary>
		protected DataTable table;

		/// <summary>
		/// Initialize basic ParameterTable.
		/// </summary>
		public ParameterTable()
		{
			Init();
		}

		/// <summary>
		/// Initializes ParameterTable with array of region headers.
		/// </summary>
		/// <param name="RegionHeaders">Array of region headers.</param>
		public ParameterTable(RegionCell[] RegionHeaders) 
		{
			Init();
			foreach (RegionCell r_c in RegionHeaders)
			{
				this.Regions.Add(r_c);
			}
		}

		/// <summary>
		/// Initialize ParameterTable with one parameter.
		/// </summary>
		/// <param name="param_name">One parameter name.</param>
		public ParameterTable(string param_name, string unit)
		{
			Init();
			Parameters.Add(new string[1]{param_name});
			this.parameter_units = new List<string>(new string[1]{unit});
		}

		/// <summary>
		/// Initialize ParameterTable with list of parameters.
		/// </summary>
		/// <param name="param_names">List of parameter names.</param>
		public ParameterTable(string[] param_names, string[] units)
		{
			// Units are matched to parameters by position, so both arrays must have the same
			// length.
			if (param_names.Length != units.Length)
				throw new JALTETORCurveFileException("Number of parameter names " + param_names.Length +
					" does not match length of unit types " + units.Length);
			Init();
			Parameters.Add(param_names);
			this.parameter_units = new List<string>(units);
		}

		/// <summary>
		/// Initialize ParameterTable with list of parameters.
		/// </summary>
		/// <param name="param_names">List of parameter names.</param>
		public ParameterTable(string[] param_names)
		{
			Init();
			Parameters.Add(param_names);
		}

		/// <summary>
		/// Create a ParameterTable that has the same region headers as the
		/// source_structure; however, without any parameters or data.
		/// </summary>
		/// <param name="source_structure">Source ParameterTable structure.</param>
		public ParameterTable(ParameterTable source_structure)
		{
			// Only the region headers are copied, and the same RegionCell objects are shared with
			// the source. No parameter columns, values or units are taken over.
			Init();
			for (int i = 0; i < source_structure.Regions.Count; i++)
			{
				DataRow new_region = table.NewRow();
				new_region[0] = source_structure.Regions.GetHeader(i);
				table.Rows.Add(new_region);
			}
		}

		/// <summary>
		/// Initialize internal structures of the ParameterTable.
		/// </summary>
		private void Init()
		{
			// A local copy is needed because this cannot be passed by ref. Both containers keep a
			// reference to this table and read its table field on every call, so creating them
			// before the DataTable exists is harmless.
			ParameterTable tmp = this;
			Parameters = new Parameters_class(ref tmp);
			Regions = new Regions_class(ref tmp);
			table = new DataTable();
			// Column 0 always holds the RegionCell of each row. Parameter columns start at 1, so a
			// parameter index i maps to column i + 1 throughout this class. Type.GetType with a
			// name not qualified by an assembly only resolves types in the calling assembly or
			// mscorlib.
			DataColumn col = new DataColumn("Region", System.Type.GetType("ValleVik.Curve.RegionCell"));
			table.Columns.Add(col);
		}

		/// <summary>
		/// Reference y-th row x-th cell.
		/// </summary>
		public TableCell this[int x, int y]
		{
			get
			{
				if (x >= (table.Columns.Count - 1) || x < 0)
					throw new JALTETORParameterTableException("this[x,y]: Index out of bounds.");
				if (y >= table.Rows.Count ||  y < 0)
					throw new JALTETORParameterTableException("this[x,y]: Index out of bounds.");
				// x + 1 skips the region column. An unset cell is returned as null.
				return table.Rows[y][x + 1] as TableCell;
			}
			set
			{
				if (x >= (table.Columns.Count - 1) || x < 0)
					throw new JALTETORParameterTableException("this[x,y]: Index out of bounds.");
				if (y >= table.Rows.Count || y < 0)
					throw new JALTETORParameterTableException("this[x,y]: Index out of bounds.");
				table.Rows[y][x + 1] = value;
			}
		}

		/// <summary>
		/// Format string to the desired length by: pad it with spaces, fill it with spaces or trim it to the
		/// desired length.
		/// </summary>
		/// <param name="input">String to be trimmed or filled.</param>
		/// <param name="length">Desired length.</param>
		/// <returns></returns>
		protected string FixStr(string input, int length)
		{
			// For a length of 12, "Region" becomes "Region" followed by six spaces, a 15-character
			// name keeps its first 12 characters, and null gives 12 spaces.
			if (input == null)
				return new string(' ', length);
			int l = length - input.Length;
			if (l < 0)
				return input.Substring(0, length);
			if (l == 0)
				return input;
			return input.PadRight(input.Length + l, ' ');	
		}

		/// <summary>
		/// Comparison to another object.
		/// </summary>
		/// <param name="obj">Object to be compared to.</param>
		/// <returns>False or true depending on the type of obj and comparison.</returns>
		public override bool Equals(object obj)
		{
			if (!(obj is ParameterTable))
				return false;
			ParameterTable ft = obj as ParameterTable;
			// Parameter names must match in the same order, and case counts. The name of column 0
			// is not compared.
			if (Parameters.Count != ft.Parameters.Count)
				return false;
			for (int i = 0; i < Parameters.Count; i++)
				if (!table.Columns[i + 1].ColumnName.Equals(ft.table.Columns[i + 1].ColumnName))
					return false;
			if (Regions.Count != ft.Regions.Count)
				return false;
			if (Parameters.Count != ft.Parameters.Count)
				return false;
			// j starts at 0, so region headers are compared as well as values. Each cell's Equals
			// decides, and rows must be in the same order.
			for (int i = 0; i < Regions.Count; i++)
				for (int j = 0; j < Parameters.Count + 1; j++)
					if (!table.Rows[i][j].Equals(ft.table.Rows[i][j]))
						return false;
			return true;
		}

		/// <summary>
		/// Write to the standard output the results of ToString function.
		/// </summary>
		public void WriteToSTDOut()
		{
			Console.WriteLine(this.ToString());
		}

		/// <summary>
		/// Returns a formatted string, interpreting every table cells.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < table.Columns.Count; i++) 
			{
				// Every header and cell takes exactly 12 characters with no separator. Longer
				// names and values are cut, and a 12-character value runs straight into the next
				// column.
				sb.Append(FixStr(table.Columns[i].ColumnName, 12));
			}
			sb.Append("\n");
			for (int j = 0; j < table.Rows.Count; j++) 
			{
				for (int i = 0; i < table.Columns.Count; i++) 
				{
					// Unset cells hold DBNull and print as blank fields. Region cells print
					// through RegionCell.ToString.
					sb.Append(FixStr(table.Rows[j][i].ToString(), 12));
				}
				sb.Append("\n");
			}
			return sb.ToString();
		}

		/// <summary>
		/// GetHashCode of the base object.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		/// <summary>
		/// Container that encapsulates the parameters stored in parameter table.
		/// </summary>
		public class Parameters_class
		{
			private ParameterTable parent;

			public Parameters_class(ref ParameterTable tab)
			{
				parent = tab;
			}

			/// <summary>
			/// Number of parameters stored in the table.
			/// </summary>
			public int Count
			{
				get
				{
					// Minus one for the region column, which Init always adds, so Count is never
					// negative.
					return parent.table.Columns.Count - 1;
				}
			}

			/// <summary>
			/// This[param_index, region_index] that returns cell of the table.
			/// </summary>
			public TableCell this [int param_index, int region_index] 
			{
				get 
				{
					return Get(param_index, region_index);
				}
				set 
				{ 
					Set(param_index, region_index, value);
				}
			}

			/// <summary>
			/// This[param_name, region_index] that returns cell of the table.
			/// </summary>
			public TableCell this [string param_name, int region_index] 
			{
				get 
				{
					int id = this.GetIndex(param_name);
					return Get (id, region_index);
				}
				set 
				{
					int id = this.GetIndex(param_name);
					Set (id, region_index, value);
				}
			}

			/// <summary>
			/// This[paramater_index] that returns the column with parameter values of the table.
			/// </summary>
			public TableCell[] this [int index] 
			{
				get 
				{
					if (index < 0 || index > Count)
						throw new JALTETORParameterTableException("this[]: Index out of bounds.");
					return Get(index);
				}
				set 
				{ 
					if (index < 0 || index > Count)
						throw new JALTETORParameterTableException("this[]: Index out of bounds.");
					Set(index, value);
				}
			}

			/// <summary>
			/// This[parameter_name] that returns the column with parameter values of the table.
			/// </summary>
			public TableCell[] this [string name] 
			{
				get 
				{
					int id = this.GetIndex(name);
					return Get(id);
				}
				set 
				{
					int id = this.GetIndex(name);
					Set(id, value);
				}
			}

			/// <summary>
			/// Adds one parameter to the table.  Adding parameters when table contain regions
			/// is not allowed.
			/// </summary>
			/// <param name="name">Parameter name to be added to table.</param>
			public void Add(string name)
			{
				Add(new string[] {name});
			}

			/// <summary>
			/// Adds parameters to the table.  Adding parameters when table contain regions
			/// is not allowed.
			/// </summary>
			/// <param name="name">Parameter names to be added to table.</param>
			public void Add(string[] name)
			{
				// Only allowed while there are no rows, because a new column would leave every
				// existing region without a value. Columns are added one by one, so if the
				// DataTable rejects a name (for example one already used, such as Region), the
				// names before it stay in the table.
				if (parent.table.Rows.Count > 0)
					throw new JALTETORParameterTableException("Add: Cannot add empty parameterNames when there is regions present.");
				foreach (string s in name)
				{
					DataColumn col = new DataColumn(s, System.Type.GetType("ValleVik.Curve.TableCell"));
					parent.table.Columns.Add(col);
				}
			}

			/// <summary>
			/// Adds a parameter and cells to the parameter table.
			/// </summary>
			/// <param name="name">Parameter name.</param>
			/// <param name="cells">Cells that goes with the parameter.</param>
			public void Add(string name, TableCell[] cells)
			{
				// Unlike the other overloads, this one works when regions exist, because it
				// supplies one cell per region. Find depends on this to fill its copied table.
				if (cells.Length != parent.table.Rows.Count)
					throw new JALTETORParameterTableException("AddParameter: Length of cell array do not match the number of regions in the table.");
				DataColumn col = new DataColumn(name, System.Type.GetType("ValleVik.Curve.TableCell"));
				parent.table.Columns.Add(col);
				// With no regions there is nothing to fill, so only the column is added.
				if (cells.Length > 0)
					Set(Count-1, cells);
			}

			/// <summary>
			/// Gets a name of the parameter.
			/// </summary>
			/// <param name="index">Index of the parameter.</param>
			/// <returns>Parameter name.</returns>
			public string GetName(int index)
			{
				if (index < 0 || index >= Count)
					throw new JALTETORParameterTableException("GetParameterName: Index out of bounds.");
				return parent.table.Columns[index + 1].ColumnName;
			}

			public void SetName(int index, string name)
			{
				if (index < 0 || index >= Count)
					throw new JALTETORParameterTableException("SetParameterName: Index out of bounds.");
				// Renaming to a name already in the table is rejected by the DataTable.
				// Parameter_Units is not changed.
				parent.table.Columns[index + 1].ColumnName = name;
			}

			/// <summary>
			/// Sets parameter values to new ones.
			/// </summary>
			/// <param name="name">Parameter name.</param>
			/// <param name="cells">New values.</param>
			public void Set(string name, TableCell[] cells)
			{
				if (cells.Length != parent.table.Rows.Count)
					throw new JALTETORParameterTableException("SetParameter: Length of cell array do not match the number of regions in the table.");
				if (!parent.table.Columns.Contains(name))
					throw new JALTETORParameterTableException("SetParameter: There is no parameter " + name + " in the ParameterTable");
				for (int i = 0; i < parent.Regions.Count; i++)
					parent.table.Rows[i][name] = cells[i];
			}

			/// <summary>
			/// Gets parameter values of a parameter.
			/// </summary>
			/// <param name="index">Index of parameter.</param>
			/// <returns></returns>
			public TableCell[] Get(int index)
			{
				if (index < 0 || index >= parent.table.Columns.Count - 1)
					throw new JALTETORParameterTableException("GetParameter: Index out of bounds.");
				TableCell[] cells = new TableCell[parent.Regions.Count];
				for (int i = 0; i < parent.Regions.Count; i++)
					cells[i] = parent.table.Rows[i][index + 1] as TableCell;
				return cells;
			}

			/// <summary>
			/// Gets a value of the parameter in the region that is at the region_index.
			/// </summary>
			/// <param name="name">Parameter name.</param>
			/// <param name="region_index">Region index.</param>
			/// <returns>Value of the parameter that is in the region.</returns>
			public TableCell Get(string name, int region_index)
			{
				return Get(GetIndex(name), region_index);
			}

			/// <summary>
			/// Sets a value of the parameter in the region that is at the region_index.
			/// </summary>
			/// <param name="name">Parameter name.</param>
			/// <param name="region_index">Region index.</param>
			/// <param name="cell">Value of the parameter that is in the region.</param>
			public void Set(string name, int region_index, TableCell cell)
			{
				Set(GetIndex(name), region_index, cell);
			}

			/// <summary>
			/// Gets a value of the parameter in the region that is at the region_index.
			/// </summary>
			/// <param name="param_index">Parameter index.</param>
			/// <param name="region_index">Region index.</param>
			/// <returns>Value of the parameter that is in the region.</returns>
			public TableCell Get(int param_index, int region_index)
			{
				if (param_index < 0 || param_index >= this.Count)
					throw new JALTETORParameterTableException("Get: Index out of bounds.");
				if (region_index < 0 || region_index >= parent.table.Rows.Count)
					throw new JALTETORParameterTableException("Get: Index out of bounds.");
				return parent.table.Rows[region_index][param_index + 1] as TableCell;
			}

			/// <summary>
			/// Sets a value of the parameter in the region that is at the region_index.
			/// </summary>
			/// <param name="param_index">Parameter index.</param>
			/// <param name="index">Region index.</param>
			/// <param name="value">Value of the parameter that is in the region.</param>
			public void Set(int param_index, int index, TableCell value)
			{
				if (param_index < 0 || param_index >= this.Count)
					throw new JALTETORParameterTableException("Set: Index out of bounds.");
				if (index < 0 || index >= parent.table.Rows.Count)
					throw new JALTETORParameterTableException("Set: Index out of bounds.");
				parent.table.Rows[index][param_index + 1] = value;
			}

			/// <summary>
			/// Sets values of the parameter that is in the regions to values cells.
			/// </summary>
			/// <param name="id">Parameter index.</param>
			/// <param name="cells">Values of the parameter that are in the corresponding regions.</param>
			public void Set(int id, TableCell[] cells)
			{
				if (cells.Length != parent.table.Rows.Count)
					throw new JALTETORParameterTableException("Set: Length of cell array do not match the number of regions in the table.");
				if (id < 0 || id >= Count)
					throw new JALTETORParameterTableException("Set: Index out of bounds.");
				for (int i = 0; i < parent.Regions.Count; i++)
					parent.table.Rows[i][id + 1] = cells[i];
			}

			/// <summary>
			/// Returns values of the parameter in all regions.
			/// </summary>
			/// <param name="name">Name of the parameter.</param>
			/// <returns>Values of the parameter in all regions.</returns>
			public TableCell[] Get(string name)
			{
				if (!parent.table.Columns.Contains(name))
					throw new JALTETORParameterTableException("GetParameter: There is no parameter " + name + " in the ParameterTable");
				TableCell[] cells = new TableCell[parent.Regions.Count];
				// Rows are addressed by column name, so the values come back in region order.
				for (int i = 0; i < parent.Regions.Count; i++)
					cells[i] = parent.table.Rows[i][name] as TableCell;
				return cells;
			}

			/// <summary>
			/// Returns index of the parameter name.
			/// </summary>
			/// <param name="name">Parameter name.</param>
			/// <returns>Index of the parameter.</returns>
			public int GetIndex(string name)
			{
				if (!parent.table.Columns.Contains(name))
					throw new JALTETORParameterTableException("GetIndex: There is no parameter " + name + " in the ParameterTable");
				// IndexOf counts the region column, hence the minus one. A name that resolves to
				// column 0 gives -1 and is rejected as not being a parameter.
				int index = parent.table.Columns.IndexOf(name) - 1;
				if (index < 0)
					throw new JALTETORParameterTableException("GetIndex: Region header don't have parameter index.");
				return index;
			}

			/// <summary>
			/// Finds parameters whose names contain search_string and create and returns ParameterTable with
			/// the same regions as the table owning this object.
			/// </summary>
			/// <param name="search_string">A string to be searched for.</param>
			/// <returns>ParameterTable with parameters whose names contain the search_string.</returns>
			public ParameterTable Find(string search_string)
			{
				// The result shares this table's RegionCell objects and receives the same cell
				// objects from Get, not copies. Changing a cell object through the result changes
				// it here too. Matching ignores case, and an empty search string matches every
				// parameter. Ordinal 0 is skipped because it is the region column.
				ParameterTable ft = new ParameterTable(parent);
				foreach (DataColumn dc in parent.table.Columns)
					if (dc.Ordinal != 0 && dc.ColumnName.ToLower().Contains(search_string.ToLower()))
						ft.Parameters.Add(dc.ColumnName, this.Get(dc.ColumnName));
				return ft;
			}

			/// <summary>
			/// Sorts parameter table by the parameter with name isDescending/not isDescending.
			/// </summary>
			/// <param name="name">Parameter Name.</param>
			/// <param name="isDescending">Wether the values are to be sorted in descending order or ascending.</param>
			public void Sort(string name, bool isDescending)
			{
				string colname = "";
				// Matching ignores case, and the last matching column wins. Column 0 is not
				// excluded, so a name matching the region column sorts by region.
				foreach (DataColumn dc in parent.table.Columns)
					if (dc.ColumnName.ToLower().Equals(name.ToLower()))
						colname = dc.ColumnName;
				if (colname.Equals(""))
					throw new JALTETORParameterTableException("Sort: Cannot find parameter name: " + name);
				DataView dv = new DataView(parent.table);
				string sortname = "[" + colname.Replace("]", "\\]") + "]";
				if (isDescending)
					dv.Sort = sortname + " DESC";
				else
					dv.Sort = sortname;
				// Sort replaces the table with a new DataTable built from the sorted view.
				// Parameters and Regions keep working because they read parent.table on every
				// call. Any DataRow or DataColumn obtained before the sort belongs to the old
				// table and no longer reflects this one.
				parent.table = dv.ToTable();
			}

			/// <summary>
			/// Sorts parameter table by the parameter with name isDescending/not isDescending.
			/// </summary>
			/// <param name="index">Parameter index.</param>
			/// <param name="isDescending">Wether the values are to be sorted in descending order or ascending.</param>
			public void Sort(int index, bool isDescending)
			{
				if (index < 0 || index >= Count)
					throw new JALTETORParameterTableException("Sort: Index out of bounds.");
				Sort(parent.table.Columns[index + 1].ColumnName, isDescending);
			}

			/// <summary>
			/// Deletes parameter at index
			/// </summary>
			/// <param name="index">Index of parameter to be deleted.</param>
			public void Remove(int index)
			{
				if (index < 0 || index >= Count)
					throw new JALTETORParameterTableException("Delete: Index out of bounds.");
				// Parameters after index move down by one. Parameter_Units is not changed.
				parent.table.Columns.RemoveAt(index + 1);
			}

			/// <summary>
			/// Returns the type that is associated with each column at the index.
			/// </summary>
			/// <param name="index">Index that is associated with the column.</param>
			/// <returns></returns>
			protected Type GetType(int index)
			{
				if (index < 0 || index >= Count)
					throw new JALTETORParameterTableException("GetColumnType: Index out of bounds.");
				return parent.table.Columns[index + 1].DataType;
			}

			/// <summary>
			/// Enumerate parameters.
			/// </summary>
			/// <returns>Iterator to the beginning.</returns>
			public IEnumerator<TableCell[]> GetEnumerator()
			{
				// Count and the rows are read again on every step, so changes to the table during
				// enumeration affect later arrays. Each array holds the stored cell objects, not
				// clones.
				int i = 0;
				while (i < this.Count)
				{
					TableCell[] tc = new TableCell[parent.table.Rows.Count];
					for (int j = 0; j < parent.table.Rows.Count; j++)
						tc[j] = parent.table.Rows[j][i + 1] as TableCell;
					yield return tc;
					i++;
				}
			}
		}

		/// <summary>
		/// Container that encapsulates the regions stored in parameter table.
		/// </summary>
		public class Regions_class
		{
			private ParameterTable parent;

			public Regions_class(ref ParameterTable tab)
			{
				parent = tab;
			}

			/// <summary>
			/// Number of rows of regions stored in the table.
			/// </summary>
			public int Count
			{
				get
				{
					return parent.table.Rows.Count;
				}
			}
	
			/// <summary>
			/// This[region_index] that returns parameters of the table associated with 
			/// region at the region_index.
			/// </summary>
			public TableCell[] this [int index] 
			{
				get 
				{
					if (index < 0 || index > Count)
						throw new JALTETORParameterTableException("this[]: Index out of bounds.");
					return GetParameters(index);
				}
				set 
				{ 
					if (index < 0 || index > Count)
						throw new JALTETORParameterTableException("this[]: Index out of bounds.");
					SetParameters(index, value);
				}
			}
	
			/// <summary>
			/// This[region_index, parameter_index] that returns cell of the table.
			/// </summary>
			public TableCell this [int region_index, int param_index] 
			{
				get 
				{
					return Get(region_index, param_index);
				}
				set 
				{ 
					Set(region_index, param_index, value);
				}
			}

			/// <summary>
			/// Deletes region at specified index.
			/// </summary>
			/// <param name="index">Index of region to be deleted.</param>
			public void Remove(int index)
			{
				if (index < 0 || index >= Count)
					throw new JALTETORParameterTableException("Delete: Index out of bounds.");
				// Regions after index move down by one.
				parent.table.Rows.RemoveAt(index);
			}

			/// <summary>
			/// Returns the RegionCell at the region_index.
			/// </summary>
			/// <param name="index">Index of the region.</param>
			/// <returns>RegionCell at the index.</returns>
			public RegionCell GetHeader(int index)
			{
				if (index < 0 || index >= parent.table.Rows.Count)
					throw new JALTETORParameterTableException("GetHeader: Index out of bounds.");
				// The stored RegionCell is returned, not a copy.
				return parent.table.Rows[index][0] as RegionCell;
			}

			/// <summary>
			/// Sets new RegionCell at the region_index.
			/// </summary>
			/// <param name="index">Index of the region.</param>
			/// <param name="cell">RegionCell at the index.</param>
			public void SetHeader(int index, RegionCell cell)
			{
				if (index < 0 || index >= parent.table.Rows.Count)
					throw new JALTETORParameterTableException("SetHeader: Index out of bounds.");
				// Only the header changes; the parameter values of the row stay as they were.
				parent.table.Rows[index][0] = cell;
			}

			/// <summary>
			/// Returns a region values at the region_index and parameter_index.
			/// </summary>
			/// <param name="region_index">Index of the region.</param>
			/// <param name="param_index">Index of the parameter.</param>
			/// <returns></returns>
			public TableCell Get(int region_index, int param_index)
			{
				if (region_index < 0 || region_index >= Count)
					throw new JALTETORParameterTableException("Get: Region_Index out of bounds.");
				if (param_index < 0 || param_index >= parent.table.Columns.Count - 1)
					throw new JALTETORParameterTableException("Get: Parameter_Index out of bounds.");
				return parent.table.Rows[region_index][param_index + 1] as TableCell;
			}

			/// <summary>
			/// Sets a new value at the the region_index and parameter_index.
			/// </summary>
			/// <param name="region_index">Index of the region.</param>
			/// <param name="param_index">Index of the parameter.</param>
			/// <param name="cell">New value for the table.</param>
			public void Set(int region_index, int param_index, TableCell cell)
			{
				if (region_index < 0 || region_index >= Count)
					throw new JALTETORParameterTableException("Get: Region_Index out of bounds.");
				if (param_index < 0 || param_index >= parent.table.Columns.Count - 1)
					throw new JALTETORParameterTableException("Get: Parameter_Index out of bounds.");
				parent.table.Rows[region_index][param_index + 1] = cell;
			}

			/// <summary>
			/// Returns GetFittedParameters for the selected region.
			/// </summary>
			/// <param name="index">Specifies for which region to return GetFittedParameters.</param>
			/// <returns>Array of GetFittedParameters that are associated with the specified region.</returns>
			public TableCell[] GetParameters(int index)
			{
				if (index < 0 || index >= parent.table.Rows.Count)
					throw new JALTETORParameterTableException("GetFittedParameters: Index out of bounds.");
				TableCell[] tc = new TableCell[parent.table.Columns.Count - 1];
				for (int i = 0; i < parent.table.Columns.Count - 1; i++)
				{
					TableCell cell = parent.table.Rows[index][i + 1] as TableCell;
					tc[i] = cell == null ? null : cell.Clone();
				}
				return tc;
			}

			/// <summary>
			/// Returns GetFittedParameters for the selected region.
			/// </summary>
			/// <returns>Array of GetFittedParameters that are associated with the specified region.</returns>
			public TableCell[] GetParameters(string RegionName)
			{
				int index = -1;
				// Region names are compared without case. The loop does not stop at the first hit,
				// so the last region with that name is used. Every row must hold a RegionCell with
				// a Region.
				for (int i = 0; i < parent.Regions.Count; i++)
					if ((parent.table.Rows[i][0] as RegionCell).Region.Name.ToLower().Equals(RegionName.ToLower()))
						index = i;
				if (index == -1)
					throw new JALTETORParameterTableException("There is no such region as " + RegionName);
				return this.GetParameters(index);
			}

			/// <summary>
			/// Set parameter values for a chosen region.
			/// </summary>
			/// <param name="index">Specifies the region which parameter values set.</param>
			/// <param name="cells">New parameter values.</param>
			public void SetParameters(int index, TableCell[] cells)
			{
				if (index < 0 || index >= parent.table.Rows.Count)
					throw new JALTETORParameterTableException("GetFittedParameters: Index out of bounds.");
				// There is no length check here. cells needs at least one entry per parameter, and
				// entries past that are ignored. Cells are stored by reference.
				for (int i = 1; i < parent.table.Columns.Count; i++)
					parent.table.Rows[index][i] = cells[i - 1];
			}

			public void SetParameters(string RegionName, TableCell[] cells)
			{
				int index = -1;
				for (int i = 0; i < parent.Regions.Count; i++)
					if ((parent.table.Rows[i][0] as RegionCell).Region.Name.ToLower().Equals(RegionName.ToLower()))
						index = i;
				if (index == -1)
					throw new JALTETORParameterTableException("There is no such region as " + RegionName);
				this.SetParameters(index, cells);
			}

			/// <summary>
			/// Add a Region, and associated GetFittedParameters to the Region in a ParameterTable.
			/// </summary>
			/// <param name="index">At what index to insert a new region.</param>
			/// <param name="region_cell">RegionCell in the added Region</param>
			///  <param name="parameters">GetFittedParameters in the added Region.</param>
			public void AddAt(int index, RegionCell region_cell, TableCell[] parameters)
			{
				// An index equal to Count appends after the last region.
				if (index < 0 || index > this.Count)
					throw new JALTETORParameterTableException("AddAt: Index out of bounds.");
				if (region_cell == null)
					throw new JALTETORParameterTableException("Add: region_cell cant be null.");
				if (parameters == null)
					throw new JALTETORParameterTableException("Add: parameterNames cant be null.");
				// Once rows exist, the number of parameter columns is fixed, and the supplied
				// array must match it exactly.
				if (parent.table.Rows.Count > 0)
				{
					if (parameters.Length+1 != parent.table.Columns.Count)
						throw new JALTETORParameterTableException("Add: number of parameter values do not match the number of parameter values in the parametertable.");
				}
				else if (parent.table.Columns.Count == 0)
				{
					for (int i = 0; i < parameters.Length+1; i++)
						parent.table.Columns.Add();
				}
				else if (parent.table.Columns.Count != parameters.Length+1)
					throw new JALTETORParameterTableException("Add: number of parameter values do not match the number of parameter values in the parametertable.");
				DataRow row = parent.table.NewRow();
				row[0] = region_cell;
				// Cells are stored by reference, not cloned.
				for(int i = 0; i < parent.table.Columns.Count-1; i++)
					row[i+1] = parameters[i];
				// The region at index and every region after it move down by one, so region
				// indices held by callers shift.
				parent.table.Rows.InsertAt(row, index);
			}

			/// <summary>
			/// Add a Region to the ParameterTable.
			/// </summary>
			/// <param name="region_cell">RegionCell in the added Region.</param>
			public void Add(RegionCell region_cell)
			{
				DataRow row = parent.table.NewRow();
				row[0] = region_cell;
				parent.table.Rows.Add(row);
			}

			/// <summary>
			/// Add a Region, and associated GetFittedParameters to the Region in a ParameterTable.
			/// </summary>
			/// <param name="region_cell">RegionCell in the added Region</param>
			/// <param name="parameters">GetFittedParameters in the added Region.</param>
			public void Add(RegionCell region_cell, TableCell[] parameters)
			{
				// An empty array adds only the header. The null and length checks of AddAt are
				// bypassed, and every parameter cell stays DBNull, which the getters return as
				// null.
				if (parameters.Length > 0)
					this.AddAt(this.Count, region_cell, parameters);
				else
					this.Add(region_cell);
			}

			/// <summary>
			/// Returns index of the region.
			/// </summary>
			/// <param name="name">Name of the region which index is returned.</param>
			/// <returns>Index of the specified region.</returns>
			public int GetIndex(string name)
			{
				int index = -1;
				// Like GetParameters(string), this ignores case and returns the last region with
				// that name.
				for (int i = 0; i < parent.Regions.Count; i++)
					if ((parent.table.Rows[i][0] as RegionCell).Region.Name.ToLower().Equals(name.ToLower()))
						index = i;
				if (index == -1)
					throw new JALTETORParameterTableException("There is no such region as " + name);
				return index;
			}

			/// <summary>
			/// Enumerates through the regions until the last one.
			/// </summary>
			/// <returns>Collection of parameters from the ParameterTable.</returns>
			public IEnumerator<TableCell[]> GetEnumerator()
			{
				// Rows and columns are read again on every step. Unlike GetParameters, the cells
				// are not cloned, so changing them changes the table.
				int i = 0;
				while (i < parent.table.Rows.Count)
				{
					TableCell[] tc = new TableCell[parent.table.Columns.Count - 1];
					for (int j = 0; j < parent.table.Columns.Count-1; j++)
						tc[j] = (parent.table.Rows[i][j + 1] as TableCell);
					yield return tc;
					i++;
				}
			}
		}
	}
}
