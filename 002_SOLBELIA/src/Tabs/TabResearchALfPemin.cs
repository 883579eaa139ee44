using Avalonia.Controls;

namespace SOLBELIA.Tabs;

/// <summary>
/// Вкладка исследований НЧ-ПЭМИН (DataContext = MainViewModel).
/// </summary>
public partial class TabResearchALfPemin : UserControl
{
}
