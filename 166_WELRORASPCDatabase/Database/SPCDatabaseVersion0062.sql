-- Creates the SPC database, version 62: the tables, views, function and procedures that the
-- program's EF model (SPCDatabase.csdl/.ssdl/.msl in WELRORA.SPCDatabase) and its SQL use.
-- Written from the entity classes of WELRORA.SPCDatabase and from the SQL the program sends.
--
-- Script variables (sqlcmd syntax), set by the caller before it runs the batches:
--   $(DatabaseName)       name of the new database, e.g. SPCDatabase
--   $(DatabaseDirectory)  folder of the .mdf/.ldf files; empty: the server's default folder
-- Batches are separated by lines holding only GO, e.g.:
--   sqlcmd -S .\SQLEXPRESS -E -v DatabaseName=SPCDatabase DatabaseDirectory=C:\Data -i SPCDatabaseVersion0062.sql
-- Date columns hold days since 1980-01-01, time columns milliseconds since midnight.

USE [master]
GO
DECLARE @name sysname = N'$(DatabaseName)';
DECLARE @dir nvarchar(260) = N'$(DatabaseDirectory)';
DECLARE @sql nvarchar(max);
IF @dir = N''
    SET @sql = N'CREATE DATABASE ' + QUOTENAME(@name);
ELSE
BEGIN
    IF RIGHT(@dir, 1) = N'\' SET @dir = LEFT(@dir, LEN(@dir) - 1);
    SET @sql = N'CREATE DATABASE ' + QUOTENAME(@name)
        + N' ON PRIMARY (NAME = ' + QUOTENAME(@name) + N', FILENAME = ' + N'''' + REPLACE(@dir + N'\' + @name + N'.mdf', N'''', N'''''') + N'''' + N')'
        + N' LOG ON (NAME = ' + QUOTENAME(@name + N'_log') + N', FILENAME = ' + N'''' + REPLACE(@dir + N'\' + @name + N'_log.ldf', N'''', N'''''') + N'''' + N')';
END
EXEC sp_executesql @sql;
GO
USE [$(DatabaseName)]
GO

