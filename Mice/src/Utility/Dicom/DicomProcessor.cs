/*
 * Moves images, registrations and structure sets between the DICOM library's file objects and the
 * program's own types. Export goes through GetDicomFiles: GetSlices builds one file per slice of
 * each frame, with geometry and pixel bytes, and the file is then stamped with equipment, study,
 * series and patient tags. Import goes through ProcessImage, which keeps the largest
 * same-orientation group of a single series and dispatches on SOP class and modality to a builder.
 * The builder orders files by position along the slice normal and by time, then copies pixels
 * through AddFileToSlice or the dose adders. Registration and RTSTRUCT readers walk their
 * sequences into collections, and every field and method is static.
 */
using Dicom;
using Dicom.Imaging;
using Dicom.Imaging.Codec;
using Dicom.IO.Buffer;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.StringUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static Mice.Types.Registration;

namespace Mice.Utility.Dicom
{
    /// <summary>
    /// All entry points are static, so the class holds no per-call state; results come back as new
    /// lists, images or collections, and nothing is cached between calls.
    /// </summary>
    class DicomProcessor
    {
        /// <summary>
        /// Read from the executing assembly's version once, when the type is initialised, and
        /// appended to the SoftwareVersions value of every exported file by AddBasicInfo.
        /// </summary>
        static string softwareVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Written unchanged into the Manufacturer tag of every exported file; only AddBasicInfo
        /// reads it.
        /// </summary>
        static string manufacturer = "Example Vendor Ltd";

        /// <summary>
        /// Selects the SOP class, the Modality value and the modality-specific tag set written by
        /// AddBasicInfo; no other export step depends on the modality.
        /// </summary>
        public enum DicomExportModality { MR, CT, RTDOSE }

        #region DICOM Export
        /// <summary>
        /// Builds the files in memory and returns them unsaved, ordered by frame and then by slice,
        /// as GetSlices made them. The same study UID and series UID go into every file of one
        /// call, so the list forms a single series. A second call for the same image yields new
        /// UIDs.
        /// </summary>
        static public List<DicomFile> GetDicomFiles(Image4D image, DicomExportModality modality, bool forceIntegers,bool sliceWiseSlopeIntercept)
        {
            // The image name doubles as the series description written by AddSeriesInfo and,
            // through AddBasicInfo, as the protocol name for MR and CT.
            string seriesid = image.Name;

            // The UID is drawn once per call, before the loop, so each slice file shares it;
            // drawing it inside the loop would split the output into one series per file.
            string seriesUID = DicomHelper.GetUID();
            // Date drops the stored time of day, and GenerateDateTime then adds the current clock
            // time, so the written times reflect when the export ran, on the original series day.
            DateTime seriesDateTime = image.Metadata.SeriesDateTime.Date;
            DateTime seriesDateTimeStart = GenerateDateTime(seriesDateTime);
            // Study and series starts are generated separately from the clock and may differ by a
            // few ticks.
            DateTime studyDateTimeStart = GenerateDateTime(seriesDateTime);
            // The study UID is also drawn once per call, so each export starts a new study as well
            // as a new series.
            string studyUID = DicomHelper.GetUID();

            // GetSlices creates the file objects and fills geometry, timing and pixel data; the
            // loop below only appends the remaining descriptive tags to those same datasets, so it
            // has to run on its result.
            List<DicomFile> dcmFiles = GetSlices(image);
            foreach (DicomFile file in dcmFiles)
            {
                // Basic info also sets the file meta SOP class and transfer syntax, which
                // GetSlices leaves unset; GetSlices sets only the meta instance UID.
                AddBasicInfo(file, image.Name, modality);
                AddStudyInfo(file, studyDateTimeStart, seriesUID);
                // The study UID is passed where the series UID is expected, and the other way
                // round in AddStudyInfo.
                AddSeriesInfo(file, seriesDateTimeStart, seriesid, studyUID, 1);
                // Patient tags come from the image's metadata object and are the same for every
                // slice.
                AddPatientInfo(file, image.Metadata);
            }

            return dcmFiles;
        }

        #region DICOM

        /// <summary>
        /// Copies the seven patient fields from the metadata object as they are, with no
        /// formatting, so any formatting the tags need has to be present in the metadata already.
        /// The frame of reference is added only when it holds more than whitespace.
        /// </summary>
        static private void AddPatientInfo(DicomFile file, MetaData patientData)
        {
            file.Dataset.Add(DicomTag.PatientID, patientData.PatientID);
            file.Dataset.Add(DicomTag.PatientName, patientData.PatientName);
            file.Dataset.Add(DicomTag.PatientBirthDate, patientData.PatientBirthDate);
            file.Dataset.Add(DicomTag.PatientSex, patientData.PatientSex);
            file.Dataset.Add(DicomTag.PatientAge, patientData.PatientAge);
            file.Dataset.Add(DicomTag.PatientWeight, patientData.PatientWeight);
            file.Dataset.Add(DicomTag.PatientPosition, patientData.PatientPosition);
            // FrameOfReferenceUID is written only when it is not blank; a null value would throw
            // on Trim.
            if (patientData.FrameOfReferenceUID.Trim() != "")
            {
                file.Dataset.Add(DicomTag.FrameOfReferenceUID, patientData.FrameOfReferenceUID);
            }
        }

        /// <summary>
        /// The date tag receives the DateTime itself while the time tag receives a formatted
        /// string. The pattern writes hours, minutes, seconds and six fraction digits with no
        /// separators, so 14:03:07.123456 becomes "140307.123456".
        /// </summary>
        static private void AddSeriesInfo(DicomFile file, DateTime seriesDateTime, string seriesDescription, string seriesUID, int seriesNumber)
        {
            file.Dataset.Add(DicomTag.SeriesDate, seriesDateTime);
            file.Dataset.Add(DicomTag.SeriesTime, seriesDateTime.ToString("HHmmss.ffffff"));
            file.Dataset.Add(DicomTag.SeriesInstanceUID, seriesUID);
            file.Dataset.Add(DicomTag.SeriesDescription, seriesDescription);
            // GetDicomFiles passes 1 here, so every exported series carries series number 1.
            file.Dataset.Add(DicomTag.SeriesNumber, seriesNumber);
        }

        /// <summary>
        /// Mirrors AddSeriesInfo: the DateTime goes into the date tag and the same value, formatted
        /// with microseconds, into the time tag. The description is a fixed marker string rather
        /// than anything read from the image.
        /// </summary>
        static private void AddStudyInfo(DicomFile file, DateTime studyDateTime, string studyUID)
        {
            file.Dataset.Add(DicomTag.StudyDate, studyDateTime);
            file.Dataset.Add(DicomTag.StudyTime, studyDateTime.ToString("HHmmss.ffffff"));
            file.Dataset.Add(DicomTag.StudyInstanceUID, studyUID);
            file.Dataset.Add(DicomTag.StudyDescription, "NOT FOR CLINICAL USE");
        }

        /// <summary>
        /// Writes the tags that do not depend on slice geometry: derivation and equipment
        /// identification, the character set, and a modality branch that sets the SOP class in both
        /// the file meta and the dataset. The transfer syntax is set after the switch, so it
        /// applies whichever branch ran.
        /// </summary>
        static private void AddBasicInfo(DicomFile file, string protocolName, DicomExportModality modality)
        {
            DicomDataset dataSet = file.Dataset;

            // The backslash, escaped in C#, separates the two values of this multi-valued string,
            // as DICOM requires for more than one value.
            dataSet.Add(DicomTag.ImageType, "DERIVED\\SECONDARY");
            dataSet.Add(DicomTag.Manufacturer, manufacturer);
            dataSet.Add(DicomTag.ManufacturerModelName, "MICE Toolkit");
            // The assembly version read at type initialisation is appended after a fixed label to
            // form the software version value.
            dataSet.Add(DicomTag.SoftwareVersions, "MICE Toolkit " + softwareVersion);
            dataSet.Add(DicomTag.DerivationDescription, "Processed in MICE Toolkit");
            dataSet.Add(DicomTag.SpecificCharacterSet, "ISO_IR 100");


            // The switch has no default branch, so a value outside the three enum members would
            // leave the file with only the common tags and no SOP class.
            switch (modality)
            {
                case DicomExportModality.MR:

                    // Each branch sets the file meta SOP class and the dataset SOP class to the
                    // same UID, keeping meta and dataset in step.
                    file.FileMetaInfo.MediaStorageSOPClassUID = DicomUID.MRImageStorage;
                    dataSet.Add(DicomTag.SOPClassUID, DicomUID.MRImageStorage);
                    dataSet.Add(DicomTag.Modality, "MR");
                    dataSet.Add(DicomTag.MRAcquisitionType, "2D");
                    dataSet.Add(DicomTag.RescaleType, "US");
                    dataSet.Add(DicomTag.ProtocolName, protocolName);
                    dataSet.Add(DicomTag.ScanningSequence, "RM");
                    dataSet.Add(DicomTag.SequenceVariant, "NONE");
                    // These MR tags are added with empty values, so they are present in the
                    // dataset without content rather than absent.
                    dataSet.Add(DicomTag.ScanOptions, "");
                    dataSet.Add(DicomTag.RepetitionTime, "");
                    dataSet.Add(DicomTag.EchoTime, "");
                    dataSet.Add(DicomTag.EchoTrainLength, "");
                    dataSet.Add(DicomTag.InversionTime, "");
                    dataSet.Add(DicomTag.TriggerTime, "");

                    break;

                case DicomExportModality.CT:

                    file.FileMetaInfo.MediaStorageSOPClassUID = DicomUID.CTImageStorage;
                    dataSet.Add(DicomTag.SOPClassUID, DicomUID.CTImageStorage);
                    dataSet.Add(DicomTag.Modality, "CT");
                    // RescaleType is written as HU for CT and US for MR, while AddPixelData writes
                    // a slope of 1 and an intercept of 0, so stored integers are read back
                    // unscaled.
                    dataSet.Add(DicomTag.RescaleType, "HU");
                    dataSet.Add(DicomTag.KVP, "0");
                    dataSet.Add(DicomTag.ProtocolName, protocolName);

                    break;

                case DicomExportModality.RTDOSE:

                    file.FileMetaInfo.MediaStorageSOPClassUID = DicomUID.RTDoseStorage;
                    dataSet.Add(DicomTag.SOPClassUID, DicomUID.RTDoseStorage);
                    dataSet.Add(DicomTag.Modality, "RTDOSE");
                    // The RTDOSE branch writes dose units, type and summation type but no
                    // ProtocolName, so the name passed in is dropped for this modality.
                    dataSet.Add(DicomTag.DoseUnits, "GY");
                    dataSet.Add(DicomTag.DoseType, "PHYSICAL");
                    dataSet.Add(DicomTag.DoseComment, "");
                    dataSet.Add(DicomTag.DoseSummationType, "PLAN");

                    break;


            }
            // Implicit little endian is required because the pixel buffer is written raw.
            file.FileMetaInfo.TransferSyntax = DicomTransferSyntax.ImplicitVRLittleEndian;
        }
        #endregion
        #region Pixel data

        /// <summary>
        /// Appends one frame of pixel bytes for slice z of time point t to a dataset that GetSlices
        /// has already given its size and bit depth through AddBasicPixelInfo, then writes an
        /// identity rescale.
        /// </summary>
        static void AddPixelData(DicomDataset dicomDataset, Image4D image, int z, int t)
        {
            DicomPixelData pixelData;
            // The true argument asks the library for a new pixel-data element in this dataset
            // rather than reading an existing one; the file has none yet at this point.
            pixelData = DicomPixelData.Create(dicomDataset, true);

            // The byte range is the start and end voxel index of slice z in frame t.
            int index = image.GetFirstIndexFrame(t) + image.GetFirstIndexSlice(z);
            // Both indices add the frame offset, so for t = 1 the range starts one whole volume
            // into the voxel array; the pair is handed to GetVoxelsAsBytes as the slice bounds.
            int indexE = image.GetFirstIndexFrame(t) + image.GetLastIndexSlice(z);


            // Slope 1 and intercept 0 mean the written integers are the voxel values themselves;
            // no scaling is computed from the data.
            double slope = 1.0;
            double intercept = 0.0;



            MemoryByteBuffer buffer = null;
            // Only boolean images are written; any other type throws before pixel data is added.
            if (image.GetType() == typeof(Image4DBool))
            {
                Image4DBool volBool = (Image4DBool)image;

                // The returned bytes become the frame's buffer as they are, with no conversion in
                // this method.
                buffer = new MemoryByteBuffer(volBool.GetVoxelsAsBytes(index, indexE));
            }
            else
            {
                throw new Exception("Unsupported image4d type.");
            }
            // One frame is appended per call, and GetSlices calls this once per file, so each
            // exported file holds exactly one frame.
            pixelData.AddFrame(buffer);

            // The custom format gives up to twelve decimals, drops trailing zeros and uses a dot
            // through the invariant culture, so 1.0 becomes "1" and 0.25 becomes "0.25" on any
            // machine locale.
            dicomDataset.Add(DicomTag.RescaleSlope, slope.ToString("0.############", CultureInfo.InvariantCulture));
            dicomDataset.Add(DicomTag.RescaleIntercept, intercept.ToString("0.############", CultureInfo.InvariantCulture));
        }

        #endregion

        #region Slices

        /// <summary>
        /// Frames form the outer loop and slices the inner one, so the file for frame f and slice z
        /// sits at list index f * SizeZ + z. With 40 slices, frame 2 slice 5 is item 85.
        /// </summary>
        private static List<DicomFile> GetSlices(Image4D image)
        {
            DateTime seriesDateTime = image.Metadata.SeriesDateTime.Date;

            List<DicomFile> res = new List<DicomFile>();
            // This start time comes from its own clock read, separate from the ones in
            // GetDicomFiles, so acquisition and content times may differ by a few ticks from the
            // series and study times.
            DateTime seriesDateTimeStart = GenerateDateTime(seriesDateTime);
            DateTime date;
            // TimeOffset is indexed with f, so it has to hold at least SizeT entries.
            for (int f = 0; f < image.SizeT; f++)
            {
                // Acquisition and content times are the series start plus the frame offset, so
                // time points keep their spacing in the output.
                date = seriesDateTimeStart + image.TimeOffset[f];
                for (int z = 0; z < image.SizeZ; z++)
                {
                    // Every slice of every frame gets a fresh SOP instance UID.
                    DicomUID uid = DicomHelper.GetUIDTag();
                    // AddBasicPixelInfo runs before AddPixelData, so the dataset already describes
                    // the pixel layout when the pixel element is created from it.
                    DicomFile fileRes = new DicomFile();
                    AddBasicPixelInfo(fileRes, image);
                    AddPixelData(fileRes.Dataset, image, z, f);

                    // The slice origin is the centre of voxel (0, 0, z).
                    Vector3 pos = image.GetCenterOfVoxel(0, 0, z);

                    // ImageOrientationPatient takes the first column of Orientation as the row
                    // direction and the second column as the column direction, each as x, y, z. An
                    // identity matrix writes 1, 0, 0, 0, 1, 0, and the third column is not
                    // written.
                    string[] orient = new string[] { image.Orientation[0, 0].ToString("0.############", CultureInfo.InvariantCulture), image.Orientation[1, 0].ToString("0.############", CultureInfo.InvariantCulture), image.Orientation[2, 0].ToString("0.############", CultureInfo.InvariantCulture), image.Orientation[0, 1].ToString("0.############", CultureInfo.InvariantCulture), image.Orientation[1, 1].ToString("0.############", CultureInfo.InvariantCulture), image.Orientation[2, 1].ToString("0.############", CultureInfo.InvariantCulture) };
                    // The position is formatted with the invariant culture like the other decimal
                    // strings, so every slice origin is written with a dot as the decimal
                    // separator.
                    string[] position = new string[] { pos[0].ToString("0.############", CultureInfo.InvariantCulture), pos[1].ToString("0.############", CultureInfo.InvariantCulture), pos[2].ToString("0.############", CultureInfo.InvariantCulture) };

                    // The same UID object goes into the file meta here and into the dataset's
                    // SOPInstanceUID below, so both name the same instance.
                    fileRes.FileMetaInfo.MediaStorageSOPInstanceUID = uid;


                    fileRes.Dataset.Add(DicomTag.ImagePositionPatient, position);
                    fileRes.Dataset.Add(DicomTag.ImageOrientationPatient, orient);


                    fileRes.Dataset.Add(DicomTag.SOPInstanceUID, uid);
                    // Acquisition and content stamps both use date, which already includes the
                    // frame offset, so all slices of one frame share these values.
                    fileRes.Dataset.Add(DicomTag.AcquisitionDate, date);
                    fileRes.Dataset.Add(DicomTag.AcquisitionTime, date.ToString("HHmmss.ffffff"));
                    fileRes.Dataset.Add(DicomTag.AcquisitionNumber, "");
                    fileRes.Dataset.Add(DicomTag.ContentDate, date);
                    fileRes.Dataset.Add(DicomTag.ContentTime, date.ToString("HHmmss.ffffff"));
                    // Creation date and creation time each call GenerateDateTime, so they rest on
                    // two more clock reads that can differ from the acquisition stamps and from
                    // each other by the time that passed between calls.
                    fileRes.Dataset.Add(DicomTag.InstanceCreationDate, GenerateDateTime(seriesDateTime));
                    fileRes.Dataset.Add(DicomTag.InstanceCreationTime, GenerateDateTime(seriesDateTime).ToString("HHmmss.ffffff"));
                    // Accession number and referring physician are written empty, present without
                    // a value.
                    fileRes.Dataset.Add(DicomTag.AccessionNumber, "");
                    fileRes.Dataset.Add(DicomTag.ReferringPhysicianName, "");
                    // Instance numbers restart at 0 for each frame, so different time points
                    // repeat the same numbers.
                    fileRes.Dataset.Add(DicomTag.InstanceNumber, z.ToString());

                    res.Add(fileRes);
                }
            }
            return res;
        }

