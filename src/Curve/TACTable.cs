using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using ValleVik.Common;

namespace ValleVik.Curve
{
	/// <summary>
	/// Implements activity curve `tacs`.
	/// </summary>
	public class TACTable
	{
        /// <summary>
        /// Table holding the frame times in the first column and the TAC values in the others.
        /// </summary>
        protected DataTable table;

        /// <summary>
        /// Type of the frame timings.
        /// </summary>
        public FrameTimeCell.FrameTimetype Timetype;

        /// <summary>
        /// Unit of the activity values.
        /// </summary>
        public DataUnit Unit;

        ///<summary>
        ///	 * Returns the number of rows in `this tacs` TAC table.
        ///	 * @return
        /// </summary>
		public int Rows
        { 
            get 
            {
                return table.Rows.Count;
            } 
        }
		
        ///<summary>
        /// Returns the number of TAC columns in `this tacs` TAC table.
        /// @return
        /// </summary>
		public int Columns
        { 
            get 
            {
                // The first column always holds the frame times, so it is not counted among the
                // TAC columns.
                return table.Columns.Count - 1;
            } 
        }
		
        /// <summary>
        /// Returns the number of frames in `this tacs` TAC table.
        /// @return
        /// </summary>
		public int Frames
        { 
            get 
            {
                return table.Rows.Count;
            } 
        }
		
        /// <summary>
        /// Multiplies all TAC values in `this tacs` table.
        /// @param value
        /// </summary>
		public void MultiplyActivities(double value)
		{
			for(int i = 0; i < Rows; i++)
			{
				for(int j = 0; j < Columns; j++)
					this[j, i] *= value;
			}
		}
		
        /// <summary>
        /// Multiplies all frame timings in `this tacs` table.
        /// @param value
        /// </summary>
		public void MultiplyFrames(double value)
		{
			for(int i = 0; i < Rows; i++)
			{
				(table.Rows[i]["time"]) = (table.Rows[i]["time"] as FrameTimeCell) * value;				
			}
		}
		
        /// <summary>
        /// Returns the `i`th TAC sequence.
        /// @param index
        /// @return
        /// </summary>
		public TAC GetTAC(int index)
		{
            if(index < 0 || index >= Columns)
               throw new TPCTACTableException("GetColumn: Index out of bounds: " + index);

			TAC tac = new TAC();

			for(int i = 0; i < Rows; i++)
			{
				// Index 0 is the time column, so TAC column i is stored at table column i + 1.
				tac.Add(table.Rows[i][index+1] as TableCell);
			}

			return tac;
		}
		
        /// <summary>
        /// Returns array of objects below `this tacs` `i`th TAC.
        /// @param index
        /// @return
        /// </summary>
		public TableCell[] GetColumn(int index)
		{
			if(index < 0 || index >= Columns)
               throw new TPCTACTableException("GetColumn: Index out of bounds: " + index);

			TableCell[] cells = new TableCell[Rows];

			for(int i = 0; i < Rows; i++)
			{
				cells[i] = table.Rows[i][index+1] as TableCell;				
			}

			return cells;
		}
		
        /// <summary>
        /// Initialize new empty objects of this class.
        /// </summary>
        public TACTable()
        {            
            //x axis
            table = new DataTable();
            DataColumn tColumn = new DataColumn("time", typeof(FrameTimeCell));
            table.Columns.Add(tColumn);

            this.Unit = DataUnit.Unknown;
		}
		
        /// <summary>
        /// Initialize new empty objects of this class with number of columns.
        /// @param type
        /// @param numColumns
        /// </summary>
		public TACTable(FrameTimeCell.FrameTimetype type, int numColumns)
		{	
            table = new DataTable();
            Timetype = type;

            //x axis
            DataColumn tColumn = new DataColumn("time", typeof(FrameTimeCell));
            table.Columns.Add(tColumn);

			for(int i = 0; i < numColumns; i++)
                table.Columns.Add("", typeof(TableCell));

            this.Unit = DataUnit.Unknown;
		}
		
        /// <summary>
        /// Initialize new empty objects of this class with frame timings.
        /// </summary>
        /// <param name="frames"></param>
		public TACTable(FrameTimeCell[] frames)
		{
            if (frames == null)
                throw new TPCTACTableException("Constructor: Cannot init with null array.");

            this.table = new DataTable();

            // The table's Timetype is taken from the first frame only. The other frames are not
            // checked against it.
            if(frames.Length > 0)            
                Timetype = frames[0].type;
            
            //x axis
            DataColumn tColumn = new DataColumn("time",typeof(FrameTimeCell));
            table.Columns.Add(tColumn);

            this.Unit = DataUnit.Unknown;

            // frames was checked for null above, so this condition is always true. An empty array
            // adds no rows and leaves Timetype at its default.
            if (frames != null || frames.Length > 0)
            {
                foreach (FrameTimeCell ftc in frames)
                {
                    DataRow row = table.NewRow();
                    row["time"] = ftc;
                    table.Rows.Add(row);
                }
            }
		}
		
