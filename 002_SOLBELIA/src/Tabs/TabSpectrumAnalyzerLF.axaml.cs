using Avalonia.Controls;
using Avalonia.Threading;
using GarlaRel;
using ParnasAdcDac;
using SOLBELIA.ViewModels;
using System;
using System.ComponentModel;

namespace SOLBELIA.Tabs;

/// <summary>
/// Низкочастотный анализатор спектра: живой спектр выбранного преобразователя, маркеры и шкалы.
/// </summary>
public partial class TabSpectrumAnalyzerLF : UserControl
{
    ManagerAdcDac? managerAdcDac;
    AdcDacBase? adcDac;
    /// <summary>
    /// The spectrum waiting to be drawn; one UI post at a time.
    /// </summary>
    SpectrumEventArgs? pending;

    public TabSpectrumAnalyzerLF()
    {
        InitializeComponent();
        DataContextChanged += (s, a) =>
        {
            if (managerAdcDac != null) managerAdcDac.PropertyChanged -= ManagerAdcDacPropertyChanged;
            managerAdcDac = (DataContext as MainViewModel)?.ManagerAdcDac;
            if (managerAdcDac != null) managerAdcDac.PropertyChanged += ManagerAdcDacPropertyChanged;
            SetAdcDac(managerAdcDac?.Selected);
        };
    }

    /// <summary>
    /// Спектр на графике.
    /// </summary>
    public ChartSpectrumView Chart => chart;

    void ManagerAdcDacPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ManagerAdcDac.Selected)) SetAdcDac(managerAdcDac?.Selected);
    }

    void SetAdcDac(AdcDacBase? value)
    {
        if (adcDac != null) adcDac.SpectrumReceived -= AdcDacSpectrumReceived;
        adcDac = value;
        if (adcDac != null) adcDac.SpectrumReceived += AdcDacSpectrumReceived;
    }

    /// <summary>
    /// Raised on the reading thread: only the newest spectrum is drawn.
    /// </summary>
    void AdcDacSpectrumReceived(object? sender, SpectrumEventArgs e)
    {
        if (System.Threading.Interlocked.Exchange(ref pending, e) == null)
        {
            Dispatcher.UIThread.Post(() => ShowSpectrum(System.Threading.Interlocked.Exchange(ref pending, null)));
        }
    }

    void ShowSpectrum(SpectrumEventArgs? e)
    {
        if (e == null || e.Values.Length == 0) return;
        chart.Period = e.BinWidth;
        chart.OffsetX = e.StartFrequency;
        chart.UnitMeasureAxisY = e.Unit;
        chart.MarkersUnits = e.Unit.Name;
        double last = e.StartFrequency + (e.Values.Length - 1) * e.BinWidth;
        // A new frequency extent (other sample rate or resolution) shows the whole spectrum.
        if (scaleAxisX.Minimum != e.StartFrequency || scaleAxisX.Maximum != last)
        {
            scaleAxisX.Minimum = e.StartFrequency;
            scaleAxisX.Maximum = last;
            chart.LeftRange = e.StartFrequency;
            chart.RightRange = last;
        }
        chart.SetData(e.Values);
    }
}
