using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using GarlaRel;
using ParnasAdcDac;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Измеритель акустического шума и вибрации: уровни входа в октавных полосах.
    /// </summary>
    public partial class OctaveNoiseMeterViewModel : ObservableObject
    {
        /// <summary>Nominal centre frequencies of the octave bands, Hz (the exact ones are 1000·2ⁿ).</summary>
        static readonly double[] NominalCentres = { 31.5, 63, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 };
        /// <summary>Index of the 1 kHz band in <see cref="NominalCentres"/>.</summary>
        const int IndexCentre1kHz = 5;
        /// <summary>Reference sound pressure, Pa.</summary>
        const double ReferencePressure = 20e-6;
        /// <summary>Reference vibration acceleration, m/s².</summary>
        const double ReferenceAcceleration = 1e-6;
        /// <summary>How long a pass waits before looking again for a converter, ms.</summary>
        const int WaitConverter = 200;

        /// <summary>
        /// Кнопки пуска и остановки.
        /// </summary>
        public ButtonsStartStopViewModel ButtonsStartStop { get; }

        /// <summary>
        /// Levels of the octave bands for ChartBars.
        /// </summary>
        public ChartBarsViewModel Chart { get; } = new ChartBarsViewModel();

        /// <summary>
        /// The input is the vibration sensor; otherwise the microphone.
        /// </summary>
        [ObservableProperty] bool _isVibrationSensor;

        public OctaveNoiseMeterViewModel()
        {
            ButtonsStartStop = new ButtonsStartStopViewModel(MeasureAsync);
            Chart.SeriesName = "Уровень";
            SetUnit();
        }

        static AdcDacBase? AdcDac => MainViewModel.Instance?.ManagerAdcDac.Selected;

        /// <summary>
        /// Starts measuring continuously; the task ends when the measuring stops.
        /// </summary>
        public Task StartAsync() => ButtonsStartStop.AutoCommand.ExecuteAsync(null);

        /// <summary>
        /// Stops measuring and the converter reading.
        /// </summary>
        public async Task StopAsync()
        {
            await ButtonsStartStop.StopAsync();
            if (AdcDac is AdcDacBase adcDac)
                await adcDac.StopReadAsync();
        }

        /// <summary>
        /// Clears the levels.
        /// </summary>
        public void Reset()
        {
            Dispatcher.UIThread.Post(() => Chart.SetData([], []));
        }

        partial void OnIsVibrationSensorChanged(bool value)
        {
            SetUnit();
            Reset();
        }

        void SetUnit()
        {
            Chart.UnitMeasureAxisY = IsVibrationSensor ? "дБ отн. 1 мкм/с²" : "дБ отн. 20 мкПа";
            Chart.LabelAxisY = "Уровень, " + Chart.UnitMeasureAxisY;
        }

        /// <summary>
        /// One pass: reads the next spectrum of the converter and shows its octave levels. The
        /// reading goes on between the passes of the automatic mode and stops after the last.
        /// </summary>
        async Task MeasureAsync(CancellationToken token)
        {
            AdcDacBase? adcDac = AdcDac;
            if (adcDac is null)
            {
                await Task.Delay(WaitConverter, token);
                return;
            }
            try
            {
                adcDac.StartReadAsync();
                SpectrumEventArgs spectrum = await adcDac.WaitSpectrumAsync(token);
                bool vibration = IsVibrationSensor;
                double sensitivity = vibration ? adcDac.SensitivityVibrationSensor : adcDac.SensitivityMicrophone;
                OctaveLevels(spectrum, sensitivity, vibration ? ReferenceAcceleration : ReferencePressure,
                    out double[] centres, out double[] levels);
                Dispatcher.UIThread.Post(() =>
                {
                    if (vibration == IsVibrationSensor) Chart.SetData(centres, levels);
                });
            }
            finally
            {
                if (token.IsCancellationRequested || !ButtonsStartStop.IsAuto)
                    await adcDac.StopReadAsync();
            }
        }

        /// <summary>
        /// Levels (dB re reference) of the octave bands that fit in the spectrum: the RMS voltage
        /// of the bins from fc/√2 to fc·√2, through the sensitivity (mV per unit) into units.
        /// </summary>
        static void OctaveLevels(SpectrumEventArgs spectrum, double sensitivity, double reference,
            out double[] centres, out double[] levels)
        {
            double[] rms = spectrum.Rms;
            double top = spectrum.StartFrequency + (rms.Length - 1) * spectrum.BinWidth;
            List<double> bandCentres = new List<double>();
            List<double> bandLevels = new List<double>();
            for (int band = 0; band < NominalCentres.Length; band++)
            {
                double centre = 1000 * Math.Pow(2, band - IndexCentre1kHz);
                double low = centre / Math.Sqrt(2);
                double high = centre * Math.Sqrt(2);
                if (high > top) break;
                int first = Math.Max(0, (int)Math.Ceiling((low - spectrum.StartFrequency) / spectrum.BinWidth));
                int last = Math.Min(rms.Length - 1, (int)Math.Ceiling((high - spectrum.StartFrequency) / spectrum.BinWidth) - 1);
                double power = 0;
                for (int i = first; i <= last; i++)
                    power += rms[i] * rms[i];
                double volts = Math.Sqrt(power / SpectrumEventArgs.WindowNoiseBandwidth);
                bandCentres.Add(NominalCentres[band]);
                bandLevels.Add(20 * Math.Log10(volts * 1000 / sensitivity / reference));
            }
            centres = bandCentres.ToArray();
            levels = bandLevels.ToArray();
        }
    }
}