        /// <summary>
        /// Initialize new empty objects of this class with column names.
        /// </summary>
        /// <param name="columnNames"></param>
		public TACTable(string[] columnNames)
		{			
            table = new DataTable();

            //x axis
            DataColumn tColumn = new DataColumn("time", typeof(FrameTimeCell));
            table.Columns.Add(tColumn);

            for (int i = 0; i < columnNames.Length; i++)
                table.Columns.Add(columnNames[i], typeof(TableCell));

            this.Unit = DataUnit.Unknown;
		}
		
        /// <summary>
        /// Initialize new empty objects of this class with number of columns.
        /// </summary>
        /// <param name="numColumns"></param>
		public TACTable(int numColumns)
		{
            table = new DataTable();

            //x axis
            DataColumn tColumn = new DataColumn("time", typeof(FrameTimeCell));
            table.Columns.Add(tColumn);

            for (int i = 0; i < numColumns; i++)
                table.Columns.Add("", typeof(TableCell));

            this.Unit = DataUnit.Unknown;
		}
		
        /// <summary>
        /// Pastes values in an array to a new row on the bottow of TAC table.
        /// @param curvedata
        /// </summary>
		public void AddRow(float[] curvedata)
		{
            if (curvedata == null)
                throw new TPCTACTableException("AddRow: Curvedata parameter can't be null.");

            if(curvedata.Length != Columns)
                throw new TPCTACTableException("Number of columns does not match new row to be added.");

            double[] rowData = new double[curvedata.Length];
            for (int i = 0; i < curvedata.Length; i++)
                rowData[i] = curvedata[i];

            this.AddRow(rowData);
		}
		
        /// <summary>
        /// Pastes values in an array to a new row on the bottow of TAC table.
        /// @param rowData
        /// </summary>
		public void AddRow(double[] rowData)
		{
			if(rowData == null)
                throw new TPCTACTableException("AddRow: Curvedata parameter can't be null.");

			if(rowData.Length != Columns)
                throw new TPCTACTableException("Number of columns does not match new row to be added.");

            DataRow row = table.NewRow();
			
            // TAC values start at column 1. The time column is left empty, so GetTimes and other
            // time readers fail on this row until a time cell is set.
            int i = 1;

            foreach(double activity in rowData)
			{
				// This cast is redundant because activity is already a double.
				double val = (double)activity;

                TableCell tc = new TableCell();
                tc.Value = val;

                row[i] = tc;
                i++;
			}

			table.Rows.Add(row);
		}

        public void AddRowAt(Int32 position, FrameTimeCell ftc, TableCell[] curvedata)
        {
            if (position < 0 || position > Rows)
            {
                throw new TPCTACTableException("AddRowAt: Index out of bounds: " + position);
            }

            if (curvedata == null)
            {
                throw new TPCTACTableException("AddRowAt: Curve tacs can't be null.");
            }

            if (ftc == null)
            {
                throw new TPCTACTableException("AddRowAt: Frame(time) can't be null.");
            }

            if (curvedata.Length != Columns)
            {
                throw new TPCTACTableException("AddRowAt: Number of columns does not match new row to be added.");
            }

            DataRow row = table.NewRow();
            row[0] = ftc;
            int i = 1;

            foreach (TableCell obj in curvedata)
            {
                // A null entry is stored as a NaN cell so that later reads of Value do not meet a
                // null cell.
                if (obj == null)
                    row[i] = new TableCell(Double.NaN);
                else
                    row[i] = obj;

                i++;
            }
            // position may equal Rows, which appends the row at the bottom.
            table.Rows.InsertAt(row, position);
        }
				
        /// <summary>
        /// Appends a new row with the given frame time and TAC values to the bottom of TAC table.
        /// </summary>
        /// <param name="ftc"></param>
        /// <param name="curvedata"></param>
		public void AddRow(FrameTimeCell ftc, TableCell[] curvedata)
		{
			if( curvedata == null)
                throw new TPCTACTableException("AddRow: Curve tacs can't be null.");

            if (ftc == null)
                throw new TPCTACTableException("AddRow: Time cell can't be null.");

			if(curvedata.Length != Columns)
                throw new TPCTACTableException("AddRow: Number of columns does not match new row to be added.");

            DataRow row = table.NewRow();
            row[0] = ftc;
            int i = 1;

            foreach (TableCell obj in curvedata)
            {
                if (obj == null)
                    row[i] = new TableCell(Double.NaN);
                else
                    row[i] = obj;

                i++;
            }
            table.Rows.Add(row);
		}
		
