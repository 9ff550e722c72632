using System;
using System.Globalization;

namespace Migration
{
    /// <summary>Turns a byte count per second, as computed from the tool's progress lines, into whole bytes per second.</summary>
    public sealed class TransferSpeedConverter
    {
        private readonly CultureInfo culture;

        public TransferSpeedConverter(CultureInfo culture)
        {
            this.culture = culture;
        }

        public long ToBytesPerSecond(decimal bytesPerSecond)
        {
            return Convert.ToInt64(Math.Round(bytesPerSecond), culture);
        }
    }
}
