// Stand-in for the ADLINK 9527L converter (driver and device): one device, always present,
// input looped back from its output (see LoopbackConverter).
using System.Collections.Generic;

namespace ParnasAdcDac
{
    /// <summary>ADLINK 9527L stand-in.</summary>
    public class Adlink9527l : LoopbackConverter
    {
        public Adlink9527l()
        {
            Name = "ADLINK 9527L";
        }

        protected override double MaxSampleRate => 216000;

        protected override IReadOnlyList<string> FindSerialNumbers() => new[] { "9527L0001" };
    }
}
