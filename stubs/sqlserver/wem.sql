-- Stand-in: the tables of the WEM database that the program reads and writes, in SQLite's dialect, and two
-- configuration sets. Loaded into a fresh database file at each start of tds_server.py.
CREATE TABLE VUEMSites (
    IdSite INTEGER PRIMARY KEY AUTOINCREMENT,
    Name NVARCHAR(255) NOT NULL,
    Description NVARCHAR(255),
    State INT NOT NULL
);
CREATE TABLE VUEMFiltersConditions (
    IdFilterCondition INTEGER PRIMARY KEY AUTOINCREMENT,
    IdSite INTEGER NOT NULL REFERENCES VUEMSites (IdSite),
    Name NVARCHAR(255) NOT NULL,
    Description NVARCHAR(255),
    State INT NOT NULL,
    Type INT NOT NULL,
    TestValue NVARCHAR(255),
    TestResult NVARCHAR(255),
    RevisionId INT NOT NULL,
    Reserved01 NVARCHAR(255)
);
CREATE TABLE VUEMFiltersRules (
    IdFilterRule INTEGER PRIMARY KEY AUTOINCREMENT,
    IdSite INTEGER NOT NULL REFERENCES VUEMSites (IdSite),
    Name NVARCHAR(255) NOT NULL,
    Description NVARCHAR(255),
    State INT NOT NULL,
    Conditions NVARCHAR(256),
    RevisionId INT NOT NULL,
    Reserved01 NVARCHAR(255)
);
CREATE TABLE VUEMChangesLog (
    IdChangeLog INTEGER PRIMARY KEY AUTOINCREMENT,
    IdSite INTEGER NOT NULL,
    IdElement INTEGER NOT NULL,
    UserId NVARCHAR(255),
    ChangeType NVARCHAR(255),
    ObjectName NVARCHAR(255),
    ObjectType NVARCHAR(255),
    ChangeDate DATETIME,
    NewValue NVARCHAR(255),
    ChangeDescription NVARCHAR(255),
    Reserved01 NVARCHAR(255)
);
INSERT INTO VUEMSites (Name, Description, State) VALUES ('Default Site', 'Default configuration set', 1);
INSERT INTO VUEMSites (Name, Description, State) VALUES ('Berlin Pilot', 'Pilot configuration set', 1);
