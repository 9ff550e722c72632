/*
 * Hands out the edition-specific IFactoryHelper that FactoryConstant and the rest of the code go
 * through. GetInstance reads the shared ProjectType, detects it first if it is still None, then
 * lazily creates and caches one helper per edition. Setting ProjectType before a call changes
 * which cached helper later calls receive.
 */
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.FactoryHelper
{
    /// <summary>
    /// Torritix factory helper.
    /// </summary>
    public sealed class FactoryHelper
    {
        /// <summary>
        /// Each edition keeps its own cached helper, created on first request and reused
        /// afterwards.
        /// </summary>
        private static CommercialHelper _commercialInstance;
        private static ConsumerHelper _consumerInstance;
        private static ProManageHelper _promanageInstance;

        public static EProjectType ProjectType { get; set; }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns></returns>
        public static IFactoryHelper GetInstance()
        {
            // Detection runs only while ProjectType is None, and its result is stored, so later
            // calls skip it; the product code from the out parameter is ignored.
            if (ProjectType == EProjectType.None)
            {
                string invalidProductCode = string.Empty;
                ProjectType = ProjectTypeUtility.CurrentEProjectType(out invalidProductCode);
            }

            if (ProjectType == EProjectType.Commercial)
            {
                if (_commercialInstance == null)
                {
                    _commercialInstance = new CommercialHelper();
                }
                return _commercialInstance;
            }
            else if (ProjectType == EProjectType.ProManage)
            {
                if (_promanageInstance == null)
                {
                    _promanageInstance = new ProManageHelper();
                }
                return _promanageInstance;
            }
            else
            {
                // Any type other than Commercial or ProManage, None included, gets the consumer
                // helper.
                if (_consumerInstance == null)
                {
                    _consumerInstance = new ConsumerHelper();
                }
                return _consumerInstance;
            }
        }
    }
}
