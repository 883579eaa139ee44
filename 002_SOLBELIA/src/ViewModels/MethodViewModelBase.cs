using Avalonia.Threading;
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
        AdcDacBase? reading;
        /// <summary>
        /// The spectrum waiting to be shown; one UI post at a time.
        /// </summary>
        SpectrumEventArgs? pending;

        protected MethodViewModelBase()
        {
            ButtonsStartStop = new ButtonsStartStopViewModel(PassAsync);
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
            SetReading(AdcDac);
            // Not awaited: the reading goes on until the tab is left.
            reading?.StartReadAsync();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the method: the running pass or loop ends, the spectrum is no longer shown.
        /// </summary>
        public virtual async Task StopAsync()
        {
            await ButtonsStartStop.StopAsync();
            SetReading(null);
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

        void SetReading(AdcDacBase? value)
        {
            if (reading != null) reading.SpectrumReceived -= ReadingSpectrumReceived;
            reading = value;
            if (reading != null) reading.SpectrumReceived += ReadingSpectrumReceived;
        }

        /// <summary>
        /// Raised on the reading thread: only the newest spectrum is shown.
        /// </summary>
        void ReadingSpectrumReceived(object? sender, SpectrumEventArgs e)
        {
            if (Interlocked.Exchange(ref pending, e) == null)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    SpectrumEventArgs? next = Interlocked.Exchange(ref pending, null);
                    if (next != null && sender == reading) Spectrum = next;
                });
            }
        }
    }
}
