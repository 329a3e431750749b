/*
 * Keeps a table of time-activity columns that share one set of time cells, with a CurveHeader for
 * each column held in a list parallel to the base table's columns. Column operations update both
 * the base TACTable data and the header at the same index, so the header list's count has to track
 * Columns. Sorting and insertion rebuild the columns as TAC objects that pair header and data,
 * rearrange that list, then write data and cloned headers back by position. FitTime trims rows
 * outside a time range, and the lookup methods read headers to select columns by name or by
 * comparer.
 */
using System;
using System.Collections.Generic;

namespace ValleVik.Curve
{
	/// <summary>
	/// The RegionalTACTable object represents a table composed of TAC objects.
	/// Each column has its own header data in additional to time cells and data cells.
	/// </summary>
	public class RegionalTACTable : TACTable
	{
		/// <summary>
		/// Header i describes column i of the base table. The field is public and may be replaced
		/// or set to null, which SortColumns, GetColumn, Find and Equals check for.
		/// </summary>
		public List<CurveHeader> curveheader;

		public RegionalTACTable()
		{
			curveheader = new List<CurveHeader>();
		}

		public RegionalTACTable(TACTable t) : base(t.GetTimeCells())
		{
			Unit = t.Unit;
			Timetype = t.Timetype;
			curveheader = new List<CurveHeader>();
			for (int i = 0; i < t.Columns; ++i)
				this.AddColumn(t.GetColumn(i));
		}

		public RegionalTACTable(FrameTimeCell[] times) : base(times)
		{
			curveheader = new List<CurveHeader>();
		}

		/// <summary>
		/// This constructor copies the time cells, unit and time type of the source table, but no columns.
		/// </summary>
		/// <param name="table_source">Source table</param>
		public RegionalTACTable(RegionalTACTable table_source) : base(table_source.GetTimeCells())
		{
			if (table_source == null)
			{
				throw new TPCTACTableException("Constructor: Source table can't be null.");
			}
			curveheader = new List<CurveHeader>();
			this.Unit = table_source.Unit;
			this.Timetype = table_source.Timetype;
		}

		/// <summary>
		/// The header is stored as the same object, not a copy, and is added before the data. If
		/// base.AddColumn reaches one of the overrides below, their count check finds the header
		/// already present and adds none.
		/// </summary>
		public void AddColumn(TAC curvecolumn)
		{
			if (curvecolumn == null)
			{
				throw new TPCTACTableException("AddColumn: Input TAC can't be null.");
			}
			if (curvecolumn.Header != null)
			{
				curveheader.Add(curvecolumn.Header);
			}
			else
			{
				throw new TPCTACTableException("AddColumn: CurveHeader cant be null.");
			}
			base.AddColumn(curvecolumn.ToArray());
		}

		/// <summary>
		/// Unlike AddColumn(TAC), this stores a copy made by the CurveHeader copy constructor, and
		/// a TAC without a header gives the column a default CurveHeader instead of throwing.
		/// </summary>
		public void ReplaceColumn(int index, TAC curveTac)
		{
			if (index < 0 || index >= this.Columns)
			{
				throw new TPCTACTableException("ReplaceColumn: Index out of bounds.");
			}
			if (curveTac == null)
			{
				throw new TPCTACTableException("ReplaceColumn: Input TAC can't be null.");
			}
			base.ReplaceColumn(index, curveTac.ToArray());
			if (curveTac.Header != null)
			{
				curveheader[index] = new CurveHeader(curveTac.Header);
			}
			else
			{
				curveheader[index] = new CurveHeader();
			}
		}

		/// <summary>
		/// Index may equal Columns, which appends. For columns A, B, C and index 1 with X, the list
		/// becomes A, X, B, C; positions 0 to 2 are rewritten as A, X, B and C is appended.
		/// </summary>
		public void AddColumnAt(int index, TAC curvecolumn)
		{
			if (index < 0 || index > this.Columns)
			{
				throw new TPCTACTableException("AddColumnAt: Index out of bounds.");
			}
			if (curvecolumn == null)
			{
				throw new TPCTACTableException("AddColumnAt: Input TAC can't be null.");
			}
			List<TAC> tac_list = new List<TAC>();
			for (int j = 0; j < this.Columns; ++j)
			{
				TAC curveTac = new TAC(curveheader[j], base.GetColumn(j));
				tac_list.Add(curveTac);
			}
			tac_list.Insert(index, curvecolumn);
			for (int i = 0; i < this.Columns; ++i)
			{
				// Clone needs a non-null header on every rewritten entry, including the inserted
				// TAC unless it lands at the end.
				curveheader[i] = tac_list[i].Header.Clone();
				base.ReplaceColumn(i, tac_list[i].ToArray());
			}
			// Columns is read before the append, so it is the index of the list's last entry.
			int index_in_lists = this.Columns;
			base.AddColumn(tac_list[index_in_lists].ToArray());
			curveheader.Add(tac_list[index_in_lists].Header);
		}

		public override void AddColumn()
		{
			base.AddColumn();
			// A default header is added only when the header list is exactly one short of the new
			// column count, so a column whose header is already recorded gets no second one.
			if (this.Columns - 1 == curveheader.Count)
			{
				curveheader.Add(new CurveHeader());
			}
		}

