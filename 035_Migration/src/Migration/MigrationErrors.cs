namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The settings export/apply result codes with their error entries; the texts of the codes
    /// are not in the tree, so each entry names its code.
    /// </summary>
    public static class MigrationErrors
    {
        public static readonly IReadOnlyDictionary<ResultCode, ErrorInfo> Errors =
            Enum.GetValues(typeof(ResultCode)).Cast<ResultCode>().Distinct()
                .ToDictionary(code => code, code => new ErrorInfo((int)code, code.ToString(), code.ToString()));
    }
}
