// Stand-in for the converter hardware shared by Ni4461 and Adlink9527l: the input is wired back to
// the device's own output, as with a loopback cable, and also hears the sound-card stand-in
// (PelriLix.SoundCard), plus a low noise floor. A block takes its real duration to read.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ParnasAdcDac
{
    /// <summary>
    /// Converter stand-in whose input returns what its output plays, plus the sound card and noise.
    /// </summary>
    public abstract class LoopbackConverter : AdcDacBase
    {
        /// <summary>RMS of the input noise, V.</summary>
        private const double NoiseRms = 1e-5;

        private readonly object sync = new object();
        private readonly Random random = new Random();
        private double time;
        private double[]? output;
        private double outputRate;
        private double outputStart;

        /// <summary>Both devices output in the ±1 V and ±10 V ranges.</summary>
        public override IEnumerable<LimitRange> OutputLimitRangeList { get; } = new[]
        {
            new LimitRange { Name = "±1 В", Minimum = -1, Maximum = 1 },
            new LimitRange { Name = "±10 В", Minimum = -10, Maximum = 10 },
        };

        protected override void Open()
        {
            time = 0;
        }

        protected override void Close() => WriteStop();

        protected override async Task<double[]> ReadAsync(int count, double sampleRate, CancellationToken token)
        {
            await Task.Delay(TimeSpan.FromSeconds(count / sampleRate), token);
            double[] samples = new double[count];
            lock (sync)
            {
                for (int i = 0; i < count; i++)
                {
                    double t = time + i / sampleRate;
                    double value = PelriLix.SoundCard.Sample(t) + NoiseRms * Gaussian();
                    if (output != null)
                    {
                        long k = (long)Math.Round((t - outputStart) * outputRate);
                        value += output[(int)(((k % output.Length) + output.Length) % output.Length)];
                    }
                    samples[i] = value;
                }
                time += count / sampleRate;
            }
            return samples;
        }

        protected override void WriteStart(double[] samples, double sampleRate, ChannelOutput channel)
        {
            lock (sync)
            {
                output = samples;
                outputRate = sampleRate;
                outputStart = time;
            }
        }

        protected override void WriteStop()
        {
            lock (sync)
            {
                output = null;
            }
        }

        private double Gaussian() =>
            Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
    }
}
