using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MimeLio.Common;

namespace Migration
{
    /// <summary>
    /// SettingsEnvelope class holds the user setting information together with its version
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class SettingsEnvelope
    {
        /// <summary>
        /// A setting and store the version of the metadata file info
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Contains a list of User Settings need to restore in new PC
        /// </summary>
        public List<UserSettings> Settings { get; set; }
    }
}
