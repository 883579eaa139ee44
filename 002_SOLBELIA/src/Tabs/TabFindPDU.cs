using Avalonia.Controls;

namespace SOLBELIA.Tabs;

/// <summary>
/// Вкладка поиска ПДУ (DataContext = MainViewModel).
/// </summary>
public partial class TabFindPDU : UserControl
{
}
