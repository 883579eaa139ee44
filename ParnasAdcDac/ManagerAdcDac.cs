using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls;
using PelvizaBaseControls.MessageBox;
using System.Collections.ObjectModel;
using System.Linq;

namespace ParnasAdcDac
{
    /// <summary>
    /// The converters found on this computer and the one the program works with.
    /// </summary>
    public partial class ManagerAdcDac : ObservableObject
    {
        private MainConfig? mainConfig;

        public ObservableCollection<AdcDacBase> All { get; } = new ObservableCollection<AdcDacBase>();

        [ObservableProperty] private AdcDacBase? _selected;

        /// <summary>
        /// Adds the converters of type T that are present and selects the first one. When none is
        /// present and showMessage is set, says so in an error box.
        /// </summary>
        public void DeviceInit<T>(bool showMessage = true) where T : AdcDacBase, new()
        {
            bool found = false;
            foreach (string serialNumber in new T().FindSerialNumbers())
            {
                found = true;
                if (All.Any(d => d is T && d.SerialNumber == serialNumber)) continue;
                T device = new T { SerialNumber = serialNumber };
                device.Open();
                if (mainConfig != null)
                {
                    device.SetConfig(SectionOf(mainConfig, device));
                }
                All.Add(device);
            }
            Selected ??= All.FirstOrDefault();
            if (!found && showMessage)
            {
                MessageBoxWindow.ShowError("АЦП/ЦАП " + typeof(T).Name + " не найден");
            }
        }

        /// <summary>Keeps the settings of each converter (sensitivities, sample rate) in the config.</summary>
        public void SetConfig(MainConfig config)
        {
            mainConfig = config;
            foreach (AdcDacBase device in All)
            {
                device.SetConfig(SectionOf(config, device));
            }
        }

        /// <summary>Stops every converter and frees it.</summary>
        public void Release()
        {
            foreach (AdcDacBase device in All)
            {
                device.Release();
            }
            All.Clear();
            Selected = null;
        }

        private static SectionMainConfig SectionOf(MainConfig config, AdcDacBase device) =>
            config.AddSection("AdcDac_" + device.GetType().Name + "_" + device.SerialNumber);
    }
}
