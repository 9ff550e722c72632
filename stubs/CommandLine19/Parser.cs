// Stand-in for CommandLineParser 1.9's Parser.Default.ParseArguments(string[], object).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CommandLine
{
    public class Parser
    {
        static readonly ConditionalWeakTable<object, List<string>> errors = new ConditionalWeakTable<object, List<string>>();

        public Parser(TextWriter helpWriter)
        {
            HelpWriter = helpWriter;
        }

        public static Parser Default { get; } = new Parser(Console.Error);

        public TextWriter HelpWriter { get; private set; }

        /// <summary>
        /// Fills the [Option] properties of options from "--name value", "--name=value" and, for
        /// bool properties, "--name". Arguments that are not options are skipped. Returns false on
        /// an unknown option, a missing or unconvertible value, or --help (the usage text is then
        /// written to HelpWriter).
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            var found = new List<string>();
            errors.Remove(options);
            errors.Add(options, found);

            var properties = options.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(p => new { Property = p, Option = p.GetCustomAttribute<OptionAttribute>() })
                .Where(p => p.Option != null)
                .ToList();
            foreach (var p in properties.Where(p => p.Option.DefaultValue != null))
                p.Property.SetValue(options, Convert(p.Option.DefaultValue, p.Property.PropertyType));

            bool help = false;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (!arg.StartsWith("--") || arg.Length == 2)
                    continue;

                string name = arg.Substring(2), value = null;
                int eq = name.IndexOf('=');
                if (eq >= 0)
                {
                    value = name.Substring(eq + 1);
                    name = name.Substring(0, eq);
                }

                var match = properties.FirstOrDefault(p => p.Option.LongName == name);
                if (match == null)
                {
                    if (name == "help")
                        help = true;
                    else
                        found.Add($"Option '{name}' is unknown.");
                    continue;
                }

                var type = match.Property.PropertyType;
                if (value == null && type != typeof(bool))
                {
                    if (i + 1 >= args.Length || args[i + 1].StartsWith("--"))
                    {
                        found.Add($"Option '{name}' has no value.");
                        continue;
                    }
                    value = args[++i];
                }

                try
                {
                    match.Property.SetValue(options, value == null ? true : Convert(value, type));
                }
                catch (Exception)
                {
                    found.Add($"Option '{name}' has the bad value '{value}'.");
                }
            }

            if (help || found.Count > 0)
            {
                var usage = options.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.GetCustomAttribute<HelpOptionAttribute>() != null && m.ReturnType == typeof(string));
                if (usage != null && HelpWriter != null)
                    HelpWriter.Write((string)usage.Invoke(options, null));
                return false;
            }
            return true;
        }

        internal static IEnumerable<string> ErrorsOf(object options)
        {
            return errors.TryGetValue(options, out var list) ? list : Enumerable.Empty<string>();
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value.ToString());
        }
    }
}
