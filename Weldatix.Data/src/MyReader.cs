/*
 * Presents the first table of an already filled DataSet as an IDataReader. Callers of
 * DBase.ExecuteReader can loop with Read while all rows are in memory and no connection stays
 * open. Read and NextResult both advance one row. The typed getters convert the current row's
 * value with Convert.
 */
using System;
using System.Data;

namespace Weldatix.Data
{
	internal class MyReader:IDataReader
	{
		private DataTable dt;
		private DataRow row;
		/// <summary>
		/// Starts before the first row. Getters called before the first successful Read have no
		/// current row.
		/// </summary>
		private int idx=-1;
		/// <summary>
		/// The DataSet must contain at least one table, or this indexing throws.
		/// </summary>
		public MyReader(DataSet ds) {
			dt=ds.Tables[0];
		}
		/// <summary>
		/// Returns the number of rows read into the table, not a count of rows affected by a
		/// command.
		/// </summary>
		public int RecordsAffected {
			get {
				return dt.Rows.Count;
			}
		}

		public bool IsClosed {
			get {
				return false;
			}
		}

		public bool NextResult() {
			idx++;
			if ( idx < dt.Rows.Count ) {
				row=dt.Rows[idx];
				return true;
			}
			else
				return false;
		}

		public void Close() {
		}

		public bool Read() {
			idx++;
			if ( idx < dt.Rows.Count ) {
				row=dt.Rows[idx];
				return true;
			}
			else
				return false;
		}

		public int Depth {
			get {
				return 0;
			}
		}

		public DataTable GetSchemaTable() {
			return null;
		}

		public void Dispose() {
		}

		public int GetInt32(int i) {
			return Convert.ToInt32(row[i]);
		}

		public object this [ string name ] {
			get {
				return row[name];
			}
		}

		object IDataRecord.this [ int i ] {
			get {
				return row[i];
			}
		}

		public object GetValue(int i) {
			return row[i];
		}

		public bool IsDBNull(int i) {
			return row.IsNull(i);
		}

		public long GetBytes(int i,long fieldOffset,byte[] buffer,int bufferoffset,int length) {
			return 0;
		}

		public byte GetByte(int i) {
			return Convert.ToByte(row[i]);
		}

		public Type GetFieldType(int i) {
			return dt.Columns[i].DataType;
		}

		public decimal GetDecimal(int i) {
			return Convert.ToDecimal(row[i]);
		}

		/// <summary>
		/// Copies only when the array length equals the column count. Any other length copies
		/// nothing and returns 0.
		/// </summary>
		public int GetValues(object[] values) {
			object[] o=row.ItemArray;
			if ( values.Length == o.Length ) {
				for (int i=0;i<values.Length;i++)
					values[i]=o[i];
				return values.Length;
			} else
				return 0;
		}

		public string GetName(int i) {
			return dt.Columns[i].ColumnName;
		}

		public int FieldCount {
			get {
				return dt.Columns.Count;
			}
		}

		public long GetInt64(int i) {
			return Convert.ToInt64(row[i]);
		}

		public double GetDouble(int i) {
			return Convert.ToDouble(row[i]);
		}

		public bool GetBoolean(int i) {
			return Convert.ToBoolean(row[i]);
		}

		public Guid GetGuid(int i) {
			return new Guid();
		}

		public DateTime GetDateTime(int i) {
			return Convert.ToDateTime(row[i]);
		}

		/// <summary>
		/// Uses an exact, case-sensitive name compare and returns -1 when no column matches.
		/// </summary>
		public int GetOrdinal(string name) {
			for (int i=0;i<dt.Columns.Count;i++)
				if ( dt.Columns[i].ColumnName == name )
					return i;
			return -1;
		}

		public string GetDataTypeName(int i) {
			return dt.Columns[i].DataType.ToString();
		}

		/// <summary>
		/// Reads through idx, which points to the same row held in row.
		/// </summary>
		public float GetFloat(int i) {
			return Convert.ToSingle(dt.Rows[idx][i]);
		}

		public IDataReader GetData(int i) {
			return this;
		}

		public long GetChars(int i,long fieldoffset,char[] buffer,int bufferoffset,int length) {
			return 0;
		}

		public string GetString(int i) {
			return Convert.ToString(dt.Rows[idx][i]);
		}

		public char GetChar(int i) {
			return Convert.ToChar(dt.Rows[idx][i]);
		}

		public Int16 GetInt16(int i) {
			return Convert.ToInt16(dt.Rows[idx][i]);
		}


	}
}
