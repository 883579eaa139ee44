using Avalonia.Controls;

namespace SOLBELIA;

/// <summary>
/// Страница настроек: заголовок в списке и её представление.
/// </summary>
public class SettingsViewModel
{
    /// <summary>
    /// Заголовок страницы.
    /// </summary>
    public string Header { get; set; } = "";

    /// <summary>
    /// Представление страницы.
    /// </summary>
    public Control View { get; set; }
}