        /// <summary>
        /// Returns the `i`th activity row in this tacs TAC table.
        /// @param rowindex
        /// @return
        /// </summary>
		public TableCell[] GetRow(int rowindex)
		{
            if(rowindex < 0 || rowindex >= Rows)
                throw new TPCTACTableException("GetRow: Index out of bounds: " + rowindex);

			TableCell[] row = new TableCell[this.Columns];

            for (int i = 1; i < table.Columns.Count; i++)
			{
                row[i-1] = table.Rows[rowindex][i] as TableCell;
			}

			return row;
		}
		
        /// <summary>
        /// Returns object for the requested frame in this tacs TAC table.
        /// @param rowindex
        /// @return
        /// </summary>
		public FrameTimeCell GetTimeCell(int rowindex)
		{
            if(rowindex < 0 || rowindex >= Rows)
                throw new TPCTACTableException("GetTimeCell: Index out of bounds: " + rowindex);

            return table.Rows[rowindex][0] as FrameTimeCell;
		}
		
        /// <summary>
        /// Returns the frame time cells of all rows in this tacs table.
        /// @return
        /// </summary>
		public FrameTimeCell[] GetTimeCells()
		{
            FrameTimeCell[] timeCells = new FrameTimeCell[this.Rows];

            for (int i = 0; i < Rows; i++)
            {
                timeCells[i] = GetTimeCell(i);
            }

            return timeCells;
		}

        public ITimeSeries GetTimeSeries()
        {
            FrameTimeCell[] frames = GetTimeCells();

            // An empty table returns an empty mid-time series. For frames, only the START_END type
            // becomes a start and end series; every other type is read through mid_time.
            if (frames.Length < 1)
                return new MidTimeSeries(new double[0], TimeUnit.Millisecond);

            FrameTimeCell.FrameTimetype type = frames[0].type;

            if (type == FrameTimeCell.FrameTimetype.START_END)
            {
                double[] starts = new double[frames.Length];
                double[] ends = new double[frames.Length];

                for (int i = 0; i < frames.Length; i++)
                {
                    starts[i] = frames[i].start_time;
                    ends[i] = frames[i].end_time;
                }

                return new StartEndTimeSeries(starts, ends, TimeUnit.Millisecond);
            }

            double[] mids = new double[frames.Length];

            for (int i = 0; i < frames.Length; i++)
            {
                mids[i] = frames[i].mid_time;
            }

            return new MidTimeSeries(mids, TimeUnit.Millisecond);
        }
		
        /// <summary>
        /// Returns the frame times of this tacs table as an array.
        /// @return
        /// </summary>
		public double[] GetTimes()
		{
			double[] times = new double[Rows];
			
			if(Rows == 0)
				return times;
			
			// The frame type is read from the first row and applied to every row.
			FrameTimeCell.FrameTimetype type = GetTimeCell(0).type;
			
			switch(type)
			{										
				case FrameTimeCell.FrameTimetype.START:
				case FrameTimeCell.FrameTimetype.START_END:					
					for(int i = 0; i < Rows ; i++)
					{
                        times[i] = (table.Rows[i][0] as FrameTimeCell).start_time;
					}
					break;
				case FrameTimeCell.FrameTimetype.MID:					
					for(int i = 0; i < Rows ; i++)
					{
                        times[i] = (table.Rows[i][0] as FrameTimeCell).mid_time;
					}
					break;

				case FrameTimeCell.FrameTimetype.END:					
					for(int i = 0; i < Rows ; i++)
					{
                        times[i] = (table.Rows[i][0] as FrameTimeCell).end_time;
					}
					break;
				
			}
			
			return times;
		}
		
        /// <summary>
        /// Returns the TAC values in TAC table as a two dimensional array.
        /// @return
        /// </summary>
		public double[][] GetValues()
		{
			double[][] values = new double[Columns][];
			
			for(int i = 0; i < Columns; i++)
			{
				values[i] = new double[Rows];
				
				for(int j = 0; j < Rows; j++)
				{
                    // Rows added through AddColumn() hold NaN cells, but rows with unset cells
                    // return null here and throw.
                    values[i][j] = (table.Rows[j][i+1] as TableCell).Value;                    
				}
			}
			return values;
		}
		