        /// <summary>
        /// Describes the slice grid: SizeY becomes Rows and SizeX Columns, in-plane spacing comes
        /// from the X and Y voxel sizes, and the pixel format is fixed at one unsigned 16-bit
        /// monochrome sample whatever the image type.
        /// </summary>
        private static void AddBasicPixelInfo(DicomFile file, Image4D image)
        {
            // MONOCHROME2 means higher stored values display brighter, which fits the single
            // unsigned sample described by the tags below.
            file.Dataset.Add(DicomTag.PhotometricInterpretation, "MONOCHROME2");
            // Rows and Columns are cast to ushort, which wraps sizes above 65535.
            file.Dataset.Add(DicomTag.Rows, (ushort)image.SizeY);
            file.Dataset.Add(DicomTag.Columns, (ushort)image.SizeX);
            // The two spacing values are written X first, then Y, each with the same
            // twelve-decimal invariant format.
            file.Dataset.Add(DicomTag.PixelSpacing, image.VoxelSizeX.ToString("0.############", CultureInfo.InvariantCulture), image.VoxelSizeY.ToString("0.############", CultureInfo.InvariantCulture));
            // VoxelSizeZ feeds both SpacingBetweenSlices and SliceThickness, so a reader taking
            // either tag gets the same Z size back.
            file.Dataset.Add(DicomTag.SpacingBetweenSlices, image.VoxelSizeZ.ToString("0.############", CultureInfo.InvariantCulture));
            file.Dataset.Add(DicomTag.SliceThickness, image.VoxelSizeZ.ToString("0.############", CultureInfo.InvariantCulture));
            // Sixteen bits stored in sixteen allocated, high bit 15 (stored minus one) and pixel
            // representation 0 for unsigned describe one layout, so the four values need to change
            // together.
            file.Dataset.Add(DicomTag.BitsStored, (ushort)16);
            file.Dataset.Add(DicomTag.BitsAllocated, (ushort)16);
            file.Dataset.Add(DicomTag.SamplesPerPixel, (ushort)1);
            file.Dataset.Add(DicomTag.HighBit, (ushort)15);
            file.Dataset.Add(DicomTag.PlanarConfiguration, (ushort)0);
            file.Dataset.Add(DicomTag.PixelRepresentation, (ushort)0);
        }

            #endregion


        /// <summary>
        /// This keeps the date part of baseDate and takes the current time of day, so each call can
        /// differ slightly.
        /// </summary>
        static private DateTime GenerateDateTime(DateTime baseDate)
        {
            // Every caller passes a date with a zero time of day, so the sum lands on that day:
            // midnight plus 09:15:30.5 gives 09:15:30.5 on the base date.
            return baseDate + DateTime.Now.TimeOfDay;
        }

        #endregion


        // Process single dicom slice
        public static Image4DFloat ProcessImage(DicomFile dcmFile)
        {
            // Wraps the file in a one-item list and reads it with no node, so warnings are not
            // logged and CheckDistanceDelta counts no small deviations.
            var files = new List<DicomFile>() { dcmFile };
            return ProcessImage(files);
        }

        /// <summary>
        /// A call with a file and a node binds here rather than to the overload with an optional
        /// tag set, because C# prefers the candidate that needs no default argument. Both reach the
        /// list overload with a null tag set.
        /// </summary>
        public static Image4DFloat ProcessImage(DicomFile dcmFile, Node node)
        {
            var files = new List<DicomFile>() { dcmFile };
            return ProcessImage(files, node, null);
        }

        /// <summary>
        /// Passes a null node and a null tag set; the builders turn the null tag set into
        /// DicomTagsSet.All.
        /// </summary>
        public static Image4DFloat ProcessImage(List<DicomFile> dcmFiles)
        {
            return ProcessImage(dcmFiles, null, null);
        }

        public static Image4DFloat ProcessImage(DicomFile dcmFile, Node node, DicomTagsSet tagsSet = null)
        {
            var files = new List<DicomFile>() { dcmFile };
            return ProcessImage(files, node, tagsSet);
        }

        /// <summary>
        /// Filters the input down to one orientation group of one series, then picks a builder. The
        /// first file decides the reference series UID and the modality, and a parametric map is
        /// recognised by SOP class before the modality switch. Files outside the largest
        /// orientation group are dropped silently, while a file from another series that has a
        /// usable orientation throws.
        /// </summary>
        public static Image4DFloat ProcessImage(List<DicomFile> dcmFiles, Node node, DicomTagsSet tagsSet = null)
        {
            // An empty list is rejected before the first file is read for its series UID and
            // modality.
            if (dcmFiles.Count == 0)
                throw new Exception("No files to process.");

            // The series UID of the first file is the one every kept file must share.
            string seriesuid = dcmFiles[0].Dataset.Get<string>(DicomTag.SeriesInstanceUID, "");

            Dictionary<int, List<DicomFile>> fileOrientations;
            List<DicomFile> validFiles;

            fileOrientations = new Dictionary<int, List<DicomFile>>();
            // Modality comes from the first file only; every other file is read with the same
            // orientation rule and the same builder, whatever its own Modality tag says.
            string modality = GetModality(dcmFiles[0]);
            // The one-element placeholder is replaced for every file. A file whose orientation tag
            // holds a single value also yields length 1 and is skipped in the same way.
            double[] o = new double[1];
            foreach (DicomFile file in dcmFiles)
            {
                // Nuclear medicine orientation comes from coded patient position rather than
                // ImageOrientationPatient. Files without orientation get axial identity.
                if (modality != "NM")
                {
                    // The default is the axial identity, so files without ImageOrientationPatient
                    // land in one group together with true axial files.
                    o = file.Dataset.Get<double[]>(DicomTag.ImageOrientationPatient, new double[] { 1, 0, 0, 0, 1, 0 });
                }
                else
                {
                    o = GetNMOrientation(file);
                }
                // An orientation array of length 1 is the initial placeholder and is never
                // grouped. Every real orientation has six values.
                if (o.Length != 1)
                {
                    // Worked example with a dot decimal separator: 1, 0, 0, 0, 1, 0 joins to
                    // "1.0000.0000.0000.0001.0000.000", and 0.99996 rounds to "1.000", so it
                    // hashes the same.
                    int h = GetOrientHash(o);
                    if (!fileOrientations.ContainsKey(h))
                    {
                        fileOrientations.Add(h, new List<DicomFile>());
                    }
                    fileOrientations[h].Add(file);

                    // A second series raises an error only for files whose orientation was usable.
                    if (!(file.Dataset.Get<string>(DicomTag.SeriesInstanceUID, "")).Equals(seriesuid))
                    {
                        // The check compares only the files passed in against the first file's
                        // series UID; the message's mention of a directory comes from how callers
                        // gather the files.
                        throw new Exception("Only one series per directory.");
                    }
                }
            }

            // The count starts at 0, so any non-empty group beats it; with no groups at all,
            // validFiles stays empty.
            int maxFilesForHash = 0;
            validFiles = new List<DicomFile>();
            // Files are grouped by rounded orientation, and the largest group is kept, so scout or
            // localizer slices at other angles are dropped. On a tie the group seen first wins.
            foreach (KeyValuePair<int, List<DicomFile>> kvp in fileOrientations)
            {
                if (kvp.Value.Count > maxFilesForHash)
                {
                    maxFilesForHash = kvp.Value.Count;
                    validFiles = kvp.Value;
                }
            }

            // Replacing the parameter changes only this method's view, and the caller's list keeps
            // every file. From here dcmFiles[0] may be a different file from the one that supplied
            // the series UID and modality.
            if (validFiles.Count != dcmFiles.Count)
            {
                dcmFiles = validFiles;
            }

            // An empty result here means no file yielded a usable orientation, since every group
            // is created together with its first file.
            if (dcmFiles.Count == 0)
            {
                throw new Exception("No valid files to read, please check the type of series you are importing.");
            }

            // Parametric maps are detected by SOP class before modality, and only the first file
            // is read.
            if (dcmFiles[0].Dataset.GetSingleValue<DicomUID>(DicomTag.SOPClassUID) == DicomUID.ParametricMapStorage)
            {
                // A parametric map skips the modality switch and reads only the first kept file,
                // so only the data inside that one file is used.
                return BuildFileArrayPM(dcmFiles[0], tagsSet);
            }
            else
            {
                // The string must match exactly, in upper case as written. Most image modalities
                // share BuildFileArray, RTDOSE, RTIMAGE and NM have their own builders, and
                // anything else, including an empty Modality, throws.
                switch (modality)
                {
                    case "CT":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "MR":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "PX":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "US":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "CR":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "IO":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "DX":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "XA":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "RTDOSE":
                        return BuildFileArrayRTDOSE(dcmFiles, node, tagsSet);
                    case "RTIMAGE":
                        // RT portal images are read from the first file only, as a single slice.
                        return BuildFileArrayRTIMAGE(dcmFiles[0], node, tagsSet);
                    case "PT":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "NM":
                        return BuildFileArrayNM(dcmFiles, node, tagsSet);
                    case "SEG":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    case "OT":
                        return BuildFileArray(dcmFiles, node, tagsSet);
                    default:
                        throw new Exception("Unsupported modality :" + modality);
                }
            }
        }

        #region NM

        /// <summary>
        /// Uses the detector's ImagePositionPatient as the file's position, so all NM slice
        /// ordering in BuildFileArrayNM rests on the first detector item of each file.
        /// </summary>
        static double[] GetNMPosition(DicomFile file)
        {
            // The NM position comes from the first item of the detector information sequence.
            DicomSequence ads = file.Dataset.Get<DicomSequence>(DicomTag.DetectorInformationSequence, 0);
            double[] position = ads.Items[0].Get<double[]>(DicomTag.ImagePositionPatient, 0);
            return position;
        }

        /// <summary>
        /// This maps the coded gantry relationship and orientation onto one of eight fixed cosine
        /// sets. The default is head first supine when the codes are absent or unrecognised.
        /// </summary>
        static double[] GetNMOrientation(DicomFile file)
        {
            // Direction cosines for useful patient orientations
            Dictionary<string, double[]> patientOrientations = new Dictionary<string, double[]>();
            // Each entry lists the row direction cosines and then the column direction cosines,
            // the six-value order of ImageOrientationPatient, so the chosen array can go straight
            // into Image4D.CosinesToMatrix. HeadFirstSupine equals the axial identity that
            // ProcessImage uses as its default.
            patientOrientations.Add("FeetFirstDecubitusLeft",   new double[] {0, 1, 0,-1, 0, 0});
            patientOrientations.Add("FeetFirstDecubitusRight",  new double[] {0,-1, 0, 1, 0, 0});
            patientOrientations.Add("FeetFirstProne",           new double[] {1, 0, 0, 0,-1, 0});
            patientOrientations.Add("FeetFirstSupine",          new double[] {-1,0, 0, 0, 1, 0});
            patientOrientations.Add("HeadFirstDecubitusLeft",   new double[] {0, 1, 0, 1, 0, 0});
            patientOrientations.Add("HeadFirstDecubitusRight",  new double[] {0,-1, 0,-1, 0, 0});
            patientOrientations.Add("HeadFirstProne",           new double[] {-1,0, 0, 0,-1, 0});
            patientOrientations.Add("HeadFirstSupine",          new double[] {1, 0, 0, 0, 1, 0});

            // Only a gantry code of f-10480, compared without regard to case, changes the prefix.
            // A missing sequence, a first item without a code value, or any other code keeps
            // HeadFirst.
            string key = "HeadFirst";
            if (file.Dataset.Contains(DicomTag.PatientGantryRelationshipCodeSequence))
            {
                DicomSequence ads = file.Dataset.Get<DicomSequence>(DicomTag.PatientGantryRelationshipCodeSequence, 0);
                if (ads.Items[0].Contains(DicomTag.CodeValue))
                {
                    if (ads.Items[0].Get<string>(DicomTag.CodeValue, 0).ToLower() == "f-10480")
                    {
                        key = "FeetFirst";
                    }
                }
            }

            // The suffix changes only for orientation code f-10450 together with one of three
            // modifier codes; any other code, or that code with an unknown or missing modifier,
            // keeps Supine. Example: no gantry sequence plus f-10450 with modifier f-10319 gives
            // HeadFirstDecubitusLeft, which maps to 0, 1, 0, 1, 0, 0.
            string position = "Supine";
            if (file.Dataset.Contains(DicomTag.PatientOrientationCodeSequence))
            {
                DicomSequence ads = file.Dataset.Get<DicomSequence>(DicomTag.PatientOrientationCodeSequence, 0);
                if (ads.Items[0].Contains(DicomTag.CodeValue))
                {
                    string value = ads.Items[0].Get<string>(DicomTag.CodeValue, 0);
                    if (value.ToLower() == "f-10450")
                    {
                        if (ads.Items[0].Contains(DicomTag.PatientOrientationModifierCodeSequence))
                        {
                            // The modifier sequence is read twice, once for the presence check and
                            // once for the value, and both reads take its first item only.
                            if (ads.Items[0].Get<DicomSequence>(DicomTag.PatientOrientationModifierCodeSequence, 0).Items[0].Contains(DicomTag.CodeValue))
                            {
                                string modifier = ads.Items[0].Get<DicomSequence>(DicomTag.PatientOrientationModifierCodeSequence, 0).Items[0].Get<string>(DicomTag.CodeValue, 0);
                                if (modifier.ToLower() == "f-10310")
                                {
                                    position = "Prone";
                                }
                                else if (modifier.ToLower() == "f-10319")
                                {
                                    position = "DecubitusLeft";
                                }
                                else if (modifier.ToLower() == "f-10317")
                                {
                                    position = "DecubitusRight";
                                }
                            }
                        }
                    }
                }
            }

            // The key is always one of the eight entries, because both parts fall back to
            // defaults.
            return patientOrientations[key + position];
        }

        #endregion

        // Gets the modality from a dicom file
        public static string GetModality(DicomFile dcmFile)
        {
            // A missing Modality gives the empty default, which ProcessImage's switch reports as
            // an unsupported modality with nothing after the colon.
            return dcmFile.Dataset.Get<string>(DicomTag.Modality, "");
        }

        // Gets a identifier of the orientation for sorting
        private static Int32 GetOrientHash(double[] o)
        {
            // Each cosine is rounded to 3 decimals before hashing, so orientations that differ by
            // less than 0.0005 fall into the same group. The current culture's decimal separator
            // is used.
            return (o[0].ToString("0.000") + o[1].ToString("0.000") + o[2].ToString("0.000") + o[3].ToString("0.000") + o[4].ToString("0.000") + o[5].ToString("0.000")).GetHashCode();
        }

