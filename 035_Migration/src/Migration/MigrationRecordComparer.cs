using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using MimeLio.Common;

namespace Migration {

    [ExcludeFromCodeCoverage]
    public sealed class MigrationRecordComparer : IComparer
    {
        public MigrationRecordComparer()
        {
        }

        /// <summary>
        /// Equal records give 0 and every other pair gives -1, so argument order never matters and
        /// the result cannot be used for sorting; only the zero/non-zero distinction carries
        /// meaning.
        /// </summary>
        public int Compare(object x, object y)
        {
            var rhs = CastHelperNine.Cast(x);
            var lhs = CastHelperNine.Cast(y);
            // Text fields are compared with InvariantCulture, which is case-sensitive, so names
            // differing only in case count as different drives.
            if (ZipArchiveReader.Invoke(EncryptionSettings.Invoke(rhs), EncryptionSettings.Invoke(lhs), StringComparison.InvariantCulture))
            {
                var source1 = HybridHolder02.Invoke(rhs);
                // Casting to object makes the match go through Equals rather than a typed
                // comparison.
                if (source1.Equals((object)HybridHolder02.Invoke(lhs))
                    && (ZipArchiveReader.Invoke(SocketPool.Invoke(rhs), SocketPool.Invoke(lhs), StringComparison.InvariantCulture)
                        && SharedHolder18.Invoke(rhs) == SharedHolder18.Invoke(lhs))
                    && InstanceHolder0822.Invoke(rhs) == InstanceHolder0822.Invoke(lhs))
                {
                    return 0;
                }
            }
            return -1;
        }
    }
}