		public override void AddColumn(FrameTimeCell[] times, TableCell[] data)
		{
			base.AddColumn(times , data);
			// Same one-short check as the parameterless overload.
			if (this.Columns - 1 == curveheader.Count)
			{
				curveheader.Add(new CurveHeader());
			}
		}

		public override void AddColumn(double[] data)
		{
			base.AddColumn(data);
			if (this.Columns - 1 == curveheader.Count)
			{
				curveheader.Add(new CurveHeader());
			}
		}

		public override void AddColumn(TableCell[] data)
		{
			base.AddColumn(data);
			if (this.Columns - 1 == curveheader.Count)
			{
				curveheader.Add(new CurveHeader());
			}
		}

		/// <summary>
		/// Replacing with bare cells drops the old header for a default one.
		/// </summary>
		public override void ReplaceColumn(int index, TableCell[] data)
		{
			base.ReplaceColumn(index, data);
			curveheader[index] = new CurveHeader();
		}

		/// <summary>
		/// Columns are paired with their headers, sorted by the comparer and written back with
		/// cloned headers. List.Sort is not stable, so columns the comparer ranks equal may change
		/// order.
		/// </summary>
		public void SortColumns(TACComparer Comparer)
		{
			if (Comparer == null)
			{
				throw new TPCTACTableException("SortColumns: TACComparer object can't be null.");
			}
			if (curveheader == null)
			{
				throw new TPCTACTableException("Cannot sort TACS: There is no header.");
			}
			if (Columns == 0)
			{
				return;
			}
			List<TAC> tac_list = new List<TAC>();
			for (int i = 0; i < Columns; i++)
			{
				TAC curveTac = new TAC(curveheader[i], base.GetColumn(i));
				tac_list.Add(curveTac);
			}
			tac_list.Sort(Comparer);
			for (int i1 = 0; i1 < Columns; i1++)
			{
				base.ReplaceColumn(i1, tac_list[i1].ToArray());
				curveheader[i1] = tac_list[i1].Header.Clone();
			}
		}

		public void DeleteColumn(int index)
		{
			if (index < 0 || index >= this.Columns)
			{
				throw new TPCTACTableException("removeTAC: Index out of bounds.");
			}
			// The header goes first; with the index checked above, both removals drop the same
			// position.
			curveheader.RemoveAt(index);
			base.DeleteColumn(index);
		}

		public TAC GetColumn(int index)
		{
			if (index < 0 || index >= this.Columns)
			{
				throw new TPCTACTableException("getTAC: Index out of bounds.");
			}
			CurveHeader header = null;
			if (curveheader != null)
			{
				// The returned header is a clone, so edits to it do not reach the table; with a
				// null header list the TAC has no header.
				header = curveheader[index].Clone();
			}
			return new TAC(header, base.GetColumn(index));
		}

		/// <summary>
		/// Method finds columns of this RegionalTACTable that has same header values that
		/// were introduced in the TACComparer.
		/// </summary>
		/// <param name="element">Object we are comparing with the function. If we are comparing for example 
		/// curvename, element must be the curvename. If we are comparing anything with the whole
		/// curveheader, we have to write curveheader as the element.</param>
		/// <param name="comparer">TACComparer, which functions we need for the comparing.</param>
		/// <returns>List of TACs</returns>
		public List<TAC> Find(Object element, TACComparer comparer)
		{
			if (comparer == null)
			{
				throw new TPCTACTableException("Find: TACComparer object cant be null.");
			}
			if (element == null)
			{
				throw new TPCTACTableException("Find: Comparing object cant be null.");
			}
			if (curveheader == null)
			{
				throw new TPCTACTableException("Find: There is no header.");
			}
			List<TAC> tac_list = new List<TAC>();
			if (Columns == 0)
			{
				return tac_list;
			}
			for (int i = 0; i < Columns; ++i)
			{
				TAC curveTac = new TAC(curveheader[i], base.GetColumn(i));
				tac_list.Add(curveTac);
			}
			// The comparer keeps element as its FindValue after this call, and its find function
			// is then applied to every column paired with its header.
			comparer.FindValue = element;
			return tac_list.FindAll(comparer.GetFindFunction());
		}

		public RegionalTACTable Clone()
		{
			if (this ==  null)
			{
				return null;
			}
			// Overload resolution picks the RegionalTACTable constructor, which copies time cells,
			// unit and time type but no columns, so the loop adds each column once with a cloned
			// header from GetColumn.
			RegionalTACTable table = new RegionalTACTable(this);
			// Deep copy all data from this table to the created table
			for (int i = 0; i < Columns; ++i)
			{
				table.AddColumn( this.GetColumn(i) );
			}
			return table;
		}

