using System.Data;

namespace Utilities
{
	/// <summary>
	/// Row, table and DataSet helpers shared by the writers.
	/// </summary>
	public static class TableOperations
	{
		public static void AddValueToDataRow(ref DataRow drRow, string strColumnName, string strValue)
		{
			drRow[strColumnName] = strValue;
		}

		/// <summary>
		/// Copies the values of the given columns from one row to another.
		/// </summary>
		public static void createRowClone(DataRow drFrom, DataRow drTo, DataColumnCollection columns)
		{
			foreach (DataColumn column in columns)
				drTo[column.ColumnName] = drFrom[column.ColumnName];
		}

		/// <summary>
		/// Gives a new table, under the same name, with the distinct rows over the given columns.
		/// </summary>
		public static DataTable SelectDistinct(DataTable dtSource, DataColumnCollection columns)
		{
			string[] strArrColumnNames = new string[columns.Count];
			for (int i = 0; i < columns.Count; i++)
				strArrColumnNames[i] = columns[i].ColumnName;
			return new DataView(dtSource).ToTable(dtSource.TableName, true, strArrColumnNames);
		}

		/// <summary>
		/// Gives a copy of the first DataSet with the tables, rows and relations of the second
		/// merged in.
		/// </summary>
		public static DataSet MergeDataSet(DataSet dsFirst, DataSet dsSecond, bool bPreserveChanges)
		{
			DataSet dsMerged = dsFirst.Copy();
			dsMerged.Merge(dsSecond, bPreserveChanges, MissingSchemaAction.Add);
			return dsMerged;
		}
	}
}
