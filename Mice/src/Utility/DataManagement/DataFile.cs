/*
 * Stores each file as an in-memory byte array with its IDs and type tags, and declares the
 * abstract storage backend that the rest of the program uses for patients, series, files, links,
 * tags and imports. DataFile.Create writes a DicomFile to bytes, and LoadDicom parses those bytes
 * back into a DicomFile. DataManager adds capability flags, a fixed modality-to-type mapping and a
 * static change event. BeginUpdate and EndUpdate hold that event back so that a run of edits
 * raises it only once.
 */
using Dicom;
using Dicom.IO.Buffer;
using Dicom.IO.Writer;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.Common;
using System.Data;
using System.IO;
using Mice.Types;

namespace Mice.Utility.DataManagement
{
    class DataFile
    {
        public int FileID { get; set; }
        public int SeriesID { get; set; }
        public string SopInstanceUID { get; set; }
        /// <summary>
        /// Holds the complete encoded file as written by DicomFile.Save, not only the pixel data,
        /// so LoadDicom can reopen it without any other state.
        /// </summary>
        public byte[] Data { get; set; }
        public DataManager.FileType Type { get; set; }
        public DataManager.SeriesType SeriesType { get; set; }



        /// <summary>
        /// Builds a DICOM record by encoding the whole file into memory. Type and SeriesType are
        /// always set to DICOM, and the three IDs are stored as given with no checks.
        /// </summary>
        public static DataFile Create(DicomFile file, string sopInstanceUID, int seriesID, int fileID)
        {
            DataFile ret = new DataFile();
            using (MemoryStream stream = new MemoryStream())
            {
                file.Save(stream);
                // ToArray copies the buffer, so Data stays valid after the using block disposes
                // the stream.
                ret.Data = stream.ToArray();
            }

            ret.SopInstanceUID = sopInstanceUID;
            ret.SeriesID = seriesID;
            ret.FileID = fileID;
            ret.Type = DataManager.FileType.DICOM;
            ret.SeriesType = DataManager.SeriesType.DICOM;
            return ret;
        }

        /// <summary>
        /// Parses Data back into a DicomFile, but only when Type is DICOM; every other FileType
        /// throws. A null Data fails in the MemoryStream constructor before any parsing.
        /// </summary>
        public DicomFile LoadDicom()
        {

            if (Type == DataManager.FileType.DICOM)
            {
                return DicomFile.Open(new MemoryStream(Data), FileReadOption.Default);

            }
            else
            {
                throw new System.Exception("Not DICOM data.");
            }
        }

    }


    abstract class DataManager
    {

        /// <summary>
        /// Kind of a single stored file, kept in DataFile.Type; LoadDicom accepts only the DICOM
        /// value.
        /// </summary>
        public enum FileType
        {
            DICOM,
            NIFTI,
            METADATA,
            MHDHEADER,
            MHDDATA,
            DATA
        }

        public enum ProcessResult
        {
            OK,
            FAILED,
            DUPLICATE
        }
        /// <summary>
        /// Kind of a whole series, kept in DataFile.SeriesType and returned by GetSeriesType.
        /// </summary>
        public enum SeriesType
        {
            DICOM,
            NIFTI,
            MHD,
            DATA
        }

        /// <summary>
        /// Plain settable flags. This class never reads or writes them, so their values come from
        /// whoever configures the instance.
        /// </summary>
        public bool CanImportDicom { get; set; }
        public bool CanImportNifti { get; set; }
        public bool CanDeleteSeries { get; set; }
        public bool CanDeletePatient { get; set; }
        public bool CanRenameSeries { get; set; }
        public bool CanExportSeries { get; set; }
        public bool CanImportData { get; set; }
        public bool CanImportImage { get; set; }
        public bool CanLinkSeries { get; set; }
        public bool CanVacuum { get; set; }

        public string ErrorMessage { get; set; }

        public DataConnection Connection { get; set; }

        public abstract DataTable GetPatients();

        public abstract DataTable GetSeries();

        /// <summary>
        /// Maps a modality code to the Mice type used to hold it: "CT" or "PT" gives Image4DFloat,
        /// "RTSTRUCT" gives RTStructCollection, and "DATA" gives DataCollection. An empty or
        /// whitespace-only code and any unlisted code return null. A null modality throws at Trim.
        /// </summary>
        public static Type GetMiceType(string modality)
        {
            if (modality.Trim().Length == 0)
            {
                return null;
            }
            // The match is exact and case-sensitive on the untrimmed string, because Trim is used
            // only for the emptiness test. For example, "ct" or "CT " falls to the default case
            // and gives null.
            switch (modality)
            {
                case "CT":
                    {
                        return typeof(Image4DFloat);
                    }
                case "NM":
                    {
                        return typeof(Image4DFloat);
                    }
                case "PX":
                    {
                        return typeof(Image4DFloat);
                    }
                case "US":
                    {
                        return typeof(Image4DFloat);
                    }
                case "CR":
                    {
                        return typeof(Image4DFloat);
                    }
                case "IO":
                    {
                        return typeof(Image4DFloat);
                    }
                case "DX":
                    {
                        return typeof(Image4DFloat);
                    }
                case "XA":
                    {
                        return typeof(Image4DFloat);
                    }
                case "MR":
                    {
                        return typeof(Image4DFloat);
                    }
                case "RTDOSE":
                    {
                        return typeof(Image4DFloat);
                    }
                case "PT":
                    {
                        return typeof(Image4DFloat);
                    }
                case "RTIMAGE":
                    {
                        return typeof(Image4DFloat);
                    }
                case "RTSTRUCT":
                    {
                        return typeof(RTStructCollection);
                    }
                case "REG":
                    {
                        return typeof(RegistrationCollection);
                    }
                case "OT":
                    {
                        return typeof(Image4DFloat);
                    }
                case "SEG":
                    {
                        return typeof(Image4DFloat);
                    }
                case "DATA":
                    {
                        return typeof(DataCollection);
                    }
                default:
                    {
                        return null;
                    }
            }

        }

