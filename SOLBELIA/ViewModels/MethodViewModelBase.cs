using CommunityToolkit.Mvvm.ComponentModel;
using GarlaRel;
using ParnasAdcDac;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Common part of the measurement methods: the live spectrum of the selected converter, the
    /// start/stop panel that runs the method's passes, and the stop of both.
    /// </summary>
    public abstract partial class MethodViewModelBase : ObservableObject
    {
        /// <summary>
        /// The program view model that created the method (its managers and converter).
        /// </summary>
        protected readonly MainViewModel Main = MainViewModel.Instance;
        /// <summary>
        /// The converter read while the method's tab is open; its spectra become <see cref="Spectrum"/>.
        /// </summary>
        readonly SpectrumFollower reading;

        protected MethodViewModelBase()
        {
            ButtonsStartStop = new ButtonsStartStopViewModel(PassAsync);
            reading = new SpectrumFollower(e => Spectrum = e);
        }

        /// <summary>
        /// Кнопки пуска и остановки.
        /// </summary>
        public ButtonsStartStopViewModel ButtonsStartStop { get; }

        /// <summary>
        /// The newest spectrum of the converter while the method's tab is open (UI thread).
        /// </summary>
        [ObservableProperty] SpectrumEventArgs? _spectrum;

        /// <summary>
        /// Markers the method puts on the live spectrum.
        /// </summary>
        public ObservableCollection<MarkerSpectrumViewModel> Markers { get; } = new ObservableCollection<MarkerSpectrumViewModel>();

        /// <summary>
        /// The converter the method measures with.
        /// </summary>
        protected AdcDacBase? AdcDac => Main.ManagerAdcDac.Selected;

        /// <summary>
        /// Starts the method: the converter reads and its spectra are shown.
        /// </summary>
        public virtual Task StartAsync()
        {
            reading.Source = AdcDac;
            // Not awaited: the reading goes on until the tab is left.
            reading.Source?.StartReadAsync();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the method: the running pass or loop ends, the spectrum is no longer shown.
        /// </summary>
        public virtual async Task StopAsync()
        {
            await ButtonsStartStop.StopAsync();
            reading.Source = null;
        }

        /// <summary>
        /// Clears the results of the method.
        /// </summary>
        public virtual void Reset()
        {
            Spectrum = null;
        }

        /// <summary>
        /// One measurement pass of the method.
        /// </summary>
        protected abstract Task PassAsync(CancellationToken token);
    }
}
