/*
 * Keeps a table that gives DICOM tags a TagAction value. GetAction answers None for any tag the
 * table lacks, and the Basic property supplies a prebuilt table. SetTagAction is the write path
 * the class itself uses, and a later call for the same tag overwrites an earlier one, so within
 * Basic the last listing of a tag decides. Two static helpers read tag lists, either from the
 * fo-dicom default dictionary or from a text file, and skip every tag Basic already covers. They
 * sort the remaining tags by value representation into UID, date/time and other groups and write
 * one C#-like text line per tag, with the groups separated by lines of asterisks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dicom;

namespace Mice.Utility.IO.Dicom
{
    /// <summary>
    /// A per-instance map from tag to action plus a length setting. Instances share no state, so
    /// each scheme from Basic can be changed without affecting others.
    /// </summary>
    internal class DicomAnonymizerScheme
    {
        /// <summary>
        /// Kinds of handling a tag can be given. Only Remove and None have explicit values; the
        /// rest count up from None.
        /// </summary>
        public enum TagAction
        {
            /// <summary>
            /// Remove is pinned to 0, which makes it the default(TagAction) value. A
            /// zero-initialized TagAction field or array slot therefore reads as Remove, not None,
            /// so "no entry" is reported through GetAction rather than through a default value.
            /// </summary>
            Remove = 0,
            /// <summary>
            /// GetAction returns None for a tag with no entry, so to callers an unlisted tag looks
            /// the same as a tag set to None explicitly.
            /// </summary>
            None = 1,
            /// <summary>
            /// Implicit values from here on are ReplaceUID = 2, ReplaceString = 3, ReplaceDateTime
            /// = 4, ReplaceDate = 5, ReplaceTime = 6, ReplaceName = 7 and ReplacePatID = 8.
            /// Inserting a member in the middle renumbers every later one, which matters wherever
            /// these values are stored or compared as integers.
            /// </summary>
            ReplaceUID,
            ReplaceString,
            /// <summary>
            /// Basic assigns none of ReplaceDateTime, ReplaceDate or ReplaceTime. These three
            /// appear only in the text lines written by the generators below, chosen from a tag's
            /// first DT, DA or TM value representation.
            /// </summary>
            ReplaceDateTime,
            ReplaceDate,
            ReplaceTime,
            /// <summary>
            /// Basic gives ReplaceName to PatientName alone.
            /// </summary>
            ReplaceName,
            /// <summary>
            /// Basic gives ReplacePatID to PatientID alone.
            /// </summary>
            ReplacePatID
        }

        /// <summary>
        /// Public, writable per instance; Basic does not change it, so every scheme read from Basic
        /// starts at 11.
        /// </summary>
        public int PatIDLength = 11;

        /// <summary>
        /// Tag-to-action map, exposed as a public field so callers can edit it directly. A direct
        /// Add of a tag that is already present throws ArgumentException, whereas SetTagAction
        /// overwrites. Lookups depend on DicomTag's own equality and hash code.
        /// </summary>
        public Dictionary<DicomTag, TagAction> TagDictionary = new Dictionary<DicomTag, TagAction>();

        /// <summary>
        /// Adds or replaces the entry for tag, so the last call for a tag wins. For example, Basic
        /// calls it twice for CassetteID, both times with Remove, which leaves a single entry. A
        /// null tag makes the dictionary throw ArgumentNullException.
        /// </summary>
        public void SetTagAction(DicomTag tag, TagAction action)
        {
            // The branch sends a repeat tag to the indexer, which overwrites, rather than to Add,
            // which would throw on an existing key; the net effect equals one indexer assignment.
            if (TagDictionary.ContainsKey(tag) == false)
                TagDictionary.Add(tag, action);
            else
                TagDictionary[tag] = action;
        }

        /// <summary>
        /// Reads the action for tag, falling back to None when the map has no entry; it never adds
        /// to the map.
        /// </summary>
        public TagAction GetAction(DicomTag tag)
        {
            // Checked first because the dictionary indexer throws KeyNotFoundException on a
            // missing key; this branch turns that case into None.
            if (TagDictionary.ContainsKey(tag) == false)
                return TagAction.None;
            // Reached only when the key is present, so this indexer read cannot throw.
            return TagDictionary[tag];
        }

        /// <summary>
        /// Builds a new scheme on every read. The 59 tags in the first block get ReplaceUID,
        /// PatientName gets ReplaceName, PatientID gets ReplacePatID, 20 tags get ReplaceString,
        /// and the long middle block gets Remove. Any other tag falls through to None via
        /// GetAction.
        /// </summary>
        public static DicomAnonymizerScheme Basic
        {
            // Nothing is cached: each access repeats several hundred SetTagAction calls. The
            // generators therefore read it once into a local and test that one copy for every tag
            // instead of rebuilding it per tag.
            get
            {
                // Starts from an empty map with PatIDLength at 11, so every action comes from the
                // calls that follow.
                var scheme = new DicomAnonymizerScheme();
                // UID block: each call from here down to DoseReferenceUID assigns ReplaceUID, 59
                // calls in all.
                scheme.SetTagAction(DicomTag.InstanceCreatorUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.SOPInstanceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ReferencedSOPInstanceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.StudyInstanceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.SeriesInstanceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.FrameOfReferenceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.SynchronizationFrameOfReferenceUID, TagAction.ReplaceUID);
                // The tag named UID is listed like the others and gets ReplaceUID.
                scheme.SetTagAction(DicomTag.UID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.StorageMediaFileSetUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ReferencedFrameOfReferenceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.RelatedFrameOfReferenceUIDRETIRED, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.AffectedSOPInstanceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.RequestedSOPInstanceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.MediaStorageSOPInstanceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.PrivateInformationCreatorUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.PrivateRecordUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ReferencedSOPInstanceUIDInFile, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.FailedSOPInstanceUIDList, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.CodingSchemeUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ContextGroupExtensionCreatorUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ContextUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.MappingResourceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.MultiFrameSourceSOPInstanceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.TransactionUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.IrradiationEventUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.RadiopharmaceuticalAdministrationEventUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.CreatorVersionUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.DeviceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.TargetUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.TargetFrameOfReferenceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.SOPInstanceUIDOfConcatenationSource, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ConcatenationUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.DimensionOrganizationUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.VolumeFrameOfReferenceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.TableFrameOfReferenceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ReferencedColorPaletteInstanceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.PaletteColorLookupTableUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.LargePaletteColorLookupTableUIDRETIRED, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.SpecimenUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ReferencedGeneralPurposeScheduledProcedureStepTransactionUIDRETIRED, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.FindingsGroupUIDTrialRETIRED, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ReferencedFindingsGroupUIDTrialRETIRED, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ObservationUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ReferencedObservationUIDTrialRETIRED, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.ObservationSubjectUIDTrialRETIRED, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.TemplateExtensionOrganizationUIDRETIRED, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.TemplateExtensionCreatorUIDRETIRED, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.RetrieveLocationUID, TagAction.ReplaceUID);
                // RepositoryUniqueID and HomeCommunityID sit in this block even though their
                // keywords do not end in UID. GetAction goes by the map, not the keyword, so both
                // answer ReplaceUID.
                scheme.SetTagAction(DicomTag.RepositoryUniqueID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.HomeCommunityID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.TrackingUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.SourceFrameOfReferenceUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.FiducialUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.PresentationDisplayCollectionUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.PresentationSequenceCollectionUID, TagAction.ReplaceUID);
                // ReferencedContentItem and SelectorUIValue likewise get ReplaceUID purely from
                // being listed here, whatever their value representation.
                scheme.SetTagAction(DicomTag.ReferencedContentItem, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.SelectorUIValue, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.DigitalSignatureUID, TagAction.ReplaceUID);
                scheme.SetTagAction(DicomTag.DoseReferenceUID, TagAction.ReplaceUID);


                // Remove block: from here to the final PerformedStationNameCodeSequence call,
                // every call assigns Remove, except the PatientName and PatientID entries placed
                // among them. Because later calls overwrite earlier ones, a tag listed here and
                // again elsewhere ends with whichever action comes last.
                scheme.SetTagAction(DicomTag.DigitalSignaturesSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContrastBolusAgent, TagAction.Remove);

                // Residence, institution, referring physician, telecom and station fields are all
                // set to Remove.
                scheme.SetTagAction(DicomTag.CountryOfResidence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InstitutionName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InstitutionAddress, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferringPhysicianAddress, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferringPhysicianName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferringPhysicianTelephoneNumbers, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ConsultingPhysicianName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestingPhysician, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientTelecomInformation, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PersonTelephoneNumbers, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PersonTelecomInformation, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OrderCallbackPhoneNumber, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PersonName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledPerformingPhysicianName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.HumanPerformerName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.HumanPerformerOrganization, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StationName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StationAETitle, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AccessionNumber, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InstitutionalDepartmentName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PhysiciansOfRecord, TagAction.Remove);
                scheme.SetTagAction(DicomTag.NameOfPhysiciansReadingStudy, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PerformingPhysicianName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.NamesOfIntendedRecipientsOfResults, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PerformedStationName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OperatorsName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AdmittingDiagnosesDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AdmittingDiagnosesCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DerivationDescription, TagAction.Remove);

                // These are the only two replacement entries inside the Remove block. Their
                // position does not matter, because neither tag is set again anywhere in Basic.
                scheme.SetTagAction(DicomTag.PatientName, TagAction.ReplaceName);
                scheme.SetTagAction(DicomTag.PatientID, TagAction.ReplacePatID);
                // Birth date and time are removed rather than given ReplaceDate or ReplaceTime.
                // Since the generators skip tags already in Basic, PatientBirthDate never appears
                // in their output either.
                scheme.SetTagAction(DicomTag.PatientBirthDate, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientBirthTime, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientSex, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientAge, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientSize, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientWeight, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientAddress, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientTelephoneNumbers, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientBirthDateInAlternativeCalendar, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientComments, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientInstitutionResidence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientInsurancePlanCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientMotherBirthName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientReligiousPreference, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientTransportArrangements, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContentCreatorName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContentCreatorIdentificationCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientBirthName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientBodyMassIndex, TagAction.Remove);
                // Two calls share this line and both run, TreatmentMachineName first, then
                // PersonAddress.
                scheme.SetTagAction(DicomTag.TreatmentMachineName, TagAction.Remove); scheme.SetTagAction(DicomTag.PersonAddress, TagAction.Remove);
                // EthnicGroup is set to Remove again further down. The second call overwrites with
                // the same value, so the map ends with one EthnicGroup entry.
                scheme.SetTagAction(DicomTag.EthnicGroup, TagAction.Remove);
                scheme.SetTagAction(DicomTag.Occupation, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherPatientNames, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AdditionalPatientHistory, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DeviceSerialNumber, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ProtocolName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImageComments, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestAttributesSequence, TagAction.Remove);

                scheme.SetTagAction(DicomTag.ContentSequence, TagAction.Remove);

                scheme.SetTagAction(DicomTag.PerformedProcedureStepDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MessageID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MessageIDBeingRespondedTo, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ErrorComment, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ErrorID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.EventTypeID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ActionTypeID, TagAction.Remove);

                scheme.SetTagAction(DicomTag.MoveOriginatorApplicationEntityTitle, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MoveOriginatorMessageID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MessageSetIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.EndMessageIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PagePositionIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TextFormatIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImplementationVersionName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SourceApplicationEntityTitle, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SendingApplicationEntityTitle, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReceivingApplicationEntityTitle, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FileSetID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FileSetDescriptorFileID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedFileID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RetrieveAETitle, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CodingSchemeExternalID, TagAction.Remove);

                scheme.SetTagAction(DicomTag.CodingSchemeName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MappingResourceName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PrivateDataElementName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PrivateDataElementDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.NetworkIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SeriesDescriptionCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ManufacturerModelName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherFailuresSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StudiesContainingOtherReferencedInstancesSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StageName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ViewName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.EventTimerNames, TagAction.Remove);

                scheme.SetTagAction(DicomTag.AnatomicPerspectiveDescriptionTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AnatomicLocationOfExaminingInstrumentDescriptionTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IdentifyingCommentsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedOtherPlaneSequence, TagAction.Remove);
                // The issuer, type and qualifier tags of the patient ID are removed, while
                // PatientID itself keeps its ReplacePatID entry.
                scheme.SetTagAction(DicomTag.IssuerOfPatientID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TypeOfPatientID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IssuerOfPatientIDQualifiersSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientDeathDateInAlternativeCalendar, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StrainDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GeneticModificationsDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherPatientIDsSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientSpeciesDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientBreedDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ResponsiblePerson, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MaterialPropertiesDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ComponentWelderIDs, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SecondaryReviewerName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RepairID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherApprovalStatus, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherSecondaryApprovalStatus, TagAction.Remove);
                scheme.SetTagAction(DicomTag.EvaluatorName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IndicationDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CoordinateSystemAxisDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TransformDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SensorName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.WedgeName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.WedgeManufacturerName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.WedgeDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.WedgeInContactLength, TagAction.Remove);
                scheme.SetTagAction(DicomTag.WedgeInContactWidth, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SequenceName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterventionDrugName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TherapyDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterventionDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DeviceID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PlateID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GeneratorID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GridID, TagAction.Remove);
                // CassetteID appears again later in this block with the same action. The map keeps
                // a single entry, so for this tag the entry count is one less than the call count.
                scheme.SetTagAction(DicomTag.CassetteID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GantryID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SecondaryCaptureDeviceID, TagAction.Remove);
                // OverlayCommentsRETIRED is listed again near OverlayDescription. Both calls
                // assign Remove, leaving one entry.
                scheme.SetTagAction(DicomTag.OverlayCommentsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OverlayData, TagAction.Remove);
                scheme.SetTagAction(DicomTag.HardcopyCreationDeviceIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SecondaryCaptureDeviceManufacturerModelName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.HardcopyDeviceManufacturerModelNameRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CollimatorGridName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PaddleDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReceiveCoilName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TransmitCoilName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AcquisitionDeviceProcessingDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.NTPSourceAddress, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AcquisitionCommentsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ProjectionEponymousNameCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DetectorDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DetectorID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DetectorManufacturerName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DetectorManufacturerModelName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ExposureControlModeDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PulseSequenceName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReceiveCoilManufacturerName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MultiCoilElementName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TransmitCoilManufacturerName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MetaboliteMapDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ApplicableSafetyStandardDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RespiratoryMotionCompensationTechniqueDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RespiratorySignalSourceID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ASLTechniqueDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ASLCrusherDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AcquisitionProtocolName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AcquisitionProtocolDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FieldOfViewDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ApplicationName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AlgorithmDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReconstructionDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.USImageDescriptionSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferenceLocationDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InstructionDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InstructionPerformanceComment, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ProtocolElementName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestedSeriesDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImageFilterDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContributionDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherStudyNumbersRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ModifyingDeviceIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ModifiedImageIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ModifiedImageDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StackID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FrameComments, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DimensionDescriptionLabel, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ChannelDescriptionCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.LensStatusDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.VitreousStatusDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.LensConstantDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImplantName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.Allergies, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OphthalmicAxialLengthMeasurementsSegmentNameCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OphthalmicAxialLengthDataSourceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OphthalmicAxialLengthQualityMetricTypeDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CommentsOnPatientPerformanceOfVisualField, TagAction.Remove);
                // CommentsOnThePerformedProcedureStep recurs among the performed-procedure entries
                // with the same action, so it still occupies one map entry.
                scheme.SetTagAction(DicomTag.CommentsOnThePerformedProcedureStep, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DataSetName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DataSetTrailingPadding, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DataSetDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CompressionDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DataBlockDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PixelSpacingCalibrationDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ArbitraryRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PartialViewDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DataPathID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImagePresentationCommentsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FrameOfInterestDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TIDOffset, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CurrentConfigurationID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CurrentPatientLocation, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CurveDataRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DisplaySubsystemID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DisplaySubsystemName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DisplaySubsystemDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SystemStatusComment, TagAction.Remove);
                scheme.SetTagAction(DicomTag.LuminanceCharacteristicsID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ConfigurationID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ConfigurationName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ConfigurationDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedTargetLuminanceCharacteristicsID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.LuminanceResponseDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TestResultComment, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SubtractionItemID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StudyStatusIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StudyPriorityIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StudyIDIssuerRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledStudyLocationAETitleRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StudyComponentStatusIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestedProcedureDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StudyCommentsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.VisitStatusID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AdmissionID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IssuerOfAdmissionIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IssuerOfAdmissionIDSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DischargeDiagnosisDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ServiceEpisodeID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IssuerOfServiceEpisodeIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ServiceEpisodeDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IssuerOfServiceEpisodeIDSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ResourceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.VisitComments, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ChannelDerivationDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MultiplexedAudioChannelsDescriptionCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledStationAETitle, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledProcedureStepDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledProcedureStepID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledStationName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.LocalNamespaceEntityID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.UniversalEntityID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.UniversalEntityIDType, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PerformedStationAETitle, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PerformedProcedureStepID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PerformedProcedureTypeDescription, TagAction.Remove);
                // This is the repeat of CommentsOnThePerformedProcedureStep; the overwrite changes
                // nothing because the action is again Remove.
                scheme.SetTagAction(DicomTag.CommentsOnThePerformedProcedureStep, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CommentsOnRadiationDose, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CommentsOnTheScheduledProcedureStep, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContainerDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SpecimenDescriptionSequenceTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SpecimenDescriptionTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AcquisitionContextDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AcquisitionContextSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SpecimenDescriptionSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SpecimenShortDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SpecimenDetailedDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestedProcedureID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestedProcedureDescriptionTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestedProcedureComments, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OrderEnteredBy, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OrderCallbackTelecomInformation, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImagingServiceRequestComments, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ConfidentialityConstraintOnPatientDataDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledStationNameCodeSequence, TagAction.Remove);
                // PerformedStationNameCodeSequence is set here and again as the last call of the
                // Remove block, both times to Remove.
                scheme.SetTagAction(DicomTag.PerformedStationNameCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ConceptNameCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MeasurementPrecisionDescriptionTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DocumentAuthorTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CustodialOrganizationSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AuthorObserverSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.VerifyingObserverName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReportStatusIDTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IdentificationDescriptionTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AlgorithmDescriptionTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CurrentObserverTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReportStatusCommentTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.VerbalSourceTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AddressTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TelephoneNumberTrialRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PertinentOtherEvidenceSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CompletionFlagDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DocumentTitle, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ApprovalStatusFurtherDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ProductName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ProductDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SubstanceAdministrationDeviceID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.LensDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherPupillaryDistance, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AddOtherSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OpticalPathDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContainerComponentID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContainerComponentDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DeviceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.EnergyWindowName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PhaseDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImageID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SegmentDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SegmentAlgorithmName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TrackingID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SurfaceComments, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SurfaceProcessingDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AlgorithmNameCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AlgorithmName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TrackSetDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.HPGLDocumentID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.HPGLPenDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SurfaceModelDescriptionSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MatingFeatureSetID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MatingFeatureID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DegreeOfFreedomID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedHPGLDocumentID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PlanningLandmarkID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PlanningLandmarkDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GraphicLayerDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GraphicAnnotationSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContentDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AlternateContentDescriptionSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GraphicGroupDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CompoundGraphicInstanceID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FontName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FontNameType, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CSSFontName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GraphicGroupID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FiducialDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.HangingProtocolName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.HangingProtocolDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.HangingProtocolUserGroupName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SelectorPNValue, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DisplaySetPresentationGroupDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ProcedureStepProgressDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContactURI, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ContactDisplayName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReasonForChannelOmissionDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImplantAssemblyTemplateName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ComponentID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.Component1ReferencedID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.Component1ReferencedMatingFeatureSetID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.Component1ReferencedMatingFeatureID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.Component2ReferencedID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.Component2ReferencedMatingFeatureSetID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.Component2ReferencedMatingFeatureID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImplantTemplateGroupName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImplantTemplateGroupDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImplantTemplateGroupMemberID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImplantTemplateGroupVariationDimensionName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedImplantTemplateGroupMemberID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AssessmentSummaryDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ObservationDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AssessmentSetID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SelectorAttributeName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.StorageMediaFileSetID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TopicTitleRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SOPAuthorizationComment, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MACIDNumber, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherMediaAvailableSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AnnotationDisplayFormatID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FilmSizeID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PrinterResolutionID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DefaultPrinterResolutionID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherMagnificationTypesAvailable, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OtherSmoothingTypesAvailable, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ConfigurationInformationDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestedResolutionID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PrintJobIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OwnerID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PrinterName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PrintQueueIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PrintJobDescriptionSequenceRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RadiationMachineName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FluenceModeID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DoseComment, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ROIInterpreter, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FrameOfReferenceTransformationComment, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MeasuredDoseDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CalculatedDoseReferenceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TreatmentStatusComment, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PrescriptionDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DoseReferenceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FractionGroupDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BeamName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BeamDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.WedgeID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BolusID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BolusDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MaterialID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CompensatorID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CompensatorTrayID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BlockTrayID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BlockName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ApplicatorID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ApplicatorDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FixationDeviceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ShieldingDeviceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SetupTechniqueDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SetupDeviceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SetupReferenceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SourceModelID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SourceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SourceIsotopeName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ApplicationSetupName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TemplateName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BrachyAccessoryDeviceID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BrachyAccessoryDeviceName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BranchOfService, TagAction.Remove);
                // This is the repeat of CassetteID; SetTagAction takes the indexer path here and
                // stores Remove over Remove.
                scheme.SetTagAction(DicomTag.CassetteID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SourceApplicatorID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SourceApplicatorName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ChannelShieldID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ChannelShieldName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CompensatorDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SnoutID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RangeShifterID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RangeShifterDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.LateralSpreadingDeviceID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.LateralSpreadingDeviceDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RangeModulatorID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RangeModulatorDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BeamCurrentModulationID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientSupportID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScanSpotTuneID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SetupImageComment, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GeneralAccessoryID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.GeneralAccessoryDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReasonForOmissionDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReviewerName, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TextCommentsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ResultsIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ResultsIDIssuerRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationRecorderRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationTranscriberRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationAuthorRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PhysicianApprovingInterpretationRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationDiagnosisDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DistributionNameRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.DistributionAddressRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationIDIssuerRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationTypeIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationStatusIDRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ResultsCommentsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RouteSegmentID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PotentialThreatObjectID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ThreatCategoryDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.BoardingPassID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RouteSegmentStartLocationID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RouteSegmentEndLocationID, TagAction.Remove);
                // This is the repeat of EthnicGroup, taking the overwrite path with an unchanged
                // action.
                scheme.SetTagAction(DicomTag.EthnicGroup, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ItineraryID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ItineraryIDType, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ItineraryIDAssigningAuthority, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RouteID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RouteIDAssigningAuthority, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CarrierID, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CarrierIDAssigningAuthority, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PTOLocationDescription, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OverlayCompressionDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OverlayDescription, TagAction.Remove);
                // This is the repeat of OverlayCommentsRETIRED; the entry already exists, so this
                // call only reassigns Remove.
                scheme.SetTagAction(DicomTag.OverlayCommentsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.CurveDescriptionRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.AudioCommentsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SourceImageIDsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.FillerOrderNumberImagingServiceRequest, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ActualHumanPerformersSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IconImageSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ImpressionsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InstitutionCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InsurancePlanIdentificationRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.IntendedRecipientsOfResultsIdentificationSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationApproverSequenceRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.InterpretationTextRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MAC, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MedicalAlerts, TagAction.Remove);
                scheme.SetTagAction(DicomTag.MilitaryRank, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ModifiedAttributesSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ModifyingDeviceManufacturerRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OperatorIdentificationSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OriginalAttributesSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.OrderEntererLocation, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ParticipantSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientSexNeutered, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientState, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientPrimaryLanguageCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PatientPrimaryLanguageModifierCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PerformedLocation, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PerformedStationGeographicLocationCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.Unknown, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PerformingPhysicianIdentificationSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PersonIdentificationCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PhysiciansReadingStudyIdentificationSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PhysiciansOfRecordIdentificationSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PlacerOrderNumberImagingServiceRequest, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PreMedication, TagAction.Remove);
                scheme.SetTagAction(DicomTag.PregnancyStatus, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReasonForTheImagingServiceRequestRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReasonForStudyRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedDigitalSignatureSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedImageSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedPatientSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedPerformedProcedureStepSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedSOPInstanceMACSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedStudySequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferringPhysicianIdentificationSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RegionOfResidence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestedContrastAgent, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestedProcedureLocation, TagAction.Remove);
                scheme.SetTagAction(DicomTag.RequestingService, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ResponsibleOrganization, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ResultsDistributionListSequenceRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledHumanPerformersSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledPatientInstitutionResidenceRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledPerformingPhysicianIdentificationSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledProcedureStepLocation, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledStationGeographicLocationCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ScheduledStudyLocationRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SmokingStatus, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SourceImageSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.SpecialNeeds, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TextString, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TimezoneOffsetFromUTC, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TopicAuthorRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TopicKeywordsRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.TopicSubjectRETIRED, TagAction.Remove);
                scheme.SetTagAction(DicomTag.VerifyingObserverIdentificationCodeSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.VerifyingObserverSequence, TagAction.Remove);
                scheme.SetTagAction(DicomTag.VerifyingOrganization, TagAction.Remove);
                scheme.SetTagAction(DicomTag.ReferencedPatientAliasSequence, TagAction.Remove);
                // This is the last Remove call, repeating an earlier entry for the same tag.
                scheme.SetTagAction(DicomTag.PerformedStationNameCodeSequence, TagAction.Remove);


                // ReplaceString block: the study and series descriptions, StudyID, and the RT
                // image and plan names and descriptions get ReplaceString instead of Remove. These
                // 7 calls and the 13 below make 20.
                scheme.SetTagAction(DicomTag.StudyDescription, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.SeriesDescription, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.StudyID, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.RTImageName, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.RTImageDescription, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.RTPlanName, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.RTPlanDescription, TagAction.ReplaceString);

                // Clinical trial sponsor, protocol, site, subject, time point, series and
                // committee fields all get ReplaceString.
                scheme.SetTagAction(DicomTag.ClinicalTrialSponsorName, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialProtocolID, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialProtocolName, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialSiteID, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialSiteName, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialSubjectID, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialSubjectReadingID, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialTimePointID, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialTimePointDescription, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialCoordinatingCenterName, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialSeriesID, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialSeriesDescription, TagAction.ReplaceString);
                scheme.SetTagAction(DicomTag.ClinicalTrialProtocolEthicsCommitteeName, TagAction.ReplaceString);

                // Hands back the newly built scheme, so no instance is shared between reads of
                // Basic.
                return scheme;
            }
        }

        /// <summary>
        /// Writes to filename one text line for each default-dictionary entry that is absent from
        /// Basic and qualifies. An entry qualifies if its first VR is UI, DT, DA, TM or PN, or if
        /// its keyword contains one of the listed substrings. The file holds three blocks in order:
        /// ReplaceUID lines, date/time lines, then Remove lines, separated by two asterisk lines.
        /// Entries that fit no rule produce no line.
        /// </summary>
        public static void AutoGenerate(string filename)
        {
            // Collects ReplaceUID lines and also becomes the final output, with the separators and
            // the other groups appended after it.
            var list = new List<string>();
            // Date, date-time and time lines are kept apart so that they print as one block after
            // the UIDs, whatever the dictionary order.
            var dates = new List<string>();
            // Holds lines for tags picked by keyword or PN, each naming TagAction.Remove. Unlike
            // the UID and date lines, which begin with scheme.SetTag(, these begin with .Add(.
            var rest = new List<string>();
            // Walks every entry of the library's default dictionary; within each group, lines keep
            // the enumeration order.
            var enumerator = DicomDictionary.Default.GetEnumerator();
            // Built once here; each dictionary entry is then tested against this one copy.
            var basic = Basic;
            // One pass over the dictionary; each entry lands in at most one of the three lists.
            while (enumerator.MoveNext())
            {
                // Tags that Basic already assigns, under any action, are skipped entirely. For
                // example, StudyInstanceUID is in Basic and produces no line even though its VR is
                // UI.
                if (basic.TagDictionary.ContainsKey(enumerator.Current.Tag) == false)
                {
                    // Only the first VR in ValueRepresentations is consulted, and the tests run in
                    // order, so an entry whose first VR is DA goes to dates even if its keyword
                    // contains Date or Name. Keyword tests use String.Contains, which is ordinal
                    // and case-sensitive: a keyword containing ID matches, while one with only Id
                    // does not. For example, an entry with first VR LO and a keyword ending in
                    // Description yields a Remove line, while one with first VR DS and none of the
                    // substrings yields nothing.
                    if (enumerator.Current.ValueRepresentations[0] == DicomVR.UI)
                        list.Add("scheme.SetTag(DicomTag." + enumerator.Current.Keyword + ", TagAction.ReplaceUID);");
                    else if (enumerator.Current.ValueRepresentations[0] == DicomVR.DT)
                        dates.Add("scheme.SetTag(DicomTag." + enumerator.Current.Keyword + ", TagAction.ReplaceDateTime);");
                    else if (enumerator.Current.ValueRepresentations[0] == DicomVR.DA)
                        dates.Add("scheme.SetTag(DicomTag." + enumerator.Current.Keyword + ", TagAction.ReplaceDate);");
                    else if (enumerator.Current.ValueRepresentations[0] == DicomVR.TM)
                        dates.Add("scheme.SetTag(DicomTag." + enumerator.Current.Keyword + ", TagAction.ReplaceTime);");
                    else if (enumerator.Current.Keyword.Contains("Name") ||
                        enumerator.Current.ValueRepresentations[0] == DicomVR.PN ||
                        enumerator.Current.Keyword.Contains("ID") ||
                        enumerator.Current.Keyword.Contains("Tele") ||
                        enumerator.Current.Keyword.Contains("Mobile") ||
                        enumerator.Current.Keyword.Contains("Address") ||
                        enumerator.Current.Keyword.Contains("Comment") ||
                        enumerator.Current.Keyword.Contains("Birth") ||
                        enumerator.Current.Keyword.Contains("Date") ||
                        enumerator.Current.Keyword.Contains("Other") ||
                        enumerator.Current.Keyword.Contains("Occupation") ||
                        enumerator.Current.Keyword.Contains("Contact") ||
                        enumerator.Current.Keyword.Contains("Description") ||
                        enumerator.Current.Keyword.Contains("Title"))
                        rest.Add(".Add(DicomTag." + enumerator.Current.Keyword + ", TagAction.Remove);");
                }
            }
            // Separator between the UID block and the date block. It is written even when either
            // block is empty, so the file always has at least two lines.
            list.Add("***********************************");
            // Date lines follow the first separator in the order they were found.
            list.AddRange(dates);
            // Second separator, placed before the Remove block.
            list.Add("***********************************");
            // Remove lines come last, in dictionary order.
            list.AddRange(rest);

            // ToArray copies the combined list, and WriteAllLines creates or truncates filename
            // and writes each entry as its own line. I/O failures propagate to the caller.
            File.WriteAllLines(filename, list.ToArray());
        }

        /// <summary>
        /// Groups tags the same way as AutoGenerate, but takes them from a text file at a path
        /// fixed in code rather than from the whole dictionary, and applies no keyword filter.
        /// Every parsed tag absent from Basic gets a line, and any first VR other than UI, DT, DA
        /// or TM sends it to the Remove block. UID lines here begin with .Add( rather than
        /// scheme.SetTag(.
        /// </summary>
        public static void AutoGenerate2(string filename)
        {
            // Holds the UID lines and later the whole output.
            var list = new List<string>();
            // Date, date-time and time lines.
            var dates = new List<string>();
            // Remove lines for every other parsed tag.
            var rest = new List<string>();
            // Read once, as in AutoGenerate.
            var basic = Basic;
            // Only the output name comes from a parameter; the input path is fixed. ReadAllLines
            // loads the whole file at once, and a missing file throws before anything is written.
            var lines = File.ReadAllLines(@"c:\temp\uids.txt");
            // Each line is expected to carry a tag in the form (gggg,eeee) somewhere within it;
            // text around the parentheses is ignored.
            foreach (var uid in lines)
            {
                // Position of the first '(' on the line; any later pair on the same line is
                // ignored.
                var p1 = uid.IndexOf('(');
                // Position of the first ')', searched independently of p1.
                var p2 = uid.IndexOf(')');

                // Lines lacking either character are skipped without output. If ')' comes before
                // '(', p2 - p1 + 1 is at most zero, and a negative length makes Substring throw,
                // ending the run before the output file is written.
                if (p1 > -1 && p2 > -1)
                {
                    // Takes the text from '(' through ')' inclusive and upper-cases it before
                    // parsing. For example, (0020,000d) gives a length of 11 and the text
                    // (0020,000D), which parses to StudyInstanceUID; that tag is in Basic, so the
                    // next check skips it. A parse failure propagates and stops the run.
                    var tag = DicomTag.Parse(uid.Substring(p1, p2 - p1 + 1).ToUpper());
                    // Same skip as in AutoGenerate. A tag absent from Basic that appears on
                    // several input lines is written once per line, since nothing removes repeats.
                    if (basic.TagDictionary.ContainsKey(tag) == false)
                    {
                        // Classification uses the tag's dictionary entry and its first VR, in the
                        // same order as AutoGenerate. The final else has no keyword test, so every
                        // remaining tag is listed with TagAction.Remove.
                        if (tag.DictionaryEntry.ValueRepresentations[0] == DicomVR.UI)
                            list.Add(".Add(DicomTag." + tag.DictionaryEntry.Keyword + ", TagAction.ReplaceUID);");
                        else if (tag.DictionaryEntry.ValueRepresentations[0] == DicomVR.DT)
                            dates.Add("scheme.SetTag(DicomTag." + tag.DictionaryEntry.Keyword + ", TagAction.ReplaceDateTime);");
                        else if (tag.DictionaryEntry.ValueRepresentations[0] == DicomVR.DA)
                            dates.Add("scheme.SetTag(DicomTag." + tag.DictionaryEntry.Keyword + ", TagAction.ReplaceDate);");
                        else if (tag.DictionaryEntry.ValueRepresentations[0] == DicomVR.TM)
                            dates.Add("scheme.SetTag(DicomTag." + tag.DictionaryEntry.Keyword + ", TagAction.ReplaceTime);");
                        else
                            rest.Add(".Add(DicomTag." + tag.DictionaryEntry.Keyword + ", TagAction.Remove);");
                    }
                }
            }

            // Output layout matches AutoGenerate: UID lines, separator, date lines, separator,
            // then Remove lines.
            list.Add("***********************************");
            list.AddRange(dates);
            list.Add("***********************************");
            list.AddRange(rest);

            // Creates or overwrites filename; if any earlier step threw, nothing has been written.
            File.WriteAllLines(filename, list.ToArray());
        }
    }

}
