namespace SelleRen.SmartImport
{
    /// <summary>
    /// Source that the smart import reads its tables from.
    /// </summary>
    public enum TypeImportFile
    {
        Word,
        Excel,
        DataSet,
        DataTable,
        Text,
        Clipboard,
    }
}