        /// <summary>
        /// The result is always true; invalid spacing is reported by throwing.
        /// </summary>
        private static bool CheckDistanceDelta(double[] distances, Node node)
        {
            // Expects the positions of distinct slices. The array is sorted in place, and
            // BuildFileArray later reads the first two entries of the same array as the lowest two
            // positions.
            int tlen = distances.Length;
            // Two decimals means steps are compared to the nearest 0.01, so 2.499 and 2.501 both
            // round to 2.50 and count as equal.
            int prec = 2;
            int errors = 0;
            // The tolerance is 20 % of the number of positions. Example: 50 positions allow 10
            // small mismatches before failing.
            double tolerance = tlen * 0.2;
            // Zero or one position has no step to compare, so the method returns true without
            // sorting.
            if (tlen > 1)
            {
                // Check time distance delta consistency
                Array.Sort(distances);
                // The first step is the reference spacing, rounded to 2 decimals, so every other
                // step must match it to 0.01.
                double deltaReference = Math.Round(distances[1] - distances[0], prec);
                // Worked example with positions 0, 2.5, 5.0, 7.49 and 10.5: the reference is 2.50.
                // The step 2.49 differs by 0.01, within 0.05, so it is only logged and, with a
                // node, counted. The step 3.01 differs by 0.51 and throws. The reference comes
                // from the lowest pair, so every later step is measured against that first gap.
                for (int i = 0; i < tlen - 1; i++)
                {
                    if (Math.Round(distances[i + 1] - distances[i], prec) != deltaReference)
                    {
                        // exception error
                        if (Math.Abs(distances[i + 1] - distances[i] - deltaReference) > 0.05)
                        {
                            throw new Exception("Invalid slice spacing, reference delta: " + deltaReference.ToString("0.00000") + " , delta for slice " + (i + 1).ToString() + ": " + Math.Round(distances[i + 1] - distances[i], 4).ToString("0.00000"));
                        }
                        else
                        {
                            // Without a node nothing is logged or counted, so a run with no node
                            // fails only on a deviation above 0.05.
                            if (node != null)
                            {
                                node.Log("WARNING: Invalid slice spacing, reference delta: " + deltaReference.ToString("0.00000") + " , delta for slice " + (i + 1).ToString() + ": " + Math.Round(distances[i + 1] - distances[i], 4).ToString("0.00000"));
                                errors++;
                                // The count has to exceed the tolerance: with 50 positions the
                                // tolerance is 10.0, so the eleventh logged deviation throws. With
                                // 4 positions the tolerance is 0.8, so the first deviation already
                                // throws.
                                if (errors > tolerance)
                                {
                                    throw new Exception("Could not parse series correctly, inconsistent spacing between slices.");
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        // Gets a 3D array from a dicom file array, which might be multiframe
        private static Image4DFloat BuildFileArrayRTIMAGE(DicomFile dcmFile, Node node, DicomTagsSet tagsSet = null)
        {
            // A null tag set falls back to DicomTagsSet.All, as in every builder here.
            DicomTagsSet tags = tagsSet ?? DicomTagsSet.All;

            double[] rtimagepos = dcmFile.Dataset.Get<double[]>(DicomTag.RTImagePosition, 0);
            // The RT image plane position gives X and Y only; Z is set to 0 with identity
            // orientation.
            Vector3 start = new Vector3(rtimagepos[0], rtimagepos[1], 0);

            // ImagePlanePixelSpacing supplies both in-plane voxel sizes, index 0 for X and index 1
            // for Y, with the Z size fixed at 1.
            double[] pixelsz = dcmFile.Dataset.Get<double[]>(DicomTag.ImagePlanePixelSpacing, 0);
            MetaData meta = new MetaData(1);
            meta.AddDicomInfo(dcmFile.Dataset, tags);
            // Columns become the X size and Rows the Y size, with one slice and one time point at
            // offset zero. The image takes its name from RTImageName, or "No Name" when that tag
            // is missing.
            Image4DFloat outImage = Image4DFloat.CreateEmpty(dcmFile.Dataset.Get<string>(DicomTag.RTImageName, "No Name"), dcmFile.Dataset.Get<ushort>(DicomTag.Columns, 0), dcmFile.Dataset.Get<ushort>(DicomTag.Rows, 0), 1, 1, pixelsz[0], pixelsz[1], 1, start, Matrix3.Identity, meta, new TimeSpan[] { TimeSpan.Zero });
            // The single file fills slice 0 of time point 0 through the same pixel copy and
            // rescale used for other images.
            AddFileToSlice(dcmFile, 0, 0, outImage);
            return outImage;
        }
        /// <summary>
        /// Reads RT dose files into one summed grid. Files are first limited to those referencing
        /// one plan, then to a single whole-plan file if one is present. Geometry then comes either
        /// from the first file's GridFrameOffsetVector for multi-frame grids, or from sorting
        /// single-frame files along the slice normal. Pixels are added rather than assigned, so the
        /// remaining files accumulate.
        /// </summary>
        private static Image4DFloat BuildFileArrayRTDOSE(List<DicomFile> dcmFiles, Node node, DicomTagsSet tagsSet = null)
        {
            DicomTagsSet tags = tagsSet ?? DicomTagsSet.All;

            bool isplanfile = false;

            // Keyed by the referenced plan's SOP instance UID; files with no plan reference share
            // the empty key.
            Dictionary<string, List<DicomFile>> filesByPlan = new Dictionary<string, List<DicomFile>>();
            foreach (DicomFile file in dcmFiles)
            {
                DicomSequence refplanSeq = file.Dataset.Get<DicomSequence>(DicomTag.ReferencedRTPlanSequence, null);
                string sop = "";
                if (refplanSeq != null)
                {
                    // Only the first referenced plan of each file is considered, trimmed before it
                    // becomes the key.
                    sop = refplanSeq.Items[0].Get<string>(DicomTag.ReferencedSOPInstanceUID, 0).Trim();
                }

                if (!filesByPlan.ContainsKey(sop))
                {
                    filesByPlan.Add(sop, new List<DicomFile>());
                }
                filesByPlan[sop].Add(file);
            }

            if (filesByPlan.Count > 1 && node != null)
            {
                // The warning names the key of the group that is kept, the same entry chosen just
                // below.
                node.Log("Warning! The files refers to multiple plans, will only use files belonging to plan with SOP: " + filesByPlan.First().Key);
            }

            // Only the group for the first plan reference seen is kept. Files without a plan
            // reference form the group with an empty key.
            dcmFiles = filesByPlan.First().Value;

            // isplanfile is set when any file in the kept group has summation type PLAN, compared
            // after trimming and without regard to case.
            foreach (DicomFile file in dcmFiles)
            {
                if (file.Dataset.Contains(DicomTag.DoseSummationType) && file.Dataset.GetSingleValueOrDefault<string>(DicomTag.DoseSummationType, "").Trim().ToLower() == "plan")
                {
                    isplanfile = true;
                }
            }

            // A whole-plan dose already contains all contributions, so only the first PLAN file is
            // kept, to avoid summing it with other files.
            if (isplanfile && dcmFiles.Count > 1)
            {
                if(node != null)
                    node.Log("Only one plan file allowed, removing all but one.");

                // Scans in list order and keeps the first PLAN file, logging how many files were
                // dropped before the list is replaced. Beam or fraction files in the group are
                // dropped along with any extra PLAN files.
                foreach (DicomFile file in dcmFiles)
                {
                    if (file.Dataset.GetSingleValueOrDefault<string>(DicomTag.DoseSummationType, "").Trim().ToLower() == "plan")
                    {
                        if(node != null)
                            node.Log("Removed " + (dcmFiles.Count - 1) + " RT-DOSE file(s).");
                        // The replacement list holds one file, so the counts below see a single
                        // PLAN file.
                        dcmFiles = new List<DicomFile>() { file };
                        break;
                    }
                }
            }

            // The counts are used for logging only; summation types other than the four listed, or
            // a missing tag, are not counted and do not change how the file is read.
            int beams = 0;
            int fractions = 0;
            int brachy = 0;
            int plans = 0;
            foreach (DicomFile file in dcmFiles)
            {
                if (file.Dataset.Get<string>(DicomTag.DoseSummationType, "").Trim().ToLower() == "plan")
                    plans++;
                else if (file.Dataset.Get<string>(DicomTag.DoseSummationType, "").Trim().ToLower() == "beam")
                    beams++;
                else if (file.Dataset.Get<string>(DicomTag.DoseSummationType, "").Trim().ToLower() == "fraction")
                    fractions++;
                else if (file.Dataset.Get<string>(DicomTag.DoseSummationType, "").Trim().ToLower() == "brachy")
                    brachy++;
            }

            if (node != null)
            {
                string summation = "";
                
                // Example: one PLAN file produces " (1 plan)" and three BEAM files produce " (3
                // beams)".
                if (plans > 0) summation += " (" + plans.ToString() + (plans == 1 ? " plan)" : " plans)");
                if (fractions > 0) summation += " (" + fractions.ToString() + (fractions == 1 ? "  fraction)" : "  fractions)");
                if (beams > 0) summation += " (" + beams.ToString() + (beams == 1 ? " beam)" : " beams)");
                if (brachy > 0) summation += " (" + brachy.ToString() + " brachy)";
                node.Log("Parsing " + dcmFiles.Count.ToString() + " RT-DOSE file(s)." + summation);
            }

            // The message is logged before the geometry is read, including for files without
            // GridFrameOffsetVector, whose Z size comes from positions or SliceThickness instead.
            if (node != null)
                node.Log("Z voxel size set from GridFrameOffsetVector.");

            int num_of_files = dcmFiles.Count;

            // The first file's position is the origin for grid files; for single-frame files it is
            // replaced after sorting.
            Vector3 start = new Vector3(dcmFiles[0].Dataset.Get<double[]>(DicomTag.ImagePositionPatient, 0));
            // Index 0 of PixelSpacing becomes the X voxel size and index 1 the Y size in
            // CreateEmpty.
            double[] pixelSizes = dcmFiles[0].Dataset.Get<double[]>(DicomTag.PixelSpacing, 0);

            MetaData meta = new MetaData(1);
            // Metadata comes from the first file of the kept group and covers one time point.
            meta.AddDicomInfo(dcmFiles[0].Dataset, tags);

            double deltaZ = 0;
            int frames = 0;
            int num_of_true_frames = 0;

            // Both arrays are filled only when several single-frame files are sorted: positions
            // gets the projected distances and posfiles the files, in the same ascending order.
            double[] positions = new double[num_of_files];
            DicomFile[] posfiles = new DicomFile[num_of_files];
            // Whether the dose is a multi-frame grid is decided from the first file alone, and the
            // whole group is read that way.
            bool isgridframe = dcmFiles[0].Dataset.Contains(DicomTag.GridFrameOffsetVector);
            double[] orient = dcmFiles[0].Dataset.Get<double[]>(DicomTag.ImageOrientationPatient, 0);
            // A one-element placeholder. On the grid path it is replaced by a frame-to-slice map
            // with NumberOfFrames entries, and on the other path it is not read.
            int[] positions_from_dcm = new int[1];

            bool isflip = false;

            if (isgridframe)
            {
                double[] positionsTemp = dcmFiles[0].Dataset.Get<double[]>(DicomTag.GridFrameOffsetVector, 0);
                // Example: offsets 0, -2.5, -5.0 end negative, so isflip is true and deltaZ is
                // 2.5; offsets 0, 2.5, 5.0 give isflip false and the same deltaZ.
                isflip = positionsTemp.Last() < 0;
                // The Z size is the first step of GridFrameOffsetVector. A vector ending negative
                // means descending offsets, and the orientation is flipped instead of reordering
                // frames.
                deltaZ = Math.Abs(positionsTemp[1] - positionsTemp[0]);
                // NumberOfFrames sets the map length and so how many frames each file contributes.
                // The zero checks further down sit in the other branch and do not guard this path.
                frames = dcmFiles[0].Dataset.Get<ushort>(DicomTag.NumberOfFrames, 0);
                positions_from_dcm = new int[frames];
                // Absolute offsets are detected when the first offset equals the Z of
                // ImagePositionPatient and the orientation is axial identity. Descending absolute
                // offsets are then reversed frame by frame and the origin moved to the last
                // offset.
                if (positionsTemp[0] != 0 && orient[0] == 1 && orient[4] == 1 && Math.Round(positionsTemp[0], 4) == Math.Round(start[2], 4))
                {
                    // Worked example with identity orientation and an ImagePositionPatient z of
                    // -100: offsets -100, -102.5, -105 match the first offset to z and descend.
                    // Frames then map to slices 2, 1, 0 and the origin z becomes -105. The last
                    // offset is negative, so isflip is also set for this series.
                    if (positionsTemp[0] > positionsTemp[1])
                    {
                        for (int i = 0; i < frames; i++)
                        {
                            // Example: 3 frames map frame 0 to slice 2, frame 1 to slice 1 and
                            // frame 2 to slice 0.
                            positions_from_dcm[i] = frames - 1 - i;
                        }
                        start[2] = positionsTemp.Last();
                    }
                    else
                    {
                        // Ascending absolute offsets, such as 100, 102.5, 105 with z 100, keep
                        // frame i in slice i and leave the origin unchanged.
                        for (int i = 0; i < frames; i++)
                        {
                            positions_from_dcm[i] = i;
                        }
                    }
                }
                else
                {
                    // Offsets that start at 0, or any non-identity orientation, keep frame i in
                    // slice i; descending offsets are then handled only by the flipped orientation
                    // matrix.
                    for (int i = 0; i < frames; i++)
                    {
                        positions_from_dcm[i] = i;
                    }
                }
            }
            else
            {
                //if more than one slice
                if (num_of_files > 1)
                {

                    // Keyed by projected position, so equal positions are detected by the check
                    // below before Add is reached.
                    Dictionary<double, DicomFile> files = new Dictionary<double, DicomFile>();
                    // The normal comes from the first file's orientation and is applied to every
                    // file.
                    Matrix3 iop = Image4D.CosinesToMatrix(dcmFiles[0].Dataset.Get<double[]>(DicomTag.ImageOrientationPatient, 0));
                    for (int i = 0; i < num_of_files; i++)
                    {
                        double pos = 0;
                        double[] zValues = dcmFiles[i].Dataset.Get<double[]>(DicomTag.ImagePositionPatient, 0);
                        for (int j = 0; j < 3; j++)
                        {
                            // Each coordinate is rounded to 8 decimals before projection onto the
                            // normal, the same rule BuildFileArray uses, so tiny float noise in
                            // the header does not separate equal positions.
                            pos += (iop[j, 2] * Math.Round(zValues[j], 8));
                        }
                        // Two files at the same position mean several dose grids in time, which
                        // this reader does not support.
                        if (files.ContainsKey(pos))
                        {
                            // Throwing here, before Add, gives a message that names the cause
                            // instead of a duplicate-key error.
                            throw new Exception("Can't read dynamic dose data.");
                        }
                        files.Add(pos, dcmFiles[i]);

                    }
                    int cc = 0;
                    // Sorting by key puts the lowest projected position first, so posfiles[0] is
                    // the slice lowest along the normal.
                    foreach (KeyValuePair<double, DicomFile> kvp in files.OrderBy(key => key.Key))
                    {
                        positions[cc] = kvp.Key;
                        posfiles[cc] = kvp.Value;
                        cc++;

                    }
                    num_of_true_frames = files.Count();
                    // Positions are unique here, so frames is always 1 on this path.
                    frames = num_of_files / num_of_true_frames;

                    // Example: positions -10, -7.5, -5 pass the spacing check and give deltaZ 2.5,
                    // a positive step because the array is ascending.
                    bool validDistance = CheckDistanceDelta(positions, node);
                    if ((((double)num_of_files / (double)num_of_true_frames) % 1 == 0) && validDistance)
                    {
                        // Without a valid uniform step deltaZ stays 0, and the check below throws.
                        deltaZ = positions[1] - positions[0];
                    }
                }
                else
                {
                    // A single file without a grid offset vector is one slice; its Z size comes
                    // from SliceThickness or falls back to 1 mm.
                    frames = 1;
                    deltaZ = 0;
                    if (dcmFiles[0].Dataset.Contains(DicomTag.SliceThickness))
                    {
                        deltaZ = dcmFiles[0].Dataset.Get<double>(DicomTag.SliceThickness, 0d);
                    }
                    if (deltaZ == 0)
                    {
                        if(node != null)
                            node.Log("Warning! Cant't read slice thickness, setting Z voxel size to 1 mm");

                        deltaZ = 1;
                    }
                    posfiles[0] = dcmFiles[0];
                    num_of_true_frames = 1;
                }

                
                if (deltaZ == 0)
                {
                    throw new Exception("Can't read Z voxel size.");
                }
                if (frames == 0)
                {
                    throw new Exception("Can't read number of frames.");
                }

                

            }

            // numframes becomes the image's Z size: NumberOfFrames for a grid file, the count of
            // distinct positions otherwise.
            int numframes = frames;
            if (!isgridframe)
            {
                numframes = num_of_true_frames;
                // Single-frame dose files take their origin from the lowest-positioned file, after
                // the sort.
                start = new Vector3(posfiles[0].Dataset.Get<double[]>(DicomTag.ImagePositionPatient, 0));
            }

            // The flipped variant replaces the plain matrix only when the grid offsets end
            // negative.
            Matrix3 ori = Image4D.CosinesToMatrix(orient);
            if (isflip)
            {
                ori = Image4D.CosinesToMatrixFlip(orient);

            }

            // The Z size of the dose image is the frame count for grid files and the number of
            // files otherwise. There is one time point.
            Image4DFloat outImage = Image4DFloat.CreateEmpty(GetName(dcmFiles[0].Dataset), dcmFiles[0].Dataset.Get<ushort>(DicomTag.Columns, 0), dcmFiles[0].Dataset.Get<ushort>(DicomTag.Rows, 0), numframes, 1, pixelSizes[0], pixelSizes[1], deltaZ, start, ori, meta, new TimeSpan[] { TimeSpan.Zero });
            // Every file in the group is added into an image sized from the first file, so each
            // has to share that grid size and frame layout.
            if (isgridframe)
            {

                foreach (DicomFile file in dcmFiles)
                {
                    AddDoseMultiFrameData(file, outImage, positions_from_dcm);
                }
            }
            else
            {
                // Slice i receives the i-th file in ascending position order, matching the origin
                // taken from posfiles[0].
                for (int i = 0; i < num_of_files; i++)
                {
                    AddDoseSingleFrameData(posfiles[i], i, outImage);
                }
            }
            return outImage;
        }

        /// <summary>
        /// Returns the trimmed SeriesDescription, or a new GUID string when the description is
        /// missing, null or only whitespace. Example: "  Dose plan  " comes back as "Dose plan".
        /// </summary>
        private static string GetName(DicomDataset dataSet)
        {
            string name = dataSet.Get<string>(DicomTag.SeriesDescription, "");
            if (name != null)
            {
                name = name.Trim();
                if (name.Length > 0)
                {
                    return name;
                }
            }
            // Unnamed series get a random GUID, so the same input produces a different name on
            // each read.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Builds a 4D image from ordinary image files. Each file gets a position along the slice
        /// normal and a timestamp; the count of distinct positions gives the slice count and the
        /// files per position give the time-point count. When the timestamp groups do not match
        /// that count, a chain of fallbacks regroups the files by other tags. Each time point is
        /// then sorted, the image is created from the first slice, pixels are copied, and the
        /// swapped layout is transposed at the end.
        /// </summary>
        private static Image4DFloat BuildFileArray(List<DicomFile> dcmFiles, Node node, DicomTagsSet tagsSet = null)
        {
            DicomTagsSet tags = tagsSet ?? DicomTagsSet.All;

            // Placeholder only; the real image is created from the first sorted slice inside the
            // final loop and replaces this one.
            Image4DFloat outImage = new Image4DFloat();
            int num_of_files = dcmFiles.Count;
            double[] distances = new double[num_of_files];
            // Filled only by the b-value instance-number fallback; the swapped layout sorts slices
            // within each group by these values.
            int[] instanceNumbers = new int[num_of_files];
            // Holds each file's base time before any trigger offset; the
            // TemporalPositionIdentifier fallback uses contentTimes[0] as the origin for its
            // rebuilt keys.
            DateTime[] contentTimes = new DateTime[dcmFiles.Count];
            DateTime currentTime;
            // Maps each timestamp to the indices of the files taken at it. Every fallback builds a
            // replacement and assigns it here, and the final loop reads only this map.
            Dictionary<DateTime, List<int>> filesbytime = new Dictionary<DateTime, List<int>>();
            // Used only by the swapped-layout transpose, which finds each slice's dataset by the
            // SOP UID recorded in the metadata.
            Dictionary<string, DicomDataset> sopToDataSetMap = new Dictionary<string, DicomDataset>();

            bool useTrigger = false;

            // Trigger-based timing is used only when the first file has TriggerTime and both
            // procedure-step start tags. All files are then timed as that start plus their own
            // TriggerTime.
            useTrigger = dcmFiles[0].Dataset.Contains(DicomTag.TriggerTime) &&
                                      dcmFiles[0].Dataset.Contains(DicomTag.PerformedProcedureStepStartTime) &&
                                      dcmFiles[0].Dataset.Contains(DicomTag.PerformedProcedureStepStartDate);

            if (useTrigger)
            {
                try
                {
                    // This is a probe read: if TriggerTime cannot be read as a number, the method
                    // falls back to the acquisition, creation and study date chain.
                    dcmFiles[0].Dataset.Get<double>(DicomTag.TriggerTime, 0);
                }
                catch
                {
                    useTrigger = false;
                }
            }

            // Files without ImageOrientationPatient get the axial identity, whose third column is
            // the z axis, so their position along the normal is simply their z coordinate.
            Matrix3 rot = Image4D.CosinesToMatrix(dcmFiles[0].Dataset.Get<double[]>(DicomTag.ImageOrientationPatient, new double[] { 1, 0, 0, 0, 1, 0 }));

            // DicomHelper's layout check looks only at the first dataset, and its answer swaps the
            // roles of the position count and the time count for the whole series.
            bool isPhilipsStyle = DicomHelper.IsPhilipsXYTZ(dcmFiles[0].Dataset);

            for (int i = 0; i < num_of_files; i++)
            {
                TimeSpan ts = new TimeSpan();
                double pos = 0;
                // A missing position defaults to the origin, giving a projected distance of 0.
                double[] zValues = dcmFiles[i].Dataset.Get<double[]>(DicomTag.ImagePositionPatient, new double[3]);
                // A repeated or missing SOPInstanceUID throws here, since the map needs unique
                // keys for the swapped-layout lookup.
                sopToDataSetMap.Add(dcmFiles[i].Dataset.GetSingleValueOrDefault(DicomTag.SOPInstanceUID, ""), dcmFiles[i].Dataset);
                for (int j = 0; j < 3; j++)
                {
                    // The slice position is the projection of ImagePositionPatient onto the third
                    // column of the orientation matrix, the slice normal. Rounding to 8 decimals
                    // keeps float noise from splitting one position into two distinct values.
                    pos += (rot[j, 2] * Math.Round(zValues[j], 8));
                }
                distances[i] = pos;
                string t;
                
                if (!useTrigger)
                {
                    // Acquisition date and time are joined with a space before parsing; the
                    // fallbacks below take over when this string is too short.
                    t = dcmFiles[i].Dataset.Get<string>(DicomTag.AcquisitionDate, "") + " " + dcmFiles[i].Dataset.Get<string>(DicomTag.AcquisitionTime, "");
                    // A date and time string shorter than 10 characters is treated as missing.
                    // Example: an empty date and time gives " ", length 1, so the next source is
                    // tried.
                    if (t.Length < 10)
                    {
                        t = dcmFiles[i].Dataset.Get<string>(DicomTag.InstanceCreationDate, "") + " " + dcmFiles[i].Dataset.Get<string>(DicomTag.InstanceCreationTime, "");
                    }
                    if (t.Length < 10)
                    {
                        // Study date and time are the last source; the resulting string is passed
                        // to the parser even if it is still short.
                        t = dcmFiles[i].Dataset.Get<string>(DicomTag.StudyDate, "") + " " + dcmFiles[i].Dataset.Get<string>(DicomTag.StudyTime, "");
                    }
                }
                else
                {
                    // TriggerTime is in milliseconds, so a value of 350 adds 0.35 seconds to the
                    // procedure-step start.
                    ts = TimeSpan.FromMilliseconds(dcmFiles[i].Dataset.Get<double>(DicomTag.TriggerTime, 0));
                    t = dcmFiles[i].Dataset.Get<string>(DicomTag.PerformedProcedureStepStartDate, "") + " " + dcmFiles[i].Dataset.Get<string>(DicomTag.PerformedProcedureStepStartTime, "");
                }

                // Parsing is left to DicomHelper.GetDateTime; files whose strings parse to the
                // same instant fall into the same time group below.
                currentTime = DicomHelper.GetDateTime(t.Trim());
                contentTimes[i] = currentTime;
                if (useTrigger)
                {
                    // The offset is added after contentTimes is stored, so grouping uses start
                    // plus trigger delay while contentTimes keeps the bare start.
                    currentTime += ts;
                }

                // Add file to correct list
                if (filesbytime.ContainsKey(currentTime))
                {
                    filesbytime[currentTime].Add(i);
                }
                else
                {
                    filesbytime.Add(currentTime, new List<int>());
                    filesbytime[currentTime].Add(i);
                }
            }

            // tlen is the number of distinct slice positions and zlen is files per position.
            // Despite the names, tlen becomes the image's Z size and zlen its T size in
            // CreateEmpty below. Example: 120 files at 30 distinct positions give tlen = 30 and
            // zlen = 4 time points.
            double[] distancesUnique = distances.Distinct().Select(Convert.ToDouble).ToArray();
            // Distinct compares the projected doubles exactly, which is why the coordinates were
            // rounded before projection; a position that differs in the last bit still counts as a
            // new slice.
            int tlen = distancesUnique.Count();
            // Integer division truncates. The checkDistancesOK test below rejects file counts that
            // are not an exact multiple of the position count.
            int zlen = num_of_files / tlen;

            // In the swapped layout, the count of unique positions is really the number of time
            // points and vice versa, so the two lengths are exchanged before any check uses them.
            if (isPhilipsStyle)
            {
                //Swap
                int templen = zlen;
                zlen = tlen;
                tlen = templen;
            }

            // When every file has its own position there is a single time point, so all files are
            // regrouped under one timestamp below. This keeps differing acquisition times from
            // being read as separate frames.
            bool isProbablyCorrect = tlen != num_of_files;
            // Example: 121 files over 30 positions give 4.033, a nonzero remainder, so the series
            // is rejected; 120 files give exactly 4 and pass.
            bool checkDistancesOK = ((double)num_of_files / (double)tlen) % 1 == 0;

            // CheckDistanceDelta sorts distancesUnique in place. It throws on a gap off by more
            // than 0.05, or when logged small deviations exceed 20 % of the count.
            bool validDistance = CheckDistanceDelta(distancesUnique, node);

            // Example: 30 files at 30 positions whose acquisition times fall in five groups are
            // gathered under one of those keys, the first the dictionary enumerates, giving a
            // single group that matches zlen = 1.
            if (!isProbablyCorrect)
            {
                Dictionary<DateTime, List<int>> singleTimeFiles = new Dictionary<DateTime, List<int>>();
                singleTimeFiles.Add(filesbytime.First().Key, new List<int>());
                for (int i = 0; i < num_of_files; i++)
                {
                    singleTimeFiles[filesbytime.First().Key].Add(i);
                }
                filesbytime = singleTimeFiles;
            }

            // The series is accepted as is only when the number of timestamp groups equals the
            // number of time points. Otherwise the fallback sorters below are tried in order, and
            // the first that yields exactly zlen groups wins.
            bool timeSeriesCorrect = zlen == filesbytime.Count;

            // These two checks run before any fallback, so a bad file count or irregular spacing
            // fails even when the time grouping could have been repaired.
            if (!checkDistancesOK)
            {
                throw new Exception("Invalid number of files.");
            }
            if (!validDistance)
            {
                throw new Exception("Invalid slice spacing.");
            }

            bool timesolved = false;
            // Fallback order: TemporalPositionIdentifier, EchoNumbers, b-values with an
            // instance-number variant, FrameReferenceTime, ContentTime, InstanceNumber,
            // AcquisitionNumber. Each step runs only while timesolved is false and sets it once it
            // produces a grouping, so the first step that fits wins.
            if (!timeSeriesCorrect)
            {
                // Unusual timeseries try TemporalPositionIdentifier first
                if (!timesolved && isProbablyCorrect && checkDistancesOK && validDistance && dcmFiles[0].Dataset.Contains(DicomTag.NumberOfTemporalPositions) && dcmFiles[0].Dataset.Get<int>(DicomTag.NumberOfTemporalPositions, 0) == zlen)
                {
                    // This step also requires more files than positions and
                    // NumberOfTemporalPositions equal to zlen; the identifiers of every file are
                    // gathered both as read and for sorting.
                    List<int> temporalPositionIdentifierList = new List<int>();
                    List<int> temporalPositionIdentifierTemporalOrder = new List<int>();
                    int temporalPositionIdentifier = 0;
                    for (int i = 0; i < num_of_files; i++)
                    {
                        temporalPositionIdentifier = dcmFiles[i].Dataset.Get<int>(DicomTag.TemporalPositionIdentifier, 0);
                        temporalPositionIdentifierList.Add(temporalPositionIdentifier);
                        temporalPositionIdentifierTemporalOrder.Add(temporalPositionIdentifier);
                    }
                    temporalPositionIdentifierList.Sort();
                    List<int> temporalPositionIdentifierListSorted = temporalPositionIdentifierList.Distinct().ToList();
                    // Group keys are created in identifier order, so the rank of an identifier
                    // among the distinct values is also the index of its group.
                    if (temporalPositionIdentifierListSorted.Count() == zlen)
                    {
                        Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                        for (int i = 0; i < zlen; i++)
                        {
                            // The DateTime.Now keys are placeholders that only fix the group
                            // order, one second apart. They are replaced by real offsets in
                            // filesbytime3 below.
                            DateTime fakeTime = DateTime.Now + TimeSpan.FromSeconds(i);
                            filesbytime2.Add(fakeTime, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            // Each file goes to the group at the rank of its identifier among the
                            // sorted distinct identifiers. Example: identifiers {3, 1, 2} put a
                            // file with 3 in the third group.
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(temporalPositionIdentifierListSorted.IndexOf(temporalPositionIdentifierTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        Dictionary<DateTime, List<int>> filesbytime3 = new Dictionary<DateTime, List<int>>();
                        // If neither TriggerTime nor ContentTime is present, the placeholder groups
                        // of filesbytime2 are kept in identifier order.
                        if (dcmFiles[0].Dataset.Contains(DicomTag.TriggerTime))
                        {
                            foreach (KeyValuePair<DateTime, List<int>> kvp in filesbytime2)
                            {
                                double ttime = 0;
                                foreach (int num in kvp.Value)
                                {
                                    // Example: a group whose three files have trigger times 100,
                                    // 110 and 120 ms gets a key 110 ms after the first file's base
                                    // time.
                                    ttime += dcmFiles[num].Dataset.Get<double>(DicomTag.TriggerTime, 0);
                                }
                                // The group time is the mean TriggerTime of its files in
                                // milliseconds, added to the first file's timestamp, so the
                                // offsets reflect actual trigger delays.
                                ttime /= kvp.Value.Count;

                                // Two groups with the same mean trigger time would make Add throw
                                // on a duplicate key.
                                filesbytime3.Add(contentTimes[0] + TimeSpan.FromMilliseconds(ttime), kvp.Value);
                            }
                        }
                        else if (dcmFiles[0].Dataset.Contains(DicomTag.ContentTime))
                        {
                            // use content date time kvp.Key
                            foreach (KeyValuePair<DateTime, List<int>> kvp in filesbytime2)
                            {
                                // The key is the first file's base time plus the ContentTime time
                                // of day of the group's first file. Only differences between keys
                                // matter, since the final offsets are taken from the earliest key.
                                filesbytime3.Add(contentTimes[0] + dcmFiles[kvp.Value.First()].Dataset.Get<DateTime>(DicomTag.ContentTime, 0).TimeOfDay, kvp.Value);
                            }
                        }
                        else
                        {
                            // Placeholder keys one second apart give time offsets of 0, 1, 2 and
                            // so on seconds, in identifier order.
                            filesbytime3 = filesbytime2;
                        }
                        // The rebuilt map replaces the timestamp grouping and holds one key per
                        // identifier, so the final loop builds zlen time points.
                        filesbytime = filesbytime3;
                        if (node != null)
                            node.Log("Unusual timestamps, sorted with TemporalPositionIdentifier.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try EchoNumbers
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.EchoNumbers) && dcmFiles[0].Dataset.TryGetValue<double>(DicomTag.EchoNumbers, 0, out double firstEchoNumber))
                {
                    // EchoNumbers has to be readable as a number on the first file for this step;
                    // the sorted distinct echo numbers define the groups in ascending order.
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    List<double> timestampsSorted = new List<double>();
                    List<double> timestampsTemporalOrder = new List<double>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        timestampsSorted.Add(file.Dataset.Get<double>(DicomTag.EchoNumbers, 0));
                        timestampsTemporalOrder.Add(file.Dataset.Get<double>(DicomTag.EchoNumbers, 0));
                    }
                    timestampsSorted.Sort();
                    List<double> EchoNumbers = timestampsSorted.Distinct().ToList();
                    if (EchoNumbers.Count == zlen)
                    {
                        // All echo keys share one clock reading, so their spacing depends only on
                        // the echo numbers.
                        DateTime fakeTime = DateTime.Now;
                        for (int i = 0; i < zlen; i++)
                        {
                            // Group keys are spaced by the echo number in whole seconds, so the
                            // final time offsets equal the echo numbers minus the first one.
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, 0, (int)EchoNumbers[i]);
                            // The int cast drops any fraction, so echo values such as 1.2 and 1.7
                            // would give the same key and Add would throw.
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            // IndexOf finds the file's echo value in the sorted distinct list;
                            // exact double equality holds because both lists hold the same values
                            // read the same way.
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(EchoNumbers.IndexOf(timestampsTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with EchoNumbers.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try b-value
                if (!timesolved && DicomHelper.IsBValueSeries(dcmFiles[0].Dataset))
                {
                    // DicomHelper decides from the first file whether b-values are present and
                    // reads each file's value; the sorted distinct values order the groups.
                    List<double> bValuesSorted = new List<double>();
                    List<double> bValuesTemporalOrder = new List<double>();
                    double bval = 0;
                    for (int i = 0; i < num_of_files; i++)
                    {
                        bval = DicomHelper.GetBValue(dcmFiles[i].Dataset);
                        bValuesSorted.Add(bval);
                        bValuesTemporalOrder.Add(bval);
                    }
                    bValuesSorted.Sort();
                    List<double> bValues = bValuesSorted.Distinct().ToList();
                    if (bValues.Count() == zlen)
                    {
                        DateTime fakeTime = DateTime.Now;
                        Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                        for (int i = 0; i < zlen; i++)
                        {
                            // B-values only decide the order; the keys are spaced one second apart
                            // whatever the b-value.
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, i);
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(bValues.IndexOf(bValuesTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with B-Values.");
                        timesolved = true;
                    }
                    else
                    {
                        //Try with instance numbers
                        if (dcmFiles[0].Dataset.Contains(DicomTag.InstanceNumber))
                        {
                            // Reached only when the count of distinct b-values differs from zlen.
                            // Once InstanceNumber is present, the step marks the series solved
                            // without comparing counts, so later fallbacks are not tried.
                            DateTime fakeTime = DateTime.Now;
                            Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                            for (int i = 0; i < zlen; i++)
                            {
                                DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, i);
                                filesbytime2.Add(fakeTime2, new List<int>());
                            }

                            // A SortedDictionary is used, so a repeated instance number throws on
                            // Add.
                            SortedDictionary<int, int> insNumFiles = new SortedDictionary<int, int>();

                            for (int i = 0; i < num_of_files; i++)
                            {
                                int instanceNum = dcmFiles[i].Dataset.Get<int>(DicomTag.InstanceNumber, 0);
                                insNumFiles.Add(instanceNum, i);
                                instanceNumbers[i] = instanceNum;
                            }
                            // use instance numbers to sort timepoints
                            int frame = 0;
                            int tt = 0;
                            // Files are dealt out in instance-number order, tlen (slices per
                            // volume) at a time, into consecutive time groups. This assumes
                            // instance numbers run slice by slice within each time point.
                            foreach (KeyValuePair<int, int> kvp in insNumFiles.OrderBy(kv => kv.Key))
                            {
                                // Example: tlen 20 and zlen 3 with instance numbers 1 to 60 put
                                // 1-20 in the first group, 21-40 in the second and 41-60 in the
                                // third. tt reaches zlen only after the last file, because the
                                // file count is an exact multiple of tlen.
                                KeyValuePair<DateTime, List<int>> kvp2 = filesbytime2.ElementAt(tt);
                                kvp2.Value.Add(kvp.Value);
                                frame++;
                                if (frame == tlen)
                                {
                                    tt++;
                                    frame = 0;
                                }
                            }
                            filesbytime = filesbytime2;
                            if (node != null)
                                node.Log("Unusual timestamps, sorted with B-Value instance numbers.");
                            timesolved = true;
                        }
                    }
                }

                // Unusual timeseries try FrameReferenceTime 
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.FrameReferenceTime))
                {
                    // FrameReferenceTime is read as milliseconds for the keys; the sorted distinct
                    // values define the groups.
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    List<double> timestampsSorted = new List<double>();
                    List<double> timestampsTemporalOrder = new List<double>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        timestampsSorted.Add(file.Dataset.Get<double>(DicomTag.FrameReferenceTime, 0));
                        timestampsTemporalOrder.Add(file.Dataset.Get<double>(DicomTag.FrameReferenceTime, 0));
                    }
                    timestampsSorted.Sort();
                    List<double> referenceTimesUnique = timestampsSorted.Distinct().ToList();
                    if (referenceTimesUnique.Count == zlen)
                    {
                        DateTime fakeTime = DateTime.Now;
                        for (int i = 0; i < zlen; i++)
                        {
                            // The FrameReferenceTime is truncated to whole milliseconds for the
                            // key. Two distinct values less than 1 ms apart would then collide on
                            // Add.
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, 0, 0, (int)referenceTimesUnique[i]);
                            // Example: reference times 0, 30000 and 60000 give final time offsets
                            // of 0, 30 and 60 seconds.
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(referenceTimesUnique.IndexOf(timestampsTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with FrameReferenceTime.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try ContentTime 
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.ContentTime))
                {
                    // Files are grouped directly by their ContentTime value; the step succeeds
                    // only if the number of distinct values equals zlen.
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        try
                        {
                            // GetSingleValue throws if ContentTime cannot be read. The loop then
                            // stops and the grouping is discarded, so the count check below fails.
                            DateTime contentTime = file.Dataset.GetSingleValue<DateTime>(DicomTag.ContentTime);
                            if (!filesbytime2.ContainsKey(contentTime))
                            {
                                filesbytime2.Add(contentTime, new List<int>());
                            }
                            // IndexOf finds the first equal reference, which is this file's own
                            // index because the list holds each file once.
                            filesbytime2[contentTime].Add(dcmFiles.IndexOf(file));
                        }
                        catch
                        {
                            filesbytime2.Clear();
                            break;
                        }
                    }
                    if (filesbytime2.Count == zlen)
                    {
                        filesbytime = filesbytime2;
                        if (node != null)
                            node.Log("Unusual timestamps, sorted with ContentTime.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try InstanceNumber 
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.InstanceNumber))
                {
                    // Two cases follow: instance numbers that are all unique are split into runs
                    // of tlen; otherwise, when there are exactly zlen distinct numbers, each
                    // number is one time point.
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    List<int> instanceNumberSorted = new List<int>();
                    List<int> instanceNumberTemporalOrder = new List<int>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        instanceNumberSorted.Add(file.Dataset.Get<int>(DicomTag.InstanceNumber, 0));
                        instanceNumberTemporalOrder.Add(file.Dataset.Get<int>(DicomTag.InstanceNumber, 0));
                    }
                    instanceNumberSorted.Sort();
                    List<int> instanceNumbersUnique = instanceNumberSorted.Distinct().ToList();
                    // When instance numbers are all unique and not one per time point, they are
                    // split into consecutive runs of tlen. Example: 60 files, tlen = 30, zlen = 2
                    // gives the 30 lowest numbers as the first time point.
                    if (instanceNumbersUnique.Count != zlen)
                    {
                        // When the count is neither zlen nor the file count, this step leaves the
                        // series unsolved and the acquisition-number step is tried.
                        if (instanceNumbersUnique.Count == num_of_files)
                        {
                            DateTime fakeTime = DateTime.Now;
                            for (int i = 0; i < zlen; i++)
                            {
                                DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, i);
                                filesbytime2.Add(fakeTime2, new List<int>());
                                for (int j = 0; j < tlen; j++)
                                {
                                    // The index arithmetic needs exactly zlen * tlen unique
                                    // numbers, which holds because the count equals num_of_files
                                    // and the division was exact.
                                    filesbytime2[fakeTime2].Add(instanceNumberTemporalOrder.IndexOf(instanceNumbersUnique[i * tlen + j]));
                                }
                            }
                            filesbytime = filesbytime2;
                            if (node != null)
                                node.Log("Unusual timestamps, sorted with InstanceNumbers in ascending order.");
                            timesolved = true;
                        }
                    }
                    else
                    {
                        // Example: every slice of the first volume carries instance number 1 and
                        // every slice of the second number 2; both numbers become groups in
                        // ascending order, one second apart.
                        DateTime fakeTime = DateTime.Now;
                        for (int i = 0; i < zlen; i++)
                        {
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, i);
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(instanceNumbersUnique.IndexOf(instanceNumberTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with InstanceNumbers.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try AcquisitionNumber 
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.AcquisitionNumber))
                {
                    // Example: acquisition numbers 5, 6 and 7 spread over the series give three
                    // groups in that order, keys one second apart, and final offsets of 0, 1 and 2
                    // seconds.
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    List<int> acquisitionNumberSorted = new List<int>();
                    List<int> acquisitionNumberTemporalOrder = new List<int>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        acquisitionNumberSorted.Add(file.Dataset.Get<int>(DicomTag.AcquisitionNumber, 0));
                        acquisitionNumberTemporalOrder.Add(file.Dataset.Get<int>(DicomTag.AcquisitionNumber, 0));
                    }
                    acquisitionNumberSorted.Sort();
                    List<int> acquisitionNumberUnique = acquisitionNumberSorted.Distinct().ToList();
                    if (acquisitionNumberUnique.Count == zlen)
                    {
                        DateTime fakeTime = DateTime.Now;
                        for (int i = 0; i < zlen; i++)
                        {
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, i);
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(acquisitionNumberUnique.IndexOf(acquisitionNumberTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with AcquisitionNumber.");
                        timesolved = true;
                    }
                }

                if (!timesolved)
                {
                    // The message reports zlen as the number of frames, meaning time points, and
                    // filesbytime.Count as the number of groups found by timestamp.
                    throw new Exception("Time series consistency check failed. Number of frames: " + zlen + ", number of timestamp groups: " + filesbytime.Count + ", could not parse series.");
                }
            }

            // Sorting the keys puts time points in chronological order; the time index used below
            // is each key's rank.
            List<DateTime> sortedTimes = filesbytime.Keys.ToList();
            sortedTimes.Sort();
            // timeCounter is the T index written for each group in turn.
            int timeCounter = 0;
            // One offset per group; after any successful grouping this count equals zlen.
            TimeSpan[] timeOffsets = new TimeSpan[sortedTimes.Count];
            for (int i = 0; i < sortedTimes.Count; i++)
            {
                // Offsets are relative to the earliest group, so the first time point is always at
                // zero. Fallback keys based on DateTime.Now affect only spacing, not this origin.
                timeOffsets[i] = sortedTimes[i] - sortedTimes[0];
            }

            foreach (DateTime time in sortedTimes)
            {
                // Maps each file index to its sort key; OrderBy below sorts ascending, so slice 0
                // of each time point has the lowest key.
                Dictionary<int, double> temp = new Dictionary<int, double>();
                int frameCounter = 0;
                // In the swapped layout the keys of filesbytime are slice positions rather than
                // time points, so slices inside each group are ordered by instance number instead
                // of by distance along the normal.
                if (!isPhilipsStyle)
                {
                    foreach (int i in filesbytime[time])
                    {
                        temp.Add(i, distances[i]);
                    }
                }
                else
                {
                    foreach (int i in filesbytime[time])
                    {
                        temp.Add(i, instanceNumbers[i]);
                    }
                }
                foreach (KeyValuePair<int, double> kvp in temp.OrderBy(key => key.Value))
                {
                    // Geometry and the empty image are created from the first slice, taken after
                    // sorting, of the first time point. This makes the image origin the lowest
                    // position along the slice normal.
                    if (timeCounter < 1 && frameCounter < 1)
                    {
                        // The first slice's position becomes the image origin, and its Columns,
                        // pixel spacing and name describe the whole image.
                        Vector3 start2 = new Vector3(dcmFiles[kvp.Key].Dataset.Get<double[]>(DicomTag.ImagePositionPatient, new double[3]));

                        // The fallback for in-plane spacing is 1 mm when none of PixelSpacing,
                        // ImagerPixelSpacing or DetectorElementSpacing is present.
                        double[] pixelSizes = new double[] { 1, 1 };

                        if (dcmFiles[kvp.Key].Dataset.Contains(DicomTag.PixelSpacing))
                        {
                            pixelSizes = dcmFiles[kvp.Key].Dataset.Get<double[]>(DicomTag.PixelSpacing, 0);
                        }
                        else if (dcmFiles[kvp.Key].Dataset.Contains(DicomTag.ImagerPixelSpacing))
                        {
                            pixelSizes = dcmFiles[kvp.Key].Dataset.Get<double[]>(DicomTag.ImagerPixelSpacing, 0);
                        }
                        else if (dcmFiles[kvp.Key].Dataset.Contains(DicomTag.DetectorElementSpacing))
                        {
                            pixelSizes = dcmFiles[kvp.Key].Dataset.Get<double[]>(DicomTag.DetectorElementSpacing, 0);
                        }

                        double pixelz = 0;

                        // With several positions, the Z size comes from the two lowest unique
                        // positions, which are distancesUnique[0] and [1] only because
                        // CheckDistanceDelta sorted that array in place. Example: positions -20
                        // and -17.5 give 2.5. A header SpacingBetweenSlices of 2.5 is then taken
                        // as the value, while a header value of 3 is ignored.
                        if (tlen > 1)
                        {
                            double distance1 = double.MaxValue;
                            double distance2 = double.MaxValue;
                            if (dcmFiles[0].Dataset.Contains(DicomTag.SpacingBetweenSlices) && dcmFiles[0].Dataset.Get<double>(DicomTag.SpacingBetweenSlices, 0) != 0)
                            {
                                distance1 = Math.Abs(dcmFiles[0].Dataset.Get<double>(DicomTag.SpacingBetweenSlices, 0));
                            }
                            else if (dcmFiles[0].Dataset.Contains(DicomTag.SliceThickness) && dcmFiles[0].Dataset.Get<double>(DicomTag.SliceThickness, 0) != 0)
                            {
                                distance2 = Math.Abs(dcmFiles[0].Dataset.Get<double>(DicomTag.SliceThickness, 0));
                            }
                            // The Z size comes from the spacing of the first two unique positions.
                            // It is replaced by the header value only when they agree within 1e-8.
                            // Only the first nonzero of SpacingBetweenSlices or SliceThickness is
                            // compared; the other stays at MaxValue and can never match.
                            pixelz = Math.Abs(Math.Round(distancesUnique[1] - distancesUnique[0], 12));
                            if (Math.Abs(pixelz - distance1) < 0.00000001)
                            {
                                pixelz = distance1;
                                if(node != null)
                                    node.Log("SpacingBetweenSlices used as z voxel size.");
                            }
                            else if (Math.Abs(pixelz - distance2) < 0.00000001)
                            {
                                pixelz = distance2;
                                if (node != null)
                                    node.Log("SliceThickness used as z voxel size.");
                            }
                        }
                        else
                        {
                            // With one position, the header spacing comes first, then the slice
                            // thickness, then 1 mm; zero values are skipped as if absent.
                            if (dcmFiles[0].Dataset.Contains(DicomTag.SpacingBetweenSlices) &&
                                 dcmFiles[0].Dataset.Get<double>(DicomTag.SpacingBetweenSlices, 0) != 0)
                            {
                                pixelz = Math.Abs(dcmFiles[0].Dataset.Get<double>(DicomTag.SpacingBetweenSlices, 0));
                                if (node != null)
                                    node.Log("Single slice, SpacingBetweenSlices used as z voxel size.");
                            }
                            else if (dcmFiles[0].Dataset.Contains(DicomTag.SliceThickness) && dcmFiles[0].Dataset.Get<double>(DicomTag.SliceThickness, 0) != 0)
                            {
                                pixelz = Math.Abs(dcmFiles[0].Dataset.Get<double>(DicomTag.SliceThickness, 0));
                                if (node != null)
                                    node.Log("Single slice, SliceThickness used as z voxel size.");
                            }
                            else
                            {
                                pixelz = 1;
                                if (node != null)
                                    node.Log("Unknown Z voxel size, set to 1 mm.");
                            }
                        }
                        // Columns come from the first sorted slice, but Rows from dcmFiles[0]. The
                        // casts to ushort wrap sizes above 65535.
                        outImage = Image4DFloat.CreateEmpty(GetName(dcmFiles[kvp.Key].Dataset), dcmFiles[kvp.Key].Dataset.Get<ushort>(DicomTag.Columns, 0), dcmFiles[0].Dataset.Get<ushort>(DicomTag.Rows, 0), (int)(ushort)(tlen * dcmFiles[kvp.Key].Dataset.GetSingleValueOrDefault(DicomTag.NumberOfFrames, 1)), (int)(ushort)zlen, pixelSizes[0], pixelSizes[1], pixelz, start2, rot, new MetaData(zlen), timeOffsets);
                    }
                    // Dataset metadata is recorded once per time point, from its first slice.
                    if (frameCounter < 1)
                    {
                        outImage.Metadata.AddDicomInfo(dcmFiles[kvp.Key].Dataset, tags, timeCounter);
                    }

                    if (node != null)
                    {
                        // On abort, only the current time point stops early. Later time points are
                        // still visited and also break at once, so the image is returned partly
                        // filled.
                        if (node.Aborting) break;
                    }

                    // frameCounter is the slice index inside the current time point, and
                    // AddFileToSlice writes the file's frames from there.
                    AddFileToSlice(dcmFiles[kvp.Key], frameCounter, timeCounter, outImage);
                    // Files without NumberOfFrames count as one frame. Example: two files of ten
                    // frames each fill slices 0-9 and 10-19, matching a Z size of tlen times
                    // NumberOfFrames taken from the first slice.
                    frameCounter += dcmFiles[kvp.Key].Dataset.GetSingleValueOrDefault(DicomTag.NumberOfFrames, 1);
                }
                // The time index advances once per group, in the chronological order of
                // sortedTimes.
                timeCounter++;
            }

            //swap axial and coronal
            if (isPhilipsStyle)
            {
                // The volume was filled with Z and T exchanged. Here it is copied into a new image
                // with SizeT and SizeZ swapped back, so outImage[x, y, t, z] becomes outImage2[x,
                // y, z, t].
                Image4DFloat outImage2 = Image4DFloat.CreateEmpty(outImage.Name, outImage.SizeX, outImage.SizeY, outImage.SizeT, outImage.SizeZ, outImage.VoxelSizeX, outImage.VoxelSizeY, outImage.VoxelSizeZ, outImage.Position, rot, new MetaData(outImage.SizeZ), null);
                // The new image keeps the origin, rotation and voxel sizes, receives fresh
                // metadata sized by the new time count, and has no time offsets.
                for (int t = 0; t < outImage2.SizeT; t++)
                {
                    for (int z = 0; z < outImage2.SizeZ; z++)
                    {
                        // The per-slice metadata written by AddFileToSlice is keyed by the time
                        // index of the first pass. In that pass the roles of z and t were
                        // exchanged, so the SOP UID is looked up with t + 1 as the group and z as
                        // the slice.
                        string sop = outImage.Metadata.GetValue<string>("MICESliceInfo." + (t + 1).ToString() + ".SOPInstanceUID", z);
                        if (z < 1)
                        {
                            // Dataset-level metadata is added once per time point, taken from the
                            // first slice of that point. The trailing flag is passed only on this
                            // swapped path.
                            outImage2.Metadata.AddDicomInfo(sopToDataSetMap[sop], tags, t, true);
                        }
                        // Slice metadata is written again for the new layout, with positions
                        // computed from the new image's geometry.
                        AddSliceMetadata(outImage2, sopToDataSetMap[sop], z, t);
                        for (int y = 0; y < outImage2.SizeY; y++)
                        {
                            for (int x = 0; x < outImage2.SizeX; x++)
                            {
                                // A plain voxel copy with z and t exchanged; the Z and T sizes
                                // were exchanged when outImage2 was created, so both loops stay in
                                // bounds.
                                outImage2[x, y, z, t] = outImage[x, y, t, z];
                            }
                        }
                    }
                }
                // The caller receives the transposed image, and the first-pass image is dropped.
                outImage = outImage2;
            }

            return outImage;
        }


        /// <summary>
        /// Builds a 4D image from nuclear medicine files with the same counting, grouping and
        /// fallback logic as BuildFileArray. Orientation comes from coded patient position through
        /// GetNMOrientation, positions come from the detector sequence, and in-plane spacing comes
        /// only from PixelSpacing. There is no swapped layout, and the fallbacks run b-values
        /// before FrameReferenceTime, ContentTime and EchoNumbers, without the instance-number
        /// variant.
        /// </summary>
        private static Image4DFloat BuildFileArrayNM(List<DicomFile> dcmFiles, Node node, DicomTagsSet tagsSet = null)
        {
            DicomTagsSet tags = tagsSet ?? DicomTagsSet.All;

            Image4DFloat outImage = new Image4DFloat();
            int num_of_files = dcmFiles.Count;
            double[] distances = new double[num_of_files];
            DateTime[] contentTimes = new DateTime[dcmFiles.Count];
            DateTime currentTime;
            Dictionary<DateTime, List<int>> filesbytime = new Dictionary<DateTime, List<int>>();

            bool useTrigger = false;

            useTrigger = dcmFiles[0].Dataset.Contains(DicomTag.TriggerTime) &&
                                      dcmFiles[0].Dataset.Contains(DicomTag.PerformedProcedureStepStartTime) &&
                                      dcmFiles[0].Dataset.Contains(DicomTag.PerformedProcedureStepStartDate);

            if (useTrigger)
            {
                try
                {
                    dcmFiles[0].Dataset.Get<double>(DicomTag.TriggerTime, 0);
                }
                catch
                {
                    useTrigger = false;
                }
            }

            // The first file's coded orientation stands for the whole series, and its third column
            // is the normal used to order every file.
            Matrix3 rot = Image4D.CosinesToMatrix(GetNMOrientation(dcmFiles[0]));

            for (int i = 0; i < num_of_files; i++)
            {
                TimeSpan ts = new TimeSpan();
                double pos = 0;
                // Each file's position is its first detector's ImagePositionPatient, projected
                // onto the normal below.
                double[] zValues = GetNMPosition(dcmFiles[i]);
                for (int j = 0; j < 3; j++)
                {
                    pos += (rot[j, 2] * Math.Round(zValues[j], 8));
                }
                distances[i] = pos;

                string t;

                if (!useTrigger)
                {
                    t = dcmFiles[i].Dataset.Get<string>(DicomTag.AcquisitionDate, "") + " " + dcmFiles[i].Dataset.Get<string>(DicomTag.AcquisitionTime, "");
                    if (t.Length < 10)
                    {
                        t = dcmFiles[i].Dataset.Get<string>(DicomTag.InstanceCreationDate, "") + " " + dcmFiles[i].Dataset.Get<string>(DicomTag.InstanceCreationTime, "");
                    }
                    if (t.Length < 10)
                    {
                        t = dcmFiles[i].Dataset.Get<string>(DicomTag.StudyDate, "") + " " + dcmFiles[i].Dataset.Get<string>(DicomTag.StudyTime, "");
                    }
                }
                else
                {
                    ts = TimeSpan.FromMilliseconds(dcmFiles[i].Dataset.Get<double>(DicomTag.TriggerTime, 0));
                    t = dcmFiles[i].Dataset.Get<string>(DicomTag.PerformedProcedureStepStartDate, "") + " " + dcmFiles[i].Dataset.Get<string>(DicomTag.PerformedProcedureStepStartTime, "");
                }

                // Time strings follow the same acquisition, creation and study fallback as
                // BuildFileArray and are parsed by DicomHelper.GetDateTime.
                currentTime = DicomHelper.GetDateTime(t.Trim());
                contentTimes[i] = currentTime;
                if (useTrigger)
                {
                    currentTime += ts;
                }

                // Add file to correct list
                if (filesbytime.ContainsKey(currentTime))
                {
                    filesbytime[currentTime].Add(i);
                }
                else
                {
                    filesbytime.Add(currentTime, new List<int>());
                    filesbytime[currentTime].Add(i);
                }
            }

            double[] distancesUnique = distances.Distinct().Select(Convert.ToDouble).ToArray();
            // As in BuildFileArray, distinct positions give tlen, the slice count, and files per
            // position give zlen, the time count; no layout swap follows here.
            int tlen = distancesUnique.Count();
            int zlen = num_of_files / tlen;

            bool isProbablyCorrect = tlen != num_of_files;
            bool checkDistancesOK = ((double)num_of_files / (double)tlen) % 1 == 0;

            // The unique-position array is sorted in place here, and the Z size computed later
            // reads its first two entries.
            bool validDistance = CheckDistanceDelta(distancesUnique, node);

            // One file per position means one time point, so all files are gathered under a single
            // key.
            if (!isProbablyCorrect)
            {
                Dictionary<DateTime, List<int>> singleTimeFiles = new Dictionary<DateTime, List<int>>();
                singleTimeFiles.Add(filesbytime.First().Key, new List<int>());
                for (int i = 0; i < num_of_files; i++)
                {
                    singleTimeFiles[filesbytime.First().Key].Add(i);
                }
                filesbytime = singleTimeFiles;
            }

            bool timeSeriesCorrect = zlen == filesbytime.Count;

            if (!checkDistancesOK)
            {
                throw new Exception("Invalid number of files.");
            }
            if (!validDistance)
            {
                throw new Exception("Invalid slice spacing.");
            }

            bool timesolved = false;
            // Fallback order here: TemporalPositionIdentifier, b-values, FrameReferenceTime,
            // ContentTime, EchoNumbers, InstanceNumber, AcquisitionNumber; each runs only while
            // timesolved is false.
            if (!timeSeriesCorrect)
            {
                // Unusual timeseries try TemporalPositionIdentifier first
                if (!timesolved && isProbablyCorrect && checkDistancesOK && validDistance && dcmFiles[0].Dataset.Contains(DicomTag.NumberOfTemporalPositions) && dcmFiles[0].Dataset.Get<int>(DicomTag.NumberOfTemporalPositions, 0) == zlen)
                {
                    List<int> temporalPositionIdentifierList = new List<int>();
                    List<int> temporalPositionIdentifierTemporalOrder = new List<int>();
                    int temporalPositionIdentifier = 0;
                    for (int i = 0; i < num_of_files; i++)
                    {
                        temporalPositionIdentifier = dcmFiles[i].Dataset.Get<int>(DicomTag.TemporalPositionIdentifier, 0);
                        temporalPositionIdentifierList.Add(temporalPositionIdentifier);
                        temporalPositionIdentifierTemporalOrder.Add(temporalPositionIdentifier);
                    }
                    temporalPositionIdentifierList.Sort();
                    List<int> temporalPositionIdentifierListSorted = temporalPositionIdentifierList.Distinct().ToList();
                    if (temporalPositionIdentifierListSorted.Count() == zlen)
                    {
                        Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                        for (int i = 0; i < zlen; i++)
                        {
                            DateTime fakeTime = DateTime.Now + TimeSpan.FromSeconds(i);
                            filesbytime2.Add(fakeTime, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(temporalPositionIdentifierListSorted.IndexOf(temporalPositionIdentifierTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        // Group keys are rebuilt from the mean TriggerTime, or from the first
                        // file's ContentTime, relative to the first file's base time.
                        Dictionary<DateTime, List<int>> filesbytime3 = new Dictionary<DateTime, List<int>>();
                        if (dcmFiles[0].Dataset.Contains(DicomTag.TriggerTime))
                        {
                            foreach (KeyValuePair<DateTime, List<int>> kvp in filesbytime2)
                            {
                                double ttime = 0;
                                foreach (int num in kvp.Value)
                                {
                                    ttime += dcmFiles[num].Dataset.Get<double>(DicomTag.TriggerTime, 0);
                                }
                                ttime /= kvp.Value.Count;

                                filesbytime3.Add(contentTimes[0] + TimeSpan.FromMilliseconds(ttime), kvp.Value);
                            }
                        }
                        else if (dcmFiles[0].Dataset.Contains(DicomTag.ContentTime))
                        {
                            // use content date time kvp.Key
                            foreach (KeyValuePair<DateTime, List<int>> kvp in filesbytime2)
                            {
                                filesbytime3.Add(contentTimes[0] + dcmFiles[kvp.Value.First()].Dataset.Get<DateTime>(DicomTag.ContentTime, 0).TimeOfDay, kvp.Value);
                            }
                        }
                        filesbytime = filesbytime3;
                        if (node != null)
                            node.Log("Unusual timestamps, sorted with TemporalPositionIdentifier.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try b-value
                if (!timesolved && DicomHelper.IsBValueSeries(dcmFiles[0].Dataset))
                {
                    // A b-value count that differs from zlen moves on to the next step; unlike
                    // BuildFileArray, there is no instance-number variant here.
                    List<double> bValuesSorted = new List<double>();
                    List<double> bValuesTemporalOrder = new List<double>();
                    double bval = 0;
                    for (int i = 0; i < num_of_files; i++)
                    {
                        bval = DicomHelper.GetBValue(dcmFiles[i].Dataset);
                        bValuesSorted.Add(bval);
                        bValuesTemporalOrder.Add(bval);
                    }
                    bValuesSorted.Sort();
                    List<double> bValues = bValuesSorted.Distinct().ToList();
                    if (bValues.Count() == zlen)
                    {
                        DateTime fakeTime = DateTime.Now;
                        Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                        for (int i = 0; i < zlen; i++)
                        {
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, i);
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(bValues.IndexOf(bValuesTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with B-Values.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try FrameReferenceTime 
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.FrameReferenceTime))
                {
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    List<double> timestampsSorted = new List<double>();
                    List<double> timestampsTemporalOrder = new List<double>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        timestampsSorted.Add(file.Dataset.Get<double>(DicomTag.FrameReferenceTime, 0));
                        timestampsTemporalOrder.Add(file.Dataset.Get<double>(DicomTag.FrameReferenceTime, 0));
                    }
                    timestampsSorted.Sort();
                    List<double> referenceTimesUnique = timestampsSorted.Distinct().ToList();
                    if (referenceTimesUnique.Count == zlen)
                    {
                        DateTime fakeTime = DateTime.Now;
                        for (int i = 0; i < zlen; i++)
                        {
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, 0, 0, (int)referenceTimesUnique[i]);
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(referenceTimesUnique.IndexOf(timestampsTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with FrameReferenceTime.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try ContentTime 
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.ContentTime))
                {
                    // Groups files by ContentTime read with Get, and keeps the grouping only when
                    // its count equals zlen.
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        // In the NM path, an unreadable ContentTime throws instead of ending the
                        // attempt.
                        DateTime contentTime = file.Dataset.Get<DateTime>(DicomTag.ContentTime, 0);
                        if (!filesbytime2.ContainsKey(contentTime))
                        {
                            filesbytime2.Add(contentTime, new List<int>());
                        }
                        filesbytime2[contentTime].Add(dcmFiles.IndexOf(file));
                    }
                    if (filesbytime2.Count == zlen)
                    {
                        filesbytime = filesbytime2;
                        if (node != null)
                            node.Log("Unusual timestamps, sorted with ContentTime.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try EchoNumbers 
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.EchoNumbers))
                {
                    // This step needs only the tag's presence on the first file; values are read
                    // as doubles for every file, and the keys are spaced by whole echo numbers in
                    // seconds.
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    List<double> timestampsSorted = new List<double>();
                    List<double> timestampsTemporalOrder = new List<double>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        timestampsSorted.Add(file.Dataset.Get<double>(DicomTag.EchoNumbers, 0));
                        timestampsTemporalOrder.Add(file.Dataset.Get<double>(DicomTag.EchoNumbers, 0));
                    }
                    timestampsSorted.Sort();
                    List<double> EchoNumbers = timestampsSorted.Distinct().ToList();
                    if (EchoNumbers.Count == zlen)
                    {
                        DateTime fakeTime = DateTime.Now;
                        for (int i = 0; i < zlen; i++)
                        {
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, 0, (int)EchoNumbers[i]);
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(EchoNumbers.IndexOf(timestampsTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with EchoNumbers.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try InstanceNumber 
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.InstanceNumber))
                {
                    // The same two cases as in BuildFileArray: all-unique numbers are split into
                    // runs of tlen, or exactly zlen distinct numbers each become a time point.
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    List<int> instanceNumberSorted = new List<int>();
                    List<int> instanceNumberTemporalOrder = new List<int>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        instanceNumberSorted.Add(file.Dataset.Get<int>(DicomTag.InstanceNumber, 0));
                        instanceNumberTemporalOrder.Add(file.Dataset.Get<int>(DicomTag.InstanceNumber, 0));
                    }
                    instanceNumberSorted.Sort();
                    List<int> instanceNumbersUnique = instanceNumberSorted.Distinct().ToList();
                    if (instanceNumbersUnique.Count != zlen)
                    {
                        if (instanceNumbersUnique.Count == num_of_files)
                        {
                            DateTime fakeTime = DateTime.Now;
                            for (int i = 0; i < zlen; i++)
                            {
                                DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, i);
                                filesbytime2.Add(fakeTime2, new List<int>());
                                for (int j = 0; j < tlen; j++)
                                {
                                    filesbytime2[fakeTime2].Add(instanceNumberTemporalOrder.IndexOf(instanceNumbersUnique[i * tlen + j]));
                                }
                            }
                            filesbytime = filesbytime2;
                            if (node != null)
                                node.Log("Unusual timestamps, sorted with InstanceNumbers in ascending order.");
                            timesolved = true;
                        }
                    }
                    else
                    {
                        DateTime fakeTime = DateTime.Now;
                        for (int i = 0; i < zlen; i++)
                        {
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, i);
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(instanceNumbersUnique.IndexOf(instanceNumberTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with InstanceNumbers.");
                        timesolved = true;
                    }
                }

                // Unusual timeseries try AcquisitionNumber 
                if (!timesolved && dcmFiles[0].Dataset.Contains(DicomTag.AcquisitionNumber))
                {
                    Dictionary<DateTime, List<int>> filesbytime2 = new Dictionary<DateTime, List<int>>();
                    List<int> acquisitionNumberSorted = new List<int>();
                    List<int> acquisitionNumberTemporalOrder = new List<int>();
                    foreach (DicomFile file in dcmFiles)
                    {
                        acquisitionNumberSorted.Add(file.Dataset.Get<int>(DicomTag.AcquisitionNumber, 0));
                        acquisitionNumberTemporalOrder.Add(file.Dataset.Get<int>(DicomTag.AcquisitionNumber, 0));
                    }
                    acquisitionNumberSorted.Sort();
                    List<int> acquisitionNumberUnique = acquisitionNumberSorted.Distinct().ToList();
                    if (acquisitionNumberUnique.Count == zlen)
                    {
                        DateTime fakeTime = DateTime.Now;
                        for (int i = 0; i < zlen; i++)
                        {
                            DateTime fakeTime2 = fakeTime + new TimeSpan(0, 0, i);
                            filesbytime2.Add(fakeTime2, new List<int>());
                        }
                        for (int i = 0; i < num_of_files; i++)
                        {
                            KeyValuePair<DateTime, List<int>> kvp = filesbytime2.ElementAt(acquisitionNumberUnique.IndexOf(acquisitionNumberTemporalOrder[i]));
                            kvp.Value.Add(i);
                        }
                        filesbytime = filesbytime2;

                        if (node != null)
                            node.Log("Unusual timestamps, sorted with AcquisitionNumber.");
                        timesolved = true;
                    }
                }

                if (!timesolved)
                {
                    throw new Exception("Time series consistency check failed. Number of frames: " + zlen + ", number of timestamp groups: " + filesbytime.Count + ", could not parse series.");
                }
            }

            // Offsets are measured from the earliest key, so the first time point sits at zero.
            List<DateTime> sortedTimes = filesbytime.Keys.ToList();
            sortedTimes.Sort();
            int timeCounter = 0;
            TimeSpan[] timeOffsets = new TimeSpan[sortedTimes.Count];
            for (int i = 0; i < sortedTimes.Count; i++)
            {
                timeOffsets[i] = sortedTimes[i] - sortedTimes[0];
            }

            foreach (DateTime time in sortedTimes)
            {
                Dictionary<int, double> temp = new Dictionary<int, double>();
                int frameCounter = 0;
                foreach (int i in filesbytime[time])
                {
                    temp.Add(i, distances[i]);
                }
                // Slices of each time point are sorted by projected detector position, lowest
                // first.
                foreach (KeyValuePair<int, double> kvp in temp.OrderBy(key => key.Value))
                {
                    if (timeCounter < 1 && frameCounter < 1)
                    {
                        // The origin is the detector position of the lowest slice of the first
                        // time point.
                        Vector3 start2 = new Vector3(GetNMPosition(dcmFiles[kvp.Key]));

                        // NM reads in-plane spacing only from PixelSpacing, with no fallback.
                        double[] pixelSizes = dcmFiles[kvp.Key].Dataset.Get<double[]>(DicomTag.PixelSpacing, 0);                    

                        double pixelz = 0;

                        // The Z size comes from the two lowest unique positions and is replaced by
                        // a header spacing or thickness that agrees within 1e-8, as in
                        // BuildFileArray.
                        if (tlen > 1)
                        {
                            double distance1 = double.MaxValue;
                            double distance2 = double.MaxValue;
                            if (dcmFiles[0].Dataset.Contains(DicomTag.SpacingBetweenSlices) && dcmFiles[0].Dataset.Get<double>(DicomTag.SpacingBetweenSlices, 0) != 0)
                            {
                                distance1 = Math.Abs(dcmFiles[0].Dataset.Get<double>(DicomTag.SpacingBetweenSlices, 0));
                            }
                            else if (dcmFiles[0].Dataset.Contains(DicomTag.SliceThickness) && dcmFiles[0].Dataset.Get<double>(DicomTag.SliceThickness, 0) != 0)
                            {
                                distance2 = Math.Abs(dcmFiles[0].Dataset.Get<double>(DicomTag.SliceThickness, 0));
                            }
                            pixelz = Math.Abs(Math.Round(distancesUnique[1] - distancesUnique[0], 12));
                            if (Math.Abs(pixelz - distance1) < 0.00000001)
                            {
                                pixelz = distance1;
                                if (node != null)
                                    node.Log("SpacingBetweenSlices used as z voxel size.");
                            }
                            else if (Math.Abs(pixelz - distance2) < 0.00000001)
                            {
                                pixelz = distance2;
                                if (node != null)
                                    node.Log("SliceThickness used as z voxel size.");
                            }
                        }
                        else
                        {
                            if (dcmFiles[0].Dataset.Contains(DicomTag.SpacingBetweenSlices) &&
                                 dcmFiles[0].Dataset.Get<double>(DicomTag.SpacingBetweenSlices, 0) != 0)
                            {
                                pixelz = Math.Abs(dcmFiles[0].Dataset.Get<double>(DicomTag.SpacingBetweenSlices, 0));
                                if (node != null)
                                    node.Log("Single slice, SpacingBetweenSlices used as z voxel size.");
                            }
                            else if (dcmFiles[0].Dataset.Contains(DicomTag.SliceThickness) && dcmFiles[0].Dataset.Get<double>(DicomTag.SliceThickness, 0) != 0)
                            {
                                pixelz = Math.Abs(dcmFiles[0].Dataset.Get<double>(DicomTag.SliceThickness, 0));
                                if (node != null)
                                    node.Log("Single slice, SliceThickness used as z voxel size.");
                            }
                        }
                        // For a single position with no spacing tag, NM leaves the Z size at 0.
                        outImage = Image4DFloat.CreateEmpty(GetName(dcmFiles[kvp.Key].Dataset), dcmFiles[kvp.Key].Dataset.Get<ushort>(DicomTag.Columns, 0), dcmFiles[0].Dataset.Get<ushort>(DicomTag.Rows, 0), (int)(ushort)(tlen * dcmFiles[kvp.Key].Dataset.GetSingleValueOrDefault(DicomTag.NumberOfFrames, 1)), (int)(ushort)zlen, pixelSizes[0], pixelSizes[1], pixelz, start2, rot, new MetaData(zlen), timeOffsets);
                    }
                    // Dataset metadata is recorded once per time point, from its first sorted
                    // slice.
                    if (frameCounter < 1)
                    {
                        outImage.Metadata.AddDicomInfo(dcmFiles[kvp.Key].Dataset, tags, timeCounter);
                    }

                    if (node != null)
                    {
                        if (node.Aborting) break;
                    }

                    AddFileToSlice(dcmFiles[kvp.Key], frameCounter, timeCounter, outImage);
                    frameCounter += dcmFiles[kvp.Key].Dataset.GetSingleValueOrDefault(DicomTag.NumberOfFrames, 1);
                }
                timeCounter++;
            }

            return outImage;
        }

        /// <summary>
        /// Adds one single-frame dose file into slice z of the only time point, scaling raw values
        /// to dose. The slice start comes from GetFirstIndexSlice with no time offset, since the
        /// dose image has one time point.
        /// </summary>
        private static void AddDoseSingleFrameData(DicomFile dcmFile, int z, Image4DFloat outImage)
        {
            // Intercept and slope default to 0 when absent; a zero slope routes the file to the
            // branch that applies DoseGridScaling alone.
            float imageOffset = (float)dcmFile.Dataset.Get<double>(DicomTag.RescaleIntercept, 0d);
            float imageSlope = (float)dcmFile.Dataset.Get<double>(DicomTag.RescaleSlope, 0d);
            // DoseGridScaling multiplies the value in both branches below, so it sets the final
            // dose scale whatever the rescale tags hold.
            float doseSlope = (float)dcmFile.Dataset.Get<double>(DicomTag.DoseGridScaling, 0);

            // Only frame 0 is used for single-frame dose files.
            DicomImage dcmImage = new DicomImage(dcmFile.Dataset, 0); //Only reads first frame

            // Any photometric interpretation whose text starts with Mono passes; any other
            // interpretation throws before a voxel is touched.
            if (!dcmImage.PhotometricInterpretation.ToString().StartsWith("Mono"))
            {
                throw new Exception("Only Monochrome 2 and 1 photometric interpretation supported.");
            }

            byte[] data = dcmImage.PixelData.GetFrame(0).Data;

            // Rescale slope is applied only when it is nonzero and differs from DoseGridScaling.
            // Otherwise raw values are read as unsigned and multiplied by DoseGridScaling alone.
            // Example: raw 1000 with scaling 0.001 gives 1 Gy.
            if (imageSlope != 0 && imageSlope != doseSlope)
            {
                switch (dcmImage.PixelData.BytesAllocated)
                {
                    case 2:
                        // Two bytes per voxel, so a 100 by 100 slice is 20000 bytes and 10000
                        // values, written from the slice's first index onward.
                        int nu16 = data.Length / 2;
                        int bu16 = outImage.GetFirstIndexSlice(z);
                        // Unsigned and signed 16-bit values take separate loops so that negative
                        // stored values keep their sign. Example: slope 2, intercept 0 and scaling
                        // 0.001 turn a raw 500 into 1.0.
                        if (dcmImage.PixelData.PixelRepresentation == PixelRepresentation.Unsigned)
                        {
                            for (int i = bu16; i < bu16 + nu16; i++)
                            {
                                // Values are added with += rather than assigned. Several files
                                // mapped to the same slice are summed, which relies on the empty
                                // image starting at zero.
                                outImage[i] += (((BitConverter.ToUInt16(data, (i - bu16) * 2)) * (imageSlope) + imageOffset) * doseSlope);
                            }
                        }
                        else
                        {
                            for (int i = bu16; i < bu16 + nu16; i++)
                            {
                                outImage[i] += (((BitConverter.ToInt16(data, (i - bu16) * 2)) * (imageSlope) + imageOffset) * doseSlope);
                            }
                        }
                        break;
                    case 4:
                        int nu32 = data.Length / 4;
                        int bu32 = outImage.GetFirstIndexSlice(z);
                        if (dcmImage.PixelData.PixelRepresentation == PixelRepresentation.Unsigned)
                        {
                            for (int i = bu32; i < bu32 + nu32; i++)
                            {
                                outImage[i] += (float)((BitConverter.ToUInt32(data, (i - bu32) * 4) * (imageSlope) + imageOffset) * doseSlope);
                            }
                        }
                        else
                        {
                            for (int i = bu32; i < bu32 + nu32; i++)
                            {
                                outImage[i] += (((BitConverter.ToInt32(data, (i - bu32) * 4)) * (imageSlope) + imageOffset) * doseSlope);
                            }
                        }
                        break;
                    default:
                        // Only 2- and 4-byte samples are handled; any other allocation throws
                        // before anything is added to the slice.
                        throw new Exception("Wrong number of bits " + dcmImage.PixelData.BytesAllocated);
                }
            }
            else
            {
                // Here intercept and pixel representation are ignored: values are read as unsigned
                // and multiplied by DoseGridScaling. Example: a 4-byte raw value of 250000 with
                // scaling 0.0001 adds 25.
                switch (dcmImage.PixelData.BytesAllocated)
                {
                    case 2:
                        int nd16 = data.Length / 2;
                        int bd16 = outImage.GetFirstIndexSlice(z);
                        for (int i = bd16; i < bd16 + nd16; i++)
                        {
                            outImage[i] += (float)((BitConverter.ToUInt16(data, (i - bd16) * 2) * doseSlope));
                        }
                        break;
                    case 4:
                        int nd32 = data.Length / 4;
                        int bd32 = outImage.GetFirstIndexSlice(z);
                        for (int i = bd32; i < bd32 + nd32; i++)
                        {
                            outImage[i] += (float)(((float)BitConverter.ToUInt32(data, (i - bd32) * 4) * doseSlope));
                        }
                        break;
                    default:
                        throw new Exception("Wrong number of bits " + dcmImage.PixelData.BytesAllocated);
                }
            }
        }

        /// <summary>
        /// Every file in the plan group is added into the same grid, so per-beam or per-fraction
        /// files sum to a total dose.
        /// </summary>
        private static void AddDoseMultiFrameData(DicomFile dcmFile, Image4DFloat outImage, int[] zPositions)
        {
            // The rescale and dose scaling tags are read once for the whole file, and every frame
            // uses the same factors.
            float imageOffset = (float)dcmFile.Dataset.Get<double>(DicomTag.RescaleIntercept, 0d);
            float imageSlope = (float)dcmFile.Dataset.Get<double>(DicomTag.RescaleSlope, 0d);
            float doseSlope = (float)dcmFile.Dataset.Get<double>(DicomTag.DoseGridScaling, 0);

            // The image object is created once, and its pixel data then serves every frame index
            // in the loop below.
            DicomImage dcmImage = new DicomImage(dcmFile.Dataset, 0); //Read first Frame

            if (!dcmImage.PhotometricInterpretation.ToString().StartsWith("Mono"))
            {
                throw new Exception("Only Monochrome 2 and 1 photometric interpretation supported.");
            }

            // Loops over the frame map built in BuildFileArrayRTDOSE, whose length is the first
            // file's NumberOfFrames. With the map 2, 1, 0, frame 0 fills slice 2 and frame 2 fills
            // slice 0.
            for (int i = 0; i < zPositions.Length; i++)
            {
                int z = zPositions[i];
                // Frame i of the file is written to slice zPositions[i], which may reverse the
                // stored order.
                byte[] data = dcmImage.PixelData.GetFrame(i).Data;

                // Same choice as in AddDoseSingleFrameData: the rescale slope joins
                // DoseGridScaling only when it is nonzero and not equal to it.
                if (imageSlope != 0 && imageSlope != doseSlope)
                {
                    switch (dcmImage.PixelData.BytesAllocated)
                    {
                        case 2:
                            int nu16 = data.Length / 2;
                            int bu16 = outImage.GetFirstIndexSlice(z);
                            if (dcmImage.PixelData.PixelRepresentation == PixelRepresentation.Unsigned)
                            {
                                for (int k = bu16; k < bu16 + nu16; k++)
                                {
                                    outImage[k] += (((BitConverter.ToUInt16(data, (k - bu16) * 2)) * (imageSlope) + imageOffset) * doseSlope);
                                }
                            }
                            else
                            {
                                for (int k = bu16; k < bu16 + nu16; k++)
                                {
                                    outImage[k] += (((BitConverter.ToInt16(data, (k - bu16) * 2)) * (imageSlope) + imageOffset) * doseSlope);
                                }
                            }
                            break;
                        case 4:
                            int nu32 = data.Length / 4;
                            int bu32 = outImage.GetFirstIndexSlice(z);
                            if (dcmImage.PixelData.PixelRepresentation == PixelRepresentation.Unsigned)
                            {
                                for (int k = bu32; k < bu32 + nu32; k++)
                                {
                                    outImage[k] += (float)((BitConverter.ToUInt32(data, (k - bu32) * 4) * (imageSlope) + imageOffset) * doseSlope);
                                }
                            }
                            else
                            {
                                for (int k = bu32; k < bu32 + nu32; k++)
                                {
                                    outImage[k] += (((BitConverter.ToInt32(data, (k - bu32) * 4)) * (imageSlope) + imageOffset) * doseSlope);
                                }
                            }
                            break;
                        default:
                            throw new Exception("Wrong number of bits " + dcmImage.PixelData.BytesAllocated);
                    }
                }
                else
                {
                    switch (dcmImage.PixelData.BytesAllocated)
                    {
                        case 2:
                            int nd16 = data.Length / 2;
                            int bd16 = outImage.GetFirstIndexSlice(z);
                            for (int k = bd16; k < bd16 + nd16; k++)
                            {
                                outImage[k] += (float)((BitConverter.ToUInt16(data, (k - bd16) * 2) * doseSlope));
                            }
                            break;
                        case 4:
                            int nd32 = data.Length / 4;
                            int bd32 = outImage.GetFirstIndexSlice(z);
                            for (int k = bd32; k < bd32 + nd32; k++)
                            {
                                outImage[k] += (float)(((float)BitConverter.ToUInt32(data, (k - bd32) * 4) * doseSlope));
                            }
                            break;
                        default:
                            throw new Exception("Wrong number of bits " + dcmImage.PixelData.BytesAllocated);
                    }
                }
            }
        }

        #region Registrations

        /// <summary>
        /// Wraps a single registration file and returns the deduplicated collection.
        /// </summary>
        public static RegistrationCollection ProcessRegistrations(DicomFile dcmFile)
        {
            var files = new List<DicomFile>() { dcmFile };
            return ProcessRegistrations(files);
        }

        /// <summary>
        /// Reads every registration, both directions of each, and keeps the first of any set that
        /// Registration.Equals treats as equal. The duplicate check scans the collection built so
        /// far, so its cost grows with the square of the count.
        /// </summary>
        public static RegistrationCollection ProcessRegistrations(List<DicomFile> dcmFiles)
        {
            RegistrationCollection registrationCollection = new RegistrationCollection();
            // GetRegistration throws on the first file that is not REG, so one wrong file fails
            // the whole call.
            List<Registration> newRegistrations = GetRegistration(dcmFiles);

            if (newRegistrations.Count > 0)
            {
                int added = 0;
                foreach (Registration r in newRegistrations)
                {
                    bool isUnique = true;

                    // Duplicates are found with Registration.Equals, and the first occurrence is
                    // kept.
                    foreach (Registration existingRegistration in registrationCollection.Registrations)
                    {
                        if (existingRegistration.Equals(r))
                        {
                            isUnique = false;
                            break;
                        }
                    }
                    if (isUnique)
                    {
                        registrationCollection.Registrations.Add(r);
                        added++;
                    }
                }
            }

            return registrationCollection;
        }

        /// <summary>
        /// Walks each file's registration sequence, then each item's matrix registration sequence,
        /// then its matrix sequence, and builds one rigid registration plus its inverse for each
        /// accepted matrix.
        /// </summary>
        private static List<Registration> GetRegistration(List<DicomFile> files)
        {
            List<Registration> registrationList = new List<Registration>();

            foreach (DicomFile file in files)
            {
                // Modality is read at value index 0 and has to be exactly REG, in upper case.
                string modality = file.Dataset.Get<string>(DicomTag.Modality, 0);
                if (!modality.Equals("REG"))
                {
                    throw new Exception("Wrong modality (" + modality + ") of registration file.");
                }

                string ownFrameOfRef = file.Dataset.Get<string>(DicomTag.FrameOfReferenceUID, 0);

                // Only items registering another frame of reference, with a patient transform or
                // an empty comment, are read.
                foreach (DicomDataset item in file.Dataset.Get<DicomSequence>(DicomTag.RegistrationSequence, 0).Items)
                {
                    // An item whose frame of reference equals the file's own describes the file's
                    // own frame and is skipped.
                    string registeredFrameOfRef = item.Get<string>(DicomTag.FrameOfReferenceUID, 0);
                    if (!registeredFrameOfRef.Equals(ownFrameOfRef))
                    {
                        foreach (DicomDataset item1 in item.Get<DicomSequence>(DicomTag.MatrixRegistrationSequence, 0).Items)
                        {
                            string comment = item1.Get<string>(DicomTag.FrameOfReferenceTransformationComment, "");
                            // The comment is compared in upper case, so patient, Patient and
                            // PATIENT all pass; any other non-empty comment skips the item.
                            if (comment == "" || comment.ToUpper().Equals("PATIENT"))
                            {
                                DicomSequence matrixSequence = item1.Get<DicomSequence>(DicomTag.MatrixSequence, 0);
                                string code = "";
                                if (item1.Contains(DicomTag.RegistrationTypeCodeSequence))
                                {
                                    DicomSequence typeSequence = item1.Get<DicomSequence>(DicomTag.RegistrationTypeCodeSequence, 0);
                                    // Without a type code sequence, or with an empty one, the code
                                    // stays empty before conversion; two or more items throw.
                                    if (typeSequence.Items.Count == 1)
                                    {
                                        code = typeSequence.Items[0].Get<string>(DicomTag.CodeValue, 0);
                                    }
                                    else if (typeSequence.Items.Count > 1)
                                    {
                                        throw new Exception("Multiple registration type codes not supported.");
                                    }

                                }
                                // At most one matrix per item is accepted, so the loop below runs
                                // zero or one time.
                                if (matrixSequence.Items.Count > 1)
                                {
                                    throw new Exception("Multiple registration matrices not supported.");
                                }
                                RegistrationTypeCode RegistrationTypeCode = Registration.ConvertTypeCode(code);
                                foreach (DicomDataset item2 in matrixSequence.Items)
                                {
                                    string matrixType = item2.Get<string>(DicomTag.FrameOfReferenceTransformationMatrixType, 0);
                                    // The matrix tag's values go straight to the Matrix4
                                    // constructor in the order they are stored.
                                    Matrix4 matrix = new Matrix4(item2.Get<double[]>(DicomTag.FrameOfReferenceTransformationMatrix, 0));
                                    // Matrix types other than RIGID, compared in upper case, are
                                    // skipped without a message.
                                    if (matrixType.ToUpper().Equals("RIGID"))
                                    {
                                        // The registration maps from the file's own frame of
                                        // reference to the registered one and carries the item's
                                        // comment and converted type code.
                                        Registration registration = new Registration(ownFrameOfRef, registeredFrameOfRef, matrix, comment, RegistrationMatrixType.RIGID, RegistrationTypeCode);
                                        registrationList.Add(registration);
                                        // Both directions are stored, so a lookup can go from
                                        // either frame to the other.
                                        registrationList.Add(registration.Inverse());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return registrationList;
        }

        #endregion Registrations

        #region RTSTRUCT

        /// <summary>
        /// Reads one RTSTRUCT file, limited to the frame of reference named by its first
        /// referenced-frame item. When there is no such item, the frame passed on is empty, which
        /// the list overload treats as accepting any file.
        /// </summary>
        public static RTStructCollection ProcessStructs(DicomFile structFile, Node node = null)
        {
            DicomSequence referencedFrameOfReferenceSequence = structFile.Dataset.Get<DicomSequence>(DicomTag.ReferencedFrameOfReferenceSequence, null);
            string mainFrameOfRef = String.Empty;
            if ((referencedFrameOfReferenceSequence != null) && (referencedFrameOfReferenceSequence.Items.Count > 0))
            {
                mainFrameOfRef = referencedFrameOfReferenceSequence.Items[0].Get<string>(DicomTag.FrameOfReferenceUID, "");
            }
            // Get with a string default can return null, which is normalised to empty so every
            // frame of reference is accepted.
            if (mainFrameOfRef == null)
            {
                mainFrameOfRef = string.Empty;
            }
            var files = new List<DicomFile>() { structFile };
            return ProcessStructs(mainFrameOfRef, files, node);
        }

        /// <summary>
        /// Reads each struct file whose referenced frame matches frameOfRef, collects named
        /// structures that have an observation and pass the optional filter, and runs their contour
        /// processors in parallel. Every structure is then initialised, and duplicate names are
        /// renamed across all files.
        /// </summary>
        public static RTStructCollection ProcessStructs(string frameOfRef, List<DicomFile> structFiles, Node node = null, StringFilter filter = null)
        {
            RTStructCollection rtStructCollection = new RTStructCollection();

            foreach (DicomFile structFile in structFiles)
            {
                List<RTStruct> rtStructList = new List<RTStruct>();

                string modality = structFile.Dataset.Get<string>(DicomTag.Modality, "");
                if (!modality.Equals("RTSTRUCT"))
                {
                    // The message embeds the file object's string form to identify it.
                    throw new Exception("Wrong modality (" + modality + ") of struct file " + structFile + ".");
                }

                // The struct file's own frame of reference is taken from the first item of its
                // referenced-frame sequence.
                string structFrameOfRef = structFile.Dataset.Get<DicomSequence>(DicomTag.ReferencedFrameOfReferenceSequence, 0).Items[0].Get<string>(DicomTag.FrameOfReferenceUID, "");

                // An empty frameOfRef accepts every struct file. Otherwise only files referencing
                // that frame are read.
                if ((structFrameOfRef != null && structFrameOfRef.Equals(frameOfRef)) || frameOfRef.Length == 0)
                {
                    // Missing sequences default to empty ones, so their loops run zero times and
                    // the file yields no structures.
                    DicomSequence structureSetROIseq = structFile.Dataset.Get<DicomSequence>(DicomTag.StructureSetROISequence, new DicomSequence(DicomTag.StructureSetROISequence, new DicomDataset[] { }));
                    DicomSequence ROIContourSeq = structFile.Dataset.Get<DicomSequence>(DicomTag.ROIContourSequence, new DicomSequence(DicomTag.ROIContourSequence, new DicomDataset[] { }));
                    DicomSequence RTROIObservationsSeq = structFile.Dataset.Get<DicomSequence>(DicomTag.RTROIObservationsSequence, new DicomSequence(DicomTag.RTROIObservationsSequence, new DicomDataset[] { }));

                    //Get all structures (with names), including empty structures
                    foreach (DicomDataset item in structureSetROIseq.Items)
                    {
                        int structNr = item.Get<int>(DicomTag.ROINumber, -1);
                        // A structure is listed only when it has a matching observation. ROIs
                        // without one are skipped, even when they have contours.
                        foreach (DicomDataset item1 in RTROIObservationsSeq.Items)
                        {
                            // Observations are matched by ReferencedROINumber; an ROI referenced
                            // by two observation items is added twice, and the second copy later
                            // receives a _DUP suffix.
                            if (item1.Contains(DicomTag.ReferencedROINumber) && item1.Get<int>(DicomTag.ReferencedROINumber, 0) == structNr)
                            {
                                ROIInterpretedType roiType = ROIInterpretedType.NONE;
                                // An unknown interpreted type leaves roiType at its default, since
                                // the result of TryParse is ignored.
                                Enum.TryParse(item1.GetValueOrDefault<string>(DicomTag.RTROIInterpretedType, 0, "NONE"), out roiType);

                                string structName = item.Get<string>(DicomTag.ROIName, "");
                                // The filter is applied to the raw ROI name, before any trimming
                                // or duplicate renaming; a null filter keeps every name.
                                if (filter != null)
                                {
                                    if (filter.Match(structName))
                                    {
                                        rtStructList.Add(new RTStruct(structName, structNr, roiType));
                                    }
                                }
                                else
                                {
                                    rtStructList.Add(new RTStruct(structName, structNr, roiType));
                                }
                            }
                        }
                    }

                    // The counter restarts at 1 for each file.
                    int counter = 1;
                    List<ContourProcessor> subContourProcessors = new List<ContourProcessor>();
                    foreach (DicomDataset item in ROIContourSeq.Items)
                    {
                        int structNr = item.Get<int>(DicomTag.ReferencedROINumber, -1);
                        // Each contour item is matched against every collected structure with the
                        // same number, so duplicated entries each get their own processor over the
                        // same contour sequence.
                        for (int i = 0; i < rtStructList.Count; i++)
                        {
                            if (rtStructList[i].ROINumber == structNr)
                            {
                                // A missing ContourSequence is passed on to the processor as null.
                                DicomSequence contourSequence = item.Get<DicomSequence>(DicomTag.ContourSequence, null);

                                // The counter numbers contour processors in order across this
                                // file. The processors then run in parallel, each on its own
                                // structure.
                                subContourProcessors.Add(new ContourProcessor(contourSequence, rtStructList[i], counter));
                                counter++;
                            }
                        }
                    }

                    // Parallel.ForEach returns only after every processor has finished, so the
                    // structures are complete when they are added; the same node is shared by all
                    // running processors.
                    Parallel.ForEach(subContourProcessors, (processor) => { processor.Process(node); });

                    // Structures are added in the order of the structure set sequence, file after
                    // file.
                    foreach(RTStruct rts in rtStructList)
                    {
                        rtStructCollection.RTStructs.Add(rts);
                    }
                }
            }

            // Renaming runs over the whole collection, across files. Example: names GTV, "gtv "
            // and GTV become GTV, "gtv _DUP1" and GTV_DUP2, because the suffix is appended to the
            // untrimmed original name.
            for (int i = 0; i < rtStructCollection.RTStructs.Count; i++)
            {
                // Each structure is initialised when the outer loop reaches it, after any earlier
                // rename has been applied to it.
                rtStructCollection.RTStructs[i].Initialize();

                int counter = 1;
                string currentStructName = rtStructCollection.RTStructs[i].ROIName.Trim().ToUpper();
                // Names are compared trimmed and case-insensitively. The second and later copies
                // get _DUP1, _DUP2 and so on, while the first keeps its name.
                for (int j = i + 1; j < rtStructCollection.RTStructs.Count; j++)
                {
                    string nextStructName = rtStructCollection.RTStructs[j].ROIName.Trim().ToUpper();
                    if (currentStructName.Equals(nextStructName))
                    {
                        rtStructCollection.RTStructs[j].ROIName = rtStructCollection.RTStructs[j].ROIName + "_DUP" + counter;
                        counter++;
                    }
                }
            }
            return rtStructCollection;
        }

        /// <summary>
        /// Records, for time point t, a node named by the 1-based slice number that holds the
        /// slice's SOP instance UID and the centre of voxel (0, 0, z). The swapped-layout transpose
        /// in BuildFileArray later reads the UID back by that path.
        /// </summary>
        private static void AddSliceMetadata(Image4D outImage, DicomDataset data, int z, int t)
        {
            // Slice entries are stored under MICESliceInfo at the time point, named by the 1-based
            // slice number.
            if (!outImage.Metadata.MetaNodes[t].Contains("MICESliceInfo"))
            {
                // The container node is created once per time point and reused for later slices.
                outImage.Metadata.MetaNodes[t].Add("MICESliceInfo");
            }
            // The recorded position is computed from the image's geometry, not read from the file,
            // so it matches the origin and spacing chosen earlier.
            Vector3 center = outImage.GetCenterOfVoxel(0, 0, z);
            MetaNode posNode = new MetaNode("Position");
            posNode.Add("X", center[0]);
            posNode.Add("Y", center[1]);
            posNode.Add("Z", center[2]);
            // Example: slice z = 0 is stored under the name "1" and slice 9 under "10".
            MetaNode node = new MetaNode((z + 1).ToString());
            // A missing SOP UID is stored as an empty string.
            node.Add("SOPInstanceUID", data.GetSingleValueOrDefault(DicomTag.SOPInstanceUID, ""));
            node.Add(posNode);
            outImage.Metadata.MetaNodes[t]["MICESliceInfo"].Add(node);
        }

        private static void AddSliceMetadata(Image4D outImage, DicomFile file, int z, int t)
        {
            AddSliceMetadata(outImage, file.Dataset, z, t);
        }

        /// <summary>
        /// Copies all frames of one file into consecutive slices from z onward in time point t,
        /// converting stored integers to float and applying the rescale, or copies float pixel data
        /// directly. A file with neither pixel tag leaves its slices untouched and gets no slice
        /// metadata.
        /// </summary>
        private static void AddFileToSlice(DicomFile dcmFile, int z, int t, Image4DFloat outImage)
        {
            // Both rescale values default to 0 when absent, which turns rescaling off below unless
            // one of them is nonzero.
            float imageOffset = (float)dcmFile.Dataset.GetSingleValueOrDefault<double>(DicomTag.RescaleIntercept, 0);
            float imageSlope = (float)dcmFile.Dataset.GetSingleValueOrDefault<double>(DicomTag.RescaleSlope, 0);

            if (dcmFile.Dataset.Contains(DicomTag.PixelData))
            {
                // The false argument reads the pixel element already in the dataset instead of
                // creating one.
                DicomPixelData pixelData = DicomPixelData.Create(dcmFile.Dataset, false);

                // Compressed or lossy syntaxes are decoded by cloning to implicit little endian
                // before the raw frames are read.
                if (pixelData.Syntax.IsEncapsulated || pixelData.Syntax.IsLossy)
                {
                    // The clone replaces only this method's local reference, and the decoded copy
                    // is what frames and slice metadata are read from.
                    dcmFile = dcmFile.Clone(DicomTransferSyntax.ImplicitVRLittleEndian);
                    pixelData = DicomPixelData.Create(dcmFile.Dataset, false);
                }

                // The frame start for t is added to each slice start below to get the flat voxel
                // index.
                int index = outImage.GetFirstIndexFrame(t);
                // Multi-frame files write frame f into slice z + f of time point t, so one file
                // can fill several slices.
                for (int f = 0; f < pixelData.NumberOfFrames; f++)
                {
                    // Slice metadata is written before the pixels, one entry per frame, so a
                    // multi-frame file leaves one entry for each slice it fills.
                    AddSliceMetadata(outImage, dcmFile, z + f, t);
                    // The factory returns a typed view of frame f, and its concrete type decides
                    // which copy branch runs.
                    global::Dicom.Imaging.Render.IPixelData pixelDataLayer = global::Dicom.Imaging.Render.PixelDataFactory.Create(pixelData, f);
                    // Only single-component data is accepted; colour and other multi-sample frames
                    // throw.
                    if (pixelDataLayer.Components == 1)
                    {
                        int index2 = outImage.GetFirstIndexSlice(z + f) + index;
                        // Types are compared exactly, so only the listed classes copy data. A
                        // single-component type not in the list copies nothing, yet the rescale
                        // loop below still runs over the slice.
                        Type type = pixelDataLayer.GetType();
                        if (type == typeof(global::Dicom.Imaging.Render.GrayscalePixelDataS16))
                        {
                            global::Dicom.Imaging.Render.GrayscalePixelDataS16 pixS16 = pixelDataLayer as global::Dicom.Imaging.Render.GrayscalePixelDataS16;
                            // Array.Copy converts the integer pixel values to the float voxel
                            // array element by element.
                            Array.Copy(pixS16.Data, 0, outImage.GetArray(), index2, pixS16.Data.Length);
                        }
                        else if (type == typeof(global::Dicom.Imaging.Render.GrayscalePixelDataS32))
                        {
                            global::Dicom.Imaging.Render.GrayscalePixelDataS32 pixS32 = pixelDataLayer as global::Dicom.Imaging.Render.GrayscalePixelDataS32;
                            Array.Copy(pixS32.Data, 0, outImage.GetArray(), index2, pixS32.Data.Length);
                        }
                        else if (type == typeof(global::Dicom.Imaging.Render.GrayscalePixelDataU8))
                        {
                            global::Dicom.Imaging.Render.GrayscalePixelDataU8 pixU8 = pixelDataLayer as global::Dicom.Imaging.Render.GrayscalePixelDataU8;
                            Array.Copy(pixU8.Data, 0, outImage.GetArray(), index2, pixU8.Data.Length);
                        }
                        else if (type == typeof(global::Dicom.Imaging.Render.GrayscalePixelDataU16))
                        {
                            global::Dicom.Imaging.Render.GrayscalePixelDataU16 pixU16 = pixelDataLayer as global::Dicom.Imaging.Render.GrayscalePixelDataU16;
                            Array.Copy(pixU16.Data, 0, outImage.GetArray(), index2, pixU16.Data.Length);
                        }
                        else if (type == typeof(global::Dicom.Imaging.Render.GrayscalePixelDataU32))
                        {
                            global::Dicom.Imaging.Render.GrayscalePixelDataU32 pixU32 = pixelDataLayer as global::Dicom.Imaging.Render.GrayscalePixelDataU32;
                            Array.Copy(pixU32.Data, 0, outImage.GetArray(), index2, pixU32.Data.Length);
                        }
                        else if (type == typeof(global::Dicom.Imaging.Render.SingleBitPixelData)) //For RTIMAGE
                        {
                            // The cast to GrayscalePixelDataU8 relies on the library's single-bit
                            // class deriving from it, so the unpacked one-byte-per-pixel data is
                            // what gets copied.
                            global::Dicom.Imaging.Render.SingleBitPixelData pixSBPD = pixelDataLayer as global::Dicom.Imaging.Render.SingleBitPixelData;
                            global::Dicom.Imaging.Render.GrayscalePixelDataU8 pixU8 = pixSBPD as global::Dicom.Imaging.Render.GrayscalePixelDataU8;
                            Array.Copy(pixU8.Data, 0, outImage.GetArray(), index2, pixU8.Data.Length);
                        }
                        // Rescale is applied only when slope or intercept is nonzero. A file with
                        // intercept but no slope gets slope 0, which maps every pixel to the
                        // intercept.
                        if (imageSlope != 0 || imageOffset != 0)
                        {
                            // The loop covers exactly one slice, CountXY voxels from its start.
                            // Example: stored 1000 with slope 1 and intercept -1024 becomes -24.
                            for (int i = index2; i < index2 + outImage.CountXY; i++)
                            {
                                outImage[i] = outImage[i] * imageSlope + imageOffset;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Only grayscale images are supported.");
                    }
                }
            }
            else if (dcmFile.Dataset.Contains(DicomTag.FloatPixelData))
            {
                // Float pixel data is copied without rescaling and without per-slice metadata.
                float[] data = dcmFile.Dataset.GetValue<float[]>(DicomTag.FloatPixelData, 0);
                // One float array is copied from the slice start; the copy length is the array
                // length, so a multi-frame array runs on into the following slices.
                int index = outImage.GetFirstIndexSlice(z) + outImage.GetFirstIndexFrame(t);
                Array.Copy(data, 0, outImage.GetArray(), index, data.Length);
            }
        }

        #endregion RTSTRUCT

        #region RWV only
        /// <summary>
        /// Reads a parametric map from its single multi-frame file into a float image with one time
        /// point.
        /// </summary>
        private static Image4DFloat BuildFileArrayPM(DicomFile file, DicomTagsSet tagsSet = null)
        {
            DicomTagsSet tags = tagsSet ?? DicomTagsSet.All;

            // A parametric map is read from one multi-frame file. Frames become Z slices, and
            // geometry comes from the shared functional groups and the first per-frame position.
            int numColumns = file.Dataset.GetSingleValue<int>(DicomTag.Columns);
            int numRows = file.Dataset.GetSingleValue<int>(DicomTag.Rows);
            int numFrames = file.Dataset.GetSingleValue<int>(DicomTag.NumberOfFrames);
            DicomSequence sharedFunctionalGroupsSequence = file.Dataset.GetSequence(DicomTag.SharedFunctionalGroupsSequence);
            // Orientation is read from the shared functional groups, so every frame is taken to
            // share it.
            Matrix3 orientation = Image4D.CosinesToMatrix(sharedFunctionalGroupsSequence.Items[0].GetSequence(DicomTag.PlaneOrientationSequence).Items[0].GetValues<double>(DicomTag.ImageOrientationPatient));
            // PixelSpacing value 0 becomes the X voxel size and value 1 the Y size.
            double voxellSizeX = sharedFunctionalGroupsSequence.Items[0].GetSequence(DicomTag.PixelMeasuresSequence).Items[0].GetValue<double>(DicomTag.PixelSpacing, 0);
            double voxellSizeY = sharedFunctionalGroupsSequence.Items[0].GetSequence(DicomTag.PixelMeasuresSequence).Items[0].GetValue<double>(DicomTag.PixelSpacing, 1);
            // SpacingBetweenSlices from the same shared group becomes the Z voxel size.
            double voxellSizeZ = sharedFunctionalGroupsSequence.Items[0].GetSequence(DicomTag.PixelMeasuresSequence).Items[0].GetValue<double>(DicomTag.SpacingBetweenSlices, 0);
            // Only the first frame's position is read and becomes the origin; the positions of the
            // remaining frames are not read.
            Vector3 position = new Vector3(file.Dataset.GetSequence(DicomTag.PerFrameFunctionalGroupsSequence).Items[0].GetSequence(DicomTag.PlanePositionSequence).Items[0].GetValues<double>(DicomTag.ImagePositionPatient));
            MetaData meta = new MetaData(1);
            meta.AddDicomInfo(file.Dataset, tags);
            // One time point at offset zero; Columns give the X size, Rows the Y size, and the
            // frame count the Z size.
            Image4DFloat image = Image4DFloat.CreateEmpty(GetName(file.Dataset), numColumns, numRows, numFrames, 1, voxellSizeX, voxellSizeY, voxellSizeZ, position, orientation, meta, new TimeSpan[] { TimeSpan.Zero });
            // The float data is copied from index 0 in stored frame order, so frame k of the file
            // becomes slice k.
            float[] data = file.Dataset.Get<float[]>(DicomTag.FloatPixelData, 0);
            Array.Copy(data, 0, image.GetArray(), 0, data.Length);
            return image;
        }
        #endregion
    }
}