        /// <summary>
        /// Gives the short type name for a modality, or "UNKNOWN" when GetMiceType returns null.
        /// For example, "MR" gives "Image4DFloat" and "XYZ" gives "UNKNOWN".
        /// </summary>
        public static string GetMiceTypeString(string modality)
        {
            Type t = DataManager.GetMiceType(modality);

            if (t != null)
            {
                return t.Name;
            }

            return "UNKNOWN";
        }

        public abstract bool TestConnection(out string version);

        public abstract bool CreateDB();

        public abstract void Batch(Dictionary<int, List<Mice.Nodes.NodeReadDicomDB>> batchDictionary, DevExpress.XtraTreeList.TreeList treeList);

        public abstract List<int> GetFileIDs(int seriesID, string fileType = null);

        public abstract List<DataFile> GetSeriesFiles(string seriesID);

        public abstract Mice.Types.MetaData GetMetaData(string seriesID);

        public abstract void GetPatientSeries(string patientID, DevExpress.XtraTreeList.TreeList treeList);

        public abstract List<int> GetLinkedSeries(string seriesID);

        public abstract List<int> GetLinkedSeries(string seriesID, params string[] modality);

        public abstract ProcessResult ImportDicomFile(DicomFile file, byte[] bytes, string seriesName);

        public abstract ProcessResult ImportDicomFile(DicomFile file, string seriesName);

        public abstract ProcessResult ImportNiftiFile(string seriesName, byte[] bytes, Mice.Types.MetaData metaData, out int seriesId);

        public abstract ProcessResult ImportImage4D(Mice.Types.Image4D image, out int seriesId);

        public abstract ProcessResult ImportData(Mice.Types.DataCollection data, int seriesId);

        public abstract ProcessResult ImportFileFast(DicomFile file, byte[] bytes, string seriesName);

        public abstract void AddLink(string seriesId, string linkedSeriesId);

        public abstract void BeginFastImport();

        public abstract void EndFastImport();

        public abstract bool IsEmpty();

        public abstract bool DeletePatient(string seriesID);

        public abstract bool DeleteSeries(string seriesID);

        public abstract bool RenameSeries(string seriesID, string name);

        public abstract void OpenConnection();

        public abstract void ExportSeries(string seriesID, string path);

        public abstract void CloseConnection();

        public abstract List<string> GetFileIDs();

        public abstract DataFile GetFile(string fileID);

        public abstract void Vacuum();

        public abstract bool RenameSeriesByUID(string seriesInstanceUID, string name);

        // TAGS
        public abstract bool AddSeriesTag(int seriesId, string title, string softwareID, string softwareName, string softwareDesc, string softwareVersion, object value, bool update = false);
        public abstract bool AddPatientTag(int patientId, string title, string softwareUID, string softwareName, string softwareDesc, string softwareVersion, object value, bool update = false);
        public abstract bool Update(out string updateLog);
        public abstract bool UpdateNeeded();
        public abstract DataTable GetSeriesTags(int seriesId);
        public abstract string GetSeriesName(int seriesId);
        public abstract DataTable GetpatientTags(int patientId);
        // TAGS
        public abstract SeriesType GetSeriesType(int seriesId);


        // Called when db is changed
        public static event EventHandler DBChanged;

        /// <summary>
        /// Static like the event, so BeginUpdate on any instance suppresses notices from all
        /// instances until some instance calls EndUpdate.
        /// </summary>
        private static bool updating = false;

        /// <summary>
        /// Raises DBChanged unless an update block is active. The null check keeps the call from
        /// throwing when no handler is attached.
        /// </summary>
        public void Changed()
        {
            if (!updating)
            {
                if (DBChanged != null)
                {
                    DBChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// This is not a counter. Two BeginUpdate calls followed by one EndUpdate already clear the
        /// flag and start raising events again.
        /// </summary>
        public void BeginUpdate()
        {
            updating = true;
        }

        /// <summary>
        /// Clears the flag before calling Changed, otherwise Changed would skip the event. It
        /// raises exactly one DBChanged even if nothing changed during the block.
        /// </summary>
        public void EndUpdate()
        {
            updating = false;
            Changed();
        }
    }


}
