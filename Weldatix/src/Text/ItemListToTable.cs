/*
 * Formats rows of objects as a plain-text table, with each column padded to its widest cell and
 * optionally framed by +---+ and | lines. The optional header and every row go through
 * CalculateCollumnsMaxLength. The first call fixes the column count, and later calls widen columns
 * as cells arrive. ToString then lays everything out with those widths. Rows are kept as object
 * arrays so they can be sorted by one column with the comparers at the end, which cast the cell to
 * DateTime, int or string.
 */
using System;
using System.Collections;

namespace Weldatix.Text
{
    /// <summary>
    /// Text formating utility class.
    ///
    /// To be listed should have the form of
    ///
    /// Example:
    /// Listed of the lat IPInfos returned by the iplist service.
    /// Created: 2006-06-03 21:46:03
    ///
    /// | INTERFACE |  Address  | lastSeen               | lastSent          | state      |
    ///          lan 1000000000 2006-06-03 18:02:32.255 0000-00-00 00:00:00.000 1
    ///          lan 2000000000 2005-04-13 14:14:52.000 0000-00-00 00:00:00.000 0
    ///          wan 3000000000 2002-12-10 18:08:35.766 0000-00-00 00:00:00.000 0
    ///          wan 4000000000 2006-06-05 03:02:21.167 0000-00-00 00:00:00.000 0
    ///          wan 5000000000 2006-06-05 03:04:21.529 0000-00-00 00:00:00.000 0
    /// </summary>
    public class ItemListToTable
    {
        private string description;
        /// <summary>
        /// Null until a header is set; once set, it also decides NumberOfCollumns.
        /// </summary>
        private ArrayList tableHeader;
        private ArrayList rows;
        /// <summary>
        /// One width per column, created by the first header or row; its length is the table's
        /// column count from then on.
        /// </summary>
        private int[] collumnMaxLengthList;

        /// <summary>
        /// Separator line that ToString rebuilds from the current widths.
        /// </summary>
        private string line;
        private bool drawTableLines;

        /// <summary>
        /// Returns the header size first, otherwise the length of the first row, otherwise 0.
        /// </summary>
        public int NumberOfCollumns
        {
            get
            {
                if (tableHeader != null) return tableHeader.Count;
                else
                {
                    if (rows != null) if (rows.Count > 0)
                        {
                            object[] o = (object[])rows[0];
                            return o.Length;
                        }

                    return 0;
                }
            }
        }

        public bool DrawTableLines
        {
            get
            {
                return drawTableLines;
            }
            set
            {
                this.drawTableLines = value;
            }
        }

        public string Description
        {
            get 
            {
                return description;
            }
            set 
            {
                this.description = value;
            }
        }

        public ItemListToTable()
        {
            this.description = "";

            this.tableHeader = null;
            this.drawTableLines = true;

            this.rows = new ArrayList();

            this.collumnMaxLengthList = null;
        }

        /// <summary>
        /// Only one header is allowed. It counts toward the column widths and must have the same
        /// column count as any rows already added, otherwise the width check throws.
        /// </summary>
        public void SetTableHeader(params string[] header)
        {
            if (this.tableHeader == null)
                this.tableHeader = new ArrayList(header);
            else
                throw new Exception("Table header can be add only once!");
            this.CalculateCollumnsMaxLength(header);
        }

        public void SetTableHeader(ArrayList header)
        {
            if (this.tableHeader == null)
                this.tableHeader = header;
            else
                throw new Exception("Table header can be add only once!");
            this.CalculateCollumnsMaxLength(header.ToArray());
        }

        public void AddEmptyRow()
        {
            // With no header and no rows this adds a zero-column row, which fixes the table at
            // zero columns.
            var row = new string[this.NumberOfCollumns];
            for (int i = 0; i < row.Length; i++)
                row[i] = "";
            this.AddRow(row);
        }