CREATE TABLE [dbo].[CURU_CurrentUserUnits] (
    [CURU_CurrentUserUnits_ResultNr] tinyint NOT NULL,
    [CURU_CurrentUserUnit_UnitName] nvarchar(max) NOT NULL,
    [CURU_CurrentUserUnit_UnitFactor] float NOT NULL,
    [CURU_CurrentUserUnit_UnitPicture] nvarchar(max) NOT NULL,
    [CURU_CurrentUserUnit_Unit] nvarchar(max) NOT NULL,
    [CURU_CurrentUserUnit_Decimals] tinyint NOT NULL,
    CONSTRAINT [PK_CURU_CurrentUserUnits] PRIMARY KEY CLUSTERED ([CURU_CurrentUserUnits_ResultNr])
);
GO
CREATE TABLE [dbo].[FFLD_FormFields] (
    [FFLD_FormNr] int NOT NULL,
    [FFLD_FieldNr] int NOT NULL,
    [FFLD_LineNr] int NOT NULL,
    [FFLD_BarcodeParser] varbinary(max) NULL,
    [FFLD_Filter] bit NOT NULL,
    CONSTRAINT [PK_FFLD_FormFields] PRIMARY KEY CLUSTERED ([FFLD_FormNr], [FFLD_FieldNr])
);
GO
CREATE TABLE [dbo].[FIELD_Fields] (
    [FIELD_FieldNr] int IDENTITY(1,1) NOT NULL,
    [FIELD_Name] nvarchar(max) NOT NULL,
    [FIELD_Control] tinyint NOT NULL,
    [FIELD_InputMask] nvarchar(max) NULL,
    [FIELD_ValuesTesterSpecific] bit NOT NULL,
    CONSTRAINT [PK_FIELD_Fields] PRIMARY KEY CLUSTERED ([FIELD_FieldNr])
);
GO
CREATE TABLE [dbo].[FITM_FieldItems] (
    [FITM_FieldNr] int NOT NULL,
    [FITM_ItemNr] int NOT NULL,
    [FITM_Value] nvarchar(max) NOT NULL,
    [FITM_IndexNr] int NOT NULL,
    CONSTRAINT [PK_FITM_FieldItems] PRIMARY KEY CLUSTERED ([FITM_FieldNr], [FITM_ItemNr])
);
GO
CREATE TABLE [dbo].[FITS_FieldItemsNotForTester] (
    [FITS_FieldNr] int NOT NULL,
    [FITS_ItemNr] int NOT NULL,
    [FITS_TesterSettingNr] int NOT NULL,
    CONSTRAINT [PK_FITS_FieldItemsNotForTester] PRIMARY KEY CLUSTERED ([FITS_FieldNr], [FITS_ItemNr], [FITS_TesterSettingNr])
);
GO
CREATE TABLE [dbo].[FORM_Forms] (
    [FORM_FormNr] int IDENTITY(1,1) NOT NULL,
    [FORM_Name] nvarchar(max) NOT NULL,
    [FORM_Description] nvarchar(max) NULL,
    [FORM_Barcode] nvarchar(max) NULL,
    [FORM_LimitSamples] bit NOT NULL,
    [FORM_NrSamples] int NULL,
    [FORM_AutoPrint] bit NOT NULL,
    [FORM_MethodNr] int NULL,
    CONSTRAINT [PK_FORM_Forms] PRIMARY KEY CLUSTERED ([FORM_FormNr])
);
GO
CREATE TABLE [dbo].[FOTS_FormsNotForTester] (
    [FOTS_TesterSettingNr] int NOT NULL,
    [FOTS_FormNr] int NOT NULL,
    CONSTRAINT [PK_FOTS_FormsNotForTester] PRIMARY KEY CLUSTERED ([FOTS_TesterSettingNr], [FOTS_FormNr])
);
GO
CREATE TABLE [dbo].[MACR_AutomationEntries] (
    [MACR_AutomationNr] int NOT NULL,
    [MACR_IndexNr] int NOT NULL,
    [MACR_EntryNr] int NOT NULL,
    [MACR_EntryParentNr] int NOT NULL,
    [MACR_ToPatternNr] int NULL,
    [MACR_ToFiducialNr] int NULL,
    [MACR_ToInstanceNr] int NULL,
    [MACR_CommandType] tinyint NOT NULL,
    [MACR_CommandParameters] varbinary(max) NULL,
    [MACR_DefinitionNr] int NULL,
    CONSTRAINT [PK_MACR_AutomationEntries] PRIMARY KEY CLUSTERED ([MACR_AutomationNr], [MACR_IndexNr])
);
GO
CREATE TABLE [dbo].[MACR_Automations] (
    [MACR_AutomationNr] int IDENTITY(1,1) NOT NULL,
    [MACR_AutomationName] nvarchar(max) NOT NULL,
    [MACR_Automationremark] nvarchar(max) NULL,
    [MACR_ApplicationName] nvarchar(max) NULL,
    [MACR_Continuous] bit NOT NULL,
    [MACR_BarCode] nvarchar(max) NULL,
    [MACR_MaxSpeed] varbinary(max) NULL,
    [MACR_LowSpeed] varbinary(max) NULL,
    [MACR_SaveZHeight] float NOT NULL,
    [MACR_RunAutomationParameters] varbinary(max) NULL,
    [MACR_Automation] varbinary(max) NULL,
    CONSTRAINT [PK_MACR_Automations] PRIMARY KEY CLUSTERED ([MACR_AutomationNr])
);
GO
CREATE TABLE [dbo].[MACR_Fiducial] (
    [MACR_AutomationNr] int NOT NULL,
    [MACR_FiducialNr] int NOT NULL,
    [MACR_FiducialName] nvarchar(max) NOT NULL,
    [MACR_FiducialParameters] varbinary(max) NULL,
    CONSTRAINT [PK_MACR_Fiducial] PRIMARY KEY CLUSTERED ([MACR_AutomationNr], [MACR_FiducialNr])
);
GO
CREATE TABLE [dbo].[MACR_FiducialEntries] (
    [MACR_AutomationNr] int NOT NULL,
    [MACR_FiducialNr] int NOT NULL,
    [MACR_IndexNr] int NOT NULL,
    [MACR_EntryNr] int NOT NULL,
    [MACR_EntryParentNr] int NOT NULL,
    [MACR_InstanceNr] int NOT NULL,
    [MACR_ToPatternNr] int NULL,
    [MACR_ToFiducialNr] int NULL,
    [MACR_ToInstanceNr] int NULL,
    [MACR_DefinitionNr] int NULL,
    [MACR_CommandType] tinyint NOT NULL,
    [MACR_CommandParameters] varbinary(max) NULL,
    CONSTRAINT [PK_MACR_FiducialEntries] PRIMARY KEY CLUSTERED ([MACR_AutomationNr], [MACR_FiducialNr], [MACR_IndexNr])
);
GO
CREATE TABLE [dbo].[MACR_PatternEntries] (
    [MACR_AutomationNr] int NOT NULL,
    [MACR_PatternNr] int NOT NULL,
    [MACR_IndexNr] int NOT NULL,
    [MACR_EntryNr] int NOT NULL,
    [MACR_EntryParentNr] int NOT NULL,
    [MACR_ToPatternNr] int NULL,
    [MACR_ToFiducialNr] int NULL,
    [MACR_ToInstanceNr] int NULL,
    [MACR_CommandType] tinyint NOT NULL,
    [MACR_CommandParameters] varbinary(max) NULL,
    [MACR_DefinitionNr] int NULL,
    CONSTRAINT [PK_MACR_PatternEntries] PRIMARY KEY CLUSTERED ([MACR_AutomationNr], [MACR_PatternNr], [MACR_IndexNr])
);
GO
CREATE TABLE [dbo].[MACR_Patterns] (
    [MACR_AutomationNr] int NOT NULL,
    [MACR_PatternNr] int NOT NULL,
    [MACR_PatternName] nvarchar(max) NOT NULL,
    [MACR_PatternDescription] nvarchar(max) NULL,
    [MACR_PatternType] tinyint NOT NULL,
    CONSTRAINT [PK_MACR_Patterns] PRIMARY KEY CLUSTERED ([MACR_AutomationNr], [MACR_PatternNr])
);
GO
CREATE TABLE [dbo].[MACR_SampleDefinitions] (
    [MACR_AutomationNr] int NOT NULL,
    [MACR_DefinitionNr] int NOT NULL,
    [MACR_DefinitionDescription] nvarchar(max) NOT NULL,
    [MACR_FormNr] int NULL,
    [MACR_MethodNr] int NULL,
    CONSTRAINT [PK_MACR_SampleDefinitions] PRIMARY KEY CLUSTERED ([MACR_AutomationNr], [MACR_DefinitionNr])
);
GO
CREATE TABLE [dbo].[MATS_AutomationsNotForTester] (
    [MATS_AutomationNr] int NOT NULL,
    [MATS_TesterSettingNr] int NOT NULL,
    CONSTRAINT [PK_MATS_AutomationsNotForTester] PRIMARY KEY CLUSTERED ([MATS_AutomationNr], [MATS_TesterSettingNr])
);
GO
CREATE TABLE [dbo].[MEAS_Measurements] (
    [MEAS_Index] bigint IDENTITY(1,1) NOT NULL,
    [MEAS_SampleNr] int NOT NULL,
    [MEAS_MeasurementNr] int NOT NULL,
    [MEAS_StartDate] int NULL,
    [MEAS_StartTime] int NULL,
    [MEAS_EndDate] int NULL,
    [MEAS_EndTime] int NULL,
    [MEAS_MethodHistoryNr] int NULL,
    [MEAS_SensorHistoryNr] int NULL,
    [MEAS_TesterHistoryNr] int NULL,
    [MEAS_UserHistoryNr] int NULL,
    [MEAS_ResultcodeIndex] bigint NULL,
    [MEAS_Percentage] tinyint NULL,
    [MEAS_Remark] nvarchar(max) NULL,
    [MEAS_Disabled] bit NOT NULL,
    [MEAS_AutomationNr] int NULL,
    [MEAS_AutomationPositionNr] int NULL,
    [MEAS_MatrixLocationsIdentifier] nvarchar(max) NULL,
    [MEAS_AutomationDesignation] nvarchar(max) NULL,
    [MEAS_Comparer] float NULL,
    [MEAS_TestTime] float NULL,
    [MEAS_PerformAutograding] bit NOT NULL,
    [MEAS_ToolCounter] int NULL,
    CONSTRAINT [PK_MEAS_Measurements] PRIMARY KEY CLUSTERED ([MEAS_SampleNr], [MEAS_MeasurementNr])
);
GO
CREATE TABLE [dbo].[MEFO_MethodFormSettings] (
    [MEFO_MethodNr] int NOT NULL,
    [MEFO_FormNr] int NOT NULL,
    [MEFO_TestScreenSettings] varbinary(max) NULL,
    [MEFO_SPCSettings] varbinary(max) NULL,
    [MEFO_ShowAllSamples] bit NOT NULL,
    [MEFO_NrOfRepeats] int NOT NULL,
    CONSTRAINT [PK_MEFO_MethodFormSettings] PRIMARY KEY CLUSTERED ([MEFO_MethodNr], [MEFO_FormNr])
);
GO
CREATE TABLE [dbo].[MEGR_MethodGroups] (
    [MEGR_MethodNr] int NOT NULL,
    [MEGR_GroupNr] int NOT NULL,
    CONSTRAINT [PK_MEGR_MethodGroups] PRIMARY KEY CLUSTERED ([MEGR_MethodNr], [MEGR_GroupNr])
);
GO
CREATE TABLE [dbo].[METH_Methods] (
    [METH_MethodNr] int IDENTITY(1,1) NOT NULL,
    [METH_MethodName] nvarchar(max) NOT NULL,
    [METH_MethodType] nvarchar(max) NOT NULL,
    [METH_Destructive] bit NOT NULL,
    [METH_ResultcodeGroupNr] int NULL,
    [METH_AutoResultcode] bit NOT NULL,
    [METH_ResultcodeIndex] bigint NULL,
    [METH_CreationDate] int NULL,
    [METH_CreationTime] int NULL,
    [METH_ModificationDate] int NULL,
    [METH_ModificationTime] int NULL,
    [METH_UserHistoryNr] int NULL,
    [METH_MethodObject] varbinary(max) NULL,
    [METH_SensorMaxForceRange] float NULL,
    [METH_AutomationMethods] bit NOT NULL,
    [METH_FormNr] int NOT NULL,
    [METH_MethodOrderNr] int NOT NULL,
    CONSTRAINT [PK_METH_Methods] PRIMARY KEY CLUSTERED ([METH_MethodNr])
);
GO
CREATE TABLE [dbo].[METS_MethodsNotForTester] (
    [METS_MethodNr] int NOT NULL,
    [METS_TesterSettingNr] int NOT NULL,
    CONSTRAINT [PK_METS_MethodsNotForTester] PRIMARY KEY CLUSTERED ([METS_MethodNr], [METS_TesterSettingNr])
);
GO
CREATE TABLE [dbo].[MEUG_MethodsNotForUserGroup] (
    [MEUG_MethodNr] int NOT NULL,
    [MEUG_UserGroupNr] tinyint NOT NULL,
    CONSTRAINT [PK_MEUG_MethodsNotForUserGroup] PRIMARY KEY CLUSTERED ([MEUG_MethodNr], [MEUG_UserGroupNr])
);
GO
CREATE TABLE [dbo].[MGRP_MethodGroups] (
    [MGRP_GroupNr] int IDENTITY(1,1) NOT NULL,
    [MGRP_GroupName] nvarchar(max) NOT NULL,
    [MGRP_CreationDate] int NULL,
    [MGRP_CreationTime] int NULL,
    [MGRP_ModificationDate] int NULL,
    [MGRP_ModificationTime] int NULL,
    CONSTRAINT [PK_MGRP_MethodGroups] PRIMARY KEY CLUSTERED ([MGRP_GroupNr])
);
GO
CREATE TABLE [dbo].[MHIS_MethodHistory] (
    [MHIS_MethodHistoryNr] int IDENTITY(1,1) NOT NULL,
    [MHIS_MethodNr] int NOT NULL,
    [MHIS_MethodName] nvarchar(max) NOT NULL,
    [MHIS_ModificationDate] int NULL,
    [MHIS_ModificationTime] int NULL,
    [MHIS_ResultcodeGroupNr] int NULL,
    [MHIS_AutoResultcode] bit NOT NULL,
    [MHIS_ResultcodeIndex] bigint NULL,
    [MHIS_UserHistoryNr] int NULL,
    [MHIS_MethodObject] varbinary(max) NULL,
    [MHIS_MethodType] nvarchar(max) NULL,
    [MHIS_Destructive] bit NULL,
    [MHIS_SensorMaxForceRange] float NULL,
    [MHIS_AutomationMethods] bit NOT NULL,
    [MHIS_MethodOrderNr] int NOT NULL,
    CONSTRAINT [PK_MHIS_MethodHistory] PRIMARY KEY CLUSTERED ([MHIS_MethodHistoryNr])
);
GO
CREATE TABLE [dbo].[MRES_MeasurementResults] (
    [MRES_SampleNr] int NOT NULL,
    [MRES_MeasurementNr] int NOT NULL,
    [MRES_ResultNr] tinyint NOT NULL,
    [MRES_SensorHistoryNr] int NULL,
    [MRES_Result] float NOT NULL,
    [MRES_Correlation] float NOT NULL,
    [MRES_Export] bit NOT NULL,
    [MRES_PrimaryKey] bigint IDENTITY(1,1) NOT NULL,
    [MRES_LFL] float NOT NULL,
    [MRES_UFL] float NOT NULL,
    [MRES_LSL] float NOT NULL,
    [MRES_USL] float NOT NULL,
    [MRES_LCL] float NULL,
    [MRES_UCL] float NULL,
    CONSTRAINT [PK_MRES_MeasurementResults] PRIMARY KEY CLUSTERED ([MRES_PrimaryKey])
);
GO
CREATE TABLE [dbo].[MRPO_MeasurementPositions] (
    [MRPO_SampleNr] int NOT NULL,
    [MRPO_MeasurementNr] int NOT NULL,
    [MRPO_X] float NULL,
    [MRPO_Y] float NULL,
    [MRPO_Z] float NULL,
    [MRPO_P] float NULL,
    [MRPO_SX] float NULL,
    [MRPO_SY] float NULL,
    [MRPO_SZ] float NULL,
    [MRPO_SP] float NULL,
    CONSTRAINT [PK_MRPO_MeasurementPositions] PRIMARY KEY CLUSTERED ([MRPO_SampleNr], [MRPO_MeasurementNr])
);
GO
CREATE TABLE [dbo].[MSEN_MethodNotInSensor] (
    [MSEN_SensorSerialNr] nvarchar(50) NOT NULL,
    [MSEN_MethodNr] int NOT NULL,
    CONSTRAINT [PK_MSEN_MethodNotInSensor] PRIMARY KEY CLUSTERED ([MSEN_SensorSerialNr], [MSEN_MethodNr])
);
GO
CREATE TABLE [dbo].[QUER_Queries] (
    [QUER_QueryNr] int IDENTITY(1,1) NOT NULL,
    [QUER_QueryName] nvarchar(max) NOT NULL,
    [QUER_CreationDate] int NULL,
    [QUER_CreationTime] int NULL,
    [QUER_ModificationDate] int NULL,
    [QUER_ModificationTime] int NULL,
    [QUER_Query] varbinary(max) NULL,
    [QUER_UserUnitSettings] bit NOT NULL,
    [QUER_UnitSettings] varbinary(max) NULL,
    [QUER_ReportName] nvarchar(max) NULL,
    CONSTRAINT [PK_QUER_Queries] PRIMARY KEY CLUSTERED ([QUER_QueryNr])
);
GO
CREATE TABLE [dbo].[RCGR_ResultcodeGroups] (
    [RCGR_ResultcodeGroupNr] int IDENTITY(1,1) NOT NULL,
    [RCGR_ResultcodeGroupDescription] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_RCGR_ResultcodeGroups] PRIMARY KEY CLUSTERED ([RCGR_ResultcodeGroupNr])
);
GO
CREATE TABLE [dbo].[RCOD_Resultcodes] (
    [RCOD_ResultcodeGroupNr] int NOT NULL,
    [RCOD_ResultcodeNr] tinyint NOT NULL,
    [RCOD_ResultcodeDescription] nvarchar(max) NOT NULL,
    [RCOD_ResultcodePercentage] bit NOT NULL,
    [RCOD_ResultcodeAction] tinyint NOT NULL,
    [RCOD_Index] bigint IDENTITY(1,1) NOT NULL,
    [RCOD_AutogradePercentage] bit NOT NULL,
    [RCOD_AutogradeScript] varbinary(max) NULL,
    [RCOD_StagePosition] int NULL,
    [RCOD_CameraParameters] varbinary(max) NULL,
    [RCOD_ResultcodeIndex] tinyint NOT NULL,
    [RCOD_Threshold] float NOT NULL,
    [RCOD_KeyIndex] int NULL,
    CONSTRAINT [PK_RCOD_Resultcodes] PRIMARY KEY CLUSTERED ([RCOD_Index])
);
GO
CREATE TABLE [dbo].[SAMP_Samples] (
    [SAMP_SampNr] int IDENTITY(1,1) NOT NULL,
    [SAMP_StartDate] int NULL,
    [SAMP_StartTime] int NULL,
    [SAMP_EndDate] int NULL,
    [SAMP_EndTime] int NULL,
    [SAMP_UserHistoryNr] int NULL,
    [SAMP_MethodHistoryNr] int NULL,
    [SAMP_SensorHistoryNr] int NULL,
    [SAMP_TesterSettingNr] int NULL,
    [SAMP_Remark] nvarchar(max) NULL,
    [SAMP_FormNr] int NULL,
    [SAMP_ComparisonValue] float NOT NULL,
    [SAMP_Export] bit NOT NULL,
    [SAMP_AutoPrint] bit NOT NULL,
    [SAMP_Confirmation] bit NOT NULL,
    CONSTRAINT [PK_SAMP_Samples] PRIMARY KEY CLUSTERED ([SAMP_SampNr])
);
GO
CREATE TABLE [dbo].[SHIS_SensorSettingHistory] (
    [SHIS_SensorHistoryNr] int IDENTITY(1,1) NOT NULL,
    [SHIS_SensorSettingNr] int NOT NULL,
    [SHIS_SensorSerialNr] nvarchar(max) NOT NULL,
    [SHIS_ModificationDate] int NULL,
    [SHIS_ModificationTime] int NULL,
    [SHIS_SensorObject] varbinary(max) NULL,
    [SHIS_MethodNr] int NULL,
    [SHIS_FormNr] int NULL,
    [SHIS_CalibrationMeasurementObject] varbinary(max) NULL,
    [SHIS_CalibrationChange] bit NOT NULL,
    [SHIS_UseInitialPosition] bit NOT NULL,
    [SHIS_InitialPosition] varbinary(max) NULL,
    [SHIS_UseUnloadPosition] bit NOT NULL,
    [SHIS_UnloadPosition] varbinary(max) NULL,
    CONSTRAINT [PK_SHIS_SensorSettingHistory] PRIMARY KEY CLUSTERED ([SHIS_SensorHistoryNr])
);
GO
CREATE TABLE [dbo].[SITM_SampleFieldItems] (
    [SITM_SampleNr] int NOT NULL,
    [SITM_FieldNr] int NOT NULL,
    [SITM_ItemNr] int NOT NULL,
    CONSTRAINT [PK_SITM_SampleFieldItems] PRIMARY KEY CLUSTERED ([SITM_SampleNr], [SITM_FieldNr])
);
GO
CREATE TABLE [dbo].[SSET_SensorSetting] (
    [SSET_SensorSettingNr] int IDENTITY(1,1) NOT NULL,
    [SSET_SensorSerialNr] nvarchar(max) NOT NULL,
    [SSET_CreationDate] int NULL,
    [SSET_CreationTime] int NULL,
    [SSET_ModificationDate] int NULL,
    [SSET_ModificationTime] int NULL,
    [SSET_SensorObject] varbinary(max) NULL,
    [SSET_MethodNr] int NULL,
    [SSET_FormNr] int NULL,
    [SSET_CalibrationMeasurementObject] varbinary(max) NULL,
    [SSET_CalibrationChange] bit NOT NULL,
    [SSET_UseInitialPosition] bit NOT NULL,
    [SSET_InitialPosition] varbinary(max) NULL,
    [SSET_UseUnloadPosition] bit NOT NULL,
    [SSET_UnloadPosition] varbinary(max) NULL,
    CONSTRAINT [PK_SSET_SensorSetting] PRIMARY KEY CLUSTERED ([SSET_SensorSettingNr])
);
GO
CREATE TABLE [dbo].[THIS_TesterSettingHistory] (
    [THIS_TesterHistoryNr] int IDENTITY(1,1) NOT NULL,
    [THIS_TesterSettingNr] int NOT NULL,
    [THIS_TesterSerialNr] nvarchar(max) NOT NULL,
    [THIS_TesterObject] varbinary(max) NULL,
    [THIS_ModificationDate] int NULL,
    [THIS_ModificationTime] int NULL,
    [THIS_TesterDescription] nvarchar(max) NULL,
    [THIS_TesterLocation] nvarchar(max) NULL,
    [THIS_TesterCode] nvarchar(max) NULL,
    CONSTRAINT [PK_THIS_TesterSettingHistory] PRIMARY KEY CLUSTERED ([THIS_TesterHistoryNr])
);
GO
CREATE TABLE [dbo].[TSET_TesterSetting] (
    [TSET_TesterSettingNr] int IDENTITY(1,1) NOT NULL,
    [TSET_TesterSerialNr] nvarchar(max) NOT NULL,
    [TSET_CreationDate] int NULL,
    [TSET_CreationTime] int NULL,
    [TSET_ModificationDate] int NULL,
    [TSET_ModificationTime] int NULL,
    [TSET_TesterObject] varbinary(max) NULL,
    [TSET_TesterDescription] nvarchar(max) NULL,
    [TSET_TesterLocation] nvarchar(max) NULL,
    [TSET_TesterCode] nvarchar(max) NULL,
    CONSTRAINT [PK_TSET_TesterSetting] PRIMARY KEY CLUSTERED ([TSET_TesterSettingNr])
);
GO
CREATE TABLE [dbo].[UGRP_UserGroups] (
    [UGRP_UserGroupNr] tinyint NOT NULL,
    [UGRP_UserGroupName] nvarchar(max) NULL,
    [UGRP_Authorisations] varbinary(max) NULL,
    [UGRP_CreationDate] int NULL,
    [UGRP_CreationTime] int NULL,
    [UGRP_ModificationDate] int NULL,
    [UGRP_ModificationTime] int NULL,
    CONSTRAINT [PK_UGRP_UserGroups] PRIMARY KEY CLUSTERED ([UGRP_UserGroupNr])
);
GO
CREATE TABLE [dbo].[UHIS_UserHistory] (
    [UHIS_UserHistoryNr] int IDENTITY(1,1) NOT NULL,
    [UHIS_UserNr] int NOT NULL,
    [UHIS_UserName] nvarchar(max) NOT NULL,
    [UHIS_UserGroupName] nvarchar(max) NULL,
    [UHIS_ModificationDate] int NULL,
    [UHIS_ModificationTime] int NULL,
    [UHIS_UserSettings] varbinary(max) NULL,
    [UHIS_Authorisations] varbinary(max) NULL,
    [UHIS_Password] nvarchar(max) NULL,
    [UHIS_MainMenu] int NULL,
    CONSTRAINT [PK_UHIS_UserHistory] PRIMARY KEY CLUSTERED ([UHIS_UserHistoryNr])
);
GO
CREATE TABLE [dbo].[USER_Users] (
    [USER_UserNr] int IDENTITY(1,1) NOT NULL,
    [USER_UserGroupNr] tinyint NULL,
    [USER_UserName] nvarchar(max) NOT NULL,
    [USER_CreationDate] int NULL,
    [USER_CreationTime] int NULL,
    [USER_ModificationDate] int NULL,
    [USER_ModificationTime] int NULL,
    [USER_UserSettings] varbinary(max) NULL,
    [USER_Password] nvarchar(max) NULL,
    [USER_MainMenu] int NULL,
    CONSTRAINT [PK_USER_Users] PRIMARY KEY CLUSTERED ([USER_UserNr])
);
GO
ALTER TABLE [dbo].[FFLD_FormFields] ADD CONSTRAINT [FK_FFLD_FormFields_FIELD_Fields] FOREIGN KEY ([FFLD_FieldNr]) REFERENCES [dbo].[FIELD_Fields] ([FIELD_FieldNr]);
ALTER TABLE [dbo].[FITM_FieldItems] ADD CONSTRAINT [FK_FITM_FieldItems_FIELD_Fields] FOREIGN KEY ([FITM_FieldNr]) REFERENCES [dbo].[FIELD_Fields] ([FIELD_FieldNr]);
ALTER TABLE [dbo].[SITM_SampleFieldItems] ADD CONSTRAINT [FK_SITM_SampleFieldItems_FITM_FieldItems] FOREIGN KEY ([SITM_FieldNr], [SITM_ItemNr]) REFERENCES [dbo].[FITM_FieldItems] ([FITM_FieldNr], [FITM_ItemNr]);
ALTER TABLE [dbo].[MACR_AutomationEntries] ADD CONSTRAINT [FK_MACR_AutomationEntries_MACR_Automations] FOREIGN KEY ([MACR_AutomationNr]) REFERENCES [dbo].[MACR_Automations] ([MACR_AutomationNr]);
ALTER TABLE [dbo].[MACR_Fiducial] ADD CONSTRAINT [FK_MACR_Fiducial_MACR_Automations] FOREIGN KEY ([MACR_AutomationNr]) REFERENCES [dbo].[MACR_Automations] ([MACR_AutomationNr]);
ALTER TABLE [dbo].[MACR_Patterns] ADD CONSTRAINT [FK_MACR_Patterns_MACR_Automations] FOREIGN KEY ([MACR_AutomationNr]) REFERENCES [dbo].[MACR_Automations] ([MACR_AutomationNr]);
ALTER TABLE [dbo].[MACR_SampleDefinitions] ADD CONSTRAINT [FK_MACR_SampleDefinitions_MACR_Automations] FOREIGN KEY ([MACR_AutomationNr]) REFERENCES [dbo].[MACR_Automations] ([MACR_AutomationNr]);
ALTER TABLE [dbo].[MACR_FiducialEntries] ADD CONSTRAINT [FK_MACR_FiducialEntries_MACR_Fiducial] FOREIGN KEY ([MACR_AutomationNr], [MACR_FiducialNr]) REFERENCES [dbo].[MACR_Fiducial] ([MACR_AutomationNr], [MACR_FiducialNr]);
ALTER TABLE [dbo].[MACR_PatternEntries] ADD CONSTRAINT [FK_MACR_PatternEntries_MACR_Patterns] FOREIGN KEY ([MACR_AutomationNr], [MACR_PatternNr]) REFERENCES [dbo].[MACR_Patterns] ([MACR_AutomationNr], [MACR_PatternNr]);
ALTER TABLE [dbo].[MEAS_Measurements] ADD CONSTRAINT [FK_MEAS_Measurements_MHIS_MethodHistory] FOREIGN KEY ([MEAS_MethodHistoryNr]) REFERENCES [dbo].[MHIS_MethodHistory] ([MHIS_MethodHistoryNr]);
ALTER TABLE [dbo].[MEAS_Measurements] ADD CONSTRAINT [FK_MEAS_Measurements_SHIS_SensorSettingHistory] FOREIGN KEY ([MEAS_SensorHistoryNr]) REFERENCES [dbo].[SHIS_SensorSettingHistory] ([SHIS_SensorHistoryNr]);
ALTER TABLE [dbo].[MEAS_Measurements] ADD CONSTRAINT [FK_MEAS_Measurements_THIS_TesterHistory] FOREIGN KEY ([MEAS_TesterHistoryNr]) REFERENCES [dbo].[THIS_TesterSettingHistory] ([THIS_TesterHistoryNr]);
ALTER TABLE [dbo].[MEAS_Measurements] ADD CONSTRAINT [FK_MEAS_Measurements_UHIS_UserHistory] FOREIGN KEY ([MEAS_UserHistoryNr]) REFERENCES [dbo].[UHIS_UserHistory] ([UHIS_UserHistoryNr]);
ALTER TABLE [dbo].[MEAS_Measurements] ADD CONSTRAINT [FK_MEAS_SampNr_SAMP_SampleNr] FOREIGN KEY ([MEAS_SampleNr]) REFERENCES [dbo].[SAMP_Samples] ([SAMP_SampNr]);
ALTER TABLE [dbo].[MRES_MeasurementResults] ADD CONSTRAINT [FK_MRES_MeasurementResults_MEAS_Measurements] FOREIGN KEY ([MRES_SampleNr], [MRES_MeasurementNr]) REFERENCES [dbo].[MEAS_Measurements] ([MEAS_SampleNr], [MEAS_MeasurementNr]);
ALTER TABLE [dbo].[MRPO_MeasurementPositions] ADD CONSTRAINT [FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr] FOREIGN KEY ([MRPO_SampleNr], [MRPO_MeasurementNr]) REFERENCES [dbo].[MEAS_Measurements] ([MEAS_SampleNr], [MEAS_MeasurementNr]);
ALTER TABLE [dbo].[MEFO_MethodFormSettings] ADD CONSTRAINT [FK_MEFO_MethodFormSettings_METH_Methods] FOREIGN KEY ([MEFO_MethodNr]) REFERENCES [dbo].[METH_Methods] ([METH_MethodNr]);
ALTER TABLE [dbo].[MEGR_MethodGroups] ADD CONSTRAINT [FK_MEGR_MethodGroups_MGRP_MethodGroups] FOREIGN KEY ([MEGR_GroupNr]) REFERENCES [dbo].[MGRP_MethodGroups] ([MGRP_GroupNr]);
ALTER TABLE [dbo].[SSET_SensorSetting] ADD CONSTRAINT [FK_SSET_SensorSetting_METH_Methods] FOREIGN KEY ([SSET_MethodNr]) REFERENCES [dbo].[METH_Methods] ([METH_MethodNr]);
ALTER TABLE [dbo].[SAMP_Samples] ADD CONSTRAINT [FK_SAMP_Samples_MHIS_MethodHistory] FOREIGN KEY ([SAMP_MethodHistoryNr]) REFERENCES [dbo].[MHIS_MethodHistory] ([MHIS_MethodHistoryNr]);
ALTER TABLE [dbo].[MRES_MeasurementResults] ADD CONSTRAINT [FK_MRES_MeasurementResults_SHIS_SensorSettingHistory] FOREIGN KEY ([MRES_SensorHistoryNr]) REFERENCES [dbo].[SHIS_SensorSettingHistory] ([SHIS_SensorHistoryNr]);
ALTER TABLE [dbo].[RCOD_Resultcodes] ADD CONSTRAINT [FK_RCOD_ResultcodeGroupNr_RCGR_ResultcodeGroupNr] FOREIGN KEY ([RCOD_ResultcodeGroupNr]) REFERENCES [dbo].[RCGR_ResultcodeGroups] ([RCGR_ResultcodeGroupNr]);
ALTER TABLE [dbo].[SAMP_Samples] ADD CONSTRAINT [FK_SAMP_Samples_SHIS_SensorSettingHistory] FOREIGN KEY ([SAMP_SensorHistoryNr]) REFERENCES [dbo].[SHIS_SensorSettingHistory] ([SHIS_SensorHistoryNr]);
ALTER TABLE [dbo].[SAMP_Samples] ADD CONSTRAINT [FK_SAMP_Samples_TSET_TesterSetting] FOREIGN KEY ([SAMP_TesterSettingNr]) REFERENCES [dbo].[TSET_TesterSetting] ([TSET_TesterSettingNr]);
ALTER TABLE [dbo].[SAMP_Samples] ADD CONSTRAINT [FK_SAMP_Samples_UHIS_UserHistory] FOREIGN KEY ([SAMP_UserHistoryNr]) REFERENCES [dbo].[UHIS_UserHistory] ([UHIS_UserHistoryNr]);
ALTER TABLE [dbo].[UHIS_UserHistory] ADD CONSTRAINT [FK_UHIS_UseNr_USER_UserNr] FOREIGN KEY ([UHIS_UserNr]) REFERENCES [dbo].[USER_Users] ([USER_UserNr]);
GO

