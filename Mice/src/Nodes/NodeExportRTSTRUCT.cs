/*
 * Exports radiotherapy structure contours as DICOM RT Structure Set files, one file for each
 * connected RTStructCollection, with patient, frame-of-reference and slice references taken from a
 * 4D reference image. Evaluate loops over the connected collections and calls WriteStruct for
 * each. WriteStruct turns every contour sequence into a numbered ROI, writes each polygon as a
 * CLOSED_PLANAR contour tied to one reference slice, fills the header through the Add*Info helpers
 * and saves. The skipped counter is shared across these calls, so one warning covers all
 * collections. A polygon whose vertices fall on different slices throws and stops the export.
 */
using Dicom;
using Dicom.IO.Writer;
using Mice.Types;
using Mice.Utility.Dicom;
using Mice.Utility.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Mice.Nodes
{
    /// <summary>
    /// Node with one reference image input and a multi-input of structure collections; files go to
    /// OutPath from the base export node.
    /// </summary>
    class NodeExportRTSTRUCT : AbstractNodeExport
    {
        /// <summary>
        /// Written unchanged as StructureSetLabel (3006,0002) in every file this node saves.
        /// </summary>
        [Category("Export"), Browsable(true), Description("The structure set DICOM label, tag (3006,0002).")]
        [DisplayName("Label")]
        public String Label { get => label; set { label = value; Invalidate(); } }

        private String label;

        /// <summary>
        /// Set to a fixed text in the constructor and written into every file's series, study and
        /// software version tags.
        /// </summary>
        private String seriesDescription;
        private String studyDescription;
        private String softwareVersion;

        // Custom format for written doubles in DICOM character set (limited to 16 characters).
        // Avoid scientific formatting since not allowed in DICOM
        private string format = "0.############";

        /// <summary>
        /// Counts polygons dropped for lying outside the reference slices; reset at the start of
        /// each Evaluate and summed over all collections.
        /// </summary>
        private int skipped;

        public NodeExportRTSTRUCT()
        {
            Name = "RTSTRUCT";
            NodeVersion = "0.1";
            ToolTip = "Converts and exports all connected structures into one RTSTRUCT-file.";
            this.AddInput<Image4DFloat>("Reference Image");
            this.AddInputMulti<RTStructCollection>("Structures");

            // The executing assembly's version, written later as "DICOM MICE <version>" in
            // SoftwareVersions.
            softwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            studyDescription = "NOT FOR CLINICAL USE";
            seriesDescription = "NOT FOR CLINICAL USE";
            label = "Struct";
        }

        /// <summary>
        /// Writes one file per connected collection; an exception from one collection stops the
        /// loop, and files already saved for earlier collections stay on disk.
        /// </summary>
        public override void Evaluate()
        {
            // Reset here so the warning below reports only this run.
            skipped = 0;
            Image4DFloat reference = Inputs["Reference Image"].GetValue<Image4DFloat>();
            List<RTStructCollection> structures = Inputs["Structures"].GetValues<RTStructCollection>();
            SetMaxProgressSteps(structures.Count);
            foreach (RTStructCollection s in structures)
            {
                WriteStruct(s, reference);
            }
            if (skipped > 0)
            {
                Log("WARNING: Skipped " + skipped + " contours that was outside the reference image space.");
            }
        }

        /// <summary>
        /// Builds and saves one RT Structure Set for a single collection in two passes: the first
        /// pairs each contour sequence with its ROI name and interpreted type, the second builds
        /// the ROI, observation and contour datasets that share one ROI number.
        /// </summary>
        private void WriteStruct(RTStructCollection structures, Image4DFloat reference)
        {
            MetaData referenceMeta = reference.Metadata;
            // Study, series and SOP instance UIDs are new on each call, so each collection gets
            // its own study and series, and files never reuse a name.
            DicomUID studyUID = DicomHelper.GetUIDTag();
            DicomUID structUID = DicomHelper.GetUIDTag();
            DateTime studyDateTime = DateTime.Now;
            DateTime seriesDateTime = DateTime.Now;
            DicomUID seriesUID = DicomHelper.GetUIDTag();
            List<KeyValuePair<string, RTStructContourSeq>> namedStructs = new List<KeyValuePair<string, RTStructContourSeq>>();
            Dictionary<string, DicomDataset> refSlices = new Dictionary<string, DicomDataset>();
            Dictionary<int, ROIInterpretedType> interpretedTypes = new Dictionary<int, ROIInterpretedType>();
            int roiId = 1;
            foreach (RTStruct s in structures.RTStructs)
            {
                foreach (RTStructContourSeq seqs in s.ContourSeqs.Values)
                {
                    // Paired with the ROI name. A name may repeat, and one RTStruct may have more
                    // than one contour sequence; each pair becomes its own ROI.
                    namedStructs.Add(new KeyValuePair<string, RTStructContourSeq>(s.ROIName, seqs));
                    // ROI numbers start at 1 in insertion order. The second loop counts roiId
                    // again in the same list order to look up each interpreted type.
                    interpretedTypes[roiId] = s.InterpretedType;
                    roiId++;
                }
            }
            List<DicomDataset> structureSetROIs = new List<DicomDataset>();
            List<DicomDataset> roiContourSeqList = new List<DicomDataset>();
            List<DicomDataset> rtroiObs = new List<DicomDataset>();
            // Restarted so that ROINumber, ObservationNumber and ReferencedROINumber get the same
            // value for the same ROI, linking the three sequences.
            roiId = 1;
            foreach (KeyValuePair<string, RTStructContourSeq> namedStructContourSeq in namedStructs)
            {
                DicomDataset structureSetROI = new DicomDataset();
                structureSetROI.Add(DicomTag.ROIGenerationAlgorithm, "SEMIAUTOMATIC");
                structureSetROI.Add(DicomTag.ROIGenerationDescription, "NO CLINICAL USE");
                structureSetROI.Add(DicomTag.ROIName, namedStructContourSeq.Key);
                structureSetROI.Add(DicomTag.ROIDescription, "NO CLINICAL USE");
                // Every ROI points at the reference image's frame of reference, even when that UID
                // is blank and the referenced frame sequence below is left out.
                structureSetROI.Add(DicomTag.ReferencedFrameOfReferenceUID, referenceMeta.FrameOfReferenceUID);
                structureSetROI.Add(DicomTag.ROINumber, roiId);
                structureSetROIs.Add(structureSetROI);

                DicomDataset rtroiObservation = new DicomDataset();
                rtroiObservation.Add(DicomTag.ObservationNumber, roiId);
                rtroiObservation.Add(DicomTag.ReferencedROINumber, roiId);
                rtroiObservation.Add(DicomTag.ROIInterpreter, "NO CLINICAL USE");
                rtroiObservation.Add(DicomTag.ROIObservationLabel, "NO CLINICAL USE");
                rtroiObservation.Add(DicomTag.ROIObservationDescription, "NO CLINICAL USE");
                // Same counting order as the first pass, so roiId 3 is the third pair added there.
                rtroiObservation.Add(DicomTag.RTROIInterpretedType, interpretedTypes[roiId]);
                rtroiObs.Add(rtroiObservation);
                List<DicomDataset> contourSequenceList = new List<DicomDataset>();
                int contourNumber = 1;
                // CT Image Storage is the default; a SOPClassUID in the first metadata node
                // overrides it for every contour image reference.
                DicomUID referencedSOPClassUID = DicomUID.CTImageStorage;
                if (referenceMeta[0].Contains("SOPClassUID"))
                {
                    referencedSOPClassUID = DicomUID.Parse(referenceMeta[0]["SOPClassUID"].Value.ToString());
                }
                foreach (RTStructPolygon contourSequence in namedStructContourSeq.Value.Polygons)
                {
                    bool exceed = false;
                    // Three strings per vertex (x, y, z) in the flat order DICOM ContourData
                    // expects.
                    string[] contourDatas = new string[contourSequence.Vertecies.Count * 3];
                    int j = 0;
                    int prevV = -1;
                    for (int i = 0; i < contourSequence.Vertecies.Count; ++i)
                    {
                        contourDatas[j] = contourSequence.Vertecies[i][0].ToString(format, CultureInfo.InvariantCulture);
                        contourDatas[j + 1] = contourSequence.Vertecies[i][1].ToString(format, CultureInfo.InvariantCulture);
                        contourDatas[j + 2] = contourSequence.Vertecies[i][2].ToString(format, CultureInfo.InvariantCulture);
                        // Cuts, without rounding, to at most 15 characters; e.g. 100.123456789012
                        // formats as "100.123456789012" (16 chars) and is written as
                        // "100.12345678901".
                        if (contourDatas[j].Length > 15)
                        {
                            contourDatas[j] = contourDatas[j].Substring(0, 15);
                        }
                        if (contourDatas[j + 1].Length > 15)
                        {
                            contourDatas[j + 1] = contourDatas[j + 1].Substring(0, 15);
                        }
                        if (contourDatas[j + 2].Length > 15)
                        {
                            contourDatas[j + 2] = contourDatas[j + 2].Substring(0, 15);
                        }
                        j += 3;
                        // The vertex's slice index in the reference image, taken from the z
                        // component of its voxel position.
                        int nextV = (int)reference.GetHitVoxelLocalNoLimit(contourSequence.Vertecies[i])[2];
                        // The first vertex fixes the slice; every later vertex must map to the
                        // same one.
                        if (i == 0)
                        {
                            prevV = nextV;
                        }
                        else if (nextV != prevV)
                        {
                            throw new Exception("Mismatch between structure polygons and slice geometry of the reference image. " +
                                "This usually happens because the structure contours are not aligned with the slices in the image, " +
                                "to fix this render the structure in the reference image and then convert the mask to a structure again.");
                        }
                        else if(nextV >= reference.SizeZ || nextV < 0)
                        {
                            exceed = true;
                            skipped++;
                            break;
                        }
                    }
                    // Only kept polygons advance contourNumber, so contour numbers stay
                    // consecutive after skips.
                    if (!exceed)
                    {
                        DicomDataset contourDataset = new DicomDataset();
                        contourDataset.Add(DicomTag.ContourGeometricType, "CLOSED_PLANAR");
                        contourDataset.Add(DicomTag.ContourNumber, contourNumber);
                        contourDataset.Add(DicomTag.NumberOfContourPoints, contourSequence.Vertecies.Count);
                        contourDataset.Add(DicomTag.ContourData, contourDatas);

                        DicomDataset contourImage = new DicomDataset();
                        // A fresh UID is used when the reference metadata has no matching slice
                        // entry.
                        String sopInstanceUID = DicomHelper.GetUID();
                        if (referenceMeta[0].Contains("MICESliceInfo"))
                        {
                            // Slice info is keyed by one-based slice number as text, so voxel
                            // slice 4 looks up key "5".
                            if (referenceMeta[0]["MICESliceInfo"].Contains((prevV + 1).ToString()))
                            {
                                MetaNode slice = referenceMeta[0]["MICESliceInfo"][(prevV + 1).ToString()];
                                if (slice.Contains("SOPInstanceUID"))
                                {
                                    sopInstanceUID = slice["SOPInstanceUID"].Value.ToString();
                                }
                            }
                        }
                        contourImage.Add(DicomTag.ReferencedSOPClassUID, referencedSOPClassUID);
                        contourImage.Add(DicomTag.ReferencedSOPInstanceUID, sopInstanceUID);

                        // Keeps one entry per distinct SOP instance, later listed in the
                        // referenced series; contours without slice info each get a fresh UID, so
                        // each adds its own entry.
                        if (!refSlices.ContainsKey(sopInstanceUID))
                        {
                            refSlices.Add(sopInstanceUID, contourImage);
                        }
                        contourDataset.Add(DicomTag.ContourImageSequence, contourImage);


                        contourSequenceList.Add(contourDataset);
                        contourNumber++;
                    }
                }
                DicomDataset roiContourSeq = new DicomDataset();
                roiContourSeq.Add(DicomTag.ReferencedROINumber, roiId);
                // If every polygon of this ROI was skipped, the ROI is still written with an empty
                // ContourSequence.
                roiContourSeq.Add(DicomTag.ContourSequence, contourSequenceList.ToArray());
                roiContourSeqList.Add(roiContourSeq);
                roiId = roiId + 1;
            }

            // The helpers add the SOP class, transfer syntax, study, series and patient tags
            // before the ROI sequences built above are attached.
            var file = new DicomFile();
            AddBasicInfo(file);
            AddStudyInfo(file, studyDateTime, studyUID);
            AddSeriesInfo(file, seriesDateTime, seriesUID, 1);
            AddPatientInfo(file, referenceMeta);

            file.Dataset.Add(DicomTag.StructureSetROISequence, structureSetROIs.ToArray());
            file.Dataset.Add(DicomTag.ROIContourSequence, roiContourSeqList.ToArray());
            file.Dataset.Add(DicomTag.RTROIObservationsSequence, rtroiObs.ToArray());

            // The same UID is the SOP instance UID in the meta header and dataset and becomes part
            // of the file name below.
            file.FileMetaInfo.MediaStorageSOPInstanceUID = structUID;
            file.Dataset.Add(DicomTag.SOPInstanceUID, structUID);
            file.Dataset.Add(DicomTag.InstanceCreationDate, DateTime.Now);
            file.Dataset.Add(DicomTag.InstanceCreationTime, DateTime.Now.ToString("HHmmss.ffffff"));
            // The referenced frame of reference, study and series block is added only when the
            // reference image has a non-blank frame of reference UID.
            if (referenceMeta.FrameOfReferenceUID.Trim() != "")
            {
                DicomDataset referenceFrameOfReferenceSequence = new DicomDataset();
                referenceFrameOfReferenceSequence.Add(DicomTag.FrameOfReferenceUID, referenceMeta.FrameOfReferenceUID);
                DicomDataset referencedStudySequence = new DicomDataset();
                referencedStudySequence.Add(DicomTag.ReferencedSOPClassUID, DicomUID.RTStructureSetStorage);
                referencedStudySequence.Add(DicomTag.ReferencedSOPInstanceUID, DicomHelper.GetUIDTag());
                DicomDataset referencedSeriesSequence = new DicomDataset();
                // Reads SeriesInstanceUID from the first metadata node of the reference image, and
                // lists each slice referenced by the kept contours under it.
                referencedSeriesSequence.Add(DicomTag.SeriesInstanceUID, referenceMeta[0]["SeriesInstanceUID"].Value.ToString());
                referencedSeriesSequence.Add(DicomTag.ContourImageSequence, refSlices.Values.ToArray());
                referencedStudySequence.Add(DicomTag.RTReferencedSeriesSequence, referencedSeriesSequence);

                referenceFrameOfReferenceSequence.Add(DicomTag.RTReferencedStudySequence, referencedStudySequence);

                file.Dataset.Add(DicomTag.ReferencedFrameOfReferenceSequence, referenceFrameOfReferenceSequence);
            }
            // Each tag takes its own DateTime.Now, so these dates and times can differ slightly
            // from the instance creation time above; StructureSetTime has whole seconds only.
            file.Dataset.Add(DicomTag.StructureSetDate, DateTime.Now);
            file.Dataset.Add(DicomTag.StructureSetTime, DateTime.Now.ToString("HHmmss"));
            file.Dataset.Add(DicomTag.StructureSetLabel, Label);
            file.Dataset.Add(DicomTag.StructureSetName, "NOT FOR CLINICAL USE");
            file.Dataset.Add(DicomTag.StructureSetDescription, "NOT FOR CLINICAL USE");

            // Output folder is created on demand; the file is named "RS.<SOP instance UID>.dcm".
            Folders.CreateIfMissing(OutPath);
            file.Save(Path.Combine(OutPath, "RS." + file.Dataset.GetSingleValue<string>(DicomTag.SOPInstanceUID) + ".dcm"));
        }

        /// <summary>
        /// Patient tags are copied as strings directly from the reference image metadata.
        /// </summary>
        private void AddPatientInfo(DicomFile file, MetaData patientData)
        {
            file.Dataset.Add<string>(DicomTag.PatientID, patientData.PatientID);
            file.Dataset.Add<string>(DicomTag.PatientName, patientData.PatientName);
            file.Dataset.Add<string>(DicomTag.PatientBirthDate, patientData.PatientBirthDate);
            file.Dataset.Add<string>(DicomTag.PatientSex, patientData.PatientSex);
            file.Dataset.Add<string>(DicomTag.PatientWeight, patientData.PatientWeight);
        }

        /// <summary>
        /// Study date and time come from one DateTime value; the time keeps microseconds in
        /// HHmmss.ffffff form.
        /// </summary>
        private void AddStudyInfo(DicomFile file, DateTime studyDateTime, DicomUID studyUID)
        {
            file.Dataset.Add(DicomTag.StudyDate, studyDateTime);
            file.Dataset.Add(DicomTag.StudyTime, studyDateTime.ToString("HHmmss.ffffff"));
            file.Dataset.Add(DicomTag.StudyInstanceUID, studyUID);
            file.Dataset.Add(DicomTag.StudyDescription, studyDescription);
        }

        /// <summary>
        /// Called with series number 1 for every file; date and time come from the value taken at
        /// the start of WriteStruct.
        /// </summary>
        private void AddSeriesInfo(DicomFile file, DateTime seriesDateTime, DicomUID seriesUID, int seriesNumber)
        {
            file.Dataset.Add(DicomTag.SeriesDate, seriesDateTime);
            file.Dataset.Add(DicomTag.SeriesTime, seriesDateTime.ToString("HHmmss.ffffff"));
            file.Dataset.Add(DicomTag.SeriesInstanceUID, seriesUID);
            file.Dataset.Add(DicomTag.SeriesDescription, seriesDescription);
            file.Dataset.Add(DicomTag.SeriesNumber, seriesNumber);
        }

        /// <summary>
        /// Sets the fixed identity of every output: RT Structure Set Storage as SOP class in both
        /// the meta header and dataset, RTSTRUCT modality, and ISO_IR 100 as character set.
        /// </summary>
        private void AddBasicInfo(DicomFile file)
        {
            file.Dataset.Add<string>(DicomTag.Manufacturer, "ALSALIO Medical AB");
            file.Dataset.Add<string>(DicomTag.SoftwareVersions, "DICOM MICE " + softwareVersion);
            file.Dataset.Add(DicomTag.SpecificCharacterSet, "ISO_IR 100");

            file.FileMetaInfo.MediaStorageSOPClassUID = DicomUID.RTStructureSetStorage;
            file.Dataset.Add(DicomTag.SOPClassUID, DicomUID.RTStructureSetStorage);
            file.Dataset.Add(DicomTag.Modality, "RTSTRUCT");
            // Files are saved with implicit VR little endian.
            file.FileMetaInfo.TransferSyntax = DicomTransferSyntax.ImplicitVRLittleEndian;
        }
    }
}
