namespace Migration
{
    /// <summary>Raised on the old PC when the new PC's settings list arrives and the export starts.</summary>
    public delegate void SettingsMigrationStartEventHandler();
}
