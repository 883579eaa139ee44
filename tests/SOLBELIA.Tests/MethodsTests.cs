/*
 * Runs each licensed measurement method end to end through view model commands, with MainView
 * shown in a window and an Ni4461 device initialised by the manager. The constructor builds this
 * setup and Dispose tears it down. Tests that check saved lists call Dispose themselves, then
 * build a second instance and read the lists back. Commands run as tasks and are driven to
 * completion by pumping the UI queue, because the methods advance through UI-thread work. The
 * checks then read view model results, chart data and markers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Eremex.AvaloniaUI.Charts;
using GarlaRel;
using ParnasAdcDac;
using PelriLix;
using SOLBELIA.Tabs;
using SOLBELIA.ViewModels;
using SOLBELIA.Views;
using Xunit;

namespace SOLBELIA.Tests;

/// <summary>
/// The licensed methods, reached as App reaches them: MainViewModel with SetMethodsInLicense,
/// shown in MainView, each opened by its tab command and run on the stand-in converter.
/// </summary>
public sealed class MethodsTests : IDisposable
{
    readonly MainViewModel viewModel;
    readonly Window window;

    public MethodsTests()
    {
        // Four methods are licensed, so each of their tab view models exists.
        viewModel = new MainViewModel();
        viewModel.SetMethodsInLicense(TypeSolbeLia.SolbeLia,
            [TypeMethodLF.PDU_Find, TypeMethodLF.AEP_Find, TypeMethodLF.AEP_Research, TypeMethodLF.LF_Pemin]);
        viewModel.ManagerAdcDac.DeviceInit<Ni4461>(false);
        window = new Window { Content = new MainView(), DataContext = viewModel, Width = 1200, Height = 800 };
        window.Show();
    }

    /// <summary>
    /// Closes the window, releases the converter and disables all audio devices. xUnit also
    /// disposes the instance when the test ends.
    /// </summary>
    public void Dispose()
    {
        window.Close();
        viewModel.ManagerAdcDac.Release();
        viewModel.ManagerAudio.DisableAllDevice();
    }

    /// <summary>
    /// The device the manager selected when it was initialised in the constructor.
    /// </summary>
    AdcDacBase AdcDac => viewModel.ManagerAdcDac.Selected!;

    /// <summary>
    /// Single throws unless exactly one control of type T is in the window's visual tree.
    /// </summary>
    T Tab<T>() where T : Control => window.GetVisualDescendants().OfType<T>().Single();

    /// <summary>Runs the UI queue until the condition holds (10 s at most).</summary>
    static async Task WaitFor(Func<bool> condition)
    {
        // The condition is checked before pumping, so a condition already true returns at once.
        // After the last try, the final assert fails the test instead of throwing a timeout.
        for (int i = 0; i < 1000 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// Pumps the queue until the task completes, then awaits it so any exception from the task
    /// surfaces in the test.
    /// </summary>
    static async Task Run(Task task)
    {
        await WaitFor(() => task.IsCompleted);
        await task;
    }

    /// <summary>Types the frequencies into the list table as a user does, one row each.</summary>
    static void TypeList(AepViewModelBase method, params double[] frequencies)
    {
        // Clearing first drops any list loaded from a previous run. Each frequency becomes the
        // first cell of a new row as text in the current culture, and with no frequencies the list
        // ends up empty.
        DataTable table = method.ListLF.DataTable;
        table.Clear();
        foreach (double frequency in frequencies)
            table.Rows.Add(frequency.ToString());
    }

    [AvaloniaFact]
    public async Task Pdu_search_marks_the_largest_line_in_dBmW_and_reset_restarts_it()
    {
        // Opening the PDU tab starts the live spectrum, which must be shown in dB(mW).
        await Run(viewModel.TabFindPduSelectedCommand.ExecuteAsync(null));
        FindPduViewModel pdu = viewModel.FindPDU;
        TabFindPDU tab = Tab<TabFindPDU>();
        Assert.True(tab.IsVisible);
        await WaitFor(() => tab.Chart.Data.Count > 0);
        Assert.Same(UnitMeasure.dB_mW, tab.Chart.UnitMeasureAxisY);

        // The generator plays 5 kHz, so the largest line the search finds should be there.
        viewModel.ManagerAudio.SelectedGenerator!.Frequency = 5000;
        viewModel.ManagerAudio.SelectedGenerator.Enable = true;
        // Auto repeats passes until stopped. Its task is kept and completed after Stop.
        Task auto = pdu.ButtonsStartStop.AutoCommand.ExecuteAsync(null);
        await WaitFor(() => pdu.PeakFrequency is not null);
        Assert.True(pdu.ButtonsStartStop.IsAuto);
        // The reset panel is locked while the passes repeat.
        Assert.False(Tab<PelvizaBaseControls.BottomInfoPanel>().IsEffectivelyEnabled);
        // Stop and then the auto task both complete, and auto mode turns off.
        await Run(pdu.ButtonsStartStop.StopCommand.ExecuteAsync(null));
        await Run(auto);
        Assert.False(pdu.ButtonsStartStop.IsAuto);
        Assert.Equal(5000, pdu.PeakFrequency!.Value, 1e-6);
        Assert.Equal("дБ(мВт)", pdu.UnitName);
        // Exactly one marker is placed, on the found peak.
        MarkerSpectrumViewModel marker = Assert.Single(tab.Chart.Markers);
        Assert.Equal(5000, marker.Position, 1e-6);

        // Reset clears the peak and the markers but keeps dB(mW) as the input unit. A single Start
        // afterwards finds a peak again.
        await Run(viewModel.ResetCommand.ExecuteAsync(null));
        Assert.Null(pdu.PeakFrequency);
        Assert.Empty(tab.Chart.Markers);
        Assert.Same(UnitMeasure.dB_mW, AdcDac.InputUnitMeasure);
        await Run(pdu.ButtonsStartStop.StartCommand.ExecuteAsync(null));
        Assert.NotNull(pdu.PeakFrequency);
    }

    [AvaloniaFact]
    public async Task Aep_search_tells_the_played_tone_from_a_steady_one_and_keeps_its_list()
    {
        // Opening the AEP tab sets the converter's input unit to dB(µV).
        await Run(viewModel.TabFindAepSelectedCommand.ExecuteAsync(null));
        FindAepViewModel aep = viewModel.FindAEP;
        await WaitFor(() => Tab<TabFindAEP>().Chart.Data.Count > 0);
        Assert.Same(UnitMeasure.dB_mkV, AdcDac.InputUnitMeasure);
        TypeList(aep, 1000, 2000);
        viewModel.ManagerAudio.SelectedGenerator!.Level = 10;
        // A steady tone at 2 kHz that the method does not switch.
        SoundCard.Play("Помеха", 2000, 0.9);
        // The tone is stopped by the same name in finally, so it is stopped even when the pass
        // throws.
        try
        {
            await Run(aep.ButtonsStartStop.StartCommand.ExecuteAsync(null));
        }
        finally
        {
            SoundCard.Stop("Помеха");
        }
        // There is one result row per listed frequency. The 1 kHz row shows a difference above 60.
        // The 2 kHz row has a level above 100 but a difference under 3 in size, which is how the
        // played tone is told from the steady one.
        Assert.Equal(2, aep.Results.Count);
        double Cell(int row, string column) => double.Parse(aep.Results.DataTable.Rows[row][column].ToString()!);
        Assert.Equal(1000, Cell(0, "frequency"));
        Assert.True(Cell(0, "difference") > 60);
        Assert.True(Cell(1, "level") > 100);
        Assert.True(Math.Abs(Cell(1, "difference")) < 3);
        // When the pass ends, the method has switched the generator off.
        Assert.False(viewModel.ManagerAudio.SelectedGenerator.Enable);

        // Restart: the list comes back from listlf.ini.
        Dispose();
        // A second instance with a new view model must read back the list typed above.
        MethodsTests restarted = new MethodsTests();
        try
        {
            await Run(restarted.viewModel.TabFindAepSelectedCommand.ExecuteAsync(null));
            Assert.Equal([1000, 2000], restarted.viewModel.FindAEP.Frequencies);
        }
        finally
        {
            restarted.Dispose();
        }
    }

    [AvaloniaFact]
    public async Task Aep_search_on_auto_with_nothing_to_measure_still_stops()
    {
        await Run(viewModel.TabFindAepSelectedCommand.ExecuteAsync(null));
        ButtonsStartStopViewModel buttons = viewModel.FindAEP.ButtonsStartStop;
        // With an empty list the auto run has nothing to measure, yet Stop must still end it and
        // leave it not running.
        TypeList(viewModel.FindAEP);
        Task auto = buttons.AutoCommand.ExecuteAsync(null);
        Assert.True(buttons.IsAuto);
        await Run(buttons.StopCommand.ExecuteAsync(null));
        await Run(auto);
        Assert.False(buttons.IsRun);
    }

    [AvaloniaFact]
    public async Task Aep_research_draws_levels_and_noise_and_its_list_leaves_the_other_list()
    {
        await Run(viewModel.TabFindAepSelectedCommand.ExecuteAsync(null));
        // The search list is set to 700 before the research tab opens, so the check below can show
        // the two lists are saved separately.
        TypeList(viewModel.FindAEP, 700);
        await Run(viewModel.TabResearchAepSelectedCommand.ExecuteAsync(null));
        ResearchAEPViewModel research = viewModel.ResearchAEP;
        Assert.True(Tab<TabResearchAEP>().IsVisible);
        TypeList(research, 1500, 3000, 4500);
        // IsAutoSet is true while the pass runs and false once it ends.
        Task pass = research.ButtonsStartStop.StartCommand.ExecuteAsync(null);
        Assert.True(research.IsAutoSet);
        await Run(pass);
        Assert.False(research.IsAutoSet);

        ISeriesDataAdapter level = research.Level.DataAdapter, noise = research.Noise.DataAdapter;
        // Both series have one point per listed frequency, in list order (1500, 3000, 4500). Each
        // level is more than 60 above the noise at the same frequency.
        Assert.Equal(3, level.ItemCount);
        Assert.Equal(3, noise.ItemCount);
        // The tab's results chart shows the Level series first.
        Assert.Same(research.Level, Tab<TabResearchAEP>().GetVisualDescendants().OfType<ChartResults>().Single().Results[0]);
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(1500 * (i + 1), level.GetNumericalValue(i, SeriesDataMemberType.Argument));
            Assert.True(level.GetNumericalValue(i, SeriesDataMemberType.Value) - noise.GetNumericalValue(i, SeriesDataMemberType.Value) > 60);
        }

        // Reset empties the level series.
        await Run(viewModel.ResetCommand.ExecuteAsync(null));
        Assert.Equal(0, research.Level.Count);

        Dispose();
        MethodsTests restarted = new MethodsTests();
        try
        {
            // Both tabs are opened in the new instance so both view models load their lists.
            await Run(restarted.viewModel.TabResearchAepSelectedCommand.ExecuteAsync(null));
            await Run(restarted.viewModel.TabFindAepSelectedCommand.ExecuteAsync(null));
            Assert.Equal([1500, 3000, 4500], restarted.viewModel.ResearchAEP.Frequencies);
            Assert.Equal([700], restarted.viewModel.FindAEP.Frequencies);
        }
        finally
        {
            restarted.Dispose();
        }
    }

    [AvaloniaFact]
    public async Task Lf_pemin_research_reads_the_spectrum_with_the_test_signal_on_and_off()
    {
        // The LF PEMIN tab shows its spectrum in µV.
        await Run(viewModel.TabResearchLfPeminSelectedCommand.ExecuteAsync(null));
        ResearchLfPeminViewModel pemin = viewModel.ResearchLfPemin;
        TabResearchALfPemin tab = Tab<TabResearchALfPemin>();
        await WaitFor(() => tab.Chart.Data.Count > 0);
        Assert.Same(UnitMeasure.mkV, tab.Chart.UnitMeasureAxisY);
        // The test signal is 1.5 kHz at amplitude 0.1.
        pemin.TestFrequency = 1500;
        pemin.TestAmplitude = 0.1;

        Task pass = pemin.ButtonsStartStop.StartCommand.ExecuteAsync(null);
        Assert.True(pemin.IsAutoSet);
        await Run(pass);
        Assert.False(pemin.IsAutoSet);
        // After the pass the output is switched off.
        Assert.False(AdcDac.EnableWrite);
        // 0.1 V peak is 70 711 µV RMS.
        Assert.Equal(70711, pemin.SignalLevel!.Value, 70711 * 0.05);
        // The noise level, read with the signal off, must be under 10.
        Assert.True(pemin.NoiseLevel < 10);
        // Finer bins: 5 Hz at the stand-in's 204.8 kHz.
        Assert.Equal(tab.Chart.Data.Count, pemin.Signal.Count);
        Assert.Equal(5, tab.Chart.Period, 1e-9);
        // The signal series matches the chart's point count, and the noise series has as many
        // points as the signal.
        Assert.Equal(pemin.Signal.Count, pemin.Noise.Count);
    }
}
