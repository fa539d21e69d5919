-- A small DP5 database for the Jet stand-in: sqlite3 sample.mdb < stubs/jet/sample.sql
CREATE TABLE DBaseInfo ([ID] INT PRIMARY KEY, [Name] TEXT);
INSERT INTO DBaseInfo VALUES (1, 'Sample pipe data');

-- The tables to load, materials first so that pipes find their parents.
CREATE TABLE Tree ([Table Name] TEXT PRIMARY KEY, [Label] TEXT);
INSERT INTO Tree VALUES ('Materials', 'Pipe materials');
INSERT INTO Tree VALUES ('Pipes', 'Pipes');
INSERT INTO Tree VALUES ('Descriptions', 'Table descriptions');

CREATE TABLE Materials ([Material] TEXT PRIMARY KEY, [Density] DOUBLE);
INSERT INTO Materials VALUES ('Steel', 7850);
INSERT INTO Materials VALUES ('Copper', 8960);

CREATE TABLE Pipes ([Pipe Name] TEXT PRIMARY KEY, [Material] TEXT, [Diameter] DOUBLE, [Thickness] DOUBLE);
INSERT INTO Pipes VALUES ('P1', 'Steel', 630, 25);
INSERT INTO Pipes VALUES ('P2', 'Steel', 219, 8);
INSERT INTO Pipes VALUES ('P3', 'Copper', 54, 2);

-- Jet keeps relations in this system table.
CREATE TABLE MSysRelationships (szColumn TEXT, szObject TEXT, szReferencedColumn TEXT, szReferencedObject TEXT);
INSERT INTO MSysRelationships VALUES ('Material', 'Pipes', 'Material', 'Materials');

-- A description table: it lists data tables by name.
CREATE TABLE Descriptions ([Table Name] TEXT PRIMARY KEY, [Description] TEXT);
INSERT INTO Descriptions VALUES ('Materials', 'Densities in kg/m3');
INSERT INTO Descriptions VALUES ('Pipes', 'Sizes in mm');
