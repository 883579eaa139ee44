/*
 * Builds the converter, peripheral, generator, switch and audio managers, hands each the same
 * MainConfig, and assembles the settings pages. Each tab command follows one pattern: HideAllTab
 * stops the converter, generators, audio and every existing method view model and clears all tab
 * flags, then the command makes one tab visible, sets the converter's input unit and starts that
 * method. Method view models exist only after SetMethodsInLicense creates them; until then the tab
 * commands skip starting them. Frequency lists of the two AEP methods persist through SaveList and
 * LoadList into one XML dataset file, one table per method.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GarlaRel;
using ParnasAdcDac;
using PelriLix;
using PelvizaBaseControls;
using PelvizaBaseControls.Extensions;
using ObdeTra;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        #region Настройки панелей интерфейса

        public double WidthPanelLeft => 300;

        public double WidthPanelRight => 300;
        #endregion
        #region Списки методов
        /// <summary>
        /// Null until SetMethodsInLicense creates them for licensed methods; every use goes through
        /// a null check or a null-conditional call.
        /// </summary>
        [ObservableProperty] private FindPduViewModel _findPDU;
        [ObservableProperty] private FindAepViewModel _findAEP;
        [ObservableProperty] private ResearchAEPViewModel _researchAEP;
        [ObservableProperty] private ResearchLfPeminViewModel _researchLfPemin;
        #endregion
        /// <summary>
        /// Reads the static noise meter each time, so it is null until the constructor's last step
        /// assigns it.
        /// </summary>
        public OctaveNoiseMeterViewModel OctaveNoiseMeter => SOLBELIA.OctaveNoiseMeter.ViewModel;
        /// <summary>
        /// Written through the field in the constructor, before any binding exists, and true only
        /// on Linux.
        /// </summary>
        [ObservableProperty] bool allowShutDown;


        #region Панель спектрального анализатора и шумометра
        /// <summary>
        /// HideAllTab sets this false and a tab command sets it true after starting its method; it
        /// stays false when a tab command returns early because no converter is selected.
        /// </summary>
        [ObservableProperty] bool _isEnabledAll = true;

        [ObservableProperty]
        bool _isVisibleTabSpectrumAnalyzer;

        [ObservableProperty]
        bool _isVisibleTabNoiseMeter;

        [ObservableProperty]
        bool _isVisibleTabFindPdu;

        [ObservableProperty]
        bool _isVisibleTabFindAep;

        [ObservableProperty]
        bool _isVisibleTabResearchAep;

        [ObservableProperty]
        bool _isVisibleTabResearchLfPemin;

        [ObservableProperty]
        bool _isEnabledFindPdu;
        [ObservableProperty]
        bool _isEnabledFindAep;
        [ObservableProperty]
        bool _isEnabledResearchAep;
        [ObservableProperty]
        bool _isEnabledResearchLfPemin;

        /// <summary>
        /// True only for the SolbeLia_IS program type.
        /// </summary>
        [ObservableProperty]
        bool _isMeasureSystem;

        [ObservableProperty]
        string _selectedItemName = "";
        #endregion

        #region Операции с файлом конфигурации
        /// <summary>
        /// Replaced by each LoadList call; SaveList adds to whichever dataset was loaded last, so
        /// LoadList must have run at least once before SaveList.
        /// </summary>
        private DataSet dataSetListLF;
        private string pathConfigListLF;

        /// <summary>
        /// Builds a one-column table named after the method, replaces any table of the same name
        /// and rewrites the whole file. Example: name "FindAEP" with [100, 250] gives a two-row
        /// table, and tables of other methods read by the last LoadList are written back unchanged.
        /// </summary>
        private void SaveList(string name, System.Collections.Generic.List<double> list)
        {
            DataTable table = new DataTable();
            table.TableName = name;
            table.Columns.Add("lf");
            for (int i = 0; i < list.Count; i++)
            {
                // The collection expression builds the one-element object array that Rows.Add
                // takes.
                table.Rows.Add([list[i]]);
            }
            if (dataSetListLF.Tables.Contains(name))
            {
                dataSetListLF.Tables.Remove(name);
            }
            dataSetListLF.Tables.Add(table);
            dataSetListLF.WriteXml(pathConfigListLF);
        }
        /// <summary>
        /// Rereads the file on every call; a missing table gives an empty list.
        /// </summary>
        private System.Collections.Generic.List<double> LoadList(string name)
        {
            System.Collections.Generic.List<double> list = new System.Collections.Generic.List<double>();
            dataSetListLF = new DataSet();
            // Any read failure, such as an unreadable or empty file, returns the empty list and
            // leaves a fresh empty dataset for the next SaveList.
            try
            {
                dataSetListLF.ReadXml(pathConfigListLF);
            }
            catch
            {
                return list;
            }
            if (dataSetListLF.Tables.Contains(name))
            {
                DataTable table = dataSetListLF.Tables[dataSetListLF.Tables.IndexOf(name)];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // Cells that Tools.ValueToDouble cannot convert are skipped, so the list can
                    // be shorter than the table.
                    if (Tools.ValueToDouble(table.GetTextCell(0, i), out double val))
                    {
                        list.Add(val);
                    }
                }
            }
            return list;
        }
        #endregion

        [ObservableProperty]
        ManagerAdcDac managerAdcDac;

        [ObservableProperty]
        ManagerPeripheralDevice managerPeripheralDevice;

        [ObservableProperty]
        ManagerGenerators managerGenerators;

        [ObservableProperty]
        ManagerSwitchesViewModel managerSwitches;

        [ObservableProperty]
        ManagerAudio managerAudio;

        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed instance.
        /// </summary>
        public static MainViewModel Instance;
        MainSettingsView mainSettingsView;

        SettingsViewModel settingsInterface; [ObservableProperty] SettingsInterfaceView settingsInterfaceView;

        SettingsViewModel settingsConncetingGenerators;  SettingsConncetingView settingsConncetingGeneratorsView;

        SettingsViewModel settingsCalibrationMicrophone; SettingsCalibrationMicrophoneView settingsCalibrationMicrophoneView;

        SettingsViewModel settingsCalibrationVibrationSensor; SettingsCalibrationVibrationSensorView settingsCalibrationVibrationSensorView;

        public MainViewModel()
        {
            pathConfigListLF = System.IO.Path.Combine(PelvizaBaseControls.MainConfig.ConfigsDirectory, "listlf.ini");
            FileTools.CheckExistsFile(pathConfigListLF);
            Instance = this;
            // Created before the noise-marker delegate below; the delegate reads Selected and
            // LastSpectrum when it is called, and falls back to 0 when either is null.
            ManagerAdcDac = new ManagerAdcDac();
            // Noise markers of every spectrum chart read the noise level of the converter's last spectrum.
            ChartSpectrumView.GetValueNoiseMarker = args => ManagerAdcDac.Selected?.LastSpectrum?.GetNoiseLevel(args.Frequency) ?? 0;
            ManagerPeripheralDevice = new ManagerPeripheralDevice();
            // Generators and switches share the one peripheral manager created just above.
            ManagerGenerators = new ManagerGenerators(ManagerPeripheralDevice);
            ManagerSwitches = new ManagerSwitchesViewModel(ManagerPeripheralDevice, true);
            ManagerAudio = new ManagerAudio();

            SettingsInterfaceView = new SettingsInterfaceView();
            settingsInterface = new SettingsViewModel() { Header = "Интерфейс", View = SettingsInterfaceView };

            settingsConncetingGeneratorsView = new SettingsConncetingView();
            // The reference-clock settings under the IP and port fields belong to the generators.
            settingsConncetingGeneratorsView.Generators = ManagerGenerators;
            settingsConncetingGenerators = new SettingsViewModel() { Header = "Генератор", View = settingsConncetingGeneratorsView };

            settingsCalibrationMicrophoneView = new SettingsCalibrationMicrophoneView();
            settingsCalibrationMicrophone = new SettingsViewModel() { Header = "Микрофон", View = settingsCalibrationMicrophoneView };

            settingsCalibrationVibrationSensorView = new SettingsCalibrationVibrationSensorView();
            settingsCalibrationVibrationSensor = new SettingsViewModel() { Header = "Вибродатчик", View = settingsCalibrationVibrationSensorView };

            mainSettingsView = new MainSettingsView();
            // The order of this collection is the order of the settings pages; SetMethodsInLicense
            // may later remove the generator page.
            mainSettingsView.AllSettings = new ObservableCollection<SettingsViewModel>()
            {
                settingsInterface,
                settingsConncetingGenerators,
                settingsCalibrationMicrophone,
                settingsCalibrationVibrationSensor
            };
            mainSettingsView.SelectedSetting = settingsInterface;

            // Created after every manager exists, so each SetConfig call receives the same config
            // instance.
            MainConfig = new MainConfig();
            ManagerPeripheralDevice.SetConfig(MainConfig);
            ManagerSwitches.SetConfig(MainConfig);
            ManagerGenerators.SetConfig(MainConfig);
            ManagerAdcDac.SetConfig(MainConfig);
            ManagerAudio.SetConfig(MainConfig);
            SettingsInterfaceView.SetConfig(MainConfig);

            if (OperatingSystem.IsLinux())
            {
                allowShutDown = true;
            }
            // Assigned last, so the OctaveNoiseMeter property returns null for any code that runs
            // earlier in the constructor.
            SOLBELIA.OctaveNoiseMeter.ViewModel = new OctaveNoiseMeterViewModel();
        }

        /// <summary>
        /// Acts only on Linux and only after the user confirms; generators are disabled and
        /// switches released before the system shutdown is started through sudo.
        /// </summary>
        [RelayCommand]
        private async Task ShutDown()
        {
            if (OperatingSystem.IsLinux())
            {
                if (await BaseMessages.ShowMessageShutdownAsync())
                {
                    ManagerGenerators.DisableAll();
                    ManagerSwitches.Release();
                    Process.Start("sudo", "shutdown -h now");
                }
            }
        }
        #region Элементы интерфейса
        public string HeaderSpectrumAnalyzer => "Низкочастотный анализатор спектра";
        public string HeaderNoiseMeter => "Измеритель акустического шума и вибрации";
        public string HeaderFindPdu => "Поиск ПДУ";
        public string HeaderAep => "АЭП";
        public string HeaderFindAep => "Поиск АЭП";
        public string HeaderResearchAep => "Исследования АЭП";
        public string HeaderResearchLfPemin => "Исследования НЧ-ПЭМИН";
        #endregion

        #region RelayCommand

        /// <summary>
        /// The converter starts reading with automatic sample rate, and StartReadAsync is not
        /// awaited, so the command finishes while reading goes on.
        /// </summary>
        [RelayCommand]
        public async Task TabSpectrumAnalyzerSelected()
        {
            await HideAllTab();
            if (ManagerAdcDac.Selected is null) return;
            IsVisibleTabSpectrumAnalyzer = true;
            SelectedItemName = HeaderSpectrumAnalyzer;
            ManagerAdcDac.Selected.IsAutoSampleRate = true;
            ManagerAdcDac.Selected.StartReadAsync();
            IsEnabledAll = true;
        }

        [RelayCommand]
        private async Task TabNoiseMeterSelected()
        {
            await HideAllTab();
            if (ManagerAdcDac.Selected is null) return;
            // Overrides the automatic sample rate that HideAllTab has just turned back on.
            ManagerAdcDac.Selected.IsAutoSampleRate = false;
            IsVisibleTabNoiseMeter = true;
            SelectedItemName = HeaderNoiseMeter;
            OctaveNoiseMeter?.StartAsync();
            IsEnabledAll = true;
        }

        [RelayCommand]
        private async Task TabFindPduSelected()
        {
            // The unit is set before HideAllTab; since HideAllTab does not touch the input unit,
            // the value survives the stop.
            if (ManagerAdcDac.Selected is not null)
                ManagerAdcDac.Selected.InputUnitMeasure = UnitMeasure.dB_mW;
            await HideAllTab();
            if (ManagerAdcDac.Selected is null) return;
            IsVisibleTabFindPdu = true;
            SelectedItemName = HeaderFindPdu;
            FindPDU?.StartAsync();
            IsEnabledAll = true;
        }

        [RelayCommand]
        private async Task TabFindAepSelected()
        {
            await HideAllTab();
            if (ManagerAdcDac.Selected is null) return;
            if (ManagerAdcDac.Selected is not null)
                ManagerAdcDac.Selected.InputUnitMeasure = UnitMeasure.dB_mkV;
            IsVisibleTabFindAep = true;
            SelectedItemName = HeaderFindAep;
            FindAEP?.StartAsync();
            IsEnabledAll = true;
        }

        [RelayCommand]
        private async Task TabResearchAepSelected()
        {
            await HideAllTab();
            if (ManagerAdcDac.Selected is null) return;
            if (ManagerAdcDac.Selected is not null)
                ManagerAdcDac.Selected.InputUnitMeasure = UnitMeasure.dB_mkV;
            IsVisibleTabResearchAep = true;
            SelectedItemName = HeaderResearchAep;
            ResearchAEP?.StartAsync();
            IsEnabledAll = true;
        }

        [RelayCommand]
        private async Task TabResearchLfPeminSelected()
        {
            await HideAllTab();
            if (ManagerAdcDac.Selected is null) return;
            if (ManagerAdcDac.Selected is not null)
            {
                // Microvolts with resolution _10 are set only for this tab; the next HideAllTab
                // restores resolution _1.
                ManagerAdcDac.Selected.InputUnitMeasure = UnitMeasure.mkV;
                ManagerAdcDac.Selected.InputResolution = Resolution._10;
            }
            IsVisibleTabResearchLfPemin = true;
            SelectedItemName = HeaderResearchLfPemin;
            ResearchLfPemin?.StartAsync();
            IsEnabledAll = true;
        }

        /// <summary>
        /// Stops the converter first, then restores its defaults (automatic sample rate, writing
        /// off, resolution _1), switches off generators and audio, awaits each existing method's
        /// stop one after another, and only then clears every visibility flag.
        /// </summary>
        public async Task HideAllTab()
        {
            IsEnabledAll = false;
            if (ManagerAdcDac.Selected is not null)
            {
                await ManagerAdcDac.Selected.StopReadAsync();
                ManagerAdcDac.Selected.IsAutoSampleRate = true;
                ManagerAdcDac.Selected.EnableWrite = false;
                ManagerAdcDac.Selected.InputResolution = Resolution._1;
            }
            
            ManagerGenerators.DisableAll();
            ManagerAudio.DisableAllDevice();

            if (OctaveNoiseMeter is not null)
                await OctaveNoiseMeter.StopAsync();

            if (FindPDU is not null)
                await FindPDU.StopAsync();
            if (FindAEP is not null)
                await FindAEP.StopAsync();

            if (ResearchAEP is not null)
                await ResearchAEP.StopAsync();
            if (ResearchLfPemin is not null)
                await ResearchLfPemin.StopAsync();


            IsVisibleTabSpectrumAnalyzer = false;
            IsVisibleTabNoiseMeter = false;
            IsVisibleTabFindPdu = false;
            IsVisibleTabFindAep = false;
            IsVisibleTabResearchAep = false;
            IsVisibleTabResearchLfPemin = false;
        }

        /// <summary>
        /// Resets the converter and switches off generators and audio, then restarts only the
        /// visible noise meter, PDU search, AEP search or AEP research method; the spectrum
        /// analyzer and LF PEMIN tabs get just the converter reset.
        /// </summary>
        [RelayCommand]
        public async Task Reset()
        {
            if (ManagerAdcDac.Selected is null) return;
            if (ManagerAdcDac.Selected is not null)
                ManagerAdcDac.Selected.Reset();
            ManagerGenerators.DisableAll();
            ManagerAudio.DisableAllDevice();
            if (IsVisibleTabNoiseMeter)
            {
                if (OctaveNoiseMeter is not null)
                {
                    //Сброс измерителя
                    await OctaveNoiseMeter.StopAsync();
                    OctaveNoiseMeter.Reset();
                    OctaveNoiseMeter.StartAsync();
                }
            }
            if (IsVisibleTabFindPdu)
            {
                if (FindPDU is not null)
                {
                    //Сброс измерителя для новой циклограммы для устранения непонятных ошибок
                    await FindPDU.StopAsync();
                    // The input unit is set again before the restart, matching the unit the tab
                    // command sets for this method.
                    FindPDU.Reset();                   
                    if (ManagerAdcDac.Selected is not null)
                        ManagerAdcDac.Selected.InputUnitMeasure = UnitMeasure.dB_mW;
                    FindPDU.StartAsync();
                }
            }
            if (IsVisibleTabFindAep)
            {
                if (FindAEP is not null)
                {
                    //Сброс измерителя для новой циклограммы для устранения непонятных ошибок
                    await FindAEP.StopAsync();
                    FindAEP.Reset();
                    if (ManagerAdcDac.Selected is not null)
                        ManagerAdcDac.Selected.InputUnitMeasure = UnitMeasure.dB_mkV;
                    FindAEP.StartAsync();
                }
            }
            if (IsVisibleTabResearchAep)
            {
                if (ResearchAEP is not null)
                {
                    //Сброс измерителя для новой циклограммы для устранения непонятных ошибок
                    await ResearchAEP.StopAsync();
                    ResearchAEP.Reset();
                    if (ManagerAdcDac.Selected is not null)
                        ManagerAdcDac.Selected.InputUnitMeasure = UnitMeasure.dB_mkV;
                    ResearchAEP.StartAsync();
                }
            }
            
        }
        #endregion
        #region RelayCommand настроек
        /// <summary>
        /// The page data contexts are assigned on each opening, the selection returns to the
        /// interface page, and the command waits until the 1000 by 800 panel is closed.
        /// </summary>
        [RelayCommand]
        private async Task TabSettingsSelected()
        {
            settingsConncetingGeneratorsView.DataContext = ManagerPeripheralDevice;
            settingsCalibrationMicrophoneView.DataContext = ManagerAdcDac;
            settingsCalibrationVibrationSensorView.DataContext = ManagerAdcDac;
            mainSettingsView.SelectedSetting = settingsInterface;
            await PelvizaBaseControls.MessageBox.MessageBoxWindow.ShowPanel(
                mainSettingsView, "Настройки", PelvizaBaseControls.MessageBox.TypeButtonsMessageBox.Close,
                1000, 800, true);
        }

        /// <summary>
        /// The view models of methods missing from the licence stay null, and the tab commands and
        /// HideAllTab skip them. The Enabled flags follow the licensed methods.
        /// </summary>
        public void SetMethodsInLicense(TypeSolbeLia typeprogramm, TypeMethodLF[] methods)
        {
            // For SolbeLia, the enabled flags mirror the licensed list and one view model is
            // created per listed method; a method listed twice gets a new view model that replaces
            // the first. For SolbeLia_IS, no method view models are created, the system is marked
            // as a measuring system and the generator settings page is removed.
            switch (typeprogramm)
            {
                case TypeSolbeLia.SolbeLia:
                    IsMeasureSystem = false;
                    IsEnabledFindPdu = methods.Contains(TypeMethodLF.PDU_Find);
                    IsEnabledFindAep = methods.Contains(TypeMethodLF.AEP_Find);
                    IsEnabledResearchAep = methods.Contains(TypeMethodLF.AEP_Research);
                    IsEnabledResearchLfPemin = methods.Contains(TypeMethodLF.LF_Pemin);
                    foreach (TypeMethodLF method in methods)
                    {
                        switch (method)
                        {
                            case TypeMethodLF.PDU_Find:
                                FindPDU = new FindPduViewModel();
                                break;
                            case TypeMethodLF.AEP_Find:
                                FindAEP = new FindAepViewModel();
                                // Both AEP methods save and load through the shared file, each
                                // under its own table name, so their lists do not overwrite each
                                // other.
                                FindAEP.SaveListLF = (List<double> list) => { SaveList("FindAEP", list); };
                                FindAEP.LoadListLF = () => { return LoadList("FindAEP"); };
                                break;
                            case TypeMethodLF.AEP_Research:
                                ResearchAEP = new ResearchAEPViewModel();
                                ResearchAEP.SaveListLF = (List<double> list) => { SaveList("ResearchAep", list); };
                                ResearchAEP.LoadListLF = () => { return LoadList("ResearchAep"); };
                                break;
                            case TypeMethodLF.LF_Pemin:
                                ResearchLfPemin = new ResearchLfPeminViewModel();
                                break;
                            default: break;
                        }
                    }
                    break;
                case TypeSolbeLia.SolbeLia_IS:
                    IsMeasureSystem = true;
                    // Removes the page from the collection built in the constructor.
                    mainSettingsView.AllSettings.Remove(settingsConncetingGenerators);
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region Configs
        /// <summary>
        /// Set once in the constructor and shared by all managers and the interface settings view.
        /// </summary>
        public MainConfig MainConfig { get; private set; }
        #endregion
    }
}
