using Avalonia.Controls;

namespace SOLBELIA.Tabs;

/// <summary>
/// Вкладка исследований АЭП (DataContext = MainViewModel).
/// </summary>
public partial class TabResearchAEP : UserControl
{
    public TabResearchAEP()
    {
        InitializeComponent();
    }
}
