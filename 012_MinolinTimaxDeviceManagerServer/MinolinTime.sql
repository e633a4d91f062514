-- Schema of the MinolinTime database on SQL Server (the default database of
-- Setting.TimeConnectionString), with the tables and columns the SQL of src/Common/Utility.cs names:
-- TimeExists, TimeInsert (the service's online punches and scheduled download, the UI's export to
-- database). Records are matched to people by [User].PersonelCode = the user ID on the device.
-- The in/out database (dbDataCenter, table tblInOutData) is created by
-- ../010_MinolinFaceSocket/dbDataCenter.sql.
-- Run once with sqlcmd or SQL Server Management Studio: sqlcmd -S . -E -i MinolinTime.sql

IF DB_ID(N'MinolinTime') IS NULL
    CREATE DATABASE MinolinTime;
GO

USE MinolinTime;
GO

IF OBJECT_ID(N'dbo.[User]', N'U') IS NULL
CREATE TABLE dbo.[User]
(
    UserID       int          NOT NULL PRIMARY KEY,
    PersonelCode nvarchar(20) NOT NULL              -- digits only: compared with a bigint and cast to int
);
GO

IF OBJECT_ID(N'dbo.Traffic', N'U') IS NULL
CREATE TABLE dbo.Traffic
(
    UserID         int      NOT NULL,               -- [User].UserID
    [Date]         datetime NOT NULL,               -- punch time, seconds dropped
    TrafficeTypeID tinyint  NOT NULL,               -- 1 General, 2 Enter, 3 Exit, 4 Vacation, 5 Mission, 6 ServiceDelay
    Deleted        bit      NOT NULL                -- written as 0
);
GO

IF OBJECT_ID(N'dbo.UserDailyInfo', N'U') IS NULL
CREATE TABLE dbo.UserDailyInfo
(
    UserID  int      NOT NULL,                      -- [User].UserID
    [Date]  datetime NOT NULL,                      -- midnight of the day
    IsValid bit      NOT NULL                       -- set to 0 when a punch of that day is added
);
GO
