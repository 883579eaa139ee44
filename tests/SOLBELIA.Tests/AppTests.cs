/*
 * Drives the SOLBELIA program through its Avalonia UI on the headless platform. It covers the
 * desktop start up to the demo main window, the spectrum analyzer's noise markers,
 * licence-dependent methods, the interface scale and the settings dialog. Views and devices update
 * asynchronously, so the helpers poll by running the UI dispatcher's queued jobs between short
 * delays. Answer finds a message box by its text among windows recorded through the WindowOpened
 * class handler, then clicks a button by its caption. Most tests create MainViewModel directly and
 * show MainView in a plain Window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GarlaRel;
using PelvizaBaseControls.MessageBox;
using SOLBELIA.Tabs;
using SOLBELIA.ViewModels;
using SOLBELIA.Views;
using Xunit;

namespace SOLBELIA.Tests;

public class AppTests
{
    /// <summary>Runs the UI queue until the value appears (10 s at most).</summary>
    static async Task<T> WaitFor<T>(Func<T?> get) where T : class
    {
        // Jobs run before each check so work posted by the previous step is processed. A non-null
        // value ends the wait at once.
        for (int i = 0; i < 1000; i++)
        {
            Dispatcher.UIThread.RunJobs();
            if (get() is T value) return value;
            await Task.Delay(10);
        }
        throw new TimeoutException();
    }

    /// <summary>
    /// A true condition yields a non-null string, which ends the wait; false yields null and the
    /// polling continues.
    /// </summary>
    static async Task WaitFor(Func<bool> condition) => await WaitFor(() => condition() ? "" : null);

    /// <summary>Waits for the open message box with this text and presses its button.</summary>
    static async Task Answer(List<Window> windows, string text, string button)
    {
        // Only a visible box with a text block of exactly this text matches, so boxes that were
        // already closed are skipped.
        MessageBoxWindow box = await WaitFor(() => windows.OfType<MessageBoxWindow>()
            .FirstOrDefault(w => w.IsVisible && w.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == text)));
        // Single throws unless exactly one visible button has this caption.
        box.GetLogicalDescendants().OfType<Button>().Single(b => b.IsVisible && (string?)b.Content == button)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    [AvaloniaFact]
    public async Task Start_without_key_runs_demo_on_spectrum_analyzer_and_exit_releases_converters()
    {
        // The session's App is already initialised without a lifetime: a second App runs the
        // desktop start on the same platform.
        List<Window> windows = new();
        using IDisposable opened = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => windows.Add(w));
        // The lifetime is created but never started. App receives it and sets up its windows on
        // it.
        ClassicDesktopStyleApplicationLifetime desktop = new();
        App app = new App { ApplicationLifetime = desktop };
        // Calls the startup hook directly. With a desktop lifetime present, App makes the splash
        // window MainWindow and begins the start sequence.
        app.OnFrameworkInitializationCompleted();
        Assert.IsType<SplashScreenWindow>(desktop.MainWindow);

        // With no hardware key the start reports the missing key and then offers demo mode. The
        // answers are OK and then Yes.
        await Answer(windows, "Ключ апаратной защиты не найден", "ОК");
        await Answer(windows, "Запустить демо режим?", "Да");

        // Once the demo starts, the main window replaces the splash as MainWindow, and its title
        // carries the demo mark.
        CustomMainWindow window = await WaitFor(() => desktop.MainWindow as CustomMainWindow);
        Assert.Equal("ПО Измерительная система \"ПАРНАС-НЧ\" (Демо)", window.Title);
        MainViewModel viewModel = (MainViewModel)window.DataContext!;
        Assert.True(viewModel.IsMeasureSystem);
        TabSpectrumAnalyzerLF tab = window.GetVisualDescendants().OfType<TabSpectrumAnalyzerLF>().Single();
        // Data on the analyzer chart shows that spectra are arriving from the selected converter.
        await WaitFor(() => viewModel.IsVisibleTabSpectrumAnalyzer && tab.Chart.Data.Count > 0);
        ParnasAdcDac.AdcDacBase adcDac = viewModel.ManagerAdcDac.Selected!;
        Assert.NotNull(adcDac.LastSpectrum);
        Assert.True(adcDac.IsRead);
        // The chart's Y unit follows the unit of the last spectrum read.
        Assert.Equal(adcDac.LastSpectrum!.Unit, tab.Chart.UnitMeasureAxisY);

        // After the window closes and the lifetime shuts down, reading has stopped and the manager
        // holds no converter.
        window.Close();
        desktop.Shutdown();
        Assert.False(adcDac.IsRead);
        Assert.Empty(viewModel.ManagerAdcDac.All);
    }

    [AvaloniaFact]
    public async Task Noise_markers_on_the_spectrum_analyzer_read_the_input_noise_per_hertz()
    {
        // Builds the view model without App and has the manager initialise an Ni4461 device.
        MainViewModel viewModel = new MainViewModel();
        viewModel.ManagerAdcDac.DeviceInit<ParnasAdcDac.Ni4461>(false);
        Window window = new Window { Content = new MainView(), DataContext = viewModel, Width = 1400, Height = 900 };
        window.Show();
        await viewModel.TabSpectrumAnalyzerSelectedCommand.ExecuteAsync(null);
        ParnasAdcDac.AdcDacBase adcDac = viewModel.ManagerAdcDac.Selected!;
        adcDac.OutputFrequency = 1000;
        adcDac.OutputAmplitude = 1;
        // A 1 kHz output tone at amplitude 1 is switched on after the analyzer tab is selected.
        adcDac.EnableWrite = true;
        ChartSpectrumView chart = window.GetVisualDescendants().OfType<TabSpectrumAnalyzerLF>().Single().Chart;
        // Both markers are made with IsNormal false, the kind this test reads as noise per hertz.
        MarkerSpectrumViewModel floor = new() { IsNormal = false };
        MarkerSpectrumViewModel tone = new() { IsNormal = false };
        // A marker added starts at the centre of the chart.
        chart.Markers.Add(floor);
        chart.Markers.Add(tone);
        // The floor marker sits at 20 kHz, away from the tone, and the tone marker sits on the 1
        // kHz tone itself.
        floor.Position = 20000;
        tone.Position = 1000;

        // Waits until the tone marker reads above -60, so the output tone reaches the input before
        // the floor is sampled.
        await WaitFor(() => tone.ValueDouble > -60);
        // 10 µV RMS of white noise over 0…fs/2 at 50 Ω is about −137 dB(mW)/Hz; a reading from
        // eleven lines varies by about 2 dB, so eight spectra are averaged.
        double[] readings = new double[8];
        for (int i = 0; i < readings.Length; i++)
        {
            // Each reading is taken only after the floor value changes, so the eight values come
            // from eight different spectra.
            double last = floor.ValueDouble;
            await WaitFor(() => floor.ValueDouble != last);
            readings[i] = floor.ValueDouble;
        }
        // The average must lie within 3 dB either side of the expected -137.
        Assert.InRange(readings.Average(), -140, -134);
        window.Close();
        viewModel.ManagerAdcDac.Release();
    }

    [AvaloniaFact]
    public void Licence_enables_only_the_licensed_methods()
    {
        MainViewModel viewModel = new MainViewModel();
        // Only LF_Pemin is licensed. Its flag is on and its view model exists, while the PDU
        // search stays disabled and its view model stays null.
        viewModel.SetMethodsInLicense(TypeSolbeLia.SolbeLia, [TypeMethodLF.LF_Pemin]);
        Assert.True(viewModel.IsEnabledResearchLfPemin);
        Assert.NotNull(viewModel.ResearchLfPemin);
        Assert.False(viewModel.IsEnabledFindPdu);
        Assert.Null(viewModel.FindPDU);
    }

    [AvaloniaFact]
    public void Interface_scale_applies_to_main_view_and_is_kept()
    {
        MainViewModel viewModel = new MainViewModel();
        Window window = new Window { Content = new MainView(), DataContext = viewModel };
        window.Show();
        // After the queue runs, a scale of 1.5 must reach the LayoutTransformControl inside
        // MainView.
        viewModel.SettingsInterfaceView.Scale = 1.5;
        Dispatcher.UIThread.RunJobs();
        ScaleTransform scale = (ScaleTransform)window.GetVisualDescendants().OfType<LayoutTransformControl>().First().LayoutTransform!;
        Assert.Equal(1.5, scale.ScaleX);
        window.Close();

        // A fresh view model reads 1.5 back, so the value outlives the instance that set it.
        Assert.Equal(1.5, new MainViewModel().SettingsInterfaceView.Scale);
    }

    [AvaloniaFact]
    public async Task Settings_open_on_the_interface_page_with_the_generator_page()
    {
        List<Window> windows = new();
        using IDisposable opened = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => windows.Add(w));
        MainViewModel viewModel = new MainViewModel();
        // The command shows the settings in a message box window, and its task ends only when that
        // window closes. The task is awaited at the end.
        Task shown = viewModel.TabSettingsSelectedCommand.ExecuteAsync(null);
        MainSettingsView settings = await WaitFor(() => windows.OfType<MessageBoxWindow>().LastOrDefault(w => w.IsVisible)
            ?.GetLogicalDescendants().OfType<MainSettingsView>().FirstOrDefault());
        // Pages come in this order, and the interface page is selected first.
        Assert.Equal(["Интерфейс", "Генератор", "Микрофон", "Вибродатчик"], settings.AllSettings.Select(s => s.Header));
        Assert.Same(viewModel.SettingsInterfaceView, settings.SelectedSetting!.View);
        Control generatorPage = settings.AllSettings[1].View;
        // The generator page holds the reference clock generator settings view, bound to the view
        // model's ManagerGenerators.
        Assert.Same(viewModel.ManagerGenerators, generatorPage.GetLogicalDescendants().OfType<ObdeTra.SettingsRefClockGeneratorView>().Single().DataContext);
        ((Window)TopLevel.GetTopLevel(settings)!).Close();
        // Closing the settings' top-level window lets the command's task finish.
        await shown;
    }
}