        /// <summary>
        /// Sets the whole time (frame) values in TAC table.
        /// @param times
        /// </summary>
		public void SetTimeCells(FrameTimeCell[] times)
		{
            if (times == null)
				throw new TPCTACTableException("SetTimeCells: Time tacs can't be null.");
			
			// A non-empty table must receive exactly one time cell per row. An empty table instead
			// gets one new row per time cell, with no TAC values set.
			if(Rows > 0 && Rows != times.Length)
				throw new TPCTACTableException("setTimeCells: Array lengths do not match.");

			if(times.Length == 0)
				return;

            //If this tacs TAC table was empty then add new rows.
            if(Rows == 0)
				for(int i = 0; i < times.Length; i++)
				{
                    DataRow row = table.NewRow();
                    row["time"] = times[i];
                    table.Rows.Add(row);
				}

			// The new Timetype is taken from the first cell before the per-row type checks in
			// SetTimeCell run.
			Timetype = times[0].type;

			for(int i = 0; i < Rows; i++)
			{
				SetTimeCell(i, times[i]);
			}
		}
		
        /// <summary>
        /// Sets the specified time (frame) value in TAC table.
        /// @param index
        /// @param NewValue
        /// </summary>
		public void SetTimeCell(int index, FrameTimeCell NewValue)
		{
            if (NewValue == null)
                throw new TPCTACTableException("SetTimeCell: Time tacs can't be null.");
			
			if(index < 0 || index >= Rows)
                throw new TPCTACTableException("setTimeCell: Index out of bounds: " + index);

            // All time cells must share the table's Timetype; only an empty slot may take a cell
            // of another type.
            if (table.Rows[index][0] != null && NewValue.type != this.Timetype)
                throw new JALTETORCurveFileException("setTimeCell: Cannot set new value. New type differs from other cells.");

            table.Rows[index][0] = NewValue;      
		}
		
        /// <summary>
        /// Removes the specified TAC table row.
        /// @param row
        /// </summary>
        public void RemoveRow(DataRow row)
		{
            table.Rows.Remove(row);			
		}

        /// <summary>
        /// Removes index:th row from table
        /// </summary>
        public void RemoveRow(Int32 i)
        {
            if (i < 0 || i >= table.Rows.Count)
                throw new TPCTACTableException("RemoveRow: Index out of bounds: " + i + " [0.." + (table.Rows.Count-1) + "]");

            table.Rows.RemoveAt(i);
        }
		
        /// <summary>
        /// Deletes the whole column (activity curve) from this tacs TAC table.
        /// @param index
        /// </summary>
        public void DeleteColumn(Int32 index)
		{
			if(index < 0 || index >= Columns)
                throw new TPCTACTableException("DeleteColumn: Index out of bounds: " + index);

            // Offset by one so that the time column can never be deleted.
            table.Columns.RemoveAt(index+1);
		}
		
        /// <summary>
        /// Finds out a row index from object DateRow.
        /// @return
        /// </summary>
		public Int32 IndexOf(DataRow row)
		{
            return this.table.Rows.IndexOf(row);
		}
		
		public TableCell this[int x, int y]
		{
			get 
			{ 
				if(x < 0 || x >= this.Columns)
                    throw new TPCTACTableException("column: Index " + x + " out of bounds [0.." + (table.Columns.Count-1) + "]");
				
				if(y < 0 || y >= this.Rows)
                    throw new TPCTACTableException("row: Index " + y + " out of bounds [0.." + (table.Rows.Count-1) + "]");
				
                // ItemArray copies the whole row into a new array, so reading one cell this way
                // costs as much as reading the full row.
                return (TableCell)this.table.Rows[y].ItemArray[x+1]; 
			}
			
			set
			{
				if(x < 0 || x >= this.Columns)
                    throw new TPCTACTableException("column: Index " + x + " out of bounds [0.." + (table.Columns.Count - 1) + "]");
				
				if(y < 0 || y >= this.Rows)
                    throw new TPCTACTableException("row: Index " + y + " out of bounds [0.." + (table.Rows.Count - 1) + "]");
				
                // The cast to object forces a reference check, so an equality operator defined on
                // TableCell is not used here.
                if ((object)value == null)
                    throw new TPCTACTableException("can only set object of type TableCell into table tacs cells");
				
                this.table.Rows[y][x+1] = value;
			}
		}

