namespace SelleRen;

/// <summary>
/// Kind of a table column: how its values are read on import and edited in the grid.
/// </summary>
public enum TypeCustomColumn
{
    /// <summary>
    /// Numeric values: imported cells are parsed as numbers.
    /// </summary>
    Double,
    /// <summary>
    /// A value chosen from the column's list of objects (combo box editor).
    /// </summary>
    ListObject,
}
