// Stand-in of Android.Database: the cursor a content query returns.
using System;
using System.Collections.Generic;

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        bool MoveToFirst();
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<string[]> rows = new List<string[]>();
        int pos = -1;
        public MatrixCursor(string[] columnNames) { columns = columnNames; }
        public MatrixCursor AddRow(params string[] values) { rows.Add(values); return this; }
        public bool MoveToFirst() { pos = 0; return rows.Count > 0; }
        public int GetColumnIndexOrThrow(string columnName)
        {
            int i = Array.IndexOf(columns, columnName);
            return i >= 0 ? i : throw new ArgumentException("column '" + columnName + "' does not exist");
        }
        /// <summary>
        /// Past the rows this throws .NET's IndexOutOfRangeException, where Android's MatrixCursor
        /// throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) =>
            pos >= 0 && pos < rows.Count ? rows[pos][columnIndex] : throw new IndexOutOfRangeException("Index " + pos + " requested, with a size of " + rows.Count);
    }
}

namespace Android.Database.Sqlite
{
    public class SQLiteException : Java.Lang.Exception { }
}
