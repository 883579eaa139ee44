using Avalonia.Controls;
using GarlaRel;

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

    /// <summary>
    /// Живой спектр метода.
    /// </summary>
    public ChartSpectrumView Chart => chart;
}