        /// <summary>
        /// Returns the smallest value of this TAC table.
        /// @return
        /// </summary>
        public double GetMin()
        {
            // With no rows, no columns or only NaN values, the start value Double.MaxValue is
            // returned unchanged.
            double min = Double.MaxValue;

            for (int i = 0; i < this.Rows; i++)
            {
                for (int j = 1; j <= this.Columns; j++)
                {
                    if (!double.IsNaN((table.Rows[i][j] as TableCell).Value) && (table.Rows[i][j] as TableCell).Value < min)
                        min = (table.Rows[i][j] as TableCell).Value;
                }
            }

            return min;
        }

        /// <summary>
        /// Returns the biggest value of this TAC table.
        /// @return
        /// </summary>
        public double GetMax()
        {
            // With no rows, no columns or only NaN values, the start value Double.MinValue is
            // returned unchanged.
            double max = Double.MinValue;
            for (int i = 0; i < this.Rows; i++)
            {
                for (int j = 1; j <= this.Columns; j++)
                {
                    if (!double.IsNaN((table.Rows[i][j] as TableCell).Value) && (table.Rows[i][j] as TableCell).Value > max)
                        max = (table.Rows[i][j] as TableCell).Value;
                }
            }

            return max;
        }

        /// <summary>
        /// Returns number of non-number `values` in `this tacs` table. Non-numbers are `NaN`:s.
        /// @return
        /// </summary>
        public int GetNrOfNA()
        {
            int val = 0;

            foreach (DataRow row in table.Rows)
            {
                // An unset time cell (DBNull) gives null here, so the row's time is skipped.
                FrameTimeCell time = row[0] as FrameTimeCell;

                if (time != null)
                {
                    switch (time.type)
                    {
                        case FrameTimeCell.FrameTimetype.START_END:
                            if (Double.IsNaN(time.start_time))
                                val++;
                            if (Double.IsNaN(time.end_time))
                                val++;
                            break;
                        case FrameTimeCell.FrameTimetype.MID:
                            if (Double.IsNaN(time.mid_time))
                                val++;
                            break;
                        case FrameTimeCell.FrameTimetype.START:
                            if (Double.IsNaN(time.start_time))
                                val++;
                            break;
                        case FrameTimeCell.FrameTimetype.END:
                            if (Double.IsNaN(time.end_time))
                                val++;
                            break;
                    }

                }

                // Both the time cell and the activity cells are counted, so a START_END frame can
                // add up to two NaNs per row.
                for (int i = 1; i < table.Columns.Count; i++)
                {
                    if (row[i] != null && Double.IsNaN(((TableCell)row[i]).Value))
                        val++;
                }
            }

            return val;
        }
		
		public void DelFrameOverlap()
		{
            if (this.Rows <= 0)
                return;

            bool[] pass = new bool[this.Rows];

            int i, j;
            // A row is marked for removal when it overlaps any later row, so among overlapping
            // rows the last one is kept. Each row is compared with all rows after it, which makes
            // this quadratic in the row count.
            for(i = 0; i < table.Rows.Count; i++)
			{
                FrameTimeCell ftc = (FrameTimeCell)table.Rows[i][0];
				pass[i] = false;
                for (j = i + 1; j < table.Rows.Count; j++)
				{
                    if (ftc.doOverlap((FrameTimeCell)table.Rows[j][0]))
						{
							pass[i] = true;
						}
				}
			}

            //Delete the rows that are passed.
            int k = 0;
            // The row count is captured before deletion because Rows shrinks as rows are removed.
            // k tracks the current position of the next surviving row: removing at k shifts later
            // rows down, so k advances only when a row is kept. Example: pass =
            // {true,false,true,false} removes original rows 0 and 2, leaving rows 1 and 3.
            int rows = this.Rows;
			for(i = 0; i < rows; i++)
			{
				if(pass[i])
					table.Rows.RemoveAt(k);
				else
					k++;
			}            
		}
		
