using System;
using System.Data;
using System.IO;
using Eremex.AvaloniaUI.Controls;

namespace SelleRen.CommonFile;

public static class CommonFileTools
{
    /// Формат файла для сохранения
    public const string EXTENSION = "opdb";

    /// Имя набора данных в файле
    public const string DATA_SET_NAME = "DataPelviza";

    /// Имя таблицы дополнительных данных
    public const string DATA_TABLE_INFO_NAME = "Info";

    /// Имя таблицы данных
    public const string DATA_TABLE_DATA_NAME = "Data";

    /// Тег типа для файла данных
    public const string TAG_TYPE_SELLEREN = "Type";

    /// Загрузка набора данных
    public static DataSet LoadDataSet(FileStream fileStream)
    {
        var dataSet = new DataSet();
        // Rewinds so the whole file is read even after earlier reads. This is outside the try, so
        // a non-seekable stream throws to the caller.
        fileStream.Position = 0;
        try
        {
            dataSet.ReadXml(fileStream);
        }
        catch
        {
            // Any XML read failure returns null instead of throwing, so callers must check for
            // null.
            return null;
        }

        return dataSet;
    }

    /// Вывод сообщения об ошибке
    private static void ShowError(string message)
    {
        MxMessageBox.Show(null, message, "Ошибка", MessageBoxButtons.Ok,
            MessageBoxIcon.Error);
    }

    /// Вывод сообщения об ошибке: данные в файле не подходят, неправильные данные
    public static void ShowErrorData()
    {
        ShowError("Данные в файле не подходят для текущего метода!");
    }
}
