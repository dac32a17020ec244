-- sagedb: the schema the program expects, at the state where DownLoadForm.updateDatabase's upgrade ladder ends
-- (idcounter GEOVERSION = 9). Columns are in the order of the code's positional INSERT ... VALUES statements and of
-- the server column numbers in its bcp format files. One statement per batch; batches end with GO.

-- Download queue (DownLoadItem.setDownLoadItem) and its per-item settings (DownLoadItem.setMetaInformation).
CREATE TABLE Downloadtable (id varchar(50), isPaused char(1), state int, priority int, extrainfo varchar(500));
GO
CREATE TABLE GEOMetaInformation (id varchar(50), name varchar(50), value varchar(2000));
GO

-- Cache of what GEO offers (GEOBrowserProcess, RetrieveDescriptionProcess, GroupEditPanel, PlatformEditPanel).
CREATE TABLE GEOSeriesLogCache (seriesid varchar(50), reltype varchar(20), acc varchar(50), newflag char(1),
  isDirty char(1), priorityflag char(1), title varchar(500), description varchar(1000), noSamples int,
  type varchar(255), keyword varchar(1000));
GO

-- Named counters; getMaxCount inserts a missing row itself, so only the schema version is stored here.
CREATE TABLE idcounter (idcount int, name varchar(50));
GO
INSERT INTO idcounter VALUES (9, 'GEOVERSION');
GO

-- Annotation databases, their aliases (as ladder step 7 creates it), species, URLs and accession rules.
CREATE TABLE databasedescriptions (iddbname varchar(100), description varchar(500), speciesid varchar(50));
GO
CREATE TABLE databasealias (iddbname varchar(50), alias varchar(100));
GO
CREATE TABLE speciesdescriptions (speciesid varchar(50), description varchar(255));
GO
CREATE TABLE urlref (dbname varchar(100), pre varchar(500), post varchar(500));
GO
CREATE TABLE dbrules (dbname varchar(100), removeprefix varchar(50), addprefix varchar(50),
  removepostfix varchar(50), addpostfix varchar(50), isnumeric char(1), maxlength int);
GO

-- Links between annotation databases. RelationshipPath's third value is the use-metric flag, the fourth the type.
CREATE TABLE RelationshipPath (db1 varchar(100), db2 varchar(100), usemetric int, type int);
GO
CREATE TABLE ComplexPath (id int, db1 varchar(100), db2 varchar(100), type int, forwardnav int, path int,
  pathgroup int);
GO

-- Annotations (bcp, phenotyperelationships.fmt / tagdescription.fmt) and chromosome locations (ladder step 9).
CREATE TABLE phenotyperelationships (id varchar(255), dbname varchar(100), dbacc varchar(255),
  iddbname varchar(100), metric float,
  CONSTRAINT phenotyperelationshipspk_id PRIMARY KEY CLUSTERED (id, dbname, dbacc, iddbname));
GO
CREATE INDEX phenotyperelationships_dbname_index ON phenotyperelationships (dbname);
GO
CREATE TABLE tagdescription (id varchar(255), dbname varchar(100), description varchar(1000),
  CONSTRAINT tagdescpk_id PRIMARY KEY CLUSTERED (id, dbname));
GO
CREATE TABLE ChromosomeLocation (tagid varchar(255), iddbname varchar(100), chromosome varchar(20),
  cytoband varchar(50), startpos int, endpos int, strand int);
GO
CREATE INDEX chromosomelocation_tag_index ON ChromosomeLocation (tagid, iddbname);
GO

-- Experiments: groups of libraries (samples) and their values (bcp, groups.fmt / libraryinfo.fmt / results.fmt).
CREATE TABLE Groups (groupname varchar(100), libraryid int, description varchar(1000), source varchar(50),
  iddbname varchar(100));
GO
CREATE TABLE LibraryInfo (id int, libraryname varchar(50), description varchar(1000), species varchar(255),
  iddbname varchar(100), measure varchar(255), measuredescription varchar(500));
GO
CREATE TABLE result (tagid varchar(50), libraryid int, value float,
  CONSTRAINT resultpk_id PRIMARY KEY CLUSTERED (tagid, libraryid));
GO
CREATE INDEX result_libraryid_index ON result (libraryid);
GO

-- Tags and tag mappings (taginfo.fmt fills columns 1, 2 and 4 of Tag; tagmapping.fmt all four of TagMapping).
CREATE TABLE Tag (id varchar(255), iddbname varchar(100), description varchar(255), species varchar(255));
GO
CREATE TABLE TagMapping (id varchar(255), iddbname varchar(100), acc1 varchar(255), acc2 varchar(255));
GO

-- Scratch table of the defrag steps (DbMaintanceProcess), which drop and recreate it before each use.
CREATE TABLE fraglist (ObjectName char(255), ObjectId int, IndexName char(255), IndexId int, Lvl int,
  CountPages int, CountRows int, MinRecSize int, MaxRecSize int, AvgRecSize int, ForRecCount int, Extents int,
  ExtentSwitches int, AvgFreeBytes int, AvgPageDensity int, ScanDensity float, BestCount int, ActualCount int,
  LogicalFrag float, ExtentFrag float);
GO
