using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelvizaBaseControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ParnasAdcDac
{
    /// <summary>
    /// ADC/DAC converter. The reading loop turns each block of input samples into an amplitude
    /// spectrum; the output plays a waveform made here. The derived class talks to the device.
    /// </summary>
    public abstract partial class AdcDacBase : ObservableObject
    {
        /// <summary>Samples per block at <see cref="Resolution._1"/>.</summary>
        private const int BlockLength = 4096;
        /// <summary>Level of the microphone calibrator (94 dB SPL), Pa.</summary>
        private const double CalibratorPressure = 1;
        /// <summary>Level of the vibration calibrator, m/s².</summary>
        private const double CalibratorAcceleration = 10;

        [ObservableProperty] private string _name = "";
        [ObservableProperty] private string _serialNumber = "";

        /// <summary>Sample rate set by the user, Hz; used when <see cref="IsAutoSampleRate"/> is off.</summary>
        [ObservableProperty] private double _sampleRate = 48000;
        /// <summary>The converter reads at its own rate.</summary>
        [ObservableProperty] private bool _isAutoSampleRate = true;
        [ObservableProperty] private bool _isRead;
        [ObservableProperty] private UnitMeasure _inputUnitMeasure = UnitMeasure.dB_mkV;
        [ObservableProperty] private Resolution _inputResolution = Resolution._1;

        [ObservableProperty] private bool _enableWrite;
        [ObservableProperty] private double _outputFrequency = 1000;
        /// <summary>Amplitude of the output, V peak.</summary>
        [ObservableProperty] private double _outputAmplitude = 1;
        [ObservableProperty] private double _outputOffset;
        [ObservableProperty] private ChannelOutput _outputChannel = ChannelOutput.AO0;
        [ObservableProperty] private TypeSignal _outputSignal = TypeSignal.Sin;
        [ObservableProperty] private LimitRange _outputLimitRange;

        /// <summary>Microphone sensitivity, mV/Pa.</summary>
        [ObservableProperty] private double _sensitivityMicrophone = 50;
        /// <summary>Vibration sensor sensitivity, mV/(m/s²).</summary>
        [ObservableProperty] private double _sensitivityVibrationSensor = 10;
        [ObservableProperty] private bool _isCalibrationMicrophone;
        [ObservableProperty] private bool _isCalibrationVibrationSensor;

        private SectionMainConfig? config;
        private CancellationTokenSource? readCancel;
        private Task readTask = Task.CompletedTask;
        private int resetCount;
        /// <summary>Number of blocks whose reading has begun; guarded by <see cref="waiters"/>.</summary>
        private long blocksBegun;
        /// <summary>The callers of <see cref="WaitSpectrumAsync"/> and the first block each may take.</summary>
        private readonly List<(long FirstBlock, TaskCompletionSource<SpectrumEventArgs> Waiter)> waiters = new();

        /// <summary>Raised on the reading thread for each block.</summary>
        public event EventHandler<SpectrumEventArgs>? SpectrumReceived;

        /// <summary>The last spectrum read; null after <see cref="Reset"/>.</summary>
        public SpectrumEventArgs? LastSpectrum { get; private set; }

        /// <summary>Output ranges of the device.</summary>
        public abstract IEnumerable<LimitRange> OutputLimitRangeList { get; }

        protected AdcDacBase()
        {
            _outputLimitRange = OutputLimitRangeList.MaxBy(r => r.Maximum)!;
        }

        #region Device
        /// <summary>Serial numbers of the devices of this type that are present.</summary>
        protected internal abstract IReadOnlyList<string> FindSerialNumbers();

        /// <summary>Opens the device with <see cref="SerialNumber"/>.</summary>
        protected internal abstract void Open();

        /// <summary>Stops the device and frees it.</summary>
        protected internal abstract void Close();

        /// <summary>The rate the device reads at by itself and writes its output at, Hz.</summary>
        protected abstract double MaxSampleRate { get; }

        /// <summary>Reads the next count samples of the input (V) at sampleRate.</summary>
        protected abstract Task<double[]> ReadAsync(int count, double sampleRate, CancellationToken token);

        /// <summary>Plays the samples (V) on the channel at sampleRate, over and over.</summary>
        protected abstract void WriteStart(double[] samples, double sampleRate, ChannelOutput channel);

        /// <summary>Stops the output.</summary>
        protected abstract void WriteStop();
        #endregion

        #region Input
        /// <summary>Reads blocks and makes spectra until <see cref="StopReadAsync"/>.</summary>
        public Task StartReadAsync()
        {
            if (IsRead) return readTask;
            readCancel = new CancellationTokenSource();
            CancellationToken token = readCancel.Token;
            IsRead = true;
            readTask = Task.Run(() => ReadLoopAsync(token));
            return readTask;
        }

        public async Task StopReadAsync()
        {
            readCancel?.Cancel();
            await readTask;
            IsRead = false;
        }

        /// <summary>Starts the readings afresh: the block being read and the last spectrum are dropped.</summary>
        public void Reset()
        {
            Interlocked.Increment(ref resetCount);
            LastSpectrum = null;
        }

        /// <summary>
        /// The first spectrum of a block whose reading began after the call, so a change of the
        /// input made just before is in all of it; the block being read at the call is passed over.
        /// </summary>
        public Task<SpectrumEventArgs> WaitSpectrumAsync(CancellationToken token = default)
        {
            TaskCompletionSource<SpectrumEventArgs> waiter = new(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (waiters)
            {
                waiters.Add((blocksBegun + 1, waiter));
            }
            return waiter.Task.WaitAsync(token);
        }

        private double CurrentSampleRate => IsAutoSampleRate ? MaxSampleRate : SampleRate;

        private int CurrentBlockLength => InputResolution == Resolution._10 ? BlockLength * 10 : BlockLength;

        private async Task ReadLoopAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                double rate = CurrentSampleRate;
                int count = CurrentBlockLength;
                int reset = resetCount;
                long block;
                lock (waiters)
                {
                    block = ++blocksBegun;
                }
                double[] samples;
                try
                {
                    samples = await ReadAsync(count, rate, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                // A block read with old settings or before a reset is not shown.
                if (reset != resetCount || rate != CurrentSampleRate || count != CurrentBlockLength) continue;

                SpectrumEventArgs spectrum = SpectrumEventArgs.FromSamples(samples, rate, InputUnitMeasure);
                LastSpectrum = spectrum;
                SpectrumReceived?.Invoke(this, spectrum);
                lock (waiters)
                {
                    // The callers whose first block this is or was; their continuations run asynchronously, not under the lock.
                    waiters.RemoveAll(w => w.FirstBlock <= block && w.Waiter.TrySetResult(spectrum));
                }
            }
        }
        #endregion

        #region Output
        partial void OnEnableWriteChanged(bool value) => UpdateOutput();
        partial void OnOutputFrequencyChanged(double value) => UpdateOutput();
        partial void OnOutputAmplitudeChanged(double value) => UpdateOutput();
        partial void OnOutputOffsetChanged(double value) => UpdateOutput();
        partial void OnOutputChannelChanged(ChannelOutput value) => UpdateOutput();
        partial void OnOutputSignalChanged(TypeSignal value) => UpdateOutput();
        partial void OnOutputLimitRangeChanged(LimitRange value) => UpdateOutput();

        public Task StopWriteAsync()
        {
            EnableWrite = false;
            return Task.CompletedTask;
        }

        private void UpdateOutput()
        {
            if (!EnableWrite)
            {
                WriteStop();
                return;
            }
            WriteStart(MakeWaveform(), MaxSampleRate, OutputChannel);
        }

        /// <summary>
        /// About one second of the waveform, a whole number of periods, clipped to the output range.
        /// </summary>
        private double[] MakeWaveform()
        {
            double rate = MaxSampleRate;
            int periods = OutputFrequency > 0 ? Math.Max(1, (int)Math.Round(OutputFrequency)) : 0;
            int length = periods > 0 ? Math.Max(1, (int)Math.Round(periods * rate / OutputFrequency)) : 1;
            double[] samples = new double[length];
            for (int i = 0; i < length; i++)
            {
                double phase = (double)periods * i / length % 1;
                double wave = OutputSignal == TypeSignal.Sin ? Math.Sin(2 * Math.PI * phase) : (phase < 0.5 ? 1 : -1);
                samples[i] = Math.Clamp(OutputOffset + OutputAmplitude * wave, OutputLimitRange.Minimum, OutputLimitRange.Maximum);
            }
            return samples;
        }
        #endregion

        #region Sensors
        /// <summary>
        /// Measures the input while the calibrator (1 Pa, 94 dB) plays: the sensitivity becomes the
        /// RMS of the largest line, mV/Pa.
        /// </summary>
        [RelayCommand]
        public async Task CalibrationMicrophoneAsync()
        {
            IsCalibrationMicrophone = true;
            try
            {
                SensitivityMicrophone = await MeasureSensitivityAsync(CalibratorPressure);
            }
            finally
            {
                IsCalibrationMicrophone = false;
            }
        }

        /// <summary>
        /// Measures the input while the calibrator (10 m/s²) plays: the sensitivity becomes the RMS
        /// of the largest line, mV/(m/s²).
        /// </summary>
        [RelayCommand]
        public async Task CalibrationVibrationSensorAsync()
        {
            IsCalibrationVibrationSensor = true;
            try
            {
                SensitivityVibrationSensor = await MeasureSensitivityAsync(CalibratorAcceleration);
            }
            finally
            {
                IsCalibrationVibrationSensor = false;
            }
        }

        /// <summary>
        /// Sensitivity (mV per unit) to the calibrator playing calibratorLevel: the RMS of the largest
        /// line (DC left out) of a block read wholly after the call.
        /// </summary>
        private async Task<double> MeasureSensitivityAsync(double calibratorLevel)
        {
            bool wasRead = IsRead;
            StartReadAsync();
            try
            {
                SpectrumEventArgs spectrum = await WaitSpectrumAsync();
                return spectrum.Rms.Skip(1).Max() * 1000 / calibratorLevel;
            }
            finally
            {
                if (!wasRead) await StopReadAsync();
            }
        }

        partial void OnSampleRateChanged(double value) => SaveValue(nameof(SampleRate), value);
        partial void OnSensitivityMicrophoneChanged(double value) => SaveValue(nameof(SensitivityMicrophone), value);
        partial void OnSensitivityVibrationSensorChanged(double value) => SaveValue(nameof(SensitivityVibrationSensor), value);

        /// <summary>Reads the settings of this converter from its config section and keeps them there.</summary>
        internal void SetConfig(SectionMainConfig section)
        {
            config = null;
            SampleRate = LoadValue(section, nameof(SampleRate), SampleRate);
            SensitivityMicrophone = LoadValue(section, nameof(SensitivityMicrophone), SensitivityMicrophone);
            SensitivityVibrationSensor = LoadValue(section, nameof(SensitivityVibrationSensor), SensitivityVibrationSensor);
            config = section;
        }

        private static double LoadValue(SectionMainConfig section, string key, double value) =>
            double.TryParse(section.GetValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : value;

        private void SaveValue(string key, double value) => config?.SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        #endregion

        /// <summary>Stops reading and writing and frees the device.</summary>
        internal void Release()
        {
            readCancel?.Cancel();
            try
            {
                readTask.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
            IsRead = false;
            EnableWrite = false;
            Close();
        }
    }
}
