namespace Migration
{
    using System.Collections.Generic;

    /// <summary>The settings migration as 025's migration worker drives it.</summary>
    public interface ISettingsMigrationController
    {
        event SettingsMigrationStartEventHandler SettingsMigrationStartEvent;

        void StartSettingsMigration(List<string> selectedSettings);

        void StartSettingsMigrationOnOldPC();

        void CancelSettingsMigration();

        int GetSettingsMigrationProgress(List<string> selectedSettings);
    }
}
