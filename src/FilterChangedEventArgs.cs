/*
 * Holds the result of a filter pass over a DataTable: the table, caller-supplied included and
 * excluded row counts, and a total read from the table.
 */
using System.Data;

namespace DSWatch
{
  public class FilterChangedEventArgs
  {
    private DataTable _table;
    private int _rowsIncluded;
    private int _rowsExcluded;
    private int _rowsTotal;

    public FilterChangedEventArgs(DataTable table, int rowsIncluded, int rowsExcluded)
    {
      _table = table;
      _rowsIncluded = rowsIncluded;
      _rowsExcluded = rowsExcluded;
      // The total is read once here, so later row changes don't update it; a null table throws at
      // this point.
      _rowsTotal = table.Rows.Count;
    }

    public DataTable Table
    {
      get { return _table; }
    }

    public int RowsIncluded
    {
      get { return _rowsIncluded; }
    }

    public int RowsExcluded
    {
      get { return _rowsExcluded; }
    }

    public int RowsTotal
    {
      get { return _rowsTotal; }
    }
  }
}
