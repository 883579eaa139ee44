using Avalonia.Controls;
using GarlaRel;

namespace SOLBELIA.Tabs;

/// <summary>
/// Вкладка поиска ПДУ (DataContext = MainViewModel).
/// </summary>
public partial class TabFindPDU : UserControl
{
    public TabFindPDU()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Живой спектр метода.
    /// </summary>
    public ChartSpectrumView Chart => chart;
}