        public void AddRow(string line, char separator)
        {
            // Example: " a;b;c " with ';' becomes the three cells a, b and c. The cells stay
            // strings, so only a String sort works on them.
            line = line.Trim();
            string[] row = line.Split(new char[] { separator });
            this.AddRow(row);
        }

        public void AddRow(params object[] row)
        {
            // Nulls are replaced in the caller's array, so both the widths and the output show
            // NULL.
            for(int i=0; i < row.Length;i++)
                if (row[i] == null)
                    row[i] = "NULL";

            this.CalculateCollumnsMaxLength(row);
            this.rows.Add(row);
        }

        /// <summary>
        /// Widths are ToString lengths: for a header [id, name] and a row [7, bob], the widths
        /// become 2 and 4.
        /// </summary>
        private void CalculateCollumnsMaxLength(object[] row)
        {
            if (this.collumnMaxLengthList == null)
            {
                this.collumnMaxLengthList = new int[row.Length];
                for (int i = 0; i < row.Length; i++)
                    this.collumnMaxLengthList[i] = row[i].ToString().Length;
            }
            else
            {
                // Every header or row after the first must have the same number of cells.
                if (row.Length != this.collumnMaxLengthList.Length)
                    throw new Exception("Wrong number of collumns");
                for (int i = 0; i < row.Length; i++)
                {
                    if (this.collumnMaxLengthList[i] < row[i].ToString().Length)
                        this.collumnMaxLengthList[i] = row[i].ToString().Length;
                }
            }
        }

        /// <summary>
        /// Example: widths 2 and 4 give +--+----+ followed by a newline.
        /// </summary>
        private string CreateLine()
        {
            string s = "+";
            for (int i = 0; i < collumnMaxLengthList.Length; i++)
            {
                for (int j = 0; j < collumnMaxLengthList[i]; j++)
                    s = s + "-";
                s = s + "+";
            }
            return s + "\n";
        }

        public override string ToString()
        {
            string s = "";

            // atasm description-ul daca e nevoie
            if (description.CompareTo("") != 0)
                s += description + "\n\n";

            // With neither rows nor a header, only the description is returned, so CreateLine
            // never runs on a null width array.
            if (rows.Count == 0 && tableHeader == null)
                return s;

            if (drawTableLines)
                this.line = this.CreateLine();

            // formattam header-ul
            if (tableHeader != null)
            {
                // The framed header gets a line above it; the line below it comes from the row
                // block or the empty-table branch.
                if (drawTableLines)
                {
                    s += this.line;
                    s += "|";
                    for (int i = 0; i < tableHeader.Count; i++)
                        s = s + this.ParseField(tableHeader[i], this.collumnMaxLengthList[i]) + "|";
                    s += "\n";
                }
                else
                {
                    for (int i = 0; i < tableHeader.Count; i++)
                        s = s + this.ParseField(tableHeader[i], this.collumnMaxLengthList[i]) + " ";
                    s += "\n";
                }
            }

            // daca tabelul e gol formatarea se inchie aici
            if (rows.Count == 0)
            {
                if (drawTableLines)
                    s += this.line;
                return s;
            }

            // parcurgem lista
            if (drawTableLines)
            {
                this.line = this.CreateLine();
                s += this.line;
                foreach (object[] row in rows)
                {
                    s += "|";
                    for (int i = 0; i < row.Length; i++)
                        s = s + this.ParseField(row[i], this.collumnMaxLengthList[i]) + "|";
                    s += "\n";
                    s += this.line;
                }
            }
            else
            {
                // Each unframed cell is followed by one space, including the last cell in the row.
                foreach (object[] row in rows)
                {
                    for (int i = 0; i < row.Length; i++)
                        s = s + this.ParseField(row[i], this.collumnMaxLengthList[i]) + " ";
                    s += "\n";
                }
            }
            return s;
        }

