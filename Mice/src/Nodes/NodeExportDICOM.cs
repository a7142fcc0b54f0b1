/*
 * Exports the images connected to the "In" input as DICOM. For CT and MR, each slice of each time
 * frame becomes one file; for RTDOSE, each image becomes one multi-frame dose file. Evaluate
 * builds the pixel datasets with GetSlicesMRCT or GetImageRTDOSE. It then adds the common, study,
 * series and patient tags, and either saves each file under a per-image folder or queues it for a
 * C-STORE send. One study UID and study time are shared by every image of a run, while each image
 * gets its own series UID and the next series number. Float voxels are packed into unsigned 16-bit
 * values, with a slope and intercept chosen per image or per slice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Dicom;
using Dicom.IO;
using Dicom.IO.Buffer;
using Dicom.IO.Writer;
using Dicom.Imaging;
using Mice.Types;
using Mice.Utility;
using Mice.LinearAlgebra;
using Mice.Utility.Dicom;
using System.IO;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Dicom.Network;
using System.Globalization;

namespace Mice.Nodes
{
    /// <summary>
    /// The attributes on its properties (DisplayName, Category, Browsable, Description) expose
    /// these settings for editing, and Evaluate reads them to decide how files are named, scaled,
    /// tagged and delivered.
    /// </summary>
    internal class NodeExportDICOM : AbstractNodeExport
    {
        /// <summary>
        /// Written as ProtocolName for MR and CT only; the RTDOSE branch of AddBasicInfo does not
        /// use it.
        /// </summary>
        string protocol = "New Protocol";
        string newName = "New Image";
        /// <summary>
        /// Backing field for SSI: when set, GetSlicesMRCT computes slope and intercept again for
        /// each slice instead of once per image.
        /// </summary>
        bool ssi = false;
        /// <summary>
        /// Backing field for FIV: when set, CT and MR slices use slope 1 and a rounded intercept;
        /// GetImageRTDOSE never reads it.
        /// </summary>
        bool fiv = false;
        bool sin = false;
        /// <summary>
        /// Backing field for OR: when set, it switches patient tags, folder placeholders and
        /// generated timestamps to the override fields below.
        /// </summary>
        bool or = false;
        /// <summary>
        /// Backing field for SDP: when set, finished files are collected in Evaluate and sent over
        /// the network instead of written to OutPath.
        /// </summary>
        bool sdp = false;
        string host = "127.0.0.1";
        string ae = "SCP";
        int port = 104;
        string oRPatientID = "";
        string oRPatientName = "";
        /// <summary>
        /// Assigned a fresh UID in the constructor, so every export from one node instance shares
        /// this frame of reference unless the user edits it.
        /// </summary>
        string orFrameOfReference = "";
        /// <summary>
        /// Formatted with the current culture at construction; GenerateDateTime parses it through
        /// DicomHelper.GetDateTime, and FormatSpecialPath inserts it as text for %DATE.
        /// </summary>
        string oRseriesDate = DateTime.Now.ToString();

        /// <summary>
        /// Read both through the Modality property in Evaluate and directly in AddBasicInfo, so
        /// both see the same value.
        /// </summary>
        DicomProcessor.DicomExportModality modality = DicomProcessor.DicomExportModality.CT;
        string seriesDescription;
        string studyDescription;
        /// <summary>
        /// Filled from the executing assembly's version in the constructor and appended to the
        /// SoftwareVersions tag.
        /// </summary>
        string softwareVersion;
        public NodeExportDICOM()
        {
            Name = "DICOM";
            NodeVersion = "0.1";
            ToolTip = "Converts and exports all connected images to dicom files.<br><br>" +
                      "<b>Note:</b> <i>Due to limitations in the DICOM format, quantization " +
                      "of values might occur. To minimize the ammount of quantization, make " +
                      "sure you limit the range of values in the images. Voxels with extreme " +
                      "values outside the window of interest will lead to a large quantization error.</i>";

            // Generated once per node instance, not once per Evaluate call, so repeated exports
            // with OR set keep the same frame of reference.
            orFrameOfReference = DicomHelper.GetUID();
            this.AddInputMulti<Image4DFloat>("In");
            this.OutPath = @"C:\Mice Export";
            softwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            studyDescription = "NOT FOR CLINICAL USE";
            // Goes through the property setter, so the value is trimmed, while studyDescription is
            // set directly and has no property to change it.
            SeriesDescription = "NOT FOR CLINICAL USE";
            this.SSI = false;
        }

        [DisplayName("Modality")]
        [Category("Export")]
        [Browsable(true)]
        [Description("Defines what the resulting DICOM images modality should be.")]
        public DicomProcessor.DicomExportModality Modality
        {
            get { return modality; }
            set { modality = value; Invalidate(); }
        }

        [DisplayName("Series Description")]
        [Category("Export")]
        [Browsable(true)]
        [Description("Defines what the resulting DICOM images series description should be.")]
        public string SeriesDescription
        {
            get { return seriesDescription; }
            // The trim here means leading and trailing blanks never reach the SeriesDescription
            // tag.
            set { seriesDescription = value.Trim(); Invalidate(); }
        }

        [DisplayName("Slicewise Slope/Intercept")]
        [Category("Export")]
        [Browsable(true)]
        [Description("If TRUE, the intercept and slope will be recalculated for each slice, this might lead to " +
                     "a smaller quantization error.")]
        public bool SSI { get { return ssi; } set { ssi = value; Invalidate(); } }

        [DisplayName("Force Integer Values")]
        [Category("Export")]
        [Browsable(true)]
        [Description("If TRUE, the node will try to save voxel values as integer values (if modality is set to RTDOSE this setting " +
                     "will be ignored). The slope will always be 1, intercept will be adjusted. Voxel values will be rounded to the " +
                     "nearest integer value. If the total span of values in the image is more than 65535, values outside that span will " +
                     "be truncated." +
                     "<br><br>" +
                     "<b>WARNING:</b> <i>Using this feature might drastically change your data and should only be used if you fully understand " +
                     "what it does.</i>")]
        public bool FIV { get { return fiv; } set { fiv = value; Invalidate(); } }

        [DisplayName("Protocol Name")]
        [Category("Export")]
        [Browsable(true)]
        [Description("Name of the protocol if applicable.")]
        public string Protocol { get { return protocol; } set { protocol = value.Trim(); Invalidate(); } }

        [DisplayName("Set Image Name")]
        [Category("Export")]
        [Browsable(true)]
        [Description("If TRUE, the specified image name will be used to name the image(s). If more " +
                     "than one image is connected, a counter will be added to the end of the name.")]
        public bool SIN { get { return sin; } set { sin = value; Invalidate(); } }

        [DisplayName("Image Name")]
        [Category("Export")]
        [Browsable(true)]
        [Description("The new image name, will be used to name the image if the 'Set Image Name' option is " +
                     "selected.")]
        public string NewName { get { return newName; } set { newName = value.Trim(); Invalidate(); } }

        [DisplayName("Override Metadata")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("If TRUE, the metadata for the exported files will be set to the fields in this category. The " +
                     "patient metadata from the input images will not be used if this is set.")]
        public bool OR { get { return or; } set { or = value; Invalidate(); } }

        [DisplayName("Send to remote storage")]
        [Category("DICOM Remote")]
        [Browsable(true)]
        [Description("If TRUE, the files will be sent to a remote DICOM storage instead of being saved to disk.")]
        public bool SDP { get { return sdp; } set { sdp = value; Invalidate(); } }

        [DisplayName("Host")]
        [Category("DICOM Remote")]
        [Browsable(true)]
        [Description("The IP or hostname of the remote DICOM storage.")]
        public string Host { get { return host; } set { host = value; Invalidate(); } }

        [DisplayName("AE-Title")]
        [Category("DICOM Remote")]
        [Browsable(true)]
        [Description("The AE title of the remote DICOM storage.")]
        public string AE { get { return ae; } set { ae = value; Invalidate(); } }

        [DisplayName("Port")]
        [Category("DICOM Remote")]
        [Browsable(true)]
        [Description("Port to use when connecting to the remote dicom storage.")]
        public int Port { get { return port; } set { port = value; Invalidate(); } }

        [DisplayName("Patient ID")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("Set the new patient ID.")]
        public string ORPatientID { get { return oRPatientID; } set { oRPatientID = value; Invalidate(); } }

        [DisplayName("Patient Name")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("Set the new patient name.")]
        public string ORPatientName { get { return oRPatientName; } set { oRPatientName = value; Invalidate(); } }

        [DisplayName("Frame of Reference")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("Set the new frame of reference.")]
        public string ORFoR { get { return orFrameOfReference; } set { orFrameOfReference = value; Invalidate(); } }

        [DisplayName("Study Date")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("Set the new study date.")]
        public string ORStudyDate { get { return oRseriesDate; } set { oRseriesDate = value; Invalidate(); } }

        public override void Evaluate()
        {
            // The study UID and study time are made once per run, so all images exported together
            // land in a single study.
            var studyUID = DicomHelper.GetUID();
            var studyDateTime = GenerateDateTime();
            int progressTotal = 0;
            var images = Inputs["In"].GetValues<Image4DFloat>();
            var ds = new Dictionary<string, DicomFile>();
            bool multiFile;
            int seriesNumber;
            int imageNumber;
            foreach (var im in images)
            {
                // One progress step is counted for each slice of each time frame, matching the one
                // ProgressStep per dataset in the CT/MR loop.
                progressTotal += im.SizeZ * im.SizeT;
            }
            // The counter suffix is added only when more than one image is connected; a single
            // image keeps the plain name.
            multiFile = images.Count > 1;
            SetMaxProgressSteps(progressTotal);
            seriesNumber = 1;
            imageNumber = 1;
            // Modality values other than these three match neither branch, so nothing is saved or
            // sent.
            if (Modality == DicomProcessor.DicomExportModality.CT || Modality == DicomProcessor.DicomExportModality.MR)
            {
                foreach (var im in images)
                {
                    // Runs for every image, before the counter is applied, so the name also serves
                    // as the folder name after ToPathSegment.
                    var newName = SIN ? NewName.Trim() : im.Name;
                    newName = (SIN && multiFile) ? newName + "_" + imageNumber.ToString() : newName;
                    imageNumber++;
                    var seriesDateTime = GenerateDateTime();
                    // Each input image is its own series, with a new UID and series time, while
                    // series numbers count up from 1 across the run.
                    var seriesUID = DicomHelper.GetUID();
                    var datasets = GetSlicesMRCT(im);
                    //Create folder for images
                    var fpath = Path.Combine(FormatSpecialPath(OutPath, im), ToPathSegment(newName));
                    if (!Directory.Exists(fpath))
                    {
                        Directory.CreateDirectory(fpath);
                    }
                    // Header tags are added after GetSlicesMRCT has built the pixel data, and the
                    // study, series and patient values are the same for every slice of this image.
                    for (int i = 0; i < datasets.Length; i++)
                    {
                        //Add general series info
                        AddBasicInfo(datasets[i]);
                        AddStudyInfo(datasets[i], studyDateTime, studyUID);
                        AddSeriesInfo(datasets[i], seriesDateTime, seriesUID, seriesNumber);
                        AddPatientInfo(datasets[i], im.Metadata);
                        //Create save name
                        var filename = Modality.ToString() + "." + datasets[i].Dataset.Get<string>(DicomTag.SOPInstanceUID) + ".dcm";
                        //Save image slice to disk
                        if (!SDP)
                        {
                            datasets[i].Save(Path.Combine(fpath, filename));
                        }
                        else
                        {
                            // Queued under the file name, so Dictionary.Add requires every
                            // generated name in the run to differ.
                            ds.Add(filename, datasets[i]);
                        }
                        
                        ProgressStep();
                    }
                    seriesNumber++;
                }
            }
            else if (Modality == DicomProcessor.DicomExportModality.RTDOSE)
            {
                // Replaces the voxel-based total from above, because this branch reports one step
                // per image rather than per slice.
                SetMaxProgressSteps(images.Count);
                foreach (var im in images)
                {
                    var newName = SIN ? NewName.Trim() : im.Name;
                    newName = (SIN && multiFile) ? newName + "_" + imageNumber.ToString() : newName;
                    imageNumber++;
                    var seriesDateTime = GenerateDateTime();
                    var seriesUID = DicomHelper.GetUID();
                    //Create dose image
                    var dataset = GetImageRTDOSE(im);
                    //Create folder for images
                    var fpath = Path.Combine(FormatSpecialPath(OutPath, im), ToPathSegment(newName));
                    if (!Directory.Exists(fpath))
                    {
                        Directory.CreateDirectory(fpath);
                    }
                    //Add general series info
                    AddBasicInfo(dataset);
                    AddStudyInfo(dataset, studyDateTime, studyUID);
                    AddSeriesInfo(dataset, seriesDateTime, seriesUID, seriesNumber);
                    AddPatientInfo(dataset, im.Metadata);
                    //Create save name
                    var filename = "RD" + "." + dataset.Dataset.Get<string>(DicomTag.SOPInstanceUID) + ".dcm";
                    //Save image slice to disk
                    if (!SDP)
                    {
                        dataset.Save(Path.Combine(fpath, filename));
                    }
                    else
                    {
                        ds.Add(filename, dataset);
                    }
                    ProgressStep();
                    seriesNumber++;
                }
            }
            // The send happens only after every image is built, so all files go out over one
            // client.
            if (SDP && ds.Count > 0)
            {
                Log("Sending " + ds.Count.ToString() + " files to '" + Host.Trim() + ":" + port.ToString() + "'...");
                var dcs = new DicomClient();
                foreach (var d in ds)
                {
                    DicomCStoreRequest request = new DicomCStoreRequest(d.Value);
                    dcs.AddRequest(request);
                }
                // The arguments are host, port, TLS off, this node's fixed calling AE title and
                // the configured called AE title; hosts and AE titles are trimmed while the port
                // is used as is.
                dcs.Send(host.Trim(), port, false, "RENNOVIA", ae.Trim());
                Log("Done sending files.");
            }
        }

        /// <summary>
        /// Returns the parsed override date combined with the current time of day when OR is set,
        /// otherwise the current date and time. It is called separately for study, series and
        /// instance stamps, so these can differ by the time between calls.
        /// </summary>
        private DateTime GenerateDateTime()
        {
            return OR ? //If OR set the date and time will be set accordingly
                      (DicomHelper.GetDateTime(ORStudyDate) + DateTime.Now.TimeOfDay) :
                      DateTime.Now;
        }

        /// <summary>
        /// Returns the full path with all special path specifiers replaced with
        /// their respective values.
        /// </summary>
        private string FormatSpecialPath(string path, Image4DFloat image)
        {
            // Both upper- and lower-case placeholders are replaced, for example
            // "C:\Export\%ID\%date" with patient "12 34" and date "20200101" gives "C:\Export\12
            // 34\20200101".
            string ret;
            // Without OR the values come from the image metadata and SeriesDate feeds %DATE; with
            // OR the override fields are used, and the raw ORStudyDate text feeds %DATE.
            if (!OR)
            {
               ret = path.Replace("%ID", ToPathSegment(image.Metadata.PatientID.Trim()));
               ret = ret.Replace("%NAME", ToPathSegment(image.Metadata.PatientName.Trim()));
               ret = ret.Replace("%DATE", ToPathSegment(image.Metadata.SeriesDate.Trim()));
               ret = ret.Replace("%id", ToPathSegment(image.Metadata.PatientID.Trim()));
               ret = ret.Replace("%name", ToPathSegment(image.Metadata.PatientName.Trim()));
               ret = ret.Replace("%date", ToPathSegment(image.Metadata.SeriesDate.Trim()));
            }
            else
            {
                ret = path.Replace("%ID", ToPathSegment(oRPatientID.Trim()));
                ret = ret.Replace("%NAME", ToPathSegment(oRPatientName.Trim()));
                ret = ret.Replace("%DATE", ToPathSegment(oRseriesDate.Trim()));
                ret = ret.Replace("%id", ToPathSegment(oRPatientID.Trim()));
                ret = ret.Replace("%name", ToPathSegment(oRPatientName.Trim()));
                ret = ret.Replace("%date", ToPathSegment(oRseriesDate.Trim()));
            }
            return ret;
        }

        /// <summary>
        /// Turns a value into a single folder name component.
        /// </summary>
        private static string ToPathSegment(string value)
        {
            // Every character outside word characters, dot, @, +, underscore, parentheses, space
            // and hyphen becomes "_", for example "Doe^John/1" becomes "Doe_John_1", so a value
            // cannot add extra folder levels.
            var segment = Regex.Replace(value, "[^\\w\\.@+_() -]", "_");
            // A value made only of dots, such as "..", becomes "__", so it cannot turn into a "."
            // or ".." folder reference.
            return segment.Trim('.').Length == 0 ? segment.Replace('.', '_') : segment;
        }

        /// <summary>
        /// Builds one multi-frame RTDOSE file whose frames are the image's slices, scaled so the
        /// largest dose maps to 65535 and zero maps to stored value 0.
        /// </summary>
        private DicomFile GetImageRTDOSE(Image4DFloat image)
        {
            double max = image.Max();
            // Dose scaling always starts at zero instead of the image minimum, so stored value 0
            // always means 0 Gy.
            double min = 0;
            double interceptCorrection;
            double slopeCorrection;
            //Doses can not exist in the negative domain
            if (image.Min() < 0)
            {
                throw new Exception("Negative dose values not allowed.");
            }
            //Dose over time not allowed
            if (image.SizeT > 1)
            {
                throw new Exception("RTDOSE time series not allowed.");
            }
            //Calculate slope and intercept values
            interceptCorrection = min;
            // With a maximum dose of 70, for example, the scale is 70/65535, about 1.068e-3, so
            // the stored value 65535 multiplied by it gives back 70.
            slopeCorrection = (max - min) / 65535.0;
            var seriesDateTime = GenerateDateTime();
            // This single UID becomes both the file meta instance UID and the SOPInstanceUID of
            // the dose object.
            var seriesUID = DicomHelper.GetUIDTag();
            //Setup and create a single file dataset based on the image
            var singleFile = new DicomFile();
            AddBasicPixelInfo(singleFile, image);
            // DicomPixelData.Create reads the bit depth and size just written by
            // AddBasicPixelInfo, so that call has to come first.
            var singlePD = DicomPixelData.Create(singleFile.Dataset, true);
            var offsets = new string[image.SizeZ];
            for (int j = 0; j < image.SizeZ; j++)
            {
                // Each frame's offset is its distance from the first slice, for example slice
                // spacing 2.5 with four slices gives "0", "2.5", "5" and "7.5".
                offsets[j] = (j * image.VoxelSizeZ).ToString("0.############", CultureInfo.InvariantCulture);
                //Get pixel data as bytes
                var imageBytes = new MemoryByteBuffer(image.GetVoxelsAsBytes(
                    image.GetFirstIndexSlice(j),
                    image.GetLastIndexSlice(j),
                    interceptCorrection,
                    slopeCorrection));
                //Add pixel data to dataset
                singlePD.AddFrame(imageBytes);
            }
            // FrameIncrementPointer names GridFrameOffsetVector, which ties each frame to its
            // offset along the slice direction.
            singleFile.Dataset.Add(DicomTag.GridFrameOffsetVector, offsets);
            var v = image.Position;
            singleFile.Dataset.Add(DicomTag.FrameIncrementPointer, new DicomTag[] { DicomTag.GridFrameOffsetVector });
            // The first two columns of the orientation matrix give the row and column direction
            // cosines, written in the six-value order ImageOrientationPatient uses.
            var ior = new[]
            {
                        image.Orientation[0,0].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[1,0].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[2,0].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[0,1].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[1,1].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[2,1].ToString("0.############", CultureInfo.InvariantCulture)
            };
            // Uses the image's Position directly, whereas the CT/MR path uses the center of the
            // first voxel of each slice.
            var ipp = new[]
            {
                        v[0].ToString("0.############", CultureInfo.InvariantCulture),
                        v[1].ToString("0.############", CultureInfo.InvariantCulture),
                        v[2].ToString("0.############", CultureInfo.InvariantCulture)
            };
            //Finalize
            singleFile.FileMetaInfo.MediaStorageSOPInstanceUID = seriesUID;
            singleFile.Dataset.Add(DicomTag.ImagePositionPatient, ipp);
            singleFile.Dataset.Add(DicomTag.ImageOrientationPatient, ior);
            // With the dose relation stored × scaling = dose in GY, this one factor decodes every
            // frame; the "e" format keeps precision for small factors.
            singleFile.Dataset.Add(DicomTag.DoseGridScaling,
                         slopeCorrection.ToString("e", CultureInfo.InvariantCulture));
            singleFile.Dataset.Add(DicomTag.SOPInstanceUID, seriesUID);
            singleFile.Dataset.Add(DicomTag.AcquisitionDate, seriesDateTime);
            singleFile.Dataset.Add(DicomTag.AcquisitionTime, seriesDateTime.ToString("HHmmss.ffffff"));
            singleFile.Dataset.Add(DicomTag.AcquisitionNumber, "");
            singleFile.Dataset.Add(DicomTag.ContentDate, seriesDateTime);
            singleFile.Dataset.Add(DicomTag.ContentTime, seriesDateTime.ToString("HHmmss.ffffff"));
            singleFile.Dataset.Add(DicomTag.InstanceCreationDate, GenerateDateTime());
            singleFile.Dataset.Add(DicomTag.InstanceCreationTime, GenerateDateTime().ToString("HHmmss.ffffff"));
            singleFile.Dataset.Add(DicomTag.AccessionNumber, "");
            singleFile.Dataset.Add(DicomTag.ReferringPhysicianName, "");
            singleFile.Dataset.Add(DicomTag.InstanceNumber, "");
            // References an RT plan through a freshly generated UID rather than one taken from the
            // input image.
            DicomSequence seq = new DicomSequence(DicomTag.ReferencedRTPlanSequence);
            DicomDataset ds = new DicomDataset();
            ds.Add(DicomTag.ReferencedSOPClassUID, DicomUID.RTPlanStorage);
            ds.Add(DicomTag.ReferencedSOPInstanceUID, DicomHelper.GetUID());
            seq.Items.Add(ds);
            singleFile.Dataset.Add(seq);
            return singleFile;
        }

        /// <summary>
        /// Returns a list of single file image datasets based on the input image
        /// </summary>
        private DicomFile[] GetSlicesMRCT(Image4DFloat image)
        {
            var datasets = new List<DicomFile>();
            double max = 0.0;
            double min = 0.0;
            double interceptCorrection = 0.0;
            double slopeCorrection = 0.0;
            // Without SSI the scale is fixed once for the whole 4D image, so every slice and time
            // frame shares the same slope and intercept.
            if (!SSI)
            {
                if (!FIV)
                {
                    max = image.Max();
                    min = image.Min();
                    interceptCorrection = min;
                    // For example, min -1000 and max 3000 give slope 4000/65535, about 0.061;
                    // through value = stored × slope + intercept, stored 0 maps to -1000 and
                    // stored 65535 maps to 3000.
                    slopeCorrection = (max - min) / 65535.0;
                }
                else
                {
                    max = image.Max();
                    min = image.Min();
                    // With FIV, min -1024.4 gives intercept -1024 and slope 1, so a voxel of 500
                    // is stored near 1524.
                    interceptCorrection = Math.Round(min);
                    slopeCorrection = 1;
                }
            }
            MemoryByteBuffer imageBytes;
            var seriesDateTime = GenerateDateTime();
            for (int i = 0; i < image.SizeT; i++)
            {
                //Set synthetic scan time
                var dt = seriesDateTime + image.TimeOffset[i];
                for (int j = 0; j < image.SizeZ; j++)
                {
                    if (SSI)
                    {
                        // The scan starts from the opposite extremes so the first voxel read
                        // always replaces both bounds.
                        max = double.MinValue;
                        min = double.MaxValue;
                        // Only slice j of time frame i is scanned, so each file gets a slope and
                        // intercept that fit just its own values.
                        for (int x = 0; x < image.SizeX; x++)
                        {
                            for (int y = 0; y < image.SizeY; y++)
                            {
                                if (image[x, y, j, i] > max) { max = image[x, y, j, i]; }
                                if (image[x, y, j, i] < min) { min = image[x, y, j, i]; }
                            }
                        }
                        if (!FIV)
                        {
                            interceptCorrection = min;
                            slopeCorrection = (max - min) / 65535.0;
                        }
                        else
                        {
                            interceptCorrection = Math.Round(min);
                            slopeCorrection = 1;
                        }
                    }
                   
                    var ImageSOPInstanceUID = DicomHelper.GetUIDTag();

                    //Setup dataset for image
                    var file = new DicomFile();
                    AddBasicPixelInfo(file, image);
                    // Created after AddBasicPixelInfo, so the pixel data object matches the
                    // 16-bit, single-sample layout already written.
                    var pixelData = DicomPixelData.Create(file.Dataset, true);

                    // The voxel range of slice j in frame i is the frame's first index plus the
                    // slice's first and last index.
                    int slideBegin = image.GetFirstIndexFrame(i) + image.GetFirstIndexSlice(j);
                    int slideLast = image.GetFirstIndexFrame(i) + image.GetLastIndexSlice(j);
                    //Get pixel data
                    if (FIV)
                    {
                        imageBytes = new MemoryByteBuffer(image.GetVoxelsAsIntegerBytes(
                            slideBegin,
                            slideLast,
                            interceptCorrection,
                            slopeCorrection));
                    }
                    else
                    {
                        imageBytes = new MemoryByteBuffer(image.GetVoxelsAsBytes(
                            slideBegin,
                            slideLast,
                            interceptCorrection,
                            slopeCorrection));
                    }

                    pixelData.AddFrame(imageBytes);

                    // The position of slice j is the center of its first voxel, so each slice file
                    // carries its own place along the slice direction.
                    Vector3 ipp = image.GetCenterOfVoxel(0, 0, j);
                    var ior = new[]
                    {
                        image.Orientation[0,0].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[1,0].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[2,0].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[0,1].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[1,1].ToString("0.############", CultureInfo.InvariantCulture),
                        image.Orientation[2,1].ToString("0.############", CultureInfo.InvariantCulture)
                    };
                    var IPP = new[]
                    {
                        ipp[0].ToString("0.############", CultureInfo.InvariantCulture),
                        ipp[1].ToString("0.############", CultureInfo.InvariantCulture),
                        ipp[2].ToString("0.############", CultureInfo.InvariantCulture)
                    };

                    //Finalize
                    file.FileMetaInfo.MediaStorageSOPInstanceUID = ImageSOPInstanceUID;
                    file.Dataset.Add(DicomTag.ImagePositionPatient, IPP);
                    file.Dataset.Add(DicomTag.ImageOrientationPatient, ior);
                    // Each file stores its own slope and intercept, so slices scaled differently
                    // under SSI still decode to the right values.
                    file.Dataset.Add(DicomTag.RescaleSlope, slopeCorrection.ToString("0.############", CultureInfo.InvariantCulture));
                    file.Dataset.Add(DicomTag.RescaleIntercept, interceptCorrection.ToString("0.############", CultureInfo.InvariantCulture));

                    file.Dataset.Add(DicomTag.SOPInstanceUID, ImageSOPInstanceUID);
                    file.Dataset.Add(DicomTag.AcquisitionDate, dt);
                    file.Dataset.Add(DicomTag.AcquisitionTime, dt.ToString("HHmmss.ffffff"));
                    file.Dataset.Add(DicomTag.AcquisitionNumber, "");
                    file.Dataset.Add(DicomTag.ContentDate, dt);
                    file.Dataset.Add(DicomTag.ContentTime, dt.ToString("HHmmss.ffffff"));
                    file.Dataset.Add(DicomTag.InstanceCreationDate, GenerateDateTime());
                    file.Dataset.Add(DicomTag.InstanceCreationTime, GenerateDateTime().ToString("HHmmss.ffffff"));
                    file.Dataset.Add(DicomTag.AccessionNumber, "");
                    file.Dataset.Add(DicomTag.ReferringPhysicianName, "");
                    // InstanceNumber is the slice index j, so it starts at 0 and starts again for
                    // each time frame.
                    file.Dataset.Add(DicomTag.InstanceNumber, j.ToString());

                    datasets.Add(file);
                }
            }
            return datasets.ToArray();
        }

        private void AddBasicPixelInfo(DicomFile file, Image4DFloat image)
        {
            file.Dataset.Add(DicomTag.PhotometricInterpretation, "MONOCHROME2");
            // Rows come from SizeY and Columns from SizeX, each cast to a 16-bit unsigned value.
            file.Dataset.Add(DicomTag.Rows, (ushort)image.SizeY);
            file.Dataset.Add(DicomTag.Columns, (ushort)image.SizeX);
            file.Dataset.Add(DicomTag.PixelSpacing, new string[] { image.VoxelSizeX.ToString("0.############", CultureInfo.InvariantCulture),
                                                                   image.VoxelSizeY.ToString("0.############", CultureInfo.InvariantCulture) });
            file.Dataset.Add(DicomTag.SpacingBetweenSlices, image.VoxelSizeZ.ToString("0.############", CultureInfo.InvariantCulture));
            file.Dataset.Add(DicomTag.SliceThickness, image.VoxelSizeZ.ToString("0.############", CultureInfo.InvariantCulture));
            //8-bits would probably be better for a lot of uses, but more often than not, a large span of intensity will be needed
            //(such as in CT images)
            //so the span of 65536 (16 bit) is better for handling such images.
            //even if the end results are 8-bit, the sub-8 range might be of interest
            file.Dataset.Add(DicomTag.BitsStored, (ushort)16);
            file.Dataset.Add(DicomTag.BitsAllocated, (ushort)16);
            file.Dataset.Add(DicomTag.SamplesPerPixel, (ushort)1);
            file.Dataset.Add(DicomTag.HighBit, (ushort)15);
            file.Dataset.Add(DicomTag.PlanarConfiguration, (ushort)0);
            // PixelRepresentation 0 means unsigned, so stored values run from 0 to 65535, which is
            // why the scaling code divides the value span by 65535.
            file.Dataset.Add(DicomTag.PixelRepresentation, (ushort)0);
        }

        /// <summary>
        /// Without OR, all patient tags are copied from the image metadata, and FrameOfReferenceUID
        /// is added only when non-blank. With OR, only ID, name, the node's frame of reference and
        /// the image's patient position are written.
        /// </summary>
        private void AddPatientInfo(DicomFile file, MetaData patientData)
        {
            if (!OR)
            {
                file.Dataset.Add(DicomTag.PatientID, patientData.PatientID);
                file.Dataset.Add(DicomTag.PatientName, patientData.PatientName);
                file.Dataset.Add(DicomTag.PatientBirthDate, patientData.PatientBirthDate);
                file.Dataset.Add(DicomTag.PatientSex, patientData.PatientSex);
                file.Dataset.Add(DicomTag.PatientAge, patientData.PatientAge);
                file.Dataset.Add(DicomTag.PatientWeight, patientData.PatientWeight);
                file.Dataset.Add(DicomTag.PatientPosition, patientData.PatientPosition);
                if (patientData.FrameOfReferenceUID.Trim() != "")
                {
                    file.Dataset.Add(DicomTag.FrameOfReferenceUID, patientData.FrameOfReferenceUID);
                }
            }
            else
            {
                file.Dataset.Add(DicomTag.PatientID, oRPatientID.Trim());
                file.Dataset.Add(DicomTag.PatientName, oRPatientName.Trim());
                file.Dataset.Add(DicomTag.FrameOfReferenceUID, orFrameOfReference);
                file.Dataset.Add(DicomTag.PatientPosition, patientData.PatientPosition);
            }
        }

        /// <summary>
        /// StudyDate and StudyTime are written the same way with or without OR; the override only
        /// matters through the date already chosen by GenerateDateTime.
        /// </summary>
        private void AddStudyInfo(DicomFile file, DateTime studyDateTime, string studyUID)
        {
            if (!OR)
            {
                file.Dataset.Add(DicomTag.StudyDate, studyDateTime);
                file.Dataset.Add(DicomTag.StudyTime, studyDateTime.ToString("HHmmss.ffffff"));
            }
            else
            {
                file.Dataset.Add(DicomTag.StudyDate, studyDateTime);
                file.Dataset.Add(DicomTag.StudyTime, studyDateTime.ToString("HHmmss.ffffff"));
            }
            file.Dataset.Add(DicomTag.StudyInstanceUID, studyUID);
            file.Dataset.Add(DicomTag.StudyDescription, studyDescription);
        }

        /// <summary>
        /// Called once for each file of an image with the same values, so all of that image's files
        /// group into one series.
        /// </summary>
        private void AddSeriesInfo(DicomFile file, DateTime seriesDateTime, string seriesUID, int seriesNumber)
        {
            file.Dataset.Add(DicomTag.SeriesDate, seriesDateTime);
            file.Dataset.Add(DicomTag.SeriesTime, seriesDateTime.ToString("HHmmss.ffffff"));
            file.Dataset.Add(DicomTag.SeriesInstanceUID, seriesUID);
            file.Dataset.Add(DicomTag.SeriesDescription, seriesDescription);
            file.Dataset.Add(DicomTag.SeriesNumber, seriesNumber);
        }

        /// <summary>
        /// Adds the tags every exported file shares, then the modality-specific SOP class and
        /// attributes, so it must run after the modality is final.
        /// </summary>
        private void AddBasicInfo(DicomFile file)
        {
            file.Dataset.Add(DicomTag.ImageType, "DERIVED\\SECONDARY");
            file.Dataset.Add(DicomTag.Manufacturer, "ALSALIO Medical AB");
            file.Dataset.Add(DicomTag.ManufacturerModelName, "MICE Toolkit");
            file.Dataset.Add(DicomTag.SoftwareVersions, "MICE Toolkit " + softwareVersion);
            file.Dataset.Add(DicomTag.DerivationDescription, "Processed in MICE Toolkit");
            file.Dataset.Add(DicomTag.SpecificCharacterSet, "ISO_IR 100");

            // The SOP class is set in both the file meta information and the dataset, so the two
            // agree in every modality branch.
            switch (modality)
            {
                case DicomProcessor.DicomExportModality.MR:
                    file.FileMetaInfo.MediaStorageSOPClassUID = DicomUID.MRImageStorage;
                    file.Dataset.Add(DicomTag.SOPClassUID, DicomUID.MRImageStorage);
                    file.Dataset.Add(DicomTag.Modality, "MR");
                    file.Dataset.Add(DicomTag.MRAcquisitionType, "2D");
                    file.Dataset.Add(DicomTag.RescaleType, "US");
                    file.Dataset.Add(DicomTag.ProtocolName, protocol);
                    file.Dataset.Add(DicomTag.ScanningSequence, "RM");
                    file.Dataset.Add(DicomTag.SequenceVariant, "NONE");
                    file.Dataset.Add(DicomTag.ScanOptions, "");
                    file.Dataset.Add(DicomTag.RepetitionTime, "");
                    file.Dataset.Add(DicomTag.EchoTime, "");
                    file.Dataset.Add(DicomTag.EchoTrainLength, "");
                    file.Dataset.Add(DicomTag.InversionTime, "");
                    file.Dataset.Add(DicomTag.TriggerTime, "");
                    break;
                case DicomProcessor.DicomExportModality.CT:
                    file.FileMetaInfo.MediaStorageSOPClassUID = DicomUID.CTImageStorage;
                    file.Dataset.Add(DicomTag.SOPClassUID, DicomUID.CTImageStorage);
                    file.Dataset.Add(DicomTag.Modality, "CT");
                    // RescaleType tells readers the unit of the values after slope and intercept:
                    // "HU" for CT here, and "US" in the MR branch above.
                    file.Dataset.Add(DicomTag.RescaleType, "HU");
                    file.Dataset.Add(DicomTag.KVP, "0");
                    file.Dataset.Add(DicomTag.ProtocolName, protocol);
                    break;
                case DicomProcessor.DicomExportModality.RTDOSE:
                    file.FileMetaInfo.MediaStorageSOPClassUID = DicomUID.RTDoseStorage;
                    file.Dataset.Add(DicomTag.SOPClassUID, DicomUID.RTDoseStorage);
                    file.Dataset.Add(DicomTag.Modality, "RTDOSE");
                    file.Dataset.Add(DicomTag.DoseUnits, "GY");
                    file.Dataset.Add(DicomTag.DoseType, "PHYSICAL");
                    file.Dataset.Add(DicomTag.DoseComment, "");
                    file.Dataset.Add(DicomTag.DoseSummationType, "PLAN");
                    break;
            }

            // Set last for every modality, so each file is written with implicit VR little endian.
            file.FileMetaInfo.TransferSyntax = DicomTransferSyntax.ImplicitVRLittleEndian;
        }
    }
}
