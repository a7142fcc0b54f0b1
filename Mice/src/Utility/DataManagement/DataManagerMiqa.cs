/*
 * Reads patients, series, DICOM files and tag values from a SQL Server database and builds
 * DevExpress tree lists from those rows, opening a fresh connection for each call. Every read goes
 * through the private Query overloads, which turn any failure into an empty table plus a false
 * flag. Tag writes go through NonQuery, and the insert and update helpers turn its false result
 * into exceptions. The useZip and useFilestream fields are set only by UpdateSettings, which only
 * GetMetaData calls; they decide whether file bytes come from a stream column, a gzip-compressed
 * stream column or a disk path built from the TargetPath setting. Import, delete and rename calls
 * only set ErrorMessage and report failure.
 */
using Dicom;
using Dicom.Imaging.Codec;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.Dicom;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Mice.Utility.DataManagement
{
    /// <summary>
    /// Implements the DataManager operations against the database reached through
    /// Connection.ConnectString. It keeps no connection open between calls; the two storage flags
    /// below are its only state.
    /// </summary>
    class DataManagerMiqa : DataManager
    {
        /// <summary>
        /// True when stored images are gzip-compressed. It is read only in the stream branches, so
        /// it matters only while useFilestream is true, and it stays false until UpdateSettings
        /// runs.
        /// </summary>
        private bool useZip;
        /// <summary>
        /// Selects where file bytes come from: true reads them from a stream column of the File
        /// table, false opens the file on disk through GetFilePath. It defaults to false, so
        /// GetFile and GetSeriesFiles read from disk unless GetMetaData has already called
        /// UpdateSettings on this instance.
        /// </summary>
        private bool useFilestream;

        /// <summary>
        /// Only stores the connection description. No database call happens here, and the storage
        /// flags keep their false defaults.
        /// </summary>
        public DataManagerMiqa(DataConnection connection) 
        {
            this.Connection = connection;
        }

        /// <summary>
        /// Returns one row per patient with PatientID, ID and Name; Batch later keys patients by ID
        /// and Name joined with a space.
        /// </summary>
        public override DataTable GetPatients()
        {
            string query = "SELECT PatientID, ID, Name FROM dbo.Patient;";
            return this.Query(query);
        }

        /// <summary>
        /// Reports whether the Settings query ran and passes the DBVersion value out as text. A
        /// failed query leaves miqaVersion as an empty string and returns false.
        /// </summary>
        public override bool TestConnection(out string miqaVersion)
        {
            string query = "SELECT Value FROM dbo.Settings WHERE Property='DBVersion';";
            miqaVersion = "";
            bool connectOk = false;
            DataTable testResult = this.Query(query, out connectOk);
            if (connectOk)
            {
                miqaVersion = testResult.Rows[0]["Value"].ToString();
            }

            return connectOk;
        }

        /// <summary>
        /// Derives the two storage flags from the Settings table. If the first query fails, neither
        /// flag changes and both keep their previous values.
        /// </summary>
        private void UpdateSettings()
        {
            string query = "SELECT Value FROM dbo.Settings WHERE Property='DBVersion';";
            bool connectOk = false;
            DataTable versionResult = this.Query(query, out connectOk);
            if (connectOk)
            {
                // DBVersion is parsed with the invariant culture, so "1.5" reads as 1.5 on any
                // machine regardless of its decimal separator; any version below 2.0 clears both
                // flags, so files are then opened from disk.
                if (double.Parse(versionResult.Rows[0]["Value"].ToString().Trim(), CultureInfo.InvariantCulture) < 2.0) {
                    this.useZip = false;
                    this.useFilestream = false;
                    return;
                }

                // From version 2.0 on, stream storage is assumed. useZip is true only when UseZip
                // holds exactly the lowercase text "true", so "True" or "1" give false.
                query = "SELECT Value FROM dbo.Settings WHERE Property='UseZip';";
                versionResult = this.Query(query, out connectOk);
                this.useZip = versionResult.Rows[0]["Value"].ToString().Equals("true");
                this.useFilestream = true;
            }
        }

        /// <summary>
        /// Fills treeList with a patient, study date and series tree for every series whose
        /// description matches a node of batchDict. Keys of batchDict are study offsets. The match
        /// strings of all groups feed the query, but only nonzero keys trigger copying: for key k,
        /// matching series from the study k positions later (earlier when k is negative) in the
        /// same patient's date order are copied into the current study. A study whose offset study
        /// is missing, or lacks a match, is dropped from the tree.
        /// </summary>
        public override void Batch(Dictionary<int, List<NodeReadDicomDB>> batchDict, DevExpress.XtraTreeList.TreeList treeList)
        {
            // Get all series from batchDict in one query
            string query = "";
            treeList.ClearNodes();
            List<string> removeNames = new List<string>();
            List<SqlParameter> parameters = new List<SqlParameter>();

            // The WHERE clause joins series to patient through treatment and diagnosis, then opens
            // a parenthesis that the loop fills with one equality test per node.
            query = "SELECT * FROM dbo.Series, dbo.Patient, dbo.Diagnosis, dbo.Treatment, dbo.ModalityDefinition WHERE dbo.Series.ModalityDefinitionID = dbo.ModalityDefinition.ModalityDefinitionID AND dbo.Patient.PatientID = dbo.Diagnosis.PatientID AND dbo.Treatment.DiagnosisID = dbo.Diagnosis.DiagnosisID AND dbo.Series.TreatmentID = dbo.Treatment.TreatmentID AND (";
            foreach (var item in batchDict)
            {
                foreach (var node in item.Value)
                {
                    // Parameter names come from the running count, so they stay unique across all
                    // groups; the third node overall gets @description2.
                    string parameterName = "@description" + parameters.Count;
                    parameters.Add(new SqlParameter(parameterName, node.MatchString));
                    // A match string starting with "No Description" also accepts series whose
                    // description is NULL, because blank descriptions are later labelled that way.
                    if (!node.MatchString.StartsWith("No Description"))
                    {
                        query += " dbo.Series.SeriesDescription = " + parameterName + " OR";
                    }
                    else
                    {
                        query += " dbo.Series.SeriesDescription = " + parameterName + " OR dbo.Series.SeriesDescription IS NULL OR";
                    }
                }
            }
            // The trailing 1 != 1 is always false, so it absorbs the last OR without changing the
            // result. For nodes "CT" and "No Description" the clause reads ( ... = @description0
            // OR ... = @description1 OR ... IS NULL OR 1 != 1). With an empty batchDict it reduces
            // to (1 != 1) and no rows return. Ordering by patient ID and study date produces the
            // chronological study order that the offset step reads by position.
            query += " 1 != 1) ORDER BY dbo.Patient.ID, dbo.Series.StudyDate;";

            DataTable points = this.Query(query, parameters.ToArray());

            // Group by patient ID und study date
            Dictionary<string, Dictionary<string, List<DataRow>>> dict = new Dictionary<string, Dictionary<string, List<DataRow>>>();
            for (int i = 0; i < points.Rows.Count; i++)
            {
                // The patient key is ID and Name joined by a space. A database NULL comes back as
                // DBNull, whose text is empty, so that part of the key is blank.
                string p_key = points.Rows[i]["ID"]?.ToString() + " " + points.Rows[i]["Name"]?.ToString();
                if (!dict.ContainsKey(p_key))
                {
                    dict.Add(p_key, new Dictionary<string, List<DataRow>>());
                }
                // Study dates are keyed by their text. Studies are added in query order, and the
                // offset step relies on ElementAt returning them in that same order.
                var s_key = points.Rows[i]["StudyDate"].ToString();
                if (!dict[p_key].ContainsKey(s_key))
                {
                    dict[p_key].Add(s_key, new List<DataRow>());
                }
                dict[p_key][s_key].Add(points.Rows[i]);
                // A database NULL arrives as DBNull, not null, so the length test is what catches
                // it. The list holds this same DataRow, so the listed row also shows "No
                // Description", which later comparisons and node names see.
                if (points.Rows[i]["SeriesDescription"] == null || points.Rows[i]["SeriesDescription"].ToString().Trim().Length == 0)
                {
                    points.Rows[i]["SeriesDescription"] = "No Description";
                }
            }

            // Get batched series
            removeNames = new List<string>();
            // Maps each copied row to the offset it came from. The tree step uses membership here
            // to label the copies and to append the offset to their match string.
            Dictionary<DataRow, int> batchedSeries = new Dictionary<DataRow, int>();
            foreach (var item in dict)
            {
                var studies = item.Value;
                // i walks one patient's studies in date order; for each nonzero offset, the study
                // at i + offset is searched for series whose description equals one of the group's
                // match strings.
                for (int i = 0; i < studies.Count; i++)
                {
                    foreach (var group in batchDict)
                    {
                        // Example: studies S0, S1 and S2, and a group keyed +1 holding "CT". For i
                        // = 0, the CT series of S1 is copied into S0 with offset 1, and for i = 1
                        // the same happens from S2. For i = 2, index 3 is out of range, so S2 is
                        // marked for removal and the remaining groups are skipped for it.
                        int offSet = group.Key;
                        // Offset 0 stands for the study's own series, which the query has already
                        // placed, so there is nothing to copy.
                        if (offSet != 0)
                        {
                            // Find index of with given offset
                            int index = i + offSet;

                            // Check if index is in range
                            if (index >= 0 && index < studies.Count)
                            {
                                bool found = false;
                                foreach (var s in studies.ElementAt(index).Value)
                                {
                                    foreach (NodeReadDicomDB stored in group.Value)
                                    {
                                        // Matching is exact text equality with the description,
                                        // which by now reads "No Description" for blank ones.
                                        if (stored.MatchString == s["SeriesDescription"].ToString())
                                        {
                                            // Check if series was already added
                                            if (!batchedSeries.ContainsKey(s))
                                            {
                                                // Add
                                                DataRow DR = points.NewRow();
                                                // A fresh row from points.NewRow gets a copy of the
                                                // values instead of reusing s. The copy is therefore
                                                // a distinct dictionary key and a distinct tree
                                                // node, and it is never added to points.Rows.
                                                DR.ItemArray = s.ItemArray.Clone() as object[];
                                                // The membership test above looks up the row being
                                                // read, while the copy is what gets stored. The test
                                                // therefore only skips rows that are themselves
                                                // copies placed in that study by another pass.
                                                batchedSeries.Add(DR, offSet);
                                                studies.ElementAt(i).Value.Add(DR);
                                                found = true;
                                                // The break leaves only the node loop, so every
                                                // matching series in the target study is still
                                                // copied, not just the first one.
                                                break;
                                            }
                                        }
                                    }
                                }
                                // With no match in the target study, study i is marked for
                                // removal. Removal waits until the patient's loop ends, because
                                // the studies are still being read by position.
                                if (!found)
                                {
                                    removeNames.Add(studies.ElementAt(i).Key);
                                }
                            }
                            else
                            {
                                // The break skips the remaining groups, since this study is
                                // already marked. A study can be marked more than once by
                                // different groups; removing a key that is already gone just
                                // returns false.
                                removeNames.Add(studies.ElementAt(i).Key);
                                break;
                            }
                        }
                    }
                }
                foreach (var rem in removeNames)
                {
                    studies.Remove(rem);
                }
                removeNames = new List<string>();
            }

            // Create node listing.
            foreach (var item in dict)
            {
                // Root level
                DevExpress.XtraTreeList.Nodes.TreeListNode root = treeList.AppendNode(null, null);
                root.SetValue("name", item.Key);
                foreach (var study in item.Value)
                {
                    // Date level
                    DevExpress.XtraTreeList.Nodes.TreeListNode studyNode = treeList.AppendNode(null, root);
                    studyNode.SetValue("name", study.Key);
                    foreach (var series in study.Value)
                    {
                        // Series level
                        DevExpress.XtraTreeList.Nodes.TreeListNode seriesNode = treeList.AppendNode(null, studyNode);
                        seriesNode.SetValue("name", series["SeriesDescription"].ToString());
                        seriesNode.SetValue("seriesId", series["SeriesID"]);
                        seriesNode.SetValue("modality", series["Modality"].ToString());
                        seriesNode.SetValue("miceType", DataManager.GetMiceType(series["Modality"].ToString()));

                        // Check if this series is a batched one.
                        if (batchedSeries.ContainsKey(series))
                        {
                            int offset = batchedSeries[series];
                            // Copied rows get their description plus ":" and their offset, for
                            // example "CT:1" or "CT:-2", while the study's own rows end in ":0".
                            // The display name also gains the signed offset and the source study's
                            // date, so a copy can be told apart from the study's own series of the
                            // same name.
                            seriesNode.SetValue("matchstring", series["SeriesDescription"].ToString() + ":" + offset.ToString());
                            string offsetString = "";
                            // A negative offset already carries its minus sign from ToString, so
                            // only positive offsets need the added "+".
                            if (offset < 0)
                            {
                                offsetString = " (" + offset.ToString() + ") " + series["StudyDate"].ToString();
                            }
                            else
                            {
                                offsetString = " (+" + offset.ToString() + ") " + series["StudyDate"].ToString();
                            }
                            seriesNode.SetValue("name", series["SeriesDescription"].ToString() + offsetString);
                        }
                        else
                        {
                            seriesNode.SetValue("matchstring", series["SeriesDescription"].ToString() + ":0");
                        }
                        seriesNode.SetValue("foreference", series["FrameOfReferenceUID"].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the storage flags first, because GetFile reads them. It then loads one file of
        /// the series, chosen at random, and copies all of its DICOM tags into a new MetaData. The
        /// series must have at least one file: with none, random.Next(0) returns 0 and indexing the
        /// empty list throws.
        /// </summary>
        public override MetaData GetMetaData(string seriesID)
        {
            this.UpdateSettings();

            List<string> fileIDs = this.GetSeriesFileIDs(seriesID);
            // Seeded from the millisecond part of the clock, so calls made at the same millisecond
            // value pick the same index.
            Random random = new Random(DateTime.Now.Millisecond);
            MetaData meta = new MetaData(1);
            // The ID is parsed and then written back as text, so a non-numeric FileID throws a
            // FormatException here.
            int randomId = int.Parse(fileIDs[random.Next(fileIDs.Count)]);
            DataFile f = this.GetFile(randomId.ToString());
            DicomFile file = f.LoadDicom();
            meta.AddDicomInfo(file.Dataset, DicomTagsSet.All, 0, true);
            return meta;
        }

        /// <summary>
        /// Loads one DICOM file by its FileID, either from the Image column or from disk, according
        /// to the storage flags. Any failure ends in the outer empty catch, including the exception
        /// thrown by the inner catch. The attempt is then repeated after 200 ms, up to 10 times
        /// (about two seconds of waiting), before the final exception is thrown.
        /// </summary>
        private DicomFile GetDicomFile(string fileID)
        {
            // Get the file. DB may be in use lets give it some time if necessary.
            int tries = 10;
            DicomFile file = null;
            for (int i = 0; i < tries; i++)
            {
                try
                {
                    if (this.useFilestream)
                    {
                        SqlConnection conn = new SqlConnection(Connection.ConnectString);
                        conn.Open();
                        try
                        {
                            string query = "SELECT [dbo].[File].[Image] FROM [dbo].[File] WHERE [dbo].[File].[FileID] = @fileID";
                            using (SqlCommand command = new SqlCommand(
                                query, conn))
                            {
                                command.Parameters.AddWithValue("@fileID", fileID);
                                using (SqlDataReader reader = command.ExecuteReader())
                                {
                                    // The result of Read is not checked. If no row exists,
                                    // GetStream fails and the attempt counts as a failed try.
                                    reader.Read();
                                    if (this.useZip)
                                    {
                                        file = UnZipStream(reader.GetStream(0));
                                    }
                                    else
                                    {
                                        file = GetFromStream(reader.GetStream(0));
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // The connection is not in a using block, so it is closed by hand on
                            // both the failure path and the success path.
                            conn.Close();
                            throw new Exception("Could not open file '" + fileID + "' ");
                        }
                        conn.Close();
                    }
                    else
                    {
                        file = DicomFile.Open(this.GetFilePath(fileID));
                    }
                }
                catch
                {
                }
                if (file != null)
                {
                    return file;
                }
                Thread.Sleep(200);
            }
            throw new Exception("Could not open file '" + fileID + "' ");
        }

        /// <summary>
        /// Lists the full path of every file in the series' directory. The path is formed by
        /// appending the series' Directory to the TargetPath setting with no separator added, so
        /// one of the two values must carry the separator. On failure, the exception message is the
        /// combined path that could not be listed.
        /// </summary>
        private List<string> GetSeriesFilePaths(string seriesID)
        {
            List<string> fileId = new List<string>();
            // Get the file path
            string paths =
                "SELECT [dbo].[Series].[Directory] FROM [dbo].[Series] WHERE [dbo].[Series].[SeriesID] = @seriesID";

            DataTable seriesPath = this.Query(paths, new SqlParameter("@seriesID", seriesID));


            // now find the server root
            string root =
                "SELECT [dbo].[Settings].[Value] FROM [dbo].[Settings] WHERE [dbo].[Settings].[Property] = 'TargetPath'";

            DataTable rootPath = this.Query(root);

            try
            {
                DirectoryInfo di =
                    new DirectoryInfo(rootPath.Rows[0]["Value"].ToString() + seriesPath.Rows[0]["Directory"].ToString());
                FileInfo[] files = di.GetFiles();
                foreach (FileInfo file in files)
                {
                    fileId.Add(file.FullName);
                }

                return fileId;
            }
            catch
            {
                throw new Exception(rootPath.Rows[0]["Value"].ToString() + seriesPath.Rows[0]["Directory"].ToString());
            }
        }

        /// <summary>
        /// Builds TargetPath + Directory + "\" + FileName for one file from two queries: the File
        /// row joined to its Series row, then the TargetPath setting. The first row of each result
        /// is read directly, so both must return a row.
        /// </summary>
        private string GetFilePath(string fileID)
        {
            // Get the file path
            string paths =
                "SELECT [dbo].[Series].[Directory], [dbo].[File].[FileName] FROM [dbo].[Series], [dbo].[File] WHERE [dbo].[Series].[SeriesID] = [dbo].[File].[SeriesID] AND [dbo].[File].[FileID] = @fileID";

            DataTable filePaths = this.Query(paths, new SqlParameter("@fileID", fileID));

            // now find the server root
            string root =
                "SELECT [dbo].[Settings].[Value] FROM [dbo].[Settings] WHERE [dbo].[Settings].[Property] = 'TargetPath'";

            DataTable rootPath = this.Query(root);


            return rootPath.Rows[0]["Value"] + filePaths.Rows[0]["Directory"].ToString() + @"\" +
                   filePaths.Rows[0]["FileName"];
        }

        /// <summary>
        /// Returns the series' FileIDs as text, in the order the database returns them. The list is
        /// empty when there are no files or the query fails.
        /// </summary>
        private List<string> GetSeriesFileIDs(string seriesID)
        {
            string paths =
                "SELECT [dbo].[File].[FileID] FROM [dbo].[File] WHERE [dbo].[File].[SeriesID] = @seriesID";


            DataTable seriesFiles = this.Query(paths, new SqlParameter("@seriesID", seriesID));
            List<string> fileIDs = new List<string>();
            foreach (DataRow row in seriesFiles.Rows)
            {
                fileIDs.Add(row["FileID"].ToString());
            }

            return fileIDs;
        }

        /// <summary>
        /// COUNT(*) comes back as an int column named Count, which the cast relies on.
        /// </summary>
        private int CountSeriesFiles(string seriesID)
        {
            string paths =
                "SELECT Count(*) AS Count FROM [dbo].[File] WHERE [dbo].[File].[SeriesID] = @seriesID";

            DataTable seriesCount = this.Query(paths, new SqlParameter("@seriesID", seriesID));
            return (int)seriesCount.Rows[0]["Count"];
        }

        /// <summary>
        /// Copies the whole stream into memory and rewinds it. CopyTo leaves the position at the
        /// end, where DicomFile.Open would otherwise start reading.
        /// </summary>
        private static DicomFile GetFromStream(Stream fs)
        {
            MemoryStream memStream = new MemoryStream();
            fs.CopyTo(memStream);
            memStream.Position = 0;
            DicomFile file = DicomFile.Open(memStream);
            return file;
        }

        /// <summary>
        /// Decompresses a gzip stream into memory, rewinds it and parses it as DICOM. Disposing the
        /// GZipStream at the end of the using block also disposes fs, because leaveOpen is not set.
        /// </summary>
        private static DicomFile UnZipStream(Stream fs)
        {
            DicomFile file = null;
            using (GZipStream zipStream = new GZipStream(fs, CompressionMode.Decompress))
            {
                MemoryStream memStream = new MemoryStream();
                zipStream.CopyTo(memStream);
                memStream.Position = 0;
                file = DicomFile.Open(memStream);
            }
            return file;
        }

        /// <summary>
        /// Rebuilds treeList for one patient: a root node per distinct study date, every series
        /// except RTSTRUCT and REG under its date, and under each series the RTSTRUCT and REG
        /// series tied to its frame of reference. Each node's Tag carries a NodeReadDicomDB with
        /// match string, type, series ID and connection name. Image nodes also collect the IDs of
        /// their structure and registration children through AddStruct and AddReg.
        /// </summary>
        public override void GetPatientSeries(string patientID, DevExpress.XtraTreeList.TreeList treeList)
        {
            treeList.BeginUpdate();
            treeList.ClearNodes();

            // frameOfReferences holds the distinct non-blank UIDs used by the follow-up queries.
            // frameOfReferenceNodes maps every UID, blank ones included, to all image series nodes
            // that share it, since several series can share one frame.
            List<string> frameOfReferences = new List<string>();
            Dictionary<string, List<DevExpress.XtraTreeList.Nodes.TreeListNode>> frameOfReferenceNodes = new Dictionary<string, List<DevExpress.XtraTreeList.Nodes.TreeListNode>>();


            // Get dates
            string studyDQL =
                "SELECT dbo.Series.StudyDate FROM dbo.Patient, dbo.Diagnosis, dbo.Treatment, dbo.Series WHERE dbo.Patient.PatientID = dbo.Diagnosis.PatientID AND dbo.Treatment.DiagnosisID = dbo.Diagnosis.DiagnosisID AND dbo.Series.TreatmentID = dbo.Treatment.TreatmentID AND dbo.Patient.PatientID = @patientID GROUP BY dbo.Series.StudyDate;";

            foreach (DataRow row in this.Query(studyDQL, new SqlParameter("@patientID", patientID)).Rows)
            {
                DevExpress.XtraTreeList.Nodes.TreeListNode studyNode = treeList.AppendNode(null, null);
                // The node shows the raw column value, not its text form.
                studyNode.SetValue("name", row["StudyDate"]);

                // Get series
                string ctDQL =
                    "SELECT Series.SeriesDescription,Series.SeriesID, ModalityDefinition.Modality, FrameOfReferenceUID, ReferenceUID FROM dbo.ModalityDefinition, dbo.Patient, dbo.Diagnosis, dbo.Treatment, dbo.Series WHERE ModalityDefinition.Modality != 'RTSTRUCT' AND ModalityDefinition.Modality != 'REG' AND dbo.Patient.PatientID = dbo.Diagnosis.PatientID AND dbo.Treatment.DiagnosisID = dbo.Diagnosis.DiagnosisID AND dbo.Series.ModalityDefinitionID = dbo.ModalityDefinition.ModalityDefinitionID AND dbo.Series.TreatmentID = dbo.Treatment.TreatmentID AND dbo.Patient.PatientID = @patientID AND dbo.Series.StudyDate = @studyDate ORDER BY Series.SeriesDescription ASC;";

                // The study date goes back as a text parameter, and the query sorts by
                // description, so series appear alphabetically under each date.
                foreach (DataRow srow in this.Query(ctDQL, new SqlParameter("@patientID", patientID), new SqlParameter("@studyDate", row["StudyDate"].ToString())).Rows)
                {
                    // Fix empty name.
                    string name = "No Description";
                    // A NULL or whitespace-only description becomes "No Description"; otherwise
                    // the trimmed text is used, and that same text becomes the node's match
                    // string.
                    if (srow["SeriesDescription"] != null && srow["SeriesDescription"].ToString().Trim().Length > 0)
                    {
                        name = srow["SeriesDescription"].ToString().Trim();
                    }


                    string mt = DataManager.GetMiceTypeString(srow["Modality"].ToString().Trim());
                    DevExpress.XtraTreeList.Nodes.TreeListNode seriesNode = null;
                    seriesNode = treeList.AppendNode(null, studyNode);

                    seriesNode.SetValue("name", name);
                    seriesNode.SetValue("miceType", mt);
                    seriesNode.SetValue("seriesId", srow["SeriesID"].ToString());
                    seriesNode.SetValue("modality", srow["Modality"].ToString().Trim());
                    seriesNode.SetValue("FrameOfReferenceUID", srow["FrameOfReferenceUID"].ToString());

                    NodeReadDicomDB n = new NodeReadDicomDB();
                    n.MatchString = name;
                    n.MiceType = mt;
                    // SeriesID must parse as an int.
                    n.SeriesID = int.Parse(srow["SeriesID"].ToString());
                    n.Connection = Connection.Name;

                    seriesNode.Tag = n;

                    // Blank UIDs are left out of the list so that the follow-up queries never ask
                    // for an empty frame.
                    if (!frameOfReferences.Contains(srow["FrameOfReferenceUID"].ToString()) &&
                        srow["FrameOfReferenceUID"].ToString().Trim().Length > 0)
                    {
                        frameOfReferences.Add(srow["FrameOfReferenceUID"].ToString());
                    }

                    if (!frameOfReferenceNodes.ContainsKey(srow["FrameOfReferenceUID"].ToString()))
                    {
                        frameOfReferenceNodes.Add(srow["FrameOfReferenceUID"].ToString(),
                            new List<DevExpress.XtraTreeList.Nodes.TreeListNode>());
                    }

                    frameOfReferenceNodes[srow["FrameOfReferenceUID"].ToString()].Add(seriesNode);
                }
            }

            // Without any non-blank frame UID there is nothing to link, and the OR clause below
            // would be left empty.
            if (frameOfReferences.Count > 0)
            {
                // Get struct following same steps as above but with specific query parameters.
                string quaryListREG =
                    "SELECT Series.SeriesDescription,Series.SeriesID, ModalityDefinition.Modality, FrameOfReferenceUID, ReferenceUID FROM dbo.ModalityDefinition, dbo.Patient, dbo.Diagnosis, dbo.Treatment, dbo.Series WHERE ModalityDefinition.Modality = 'REG' AND dbo.Patient.PatientID = dbo.Diagnosis.PatientID AND dbo.Treatment.DiagnosisID = dbo.Diagnosis.DiagnosisID AND dbo.Series.ModalityDefinitionID = dbo.ModalityDefinition.ModalityDefinitionID AND dbo.Series.TreatmentID = dbo.Treatment.TreatmentID AND dbo.Patient.PatientID = @patientID AND (";

                string quaryListRTSTRUCT =
                    "SELECT Series.SeriesDescription,Series.SeriesID, ModalityDefinition.Modality, FrameOfReferenceUID, ReferenceUID FROM dbo.ModalityDefinition, dbo.Patient, dbo.Diagnosis, dbo.Treatment, dbo.Series WHERE ModalityDefinition.Modality = 'RTSTRUCT' AND dbo.Patient.PatientID = dbo.Diagnosis.PatientID AND dbo.Treatment.DiagnosisID = dbo.Diagnosis.DiagnosisID AND dbo.Series.ModalityDefinitionID = dbo.ModalityDefinition.ModalityDefinitionID AND dbo.Series.TreatmentID = dbo.Treatment.TreatmentID AND dbo.Patient.PatientID = @patientID AND (";

                // Two separate parameter lists are built because a SqlParameter can belong to only
                // one parameter collection at a time; sharing them would make the second query
                // fail.
                List<SqlParameter> regParameters = new List<SqlParameter> { new SqlParameter("@patientID", patientID) };
                List<SqlParameter> structParameters = new List<SqlParameter> { new SqlParameter("@patientID", patientID) };

                // All UIDs but the last are joined with OR, and the last one closes the
                // parenthesis. For UIDs A, B and C, the REG clause ends with FrameOfReferenceUID =
                // @frame0 OR FrameOfReferenceUID = @frame1 OR FrameOfReferenceUID = @frame2); the
                // RTSTRUCT clause is the same but tests ReferenceUID.
                if (frameOfReferences.Count > 1)
                {
                    for (int i = 0; i < frameOfReferences.Count - 1; i++)
                    {
                        quaryListREG += "FrameOfReferenceUID = @frame" + i + " OR ";
                        quaryListRTSTRUCT += "ReferenceUID = @frame" + i + " OR ";
                        regParameters.Add(new SqlParameter("@frame" + i, frameOfReferences[i]));
                        structParameters.Add(new SqlParameter("@frame" + i, frameOfReferences[i]));
                    }
                }

                int last = frameOfReferences.Count - 1;
                quaryListREG += "FrameOfReferenceUID = @frame" + last + ");";
                quaryListRTSTRUCT += "ReferenceUID = @frame" + last + ");";
                regParameters.Add(new SqlParameter("@frame" + last, frameOfReferences[last]));
                structParameters.Add(new SqlParameter("@frame" + last, frameOfReferences[last]));

                // RTSTRUCT series are matched on their ReferenceUID, and REG series on their own
                // FrameOfReferenceUID.
                DataTable testDR = this.Query(quaryListRTSTRUCT, structParameters.ToArray());
                DataTable testDR2 = this.Query(quaryListREG, regParameters.ToArray());

                for (int i = 0; i < testDR.Rows.Count; i++)
                {
                    // A structure set is attached under every image series that shares its frame,
                    // so one RTSTRUCT can appear several times in the tree, each time with its own
                    // node and Tag.
                    foreach (DevExpress.XtraTreeList.Nodes.TreeListNode p in frameOfReferenceNodes[testDR.Rows[i]["ReferenceUID"].ToString()])
                    {
                        string mt = DataManager.GetMiceTypeString(testDR.Rows[i]["Modality"].ToString().Trim());
                        DevExpress.XtraTreeList.Nodes.TreeListNode structNode = treeList.AppendNode(null, p);


                        // Unlike image series, the raw description is shown here, with no "No
                        // Description" replacement.
                        structNode.SetValue("name", testDR.Rows[i]["SeriesDescription"]);
                        structNode.SetValue("modality", testDR.Rows[i]["Modality"].ToString().Trim());
                        structNode.SetValue("seriesId", testDR.Rows[i]["SeriesID"].ToString());
                        structNode.SetValue("miceType", mt);

                        ((NodeReadDicomDB)p.Tag).AddStruct(int.Parse(testDR.Rows[i]["SeriesID"].ToString()));

                        NodeReadDicomDB n = new NodeReadDicomDB();
                        n.MatchString = testDR.Rows[i]["SeriesDescription"].ToString().Trim();
                        n.SeriesID = int.Parse(testDR.Rows[i]["SeriesID"].ToString());
                        n.MiceType = mt;
                        n.Connection = Connection.Name;

                        structNode.Tag = n;
                    }
                }

                for (int i = 0; i < testDR2.Rows.Count; i++)
                {
                    // Registration series are added the same way, keyed by their own frame UID and
                    // reported to each parent through AddReg.
                    foreach (DevExpress.XtraTreeList.Nodes.TreeListNode p in frameOfReferenceNodes[
                        testDR2.Rows[i]["FrameOfReferenceUID"].ToString()])
                    {
                        string mt = DataManager.GetMiceTypeString(testDR2.Rows[i]["Modality"].ToString().Trim());
                        DevExpress.XtraTreeList.Nodes.TreeListNode structNode = treeList.AppendNode(null, p);


                        structNode.SetValue("name", testDR2.Rows[i]["SeriesDescription"]);
                        structNode.SetValue("modality", testDR2.Rows[i]["Modality"].ToString().Trim());
                        structNode.SetValue("seriesId", testDR2.Rows[i]["SeriesID"]);
                        structNode.SetValue("miceType", mt);
                        ((NodeReadDicomDB)p.Tag).AddReg(int.Parse(testDR2.Rows[i]["SeriesID"].ToString()));

                        NodeReadDicomDB n = new NodeReadDicomDB();
                        n.MatchString = testDR2.Rows[i]["SeriesDescription"].ToString().Trim();
                        n.SeriesID = int.Parse(testDR2.Rows[i]["SeriesID"].ToString());
                        n.MiceType = mt;
                        n.Connection = Connection.Name;

                        structNode.Tag = n;
                    }
                }
            }

            treeList.EndUpdate();
        }

        /// <summary>
        /// Overload for callers that do not check whether the query ran; they get an empty table on
        /// failure.
        /// </summary>
        private DataTable Query(string query, params SqlParameter[] parameters)
        {
            bool connectOk;
            return this.Query(query, out connectOk, parameters);
        }

        /// <summary>
        /// Runs a SELECT through a SqlDataAdapter, which opens and closes its own connection from
        /// ConnectString. Any exception is swallowed, whether from connecting, the statement or a
        /// parameter: connectOk becomes false and an empty DataTable comes back. A statement that
        /// yields no result set also returns an empty table, but with connectOk true. Callers that
        /// read Rows[0] directly depend on the query both running and returning a row.
        /// </summary>
        private DataTable Query(string query, out bool connectOk, params SqlParameter[] parameters)
        {
            DataTable dataa = new DataTable();
            DataSet data = new DataSet();
            using (SqlDataAdapter sda = new SqlDataAdapter(query, Connection.ConnectString))
            {
                try
                {
                    sda.SelectCommand.Parameters.AddRange(parameters);
                    sda.Fill(data);
                }
                catch
                {
                    connectOk = false;
                    return dataa;
                }
            }

            if (data.Tables.Count > 0)
            {
                dataa = data.Tables[0];
            }

            connectOk = true;
            return dataa;
        }

        /// <summary>
        /// Attaches a new connection to the given command, opens it and executes the command. The
        /// using block disposes the connection, while the command itself stays with the caller. Any
        /// exception gives false instead of being thrown, so each caller decides whether a failed
        /// write matters: the tag insert and update helpers throw, while CreateTag and
        /// CreateTagSoftware ignore the result and check by reading back.
        /// </summary>
        public bool NonQuery(SqlCommand command)
        {
            bool ok = false;

            using (SqlConnection sql = new SqlConnection(Connection.ConnectString))
            {
                try
                {
                    command.Connection = sql;
                    command.Connection.Open();
                    command.ExecuteNonQuery();
                    ok = true;
                }
                catch (Exception)
                {
                }
            }

            return ok;
        }

        /// <summary>
        /// Nothing to open or close here, because each query and file read creates its own
        /// connection.
        /// </summary>
        public override void OpenConnection()
        {
        }

        public override void CloseConnection()
        {
        }

        /// <summary>
        /// Returns every FileID in the File table as text. If the query fails, the list is empty,
        /// because Query already returns an empty table in that case.
        /// </summary>
        public override List<string> GetFileIDs()
        {
            List<string> ids = new List<string>();
            try
            {
                string query = "SELECT [FileID] FROM [File]";
                DataTable table = this.Query(query);
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    ids.Add(table.Rows[i]["FileID"].ToString());
                }
            }
            catch
            {
            }

            return ids;
        }

        /// <summary>
        /// Reads one File row and builds a DataFile from its DICOM content plus the fields at
        /// ordinals 3, 2 and 0, cast to string, int and int. With stream storage the content comes
        /// from ordinal 7, gunzipped when useZip is set. Otherwise the row supplies only those
        /// fields and the file is opened from its disk path. Retries follow GetDicomFile: ten tries
        /// 200 ms apart, each failure swallowed, then a final exception.
        /// </summary>
        public override DataFile GetFile(string fileID)
        {
            DataFile dataFile = null;
            int tries = 10;
            for (int i = 0; i < tries; i++)
            {
                try
                {
                    SqlConnection conn = new SqlConnection(Connection.ConnectString);
                    conn.Open();
                    try
                    {
                        string query = "SELECT * FROM [dbo].[File] WHERE [dbo].[File].[FileID] = @fileID";
                        using (SqlCommand command = new SqlCommand(
                            query, conn))
                        {
                            command.Parameters.AddWithValue("@fileID", fileID);
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                // The result of Read is not checked; if no row exists, the ordinal
                                // reads fail and the try is repeated.
                                reader.Read();

                                // Fields are read by position from SELECT *, so these reads depend
                                // on the File table's column order: adding or reordering columns
                                // changes what ordinals 0, 2, 3 and 7 hold.
                                IDataRecord record = (IDataRecord)reader;
                                if (!this.useFilestream)
                                {
                                    // GetFilePath runs two more queries on separate connections
                                    // while this reader is still open.
                                    dataFile = DataFile.Create(DicomFile.Open(this.GetFilePath(fileID)), (string)record[3], (int)record[2], (int)record[0]);
                                }
                                else if (this.useZip)
                                {
                                    dataFile = DataFile.Create(UnZipStream(reader.GetStream(7)), (string)record[3], (int)record[2], (int)record[0]);
                                } else
                                {
                                    dataFile = DataFile.Create(GetFromStream(reader.GetStream(7)), (string)record[3], (int)record[2], (int)record[0]);
                                }
                            }
                        }
                    }
                    catch
                    {
                        conn.Close();
                        throw new Exception("Could not open file '" + fileID + "' ");
                    }
                    conn.Close();
                }
                catch
                {
                }

                if (dataFile != null)
                {
                    return dataFile;
                }

                Thread.Sleep(200);
            }

            throw new Exception("Could not open file '" + fileID + "' ");
        }

        /// <summary>
        /// Inserts a TagValue row with the server's current time and puts the value in the column
        /// named by valueColumn. A column name cannot be a SQL parameter, so it is spliced into the
        /// text; callers pass only the literals NumericValue, TextValue or BoolValue. The value is
        /// sent as text for the server to convert, which is why numbers are formatted with the
        /// invariant culture. A failed write throws.
        /// </summary>
        private void InsertSeriesTagValue(string valueColumn, int tagId, int seriesId, int softwareId, string softwareVersion, string value)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // @valueColumn here is the C# parameter, with @ as a verbatim identifier prefix,
                // not a SQL placeholder.
                cmd.CommandText = @"INSERT INTO TagValue (TagID, SeriesID, TagSoftwareID, TagSoftwareVersion, " + @valueColumn + @", Timestamp) VALUES (@tagId, @seriesId, @softwareId, @softwareVersion, @value, CURRENT_TIMESTAMP)";
                cmd.Parameters.AddWithValue(@"tagId", tagId);
                cmd.Parameters.AddWithValue(@"seriesId", seriesId);
                cmd.Parameters.AddWithValue(@"softwareId", softwareId);
                cmd.Parameters.AddWithValue(@"softwareVersion", softwareVersion);
                cmd.Parameters.AddWithValue(@"value", value);

                if (!NonQuery(cmd))
                {
                    throw new Exception("Could not store tag value for series " + seriesId);
                }
            }
        }

        /// <summary>
        /// The same insert without a value column, for tags of type Void that carry no value.
        /// </summary>
        private void InsertSeriesTag(int tagId, int seriesId, int softwareId, string softwareVersion)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = @"INSERT INTO TagValue (TagID, SeriesID, TagSoftwareID, TagSoftwareVersion, Timestamp) VALUES (@tagId, @seriesId, @softwareId, @softwareVersion, CURRENT_TIMESTAMP)";
                cmd.Parameters.AddWithValue(@"tagId", tagId);
                cmd.Parameters.AddWithValue(@"seriesId", seriesId);
                cmd.Parameters.AddWithValue(@"softwareId", softwareId);
                cmd.Parameters.AddWithValue(@"softwareVersion", softwareVersion);

                if (!NonQuery(cmd))
                {
                    throw new Exception("Could not store tag value for series " + seriesId);
                }
            }
        }

        /// <summary>
        /// Overwrites software, value and timestamp on every TagValue row that matches this tag and
        /// series. The column name is spliced in under the same rule as the insert.
        /// </summary>
        private void UpdateSeriesTagValue(string valueColumn, int tagId, int seriesId, int softwareId, string softwareVersion, string value)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = @"UPDATE TagValue SET TagSoftwareID = @softwareId, TagSoftwareVersion = @softwareVersion, " + @valueColumn + @" = @value, Timestamp = CURRENT_TIMESTAMP WHERE TagID = @tagId AND SeriesID = @seriesId";
                cmd.Parameters.AddWithValue(@"softwareId", softwareId);
                cmd.Parameters.AddWithValue(@"softwareVersion", softwareVersion);
                cmd.Parameters.AddWithValue(@"value", value);
                cmd.Parameters.AddWithValue(@"tagId", tagId);
                cmd.Parameters.AddWithValue(@"seriesId", seriesId);

                if (!NonQuery(cmd))
                {
                    throw new Exception("Could not store tag value for series " + seriesId);
                }
            }
        }

        /// <summary>
        /// Refreshes only software and timestamp, for valueless tags.
        /// </summary>
        private void UpdateSeriesTag(int tagId, int seriesId, int softwareId, string softwareVersion)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = @"UPDATE TagValue SET TagSoftwareID = @softwareId, TagSoftwareVersion = @softwareVersion, Timestamp = CURRENT_TIMESTAMP WHERE TagID = @tagId AND SeriesID = @seriesId";
                cmd.Parameters.AddWithValue(@"softwareId", softwareId);
                cmd.Parameters.AddWithValue(@"softwareVersion", softwareVersion);
                cmd.Parameters.AddWithValue(@"tagId", tagId);
                cmd.Parameters.AddWithValue(@"seriesId", seriesId);

                if (!NonQuery(cmd))
                {
                    throw new Exception("Could not store tag value for series " + seriesId);
                }
            }
        }

        /// <summary>
        /// Stores one tag value for a series. ValidateTag resolves the value type and the IDs of
        /// the tag and its software, creating either if missing. The existing TagValue row then
        /// decides between insert and update, and an existing row with update false throws instead
        /// of overwriting. Example: value 2.5 with no prior row inserts "2.5" into NumericValue;
        /// the same call repeated throws unless update is true.
        /// </summary>
        public override bool AddSeriesTag(int seriesId, string title, string softwareUID, string softwareName, string softwareDesc, string softwareVersion, object value, bool update = false)
        {
            title = title.Trim();
            int tagId;
            string valueType;
            int softwareId;

            ValidateTag(title, value, softwareUID, softwareName, softwareDesc, out tagId, out valueType, out softwareId);

            DataRow tagValueRow = this.GetTagValueRow(tagId, seriesId);

            switch (valueType)
            {
                case "Numeric":
                    if (tagValueRow == null)
                    {
                        // The cast matches ValidateTag, which reports Numeric only for a boxed
                        // double. An int such as 5 is rejected there as unsupported and never
                        // reaches this cast.
                        this.InsertSeriesTagValue("NumericValue", tagId, seriesId, softwareId, softwareVersion, ((double)value).ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        if (update)
                        {
                            this.UpdateSeriesTagValue("NumericValue", tagId, seriesId, softwareId, softwareVersion, ((double)value).ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            throw new Exception("Tag already exist for this series, please set parameter update to True if you want to update it.");
                        }
                    }

                    break;
                case "Text":
                    if (tagValueRow == null)
                    {
                        this.InsertSeriesTagValue("TextValue", tagId, seriesId, softwareId, softwareVersion, (string)value);
                    }
                    else
                    {
                        if (update)
                        {
                            this.UpdateSeriesTagValue("TextValue", tagId, seriesId, softwareId, softwareVersion, (string)value);
                        }
                        else
                        {
                            throw new Exception("Tag already exist for this series, please set parameter update to True if you want to update it.");
                        }
                    }

                    break;
                case "Boolean":
                    if (tagValueRow == null)
                    {
                        // Booleans are stored as the text "1" or "0".
                        this.InsertSeriesTagValue("BoolValue", tagId, seriesId, softwareId, softwareVersion, ((bool)value) ? "1" : "0");
                    }
                    else
                    {
                        if (update)
                        {
                            this.UpdateSeriesTagValue("BoolValue", tagId, seriesId, softwareId, softwareVersion, ((bool)value) ? "1" : "0");
                        }
                        else
                        {
                            throw new Exception("Tag already exist for this series, please set parameter update to True if you want to update it.");
                        }
                    }

                    break;
                case "Void":
                    // A null value means type Void, so no value column is written.
                    if (tagValueRow == null)
                    {
                        this.InsertSeriesTag(tagId, seriesId, softwareId, softwareVersion);
                    }
                    else
                    {
                        if (update)
                        {
                            this.UpdateSeriesTag(tagId, seriesId, softwareId, softwareVersion);
                        }
                        else
                        {
                            throw new Exception("Tag already exist for this series, please set parameter update to True if you want to update it.");
                        }
                    }

                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the runtime type of value to a stored tag type: double gives Numeric, string gives
        /// Text, bool gives Boolean and null gives Void, while any other type, int and float
        /// included, throws. It then finds or creates the TagSoftware row by UID and the Tag row by
        /// title, reading each back after creation. Finally the stored TagType must equal the
        /// derived type, so a tag first created as Numeric cannot later receive a string.
        /// </summary>
        private void ValidateTag(string title, object value, string softwareUID,
            string softwareName, string softwareDesc, out int tagId,
            out string tagType, out int softwareId)
        {
            title = title.Trim();

            if (value != null)
            {
                Type valueType = value.GetType();
                if (valueType == typeof(Double))
                {
                    tagType = "Numeric";
                }
                else if (valueType == typeof(string))
                {
                    tagType = "Text";
                }
                else if (valueType == typeof(bool))
                {
                    tagType = "Boolean";
                }
                else
                {
                    throw new Exception("Unsupported value type: " + valueType.ToString());
                }
            }
            else
            {
                tagType = "Void";
            }

            // The -1 is only a starting value; each path below either assigns a real ID from a row
            // or throws.
            softwareId = -1;

            DataRow software = this.GetSoftwareRow(softwareUID);
            if (software != null)
            {
                softwareId = (int)software["TagSoftwareID"];
            }
            else
            {
                this.CreateTagSoftware(softwareUID, softwareName, softwareDesc);
                software = this.GetSoftwareRow(softwareUID);
                if (software == null)
                {
                    throw new Exception("Could not create tag software row: " + softwareUID);
                }
                softwareId = (int)software["TagSoftwareID"];
            }

            tagId = -1;
            DataRow tag = this.GetTagRow(title);
            if (tag != null)
            {
                tagId = (int)tag["TagID"];
            }
            else
            {
                // Creation is tried twice before giving up, because CreateTag ignores the outcome
                // of its insert.
                this.CreateTag(title, tagType);
                tag = this.GetTagRow(title);
                if (tag == null)
                {
                    this.CreateTag(title, tagType);
                    tag = this.GetTagRow(title);
                    if (tag == null)
                    {
                        throw new Exception("Could not create tag: " + title);
                    }
                }
                tagId = (int)tag["TagID"];
            }

            if (tagType != tag["TagType"].ToString())
            {
                throw new Exception("Tag value type mismatch: " + title);
            }

        }

        /// <summary>
        /// Returns the first TagSoftware row with this GUID, or null when there is none or the
        /// query failed.
        /// </summary>
        private DataRow GetSoftwareRow(string softwareUID)
        {
            DataTable tagSoftware = this.Query("SELECT * FROM TagSoftware WHERE GUID = @softwareUID", new SqlParameter("@softwareUID", softwareUID));
            if (tagSoftware.Rows.Count > 0)
            {
                return tagSoftware.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// Looks up a tag by exact name; the caller passes an already trimmed title. Returns null
        /// when there is none or the query failed.
        /// </summary>
        private DataRow GetTagRow(string title)
        {
            DataTable tag = this.Query("SELECT * FROM Tag WHERE TagName = @title", new SqlParameter("@title", title));
            if (tag.Rows.Count > 0)
            {
                return tag.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// Returns the first TagValue row for this tag and series, or null. Both IDs are ints
        /// formatted straight into the text, with SeriesID quoted and left to the server to
        /// convert.
        /// </summary>
        private DataRow GetTagValueRow(int tagId, int seriesId)
        {
            DataTable tag = this.Query("SELECT * FROM TagValue WHERE TagID = " + tagId.ToString() + " AND SeriesID = '" + seriesId.ToString() + "'");
            if (tag.Rows.Count > 0)
            {
                return tag.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// The insert result is ignored; ValidateTag checks success by reading the tag back.
        /// </summary>
        private void CreateTag(string title, string type)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = @"INSERT INTO Tag (TagName, TagType) VALUES (@title, @type)";
                cmd.Parameters.AddWithValue(@"title", title);
                cmd.Parameters.AddWithValue(@"type", type);

                NonQuery(cmd);
            }
        }

        /// <summary>
        /// The insert result is ignored; ValidateTag confirms the row by reading it back by GUID.
        /// </summary>
        private void CreateTagSoftware(string softwareUID, string softwareName, string softwareDesc)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = @"INSERT INTO TagSoftware (GUID, Name, Description) VALUES (@softwareUID, @softwareName, @softwareDesc)";
                cmd.Parameters.AddWithValue(@"softwareUID", softwareUID);
                cmd.Parameters.AddWithValue(@"softwareName", softwareName);
                cmd.Parameters.AddWithValue(@"softwareDesc", softwareDesc);

                NonQuery(cmd);
            }
        }

        /// <summary>
        /// Joins each of the series' TagValue rows with its Tag row to add name and type. The table
        /// is empty when there are none or the query fails.
        /// </summary>
        public override DataTable GetSeriesTags(int seriesId)
        {
            return this.Query("SELECT TagValue.TagValueID, TagValue.TagID, TagValue.PatientID, TagValue.SeriesID, TagValue.TagSoftwareID, TagValue.TagSoftwareVersion, TagValue.TextValue, TagValue.NumericValue, TagValue.BoolValue, TagValue.Timestamp, Tag.TagName, Tag.TagType FROM Tag, TagValue WHERE SeriesID ='" + seriesId.ToString() + "' AND Tag.TagID = TagValue.TagID");
        }

        /// <summary>
        /// The same join for a patient, returning all columns of both tables.
        /// </summary>
        public override DataTable GetpatientTags(int patientId)
        {
            return this.Query("SELECT * FROM Tag, TagValue WHERE PatientID ='" + patientId.ToString() + "' AND Tag.TagID = TagValue.TagID");
        }

        /// <summary>
        /// Always reports failure with a fixed message; the database schema is not changed through
        /// this class.
        /// </summary>
        public override bool Update(out string updateLog)
        {
            updateLog = "MIQA database can't update with this interface.";
            return false;
        }

        /// <summary>
        /// Never asks for an update, which fits Update always failing.
        /// </summary>
        public override bool UpdateNeeded()
        {
            return false;
        }

        /// <summary>
        /// Builds a DataFile for every File row of the series, with the same column and storage
        /// rules as GetFile. A series with no rows returns an empty list on the first try. If any
        /// file fails, the partial list is set to null and the whole series is read again after 200
        /// ms, up to ten times, before the final exception.
        /// </summary>
        public override List<DataFile> GetSeriesFiles(string seriesID)
        {
            List<DataFile> dataFiles = null;
            int tries = 10;
            for (int i = 0; i < tries; i++)
            {
                try
                {
                    SqlConnection conn = new SqlConnection(Connection.ConnectString);
                    conn.Open();
                    try
                    {
                        dataFiles = new List<DataFile>();
                        string query = "SELECT * FROM [dbo].[File] WHERE [dbo].[File].[SeriesID] = @seriesID";
                        using (SqlCommand command = new SqlCommand(
                            query, conn))
                        {
                            command.Parameters.AddWithValue("@seriesID", seriesID);
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    IDataRecord record = (IDataRecord)reader;
                                    if (!this.useFilestream)
                                    {
                                        // The disk branch looks up each row's path with further
                                        // queries while this reader is open.
                                        dataFiles.Add(DataFile.Create(DicomFile.Open(this.GetFilePath(record[0].ToString())), (string)record[3], (int)record[2], (int)record[0]));
                                    }
                                    else if (this.useZip)
                                    {
                                        dataFiles.Add(DataFile.Create(UnZipStream(reader.GetStream(7)), (string)record[3], (int)record[2], (int)record[0]));
                                    } else
                                    {
                                        dataFiles.Add(DataFile.Create(GetFromStream(reader.GetStream(7)), (string)record[3], (int)record[2], (int)record[0]));
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        dataFiles = null;
                        conn.Close();
                        throw new Exception("Could not open series '" + seriesID + "' ");
                    }
                    conn.Close();
                }
                catch
                {
                }

                if (dataFiles != null)
                {
                    return dataFiles;
                }

                Thread.Sleep(200);
            }

            throw new Exception("Could not open series '" + seriesID + "' ");
        }

        public override DataManager.SeriesType GetSeriesType(int seriesId)
        {
            // For now MIQA will always be dicom
            return DataManager.SeriesType.DICOM;
        }

        /// <summary>
        /// Passing null as the params array means no modality filter.
        /// </summary>
        public override List<int> GetLinkedSeries(string seriesID)
        {
            return this.GetLinkedSeries(seriesID, null);
        }

        /// <summary>
        /// Finds RTSTRUCT and REG series tied to the given series' frame of reference, matching
        /// either their ReferenceUID or their own FrameOfReferenceUID. It keeps those whose
        /// modality is in the list, or all of them when the list is null or empty. The search is
        /// not limited to the series' patient, and an empty list comes back when the frame cannot
        /// be read. Example: modality { "REG" } keeps only registrations.
        /// </summary>
        public override List<int> GetLinkedSeries(string seriesID, params string[] modality)
        {
            List<int> linkedSetiesIDs = new List<int>();
            string forOfRef = this.GetFrameOfReference(seriesID);

            if (forOfRef != null)
            {
                // Find series with same FOR
                string query =
                    "SELECT [SeriesID], [Modality] FROM [dbo].[Series], [dbo].[ModalityDefinition] WHERE [dbo].[Series].[ModalityDefinitionID] =  [dbo].[ModalityDefinition].[ModalityDefinitionID] AND ([dbo].[ModalityDefinition].Modality = 'RTSTRUCT' OR [dbo].[ModalityDefinition].Modality = 'REG') AND ([dbo].[Series].[ReferenceUID] = @forOfRef OR [dbo].[Series].[FrameOfReferenceUID] = @forOfRef)";

                DataTable likedSeries = this.Query(query, new SqlParameter("@forOfRef", forOfRef));
                foreach (DataRow row in likedSeries.Rows)
                {
                    bool keep = false;
                    if (modality != null && modality.Length != 0)
                    {
                        string mod = row["Modality"].ToString();
                        foreach (string m in modality)
                        {
                            if (m == mod)
                            {
                                keep = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        keep = true;
                    }

                    if (keep)
                    {
                        linkedSetiesIDs.Add(int.Parse(row["SeriesID"].ToString()));
                    }
                }

                return linkedSetiesIDs;
            }

            return linkedSetiesIDs;
        }

        /// <summary>
        /// Returns the frame UID only when exactly one Series row matches; otherwise, including
        /// when the query fails, it returns null.
        /// </summary>
        private string GetFrameOfReference(string seriesID)
        {
            // Find for
            string query =
                "SELECT FrameOfReferenceUID FROM [dbo].[Series] WHERE [dbo].[Series].[SeriesID] = @seriesID";

            DataTable likedSeries = this.Query(query, new SqlParameter("@seriesID", seriesID));
            if (likedSeries.Rows.Count == 1)
            {
                return likedSeries.Rows[0]["FrameOfReferenceUID"].ToString();
            }

            return null;
        }

        /// <summary>
        /// No name lookup happens here; callers always get null.
        /// </summary>
        public override string GetSeriesName(int seriesId)
        {
            return null;
        }

        public override DataTable GetSeries()
        {
            return this.Query("SELECT * FROM dbo.Series;");
        }

        /// <summary>
        /// Compares the text of the COUNT(*) result with "0".
        /// </summary>
        public override bool IsEmpty()
        {
            DataTable dt = this.Query("SELECT COUNT(*) FROM dbo.Series;");
            return dt.Rows[0][0].ToString() == "0";
        }

        /// <summary>
        /// MIQA stores only DICOM files, so any other file type gives an empty list.
        /// </summary>
        public override List<int> GetFileIDs(int seriesID, string fileType = null)
        {
            if (fileType != null && fileType != FileType.DICOM.ToString())
            {
                return new List<int>();
            }
            // IDs are parsed from text, so every FileID of the series must be numeric.
            return this.GetSeriesFileIDs(seriesID.ToString()).Select(int.Parse).ToList();
        }

        // The MIQA database is read through this interface only (every Can* flag stays false):
        // writes and maintenance do nothing and report failure, as Update does.

        private const string ReadOnlyMessage = "MIQA database can't be changed with this interface.";

        public override bool AddPatientTag(int patientId, string title, string softwareUID, string softwareName, string softwareDesc, string softwareVersion, object value, bool update = false)
        {
            this.ErrorMessage = ReadOnlyMessage;
            return false;
        }

        public override bool CreateDB()
        {
            this.ErrorMessage = ReadOnlyMessage;
            return false;
        }

        /// <summary>
        /// Both DICOM import overloads, and every import method below, refuse without touching the
        /// database.
        /// </summary>
        public override ProcessResult ImportDicomFile(DicomFile file, byte[] bytes, string seriesName)
        {
            this.ErrorMessage = ReadOnlyMessage;
            return ProcessResult.FAILED;
        }

        public override ProcessResult ImportDicomFile(DicomFile file, string seriesName)
        {
            this.ErrorMessage = ReadOnlyMessage;
            return ProcessResult.FAILED;
        }

        public override ProcessResult ImportNiftiFile(string seriesName, byte[] bytes, MetaData metaData, out int seriesId)
        {
            seriesId = -1;
            this.ErrorMessage = ReadOnlyMessage;
            return ProcessResult.FAILED;
        }

        public override ProcessResult ImportImage4D(Image4D image, out int seriesId)
        {
            seriesId = -1;
            this.ErrorMessage = ReadOnlyMessage;
            return ProcessResult.FAILED;
        }

        public override ProcessResult ImportData(DataCollection data, int seriesId)
        {
            this.ErrorMessage = ReadOnlyMessage;
            return ProcessResult.FAILED;
        }

        public override ProcessResult ImportFileFast(DicomFile file, byte[] bytes, string seriesName)
        {
            this.ErrorMessage = ReadOnlyMessage;
            return ProcessResult.FAILED;
        }

        /// <summary>
        /// Has no result to return, so ErrorMessage is the only sign of refusal.
        /// </summary>
        public override void AddLink(string seriesId, string linkedSeriesId)
        {
            this.ErrorMessage = ReadOnlyMessage;
        }

        /// <summary>
        /// Nothing to prepare or finish, because imports are refused.
        /// </summary>
        public override void BeginFastImport()
        {
        }

        public override void EndFastImport()
        {
        }

        public override bool DeletePatient(string seriesID)
        {
            this.ErrorMessage = ReadOnlyMessage;
            return false;
        }

        public override bool DeleteSeries(string seriesID)
        {
            this.ErrorMessage = ReadOnlyMessage;
            return false;
        }

        public override bool RenameSeries(string seriesID, string name)
        {
            this.ErrorMessage = ReadOnlyMessage;
            return false;
        }

        public override bool RenameSeriesByUID(string seriesInstanceUID, string name)
        {
            this.ErrorMessage = ReadOnlyMessage;
            return false;
        }

        /// <summary>
        /// Sets its own export message and returns nothing, so callers must read ErrorMessage to
        /// learn that no export happened.
        /// </summary>
        public override void ExportSeries(string seriesID, string path)
        {
            this.ErrorMessage = "MIQA database can't export series with this interface.";
        }

        /// <summary>
        /// No maintenance is run on this database.
        /// </summary>
        public override void Vacuum()
        {
        }
    }
}
