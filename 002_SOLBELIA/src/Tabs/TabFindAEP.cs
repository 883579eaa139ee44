using Avalonia.Controls;

namespace SOLBELIA.Tabs;

/// <summary>
/// Вкладка поиска АЭП (DataContext = MainViewModel).
/// </summary>
public partial class TabFindAEP : UserControl
{
}
