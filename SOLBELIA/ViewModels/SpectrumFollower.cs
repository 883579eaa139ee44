using Avalonia.Threading;
using ParnasAdcDac;
using System;
using System.Threading;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Follows the spectra of one converter: they are raised on its reading thread and handed to
    /// the UI thread, where only the newest is shown; one UI post waits at a time.
    /// </summary>
    internal sealed class SpectrumFollower
    {
        readonly Action<SpectrumEventArgs> show;
        AdcDacBase? source;
        /// <summary>
        /// The spectrum waiting to be shown.
        /// </summary>
        SpectrumEventArgs? pending;

        /// <param name="show">Shows a spectrum on the UI thread.</param>
        public SpectrumFollower(Action<SpectrumEventArgs> show)
        {
            this.show = show;
        }

        /// <summary>
        /// The converter followed; null for none.
        /// </summary>
        public AdcDacBase? Source
        {
            get => source;
            set
            {
                if (source != null) source.SpectrumReceived -= SpectrumReceived;
                source = value;
                if (source != null) source.SpectrumReceived += SpectrumReceived;
            }
        }

        void SpectrumReceived(object? sender, SpectrumEventArgs e)
        {
            if (Interlocked.Exchange(ref pending, e) == null)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    SpectrumEventArgs? next = Interlocked.Exchange(ref pending, null);
                    // A converter no longer followed is not shown.
                    if (next != null && sender == source) show(next);
                });
            }
        }
    }
}
