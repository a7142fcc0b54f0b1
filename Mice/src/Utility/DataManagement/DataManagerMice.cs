/*
 * Stores imported DICOM, NIfTI, MHD and data-collection series in a SQLite file with Patient,
 * Series, File, SeriesLinks, Setting and tag tables, and builds tree-list views from it. Two
 * connection styles coexist: Query and several read helpers open a fresh connection from
 * Connection.ConnectString on each call, while NonQuery, ProcessQuery, the importers, GetFile,
 * delete and rename use the long-lived DBConnection, so OpenConnection must run before them. Tree
 * views read from an in-memory cache of series rows and links; SyncCache rebuilds it whenever
 * InvalidateCache, which every NonQuery calls, has stamped a time later than the last build. Fast
 * import is bracketed: BeginFastImport drops the indexes and resets the lookup dictionaries
 * ImportFileFast relies on, and EndFastImport recreates the indexes and raises Changed. Update
 * moves the schema forward one version step per call, reading and writing the version kept in the
 * Setting table.
 */
using Dicom;
using Dicom.Imaging;
using DevExpress.XtraEditors;
using Mice;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.Dicom;
using Mice.Utility.IO.MetaData;
using Mice.Utility.MHD;
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Threading;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace Mice.Utility.DataManagement
{
    /// <summary>
    /// SQLite implementation of DataManager; per-instance state is the open connection, the
    /// fast-import lookup dictionaries and the series/link cache, while the invalidation stamp is
    /// shared by all instances.
    /// </summary>
    class DataManagerMice : DataManager
    {
        /// <summary>
        /// Long-lived connection, null until OpenConnection and again after CloseConnection;
        /// NonQuery and ProcessQuery throw when it is null or not open, and GetFile, DeleteSeries
        /// and the rename methods call CreateCommand on it directly.
        /// </summary>
        SQLiteConnection DBConnection;

        /// <summary>
        /// Static, so an InvalidateCache on any instance stamps a time that makes every instance's
        /// cache stale at once; it starts at type initialization time.
        /// </summary>
        static DateTime lastCacheInvalid = DateTime.Now;
        /// <summary>
        /// Time of this instance's last successful BuildCache; starting at MinValue keeps
        /// cacheValid false until the first build.
        /// </summary>
        DateTime lastLocalCacheInvalid = DateTime.MinValue;
        /// <summary>
        /// True when the last build is at or after the last invalidation. Example: built at
        /// 10:00:05 and invalidated at 10:00:07 gives false until the next build; equal timestamps
        /// count as valid because of the &gt;= comparison.
        /// </summary>
        bool cacheValid
        {
            get
            {
                return lastLocalCacheInvalid >= lastCacheInvalid;
            }
        }

        /// <summary>
        /// Fast-import lookups, created by BeginFastImport and EndFastImport and null before the
        /// first of those, so ImportFileFast needs BeginFastImport first: patient DICOM ID to
        /// Patient.PatientID key, SeriesInstanceUID to Series.SeriesID, and SOPInstanceUID to an
        /// empty marker used only for its key.
        /// </summary>
        Dictionary<string, string> patientIndexDict;
        Dictionary<string, string> seriesIndexDict;
        Dictionary<string, string> fileIndexDict;

        /// <summary>
        /// Series row by SeriesID text, filled by BuildCache from every Series row.
        /// </summary>
        Dictionary<string, DataRow> seriesIDCache;
        /// <summary>
        /// Series rows grouped by Series.PatientID, the Patient table's integer key as text, not
        /// the DICOM patient ID.
        /// </summary>
        Dictionary<string, List<DataRow>> patientSeriesCache;
        /// <summary>
        /// For each source SeriesID, the Series rows of the series it links to, taken from
        /// SeriesLinks.
        /// </summary>
        Dictionary<string, List<DataRow>> linkCache;
        /// <summary>
        /// Set for the duration of BuildCache; SyncCache and InvalidateCache poll it every 5 ms
        /// until it clears.
        /// </summary>
        bool buildingCache;

        /// <summary>
        /// Schema version written by CreateDB and compared by UpdateNeeded; the last step of Update
        /// sets the same "1.5".
        /// </summary>
        public Version DBVersion = Version.Parse("1.5");

        /// <summary>
        /// Only records the connection settings and capability flags and creates empty caches; no
        /// database is opened here, so OpenConnection is still needed before DBConnection-based
        /// calls.
        /// </summary>
        public DataManagerMice(DataConnection connection)
        {
            this.Connection = connection;
            this.CanImportDicom = true;
            this.CanDeleteSeries = true;
            this.CanRenameSeries = true;
            this.CanExportSeries = true;
            this.CanImportNifti = true;
            this.CanLinkSeries = true;
            this.CanImportData = true;
            this.CanImportImage = true;
            this.CanVacuum = true;
            buildingCache = false;

            seriesIDCache = new Dictionary<string, DataRow>();
            patientSeriesCache = new Dictionary<string, List<DataRow>>();
            linkCache = new Dictionary<string, List<DataRow>>();
        }

        /// <summary>
        /// Rebuilds all three caches from scratch: every Series row via GetSeries, then every
        /// SeriesLinks row via GetLinks, each on a fresh connection. Returns at once when a build
        /// is already running or the cache is current. If any step throws, lastLocalCacheInvalid is
        /// not advanced, so the cache stays stale and the next SyncCache tries again; the finally
        /// block always clears buildingCache so waiting callers are released.
        /// </summary>
        void BuildCache()
        {
            if (buildingCache || cacheValid) return;

            try
            {
                buildingCache = true;
                seriesIDCache.Clear();
                patientSeriesCache.Clear();
                linkCache.Clear();

                DataTable series = GetSeries();
                foreach (DataRow row in series.Rows)
                {
                    string seriesID = row["SeriesID"].ToString();
                    string patientID = row["PatientID"].ToString();
                    // Add throws on a repeated key, but SeriesID is the table's autoincrement
                    // primary key, so each row's key is distinct.
                    seriesIDCache.Add(row["SeriesID"].ToString(), row);
                    if (!patientSeriesCache.ContainsKey(patientID))
                    {
                        patientSeriesCache.Add(patientID, new List<DataRow>());
                    }
                    patientSeriesCache[patientID].Add(row);
                }

                DataTable links = GetLinks();
                foreach (DataRow row in links.Rows)
                {
                    string seriesID = row["SeriesID"].ToString();
                    string seriesIDLinked = row["LinkedSeriesID"].ToString();
                    // Only links whose target series still exists in the cache are kept, so a link
                    // to a series with no Series row does not show up; the source side is not
                    // checked here.
                    if (seriesIDCache.ContainsKey(seriesIDLinked))
                    {
                        if (!linkCache.ContainsKey(seriesID))
                        {
                            linkCache.Add(seriesID, new List<DataRow>());
                        }
                        linkCache[seriesID].Add(seriesIDCache[seriesIDLinked]);
                    }
                }
                // The stamp is taken after the dictionaries are complete, marking them current
                // until the next InvalidateCache records a later time.
                lastLocalCacheInvalid = DateTime.Now;
            }
            catch (Exception e)
            {

            }
            finally
            {
                buildingCache = false;
            }
        }

        /// <summary>
        /// Waits out any running build, builds if stale, then waits again so a build started
        /// elsewhere in the meantime has also finished before the caller reads the dictionaries.
        /// </summary>
        public void SyncCache()
        {
            while (buildingCache)
            {
                Thread.Sleep(5);
            }

            BuildCache();

            while (buildingCache)
            {
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Waits for any build in progress, then stamps the shared time; the dictionaries are not
        /// cleared here but are refilled by the next SyncCache.
        /// </summary>
        public void InvalidateCache()
        {
            while (buildingCache)
            {
                Thread.Sleep(5);
            }
            lastCacheInvalid = DateTime.Now;
        }

        /// <summary>
        /// Fills treeList with patient, study-date and series nodes for series matching a batch.
        /// batchDict keys are date offsets: key 0 holds the series matched on the base date, and
        /// key k holds series that must appear k study dates later (or earlier for negative k) for
        /// the same patient. Dates lacking any required offset match are dropped, and matched
        /// offset series are copied under the base date, labelled with their offset.
        /// </summary>
        public override void Batch(Dictionary<int, List<NodeReadDicomDB>> batchDict, TreeList treeList)
        {
            SyncCache();

            string query = "";

            treeList.ClearNodes();

            List<string> matchStrings = new List<string>();
            // One placeholder per node: with two nodes the text becomes "IN (@p0, @p1, " and the
            // trims leave "IN (@p0, @p1)"; matchStrings holds the values in the same order so
            // AddParameters binds @pN to matchStrings[N]. The ORDER BY fixes the order in which
            // dates are added below, which the offset logic reads by position.
            query = "SELECT Series.SeriesID, Series.SeriesName, Patient.ID, Series.StudyDate, Patient.Name, Series.FrameOfReferenceUID, Series.Modality, Series.MiceType FROM Series, Patient WHERE SeriesName IN (";
            foreach (var pair in batchDict)
            {
                foreach (var node in pair.Value)
                {
                    query += "@p" + matchStrings.Count.ToString() + ", ";
                    matchStrings.Add(node.MatchString);
                }
            }
            query = query.TrimEnd(' ').TrimEnd(',') + ") AND Patient.PatientID = Series.PatientID ORDER BY Patient.PatientID, Series.StudyDate";

            // Query runs on a fresh connection and returns every column as text.
            DataTable dataTable = Query(query, matchStrings.ToArray());

            Dictionary<string, Dictionary<string, List<DataRow>>> nodeDict = new Dictionary<string, Dictionary<string, List<DataRow>>>();

            // The SQL filters only by SeriesName; this set of "name:type" pairs also requires the
            // MiceType to match. Example: a node "CT" with type "Image4DFloat" admits only rows
            // named CT whose MiceType is Image4DFloat.
            HashSet<string> nameTypeSet = new HashSet<string>();
            foreach (var pair in batchDict)
            {
                foreach (var node in pair.Value)
                {
                    nameTypeSet.Add(node.MatchString + ":" + node.MiceType);
                }
            }

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                if (!nameTypeSet.Contains(dataTable.Rows[i]["SeriesName"]?.ToString() + ":" + dataTable.Rows[i]["MiceType"]?.ToString())) continue;

                string pat = dataTable.Rows[i]["Name"].ToString().Trim();
                // Patient key is the DICOM ID plus a space and the trimmed name when one exists:
                // ID "17" with name "X" gives "17 X", with an empty name just "17".
                string patientKey = dataTable.Rows[i]["ID"]?.ToString() + (pat.Length > 0 ? " " + pat : "");
                if (!nodeDict.ContainsKey(patientKey))
                {
                    nodeDict.Add(patientKey, new Dictionary<string, List<DataRow>>());
                }


                // StudyDate text as stored, for example "20200101"; rows of one patient on one
                // date share a list.
                string dateKey = dataTable.Rows[i]["StudyDate"].ToString();
                if (!nodeDict[patientKey].ContainsKey(dateKey))
                {
                    nodeDict[patientKey].Add(dateKey, new List<DataRow>());
                }
                nodeDict[patientKey][dateKey].Add(dataTable.Rows[i]);
            }

            // toRemove collects date keys to drop from the current patient; bindings maps each
            // copied row to the offset it was matched at, and is read both when matching and when
            // labelling nodes.
            List<string> toRemove = new List<string>();
            Dictionary<DataRow, int> bindings = new Dictionary<DataRow, int>();

            foreach (var pair in nodeDict)
            {
                var patientDict = pair.Value;
                // Removals are deferred until after this loop and copies are appended to date
                // lists rather than to patientDict, so the position-to-date mapping stays fixed
                // during the scan; it relies on the dictionary enumerating in insertion order.
                for (int i = 0; i < patientDict.Count; i++)
                {
                    foreach (var batchPair in batchDict)
                    {
                        int batchIndex = batchPair.Key;
                        if (batchIndex == 0) continue;
                        // Example: dates at positions 0, 1 and 2 with offset +1: position 2 points
                        // at 3, out of range, so that date is dropped; with offset -1, position 0
                        // points at -1 and is dropped.
                        int currentIndex = i + batchIndex;

                        if (currentIndex < 0 || currentIndex >= patientDict.Count)
                        {
                            toRemove.Add(patientDict.ElementAt(i).Key);
                            // Once a date is dropped the other offsets need no check; a key may
                            // still enter toRemove more than once, and Remove on a key already
                            // removed returns false instead of throwing.
                            break;
                        }

                        bool foundBinding = false;
                        var list = patientDict.ElementAt(currentIndex);
                        foreach (var row in list.Value)
                        {
                            foreach (var node in batchPair.Value)
                            {
                                // A row matches when both name and MiceType equal the node's;
                                // copies appended to a date list in earlier passes are keys in
                                // bindings, so they are skipped as candidates.
                                if (node.MatchString == row["SeriesName"].ToString() && node.MiceType == row["MiceType"].ToString() && !bindings.ContainsKey(row))
                                {
                                    // The copy is a detached row that is never added to
                                    // dataTable.Rows; using a new DataRow lets the same database
                                    // row appear both under its own date and under the base date,
                                    // with only the copy carrying the offset in bindings.
                                    DataRow newRow = dataTable.NewRow();
                                    newRow.ItemArray = row.ItemArray.Clone() as object[];

                                    bindings.Add(newRow, batchIndex);

                                    patientDict.ElementAt(i).Value.Add(newRow);
                                    foundBinding = true;
                                    // This break leaves only the node loop; scanning continues
                                    // over the remaining rows, so every matching row at the target
                                    // date gets its own copy.
                                    break;
                                }
                            }
                        }
                        // A date is kept only when every nonzero offset finds a match. Example
                        // with dates D0, D1 and offset +1: D0 finds its match in D1 and keeps a
                        // copy of it, while D1 has no later date and is dropped.
                        if (!foundBinding)
                        {
                            toRemove.Add(patientDict.ElementAt(i).Key);
                        }
                    }

                }

                // Dates are removed per patient after the full scan; a patient whose dates are all
                // dropped stays in nodeDict and still gets a patient node with no children.
                foreach (var item in toRemove)
                {
                    patientDict.Remove(item);
                }
                toRemove.Clear();
            }


            foreach (var pair in nodeDict)
            {
                // Builds three levels: patient key, study date, then one node per row, including
                // the copies added above.
                TreeListNode patientNode = treeList.AppendNode(null, null);
                patientNode.SetValue("name", pair.Key);

                foreach (KeyValuePair<string, List<DataRow>> item in pair.Value)
                {
                    TreeListNode dateNode = treeList.AppendNode(null, patientNode);
                    dateNode.SetValue("name", item.Key);

                    foreach (var row in item.Value)
                    {
                        TreeListNode seriesNode = treeList.AppendNode(null, dateNode);
                        seriesNode.SetValue("name", row["SeriesName"].ToString());
                        seriesNode.SetValue("foreference", row["FrameOfReferenceUID"].ToString());
                        seriesNode.SetValue("seriesId", row["SeriesID"].ToString());
                        seriesNode.SetValue("modality", row["Modality"].ToString());
                        seriesNode.SetValue("miceType", row["MiceType"].ToString());

                        // Copies get a matchstring of "name:offset" and a label with the offset
                        // and their own date, e.g. "CT (+1) 20200108" and "CT:1"; negative offsets
                        // already carry their sign, giving "(-1)". Rows not bound to an offset get
                        // "name:0".
                        if (bindings.ContainsKey(row))
                        {
                            int batchIndex = bindings[row];
                            seriesNode.SetValue("matchstring", row["SeriesName"].ToString() + ":" + batchIndex.ToString());

                            string ofsetString = "";
                            if (batchIndex < 0)
                            {
                                ofsetString = " (" + batchIndex.ToString() + ") " + row["StudyDate"].ToString();
                            }
                            else
                            {
                                ofsetString = " (+" + batchIndex.ToString() + ") " + row["StudyDate"].ToString();

                            }
                            seriesNode.SetValue("name", row["SeriesName"].ToString() + ofsetString);
                        }
                        else
                        {
                            seriesNode.SetValue("matchstring", row["SeriesName"].ToString() + ":0");
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The sync refreshes the caches that later GetPatientSeries calls read; the patient list
        /// itself comes straight from the Patient table on a fresh connection.
        /// </summary>
        public override DataTable GetPatients()
        {
            SyncCache();
            
            return Query("SELECT * FROM Patient;");
        }


        /// <summary>
        /// Creates the file and full current schema only when no file exists at
        /// Connection.Database, returning false for an existing file. All statements share one
        /// transaction on a local connection, so success is true only after the commit; when a
        /// statement throws, the transaction is disposed without commit and the newly created empty
        /// file remains on disk.
        /// </summary>
        public override bool CreateDB()
        {
            bool success = false;

            if (!File.Exists(Connection.Database))
            {
                try
                {
                    SQLiteConnection.CreateFile(Connection.Database);
                    SQLiteConnection dbConnection = new SQLiteConnection(Connection.ConnectString);
                    dbConnection.Open();

                    try
                    {
                        using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
                        using (SQLiteCommand sqlCmd = dbConnection.CreateCommand())
                        {
                            sqlCmd.Transaction = transaction;
                            sqlCmd.CommandText = "CREATE TABLE Patient(PatientID INTEGER PRIMARY KEY AUTOINCREMENT, ID TEXT, Name TEXT)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE TABLE Series(SeriesID INTEGER PRIMARY KEY AUTOINCREMENT, PatientID INTEGER, ID INTEGER, SeriesInstanceUID TEXT, SeriesName TEXT, SeriesDescription TEXT, SeriesDate TEXT, SeriesTime TEXT, SeriesNumber INTEGER, StudyInstanceUID TEXT, StudyDescription TEXT, StudyDate TEXT, StudyTime TEXT, Modality TEXT, ProtocolName TEXT, ImageType TEXT, Manufacturer TEXT, ManufacturerModelName TEXT, FrameOfReferenceUID TEXT, Type TEXT, MiceType TEXT)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE TABLE SeriesLinks(SeriesLinkID INTEGER PRIMARY KEY AUTOINCREMENT, SeriesID INTEGER, LinkedSeriesID INTEGER)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE TABLE File(FileID INTEGER PRIMARY KEY AUTOINCREMENT, SeriesID INTEGER, SopInstanceUID TEXT, Type TEXT, Data BLOB, MetaData BLOB)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE TABLE Setting(SettingID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Value TEXT)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE TABLE Tags(TagID INTEGER PRIMARY KEY AUTOINCREMENT, TagName TEXT UNIQUE, TagType TEXT NOT NULL)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE TABLE TagValues(TagValueID INTEGER PRIMARY KEY AUTOINCREMENT, TagID INTEGER NOT NULL, PatientID INTEGER, SeriesID INTEGER, TagSoftwareID INTEGER NOT NULL, TagSoftwareVersion TEXT NOT NULL, TextValue TEXT, NumericValue REAL, BoolValue INTEGER, Timestamp TEXT default current_timestamp)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE TABLE TagSoftware(TagSoftwareID INTEGER PRIMARY KEY AUTOINCREMENT, UID TEXT UNIQUE, Name TEXT, Description TEXT)";
                            sqlCmd.ExecuteNonQuery();

                            // Records the version this schema layout matches, so UpdateNeeded
                            // reports false for a freshly created database.
                            sqlCmd.CommandText = "INSERT INTO Setting (Name, Value) VALUES ('Version','" + this.DBVersion?.ToString() + "')";
                            sqlCmd.ExecuteNonQuery();

                            // The three unique indexes hold one Patient per DICOM ID, one Series
                            // per SeriesInstanceUID and one File per SOPInstanceUID;
                            // BeginFastImport drops these same four indexes by name and
                            // EndFastImport recreates them with the same definitions, so the three
                            // places have to stay in step.
                            sqlCmd.CommandText = "CREATE UNIQUE INDEX IndexPatID ON Patient (ID)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE UNIQUE INDEX IndexSeriesUID ON Series (SeriesInstanceUID)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE UNIQUE INDEX IndexFileUID ON File (SopInstanceUID)";
                            sqlCmd.ExecuteNonQuery();

                            sqlCmd.CommandText = "CREATE INDEX IndexFileSeriesUID ON File (SeriesID)";
                            sqlCmd.ExecuteNonQuery();

                            transaction.Commit();
                            success = true;
                        }
                    }
                    catch
                    {

                    }

                    dbConnection.Close();
                }
                catch
                {

                }
            }

            return success;
        }

        /// <summary>
        /// Performs a single migration step chosen by the stored version and returns true; callers
        /// repeat while UpdateNeeded holds. Steps run 1.0 or 1.1 to 1.2, 1.2 to 1.3, 1.3 to 1.4,
        /// and 1.4 to 1.5; any other version returns false with "No update needed.". Schema changes
        /// go through NonQuery, so DBConnection must be open, and a NonQuery that fails returns
        /// false, which is not checked, so the step continues.
        /// </summary>
        public override bool Update(out string updateLog)
        {
            InvalidateCache();
            string oldVersion = GetVersion().ToString();
            if (oldVersion == "1.0" || oldVersion == "1.1")
            {
                // This TagValues layout has a Software column; the 1.2 step drops and recreates
                // the table with TagSoftwareID and TagSoftwareVersion, so a 1.0 or 1.1 database
                // passes through both layouts.
                NonQuery("CREATE TABLE Tags(TagID INTEGER PRIMARY KEY AUTOINCREMENT, TagName TEXT UNIQUE, TagType TEXT NOT NULL)");
                NonQuery("CREATE TABLE TagValues(TagValueID INTEGER PRIMARY KEY AUTOINCREMENT, TagID INTEGER NOT NULL, PatientID INTEGER, SeriesID INTEGER, Software TEXT NOT NULL, TextValue TEXT, NumericValue REAL, BoolValue INTEGER, Timestamp TEXT default current_timestamp)");

                SetVersion("1.2");
                updateLog = "Updated database version " + oldVersion + " -> 1.2.";
                return true;
            }
            else if (oldVersion == "1.2")
            {
                // Dropping TagValues discards every stored tag value before the new layout is
                // created.
                NonQuery("DROP TABLE TagValues;");
                NonQuery("CREATE TABLE Tags(TagID INTEGER PRIMARY KEY AUTOINCREMENT, TagName TEXT UNIQUE, TagType TEXT NOT NULL)");
                NonQuery("CREATE TABLE TagValues(TagValueID INTEGER PRIMARY KEY AUTOINCREMENT, TagID INTEGER NOT NULL, PatientID INTEGER, SeriesID INTEGER, TagSoftwareID INTEGER NOT NULL, TagSoftwareVersion TEXT NOT NULL, TextValue TEXT, NumericValue REAL, BoolValue INTEGER, Timestamp TEXT default current_timestamp)");
                NonQuery("CREATE TABLE TagSoftware(TagSoftwareID INTEGER PRIMARY KEY AUTOINCREMENT, UID TEXT UNIQUE, Name TEXT, Description TEXT)");
                NonQuery("ALTER TABLE Series ADD COLUMN SeriesDate TEXT;");
                NonQuery("ALTER TABLE Series ADD COLUMN SeriesTime TEXT;");
                NonQuery("ALTER TABLE Series ADD COLUMN SeriesNumber INTEGER;");

                // Backfills the three new columns from each series' metadata; GetMetaData reads a
                // stored DICOM file, or the METADATA file for NIfTI and MHD series, and a series
                // whose metadata cannot be read is skipped by the empty catch and keeps NULLs.
                DataTable dt = GetSeries();
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        string seriesID = row["SeriesID"].ToString();
                        MetaData metaDataQuery = GetMetaData(seriesID);
                        NonQuery("UPDATE Series SET SeriesDate = @p0, SeriesTime = @p1, SeriesNumber = @p2 WHERE SeriesID = @p3;", metaDataQuery.GetString("SeriesDate"), metaDataQuery.GetString("SeriesTime"), metaDataQuery.GetString("SeriesNumber"), seriesID);
                    }
                    catch
                    {
                    }
                }


                SetVersion("1.3");
                updateLog = "Updated database version 1.2 -> 1.3.";
                return true;
            }
            else if (oldVersion == "1.3")
            {
                NonQuery("CREATE TABLE SeriesLinks(SeriesLinkID INTEGER PRIMARY KEY AUTOINCREMENT, SeriesID INTEGER, LinkedSeriesID INTEGER)");

                DataTable dt = GetSeries();

                // Series are grouped by FrameOfReferenceUID, lower-cased and trimmed, with
                // RTSTRUCT and REG series in regIDs and all other modalities in structIDs; series
                // with an empty UID take no part.
                Dictionary<string, List<int>> structIDs = new Dictionary<string, List<int>>();
                Dictionary<string, List<int>> regIDs = new Dictionary<string, List<int>>();
                foreach (DataRow row in dt.Rows)
                {
                    string foreRef = row["FrameOfReferenceUID"].ToString().ToLower().Trim();
                    if (foreRef.Length == 0) continue;
                    int seriesID = int.Parse(row["SeriesID"].ToString());
                    string modality = row["Modality"].ToString().ToLower().Trim();
                    if (modality == "rtstruct" || modality == "reg")
                    {
                        if (!regIDs.ContainsKey(foreRef))
                        {
                            regIDs.Add(foreRef, new List<int>());
                        }
                        regIDs[foreRef].Add(seriesID);
                    }
                    else
                    {
                        if (!structIDs.ContainsKey(foreRef))
                        {
                            structIDs.Add(foreRef, new List<int>());
                        }
                        structIDs[foreRef].Add(seriesID);
                    }
                }

                // Links every other series to each RTSTRUCT or REG series sharing its UID, with
                // the other series as SeriesID. Example: CT 5 and RTSTRUCT 9 on one UID give the
                // row (5, 9); UIDs with no RTSTRUCT or REG series are skipped. AddFORLink uses the
                // same direction for later imports.
                foreach (var pair in structIDs)
                {
                    if (!regIDs.ContainsKey(pair.Key)) continue;
                    foreach (var seriesID in pair.Value)
                    {
                        foreach (var linkID in regIDs[pair.Key])
                        {
                            NonQuery("INSERT INTO SeriesLinks (SeriesID, LinkedSeriesID) VALUES ('" + seriesID.ToString() + "','" + linkID.ToString() + "')");
                        }
                    }
                }

                SetVersion("1.4");
                updateLog = "Updated database version 1.2 -> 1.4.";
                return true;
            }
            else if (oldVersion == "1.4")
            {
                // After adding the column, each series gets the Name of the type
                // DataManager.GetMiceType returns for its modality, or 'UNKNOWN' when it returns
                // null; a failing row is skipped.
                NonQuery("ALTER TABLE Series ADD COLUMN MiceType TEXT;");

                DataTable dt = GetSeries();
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        var type = DataManager.GetMiceType(row["Modality"].ToString());
                        if (type != null)
                        {
                            NonQuery("UPDATE Series SET MiceType = '" + type.Name + "' WHERE SeriesID = '" + row["SeriesID"].ToString() + "';");
                        }
                        else
                        {
                            NonQuery("UPDATE Series SET MiceType = 'UNKNOWN' WHERE SeriesID = '" + row["SeriesID"].ToString() + "';");
                        }
                    }
                    catch
                    {

                    }
                }
                SetVersion("1.5");
                updateLog = "Updated database version 1.4 -> 1.5.";
                return true;
            }
            updateLog = "No update needed.";
            return false;
        }

        /// <summary>
        /// The stored version is 0.0 when missing or unparsable, so such a database also reports
        /// true. Example: stored "1.3" is below 1.5, giving true.
        /// </summary>
        public override bool UpdateNeeded()
        {
            return DBVersion > GetVersion();
        }

        /// <summary>
        /// Version.TryParse needs at least major.minor, so a stored "1" or an absent setting both
        /// return 0.0.
        /// </summary>
        public Version GetVersion()
        {
            string versionStr = GetSetting("Version");
            if (versionStr != null && Version.TryParse(versionStr, out Version result))
            {
                return result;
            }

            return new Version(0, 0);
        }

        public void SetVersion(Version version)
        {
            SetVersion(version.ToString());
        }

        public void SetVersion(string version)
        {
            SetSetting("Version", version);
        }

        /// <summary>
        /// Reads on a fresh connection; returns a value only when exactly one row has the name, so
        /// zero or duplicate rows give null.
        /// </summary>
        public string GetSetting(string name)
        {
            string value = null;

            DataTable dt = Query("SELECT Value from Setting WHERE Name = @p0", name);
            if (dt.Rows.Count == 1)
            {
                value = dt.Rows[0]["Value"].ToString();
            }

            return value;
        }


        /// <summary>
        /// Updates when GetSetting finds the name, otherwise inserts; since GetSetting returns null
        /// for duplicate names, that case inserts one more row. Writes go through NonQuery and need
        /// DBConnection open.
        /// </summary>
        public void SetSetting(string name, string value)
        {
            if (GetSetting(name) != null)
            {
                NonQuery("UPDATE Setting SET Value = @p0 WHERE Name = @p1;", value, name);
            }
            else
            {
                NonQuery("INSERT INTO Setting (Name, Value) VALUES (@p0, @p1)", name, value);
            }
        }

        /// <summary>
        /// Fills treeList for one patient, identified by the Patient table key that
        /// patientSeriesCache is grouped by. Levels are study date, study (one per
        /// StudyInstanceUID, labelled "[HH:mm] description"), series, and under each series the
        /// series it links to. Each series and link node gets a NodeReadDicomDB in its Tag, and the
        /// series' reader also collects the IDs of its linked RTSTRUCT, REG and DATA series. An
        /// unknown patient ID yields an empty tree.
        /// </summary>
        public override void GetPatientSeries(string patientID, TreeList treeList)
        {
            SyncCache();

            Dictionary<string, List<DataRow>> nodeDict = new Dictionary<string, List<DataRow>>();

            // BeginUpdate and EndUpdate bracket all node changes so the control redraws once at
            // the end.
            treeList.BeginUpdate();
            treeList.ClearNodes();
            if (patientSeriesCache.ContainsKey(patientID))
            {
                foreach (DataRow row in patientSeriesCache[patientID])
                {
                    // Groups the patient's cached rows by StudyDate text, in the order they were
                    // cached.
                    if (!nodeDict.ContainsKey(row["StudyDate"].ToString()))
                    {
                        nodeDict.Add(row["StudyDate"].ToString(), new List<DataRow>());
                    }
                    nodeDict[row["StudyDate"].ToString()].Add(row);
                }
            }

            foreach (var pair in nodeDict)
            {
                TreeListNode node = treeList.AppendNode(null, null);
                node.SetValue("name", pair.Key);

                Dictionary<string, TreeListNode> studyNodes = new Dictionary<string, TreeListNode>();

                string studyDescription = "";
                // Study nodes are created in a separate first pass so the series pass can look up
                // its parent by StudyInstanceUID regardless of row order.
                foreach (DataRow row in pair.Value)
                {
                    studyDescription = row["StudyInstanceUID"].ToString().Trim();
                    if (!studyNodes.ContainsKey(studyDescription))
                    {
                        string desc = row["StudyDescription"].ToString().Trim();
                        TreeListNode subNode = treeList.AppendNode(null, node);
                        // When GetDateTime cannot parse the study time, the catch leaves the
                        // description without the time prefix. Example: time "143000" with
                        // description "Head" would give "[14:30] Head" once parsed.
                        if (row["StudyTime"] != null)
                        {
                            try
                            {
                                DateTime dt = Mice.Utility.Dicom.DicomHelper.GetDateTime(row["StudyTime"].ToString().Trim());
                                desc = "[" + dt.ToString("HH:mm") + "] " + desc;
                            }
                            catch { }
                        }
                        subNode.SetValue("name", desc);
                        subNode.SetValue("modality", "STUDY");
                        studyNodes.Add(studyDescription, subNode);
                    }
                }

                foreach (DataRow row in pair.Value)
                {
                    // DATA, RTSTRUCT and REG series get no node of their own; they appear only as
                    // link children under the series that links to them. The compare is
                    // case-sensitive, which matches the upper-cased modality stored by the DICOM
                    // importers.
                    if (row["Modality"].ToString() == "DATA" || row["Modality"].ToString() == "RTSTRUCT" || row["Modality"].ToString() == "REG") continue;
                    TreeListNode studyNode = studyNodes[row["StudyInstanceUID"].ToString()];
                    TreeListNode dataNode = treeList.AppendNode(null, studyNode);

                    // An empty name becomes "No Name", which is also used as the node's
                    // MatchString.
                    string name = "No Name";
                    if (row["SeriesName"].ToString().Length > 0)
                    {
                        name = row["SeriesName"].ToString().Trim();
                    }
                    dataNode.SetValue("name", name);
                    dataNode.SetValue("modality", row["Modality"].ToString());
                    dataNode.SetValue("FrameOfReferenceUID", row["FrameOfReferenceUID"].ToString());
                    dataNode.SetValue("seriesId", row["SeriesID"].ToString());
                    dataNode.SetValue("miceType", row["MiceType"].ToString().Trim());
                    // The value is the text Query produced; the sort at the end of each study
                    // orders by this column.
                    dataNode.SetValue("seriesNumber", row["SeriesNumber"]);

                    NodeReadDicomDB nodeReadDicomDB = new NodeReadDicomDB();
                    nodeReadDicomDB.MatchString = name;
                    nodeReadDicomDB.SeriesID = int.Parse(row["SeriesID"].ToString());
                    nodeReadDicomDB.MiceType = row["MiceType"].ToString().Trim();
                    nodeReadDicomDB.Connection = Connection.Name;
                    dataNode.Tag = nodeReadDicomDB;

                    // Each linked row becomes a child node, and its SeriesID is added to the
                    // parent reader as struct, reg or data by modality; links of any other
                    // modality get a node but are not added to the parent reader.
                    if (linkCache.ContainsKey(row["SeriesID"].ToString()))
                    {
                        foreach (var link in linkCache[row["SeriesID"].ToString()])
                        {
                            TreeListNode linkNode = treeList.AppendNode(null, dataNode);
                            linkNode.SetValue("name", link["SeriesName"]);
                            linkNode.SetValue("modality", link["Modality"]);
                            linkNode.SetValue("seriesId", link["SeriesID"].ToString());
                            linkNode.SetValue("miceType", link["MiceType"].ToString().Trim());

                            if (link["Modality"].ToString() == "RTSTRUCT")
                            {
                                nodeReadDicomDB.AddStruct(int.Parse(link["SeriesID"].ToString()));
                            }
                            else if (link["Modality"].ToString() == "REG")
                            {
                                nodeReadDicomDB.AddReg(int.Parse(link["SeriesID"].ToString()));
                            }
                            else if (link["Modality"].ToString() == "DATA")
                            {
                                nodeReadDicomDB.AddData(int.Parse(link["SeriesID"].ToString()));
                            }

                            // Each link node also carries its own reader, so a linked series can
                            // be opened on its own.
                            NodeReadDicomDB nodeReadDicomDB1 = new NodeReadDicomDB();
                            nodeReadDicomDB1.MatchString = link["SeriesName"].ToString().Trim();
                            nodeReadDicomDB1.SeriesID = int.Parse(link["SeriesID"].ToString());
                            nodeReadDicomDB1.MiceType = link["MiceType"].ToString().Trim();
                            nodeReadDicomDB1.Connection = Connection.Name;
                            linkNode.Tag = nodeReadDicomDB1;
                        }
                    }
                }

                // Study nodes are expanded and their series sorted ascending by series number;
                // date and study order is left as it was built.
                foreach (TreeListNode studyTreeNode in studyNodes.Values)
                {
                    studyTreeNode.Expand();
                    studyTreeNode.Sort(treeList.Columns["seriesNumber"], System.Windows.Forms.SortOrder.Ascending, true);
                }
            }

            treeList.EndUpdate();
        }

        /// <summary>
        /// Builds metadata for one series by its stored Type. For DICOM it parses one stored file
        /// into a MetaData; when there is more than one file it picks at random with Random.Next,
        /// whose upper bound is exclusive, so with three files the index is 0 or 1. With no DICOM
        /// file rows, Next(0, -1) throws. NIfTI and MHD series read the XML in their first METADATA
        /// file; any other type returns null. GetFile uses DBConnection, so it must be open.
        /// </summary>
        public override MetaData GetMetaData(string seriesID)
        {
            SyncCache();
            int seriesIndex = int.Parse(seriesID);
            var type = this.GetSeriesType(seriesIndex);
            MetaData metaData = new MetaData(1);
            if (type == SeriesType.DICOM)
            {
                List<int> fileIDs = GetFileIDs(seriesIndex, "DICOM");
                if (fileIDs.Count == 1)
                {
                    metaData.AddDicomInfo(GetFile(fileIDs[0].ToString()).LoadDicom().Dataset, DicomTagsSet.All, 0, true );
                    return metaData;
                }
                else
                {
                    int seed = new Random().Next(0, fileIDs.Count - 1);
                    metaData.AddDicomInfo(GetFile(fileIDs[seed].ToString()).LoadDicom().Dataset, DicomTagsSet.All, 0, true);
                    return metaData;
                }
            }
            else if (type == SeriesType.NIFTI || type == SeriesType.MHD)
            {
                return MetaDataXML.Read(GetFile(GetFileIDs(seriesIndex, "METADATA")[0].ToString()).Data);
            }
            return null;
        }

        /// <summary>
        /// Collects file IDs on a fresh connection, filtered by type when fileType is given; any
        /// error leaves the list empty or partly filled instead of throwing.
        /// </summary>
        public override List<int> GetFileIDs(int seriesID, string fileType = null)
        {
            SQLiteConnection dbConnection = new SQLiteConnection(Connection.ConnectString);
            List<int> fileIDs = new List<int>();
            try
            {
                dbConnection.Open();

                using (SQLiteCommand cmd = dbConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT FileID FROM File WHERE SeriesID = '" + seriesID.ToString() + "'";
                    if (fileType != null)
                    {
                        cmd.CommandText += " AND Type = @type";
                        cmd.Parameters.AddWithValue("@type", fileType);
                    }

                    using (SQLiteDataReader row = cmd.ExecuteReader())
                    {
                        while (row.Read())
                        {
                            try
                            {
                                fileIDs.Add(row.GetInt32(0));
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            catch
            {

            }
            dbConnection.Close();
            return fileIDs;
        }

        /// <summary>
        /// Starts a fast import: empties the session dictionaries and drops the four indexes in one
        /// transaction on a local connection. If any DROP fails, for example because the index is
        /// already gone, the commit is skipped and none of the indexes are dropped.
        /// </summary>
        public override void BeginFastImport()
        {
            patientIndexDict = new Dictionary<string, string>();
            seriesIndexDict = new Dictionary<string, string>();
            fileIndexDict = new Dictionary<string, string>();

            try
            {
                SQLiteConnection dbConnection = new SQLiteConnection(Connection.ConnectString);
                dbConnection.Open();

                try
                {
                    using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
                    using (SQLiteCommand sqlCmd = dbConnection.CreateCommand())
                    {
                        sqlCmd.Transaction = transaction;


                        sqlCmd.CommandText = "DROP INDEX IndexPatID";
                        sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = "DROP INDEX IndexSeriesUID";
                        sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = "DROP INDEX IndexFileUID";
                        sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = "DROP INDEX IndexFileSeriesUID";
                        sqlCmd.ExecuteNonQuery();

                        transaction.Commit();
                    }
                }
                catch
                {

                }

                dbConnection.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Ends a fast import: empties the dictionaries and recreates the four indexes in one
        /// transaction. If a unique index cannot be built because duplicate rows exist, nothing
        /// commits and the tables stay without indexes; Changed is raised in every case.
        /// </summary>
        public override void EndFastImport()
        {
            patientIndexDict = new Dictionary<string, string>();
            seriesIndexDict = new Dictionary<string, string>();
            fileIndexDict = new Dictionary<string, string>();

            try
            {
                SQLiteConnection dbConnection = new SQLiteConnection(Connection.ConnectString);
                dbConnection.Open();

                try
                {
                    using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
                    using (SQLiteCommand sqlCmd = dbConnection.CreateCommand())
                    {
                        sqlCmd.Transaction = transaction;


                        sqlCmd.CommandText = "CREATE UNIQUE INDEX IndexPatID ON Patient (ID)";
                        sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = "CREATE UNIQUE INDEX IndexSeriesUID ON Series (SeriesInstanceUID)";
                        sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = "CREATE UNIQUE INDEX IndexFileUID ON File (SopInstanceUID)";
                        sqlCmd.ExecuteNonQuery();

                        sqlCmd.CommandText = "CREATE INDEX IndexFileSeriesUID ON File (SeriesID)";
                        sqlCmd.ExecuteNonQuery();

                        transaction.Commit();
                    }
                }
                catch
                {

                }

                dbConnection.Close();
            }
            catch
            {

            }
            Changed();
        }
        /// <summary>
        /// Loads one file with its series type on DBConnection. Returns an empty DataFile when no
        /// row matches or the command fails, and null when GetFile(reader) cannot read the blob; if
        /// GetFile(reader) throws while reading columns, the catch keeps the earlier value.
        /// </summary>
        public override DataFile GetFile(string fileID)
        {
            DataFile dataFile = new DataFile();

            try
            {
                using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                {
                    sqlCmd.CommandText = "SELECT File.FileID, File.SeriesID, File.SopInstanceUID, File.Type, File.Data, Series.Type as SeriesType FROM File, Series WHERE File.FileID = @fileID AND File.SeriesID = Series.SeriesID;";
                    sqlCmd.Parameters.AddWithValue("@fileID", fileID);

                    using (SQLiteDataReader row = sqlCmd.ExecuteReader())
                    {
                        while (row.Read())
                        {
                            try
                            {
                                dataFile = GetFile(row);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return dataFile;
        }

        /// <summary>
        /// Maps a row in the column order of the callers' SELECT: 0 FileID, 1 SeriesID, 2
        /// SopInstanceUID, 3 Type, 4 Data, 5 SeriesType. The Type text must name a FileType member
        /// and Series.Type a SeriesType member, or Enum.Parse throws to the caller.
        /// </summary>
        DataFile GetFile(SQLiteDataReader reader)
        {
            DataFile dataFile = new DataFile();
            dataFile.FileID = reader.GetInt32(0);
            dataFile.SeriesID = reader.GetInt32(1);
            dataFile.SopInstanceUID = reader.GetString(2);
            dataFile.Type = (FileType)Enum.Parse(typeof(FileType), reader.GetString(3));
            dataFile.SeriesType = (SeriesType)Enum.Parse(typeof(SeriesType), reader.GetString(5));
            try
            {
                using (var stream = new MemoryStream())
                {
                    const int bufferSize = 2048;
                    var buffer = new byte[bufferSize];
                    long bytesRead;
                    long fieldOffset = 0;
                    // GetBytes copies up to 2048 bytes from the given offset and returns 0 at the
                    // end. Example: a 5000-byte blob is read as 2048, 2048, 904 and then 0.
                    while ((bytesRead = reader.GetBytes(4, fieldOffset, buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, (int)bytesRead);
                        fieldOffset += bytesRead;
                    }
                    dataFile.Data = stream.ToArray();
                }
            }
            catch
            {
                // A failure while reading the blob returns null rather than a DataFile with
                // partial data.
                return null;
            }
            return dataFile;
        }

        /// <summary>
        /// Loads every file of a series on a fresh connection; both tables are filtered by the same
        /// ID, so each file joins to its own Series row, and rows that fail to map are skipped.
        /// </summary>
        public override List<DataFile> GetSeriesFiles(string seriesID)
        {
            List<DataFile> dataFiles = new List<DataFile>();
            SQLiteConnection dbConnection = new SQLiteConnection(Connection.ConnectString);
            try
            {
                dbConnection.Open();

                using (SQLiteCommand sqlCmd = dbConnection.CreateCommand())
                {
                    sqlCmd.CommandText = "SELECT File.FileID, File.SeriesID, File.SopInstanceUID, File.Type, File.Data, Series.Type as SeriesType FROM File, Series WHERE File.SeriesID = @seriesID AND Series.SeriesID = @seriesID";
                    sqlCmd.Parameters.AddWithValue("@seriesID", seriesID);

                    using (SQLiteDataReader row = sqlCmd.ExecuteReader())
                    {
                        while (row.Read())
                        {
                            try
                            {
                                dataFiles.Add(GetFile(row));
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            catch
            {

            }
            dbConnection.Close();

            return dataFiles;
        }

        /// <summary>
        /// Keeps only files of type DICOM and parses each with LoadDicom.
        /// </summary>
        List<DicomFile> ToDicom(List<DataFile> list)
        {
            List<DicomFile> dicomFiles = new List<DicomFile>();
            foreach (var file in list)
            {
                if (file.Type == FileType.DICOM)
                {
                    dicomFiles.Add(file.LoadDicom());
                }
            }
            return dicomFiles;
        }

        /// <summary>
        /// Must be called before NonQuery, ProcessQuery, the importers, GetFile, delete and rename,
        /// which all use DBConnection.
        /// </summary>
        public override void OpenConnection()
        {
            DBConnection = new SQLiteConnection(Connection.ConnectString);
            DBConnection.Open();
        }

        /// <summary>
        /// Calling this when no connection was opened throws, because DBConnection is null.
        /// </summary>
        public override void CloseConnection()
        {
            DBConnection.Close();
            DBConnection = null;
        }

        /// <summary>
        /// Serializes the dataset with file.Save, so the stored blob is the re-saved file rather
        /// than the original file bytes.
        /// </summary>
        public override ProcessResult ImportDicomFile(DicomFile file, string seriesName)
        {
            byte[] bytes = null;
            using (MemoryStream fo = new MemoryStream())
            {
                file.Save(fo);
                bytes = fo.ToArray();
            }

            return ImportDicomFile(file, bytes, seriesName);
        }

        /// <summary>
        /// Imports one DICOM file on DBConnection. Checks run in order: PatientID, SOPInstanceUID
        /// (already stored returns DUPLICATE), SeriesInstanceUID; then the patient and series are
        /// looked up and created when absent, and finally the file blob is inserted. Every failure
        /// returns FAILED with a timestamped ErrorMessage. Values come from GetString, which strips
        /// quotes so they can be concatenated into the SQL text.
        /// </summary>
        public override ProcessResult ImportDicomFile(DicomFile file, byte[] bytes, string seriesName)
        {
            DicomDataset dataset = file.Dataset;
            // Check data           
            string patientID = GetString(DicomTag.PatientID, dataset);

            if (patientID.Length > 0)
            {
                string sopInstanceUID = GetString(DicomTag.SOPInstanceUID, dataset);
                if (sopInstanceUID.Length > 0)
                {
                    try
                    {
                        using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                        {
                            // The duplicate check runs before anything else is written, so
                            // importing the same file twice returns DUPLICATE without touching any
                            // table.
                            sqlCmd.CommandText = "SELECT FileID FROM File WHERE SopInstanceUID = '" + sopInstanceUID + "'";

                            using (SQLiteDataReader row = sqlCmd.ExecuteReader())
                            {
                                if (row.HasRows)
                                {
                                    return ProcessResult.DUPLICATE;
                                }
                            }
                        }
                    }
                    catch
                    {
                        ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                        return ProcessResult.FAILED;
                    }
                }
                else
                {
                    ErrorMessage = DateTime.Now.ToString() + " Error: File missing SOP Instance UID. " + DicomTag.SOPInstanceUID.ToString();
                    return ProcessResult.FAILED;
                }

                string seriesInstanceUID = GetString(DicomTag.SeriesInstanceUID, dataset);
                if (seriesInstanceUID.Length > 0)
                {
                    DataTable dt = ProcessQuery("SELECT PatientID FROM Patient WHERE ID = '" + patientID + "'");

                    if (dt.Rows.Count == 0)
                    {
                        // Name cleanup: "^" becomes a space and double spaces shrink. Example:
                        // "A^^B" becomes "A  B" and then "A B".
                        if (NonQuery("INSERT INTO Patient (ID, Name) VALUES ('" + patientID + "', '" + GetString(DicomTag.PatientName, dataset).Replace("^", " ").Replace("  ", " ").Replace("   ", " ").Replace("    ", " ").Trim() + "')"))
                        {
                            // The new patient key is read back by DICOM ID rather than taken from
                            // last_insert_rowid.
                            dt = ProcessQuery("SELECT PatientID FROM Patient WHERE ID = '" + patientID + "'");
                            if (dt.Rows.Count == 0)
                            {
                                ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                                return ProcessResult.FAILED;
                            }
                        }
                        else
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }

                    string patientIndex = dt.Rows[0][0].ToString();

                    dt = ProcessQuery("SELECT SeriesID FROM Series WHERE SeriesInstanceUID = '" + seriesInstanceUID + "'");
                    string seriesIndex;
                    if (dt.Rows.Count == 0)
                    {
                        // The cache is invalidated before the series insert so trees rebuilt
                        // afterwards include the new series.
                        InvalidateCache();
                        string frameOfReferenceUID = GetString(DicomTag.FrameOfReferenceUID, dataset);
                        string modality = GetString(DicomTag.Modality, dataset).ToUpper();
                        string imageType = GetStringArray(DicomTag.ImageType, dataset);
                        string protocolName = GetString(DicomTag.ProtocolName, dataset);
                        string studyDate = GetString(DicomTag.StudyDate, dataset);

                        // StudyDate is only required when the series is new; files added to an
                        // existing series skip this check.
                        if (studyDate.Length == 0)
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty Study Date. " + DicomTag.StudyDate.ToString();
                            return ProcessResult.FAILED;
                        }


                        // For RTSTRUCT the frame of reference comes from the first item of
                        // ReferencedFrameOfReferenceSequence, so the structure set carries the UID
                        // of the images it refers to and AddFORLink can pair them.
                        if (modality == "RTSTRUCT")
                        {
                            DicomSequence referencedSequence = dataset.Get<DicomSequence>(DicomTag.ReferencedFrameOfReferenceSequence, null);
                            if (referencedSequence != null)
                            {
                                frameOfReferenceUID = GetString(DicomTag.FrameOfReferenceUID, referencedSequence.Items[0]);
                            }
                        }
                        // Only seriesName is bound as @p0; the other values are concatenated after
                        // GetString cleaning. MiceType comes from GetMiceTypeString of the
                        // upper-cased modality.
                        if (NonQuery("INSERT INTO Series (PatientID, ID, SeriesInstanceUID, SeriesName, SeriesDescription, SeriesDate, SeriesTime, SeriesNumber, StudyInstanceUID, StudyDescription, StudyDate, StudyTime, Modality, ProtocolName,  ImageType, Manufacturer, ManufacturerModelName, FrameOfReferenceUID, Type, MiceType) VALUES ('" + patientIndex + "', '" + patientID + "', '" + seriesInstanceUID + "', @p0, '" + GetString(DicomTag.SeriesDescription, dataset) + "', '" + GetString(DicomTag.SeriesDate, dataset) + "', '" + GetString(DicomTag.SeriesTime, dataset) + "', '" + GetString(DicomTag.SeriesNumber, dataset) + "', '" + GetString(DicomTag.StudyInstanceUID, dataset) + "', '" + GetString(DicomTag.StudyDescription, dataset) + "', '" + studyDate + "', '" + GetString(DicomTag.StudyTime, dataset) + "', '" + modality + "', '" + protocolName + "', '" + imageType + "', '" + GetString(DicomTag.Manufacturer, dataset) + "', '" + GetString(DicomTag.ManufacturerModelName, dataset) + "', '" + frameOfReferenceUID + "', 'DICOM', '" + GetMiceTypeString(modality) + "')", seriesName))
                        {
                            dt = ProcessQuery("SELECT SeriesID FROM Series WHERE SeriesInstanceUID = '" + seriesInstanceUID + "'");
                            if (dt.Rows.Count == 0)
                            {
                                ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                                return ProcessResult.FAILED;
                            }
                            // Links are added only when the series is created, using the key just
                            // read back.
                            AddFORLink(frameOfReferenceUID, dt.Rows[0][0].ToString(), modality);
                            this.Changed();
                        }
                        else
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }
                    // Holds the key of either the existing series or the one just inserted.
                    seriesIndex = dt.Rows[0][0].ToString();

                    // While the unique SOPInstanceUID index exists, a file that slipped past the
                    // duplicate check fails here and returns FAILED.
                    using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                    {
                        sqlCmd.CommandText = "INSERT INTO File (SeriesID, SopInstanceUID, Type, Data) VALUES ('" + seriesIndex + "', '" + sopInstanceUID + "', 'DICOM', @data)";

                        var blobParam = sqlCmd.Parameters.Add("@data", DbType.Binary, bytes.Length);
                        blobParam.Value = bytes;
                        try
                        {
                            sqlCmd.ExecuteNonQuery();
                        }
                        catch
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }
                    InvalidateCache();
                    return ProcessResult.OK;
                }
                else
                {
                    ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty Series Instance UID. " + DicomTag.SeriesInstanceUID.ToString();
                    return ProcessResult.FAILED;
                }
            }
            else
            {
                ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty PatientID. " + DicomTag.PatientID.ToString();
                return ProcessResult.FAILED;
            }
        }

        /// <summary>
        /// Links the given series with every other series sharing the exact FrameOfReferenceUID,
        /// always in the direction image to RTSTRUCT/REG. Example: a new RTSTRUCT 12 with an
        /// existing CT 4 on the same UID adds (4, 12); two image series, or two RTSTRUCT/REG
        /// series, on one UID get no link. An empty UID also matches other series stored with an
        /// empty UID.
        /// </summary>
        void AddFORLink(string frameOfReference, string seriesId, string modality)
        {
            DataTable dtSeriesFOR = this.GetFORSeries(frameOfReference);
            foreach (DataRow row in dtSeriesFOR.Rows)
            {
                if (row["SeriesID"].ToString() == seriesId) continue;

                string modalityDb = row["Modality"].ToString().Trim();
                if (((modalityDb == "RTSTRUCT" || modalityDb == "REG") && (modality != "RTSTRUCT" && modality != "REG")))
                {
                    NonQuery("INSERT INTO SeriesLinks (SeriesID, LinkedSeriesID) VALUES (@p0, @p1)", seriesId, row["SeriesID"].ToString().Trim());
                    InvalidateCache();
                }
                else if ((modalityDb != "RTSTRUCT" && modalityDb != "REG") && (modality == "RTSTRUCT" || modality == "REG"))
                {
                    NonQuery("INSERT INTO SeriesLinks (SeriesID, LinkedSeriesID) VALUES (@p0, @p1)", row["SeriesID"].ToString().Trim(), seriesId);
                    InvalidateCache();
                }
            }
        }


        /// <summary>
        /// Unlike AddFORLink this throws when the insert fails, and raises Changed on success.
        /// </summary>
        public override void AddLink(string seriesId, string linkedSeriesId)
        {
            if (!NonQuery("INSERT INTO SeriesLinks (SeriesID, LinkedSeriesID) VALUES (@p0, @p1)", seriesId, linkedSeriesId)) throw new Exception("Could not link series " + linkedSeriesId + " to series " + seriesId);
            InvalidateCache();
            Changed();

        }
 
        /// <summary>
        /// Fast-import variant of ImportDicomFile for use between BeginFastImport and
        /// EndFastImport. Duplicates are detected from fileIndexDict, so only files added in this
        /// session count. The patient is resolved from the dictionary, then the database, then
        /// inserted; the series is resolved only from seriesIndexDict. The Series insert leaves
        /// SeriesDate, SeriesTime and SeriesNumber NULL.
        /// </summary>
        public override ProcessResult ImportFileFast(DicomFile file, byte[] bytes, string seriesName)
        {
            DicomDataset dataset = file.Dataset;
            // Check data           
            string patientID = GetString(DicomTag.PatientID, dataset);

            if (patientID.Length > 0)
            {
                string sopInstanceUID = GetString(DicomTag.SOPInstanceUID, dataset);
                if (sopInstanceUID.Length > 0)
                {
                    if (fileIndexDict.ContainsKey(sopInstanceUID))
                    {
                        return ProcessResult.DUPLICATE;
                    }
                }
                else
                {
                    ErrorMessage = DateTime.Now.ToString() + " Error: File missing SOP Instance UID. " + DicomTag.SOPInstanceUID.ToString();
                    return ProcessResult.FAILED;
                }
                string seriesInstanceUID = GetString(DicomTag.SeriesInstanceUID, dataset);

                if (seriesInstanceUID.Length > 0)
                {
                    if (!patientIndexDict.ContainsKey(patientID))
                    {

                        DataTable dtPatient = ProcessQuery("SELECT PatientID FROM Patient WHERE ID = @p0", patientID);
                        if (dtPatient.Rows.Count > 0)
                        {
                            patientIndexDict.Add(patientID, dtPatient.Rows[0][0].ToString());
                        }
                        else if (NonQuery("INSERT INTO Patient (ID, Name) VALUES ('" + patientID + "', '" + GetString(DicomTag.PatientName, dataset).Replace("^", " ").Replace("  ", " ").Replace("   ", " ").Replace("    ", " ").Trim() + "')"))
                        {
                            // GetLastID reads last_insert_rowid on DBConnection, the same
                            // connection the insert just ran on, so it returns the new Patient
                            // key.
                            patientIndexDict.Add(patientID, GetLastID());
                        }
                        else
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }
                    string patientIndex = patientIndexDict[patientID].ToString();

                    string seriesIndex;
                    if (!seriesIndexDict.ContainsKey(seriesInstanceUID))
                    {
                        string frameOfReferenceUID = GetString(DicomTag.FrameOfReferenceUID, dataset);
                        string modality = GetString(DicomTag.Modality, dataset).ToUpper();
                        string imageType = GetStringArray(DicomTag.ImageType, dataset);
                        string protocolName = GetString(DicomTag.ProtocolName, dataset);
                        string studyDate = GetString(DicomTag.StudyDate, dataset);

                        if (studyDate.Length == 0)
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty Study Date. " + DicomTag.StudyDate.ToString();
                            return ProcessResult.FAILED;
                        }

                        if (modality == "RTSTRUCT")
                        {
                            DicomSequence referencedSequence = dataset.Get<DicomSequence>(DicomTag.ReferencedFrameOfReferenceSequence, null);
                            if (referencedSequence != null)
                            {
                                frameOfReferenceUID = GetString(DicomTag.FrameOfReferenceUID, referencedSequence.Items[0]);
                            }
                        }
                        if (NonQuery("INSERT INTO Series (PatientID, ID, SeriesInstanceUID, SeriesName, SeriesDescription, StudyInstanceUID, StudyDescription, StudyDate, StudyTime, Modality, ProtocolName,  ImageType, Manufacturer, ManufacturerModelName, FrameOfReferenceUID, Type, MiceType) VALUES ('" + patientIndex + "', '" + patientID + "', '" + seriesInstanceUID + "', @p0, '" + GetString(DicomTag.SeriesDescription, dataset) + "', '" + GetString(DicomTag.StudyInstanceUID, dataset) + "', '" + GetString(DicomTag.StudyDescription, dataset) + "', '" + studyDate + "', '" + GetString(DicomTag.StudyTime, dataset) + "', '" + modality + "', '" + protocolName + "', '" + imageType + "', '" + GetString(DicomTag.Manufacturer, dataset) + "', '" + GetString(DicomTag.ManufacturerModelName, dataset) + "', '" + frameOfReferenceUID + "', 'DICOM', '" + GetMiceTypeString(modality) + "')", seriesName))
                        {
                            // InvalidateCache writes no table, so last_insert_rowid still refers
                            // to the Series insert; GetLastID must run before AddFORLink, whose
                            // link inserts change that value.
                            InvalidateCache();
                            seriesIndex = GetLastID();
                            seriesIndexDict.Add(seriesInstanceUID, seriesIndex);
                            AddFORLink(frameOfReferenceUID, seriesIndex, modality);
                            this.Changed();
                        }
                        else
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }

                    seriesIndex = seriesIndexDict[seriesInstanceUID];

                    using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                    {
                        sqlCmd.CommandText = "INSERT INTO File (SeriesID, SopInstanceUID, Type, Data) VALUES ('" + seriesIndex + "', '" + sopInstanceUID + "', 'DICOM', @data)";

                        var blobParam = sqlCmd.Parameters.Add("@data", DbType.Binary, bytes.Length);
                        blobParam.Value = bytes;
                        try
                        {
                            sqlCmd.ExecuteNonQuery();
                            // A SOPInstanceUID is recorded only after its row is written, so a
                            // failed insert can be retried in the same session.
                            fileIndexDict.Add(sopInstanceUID, "");
                        }
                        catch
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }
                    InvalidateCache();
                    return ProcessResult.OK;
                }
                else
                {
                    ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty Series Instance UID. " + DicomTag.SeriesInstanceUID.ToString();
                    return ProcessResult.FAILED;
                }
            }
            else
            {
                ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty PatientID. " + DicomTag.PatientID.ToString();
                return ProcessResult.FAILED;
            }
        }

        /// <summary>
        /// last_insert_rowid is tracked per connection, and ProcessQuery uses DBConnection, so this
        /// returns the key of the last insert made through NonQuery or another DBConnection
        /// command.
        /// </summary>
        string GetLastID()
        {
            return ProcessQuery("SELECT last_insert_rowid()").Rows[0][0].ToString();
        }

        /// <summary>
        /// Returns the trimmed tag value, or "" when the tag is missing or reading throws. Percent
        /// signs, NUL characters and single quotes are removed so the value cannot end the quoted
        /// SQL literals it is concatenated into. Example: "A'B%" becomes "AB".
        /// </summary>
        public string GetString(DicomTag tag, DicomDataset dataset)
        {
            string value = "";
            try
            {
                value = dataset.Get<string>(tag, "").Trim();
            }
            catch
            {

            }
            return value.Replace("%", "").Replace("\0", "").Replace("'", "");
        }

        /// <summary>
        /// Joins the tag's values with "/", e.g. ORIGINAL, PRIMARY, AXIAL become
        /// "ORIGINAL/PRIMARY/AXIAL", then strips percent signs and quotes; a failed read leaves
        /// value null and returns "".
        /// </summary>
        string GetStringArray(DicomTag tag, DicomDataset dataset)
        {
            string[] value = null;
            try
            {
                value = dataset.Get<string[]>(tag, 0);
            }
            catch
            {

            }
            string result = "";
            if (value != null)
            {
                foreach (var e in value)
                {
                    result += "/" + e;
                }
                result = result.TrimStart('/').Replace("%", "").Replace("'", "");
            }
            return result;
        }

        static void AddParameters(SQLiteCommand command, string[] values)
        {
            if (values == null) return;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i.ToString(), (values[i] ?? "").Replace("\0", string.Empty));
            }
        }

        /// <summary>
        /// Runs a statement with no parameters on DBConnection.
        /// </summary>
        public bool NonQuery(string query)
        {
            return NonQuery(query, new string[0]);
        }

        /// <summary>
        /// Every call marks the cache stale first, even when the statement then fails. Throws when
        /// DBConnection is not open; otherwise returns false on any SQL error without setting
        /// ErrorMessage.
        /// </summary>
        bool NonQuery(string query, params string[] values)
        {
            InvalidateCache();
            if (DBConnection == null || DBConnection.State != ConnectionState.Open)
            {
                throw new Exception("Connection not open, please open connection before performing this operation.");
            }
            bool success = false;
            using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
            {
                try
                {
                    sqlCmd.CommandText = query.Replace("\0", string.Empty);
                    AddParameters(sqlCmd, values);
                    sqlCmd.ExecuteNonQuery();
                    success = true;
                }
                catch (Exception e)
                {
                }
            }
            return success;    
        }

        /// <summary>
        /// Runs a query with no parameters on DBConnection.
        /// </summary>
        public DataTable ProcessQuery(string query)
        {
            return ProcessQuery(query, new string[0]);
        }

        /// <summary>
        /// Reads on DBConnection and stores every value as text, with NULL becoming "". When no
        /// rows come back the table has no columns at all, so callers test Rows.Count before
        /// indexing; errors also return an empty table.
        /// </summary>
        DataTable ProcessQuery(string query, params string[] values)
        {
            DataTable dataTable = new DataTable();
            if (DBConnection == null || DBConnection.State != ConnectionState.Open)
            {
                throw new Exception("Connection not open, please open connection before performing this operation.");
            }

            try
            {
                using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                {
                    sqlCmd.CommandText = query;
                    AddParameters(sqlCmd, values);

                    using (SQLiteDataReader row = sqlCmd.ExecuteReader())
                    {
                        if (row.HasRows)
                        {
                            for (int i = 0; i < row.FieldCount; i++)
                            {
                                dataTable.Columns.Add(row.GetName(i));
                            }

                            while (row.Read())
                            {
                                DataRow dataRow = dataTable.NewRow();
                                for (int i = 0; i < row.FieldCount; i++)
                                {
                                    dataRow.SetField(i, row.GetValue(i).ToString());
                                }
                                dataTable.Rows.Add(dataRow);
                            }
                        }
                    }

                }
            }
            catch
            {

            }
            return dataTable;
        }

        /// <summary>
        /// Runs a query with no parameters on a fresh connection.
        /// </summary>
        public DataTable Query(string query)
        {
            return Query(query, new string[0]);
        }

        /// <summary>
        /// Opens a fresh connection per call, so it works without OpenConnection; a failed Open is
        /// outside the try and throws to the caller. Unlike ProcessQuery it adds the columns even
        /// when no rows come back; values are stored as text and a mid-read error returns the rows
        /// read so far.
        /// </summary>
        DataTable Query(string query, params string[] values)
        {
            DataTable dataTable = new DataTable();

            SQLiteConnection dbConnection = new SQLiteConnection(Connection.ConnectString);
            dbConnection.Open();
            try
            {
                using (SQLiteCommand sqlCmd = dbConnection.CreateCommand())
                {
                    sqlCmd.CommandText = query;
                    AddParameters(sqlCmd, values);

                    using (SQLiteDataReader row = sqlCmd.ExecuteReader())
                    {
                        for (int i = 0; i < row.FieldCount; i++)
                        {
                            dataTable.Columns.Add(row.GetName(i));
                        }

                        while (row.Read())
                        {
                            DataRow dataRow = dataTable.NewRow();
                            for (int i = 0; i < row.FieldCount; i++)
                            {
                                dataRow.SetField(i, row.GetValue(i).ToString());
                            }
                            dataTable.Rows.Add(dataRow);
                        }
                    }

                    dbConnection.Close();
                }
            }
            catch
            {

            }

            dbConnection.Close();
            return dataTable;
        }

        /// <summary>
        /// Reports success and the stored version string when the Setting table has a Version row.
        /// With no row, Read returns false and GetString throws, which the catch turns into false
        /// with an empty version.
        /// </summary>
        public override bool TestConnection(out string version)
        {
            SQLiteConnection dbConnection = new SQLiteConnection(Connection.ConnectString);
            try
            {
                dbConnection.Open();

                using (SQLiteCommand sqlCmd = dbConnection.CreateCommand())
                {
                    sqlCmd.CommandText = "SELECT Value FROM Setting WHERE Name = 'Version'";

                    using (SQLiteDataReader row = sqlCmd.ExecuteReader())
                    {
                        row.Read();
                        version = row.GetString(0);
                    }

                    dbConnection.Close();
                    return true;
                }
            }
            catch
            {

            }
            finally
            {
                dbConnection.Close();
            }

            version = "";
            return false;
        }

        /// <summary>
        /// Deletes the series, its files and every link where it is source or target in one
        /// transaction on DBConnection; the parameter added once serves all three statements.
        /// Patient rows and TagValues are left as they are. The cache is invalidated and Changed
        /// raised only after the commit.
        /// </summary>
        public override bool DeleteSeries(string seriesID)
        {
            bool success = false;
            try
            {
                using (SQLiteTransaction transaction = DBConnection.BeginTransaction())
                using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                {
                    sqlCmd.Transaction = transaction;
                    sqlCmd.Parameters.AddWithValue("@seriesID", seriesID);

                    sqlCmd.CommandText = "DELETE FROM Series WHERE SeriesID = @seriesID";
                    sqlCmd.ExecuteNonQuery();

                    sqlCmd.CommandText = "DELETE FROM File WHERE SeriesID = @seriesID";
                    sqlCmd.ExecuteNonQuery();

                    sqlCmd.CommandText = "DELETE FROM SeriesLinks WHERE SeriesID = @seriesID OR LinkedSeriesID = @seriesID";
                    sqlCmd.ExecuteNonQuery();
                    transaction.Commit();

                    success = true;
                    InvalidateCache();
                    this.Changed();
                }
            }
            catch
            {

            }

            return success;

        }

        /// <summary>
        /// Stores the new name with percent signs removed and trimmed, e.g. " CT %1 " becomes "CT
        /// 1".
        /// </summary>
        public override bool RenameSeries(string seriesID, string name)
        {
            bool success = false;
            try
            {
                using (SQLiteTransaction transaction = DBConnection.BeginTransaction())
                using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                {
                    sqlCmd.CommandText = "UPDATE Series SET SeriesName = @name WHERE SeriesID = @seriesID";
                    sqlCmd.Parameters.AddWithValue("@name", name.Replace("%", "").Trim());
                    sqlCmd.Parameters.AddWithValue("@seriesID", seriesID);
                    sqlCmd.ExecuteNonQuery();
                    transaction.Commit();

                    success = true;
                    InvalidateCache();
                    this.Changed();
                }
            }
            catch
            {

            }
            return success;
        }
        /// <summary>
        /// Lists the IDs of all DICOM-type files as text on DBConnection; errors return what was
        /// read so far.
        /// </summary>
        public override List<string> GetFileIDs()
        {
            List<string> IDList = new List<string>();
            try
            {
                using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                {
                    sqlCmd.CommandText = "SELECT FileID FROM File WHERE Type = 'DICOM'";

                    using (SQLiteDataReader row = sqlCmd.ExecuteReader())
                    {
                        if (row.HasRows)
                        {
                            while (row.Read())
                            {
                                IDList.Add(row.GetValue(0).ToString());
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return IDList;
        }

        /// <summary>
        /// Rebuilds the file with VACUUM and then its indexes with REINDEX on a fresh connection; a
        /// failed Open throws to the caller, while errors in the commands are caught.
        /// </summary>
        public override void Vacuum()
        {
            SQLiteConnection dbConnection = new SQLiteConnection(Connection.ConnectString);
            dbConnection.Open();
            try
            {
                using (SQLiteCommand sqlCmd = dbConnection.CreateCommand())
                {
                    sqlCmd.CommandText = "VACUUM";
                    sqlCmd.ExecuteNonQuery();

                    sqlCmd.CommandText = "REINDEX";
                    sqlCmd.ExecuteNonQuery();

                    dbConnection.Close();
                }
            }
            catch
            {

            }

            dbConnection.Close();
        }

        /// <summary>
        /// Same as RenameSeries but selects the series by SeriesInstanceUID.
        /// </summary>
        public override bool RenameSeriesByUID(string seriesInstanceUID, string name)
        {
            bool success = false;
            try
            {
                using (SQLiteTransaction transaction = DBConnection.BeginTransaction())
                using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                {
                    sqlCmd.CommandText = "UPDATE Series SET SeriesName = @name WHERE SeriesInstanceUID = @seriesInstanceUID";
                    sqlCmd.Parameters.AddWithValue("@name", name.Replace("%", "").Trim());
                    sqlCmd.Parameters.AddWithValue("@seriesInstanceUID", seriesInstanceUID);
                    sqlCmd.ExecuteNonQuery();
                    transaction.Commit();

                    success = true;
                    InvalidateCache();
                    this.Changed();
                }
            }
            catch
            {

            }
            return success;
        }

        /// <summary>
        /// Reads on a fresh connection, so BuildCache and Update can use it without DBConnection.
        /// </summary>
        public override DataTable GetSeries()
        {
            return Query("SELECT * FROM Series;");
        }

        public DataTable GetLinks()
        {
            return Query("SELECT * FROM SeriesLinks;");
        }

        /// <summary>
        /// Exact, case-sensitive match on the stored UID, unlike the lower-cased comparison in
        /// Update's 1.3 step.
        /// </summary>
        public DataTable GetFORSeries(string frameOfReferenceUID)
        {
            string query = "SELECT * FROM Series WHERE FrameOfReferenceUID = @p0;";
            return Query(query, frameOfReferenceUID);
        }

        /// <summary>
        /// Writes each DICOM file of the series as SOPInstanceUID.dcm in path, creating the folder
        /// if needed; files of other types are not written, and an empty UID gets a new GUID as its
        /// name.
        /// </summary>
        public override void ExportSeries(string seriesID, string path)
        {
            var dataFiles = GetSeriesFiles(seriesID);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            foreach (var dataFile in dataFiles)
            {
                string fileName = dataFile.SopInstanceUID;
                if (fileName.Trim().Length == 0) fileName = Guid.NewGuid().ToString();
                if (dataFile.Type == FileType.DICOM)
                {
                    fileName += ".dcm";
                    var dcmFile = dataFile.LoadDicom();
                    dcmFile.Save(Path.Combine(path, fileName));
                }
            }
        }

        /// <summary>
        /// COUNT over the cross product of Series, File and Patient is zero when any of the three
        /// tables is empty. Example: one patient and two series but no files gives 0, so this
        /// returns true.
        /// </summary>
        public override bool IsEmpty()
        {
            DataTable dt = Query("SELECT COUNT(*) FROM Series, File, Patient");
            string value = dt.Rows[0][0].ToString();
            if (value == "0")
            {
                return true;
            }
            return false;
        }

        public override bool DeletePatient(string seriesID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// ValidateTag first finds or creates the tag software and tag rows and fixes the type from
        /// the value; then the value goes into the column for that type, inserting when the series
        /// has no value for the tag yet. An existing value is replaced only when update is true,
        /// otherwise this throws. Example: value 3.5 makes a Numeric tag stored as "3.5" in
        /// NumericValue; a null value makes a Void tag with no value column.
        /// </summary>
        public override bool AddSeriesTag(int seriesId, string title, string softwareUID, string softwareName, string softwareDesc, string softwareVersion, object value, bool update = false)
        {
            title = title.Trim();
            ValidateTag(title, value, softwareUID, softwareName, softwareDesc, out string tagID, out string tagType, out string softwareId);

            DataRow existingRow = GetTagValueRow(tagID, seriesId);

            switch (tagType)
            {
                case "Numeric":
                    if (existingRow == null)
                    {
                        InsertSeriesTagValue("NumericValue", tagID, seriesId, softwareId, softwareVersion, value.ToString());
                    }
                    else if (update)
                    {
                        UpdateSeriesTagValue("NumericValue", tagID, seriesId, softwareId, softwareVersion, value.ToString());
                    }
                    else throw new Exception("Tag already exist for this series, please set parameter update to True if you want to update it.");
                    break;
                case "Text":
                    if (existingRow == null)
                    {
                        InsertSeriesTagValue("TextValue", tagID, seriesId, softwareId, softwareVersion, (string)value);
                    }
                    else if (update)
                    {
                        UpdateSeriesTagValue("TextValue", tagID, seriesId, softwareId, softwareVersion, (string)value);
                    }
                    else throw new Exception("Tag already exist for this series, please set parameter update to True if you want to update it.");
                    break;
                case "Boolean":
                    if (existingRow == null)
                    {
                        InsertSeriesTagValue("BoolValue", tagID, seriesId, softwareId, softwareVersion, (bool)value ? "1" : "0");
                    }
                    else if (update)
                    {
                        UpdateSeriesTagValue("BoolValue", tagID, seriesId, softwareId, softwareVersion, (bool)value ? "1" : "0");
                    }
                    else throw new Exception("Tag already exist for this series, please set parameter update to True if you want to update it.");
                    break;
                case "Void":
                    if (existingRow == null)
                    {
                        InsertSeriesTag(tagID, seriesId, softwareId, softwareVersion);
                    }
                    else if (update)
                    {
                        UpdateSeriesTag(tagID, seriesId, softwareId, softwareVersion);
                    }
                    else throw new Exception("Tag already exist for this series, please set parameter update to True if you want to update it.");
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// valueColumn is concatenated into the SQL, and AddSeriesTag passes only NumericValue,
        /// TextValue or BoolValue; the value itself is bound.
        /// </summary>
        private void InsertSeriesTagValue(string valueColumn, string tagId, int seriesId, string softwareId, string softwareVersion, string value)
        {
            if (!NonQuery("INSERT INTO TagValues (TagID, SeriesID, TagSoftwareID, TagSoftwareVersion, " + valueColumn + ") VALUES (@p0, @p1, @p2, @p3, @p4)", tagId, seriesId.ToString(), softwareId, softwareVersion, value)) throw new Exception("Could not store tag value for series " + seriesId);
        }

        private void InsertSeriesTag(string tagId, int seriesId, string softwareId, string softwareVersion)
        {
            if (!NonQuery("INSERT INTO TagValues (TagID, SeriesID, TagSoftwareID, TagSoftwareVersion) VALUES (@p0, @p1, @p2, @p3)", tagId, seriesId.ToString(), softwareId, softwareVersion)) throw new Exception("Could not store tag value for series " + seriesId);
        }

        /// <summary>
        /// Updates every TagValues row for this tag and series, refreshing the software and
        /// Timestamp.
        /// </summary>
        private void UpdateSeriesTag(string tagId, int seriesId, string softwareId, string softwareVersion)
        {
            if (!NonQuery("UPDATE TagValues SET TagSoftwareID = @p0, TagSoftwareVersion = @p1, Timestamp = current_timestamp WHERE TagID = @p2 AND SeriesID = @p3", softwareId, softwareVersion, tagId, seriesId.ToString())) throw new Exception("Could not store tag value for series " + seriesId);
        }

        private void UpdateSeriesTagValue(string valueColumn, string tagId, int seriesId, string softwareId, string softwareVersion, string value)
        {
            if (!NonQuery("UPDATE TagValues SET TagSoftwareID = @p0, TagSoftwareVersion = @p1, " + valueColumn + " = @p2, Timestamp = current_timestamp WHERE TagID = @p3 AND SeriesID = @p4", softwareId, softwareVersion, value, tagId, seriesId.ToString())) throw new Exception("Could not store tag value for series " + seriesId);
        }

        /// <summary>
        /// Maps the value to a tag type (double to Numeric, string to Text, bool to Boolean, null
        /// to Void; any other type throws, so an int 3 must be passed as 3.0). Then finds or
        /// creates the software row by UID and the tag row by title. Finally the stored tag type
        /// must equal the value's type. Example: a Numeric tag given the string "big" throws a
        /// mismatch.
        /// </summary>
        private void ValidateTag(string title, object value, string softwareUID, string softwareName, string softwareDesc, out string tagId, out string tagType, out string softwareId)
        {
            title = title.Trim();

            if (value != null)
            {
                Type type = value.GetType();
                if (type == typeof(double))
                {
                    tagType = "Numeric";
                }
                else if (type == typeof(string))
                {
                    tagType = "Text";
                }
                else if (type == typeof(bool))
                {
                    tagType = "Boolean";
                }
                else
                {
                    throw new Exception("Unsupported value type: " + type.ToString());
                }
            }
            else
            {
                tagType = "Void";
            }

            softwareId = "";
            DataRow software = GetSoftwareRow(softwareUID);
            if (software != null)
            {
                softwareId = software["TagSoftwareID"].ToString();
            }
            else
            {
                CreateTagSoftware(softwareUID, softwareName, softwareDesc);
                software = GetSoftwareRow(softwareUID);
                if (software == null) throw new Exception("Could not create tag software row: " + softwareUID);
                softwareId = software["TagSoftwareID"].ToString();
            }

            tagId = "";
            DataRow tag = GetTagRow(title);
            if (tag != null)
            {
                tagId = tag["TagID"].ToString();
            }
            else
            {
                // When the tag row still cannot be found after CreateTag, the tag tables are
                // created and the insert tried once more before giving up.
                CreateTag(title, tagType);
                tag = GetTagRow(title);
                if (tag == null)
                {
                    CreatTagsTable();
                    CreateTag(title, tagType);
                    tag = GetTagRow(title);
                    if (tag == null) throw new Exception("Could not create tag: " + title);
                }
                tagId = tag["TagID"].ToString();
            }
            if (tagType != tag["TagType"].ToString()) throw new Exception("Tag value type mismatch: " + title);
        }

        /// <summary>
        /// Creates Tags and the TagValues layout with a Software column; with tables already
        /// present both statements fail inside NonQuery and return false.
        /// </summary>
        private void CreatTagsTable()
        {
            NonQuery("CREATE TABLE Tags(TagID INTEGER PRIMARY KEY AUTOINCREMENT, TagName TEXT UNIQUE, TagType TEXT NOT NULL)");
            NonQuery("CREATE TABLE TagValues(TagValueID INTEGER PRIMARY KEY AUTOINCREMENT, TagID INTEGER NOT NULL, PatientID INTEGER, SeriesID INTEGER, Software TEXT NOT NULL, TextValue TEXT, NumericValue REAL, BoolValue INTEGER, Timestamp TEXT default current_timestamp)");
        }

        /// <summary>
        /// Inserts a new TagValues row for the patient on each call, with no lookup of an existing
        /// value. A null value gives Void, which has no case here, so it returns false after
        /// ValidateTag has already created any missing Tags and TagSoftware rows.
        /// </summary>
        public override bool AddPatientTag(int patientId, string title, string softwareUID, string softwareName, string softwareDesc, string softwareVersion, object value, bool update = false)
        {
            title = title.Trim();
            ValidateTag(title, value, softwareUID, softwareName, softwareDesc, out string tagID, out string tagType, out string softwareId);

            switch (tagType)
            {
                case "Numeric":
                    if (!NonQuery("INSERT INTO TagValues (TagID, PatientID, TagSoftwareID, TagSoftwareVersion, NumericValue) VALUES (@p0, @p1, @p2, @p3, @p4)", tagID, patientId.ToString(), softwareId, softwareVersion, ((double)value).ToString())) throw new Exception("Could not store tag value for patient " + patientId);
                    break;
                case "Text":
                    if (!NonQuery("INSERT INTO TagValues (TagID, PatientID, TagSoftwareID, TagSoftwareVersion, TextValue) VALUES (@p0, @p1, @p2, @p3, @p4)", tagID, patientId.ToString(), softwareId, softwareVersion, ((string)value == null ? null : (string)value))) throw new Exception("Could not store tag value for patient " + patientId);
                    break;
                case "Boolean":
                    if (!NonQuery("INSERT INTO TagValues (TagID, PatientID, TagSoftwareID, TagSoftwareVersion, BoolValue) VALUES (@p0, @p1, @p2, @p3, @p4)", tagID, patientId.ToString(), softwareId, softwareVersion, (((bool)value) ? "1" : "0"))) throw new Exception("Could not store tag value for patient " + patientId);
                    break;
                default:
                    return false;
            };

            return true;
        }

        /// <summary>
        /// TagName is unique, so at most one row matches; null when the tag is unknown.
        /// </summary>
        private DataRow GetTagRow(string title)
        {
            DataTable dt = this.ProcessQuery("SELECT * FROM Tags WHERE TagName = @p0", title);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// UID is unique in TagSoftware, so this returns that row or null.
        /// </summary>
        private DataRow GetSoftwareRow(string softwareUID)
        {
            DataTable dt = this.ProcessQuery("SELECT * FROM TagSoftware WHERE UID = @p0", softwareUID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// Returns the first value row for this tag and series, or null; AddSeriesTag uses it to
        /// choose insert or update.
        /// </summary>
        private DataRow GetTagValueRow(string tagId, int seriesId)
        {
            DataTable dt = this.ProcessQuery("SELECT * FROM TagValues WHERE TagID = @p0 AND SeriesID = @p1", tagId, seriesId.ToString());
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        private void CreateTag(string title, string type)
        {
            NonQuery("INSERT INTO Tags (TagName, TagType) VALUES (@p0, @p1)", title, type);
        }

        private void CreateTagSoftware(string softwareUID, string softwareName, string softwareDesc)
        {
            NonQuery("INSERT INTO TagSoftware (UID, Name, Description) VALUES (@p0, @p1, @p2)", softwareUID, softwareName, softwareDesc);
        }

        /// <summary>
        /// Joins TagValues to Tags so each value row also carries the tag name and type; reads on a
        /// fresh connection.
        /// </summary>
        public override DataTable GetSeriesTags(int seriesId)
        {
            return Query("SELECT TagValues.*, Tags.TagName, Tags.TagType FROM Tags, TagValues WHERE SeriesID ='" + seriesId.ToString() + "' AND Tags.TagID = TagValues.TagID");
        }

        public override DataTable GetpatientTags(int patientId)
        {
            return Query("SELECT TagValues.*, Tags.TagName, Tags.TagType FROM Tags, TagValues WHERE PatientID ='" + patientId.ToString() + "' AND Tags.TagID = TagValues.TagID");
        }

        /// <summary>
        /// Parses the series' Type text into SeriesType; a series ID with no row makes Rows[0]
        /// throw, and text naming no member makes Enum.Parse throw.
        /// </summary>
        public override SeriesType GetSeriesType(int seriesId)
        {
            DataTable dt = Query("SELECT Type FROM Series WHERE SeriesID ='" + seriesId.ToString() + "'" + ";");
            var type = (SeriesType)Enum.Parse(typeof(SeriesType), dt.Rows[0]["Type"].ToString());
            return type;
        }

        /// <summary>
        /// Imports an in-memory image as an MHD series: patient and series identifiers come from a
        /// clone of its metadata, the SeriesInstanceUID must be new (an existing one returns
        /// FAILED, unlike DICOM import which appends files), and the Series row gets Type 'MHD' and
        /// the image's runtime type name as MiceType. On success seriesId is the new key; otherwise
        /// it stays -1.
        /// </summary>
        public override ProcessResult ImportImage4D(Image4D image, out int seriesId)
        {
            var metaData = image.Metadata.Clone();
            seriesId = -1;
            string patientID = metaData.GetString("PatientID").Trim();

            if (patientID.Length > 0)
            {
                string sopInstanceUID = metaData.GetString("SeriesInstanceUID").Trim();
                if (sopInstanceUID.Length > 0)
                {
                    DataTable dt = ProcessQuery("SELECT PatientID FROM Patient WHERE ID = @p0", patientID);

                    if (dt.Rows.Count == 0)
                    {
                        if (NonQuery("INSERT INTO Patient (ID, Name) VALUES (@p0, @p1)", patientID, metaData.GetString("PatientName").Trim().Replace("^", " ").Replace("  ", " ").Replace("   ", " ").Replace("    ", " ").Trim()))
                        {
                            dt = ProcessQuery("SELECT PatientID FROM Patient WHERE ID = @p0", patientID);
                            if (dt.Rows.Count == 0)
                            {
                                ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                                return ProcessResult.FAILED;
                            }
                        }
                        else
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }

                    string patientIndex = dt.Rows[0][0].ToString();

                    dt = ProcessQuery("SELECT SeriesID FROM Series WHERE SeriesInstanceUID = @p0", sopInstanceUID);
                    string seriesIndex;
                    if (dt.Rows.Count == 0)
                    {
                        string frameOfReferenceUID = metaData.GetString("FrameOfReferenceUID").Trim();
                        string modality = metaData.GetString("Modality").Trim();
                        string imageType = metaData.GetString("ImageType").Trim();
                        string protocolName = metaData.GetString("ProtocolName").Trim();
                        string studyDate = metaData.GetString("StudyDate").Trim();

                        if (studyDate.Length == 0)
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty Study Date. " + DicomTag.StudyDate.ToString();
                            return ProcessResult.FAILED;
                        }


                        if (NonQuery("INSERT INTO Series (PatientID, ID, SeriesInstanceUID, SeriesName, SeriesDescription, SeriesDate, SeriesTime, SeriesNumber, StudyInstanceUID, StudyDescription, StudyDate, StudyTime, Modality, ProtocolName,  ImageType, Manufacturer, ManufacturerModelName, FrameOfReferenceUID, Type, MiceType) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, 'MHD', @p18)", patientIndex, patientID, sopInstanceUID, image.Name, metaData.GetString("SeriesDescription").Trim(), metaData.GetString("SeriesDate").Trim(), metaData.GetString("SeriesTime").Trim(), metaData.GetString("SeriesNumber").Trim(), metaData.GetString("StudyInstanceUID").Trim(), metaData.GetString("StudyDescription").Trim(), studyDate, metaData.GetString("StudyTime").Trim(), modality, protocolName, imageType, metaData.GetString("Manufacturer").Trim(), metaData.GetString("ManufacturerModelName").Trim(), frameOfReferenceUID, image.GetType().Name))
                        {
                            dt = ProcessQuery("SELECT SeriesID FROM Series WHERE SeriesInstanceUID = @p0", sopInstanceUID);
                            if (dt.Rows.Count == 0)
                            {
                                ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                                return ProcessResult.FAILED;
                            }
                        }
                        else
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }
                    else
                    {
                        ErrorMessage = DateTime.Now.ToString() + " Error: SeriesInstanceUID already exist in database.";
                        return ProcessResult.FAILED;
                    }
                    seriesIndex = dt.Rows[0][0].ToString();
                    // MHDParser produces the header and raw voxel bytes stored as two files with
                    // fresh UIDs; the METADATA XML is written afterwards and its result is not
                    // part of the success test.
                    MHDParser.GenerateFiles(image, out var mhdBytes, out var rawBytes, true, false, "Unknown");

                    if (InsertFile(seriesIndex, DicomHelper.GetUID(), "MHDHEADER", mhdBytes) == ProcessResult.OK && InsertFile(seriesIndex, DicomHelper.GetUID(), "MHDDATA", rawBytes) == ProcessResult.OK)
                    {
                        InsertFile(seriesIndex, DicomHelper.GetUID(), "METADATA", Encoding.UTF8.GetBytes(MetaDataXML.GenerateXML(metaData).OuterXml));
                        seriesId = int.Parse(seriesIndex);
                        this.Changed();
                        return ProcessResult.OK;
                    }
                    else
                    {
                        ErrorMessage = DateTime.Now.ToString() + " Error: Failed to write files to database.";
                        return ProcessResult.FAILED;
                    }

                }
                else
                {
                    ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty Series Instance UID. " + DicomTag.SeriesInstanceUID.ToString();
                    return ProcessResult.FAILED;
                }
            }
            else
            {
                ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty PatientID. " + DicomTag.PatientID.ToString();
                return ProcessResult.FAILED;
            }
        }

        /// <summary>
        /// Writes one blob to File for the series, binding only the data; type and UID are
        /// concatenated into the SQL. Any error returns FAILED with ErrorMessage set.
        /// </summary>
        private ProcessResult InsertFile(string seriesIndex, string sopInstanceUID, string type, byte[] bytes)
        {
            InvalidateCache();
            using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
            {
                sqlCmd.CommandText = "INSERT INTO File (SeriesID, SopInstanceUID, Type, Data) VALUES ('" + seriesIndex + "', '" + sopInstanceUID + "', '" + type + "', @data)";
                var blobParam = sqlCmd.Parameters.Add("@data", DbType.Binary, bytes.Length);
                blobParam.Value = bytes;
                try
                {
                    sqlCmd.ExecuteNonQuery();
                }
                catch
                {
                    ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                    return ProcessResult.FAILED;
                }
            }
            return ProcessResult.OK;

        }
        /// <summary>
        /// Attaches a DataCollection to an existing series: adds a Series row with Modality and
        /// Type 'DATA' and MiceType 'DataCollection', copying patient, study, dates and frame of
        /// reference from the cached parent row; then stores the collection as a DATA file and
        /// links parent to new series with AddLink. An unknown seriesId returns FAILED before
        /// anything is written. GetPatientSeries then shows the data series only as a link child of
        /// its parent.
        /// </summary>
        public override ProcessResult ImportData(DataCollection data, int seriesId)
        {
            SyncCache();

            if (seriesIDCache.ContainsKey(seriesId.ToString()))
            {
                var row = seriesIDCache[seriesId.ToString()];
                InvalidateCache();
                DataTable dt;

                string dataSeriesUID = DicomHelper.GetUID();

                // Create the data series
                if (NonQuery("INSERT INTO Series (PatientID, ID, SeriesInstanceUID, SeriesName, SeriesDescription, SeriesDate, SeriesTime, SeriesNumber, StudyInstanceUID, StudyDescription, StudyDate, StudyTime, Modality, ProtocolName,  ImageType, Manufacturer, ManufacturerModelName, FrameOfReferenceUID, Type, MiceType) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, '', @p7, @p8, @p9, @p10, 'DATA', '', '', '', '', @p11, 'DATA', 'DataCollection')", row["PatientID"]?.ToString(), row["ID"]?.ToString(), dataSeriesUID, data.Name, data.Name, row["SeriesDate"]?.ToString(), row["SeriesTime"]?.ToString(), row["StudyInstanceUID"]?.ToString(), row["StudyDescription"]?.ToString(), row["StudyDate"]?.ToString(), row["StudyTime"]?.ToString(), row["FrameOfReferenceUID"]?.ToString()))
                {
                    // The new series key is read back by the UID generated above.
                    dt = ProcessQuery("SELECT SeriesID FROM Series WHERE SeriesInstanceUID = '" + dataSeriesUID + "'");
                    if (dt.Rows.Count == 0)
                    {
                        ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                        return ProcessResult.FAILED;
                    }
                    // Create the data file
                    using (SQLiteCommand sqlCmd = DBConnection.CreateCommand())
                    {
                        byte[] bytes = data.ToBytes("<&rennovia&>");
                        sqlCmd.CommandText = "INSERT INTO File (SeriesID, SopInstanceUID, Type, Data) VALUES ('" + dt.Rows[0][0].ToString() + "', '" + Mice.Utility.Dicom.DicomHelper.GetUID() + "', 'DATA', @data)";
                        var blobParam = sqlCmd.Parameters.Add("@data", DbType.Binary, bytes.Length);
                        blobParam.Value = bytes;
                        try
                        {
                            sqlCmd.ExecuteNonQuery();
                        }
                        catch
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }
                    // AddLink throws when the link cannot be stored, rather than returning FAILED.
                    AddLink(seriesId.ToString(), dt.Rows[0][0].ToString());
                }
                else
                {
                    ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                    return ProcessResult.FAILED;
                }
            }
            else
            {
                ErrorMessage = DateTime.Now.ToString() + " Unknown SeriesID.";
                return ProcessResult.FAILED;
            }
            this.Changed();
            return ProcessResult.OK;
        }

        public override List<int> GetLinkedSeries(string seriesID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns IDs of linked series whose modality matches any of the given names, compared
        /// case-insensitively: ("rtstruct") selects RTSTRUCT links. A modality listed twice adds
        /// the same ID twice, and an empty list returns no IDs.
        /// </summary>
        public override List<int> GetLinkedSeries(string seriesID, params string[] modality)
        {
            SyncCache();

            List<int> seriesIDs = new List<int>();

            if (linkCache.ContainsKey(seriesID))
            {
                foreach (var dataRow in linkCache[seriesID])
                {
                    foreach (var mod in modality)
                    {
                        if (dataRow["Modality"].ToString().ToLower() == mod.ToLower())
                        {
                            seriesIDs.Add(int.Parse(dataRow["SeriesID"].ToString()));
                        }
                    }
                }
            }
            return seriesIDs;
        }


        /// <summary>
        /// Imports a NIfTI file given as bytes plus its metadata: the same patient and series flow
        /// as ImportImage4D, with Type 'NIFTI' and MiceType 'Image4DFloat'. The bytes are stored
        /// unchanged as one NIFTI file, followed by the metadata as METADATA XML, whose write
        /// result is not checked. An existing SeriesInstanceUID returns FAILED.
        /// </summary>
        public override ProcessResult ImportNiftiFile(string seriesName, byte[] bytes, MetaData metaData, out int seriesId)
        {
            var metaDataClone = metaData;
            seriesId = -1;
            string patientID = metaDataClone.GetString("PatientID").Trim();

            if (patientID.Length > 0)
            {
                string sopInstanceUID = metaDataClone.GetString("SeriesInstanceUID").Trim();
                if (sopInstanceUID.Length > 0)
                {
                    DataTable dt = ProcessQuery("SELECT PatientID FROM Patient WHERE ID = @p0", patientID);

                    if (dt.Rows.Count == 0)
                    {
                        if (NonQuery("INSERT INTO Patient (ID, Name) VALUES (@p0, @p1)", patientID, metaDataClone.GetString("PatientName").Trim().Replace("^", " ").Replace("  ", " ").Replace("   ", " ").Replace("    ", " ").Trim()))
                        {
                            dt = ProcessQuery("SELECT PatientID FROM Patient WHERE ID = @p0", patientID);
                            if (dt.Rows.Count == 0)
                            {
                                ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                                return ProcessResult.FAILED;
                            }
                        }
                        else
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }

                    string patientIndex = dt.Rows[0][0].ToString();

                    dt = ProcessQuery("SELECT SeriesID FROM Series WHERE SeriesInstanceUID = @p0", sopInstanceUID);
                    string seriesIndex;
                    if (dt.Rows.Count == 0)
                    {
                        string frameOfReferenceUID = metaDataClone.GetString("FrameOfReferenceUID").Trim();
                        string modality = metaDataClone.GetString("Modality").Trim();
                        string imageType = metaDataClone.GetString("ImageType").Trim();
                        string protocolName = metaDataClone.GetString("ProtocolName").Trim();
                        string studyDate = metaDataClone.GetString("StudyDate").Trim();

                        if (studyDate.Length == 0)
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty Study Date. " + DicomTag.StudyDate.ToString();
                            return ProcessResult.FAILED;
                        }

                        if (NonQuery("INSERT INTO Series (PatientID, ID, SeriesInstanceUID, SeriesName, SeriesDescription, SeriesDate, SeriesTime, SeriesNumber, StudyInstanceUID, StudyDescription, StudyDate, StudyTime, Modality, ProtocolName,  ImageType, Manufacturer, ManufacturerModelName, FrameOfReferenceUID, Type, MiceType) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, 'NIFTI', 'Image4DFloat')", patientIndex, patientID, sopInstanceUID, seriesName, metaDataClone.GetString("SeriesDescription").Trim(), metaDataClone.GetString("SeriesDate").Trim(), metaDataClone.GetString("SeriesTime").Trim(), metaDataClone.GetString("SeriesNumber").Trim(), metaDataClone.GetString("StudyInstanceUID").Trim(), metaDataClone.GetString("StudyDescription").Trim(), studyDate, metaDataClone.GetString("StudyTime").Trim(), modality, protocolName, imageType, metaDataClone.GetString("Manufacturer").Trim(), metaDataClone.GetString("ManufacturerModelName").Trim(), frameOfReferenceUID))
                        {
                            dt = ProcessQuery("SELECT SeriesID FROM Series WHERE SeriesInstanceUID = @p0", sopInstanceUID);
                            if (dt.Rows.Count == 0)
                            {
                                ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                                return ProcessResult.FAILED;
                            }
                        }
                        else
                        {
                            ErrorMessage = DateTime.Now.ToString() + " Error: Can't query database.";
                            return ProcessResult.FAILED;
                        }
                    }
                    else
                    {
                        ErrorMessage = DateTime.Now.ToString() + " Error: SeriesInstanceUID already exist in database.";
                        return ProcessResult.FAILED;
                    }
                    seriesIndex = dt.Rows[0][0].ToString();

                    if (InsertFile(seriesIndex, DicomHelper.GetUID(), "NIFTI", bytes) == ProcessResult.OK)
                    {
                        InsertFile(seriesIndex, DicomHelper.GetUID(), "METADATA", Encoding.UTF8.GetBytes(MetaDataXML.GenerateXML(metaDataClone).OuterXml));
                        seriesId = int.Parse(seriesIndex);
                        this.Changed();
                        return ProcessResult.OK;
                    }
                    else
                    {
                        ErrorMessage = DateTime.Now.ToString() + " Error: Failed to write files to database.";
                        return ProcessResult.FAILED;
                    }

                }
                else
                {
                    ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty Series Instance UID. " + DicomTag.SeriesInstanceUID.ToString();
                    return ProcessResult.FAILED;
                }
            }
            else
            {
                ErrorMessage = DateTime.Now.ToString() + " Error: File has missing or empty PatientID. " + DicomTag.PatientID.ToString();
                return ProcessResult.FAILED;
            }
        }

        /// <summary>
        /// Returns the stored name, or null when no series has that ID; reads on a fresh
        /// connection.
        /// </summary>
        public override string GetSeriesName(int seriesId)
        {
            DataTable dt = Query("SELECT SeriesName FROM Series WHERE SeriesID ='" + seriesId.ToString() + "'" + ";");
            if(dt.Rows.Count > 0)
            {
                return dt.Rows[0]["SeriesName"].ToString();
            }
            return null;
        }
    }
}
