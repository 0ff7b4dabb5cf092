-- The client sync tables the sync engine reads (022): the sync definitions, the synchronized
-- tables with their keys and event scripts, the database version per definition and the
-- in-progress flag. Runs again after every upgrade, so it only creates what is missing.
CREATE TABLE IF NOT EXISTS SyncDefinition (
    SD_ID INTEGER PRIMARY KEY,
    SD_DEFINITION TEXT NOT NULL,
    SD_SEQNO INTEGER NOT NULL DEFAULT 0
)
;
CREATE TABLE IF NOT EXISTS SyncTable (
    ST_ID INTEGER PRIMARY KEY,
    SD_ID INTEGER NOT NULL,
    ST_SCHEMA TEXT,
    ST_TABLE TEXT NOT NULL,
    ST_UPLOADSCHEMA TEXT,
    ST_UPLOADTABLE TEXT,
    ST_SEQNO INTEGER NOT NULL DEFAULT 0,
    ST_CHANGED INTEGER NOT NULL DEFAULT 0
)
;
CREATE TABLE IF NOT EXISTS SyncTableKey (
    ST_ID INTEGER NOT NULL,
    STK_FIELD TEXT NOT NULL
)
;
CREATE TABLE IF NOT EXISTS SyncScript (
    ST_ID INTEGER NOT NULL,
    SS_EVENT TEXT NOT NULL,
    SS_SCRIPT TEXT
)
;
CREATE TABLE IF NOT EXISTS DatabaseInfo (
    DI_SyncDefinition TEXT NOT NULL,
    DI_Version INTEGER NOT NULL DEFAULT 0,
    DI_BugfixVersion INTEGER NOT NULL DEFAULT 0
)
;
CREATE TABLE IF NOT EXISTS SyncInfo (
    SyncInProgress INTEGER
)
;
-- The names of the synchronized blob files (028 reads them before the first upgrade).
CREATE TABLE IF NOT EXISTS StorageFileNames (
    StorageFilename TEXT PRIMARY KEY
)
;
-- The engine always sends the default definition SD_default and needs its version row; the
-- server's upgrade scripts bring the rest.
INSERT INTO SyncDefinition (SD_DEFINITION, SD_SEQNO)
SELECT 'SD_default', 0 WHERE NOT EXISTS (SELECT 1 FROM SyncDefinition WHERE SD_DEFINITION = 'SD_default')
;
INSERT INTO DatabaseInfo (DI_SyncDefinition, DI_Version, DI_BugfixVersion)
SELECT 'SD_default', 0, 0 WHERE NOT EXISTS (SELECT 1 FROM DatabaseInfo WHERE DI_SyncDefinition = 'SD_default')