-- Samples without a form keep SAMP_FormNr = 0 (the "none" form, which is not stored), so the
-- association FK_SAMP_Samples_FORM_Forms of the model has no constraint here.

-- The value a sample holds for a form field (its item's text), or @default when it has none.
CREATE FUNCTION [dbo].[GetItemValueforSampleNrFieldNr] (@sampleNr int, @fieldNr int, @default nvarchar(max))
RETURNS nvarchar(max)
AS
BEGIN
    DECLARE @value nvarchar(max);
    SELECT TOP 1 @value = f.FITM_Value
    FROM [dbo].[SITM_SampleFieldItems] AS s
    INNER JOIN [dbo].[FITM_FieldItems] AS f ON f.FITM_FieldNr = s.SITM_FieldNr AND f.FITM_ItemNr = s.SITM_ItemNr
    WHERE s.SITM_SampleNr = @sampleNr AND s.SITM_FieldNr = @fieldNr;
    RETURN ISNULL(@value, @default);
END
GO

CREATE VIEW [dbo].[View_FIELDS]
AS
SELECT ROW_NUMBER() OVER (ORDER BY FIELD_FieldNr) AS ROWID, FIELD_FieldNr, FIELD_Name, FIELD_Control, FIELD_InputMask
FROM [dbo].[FIELD_Fields]
GO

CREATE VIEW [dbo].[View_FIELD_FITM]
AS
SELECT i.FITM_ItemNr, i.FITM_IndexNr, i.FITM_Value, f.FIELD_FieldNr, f.FIELD_Name, f.FIELD_Control, f.FIELD_InputMask
FROM [dbo].[FIELD_Fields] AS f
INNER JOIN [dbo].[FITM_FieldItems] AS i ON i.FITM_FieldNr = f.FIELD_FieldNr
GO

CREATE VIEW [dbo].[View_FIELD_FITM_SITM]
AS
SELECT f.FIELD_FieldNr, f.FIELD_Name, f.FIELD_Control, f.FIELD_InputMask, i.FITM_FieldNr, i.FITM_ItemNr, i.FITM_Value,
       s.SITM_SampleNr, s.SITM_FieldNr, s.SITM_ItemNr
FROM [dbo].[FIELD_Fields] AS f
INNER JOIN [dbo].[FITM_FieldItems] AS i ON i.FITM_FieldNr = f.FIELD_FieldNr
INNER JOIN [dbo].[SITM_SampleFieldItems] AS s ON s.SITM_FieldNr = i.FITM_FieldNr AND s.SITM_ItemNr = i.FITM_ItemNr
GO

CREATE VIEW [dbo].[View_METH_Methods]
AS
SELECT m.METH_MethodNr, m.METH_MethodName, m.METH_MethodType, m.METH_Destructive, m.METH_ResultcodeGroupNr, m.METH_AutoResultcode,
       m.METH_ResultcodeIndex, m.METH_CreationDate, m.METH_CreationTime, m.METH_ModificationDate, m.METH_ModificationTime,
       m.METH_UserHistoryNr, m.METH_SensorMaxForceRange, m.METH_AutomationMethods, m.METH_FormNr, m.METH_MethodOrderNr,
       g.RCGR_ResultcodeGroupDescription, g.RCGR_ResultcodeGroupNr, r.RCOD_Index, r.RCOD_ResultcodeNr, r.RCOD_ResultcodeDescription
FROM [dbo].[METH_Methods] AS m
LEFT JOIN [dbo].[RCGR_ResultcodeGroups] AS g ON g.RCGR_ResultcodeGroupNr = m.METH_ResultcodeGroupNr
LEFT JOIN [dbo].[RCOD_Resultcodes] AS r ON r.RCOD_Index = m.METH_ResultcodeIndex
GO

-- One row per measurement result, with its measurement, sample, result code, history records,
-- unit and the sample's form field values (FormFieldNN: the value of field number NN).
CREATE VIEW [dbo].[View_Query]
AS
SELECT
    s.SAMP_SampNr, me.MEAS_MeasurementNr, me.MEAS_StartDate, me.MEAS_StartTime, me.MEAS_EndDate, me.MEAS_EndTime,
    g.RCGR_ResultcodeGroupDescription, rc.RCOD_ResultcodeDescription, me.MEAS_Percentage, me.MEAS_Remark, me.MEAS_Disabled,
    s.SAMP_StartDate, s.SAMP_StartTime, s.SAMP_EndDate, s.SAMP_EndTime, s.SAMP_Remark, fo.FORM_Name, fo.FORM_Description,
    mh.MHIS_MethodName, mh.MHIS_ModificationDate, mh.MHIS_ModificationTime, mh.MHIS_MethodType, mh.MHIS_Destructive,
    uh.UHIS_UserName, uh.UHIS_UserGroupName, uh.UHIS_ModificationDate, uh.UHIS_ModificationTime,
    th.THIS_TesterSerialNr, th.THIS_ModificationDate, th.THIS_ModificationTime,
    sh.SHIS_SensorSerialNr, sh.SHIS_ModificationDate, sh.SHIS_ModificationTime,
    mh.MHIS_MethodNr, mh.MHIS_MethodHistoryNr, uh.UHIS_UserNr, uh.UHIS_UserHistoryNr, th.THIS_TesterHistoryNr, th.THIS_TesterSettingNr,
    sh.SHIS_SensorHistoryNr, sh.SHIS_SensorSettingNr, rc.RCOD_ResultcodeNr, rc.RCOD_ResultcodeGroupNr, fo.FORM_FormNr,
    rc.RCOD_ResultcodePercentage, rc.RCOD_ResultcodeAction, s.SAMP_ComparisonValue, me.MEAS_MethodHistoryNr, me.MEAS_SensorHistoryNr,
    ISNULL(me.MEAS_TesterHistoryNr, 0) AS MEAS_TesterHistoryNr, ISNULL(me.MEAS_UserHistoryNr, 0) AS MEAS_UserHistoryNr,
    me.MEAS_ResultcodeIndex, s.SAMP_Export, r.MRES_Export, r.MRES_Correlation, r.MRES_Result,
    ISNULL(r.MRES_SensorHistoryNr, 0) AS MRES_SensorHistoryNr, r.MRES_ResultNr, r.MRES_MeasurementNr, r.MRES_SampleNr,
    u.CURU_CurrentUserUnit_UnitFactor, u.CURU_CurrentUserUnit_UnitName, u.CURU_CurrentUserUnit_Unit,
    r.MRES_Result * u.CURU_CurrentUserUnit_UnitFactor AS CalcResults, r.MRES_PrimaryKey,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 1, NULL) AS FormField01,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 2, NULL) AS FormField02,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 3, NULL) AS FormField03,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 4, NULL) AS FormField04,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 5, NULL) AS FormField05,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 6, NULL) AS FormField06,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 7, NULL) AS FormField07,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 8, NULL) AS FormField08,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 9, NULL) AS FormField09,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 10, NULL) AS FormField10,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 11, NULL) AS FormField11,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 12, NULL) AS FormField12,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 13, NULL) AS FormField13,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 14, NULL) AS FormField14,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 15, NULL) AS FormField15,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 16, NULL) AS FormField16,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 17, NULL) AS FormField17,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 18, NULL) AS FormField18,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 19, NULL) AS FormField19,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 20, NULL) AS FormField20,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 21, NULL) AS FormField21,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 22, NULL) AS FormField22,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 23, NULL) AS FormField23,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 24, NULL) AS FormField24,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 25, NULL) AS FormField25,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 26, NULL) AS FormField26,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 27, NULL) AS FormField27,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 28, NULL) AS FormField28,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 29, NULL) AS FormField29,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 30, NULL) AS FormField30,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 31, NULL) AS FormField31,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 32, NULL) AS FormField32,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 33, NULL) AS FormField33,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 34, NULL) AS FormField34,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 35, NULL) AS FormField35,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 36, NULL) AS FormField36,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 37, NULL) AS FormField37,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 38, NULL) AS FormField38,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 39, NULL) AS FormField39,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 40, NULL) AS FormField40,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 41, NULL) AS FormField41,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 42, NULL) AS FormField42,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 43, NULL) AS FormField43,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 44, NULL) AS FormField44,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 45, NULL) AS FormField45,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 46, NULL) AS FormField46,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 47, NULL) AS FormField47,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 48, NULL) AS FormField48,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 49, NULL) AS FormField49,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 50, NULL) AS FormField50,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 51, NULL) AS FormField51,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 52, NULL) AS FormField52,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 53, NULL) AS FormField53,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 54, NULL) AS FormField54,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 55, NULL) AS FormField55,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 56, NULL) AS FormField56,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 57, NULL) AS FormField57,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 58, NULL) AS FormField58,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 59, NULL) AS FormField59,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 60, NULL) AS FormField60,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 61, NULL) AS FormField61,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 62, NULL) AS FormField62,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 63, NULL) AS FormField63,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 64, NULL) AS FormField64,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 65, NULL) AS FormField65,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 66, NULL) AS FormField66,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 67, NULL) AS FormField67,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 68, NULL) AS FormField68,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 69, NULL) AS FormField69,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 70, NULL) AS FormField70,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 71, NULL) AS FormField71,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 72, NULL) AS FormField72,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 73, NULL) AS FormField73,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 74, NULL) AS FormField74,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 75, NULL) AS FormField75,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 76, NULL) AS FormField76,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 77, NULL) AS FormField77,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 78, NULL) AS FormField78,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 79, NULL) AS FormField79,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 80, NULL) AS FormField80,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 81, NULL) AS FormField81,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 82, NULL) AS FormField82,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 83, NULL) AS FormField83,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 84, NULL) AS FormField84,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 85, NULL) AS FormField85,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 86, NULL) AS FormField86,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 87, NULL) AS FormField87,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 88, NULL) AS FormField88,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 89, NULL) AS FormField89,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 90, NULL) AS FormField90,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 91, NULL) AS FormField91,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 92, NULL) AS FormField92,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 93, NULL) AS FormField93,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 94, NULL) AS FormField94,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 95, NULL) AS FormField95,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 96, NULL) AS FormField96,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 97, NULL) AS FormField97,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 98, NULL) AS FormField98,
    dbo.GetItemValueforSampleNrFieldNr(s.SAMP_SampNr, 99, NULL) AS FormField99,
    a.MACR_AutomationName, r.MRES_LFL, r.MRES_UFL, r.MRES_LSL, r.MRES_USL, u.CURU_CurrentUserUnit_Decimals, me.MEAS_Index,
    s.SAMP_TesterSettingNr, ts.TSET_TesterSerialNr, ts.TSET_TesterDescription, ts.TSET_TesterLocation, ts.TSET_TesterCode,
    rc.RCOD_Threshold, me.MEAS_MatrixLocationsIdentifier, me.MEAS_AutomationDesignation, me.MEAS_Comparer, r.MRES_LCL, r.MRES_UCL,
    me.MEAS_TestTime
