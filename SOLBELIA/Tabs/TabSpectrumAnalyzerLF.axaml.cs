using Avalonia.Controls;
using GarlaRel;
using ParnasAdcDac;
using SOLBELIA.ViewModels;
using System.ComponentModel;

namespace SOLBELIA.Tabs;

/// <summary>
/// Низкочастотный анализатор спектра: живой спектр выбранного преобразователя, маркеры и шкалы.
/// </summary>
public partial class TabSpectrumAnalyzerLF : UserControl
{
    ManagerAdcDac? managerAdcDac;
    /// <summary>
    /// Follows the selected converter; its spectra are drawn.
    /// </summary>
    readonly SpectrumFollower follower;
    /// <summary>
    /// Frequency extent of the last spectrum drawn.
    /// </summary>
    (double First, double Last) extent;

    public TabSpectrumAnalyzerLF()
    {
        InitializeComponent();
        follower = new SpectrumFollower(ShowSpectrum);
        DataContextChanged += (s, a) =>
        {
            if (managerAdcDac != null) managerAdcDac.PropertyChanged -= ManagerAdcDacPropertyChanged;
            managerAdcDac = (DataContext as MainViewModel)?.ManagerAdcDac;
            if (managerAdcDac != null) managerAdcDac.PropertyChanged += ManagerAdcDacPropertyChanged;
            follower.Source = managerAdcDac?.Selected;
        };
    }

    /// <summary>
    /// Спектр на графике.
    /// </summary>
    public ChartSpectrumView Chart => chart;

    void ManagerAdcDacPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ManagerAdcDac.Selected)) follower.Source = managerAdcDac?.Selected;
    }

    void ShowSpectrum(SpectrumEventArgs e)
    {
        if (e.Values.Length > 0) LiveSpectrum.ShowSpectrum(chart, e, ref extent, scaleAxisX);
    }
}
