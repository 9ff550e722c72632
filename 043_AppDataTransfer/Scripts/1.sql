CREATE TABLE IF NOT EXISTS Version (version INTEGER NOT NULL PRIMARY KEY);
INSERT INTO Version (version) VALUES (1);
CREATE TABLE IF NOT EXISTS MigrationStatus (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    role TEXT,
    migrationState TEXT NOT NULL,
    detailedStatus TEXT,
    sessionId TEXT,
    migratedFrom TEXT,
    runTime TEXT,
    timeCreated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    timeUpdated DATETIME);
CREATE TABLE IF NOT EXISTS MigrationStatusAudit (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    migrationId INTEGER NOT NULL,
    status TEXT NOT NULL,
    timeCreated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS DriveMapping (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    oldPCDrive TEXT NOT NULL,
    newPCDrive TEXT NOT NULL,
    newPCDriveType TEXT NOT NULL,
    oldPCDriveType TEXT NOT NULL,
    selected BOOLEAN NOT NULL,
    migrationId INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS DriveSpaceInfo (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    newPCDrive TEXT NOT NULL,
    newPCDriveOccupiedSize INTEGER NOT NULL,
    newPCDriveTotalSize INTEGER NOT NULL,
    migrationId INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS FileTransferResults (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    migrationId INTEGER NOT NULL,
    path TEXT NOT NULL,
    entity TEXT NOT NULL,
    parent INTEGER NOT NULL,
    isReplaced BOOLEAN NOT NULL,
    isSkipped BOOLEAN NOT NULL,
    replacedSize INTEGER NOT NULL,
    skippedSize INTEGER NOT NULL,
    skippingReason TEXT,
    errorCode INTEGER);
CREATE UNIQUE INDEX IF NOT EXISTS IX_MigrationIdPath ON FileTransferResults (migrationId, path);
CREATE TABLE IF NOT EXISTS MigrationFileCount (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    migrationId INTEGER NOT NULL,
    successFilesCount INTEGER NOT NULL,
    backedupFilesCount INTEGER NOT NULL,
    skippedFilesCount INTEGER NOT NULL,
    alreadyExistingFilesCount INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS RealTimeTransferStatistics (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    migrationId INTEGER NOT NULL,
    drive TEXT,
    completedTransferSizePerDrive INTEGER NOT NULL,
    alreadyExistingSizePerDrive INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS SettingMigrationStatus (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    migrationId INTEGER NOT NULL,
    settingName TEXT NOT NULL,
    status TEXT,
    result TEXT,
    errorCode INTEGER NOT NULL DEFAULT 0);