FROM [dbo].[MRES_MeasurementResults] AS r
INNER JOIN [dbo].[MEAS_Measurements] AS me ON me.MEAS_SampleNr = r.MRES_SampleNr AND me.MEAS_MeasurementNr = r.MRES_MeasurementNr
INNER JOIN [dbo].[SAMP_Samples] AS s ON s.SAMP_SampNr = me.MEAS_SampleNr
INNER JOIN [dbo].[CURU_CurrentUserUnits] AS u ON u.CURU_CurrentUserUnits_ResultNr = r.MRES_ResultNr
LEFT JOIN [dbo].[RCOD_Resultcodes] AS rc ON rc.RCOD_Index = me.MEAS_ResultcodeIndex
LEFT JOIN [dbo].[RCGR_ResultcodeGroups] AS g ON g.RCGR_ResultcodeGroupNr = rc.RCOD_ResultcodeGroupNr
LEFT JOIN [dbo].[FORM_Forms] AS fo ON fo.FORM_FormNr = s.SAMP_FormNr
LEFT JOIN [dbo].[MHIS_MethodHistory] AS mh ON mh.MHIS_MethodHistoryNr = me.MEAS_MethodHistoryNr
LEFT JOIN [dbo].[UHIS_UserHistory] AS uh ON uh.UHIS_UserHistoryNr = me.MEAS_UserHistoryNr
LEFT JOIN [dbo].[THIS_TesterSettingHistory] AS th ON th.THIS_TesterHistoryNr = me.MEAS_TesterHistoryNr
LEFT JOIN [dbo].[SHIS_SensorSettingHistory] AS sh ON sh.SHIS_SensorHistoryNr = r.MRES_SensorHistoryNr
LEFT JOIN [dbo].[MACR_Automations] AS a ON a.MACR_AutomationNr = me.MEAS_AutomationNr
LEFT JOIN [dbo].[TSET_TesterSetting] AS ts ON ts.TSET_TesterSettingNr = s.SAMP_TesterSettingNr
GO

