using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.LogicalTree;
using Eremex.AvaloniaUI.Charts;
using GarlaRel;
using ParnasAdcDac;
using PelvizaBaseControls;
using SOLBELIA.ViewModels;
using SOLBELIA.Views;
using Xunit;

namespace SOLBELIA.Tests;

public class NoiseMeterTests
{
    /// <summary>Runs the UI queue until the condition holds (10 s at most).</summary>
    static async Task WaitFor(Func<bool> condition)
    {
        // 1000 rounds with a 10 ms delay give the 10 s bound. RunJobs runs before each check so
        // that queued UI updates reach the chart.
        for (int i = 0; i < 1000; i++)
        {
            Dispatcher.UIThread.RunJobs();
            if (condition()) return;
            await Task.Delay(10);
        }
        throw new TimeoutException();
    }

    /// <summary>Level of the band with this centre on the chart, dB.</summary>
    static double Level(ChartBars chart, double centre)
    {
        ISeriesDataAdapter data = chart.DataAdapter;
        // Bands are matched by exact double equality, so the centre must be the value the chart
        // holds, such as 31.5.
        for (int i = 0; i < data.ItemCount; i++)
            if (data.GetNumericalValue(i, SeriesDataMemberType.Argument) == centre)
                return data.GetNumericalValue(i, SeriesDataMemberType.Value);
        throw new InvalidOperationException("no band " + centre);
    }

    [AvaloniaFact]
    public async Task Meter_tab_reads_a_tone_in_octave_bands_for_microphone_and_vibration_sensor()
    {
        MainViewModel viewModel = new MainViewModel();
        // The demo variant: the method view models stay null, and the lock must still hold.
        viewModel.SetMethodsInLicense(TypeSolbeLia.SolbeLia_IS, Enum.GetValues<TypeMethodLF>());
        viewModel.ManagerAdcDac.DeviceInit<Ni4461>(false);
        Window window = new Window { Content = new MainView(), DataContext = viewModel, Width = 1400, Height = 900 };
        window.Show();
        ChartBars chart = window.GetLogicalDescendants().OfType<ChartBars>().Single();
        Control bottom = window.GetLogicalDescendants().OfType<BottomInfoPanel>().Single();
        OctaveNoiseMeterViewModel meter = OctaveNoiseMeter.ViewModel;

        await viewModel.TabNoiseMeterSelectedCommand.ExecuteAsync(null);
        AdcDacBase adcDac = viewModel.ManagerAdcDac.Selected!;
        Assert.True(viewModel.IsVisibleTabNoiseMeter);
        Assert.True(meter.ButtonsStartStop.IsAuto);
        Dispatcher.UIThread.RunJobs();
        // The bottom panel stays disabled while the meter runs in auto mode and is enabled again
        // after Stop.
        Assert.False(bottom.IsEffectivelyEnabled);

        // 50 mV RMS at 1 kHz into a 50 mV/Pa microphone: 1 Pa, 94 dB re 20 µPa.
        adcDac.SensitivityMicrophone = 50;
        adcDac.OutputFrequency = 1000;
        // The amplitude is a peak value: 0.05·√2 ≈ 0.0707 V peak is 50 mV RMS, which at 50 mV/Pa
        // is 1 Pa.
        adcDac.OutputAmplitude = 0.05 * Math.Sqrt(2);
        adcDac.EnableWrite = true;
        // The first wait is for all ten bands and a level near the tone; the second waits for the
        // reading to settle within 0.3 dB of 94.
        await WaitFor(() => chart.DataAdapter.ItemCount == 10 && Level(chart, 1000) > 90);
        await WaitFor(() => Math.Abs(Level(chart, 1000) - 94) < 0.3);
        foreach (double centre in new[] { 31.5, 63, 125, 250, 500, 2000, 4000, 8000, 16000 })
            Assert.True(Level(chart, centre) < 54, centre + " Hz: " + Level(chart, centre));

        // As vibration: 50 mV at 5 mV/(m/s²) is 10 m/s², 140 dB re 1 µm/s².
        adcDac.SensitivityVibrationSensor = 5;
        meter.IsVibrationSensor = true;
        // 20·log10(10 / 1e-6) = 140 dB.
        await WaitFor(() => chart.DataAdapter.ItemCount == 10 && Math.Abs(Level(chart, 1000) - 140) < 0.3);
        Assert.Contains("мкм/с²", chart.LabelY);

        await meter.ButtonsStartStop.StopCommand.ExecuteAsync(null);
        Dispatcher.UIThread.RunJobs();
        Assert.False(meter.ButtonsStartStop.IsAuto);
        Assert.False(adcDac.IsRead);
        Assert.True(bottom.IsEffectivelyEnabled);

        meter.Reset();
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(0, chart.DataAdapter.ItemCount);

        // One pass: one set of levels, and the converter stops reading after it.
        await meter.ButtonsStartStop.StartCommand.ExecuteAsync(null);
        // With auto mode off, StartCommand completes after one pass.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(10, chart.DataAdapter.ItemCount);
        Assert.False(adcDac.IsRead);
        Assert.False(meter.ButtonsStartStop.IsRun);
        window.Close();
        viewModel.ManagerAdcDac.Release();
    }
}
