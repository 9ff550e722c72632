/*
 * Reports factory mode only when the Factory option is exactly the string "1".
 */
using Common;
using Installer.Properties;

namespace Installer
{
    class FactoryHelper
    {

        public static bool isFactoryEnvironment(CommandLineOptions cmdLineOpts)
        {
            return cmdLineOpts.Factory == "1";
        }
    }
}
