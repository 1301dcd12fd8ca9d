-- Stands in for SQL Server Agent's job tables in msdb (msdb.dbo.sysjobs, sysjobs_view and sysjobsteps): the SQL Server
-- stand-in keeps them in the database, runs this file after the schema when it creates a new database file, and
-- maps msdb.dbo.sysjobs/sysjobs_view to msdb_sysjobs and msdb.dbo.sysjobsteps to msdb_sysjobsteps. It runs no job:
-- msdb.dbo.sp_update_job only switches msdb_sysjobs.enabled. The alarm job runs the three alarm procedures on this
-- database, a step each (AlarmService.GetJobInfos finds it by its step commands); it starts disabled.
CREATE TABLE msdb_sysjobs (
    job_id uniqueidentifier NOT NULL PRIMARY KEY,
    name nvarchar(128) NOT NULL,
    enabled tinyint NOT NULL,
    description nvarchar(512) NULL,
    date_created datetime NOT NULL,
    date_modified datetime NOT NULL
)
GO
CREATE TABLE msdb_sysjobsteps (
    job_id uniqueidentifier NOT NULL,
    step_id int NOT NULL,
    step_name nvarchar(128) NOT NULL,
    subsystem nvarchar(40) NOT NULL,
    command nvarchar(max) NULL,
    database_name nvarchar(128) NULL,
    CONSTRAINT PK_msdb_sysjobsteps PRIMARY KEY (job_id, step_id)
)
GO
INSERT INTO msdb_sysjobs (job_id, name, enabled, description, date_created, date_modified) VALUES
    ('6B1F3C2A-5D4E-4F60-8A71-92B3C4D5E601', N'AlarmJob', 0, N'Generates the alarm records', GETDATE(), GETDATE())
GO
INSERT INTO msdb_sysjobsteps (job_id, step_id, step_name, subsystem, command, database_name) VALUES
    ('6B1F3C2A-5D4E-4F60-8A71-92B3C4D5E601', 1, N'GenerateSingleAlarmRecord', N'TSQL', N'exec GenerateSingleAlarmRecord', DB_NAME()),
    ('6B1F3C2A-5D4E-4F60-8A71-92B3C4D5E601', 2, N'GenerateOrAlarmRecord', N'TSQL', N'exec GenerateOrAlarmRecord', DB_NAME()),
    ('6B1F3C2A-5D4E-4F60-8A71-92B3C4D5E601', 3, N'GenerateAndAlarmRecord', N'TSQL', N'exec GenerateAndAlarmRecord', DB_NAME())
GO
