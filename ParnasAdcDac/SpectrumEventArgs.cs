using System;
using System.Numerics;

namespace ParnasAdcDac
{
    /// <summary>
    /// Amplitude spectrum of one block of input samples: RMS level per bin, from the start
    /// frequency in steps of the bin width.
    /// </summary>
    public class SpectrumEventArgs : EventArgs
    {
        /// <summary>Lines taken either side of the line of a noise level.</summary>
        private const int NoiseLines = 5;
        /// <summary>
        /// Noise bandwidth of the Hann window, bins: the sum of the squared bin RMS values over a
        /// band is this many times the power in the band.
        /// </summary>
        public const double WindowNoiseBandwidth = 1.5;

        /// <summary>Values of the bins in <see cref="Unit"/>.</summary>
        public double[] Values { get; }

        /// <summary>RMS voltage of each bin, V.</summary>
        public double[] Rms { get; }

        /// <summary>Width of a bin, Hz.</summary>
        public double BinWidth { get; }

        /// <summary>Frequency of the first bin, Hz.</summary>
        public double StartFrequency { get; }

        public UnitMeasure Unit { get; }

        public SpectrumEventArgs(double[] rms, double binWidth, double startFrequency, UnitMeasure unit)
        {
            Rms = rms;
            BinWidth = binWidth;
            StartFrequency = startFrequency;
            Unit = unit;
            Values = new double[rms.Length];
            for (int i = 0; i < rms.Length; i++)
            {
                Values[i] = unit.FromRms(rms[i]);
            }
        }

        /// <summary>
        /// Spectrum of a block sampled at sampleRate: Hann window, scaled so that a sine shows its
        /// RMS value in its bin.
        /// </summary>
        public static SpectrumEventArgs FromSamples(double[] samples, double sampleRate, UnitMeasure unit)
        {
            int n = samples.Length;
            double[] window = new FftSharp.Windows.Hanning().Create(n);
            double gain = 0;
            double[] x = new double[n];
            for (int i = 0; i < n; i++)
            {
                x[i] = samples[i] * window[i];
                gain += window[i];
            }
            Complex[] fft = (n & (n - 1)) == 0 ? FftSharp.FFT.Forward(x) : FftSharp.Bluestein.Forward(x);
            double[] rms = new double[n / 2 + 1];
            for (int i = 0; i < rms.Length; i++)
            {
                // A sine of amplitude A gives |X| = A * gain / 2 in its bin; its RMS is A / √2.
                rms[i] = fft[i].Magnitude / gain * (i == 0 ? 1 : Math.Sqrt(2));
            }
            return new SpectrumEventArgs(rms, sampleRate / n, 0, unit);
        }

        /// <summary>Value of the bin nearest to the frequency (Hz).</summary>
        public double GetValue(double frequency)
        {
            int i = (int)Math.Round((frequency - StartFrequency) / BinWidth);
            return Values[Math.Clamp(i, 0, Values.Length - 1)];
        }

        /// <summary>
        /// Noise level per hertz at the frequency (Hz), dB(mW)/Hz at the reference resistance of
        /// <see cref="UnitMeasure.dB_mW"/>: the mean power of the line there and <see cref="NoiseLines"/>
        /// lines either side, the DC line left out, over the noise bandwidth of one line.
        /// </summary>
        public double GetNoiseLevel(double frequency)
        {
            int dc = StartFrequency == 0 ? 1 : 0;
            int i = Math.Clamp((int)Math.Round((frequency - StartFrequency) / BinWidth), dc, Rms.Length - 1);
            int first = Math.Max(dc, i - NoiseLines);
            int last = Math.Min(Rms.Length - 1, i + NoiseLines);
            double power = 0;
            for (int j = first; j <= last; j++)
            {
                power += Rms[j] * Rms[j];
            }
            double watts = power / (last - first + 1) / UnitMeasure.ReferenceResistance;
            return 10 * Math.Log10(watts / 1e-3 / (WindowNoiseBandwidth * BinWidth));
        }
    }
}
