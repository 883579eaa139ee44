/*
 * Carries a clicked cell's field name, value, and row and column indexes, stored unchanged from
 * the constructor arguments.
 */
namespace SelleRen;

public class CellClickArgs
{
    public string FieldName;
    public object CellValue;
    public int IndexRow;
    public int IndexColumn;
    
    public CellClickArgs(string fieldName, object cellValue, int indexRow, int indexColumn)
    {
        FieldName = fieldName;
        CellValue = cellValue;
        IndexRow = indexRow;
        IndexColumn = indexColumn;
    }
}
