// Stand-in for the computer's sound card (audio output used by PelriLix.ManagerAudio).
// It lists one output device and keeps the sine each device plays; the converter stand-ins
// (Ni4461, Adlink9527l) read Sample(t) as if the sound-card output were wired to their input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelriLix
{
    /// <summary>
    /// Sound-card stand-in: one output device; what it plays is handed to the converter input.
    /// </summary>
    public static class SoundCard
    {
        /// <summary>Full scale of the output, V peak.</summary>
        private const double FullScale = 1.0;

        private static readonly string[] devices = { "Звуковая карта" };
        private static readonly object sync = new object();
        private static Dictionary<string, (double Frequency, double Level)> playing = new();

        /// <summary>The output devices of the sound card.</summary>
        public static IReadOnlyList<string> GetOutputDevices() => devices;

        /// <summary>Plays a sine of the frequency (Hz) and level (0..1 of full scale) on the device, replacing what it played.</summary>
        public static void Play(string device, double frequency, double level)
        {
            lock (sync)
            {
                var next = new Dictionary<string, (double, double)>(playing);
                next[device] = (frequency, Math.Clamp(level, 0, 1));
                playing = next;
            }
        }

        /// <summary>Stops the output of the device.</summary>
        public static void Stop(string device)
        {
            lock (sync)
            {
                var next = new Dictionary<string, (double, double)>(playing);
                next.Remove(device);
                playing = next;
            }
        }

        /// <summary>What all devices play at time (s), volts.</summary>
        public static double Sample(double time)
        {
            var now = playing;
            return now.Values.Sum(p => FullScale * p.Level * Math.Sin(2 * Math.PI * p.Frequency * time));
        }
    }
}
