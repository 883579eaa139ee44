/*
 * Headless Avalonia tests of the spectrum and results chart controls, their marker view models and
 * the X-axis scale model. Most tests build a ChartSpectrumView through ShowSpectrum, set Data and
 * markers, then read back positions, values and ranges that the chart derives from the samples.
 * Because Period is 1 and OffsetX is 0, an X position equals a sample index, which is what makes
 * the expected numbers below hold. Each test that shows a window closes it at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Eremex.AvaloniaUI.Charts;
using Xunit;

namespace GarlaRel.Tests;

public class ChartTests
{
    /// <summary>
    /// Shows the chart in a window and runs the queued dispatcher jobs, so layout and bindings are
    /// done before the caller asserts anything.
    /// </summary>
    private static ChartSpectrumView ShowSpectrum(double left, double right, out Window window)
    {
        ChartSpectrumView chart = new() { Period = 1, OffsetX = 0, LeftRange = left, RightRange = right };
        window = new Window { Content = chart, Width = 800, Height = 500 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return chart;
    }

    [AvaloniaFact]
    public void Markers_ReadTheData_DeltaAndNoiseAndMaximumTracking()
    {
        ChartSpectrumView chart = ShowSpectrum(0, 9, out Window window);
        // The panel is handed the chart's own Markers collection, so commands on the panel act on
        // the markers the chart updates.
        MarkersSpectrum panel = new() { Markers = chart.Markers };
        double[] data = [1, 2, 3, 9, 4, 5, 12, 6, 7, 8];

        panel.AddMarkerCommand.Execute(null);
        MarkerSpectrumViewModel first = panel.SelectedMarker;
        // 3.2 lies between samples; once data arrives the marker is expected to settle on sample
        // 3, where the value is 9.
        first.Position = 3.2;
        panel.AddDeltaMarkerCommand.Execute(null);
        MarkerSpectrumViewModel delta = panel.SelectedMarker;
        delta.Position = 8;
        panel.AddMarkerCommand.Execute(null);
        MarkerSpectrumViewModel tracking = panel.SelectedMarker;
        tracking.IsTrackingMaximum = true;
        // Data is set after all three markers exist, so each marker must be recomputed when the
        // data arrives.
        chart.Data = data.ToList();

        Assert.Equal(3, first.Position);
        Assert.Equal(9, first.ValueDouble);
        // The delta marker is numbered 2 and refers to marker 1. Its value is data[8] − data[3] =
        // 7 − 9 = −2, and its frequency is 8 − 3 = 5.
        Assert.Equal("2 (Δ1)", delta.Title);
        Assert.Equal(7 - 9, delta.ValueDouble);
        Assert.Equal(5, delta.Frequency);
        // The tracking marker moves to index 6, the largest sample (12).
        Assert.Equal(6, tracking.Position);
        Assert.Equal(12, tracking.ValueDouble);
        // Peaks left and right of the first marker.
        first.SetMaxRight();
        // From index 3 the largest value to the right is 12, at index 6.
        Assert.Equal(6, first.Position);

        // GetValueNoiseMarker is static, so it is saved and restored in finally to keep other
        // tests on the original function.
        Func<ChartSpectrumView.NoiseMarkerArgs, double> saved = ChartSpectrumView.GetValueNoiseMarker;
        // The replacement encodes its arguments in the result: frequency 4 and span 9 (range 0..9)
        // give 4·10 + 9 = 49.
        ChartSpectrumView.GetValueNoiseMarker = a => a.Frequency * 10 + a.Span;
        try
        {
            first.Position = 4;
            first.IsNormal = false;
            chart.UpdateMarker(first);
            Assert.Equal(4 * 10 + 9, first.ValueDouble);
        }
        finally
        {
            ChartSpectrumView.GetValueNoiseMarker = saved;
        }

        panel.SelectedMarker = delta;
        panel.RemoveMarkerCommand.Execute(null);
        // Removing the delta marker leaves the first marker and the tracking marker.
        Assert.Equal(2, chart.Markers.Count);
        window.Close();
    }

    [AvaloniaFact]
    public void AutoScaleY_FollowsTheSamplesInsideTheXRange()
    {
        // Range 2..5 over samples i·10 puts 20..50 inside it. The expected 53 and 17 add a 3-unit
        // margin (10 % of the 30 span) above and below. The maximum (50) is at 5, and the centre
        // is (2 + 5) / 2 = 3.5.
        ChartSpectrumView chart = ShowSpectrum(2, 5, out Window window);
        chart.Data = Enumerable.Range(0, 10).Select(i => i * 10.0).ToList();

        Assert.Equal(53, chart.TopRange, 9);
        Assert.Equal(17, chart.BottomRange, 9);
        Assert.Equal(5, chart.MaxPosition);
        Assert.Equal(3.5, chart.CenterPosition);
        window.Close();
    }

    [AvaloniaFact]
    public void ChartSpectrum_AutoScaleYAndStaticMarker()
    {
        // ChartSpectrum is tested without running dispatcher jobs, so its autoscale must take
        // effect as soon as Data is set.
        ChartSpectrum chart = new() { Period = 1, OffsetX = 0, LeftRange = 2, RightRange = 5 };
        Window window = new() { Content = chart, Width = 800, Height = 500 };
        window.Show();
        chart.Data = Enumerable.Range(0, 10).Select(i => i * 10.0).ToList();
        Assert.Equal((53.0, 17.0), (Math.Round(chart.TopRange, 9), Math.Round(chart.BottomRange, 9)));

        MarkerSpectrumViewModel fixedMarker = chart.AddStaticMarker(4);
        MarkerSpectrumViewModel normal = new("1", 0);
        chart.Markers.Add(normal);
        normal.Position = 3;
        // A static marker added and removed at once must not move the normal or the fixed marker.
        chart.Markers.Remove(chart.AddStaticMarker(2));
        Assert.Equal((3.0, 4.0), (normal.Position, fixedMarker.Position));
        window.Close();
    }

    [AvaloniaFact]
    public void StaticMarker_KeepsItsPosition_AndRemovalsMoveNoMarker()
    {
        ChartSpectrumView chart = ShowSpectrum(0, 9, out Window window);
        chart.Data = Enumerable.Range(0, 10).Select(i => (double)i).ToList();
        MarkerSpectrumViewModel fixedMarker = chart.AddStaticMarker(7);
        MarkerSpectrumViewModel normal = new("1", 0);
        chart.Markers.Add(normal);
        // A normal marker added with position 0 is expected to start at the centre of 0..9.
        Assert.Equal(4.5, normal.Position);
        normal.Position = 3;
        chart.Markers.Remove(chart.AddStaticMarker(2));
        Assert.Equal((3.0, 7.0), (normal.Position, fixedMarker.Position));
        window.Close();
    }

    [AvaloniaFact]
    public void MarkerPanels_WithoutBinding_KeepTheirOwnMarkers()
    {
        // Two unbound panels must not share one default collection: adding to the first leaves the
        // second empty.
        MarkersSpectrum first = new(), second = new();
        first.AddMarkerCommand.Execute(null);
        Assert.Single(first.Markers);
        Assert.Empty(second.Markers);
    }

    [AvaloniaFact]
    public void ChartSpectrumView_Discarded_IsCollected()
    {
        // The chart is created in a non-inlined method so no local in this frame keeps it alive.
        // Collecting twice around the finalizers also frees objects released by finalizers, so
        // IsAlive is false only if nothing else holds the chart.
        WeakReference chart = CreateAndDiscard();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Assert.False(chart.IsAlive);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference CreateAndDiscard() => new(new ChartSpectrumView());

    [AvaloniaFact]
    public void SpanStrip_GivenByPositionAndSpan_IsVisibleOnTheAxis()
    {
        ChartSpectrumView chart = ShowSpectrum(0, 200, out Window window);
        // A span marker at 100 with span 20 must become a strip from 90 to 110 with a
        // non-transparent colour.
        chart.SpanMarkers.Add(new SpanMarkerSpectrumViewModel(100, 20));
        Dispatcher.UIThread.RunJobs();

        Strip strip = Assert.Single(chart.FindControl<CartesianChart>("cartesianChart")!.AxesX[0].Strips);
        Assert.Equal((90.0, 110.0), (strip.AxisValue1, strip.AxisValue2));
        Assert.NotEqual(0, strip.Color.A);
        window.Close();
    }

    [AvaloniaFact]
    public void ScaleAxisX_KeepsCentreSpanAndEdgesTogetherWithinLimits()
    {
        ScaleAxisX axis = new() { Minimum = 0, Maximum = 100 };
        axis.LeftRange = 30;
        axis.RightRange = 70;
        // Edges 30 and 70 give span 70 − 30 = 40 and centre 50.
        Assert.Equal((40.0, 50.0), (axis.Span, axis.Central));

        // With span 40, centre 10 would need a left edge of −10. The left edge stops at Minimum 0,
        // and the span shrinks to 20 around the centre.
        axis.Central = 10;
        Assert.Equal((0.0, 20.0, 20.0), (axis.LeftRange, axis.Span, axis.RightRange));

        // Span 60 from the left edge at 0 gives right edge 60, and the centre moves to 30.
        axis.Span = 60;
        Assert.Equal((0.0, 30.0, 60.0), (axis.LeftRange, axis.Central, axis.RightRange));

        axis.SetFullSpanCommand.Execute(null);
        Assert.Equal((0.0, 100.0, 100.0, 50.0), (axis.LeftRange, axis.RightRange, axis.Span, axis.Central));

        // A centre below Minimum drives both edges, the span and the centre to 0.
        axis.Central = -10;
        Assert.Equal((0.0, 0.0, 0.0, 0.0), (axis.LeftRange, axis.RightRange, axis.Span, axis.Central));
    }

    [AvaloniaFact]
    public void ChartResults_SeriesOnBothAxes_LegendAndMarker()
    {
        ChartResults chart = new();
        Window window = new() { Content = chart, Width = 800, Height = 500 };
        window.Show();
        SeriesResultsViewModel left = chart.AddSignalResults("Сигнал", TypeVerticalAxis.Left);
        SeriesResultsViewModel right = chart.AddSignalResults("Шум", TypeVerticalAxis.Right);
        // A fresh ChartResults must start with no results, so result lists are not shared between
        // instances.
        Assert.Empty(new ChartResults().Results);
        left.SetData([(1, 10), (2, 20)]);
        right.Add(1.0, 0.5);
        chart.PositionMarker = 1.5;
        Dispatcher.UIThread.RunJobs();

        CartesianChart cartesian = chart.FindControl<CartesianChart>("cartesianChart")!;
        Assert.Equal(2, cartesian.Series.Count);
        Assert.Equal(["Left", "Right"], cartesian.Series.Cast<CartesianSeries>().Select(s => s.AxisYKey).ToArray());
        Assert.Equal(2, left.Count);
        // The right-axis legend lists only the one series placed on the right axis.
        Assert.Single((IEnumerable<SeriesResultsViewModel>)chart.FindControl<SetIsVisibleSignalsResult>("itemsControlSignalRight")!.ItemsSource!);
        Assert.Equal(1.5, chart.FindControl<ConstantLine>("constantLine")!.AxisValue);
        window.Close();
    }
}
