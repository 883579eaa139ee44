using Avalonia.Controls;
using GarlaRel;

namespace SOLBELIA.Tabs;

/// <summary>
/// Вкладка исследований НЧ-ПЭМИН (DataContext = MainViewModel).
/// </summary>
public partial class TabResearchALfPemin : UserControl
{
    public TabResearchALfPemin()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Живой спектр метода.
    /// </summary>
    public ChartSpectrumView Chart => chart;
}
