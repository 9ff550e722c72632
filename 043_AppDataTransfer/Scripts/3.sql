ALTER TABLE DriveMapping ADD COLUMN oldPCDriveSize TEXT;
ALTER TABLE DriveMapping ADD COLUMN newPCDriveSize TEXT;
UPDATE Version SET version = 3;
