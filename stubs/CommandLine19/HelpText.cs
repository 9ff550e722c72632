// Stand-in for CommandLineParser 1.9's CommandLine.Text.HelpText as the installer calls it.
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    public class HelpText
    {
        readonly StringBuilder text = new StringBuilder();

        /// <summary>
        /// One line per [Option] property of options ("--name  help (Default: x)"); onError may add
        /// lines first.
        /// </summary>
        public static HelpText AutoBuild(object options, Action<HelpText> onError)
        {
            var help = new HelpText();
            onError?.Invoke(help);
            var lines = options.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(p => p.GetCustomAttribute<OptionAttribute>())
                .Where(o => o != null);
            foreach (var o in lines)
            {
                string def = o.DefaultValue == null ? "" : $" (Default: {o.DefaultValue})";
                help.AddLine($"  --{o.LongName,-40} {o.HelpText}{def}");
            }
            help.AddLine($"  --{"help",-40} Display this help screen.");
            return help;
        }

        /// <summary>Adds the errors of the last parse of options.</summary>
        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            var errors = Parser.ErrorsOf(options).ToList();
            if (errors.Count == 0)
                return;
            current.AddLine("ERROR(S):");
            foreach (var e in errors)
                current.AddLine("  " + e);
            current.AddLine("");
        }

        public void AddLine(string line)
        {
            text.AppendLine(line);
        }

        public override string ToString()
        {
            return text.ToString();
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
