-- The version-0 template database (prinoria.db); the add-in's UpgradeDB brings it to the current version.
CREATE TABLE [tblSettings] ([id] INTEGER PRIMARY KEY, [name] TEXT NULL, [value] TEXT NULL);
CREATE TABLE [tblDigests] ([id] INTEGER PRIMARY KEY, [name] TEXT NULL, [sheduletype] INTEGER NULL, [enabled] INTEGER NULL, [timemask] TEXT NULL, [lastreleasetime] REAL NULL, [releasecount] INTEGER NULL);
CREATE TABLE [tblRules] ([id] INTEGER PRIMARY KEY, [type] INTEGER NULL, [criteria] INTEGER NULL, [operator] INTEGER NULL, [value] TEXT NULL, [digestid] INTEGER NULL);
CREATE TABLE [tblEmails] ([id] INTEGER PRIMARY KEY, [entryid] TEXT NULL, [digestid] INTEGER NULL, [parentid] TEXT NULL, [released] INTEGER NULL);
INSERT INTO [tblSettings] (name, value) VALUES ('firstusedtime', '');
INSERT INTO [tblSettings] (name, value) VALUES ('totalemailsreceived', '');
INSERT INTO [tblSettings] (name, value) VALUES ('emailsdigested', '');
INSERT INTO [tblSettings] (name, value) VALUES ('timeperemail', '');
INSERT INTO [tblSettings] (name, value) VALUES ('shownewmailnotifier', '1');
INSERT INTO [tblSettings] (name, value) VALUES ('showdigestnotifier', '1');
