using System.Threading.Tasks;
using PelvizaBaseControls.MessageBox;

namespace PelvizaBaseControls;

/// <summary>
/// Messages shown by several parts of the program.
/// </summary>
public static class BaseMessages
{
    /// <summary>
    /// Asks whether to power the device off; true when the user answers Yes.
    /// </summary>
    public static Task<bool> ShowMessageShutdownAsync() =>
        MessageBoxWindow.ShowQuestion("Выключить прибор?", "Выключение");

    /// <summary>
    /// Tells the user that the file could not be imported.
    /// </summary>
    public static Task ShowErrorImport() =>
        MessageBoxWindow.ShowError("Не удалось импортировать данные из файла.");

    /// <summary>
    /// Tells the user that the data could not be exported to the file.
    /// </summary>
    public static Task ShowErrorExport() =>
        MessageBoxWindow.ShowError("Не удалось экспортировать данные в файл.");
}
