using System;


namespace pelveRex.Common.Client.Drivers.Models
{
    [Serializable()]
    public class InventoryObject
    {
        public enum TYPE
        {
            NONE = 0,
            PNP = 1,
            MSI = 2,
            REG = 3,
        }

        /// <summary>
        /// Zero is the default, so an object that was never matched reads as NONE.
        /// </summary>
        public enum MATCH_TYPE
        {
            NONE = 0,
            MATCH_INF_PNP = 1,
            MATCH_PKG_PNP = 2,
            MATCH_PKG_MSII = 3,
            MATCH_PKG_MSIU = 4,
        }


        /// <summary>
        /// Device name or package Display name.
        /// </summary>
        public string Name;
        /// <summary>
        /// Hardware or Upgrade ID.
        /// </summary>
        public string ID;

        /// <summary>
        /// An existing driver.
        /// </summary>
        public object Existing;

        /// <summary>
        /// The downloadable driver from Torritix.
        /// </summary>
        public object Newest;

        /// <summary>
        /// Driver match type.
        /// </summary>
        public MATCH_TYPE MatchType;

        /// <summary>
        /// Object Type.
        /// </summary>
        public TYPE Type; 
    
    }
}
