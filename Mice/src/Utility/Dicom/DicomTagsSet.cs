/*
 * Filters DICOM tags. A set holds explicit tags plus two flags, one admitting every tag and one
 * admitting private tags. Two shared static instances exist: All, which admits every non-private
 * tag, and Sparse, a fixed list of patient, series, MR acquisition, windowing and PET
 * radiopharmaceutical and decay tags. GetSet maps the enum to these instances. Contains applies
 * its rejections in a fixed order before it consults the tag set or the AllowAll flag.
 */
using Dicom;
using System;
using System.Collections.Generic;

namespace Mice.Utility.Dicom
{
    class DicomTagsSet
    {
        /// <summary>
        /// Each enum value maps to the static instance of the same name through GetSet.
        /// </summary>
        public enum DicomTagsSetEnum { All, Sparse }

        /// <summary>
        /// AllowAll with an empty tag set. Private tags are still refused unless AllowPrivate is
        /// also set on this shared instance.
        /// </summary>
        public static DicomTagsSet All = new DicomTagsSet(true);

        /// <summary>
        /// A public static mutable field. Calling AddTag or changing a flag on it changes the
        /// filter for every caller that uses Sparse.
        /// </summary>
        public static DicomTagsSet Sparse = new DicomTagsSet(
                        DicomTag.PatientID,
                        DicomTag.PatientName,
                        DicomTag.PatientBirthDate,
                        DicomTag.PatientAge,
                        DicomTag.PatientPosition,
                        DicomTag.PatientSex,
                        DicomTag.PatientWeight,
                        DicomTag.Modality,
                        DicomTag.ImageType,
                        DicomTag.Manufacturer,
                        DicomTag.StudyDescription,
                        DicomTag.ManufacturerModelName,
                        DicomTag.ScanningSequence,
                        DicomTag.SequenceVariant,
                        DicomTag.ScanOptions,
                        DicomTag.MRAcquisitionType,
                        DicomTag.SequenceName,
                        DicomTag.AngioFlag,
                        DicomTag.RepetitionTime,
                        DicomTag.EchoTime,
                        DicomTag.InversionTime,
                        DicomTag.NumberOfAverages,
                        DicomTag.ImagingFrequency,
                        DicomTag.ImagedNucleus,
                        DicomTag.MagneticFieldStrength,
                        DicomTag.NumberOfPhaseEncodingSteps,
                        DicomTag.EchoTrainLength,
                        DicomTag.PercentSampling,
                        DicomTag.PercentPhaseFieldOfView,
                        DicomTag.PixelBandwidth,
                        DicomTag.TransmitCoilName,
                        DicomTag.AcquisitionMatrix,
                        DicomTag.InPlanePhaseEncodingDirection,
                        DicomTag.FlipAngle,
                        DicomTag.VariableFlipAngleFlag,
                        DicomTag.SAR,
                        DicomTag.dBdt,
                        DicomTag.SeriesDescription,
                        DicomTag.SeriesDate,
                        DicomTag.SeriesTime,
                        DicomTag.RequestAttributesSequence,
                        DicomTag.BitsStored,
                        DicomTag.BitsAllocated,
                        DicomTag.WindowCenter,
                        DicomTag.WindowWidth,
                        DicomTag.RealWorldValueMappingSequence,
                        DicomTag.AcquisitionDateTime,
                        DicomTag.StudyDate,
                        DicomTag.ContentDate,
                        DicomTag.CreationDate,
                        DicomTag.InstanceCreationDate,
                        DicomTag.InstanceCreationTime,
                        DicomTag.ProtocolName,
                        DicomTag.RadiopharmaceuticalInformationSequence,
                        DicomTag.Radiopharmaceutical,
                        DicomTag.RadiopharmaceuticalStartTime,
                        DicomTag.RadiopharmaceuticalStopTime,
                        DicomTag.RadiopharmaceuticalStartDateTime,
                        DicomTag.RadiopharmaceuticalStopDateTime,
                        DicomTag.RadionuclideTotalDose,
                        DicomTag.RadionuclideHalfLife,
                        DicomTag.FrameReferenceTime,
                        DicomTag.ActualFrameDuration,
                        DicomTag.TriggerTime,
                        DicomTag.FrameOfReferenceUID,
                        DicomTag.Units,
                        DicomTag.SeriesType,
                        DicomTag.DecayFactor,
                        DicomTag.DecayCorrection,
                        DicomTag.DecayCorrectionDateTime,
                        DicomTag.DoseCalibrationFactor,
                        DicomTag.ScatterFractionFactor,
                        DicomTag.DeadTimeFactor);

        /// <summary>
        /// Explicit tags. Being a hash set, it ignores duplicates.
        /// </summary>
        private HashSet<DicomTag> tagSet = new HashSet<DicomTag>();

        public bool AllowAll = false;
        public bool AllowPrivate = false;

        /// <summary>
        /// With the default argument the set admits nothing until tags are added or AllowAll is
        /// set.
        /// </summary>
        public DicomTagsSet(bool allowAll = false)
        {
            this.AllowAll = allowAll;
        }

        /// <summary>
        /// Duplicate tags in the argument list collapse to one entry, and the AllowAll and
        /// AllowPrivate flags stay false.
        /// </summary>
        public DicomTagsSet(params DicomTag[] tags)
        {
            foreach (DicomTag item in tags)
            {
                this.tagSet.Add(item);
            }
        }

        /// <summary>
        /// Adding a tag that is already present leaves the set unchanged.
        /// </summary>
        public void AddTag(DicomTag tag)
        {
            if (this.tagSet.Contains(tag) == false)
            {
                this.tagSet.Add(tag);
            }
        }

        /// <summary>
        /// Any value outside the two enum members, such as an integer cast to the enum, reaches the
        /// exception.
        /// </summary>
        public static DicomTagsSet GetSet(DicomTagsSetEnum set)
        {
            switch (set)
            {
                case DicomTagsSetEnum.All:
                    return DicomTagsSet.All;

                case DicomTagsSetEnum.Sparse:
                    return DicomTagsSet.Sparse;

                default:
                    break;
            }

            throw new Exception("Unknown set.");
        }

        /// <summary>
        /// Checks run in this order. Element 0000 tags (group lengths) are always refused. Private
        /// tags are refused unless AllowPrivate is set, even when they are in the set or AllowAll
        /// is true. Only then does the tag set or AllowAll decide. For example, a private tag added
        /// with AddTag still fails while AllowPrivate is false.
        /// </summary>
        public bool Contains(DicomTag tag)
        {
            if (tag.Element == 0)
            {
                return false;
            }

            if (this.AllowPrivate == false && tag.IsPrivate)
            {
                return false;
            }

            return this.tagSet.Contains(tag) || this.AllowAll;
        }
    }
}
