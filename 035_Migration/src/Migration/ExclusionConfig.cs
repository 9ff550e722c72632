using System.Collections.Generic;

namespace Migration
{
    /// <summary>
    /// Model class for the Json file containing the exclusion list
    /// </summary>
    public sealed class ExclusionConfig
    {
        /// <summary>
        /// List containing the product names for which the exclusion list would be applicable.
        /// </summary>
        private List<NamePattern> exclusionPattern;
        /// <summary>
        /// Exclusion List
        /// </summary>
        private List<ExclusionItem> exclusionList;
        /// <summary>
        /// Version of the JSON file
        /// </summary>
        private string version;

        /// <summary>
        /// Defintion for the list containing the product names for which the exclusion list would be applicable.
        /// </summary>
        public List<NamePattern> ExclusionPattern
        {
            // Returned as stored, so a null left by the JSON reaches the caller unchanged;
            // GetExclusions then calls FirstOrDefault on it and fails for lack of a pattern list.
            get
            {
                return exclusionPattern;
            }
            set
            {
                exclusionPattern = value;
            }
        }
        /// <summary>
        /// Definition for the exclusion list
        /// </summary>
        public List<ExclusionItem> ExclusionList
        {
            // Entries are filtered by drive type and formatted in list order, so the order in the
            // JSON is the order of the output lines.
            get
            {
                return exclusionList;
            }
            set
            {
                exclusionList = value;
            }
        }
        /// <summary>
        /// Definition for the Version of the JSON file
        /// </summary>
        public string Version
        {
            // Compared ordinal and case-sensitive against the configured ExclusionListJsonVersion;
            // any difference, including a null here, makes GetExclusions throw.
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }
    }
}
