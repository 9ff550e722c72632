/*
 * Turns the raw command line into an OperationArgument. A recognised verb followed by at least one
 * non-empty value yields the InvokeWebAPICall operation, carrying the verb and up to three values.
 * Anything else yields None with an empty first value.
 */
using System;

namespace Torritix.Services.SupportAssist.SupportAssist
{
   public sealed class OperationAnalyser
   {
      public static OperationArgument Analyse(string[] args)
      {
            if (args.Length >= 1)
            {
                // The verb match ignores case, and RunDiags is accepted alongside
                // InvokeWebAPICall; both verbs produce the same operation below.
                if (string.Compare(args[0], "InvokeWebAPICall", StringComparison.OrdinalIgnoreCase) == 0 || 
                    string.Compare(args[0], "RunDiags", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Branches run from most values to fewest, so a four-value call whose last
                    // value is empty drops to the three-value branch. For example,
                    // {"RunDiags","a","b",""} gives Second a, Third b and Fourth empty.
                    if (args.Length > 3 && 
                        !string.IsNullOrEmpty(args[0]) && !string.IsNullOrEmpty(args[1]) && !string.IsNullOrEmpty(args[2]) && !string.IsNullOrEmpty(args[3]))
                    {
                        return new OperationArgument(EOperation.InvokeWebAPICall, true, args[0], args[1], args[2], args[3]);
                    }
                    else if (args.Length > 2 && !string.IsNullOrEmpty(args[1]) && !string.IsNullOrEmpty(args[2]))
                    {
                        // With three arguments the verb is kept as the first value, as above,
                        // leaving Fourth empty.
                        return new OperationArgument(EOperation.InvokeWebAPICall, true, args[0], args[1], args[2], "");
                    }
                    else if (args.Length > 1 && !string.IsNullOrEmpty(args[1]))
                    {
                        // An empty args[2] also lands here even when more values follow, so
                        // anything after it is dropped.
                        return new OperationArgument(EOperation.InvokeWebAPICall, true, args[0], args[1], "", "");
                    }
                }
            }

            // Reached for no arguments, an unknown verb, or a verb whose second argument is
            // missing or empty.
            return new OperationArgument(EOperation.None, true, String.Empty);
        }
    }
}