		public static bool Equals(RegionalTACTable first, RegionalTACTable second)
		{
			// Base equality is checked first and, per the comment below, already fails when either
			// table is null; after that the header lists must both be null or match in count and
			// element by element.
			if (!TACTable.Equals(first, second))
			{
				return false;
			}
			// From here on we know that both tables are non-null. Compare complete.
			if ( (first.curveheader == null && second.curveheader != null)  || 
				 (first.curveheader != null && second.curveheader == null) )
			{
				return false;
			}
			if (first.curveheader != null)
			{
				if (first.curveheader.Count != second.curveheader.Count)
				{
					return false;
				}
				for (int i = 0; i < first.Columns; ++i)
				{
					if (!first.curveheader[i].Equals(second.curveheader[i]))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Removes unnecessary time frames
		/// </summary>
		/// <param name="s_time">Start time in seconds</param>
		/// <param name="e_time">End time in seconds</param>
		public void FitTime(double s_time, double e_time)
		{
			// s_index becomes the last row whose start time, or mid time for other time types, is
			// at most s_time, and e_index the last row whose end time, or mid time, is at most
			// e_time. Each search stops at the first row reaching its bound, so a frame containing
			// s_time is kept, while a frame that runs past e_time is dropped.
			int s_index = -1;
			int e_index = -1;
			int i = 0;
			bool index_found = true;
			// With frames 0-10, 10-20, 20-30, 30-40 and FitTime(15, 35), s_index is 1 and e_index
			// is 2, so row 3 is removed and then row 0, leaving frames 10-20 and 20-30.
			if(this.Timetype == FrameTimeCell.FrameTimetype.START_END)
			{
				while (index_found)
				{
					if (s_time < GetTimeCell(0).start_time)
					{
						throw new Common.JALTETORException("Start time " + s_time + "s is out of tissue file's time range, which starts at value " + GetTimeCell(0).start_time);
					}
					FrameTimeCell time_cell = GetTimeCell(i);
					if (time_cell.start_time <= s_time)
					{
						s_index = i;
					}
					if (time_cell.start_time >= s_time)
					{
						index_found = false;
					}
					if (index_found)
					{
						i = i + 1;
					}
				}
				index_found = true;
				i = 0;
				while (index_found)
				{
					if (i >= this.Rows)
					{
						throw new Common.JALTETORException("End time " + e_time + "s is out of tissue file's time range, which ends at time " + GetTimeCell(Rows-1).end_time);
					}
					FrameTimeCell time_cell = GetTimeCell(i);
					if (time_cell.end_time <= e_time)
					{
						e_index = i;
					}
					if (time_cell.end_time >= e_time)
					{
						index_found = false;
					}
					if (index_found)
					{
						i = i + 1;
					}
				}
				// Trailing rows go first so that removing leading rows afterwards cannot shift
				// e_index; row e_index+1 is removed until it is the last row.
				i = e_index;
				while (Rows > i && Rows-1 != e_index)
				{
					this.RemoveRow(i+1);
				}
				// Removes rows s_index-1 down to 0; each removal is below the rows still to
				// remove, so exactly s_index rows go.
				i = s_index;
				while (i > 0)
				{
					this.RemoveRow(i-1);
					i = i - 1;
				}
			}
			else
			{
				// Same searches and removals on mid times, for time types other than START_END.
				while (index_found)
				{
					if (s_time < GetTimeCell(0).mid_time)
					{
						throw new Common.JALTETORException("Start time " + s_time + "s is out of tissue file's time range, which starts at value " + GetTimeCell(0).mid_time);
					}
					FrameTimeCell time_cell = GetTimeCell(i);
					if (time_cell.mid_time <= s_time)
					{
						s_index = i;
					}
					if (time_cell.mid_time >= s_time)
					{
						index_found = false;
					}
					if (index_found)
					{
						i = i + 1;
					}
				}
				index_found = true;
				i = 0;
				while (index_found)
				{
					if (i >= this.Rows)
					{
						throw new Common.JALTETORException("End time " + e_time + "s is out of tissue file's time range, which ends at time " + GetTimeCell(Rows-1).mid_time);
					}
					FrameTimeCell time_cell = GetTimeCell(i);
					if (time_cell.mid_time <= e_time)
					{
						e_index = i;
					}
					if (time_cell.mid_time >= e_time)
					{
						index_found = false;
					}
					if (index_found)
					{
						i = i + 1;
					}
				}
				i = e_index;
				while (Rows > i && Rows-1 != e_index)
				{
					this.RemoveRow(i+1);
				}
				i = s_index;
				while (i > 0)
				{
					this.RemoveRow(i-1);
					i = i - 1;
				}
			}
		}


		/// <summary>
		/// Selects the indices of all columns whose curve name equals the given region name.
		/// </summary>
		/// <param name="region_name">One earlier defined region's name</param>
		/// <returns>Indices of the matching columns, or null if the table or the name is empty</returns>
		public int[] DftSelectRegions(string region_name)
		{
			// An empty name or empty table gives null, while no match gives an empty array.
			// Matching uses string.Equals, which is ordinal and case-sensitive, on a cloned header
			// per column.
			if (this.Columns < 1 || region_name.Length < 1)
				return null;
			List<int> selected = new List<int>();
			int i;
			for (i = 0; i < Columns; i++)
			{
				if (this.GetColumn(i).Header.curveName.Equals(region_name))
				{
					selected.Add(i);
				}
			}
			return selected.ToArray();
		}
	}
}