        private string ParseField(object field, int cellSize)
        {
            // Numbers are right-aligned and everything else is left-aligned. Padding never trims,
            // so a value longer than its column overflows it.
            if (field is short || field is int || field is long || field is double || field is float)
                return field.ToString().PadLeft(cellSize);
            else if (field is DateTime)
            {
                // DateTime.MinValue prints as a blank cell; other dates use a fixed 24-hour
                // format.
                if ((DateTime)field == DateTime.MinValue)
                    return "".ToString().PadRight(cellSize);
                else
                    return ((DateTime)field).ToString("yyyy-MM-dd HH:mm:ss").PadRight(cellSize);
            }
            else
                return field.ToString().PadRight(cellSize);
        }

        public void SortAsc(TypeCode collumnType, int collumnNumber)
        {
            this.MySort(collumnType, collumnNumber);
        }

        /// <summary>
        /// Sorts ascending and then reverses the whole row list.
        /// </summary>
        public void SortDesc(TypeCode collumnType, int collumnNumber)
        {
            this.MySort(collumnType, collumnNumber);
            this.rows.Reverse();
        }

        /// <summary>
        /// Supports DateTime, Int32 and String columns; any other TypeCode throws. The header is
        /// not part of rows, so it stays on top.
        /// </summary>
        private void MySort(TypeCode collumnType, int collumnNumber)
        {
            IComparer comparare = null;
            // sorting by date
            if (collumnType == TypeCode.DateTime)
                comparare = new DateCompararer(collumnNumber);
            // sorting by number (int32) lastSeen)
            if (collumnType == TypeCode.Int32)
                comparare = new Int32Compararer(collumnNumber);
            // sorting by string
            if (collumnType == TypeCode.String)
                comparare = new StringCompararer(collumnNumber);

            if (comparare != null) rows.Sort(comparare);
            else throw new Exception("This system type sorting is not supported. Please implement it");
        }
    }

	#region DateCompararer
	/// <summary>
	/// Compares two rows by the DateTime in one column. A cell of another type, including a NULL
	/// placeholder string, throws InvalidCastException.
	/// </summary>
	internal class DateCompararer : IComparer  
	{
		private int collumnNumber;
		
		public 			DateCompararer(int collumnNumber)
		{
			this.collumnNumber = collumnNumber;
		}
		
		/// <summary>
		/// Only the constructor that takes a column is public, so each comparer is bound to a
		/// column.
		/// </summary>
		private			DateCompararer()
		{
		}

		#region IComparer Members
		public int Compare(object x, object y)
		{
			DateTime xx=(DateTime)(((object[])x)[this.collumnNumber]);
			DateTime yy=(DateTime)(((object[])y)[this.collumnNumber]);
			return xx.CompareTo(yy);		
		}
		#endregion
	}
	#endregion

	#region Int32Compararer
	/// <summary>
	/// Works like the date comparer, but for int cells; boxed long, short or double values fail the
	/// unboxing cast.
	/// </summary>
	internal class Int32Compararer : IComparer
	{
		private int collumnNumber;
		
		public 			Int32Compararer(int collumnNumber)
		{
			this.collumnNumber = collumnNumber;
		}
		
		private			Int32Compararer()
		{
		}

		#region IComparer Members
		public int Compare(object x, object y)
		{
			int xx=(int)(((object[])x)[this.collumnNumber]);
			int yy=(int)(((object[])y)[this.collumnNumber]);
			return xx.CompareTo(yy);		
		}
		#endregion
	}
	#endregion

	#region StringCompararer
	/// <summary>
	/// Uses string.CompareTo, which compares using the current culture; cells that are not strings
	/// fail the cast.
	/// </summary>
	internal class StringCompararer : IComparer
	{
		private int collumnNumber;
		
		public 			StringCompararer(int collumnNumber)
		{
			this.collumnNumber = collumnNumber;
		}
		
		private			StringCompararer()
		{
		}

		#region IComparer Members
		public int Compare(object x, object y)
		{
			string xx=(string)(((object[])x)[this.collumnNumber]);
			string yy=(string)(((object[])y)[this.collumnNumber]);
			return xx.CompareTo(yy);		
		}
		#endregion
	}
	#endregion
}
