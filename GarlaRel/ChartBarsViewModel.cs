/*
 * Holds a bar chart's observable display settings and replaces its points from paired argument and
 * value arrays.
 */
using System.Collections.Generic;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Eremex.AvaloniaUI.Charts;

namespace GarlaRel;

public partial class ChartBarsViewModel : ObservableObject
{
    [ObservableProperty] private SortedNumericDataAdapter _dataAdapter = new();
    [ObservableProperty] private Color _color = Colors.SteelBlue;
    [ObservableProperty] private double _logarithmicBase = 2;
    [ObservableProperty] private string _unitMeasureAxisY = "";
    [ObservableProperty] private string _labelAxisY = "";
    [ObservableProperty] private string _seriesName = "";

    public void SetData(double[] freqs, double[] values)
    {
        List<(double Argument, double Value)> list = new();
        // Pairing stops at the shorter array, so extra entries are dropped; 5 freqs and 3 values
        // give 3 points.
        for (int i = 0; i < freqs.Length && i < values.Length; i++)
            list.Add((freqs[i], values[i]));
        // Clearing first makes each call replace the earlier points instead of appending to them.
        DataAdapter.Clear();
        DataAdapter.AddRange(list);
    }
}
