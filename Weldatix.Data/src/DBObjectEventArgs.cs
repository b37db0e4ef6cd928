/*
 * Passes a DBObject, with an optional string, to event handlers. It also walks a DBCollection: the
 * constructor runs one query that reads every matching id in the requested order. MoveNext then
 * loads each object on demand through FindByID.
 */
using System;
using System.Data;
using System.Collections;

namespace Weldatix.Data
{
	public class DBObjectEventArgs:EventArgs {
		private DBObject obj;
		private string param;
		public DBObject Obj{
			get { return this.obj;}
		}
		public string Param {
			get { return this.param; }
		}
		public DBObjectEventArgs(DBObject obj) {
			this.obj=obj;
		}
		public DBObjectEventArgs(DBObject obj,string param) {
			this.obj=obj;
			this.param=param;
		}
	}

	
	
	[Serializable]
	public class DBCollectionEnumerator:IEnumerator
	{
		private DBCollection coll;
		private ArrayList idList;
		private int idx;
		private DBObject obj;

		public object Current {
			get { return this.obj; }
		}

		/// <summary>
		/// The ids are read once, here, so the enumeration sees only rows that existed at
		/// construction. Reset does not query again.
		/// </summary>
		internal DBCollectionEnumerator(DBCollection coll) {
			this.coll=coll;
			idList=new ArrayList();
			string thisparent="";
			// The leading space separates the clause from the table name or the where text. For
			// example, FieldDBOrderBy {"a","b desc"} yields "  order by a,b desc".
			string orderby=" ";
			if ( coll.FieldDBFKKey != null ) {
				thisparent=coll.GetWhere(coll.FieldDBFKKey);
			}
			if ( coll.FieldDBOrderBy != null ) {
				for (int i=0;i<coll.FieldDBOrderBy.Length;i++) {
					if ( i==0 ) orderby+=" order by ";
					else orderby+=",";
					orderby+=coll.FieldDBOrderBy[i];
				}
			}
			
			IDataReader reader=null;
			try {
				if ( thisparent.Length == 0 )
					reader=coll.DB.ExecuteReader("select id from "+coll.TableName+orderby);
				else
					reader=coll.DB.ExecuteReader("select id from "+coll.TableName+" where "+thisparent+orderby);

				while ( reader.Read() ) {
					idList.Add(reader.GetInt32(0));
				}
			} finally {
				coll.DB.CloseReader(reader);
			}

			// Starting at -1 makes the first MoveNext load index 0. Current stays null until then.
			this.idx=-1;
			this.obj=null;
		}

		public bool MoveNext() {
			this.idx++;
			if ( idx < idList.Count ) 
				this.obj = coll.FindByID((int)idList[idx]);

			return idx < idList.Count;
		}
		/// <summary>
		/// Only the position is rewound. Current keeps the last loaded object until the next
		/// MoveNext.
		/// </summary>
		public void Reset() {
			this.idx=-1;
		}
	}
}
