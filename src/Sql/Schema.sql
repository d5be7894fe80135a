-- Schema of the events module (SQL Server). Em2sSqlDatabase runs it batch by batch (GO) on a database
-- that is behind the module's version, then records that version in [DatabaseVersion].
CREATE TABLE [DatabaseVersion] (
    [Version] int NOT NULL
)
GO
-- The model's entities (the host writes them): only the columns the event queries read.
CREATE TABLE [Object] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [StartConfigurationVersionId] int NOT NULL,
    [EndConfigurationVersionId] int NULL
)
GO
CREATE TABLE [EventStatusChangeReason] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [GroupId] int NOT NULL,
    [StatusId] tinyint NOT NULL,
    [Name] nvarchar(200) NOT NULL,
    [Order] int NOT NULL,
    [IsDeleted] bit NOT NULL
)
GO
CREATE TABLE [EventDataGenerator] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DefinitionId] uniqueidentifier NOT NULL,
    [EntityId] uniqueidentifier NOT NULL,
    [LastComputedTime] datetime2 NULL
)
GO
CREATE TABLE [Event] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DataGeneratorId] int NOT NULL REFERENCES [EventDataGenerator] ([Id]),
    [DetectedTime] datetime2 NOT NULL,
    [StartTime] datetime2 NOT NULL,
    [EndTime] datetime2 NOT NULL,
    [Severity] tinyint NOT NULL,
    [Quantification] float NOT NULL,
    [StatusId] tinyint NOT NULL,
    [LastStatusChangeReason] int NULL,
    [LastStatusChangeDateTime] datetime2 NULL
)
GO
CREATE TABLE [EventOccurrence] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EventId] int NOT NULL REFERENCES [Event] ([Id]),
    [StartTime] datetime2 NOT NULL,
    [EndTime] datetime2 NULL,
    [Quantification] float NOT NULL,
    [Source] tinyint NOT NULL,
    [SourceDetail] nvarchar(max) NULL,
    [IsClosed] bit NOT NULL,
    [Severity] tinyint NOT NULL
)
GO
CREATE TABLE [EventChangeLog] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DateTime] datetime2 NOT NULL,
    [Type] tinyint NOT NULL,
    [Source] tinyint NOT NULL,
    [OldValue] varchar(50) NOT NULL,
    [NewValue] varchar(50) NOT NULL,
    [EventId] int NOT NULL REFERENCES [Event] ([Id]),
    [Comment] varchar(max) NULL,
    [UserName] varchar(50) NULL
)
GO