        /// <summary>
        /// Conveerts the timings in TAC table fromprevious time modality to a new one. 
        /// Supported conversions are START to START_END, START_END to MID and MID to START_END.
        /// @param type
        /// </summary>
		public void UpdateFrameTimes(FrameTimeCell.FrameTimetype type)
		{
            FrameTimeCell[] times = new FrameTimeCell[this.Rows];

			// The conversion is chosen from the stored Timetype, not from the type of the cells
			// themselves. Converting to the same type returns without any change.
			switch(Timetype)
			{
				case FrameTimeCell.FrameTimetype.START:
					switch(type)
					{
						case FrameTimeCell.FrameTimetype.START:
							return;
						case FrameTimeCell.FrameTimetype.START_END:
							if(Rows <= 1)
								throw new TPCTACTableException("Cannot convert to start_end because there is only one start time.");
							for(int i = 0; i < Rows - 1; i++)
							{
								times[i] = new FrameTimeCell(FrameTimeCell.FrameTimetype.START_END);
								times[i].start_time = GetTimeCell(i).start_time;
								// Each frame ends where the next one starts, so the resulting
								// frames are contiguous with no gaps.
								times[i].end_time = GetTimeCell(i+1).start_time;
								
							}
							times[Rows-1] = new FrameTimeCell(FrameTimeCell.FrameTimetype.START_END);
							times[Rows-1].start_time = GetTimeCell(Rows-1).start_time;
							// The last frame has no following start, so its length is taken from
							// the previous frame. Example: starts 0, 10, 25 give the last frame 25
							// to 40. At least two rows are needed, which is checked above.
							times[Rows-1].end_time = GetTimeCell(Rows-1).start_time + (GetTimeCell(Rows-1).start_time - GetTimeCell(Rows-2).start_time);
							break;
							
						default:
							throw new TPCTACTableException("Conversion from " + Timetype + " " + type + " is not implemented.");
					}
					break;
					
					
				case FrameTimeCell.FrameTimetype.START_END:
					switch(type)
					{
						case FrameTimeCell.FrameTimetype.START_END:
							return;
						case FrameTimeCell.FrameTimetype.MID:							
							for(int i = 0; i < Rows; i++)
							{
								times[i] = new FrameTimeCell(FrameTimeCell.FrameTimetype.MID);
								// The mid time is halfway between start and end. Example: 10 to 30
								// gives 20.
								times[i].mid_time = GetTimeCell(i).start_time + (GetTimeCell(i).end_time - GetTimeCell(i).start_time)/2;
								
							}
							break;
						default:
							throw new TPCTACTableException("Conversion from " + Timetype + " " + type + " is not implemented.");
					}
					break;
					
				case FrameTimeCell.FrameTimetype.MID:
					switch(type)
					{
						case FrameTimeCell.FrameTimetype.MID:
							return;
						case FrameTimeCell.FrameTimetype.START_END:							
							if(Rows < 1)
								throw new TPCTACTableException("Cannot convert to start_end because there is no rows.");
							times[0] = new FrameTimeCell(FrameTimeCell.FrameTimetype.START_END);
							// The first frame is assumed to start at time zero and to be centred
							// on its mid time. Example: mid 5 gives frame 0 to 10.
							times[0].start_time = 0;
							times[0].end_time = 2*GetTimeCell(0).mid_time;

							for(int i = 1; i < Rows; i++)
							{
								times[i] = new FrameTimeCell(FrameTimeCell.FrameTimetype.START_END);
								times[i].start_time = times[i-1].end_time;
								// Each frame starts where the previous one ended and is symmetric
								// around its mid time. Example: previous end 10 and mid 15 give
								// frame 10 to 20. A mid time earlier than the start yields an end
								// before the start.
								times[i].end_time = times[i].start_time + 2*(GetTimeCell(i).mid_time - times[i].start_time);
							}
							break;
						default:
							throw new TPCTACTableException("Conversion from " + Timetype + " " + type + " is not implemented.");
					}
					break;	
		
				default:
						throw new TPCTACTableException("Conversion from " + Timetype + " " + type + " is not implemented.");
			}
			
			// SetTimeCells checks each new cell against the current Timetype before Timetype is
			// updated below. With mismatched types that check can reject the conversion, and the
			// exception type thrown there differs from the other errors in this class.
			SetTimeCells(times);
			Timetype = type;					
		}

        public double[] GetMinMax()
        {
            // The result is always {min, max}. With no numeric values it is {Double.MaxValue,
            // Double.MinValue}, where min is greater than max.
            double min = double.MaxValue, max = double.MinValue;

            for (int i = 0; i < this.Rows; i++)
            {
                for (int j = 1; j <= this.Columns; j++)
                {
                    double val = (table.Rows[i][j] as TableCell).Value;

                    if (!Double.IsNaN(val))
                    {
                        if (val < min)
                            min = val;
                        if (val > max)
                            max = val;
                    }
                }
            }

            return new double[] { min, max };
        }

        /// <summary>
        /// Appends a new column to tacs TAC table with specified TAC values with no time checking.
        /// Parameter 'data' must have same number of values as 'this tacs' has rows.
        /// @param data
        /// </summary>
		public virtual void AddColumn(TableCell[] data)
		{
			if(data == null) 
                throw new TPCTACTableException("AddColumn: tacs parameter can't be null.");

			// The length check is skipped when there are no TAC columns yet. In that case
			// data.Length must still not exceed Rows, or indexing the rows throws.
			if(Columns > 0)
				if(data.Length != Rows) 
                    throw new TPCTACTableException("Number of items does not match table number of rows.");

            table.Columns.Add("", typeof(TableCell));

            for (int row = 0; row < data.Length; row++)
            {                
                table.Rows[row][table.Columns.Count-1] = data[row];
            }
		}
		
