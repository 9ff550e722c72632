// Stand-in for the members of CommandLineParser 1.9 that the installer calls (only 2.x, with another
// API, is served): [Option(longName, DefaultValue, HelpText)] and [HelpOption].
using System;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(string longName)
        {
            LongName = longName;
        }

        public string LongName { get; private set; }

        /// <summary>Assigned to the property before parsing; null leaves the property as it is.</summary>
        public object DefaultValue { get; set; }

        public string HelpText { get; set; }
    }

    /// <summary>Marks the method returning the usage text, shown for --help.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpOptionAttribute : Attribute
    {
        public string LongName { get { return "help"; } }
    }
}
