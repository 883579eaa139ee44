using Avalonia.Controls;
using GarlaRel;

namespace SOLBELIA.Tabs;

/// <summary>
/// Вкладка поиска АЭП (DataContext = MainViewModel).
/// </summary>
public partial class TabFindAEP : UserControl
{
    public TabFindAEP()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Живой спектр метода.
    /// </summary>
    public ChartSpectrumView Chart => chart;
}