        /// <summary>
        /// Appends a new column to tacs TAC table with specified TAC values with time checking.
        /// Parameter 'data' and 'times' must have same number of values and that value must be the same as 'this tacs' has rows.
        /// @param times
        /// @param data
        /// </summary>
		public virtual void AddColumn(FrameTimeCell[] times, TableCell[] data)
		{
			if(data == null) 
                throw new TPCTACTableException("AddColumn: tacs parameter can't be null.");

            if (times == null)
                throw new TPCTACTableException("AddColumn: time parameter can't be null.");

			if(Columns > 0)
				if(data.Length != Rows) 
                    throw new TPCTACTableException("Number of items does not match table number of rows.");

            table.Columns.Add("", typeof(TableCell));
			int num = 0;

            try
            {
                for (int t = 0; t < times.Length; t++)
                {
                    for (int row = 0; row < this.Rows; row++)
                    {
                        //To check do the times match.
                        if ((FrameTimeCell)table.Rows[row][0] == times[t])
                        {
                            if (data[t] == null)
                                data[t] = new TableCell(Double.NaN);

                            table.Rows[row][table.Columns.Count - 1] = data[t];

                            num++;
                        }                    
                    }
                }
            }
            catch
            {
                table.Columns.RemoveAt(table.Columns.Count - 1);
                throw;
            }

			// The new column has already been added at this point, so it is removed again when
			// this check throws.
			if(num != Rows)
            {
                table.Columns.RemoveAt(table.Columns.Count - 1);
                throw new TPCTACTableException("addColumn: Some objects of tacs cannot find its time from table.");
            }
		}

        /// <summary>
        /// Appends a new column to tacs TAC table.
        /// </summary>
        public virtual void AddColumn(double[] data)
        {
            if (data == null)
                throw new TPCTACTableException("AddColumn: tacs parameter can't be null.");

            if (Columns > 0)
                if (data.Length != Rows)
                    throw new TPCTACTableException("Number of items does not match table number of rows.");

            table.Columns.Add("", typeof(TableCell));

            for (int row = 0; row < data.Length; row++)
            {
                table.Rows[row][table.Columns.Count-1] = new TableCell(data[row]);
            }
        }
		
        /// <summary>
        /// Appends a new empty column to tacs TAC table with 'NaN' values.
        /// </summary>
        public virtual void AddColumn()
		{
            table.Columns.Add("", typeof(TableCell));

			if(this.Rows > 0)
			{
				// This writes through the indexer, whose range check now includes the column just
				// added.
				for(int i = 0; i < this.Rows; i++)
					this[this.Columns-1, i] = new TableCell(Double.NaN);
			}
		}
		
        /// <summary>
        /// Replaces a TAC column in TAC table.
        /// Parameter 'data' must have same number of values as 'this tacs' has rows.
        /// @param index
        /// @param data
        /// </summary>
		public virtual void ReplaceColumn(int index, TableCell[] data)
		{
			if(data == null)
                throw new TPCTACTableException("ReplaceColumn: tacs parameter can't be null.");
			
			if(index < 0 || index >= Columns)
                throw new TPCTACTableException("ReplaceColumn: Index out of bounds.");

            // This check always runs, because a valid index means Columns is greater than zero.
            if (Columns > 0)
                if (data.Length != Rows)
                    throw new TPCTACTableException("Number of items does not match table number of rows.");

            for (int i = 0; i < data.Length; i++)
			{
                table.Rows[i][index + 1] = data[i];
			}
		}
		
        /// <summary>
        /// Sets the working unit for tacs TAC table.
        /// @param unit
        /// </summary>
		public void SetUnit(string unit)
		{			
            this.Unit = DataUnit.Parse(unit);			
		}
		
        /// <summary>
        /// Converts the activity from current unit to another and sets the current unit to that unit.
        /// @param u
        /// </summary>
		public void UnitConversion(DataUnit u)
		{
			// The comparison casts both sides to Unit so that the unknown unit is compared as a
			// Unit value rather than as a DataUnit.
			if((Unit)u == (Unit)DataUnit.Unknown)
				throw new ArgumentException("Conversion type cannot bu 'Undefined'.");

            // The factor for converting one unit is computed once and applied to every value,
            // which assumes the conversion is a pure scale with no offset.
            double factor = ValleVik.Common.Unit.ConvertValue((Unit)this.Unit, (Unit)u, 1.0);

            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                {
                    ((TableCell)(table.Rows[i][j + 1])).Value *= factor;
                }
			
			this.Unit = u;
		}
		