-- Stores a measurement's start and end moments in its date and time columns. The caller passes
-- each moment moved forward by its own offset, so the UTC part of the value is the local clock time.
CREATE PROCEDURE [dbo].[StoreMeasurementDateTimes] @sampnr int, @measnr int, @startdate datetimeoffset, @enddate datetimeoffset
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @start datetime2 = CONVERT(datetime2, SWITCHOFFSET(@startdate, '+00:00'));
    DECLARE @end datetime2 = CONVERT(datetime2, SWITCHOFFSET(@enddate, '+00:00'));
    UPDATE [dbo].[MEAS_Measurements]
    SET MEAS_StartDate = DATEDIFF(day, '19800101', @start),
        MEAS_StartTime = DATEDIFF(millisecond, CONVERT(datetime2, CONVERT(date, @start)), @start),
        MEAS_EndDate = DATEDIFF(day, '19800101', @end),
        MEAS_EndTime = DATEDIFF(millisecond, CONVERT(datetime2, CONVERT(date, @end)), @end)
    WHERE MEAS_SampleNr = @sampnr AND MEAS_MeasurementNr = @measnr;
END
GO

-- Closes a sample: its end date and time become now (local clock of the server).
CREATE PROCEDURE [dbo].[LockSample] @samplenr int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @now datetime2 = SYSDATETIME();
    UPDATE [dbo].[SAMP_Samples]
    SET SAMP_EndDate = DATEDIFF(day, '19800101', @now),
        SAMP_EndTime = DATEDIFF(millisecond, CONVERT(datetime2, CONVERT(date, @now)), @now)
    WHERE SAMP_SampNr = @samplenr;
END
GO

-- The version of this database's layout; the update scripts update_vNNN_vMMM.sql change it.
CREATE PROCEDURE [dbo].[GetDBVersion] @Databaseversion int OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @Databaseversion = 62;
END
GO
