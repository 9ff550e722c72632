ALTER TABLE MigrationStatus ADD COLUMN auditStatus TEXT;
ALTER TABLE MigrationStatus ADD COLUMN auditSource TEXT;
UPDATE Version SET version = 2;