        /// <summary>
        /// Sorts the rows in 'this tacs' TAC table by their time.
        /// @param descending
        /// </summary>
		public void SortRows(bool descending)
		{
            // DataView sort expressions match column names case-insensitively here, so "Time DESC"
            // and "time" both refer to the time column; the sort relies on FrameTimeCell being
            // comparable. ToTable replaces the table object, so any DataRow references taken
            // before sorting no longer belong to this table.
            DataView view = new DataView(table);            
            view.Sort = descending ? "Time DESC" : "time";
            table = view.ToTable();
		}
		
        /// <summary>
        /// Tells are the two objects `first` and `second` same, all of the members are the same.
        /// @param first
        /// @param second
        /// @return
        /// </summary>
		public static bool Equals(TACTable first, TACTable second)
		{
			if(first == null || second == null)
                throw new TPCTACTableException("TACTable-Equals: Cannot compare null values.");

			if(first.Columns != second.Columns)
				return false;
			
			if(first.Rows != second.Rows)
				return false;

            if ((Unit)first.Unit != (Unit)second.Unit)
				return false;
			
			if(first.Timetype != second.Timetype)
				return false;
			
			for(int i = 0; i < first.Rows; i++)
			{
				for(int j = 0; j < first.Columns; j++)
				{
					// The activity cells are compared with TableCell.Equals, while the time cells
					// below are compared with ==.
					if(!first[j, i].Equals(second[j, i]))
						return false;
				}	
			}
			
			for(int i = 0; i < first.Rows; i++)
			{
				if( first.GetTimeCell(i) != second.GetTimeCell(i))
					return false;
			}
			
			return true;
		}
		
        /// <summary>
        /// Catenates the `this table` with the parameter table `tab`.
        /// @param tab
        /// </summary>
		public void Catenate(TACTable tab)
		{
			if(tab == null)
                throw new TPCTACTableException("Catenate: Cannot catenate null table.");

			if(tab.Rows != Rows)
                throw new TPCTACTableException("Catenate: Both objects must have same amount of rows.");

			for(int i = 0; i < Rows; i++)
			{
				// Frame times must match one by one in row order. A table with reordered rows
				// fails this check even when it holds the same frames.
				if(tab.GetTimeCell(i) != GetTimeCell(i))
                    throw new TPCTACTableException("Catenate: Frame(time) tacs is not identical.");
			}
			
			// The column arrays hold the other table's TableCell objects, so the two tables share
			// those cells after this call.
			for(int i = 0; i < tab.Columns; i++)
				AddColumn(tab.GetColumn(i));
		}
		
        /// <summary>
        /// Creates a new tacs TAC table that is identical to this tacs TAC table.
        /// @return
        /// </summary>
		public TACTable Clone()
		{			
			// The time cells and the column cells are the same objects as in this table, so
			// changing a cell's value in place affects both tables.
			TACTable ret = new TACTable(GetTimeCells());

			ret.Timetype = this.Timetype;
			ret.Unit = this.Unit;
			
			for(int i = 0; i < this.Columns; i++)
				ret.AddColumn(GetColumn(i));

			return ret;	
		}
					
		
        /// <summary>
        /// Returns the activities of TAC table as a `String` with tab delimiter.
        /// @return
        /// </summary>
		public override string ToString()
		{
            // The constructors always create the table, so this branch is only reached if a
            // subclass sets table to null.
            if (table == null)
                return "Table is empty\n";

            StringBuilder sb = new StringBuilder();

            foreach (DataRow row in table.Rows)
            {   
                sb.Append(row[0].ToString() + "  |  ");
                if (this.Columns > 0)
                {                        
                    for (int j = 1; j <= this.Columns; j++) // skip the timecell
                    {
                        sb.Append(((TableCell)row[j]).Value + "  ");
                    }
                }
                // new row, print a newline
                sb.Append("\n");
            }

            return sb.ToString();            
		}

        protected class RowFrameComparer : IComparer<DataRow>
        {
            public int Compare(DataRow x, DataRow y)
            {
                // Rows are ordered by their FrameTimeCell; a row with an unset time cell fails the
                // cast.
                return ((FrameTimeCell)x[0]).CompareTo((FrameTimeCell)y[0]);
            }
        }
	}
}
