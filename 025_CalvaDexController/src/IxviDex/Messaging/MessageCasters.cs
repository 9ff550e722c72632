using CdmMessaging;

namespace IxviDex.Messaging
{
    /// <summary>Casts a routed message to the request type its worker method handles.</summary>
    public static class CompatibilityMigrationCaster
    {
        public static MimeLio.Compatibility.In.Migration CastToCompatibilityMigration(MessageBase message)
        {
            return (MimeLio.Compatibility.In.Migration)message;
        }
    }

    public static class InitCaster
    {
        public static MimeLio.MigrationInfo.In.Init CastToInit(MessageBase message)
        {
            return (MimeLio.MigrationInfo.In.Init)message;
        }
    }

    public static class SetDriveMappingCaster
    {
        public static MimeLio.MigrationInfo.In.SetDriveMapping CastToSetDriveMapping(MessageBase message)
        {
            return (MimeLio.MigrationInfo.In.SetDriveMapping)message;
        }
    }

    public static class FolderTreeDetailsCaster
    {
        public static MimeLio.MigrationInfo.In.FolderTreeDetails CastToFolderTreeDetails(MessageBase message)
        {
            return (MimeLio.MigrationInfo.In.FolderTreeDetails)message;
        }
    }

    public static class SpaceInfoCaster
    {
        public static MimeLio.MigrationInfo.In.RecalculateSpaceInformation CastToSpaceInfo(MessageBase message)
        {
            return (MimeLio.MigrationInfo.In.RecalculateSpaceInformation)message;
        }
    }
}
