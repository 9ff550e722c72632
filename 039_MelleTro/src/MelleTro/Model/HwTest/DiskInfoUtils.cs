/*
 * Collects the machine's physical disks and their logical volumes once, at construction, and
 * reports which disks and volumes are HDD or SSD. The local pass must run before the logical pass,
 * because the logical pass walks the local disk list and classifies each volume by the HDD and SSD
 * ID lists the first pass built. Results are exposed through flags and through getters that return
 * the internal collections themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleTro.Model.HwTest {
    class DiskInfoUtils {
        private const string className = "DiskInfoUtils";
        public bool HasHDD { get; private set; }
        public bool HasNonHDD { get; private set; }
        public bool HasSSD { get; private set; }
        public bool HasNonSSD { get; private set; }

        /// <summary>
        /// Distinct disks with a nonzero size, in enumeration order.
        /// </summary>
        private IList<ASRTLocalDiskInfo> localDiskInfoList 
            = new List<ASRTLocalDiskInfo>();
        /// <summary>
        /// Maps a disk ID to its volumes; a disk with no new volumes gets no entry.
        /// </summary>
        private Dictionary<string, IList<ASRTLogicalDiskInfo>> logicalDiskInfoDic  
            = new Dictionary<string, IList<ASRTLogicalDiskInfo>>();
        private IList<string> localHddIdList 
            = new List<string>();
        private IList<string> logicalHddIdList 
            = new List<string>();
        private IList<string> localSSDIdList
            = new List<string>();
        private IList<string> logicalSSDIdList
            = new List<string>();

        public DiskInfoUtils(ASHWTest hwTest) {
            DumpLocalDiskList(hwTest);
            DumpLogicalDiskList(hwTest);
        }

        private void DumpLocalDiskList(ASHWTest hwTest) {
            foreach (var diskInfo in hwTest.LocalDiskInfoEnum()) {
                // Zero-size entries are skipped and counted nowhere, so they affect none of the
                // flags.
                if (diskInfo.TotalSize == 0) {
                    continue;
                }

                var retype = new ASRTLocalDiskInfo(diskInfo);
                // Duplicates are detected through ASRTLocalDiskInfo equality and skipped before
                // their ID reaches either type list.
                if (localDiskInfoList.Contains(retype)) {
                    continue;
                }
                localDiskInfoList.Add(retype);
                if (diskInfo.Type == ASHWTest.CLIENT_LOCAL_DISK_TYPE.CLIENT_LOCAL_DISK_HDD) {
                    localHddIdList.Add(diskInfo.DiskID);
                }
                // SATA SSD, NVMe SSD and Intel RST NVMe all count as SSD; a disk of any other type
                // lands in neither ID list.
                if (diskInfo.Type == ASHWTest.CLIENT_LOCAL_DISK_TYPE.CLIENT_LOCAL_DISK_SATA_SSD
                    || diskInfo.Type == ASHWTest.CLIENT_LOCAL_DISK_TYPE.CLIENT_LOCAL_DISK_NVME_SSD
                    || diskInfo.Type == ASHWTest.CLIENT_LOCAL_DISK_TYPE.CLIENT_LOCAL_DISK_INTEL_RST_NVME) {
                    localSSDIdList.Add(diskInfo.DiskID);
                }
            }

            this.HasHDD = (localHddIdList != null && localHddIdList.Count > 0) ? true : false;
            // HasNonHDD is false only when at least one HDD exists and every kept disk is one. Two
            // disks with one HDD give HasHDD true and HasNonHDD true, and no disks give HasHDD
            // false and HasNonHDD true. The SSD flags follow the same rule.
            this.HasNonHDD = (HasHDD && localDiskInfoList.Count == localHddIdList.Count) ? false : true;

            this.HasSSD = (localSSDIdList != null && localSSDIdList.Count > 0) ? true : false;
            this.HasNonSSD = (HasSSD && localDiskInfoList.Count == localSSDIdList.Count) ? false : true;
        }

        private void DumpLogicalDiskList(ASHWTest hwTest) {
            var logicalDiskIdHashSet = new HashSet<string>();

            foreach (var diskInfo in localDiskInfoList) {
                var diskId = diskInfo.DiskID;
                var isHdd = IsHdd(diskId);
                var isSSD = IsSSD(diskId);

                IList<ASRTLogicalDiskInfo> logicalDiskInfoList = new List<ASRTLogicalDiskInfo>();
                foreach (var logicalDiskInfo in hwTest.LogicalDiskInfoEnum(diskId)) {
                    // Volume names are de-duplicated across all disks, so a volume reported under
                    // two disks is attached only to the first disk enumerated.
                    if (logicalDiskIdHashSet.Contains(logicalDiskInfo.Name)) {
                        continue;
                    }
                    logicalDiskIdHashSet.Add(logicalDiskInfo.Name);
                    // Volumes take their disk's type, and a disk in neither ID list adds its
                    // volumes to neither logical list.
                    if (isHdd) {
                        logicalHddIdList.Add(logicalDiskInfo.Name);
                    }
                    if (isSSD) {
                        logicalSSDIdList.Add(logicalDiskInfo.Name);
                    }
                    logicalDiskInfoList.Add(new ASRTLogicalDiskInfo(logicalDiskInfo));
                }

                if (logicalDiskInfoList.Count > 0) {
                    logicalDiskInfoDic.Add(diskId, logicalDiskInfoList);
                }
            }
        }

        private bool IsHdd(string diskID) {
            if (!localHddIdList.Contains(diskID)) {
                return false;
            }
            return true;
        }
        
        private bool IsSSD(string diskID) {
            if (!localSSDIdList.Contains(diskID)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the live list, so changes made by a caller alter this object's state.
        /// </summary>
        public IList<string> GetLocalHddIdList() {
            return localHddIdList;
        }
        
        public IList<string> GetLocalSSDIdList() {
            return localSSDIdList;
        }

        public IList<string> GetLogicalHddList() {
            return logicalHddIdList;
        }

        public Dictionary<string, IList<ASRTLogicalDiskInfo>> GetLogicalDiskList() {
            return logicalDiskInfoDic;
        }

    }
}
