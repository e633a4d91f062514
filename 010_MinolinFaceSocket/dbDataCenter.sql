-- Schema of the dbDataCenter database on SQL Server (the default database of Settings.DatabaseName).
-- dbo.tblInOutData holds one row per attendance record; Minolin.Face.Socket's Utility reads and
-- writes it (MinolinFaceService stores device records in it, the text export marks them read).
-- Run once with sqlcmd or SQL Server Management Studio: sqlcmd -S . -E -i dbDataCenter.sql

IF DB_ID(N'dbDataCenter') IS NULL
    CREATE DATABASE dbDataCenter;
GO

USE dbDataCenter;
GO

IF OBJECT_ID(N'dbo.tblInOutData', N'U') IS NULL
CREATE TABLE dbo.tblInOutData
(
    CardID      bigint    NOT NULL,                 -- the user's enroll number on the device
    [Date]      int       NOT NULL,                 -- yyMMdd, e.g. 130409 for 2013-04-09
    [Time]      int       NOT NULL,                 -- HHmmss, e.g. 140509 for 14:05:09
    InOutType   tinyint   NOT NULL,                 -- 0xE2 Enter, 0xEB Exit, 0xCA Service, 0xCC Mission, 0xEC Vacation, 0xED Normal
    ReaderType  tinyint   NOT NULL,                 -- always 8
    DeviceName  nchar(50) NOT NULL,
    ReadCounter int       NOT NULL
        CONSTRAINT DF_tblInOutData_ReadCounter DEFAULT (0),  -- 0 new, 1 written to the text export
    -- A second insert of the same record fails with "Cannot insert duplicate key", which the
    -- callers take as "already stored".
    CONSTRAINT PK_tblInOutData PRIMARY KEY (CardID, [Date], [Time])
);
GO
