/*
 * Starts the desktop application by showing a splash window, then checking the hardware protection
 * key on the UI dispatcher, probing the ADC/DAC devices and deciding which program type and
 * measurement methods are licensed. CheckKeyEnableRunAsync fills the TypeProgramm and typesMethods
 * fields and may edit NameComplex, and the deferred setup reads them afterward, so the check must
 * finish before the view model is configured. On success it registers device types for the chosen
 * program, mirrors generator DAC updates onto the selected converter and replaces the splash with
 * the main window. On failure it shuts the application down, and single-view platforms skip all of
 * this.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelvizaBaseControls.MessageBox;
using SOLBELIA.Views;
using ObdeTra;
using ParnasAdcDac;
using SOLBELIA.ViewModels;
using PelvizaBaseControls;
using System.Reflection;
using Avalonia.Styling;
using Eremex.AvaloniaUI.Themes.DeltaDesign;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;

namespace SOLBELIA;

public class App : Application
{
    /// <summary>
    /// Overwritten in OnFrameworkInitializationCompleted before use, then quoted and possibly
    /// suffixed in demo mode; the final value ends the window title.
    /// </summary>
    public static string NameComplex = "ПАРНАС-ВЧ";
    /// <summary>
    /// Prefix of the window title; the measurement-system variant appends a suffix to it.
    /// </summary>
    public static string NameTypeComplex = "ПО";

    private SplashScreenWindow? splashScreenWindow;
    /// <summary>
    /// Licensed methods handed to the view model; CheckKeyEnableRunAsync replaces this list on
    /// every path that allows a start.
    /// </summary>
    private List<TypeMethodLF> typesMethods = new List<TypeMethodLF>();
    private TypeSolbeLia TypeProgramm = TypeSolbeLia.SolbeLia_IS;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);

    }

    /// <summary>
    /// Returns true when the application may start. A missing key leads to the demo offer, a key
    /// whose check fails is refused, and a valid key is either tied to one device serial (KTSP) or
    /// read from the key's method flags.
    /// </summary>
    public async Task<bool> CheckKeyEnableRunAsync()
    {
        ControlKeySolbeLia key = new ControlKeySolbeLia();
        if (!key.IsFindKey)
        {
            await MessageBoxWindow.ShowError("Ключ апаратной защиты не найден");
            // Devices are probed before the demo question, so with no Ni4461 present the start is
            // refused without asking.
            MainViewModel.Instance.ManagerAdcDac.DeviceInit<Ni4461>();
            if (MainViewModel.Instance.ManagerAdcDac.All.Count == 0)
            {
                return false;
            }

            if (await MessageBoxWindow.ShowQuestion("Запустить демо режим?", "Демо"))
            {
                TypeProgramm = TypeSolbeLia.SolbeLia_IS;
                // Appended after the quotes were added, so the name reads "ПАРНАС-НЧ" (Демо), and
                // the splash is refreshed with that text.
                NameComplex += " (Демо)";
                if (splashScreenWindow != null)
                {
                    splashScreenWindow.NameComplex = NameComplex;
                }

                // Demo mode grants every value of the method enum except LF_Pemin.
                typesMethods = new List<TypeMethodLF>();
                foreach (TypeMethodLF type in Enum.GetValues(typeof(TypeMethodLF)))
                {
                    if (type is TypeMethodLF)
                    {
                        TypeMethodLF t = (TypeMethodLF)type;
                        typesMethods.Add(t);
                    }
                }
                typesMethods.Remove(TypeMethodLF.LF_Pemin);
                return true;
            }
            return false;
            
        }

        // IsValidate must run before IsKTSP is read, because it is what sets IsKTSP and
        // SerialNumberKTSP.
        if (!key.IsValidate())
        {
            await MessageBoxWindow.ShowError("Прибор не соответсвует ключу апаратной защиты");
            return false;
        }


        // Only Ni4461 devices are probed here, and the start is allowed only if one of them has
        // the serial number stored in the key. That device then gets a fixed set of three methods
        // whatever the key flags hold, and a mismatch returns false without a message.
        if (key.IsKTSP)
        {
            TypeProgramm = TypeSolbeLia.SolbeLia;
            MainViewModel.Instance.ManagerAdcDac.DeviceInit<Ni4461>(false);
            foreach (AdcDacBase d in MainViewModel.Instance.ManagerAdcDac.All)
            {
                if(d.SerialNumber == key.SerialNumberKTSP)
                {
                    TypeProgramm = TypeSolbeLia.SolbeLia;
                    typesMethods = new List<TypeMethodLF>();
                    typesMethods.Add(TypeMethodLF.AEP_Find);
                    typesMethods.Add(TypeMethodLF.AEP_Research);
                    typesMethods.Add(TypeMethodLF.PDU_Find);
                    return true;
                }
            }
            return false;
        }
        else
        {
            // Both device kinds are probed, the program type and methods come from the key flags,
            // and the start fails only when no device of either kind was found.
            MainViewModel.Instance.ManagerAdcDac.DeviceInit<Adlink9527l>(false);
            MainViewModel.Instance.ManagerAdcDac.DeviceInit<Ni4461>(false);
            TypeProgramm = key.GetTypeSolbeLia();
            typesMethods = key.GetMethods();

            if (MainViewModel.Instance.ManagerAdcDac.All.Count == 0)
            {
                await MessageBoxWindow.ShowError("Прибор не найден!");
                return false;
            }
            return true;
        }
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {

            // Replaces the field initializer; the splash gets the bare name and the title the
            // quoted one.
            NameComplex = "ПАРНАС-НЧ";
            splashScreenWindow = new SplashScreenWindow();
            splashScreenWindow.NameComplex = NameComplex;
            NameComplex = "\"" + NameComplex + "\"";
            splashScreenWindow.ShowInTaskbar = false;

            desktop.MainWindow = splashScreenWindow;

            MainViewModel viewModel = new MainViewModel();
            // Deferred at Background priority so the key check and its dialogs run after this
            // method returns, with the splash already set as main window.
            Dispatcher.UIThread.Post(async () =>
            {
                desktop = ApplicationLifetime!
                    as IClassicDesktopStyleApplicationLifetime;
                if (desktop != null)
                {
                    bool run = await CheckKeyEnableRunAsync();

                    // Attached before a refused start shuts down, so the converters probed there
                    // are released too. On exit, generators and switches are reset as well.
                    desktop.Exit += (object? s, ControlledApplicationLifetimeExitEventArgs a) =>
                    {
                        MainViewModel.Instance.ManagerAdcDac.Release();
                        MainViewModel.Instance.ManagerGenerators.DisableAll();
                        MainViewModel.Instance.ManagerSwitches.UnlockAll();

                    };

                    if (run)
                    {

                        // Only SolbeLia registers the peripheral, generator and switch types. The
                        // measurement-system variant changes just the title.
                        switch (TypeProgramm)
                        {
                            case TypeSolbeLia.SolbeLia:
                                viewModel.ManagerSwitches.AllowAutoModeControl = false;
                                viewModel.ManagerSwitches.AllowOutput = false;
                                viewModel.ManagerSwitches.InputName = "Вход";
                                viewModel.ManagerPeripheralDevice.RegisterDeviceTypeMonitoring<SG384>();
                                viewModel.ManagerPeripheralDevice.RegisterDeviceTypeMonitoring<SolbeLia>();
                                viewModel.ManagerGenerators.RegisterDeviceTypeMonitoring<GSG384>();
                                viewModel.ManagerSwitches.RegisterDeviceTypeMonitoring<SSolbeLia>();

                                break;
                            case TypeSolbeLia.SolbeLia_IS:
                                NameTypeComplex += " Измерительная система";

                                break;
                        }

                        // Must follow the key check, which is what sets TypeProgramm and
                        // typesMethods.
                        viewModel.SetMethodsInLicense(TypeProgramm, typesMethods.ToArray());

                        viewModel.ManagerPeripheralDevice.StartMonitoring(500);
                        viewModel.ManagerGenerators.AllowSynchronizationFrequency = false;
                        // Static event: each generator DAC update is copied onto the currently
                        // selected converter; with none selected the update is ignored and IsTurn
                        // stays unset.
                        GSG384.UpdateDac += async (object? s, UpdateDacArgs a) =>
                        {
                            if (viewModel.ManagerAdcDac.Selected != null)
                            {
                                // Writing is stopped and awaited before EnableWrite is cleared,
                                // and the rest of the settings are left as they were.
                                if (!a.Enable)
                                {
                                    await viewModel.ManagerAdcDac.Selected!.StopWriteAsync();
                                    viewModel.ManagerAdcDac.Selected.EnableWrite = a.Enable;
                                    return;
                                }

                                viewModel.ManagerAdcDac.Selected.OutputOffset = a.Offset;
                                viewModel.ManagerAdcDac.Selected.OutputAmplitude = a.Amplitude;
                                viewModel.ManagerAdcDac.Selected.OutputFrequency = a.Frequency;

                                // The range must cover both ends of the swing, e.g. offset 1 and
                                // amplitude 2 give min -1, max 3 and peak 3.
                                double min = a.Offset - a.Amplitude;
                                double max = a.Offset + a.Amplitude;
                                double peak = double.Max(Math.Abs(min), Math.Abs(max));

                                // Picks the tightest range whose Maximum is at least the peak; on
                                // equal maxima the first listed wins, and if none fits the
                                // previous OutputLimitRange is kept.
                                LimitRange? limitRange = null;
                                foreach (var range in viewModel.ManagerAdcDac.Selected.OutputLimitRangeList)
                                {
                                    if (peak <= range.Maximum)
                                    {
                                        if (limitRange == null)
                                        {
                                            limitRange = range;
                                        }
                                        else if (range.Maximum < limitRange.Maximum)
                                        {
                                            limitRange = range;
                                        }
                                    }
                                }
                                if (limitRange != null)
                                {
                                    viewModel.ManagerAdcDac.Selected.OutputLimitRange = limitRange;
                                }

                                // Channel 0 selects AO0 and any other value AO1.
                                viewModel.ManagerAdcDac.Selected.OutputChannel =
                                    a.Channel == 0 ? ChannelOutput.AO0 : ChannelOutput.AO1;
                                viewModel.ManagerAdcDac.Selected.EnableWrite = a.Enable;
                                viewModel.ManagerAdcDac.Selected.OutputSignal =
                                    a.IsSin ? TypeSignal.Sin : TypeSignal.Square;

                                // Set only on this enabled path; the disable path and the
                                // no-converter case leave it untouched.
                                a.IsTurn = true;
                            }
                        };

                        CustomMainWindow window = new CustomMainWindow
                        {
                            DataContext = viewModel,
                        };

                        desktop.MainWindow = window;
                        window.Title = NameTypeComplex + " " + NameComplex;
                        window.WindowState = WindowState.Maximized;
                        // On Linux, full screen replaces the maximized state set just above.
                        if (OperatingSystem.IsLinux())
                        {
                            window.WindowState = WindowState.FullScreen;
                        }
                        window.Show();

                        // The splash is closed only after the main window has been assigned and
                        // shown.
                        splashScreenWindow!.Close();
                        // Closing the window resets generators and switches but does not release
                        // the converters; that is left to the Exit handler.
                        window.Closed += (object? s, EventArgs a) =>
                        {
                            MainViewModel.Instance.ManagerGenerators.DisableAll();
                            MainViewModel.Instance.ManagerSwitches.UnlockAll();
                        };

                        // Runs last, after the window is shown and the splash is closed.
                        viewModel.TabSpectrumAnalyzerSelected();
                    }
                    else
                    {
                        desktop.Shutdown();
                    }


                }

            }, DispatcherPriority.Background);
        }
        else if(ApplicationLifetime is ISingleViewApplicationLifetime singleViewPlatform)
        {
            // Single-view platforms get a plain view with its own view model, and no key check,
            // splash or device setup.
            singleViewPlatform.MainView = new MainView()
            {
                DataContext = new MainViewModel(),
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
