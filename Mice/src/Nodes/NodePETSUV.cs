/*
 * Converts a PET image stored in BQML units into standardized uptake values. Weight, half life,
 * injected dose and administration time each come from the image metadata unless the matching
 * override flag is set, in which case the paired value property is used instead. Evaluate first
 * validates the units, then collects these four inputs, decays the dose to the acquisition time,
 * divides it by weight in grams, and finally divides every voxel by that factor. Every property
 * setter calls Invalidate, so a change marks the node for re-evaluation.
 */
using Mice.Types;
using Mice.Utility;
using Dicom;
using Dicom.Log;
using System;

namespace Mice.Nodes {
    class NodePETSUV : Node {
        /// <summary>
        /// When true, Evaluate uses PW instead of the PatientWeight metadata value.
        /// </summary>
        bool spw;
        [System.ComponentModel.DisplayName("Patient Weight")]
        [System.ComponentModel.Category("Override")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If set the specified patient weight will be used instead of the weight from metadata.")]
        public bool SPW {
            get { return spw; }
            set { spw = value; Invalidate(); }
        }

        /// <summary>
        /// When true, Evaluate uses HL instead of RadionuclideHalfLife from the radiopharmaceutical
        /// sequence.
        /// </summary>
        bool shl;
        [System.ComponentModel.DisplayName("Half Life")]
        [System.ComponentModel.Category("Override")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If set the specified half life will be used instead of the half life from metadata.")]
        public bool SHL {
            get { return shl; }
            set { shl = value; Invalidate(); }
        }

        /// <summary>
        /// When true, Evaluate uses TD instead of RadionuclideTotalDose from the
        /// radiopharmaceutical sequence.
        /// </summary>
        bool std;
        [System.ComponentModel.DisplayName("Total Dose")]
        [System.ComponentModel.Category("Override")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If set the specified dose will be used instead of the dose from metadata.")]
        public bool STD {
            get { return std; }
            set { std = value; Invalidate(); }
        }

        /// <summary>
        /// When true, Evaluate measures elapsed time from ADT instead of the radiopharmaceutical
        /// start time in metadata.
        /// </summary>
        bool sat;
        [System.ComponentModel.DisplayName("Administration Date/Time")]
        [System.ComponentModel.Category("Override")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If set the specified date/time will be used instead of the date/time from metadata.")]
        public bool SAT {
            get { return sat; }
            set { sat = value; Invalidate(); }
        }

        /// <summary>
        /// Weight in kilograms; the setter silently ignores negative values, keeping the previous
        /// value without invalidating.
        /// </summary>
        double pw = 1;
        [System.ComponentModel.DisplayName("Patient Weight(kg)")]
        [System.ComponentModel.Category("Override Parameters")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Patient weight in kilograms.")]
        public double PW {
            get { return pw; }
            set {
                if (value >= 0) {
                    pw = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Half life in seconds, divided into the elapsed seconds in the decay formula; negative
        /// values are ignored by the setter.
        /// </summary>
        double hl = 1;
        [System.ComponentModel.DisplayName("Half Life(s)")]
        [System.ComponentModel.Category("Override Parameters")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The radionuclide half life, in seconds, that was used in the correction of this image.")]
        public double HL {
            get { return hl; }
            set {
                if (value >= 0) {
                    hl = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Dose in MBq, scaled by 1,000,000 to Bq in Evaluate, whereas the metadata dose is used
        /// without scaling; negative values are ignored.
        /// </summary>
        double td = 1;
        [System.ComponentModel.DisplayName("Total Dose(MBq)")]
        [System.ComponentModel.Category("Override Parameters")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Total dose specified in MBq to use when 'Set Total Dose' is selected.")]
        public double TD {
            get { return td; }
            set {
                if (value >= 0) {
                    td = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Defaults to the moment the node is constructed.
        /// </summary>
        DateTime adt = DateTime.Now;
        [System.ComponentModel.DisplayName("Administration(Date/Time)")]
        [System.ComponentModel.Category("Override Parameters")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The actual time of radiopharmaceutical administration to the patient for imaging purposes.")]
        public DateTime ADT {
            get { return adt; }
            set { adt = value; Invalidate(); }
        }

        public NodePETSUV() {
            Name = "SUV";
            NodeVersion = "0.1";
            ToolTip = "Calculates the standardized uptake value (SUV).";
            AddOutput<Image4DFloat>("Result");
            AddInput<Image4DFloat>("PET Image");
            Redraw();
        }

        public override void Evaluate() {
            Image4DFloat inputImage = Inputs["PET Image"].GetValue<Image4DFloat>();
            Image4DFloat resultImage = inputImage.CloneEmpty();

            //Check that the image is bqml
            string units = inputImage.Metadata.GetValue<string>("Units");
            // The unit check is an exact, case-sensitive comparison with "BQML".
            if (units.Length == 0) {
                throw new Exception("Image contains no unit or is not valid PET data for a SUV calculation.");
            } else if (!units.Equals("BQML")) {
                throw new Exception("Only images with BQML units allowed, this is: " + units);
            }

            double weight_grams;
            if (SPW) {
                // Weight is converted from kilograms to grams for both the override and metadata
                // paths.
                weight_grams = pw * 1000;
            } else {
                //Check that patient weight tag exists
                if (!inputImage.Metadata.Contains("PatientWeight"))
                    throw new Exception("Could not find patient weight in the metadata.");
                weight_grams = inputImage.Metadata.GetValue<double>("PatientWeight") * 1000;
            }

            MetaNode radioPharmInfo = null;
            // The sequence is only required while at least one of half life, dose or time still
            // comes from metadata; with all three overridden radioPharmInfo stays null and is
            // never read.
            if (!SHL || !STD || !SAT) {
                if (!inputImage.Metadata.Contains("RadiopharmaceuticalInformationSequence.1"))
                    throw new Exception("Could not find radiopharmaceutical information sequence in the metadata.");
                // Only the first item of the sequence is used.
                radioPharmInfo = inputImage.Metadata.GetNode("RadiopharmaceuticalInformationSequence.1");
            }

            double half_life;
            if (SHL) {
                half_life = hl;
            } else {
                //Check that radionuclide half life tag exists
                if (!radioPharmInfo.Contains("RadionuclideHalfLife"))
                    throw new Exception("Could not find radionuclide half life in the metadata.");
                half_life = radioPharmInfo.GetValue<double>("RadionuclideHalfLife");
            }

            //Check that the total dose tag exists
            double total_dose_base;
            if (STD) {
                total_dose_base = td * 1000000;
            } else {
                if (!radioPharmInfo.Contains("RadionuclideTotalDose"))
                    throw new Exception("Could not find radionuclide total dose in the metadata.");
                total_dose_base = radioPharmInfo.GetValue<double>("RadionuclideTotalDose");
            }


            // The acquisition date/time is the reference point for the decay interval.
            DateTime series_dateTime = inputImage.Metadata.AcquisitionDateTime;

            TimeSpan time;
            if (SAT) {
                // An administration time equal to the series time gives zero elapsed time and
                // therefore no decay correction.
                if (series_dateTime < adt) {
                    throw new Exception("Invalid Administration(Date/Time), cant be later than series time.");
                }
                time = series_dateTime - adt;
            } else {
                bool useTimeOfDayOnly = false;
                DateTime radiopharmaceutical_startDateTime;
                // A full start date/time is preferred; the time-only tag is a fallback whose date
                // part carries no meaning.
                if (radioPharmInfo.Contains("RadiopharmaceuticalStartDateTime")) {
                    DicomDateTime dt = new DicomDateTime(DicomTag.RadiopharmaceuticalStartDateTime, radioPharmInfo.GetValue<string>("RadiopharmaceuticalStartDateTime"));
                    radiopharmaceutical_startDateTime = dt.Get<DateTime>();
                } else if (radioPharmInfo.Contains("RadiopharmaceuticalStartTime")) {
                    DicomTime dt = new DicomTime(DicomTag.RadiopharmaceuticalStartTime, radioPharmInfo.GetValue<string>("RadiopharmaceuticalStartTime"));
                    radiopharmaceutical_startDateTime = dt.Get<DateTime>();
                    useTimeOfDayOnly = true;
                } else {
                    throw new Exception("Could not find radiopharmaceutical start time or datetime in the metadata.");
                }

                if (!useTimeOfDayOnly) {
                    time = series_dateTime - radiopharmaceutical_startDateTime;
                } else {
                    // With only a time of day available, the interval is computed within a single
                    // day, so an injection before midnight and a scan after it would come out
                    // negative and is rejected below.
                    time = series_dateTime.TimeOfDay - radiopharmaceutical_startDateTime.TimeOfDay;
                    if (series_dateTime.TimeOfDay < radiopharmaceutical_startDateTime.TimeOfDay) {
                        throw new Exception("Invalid RadiopharmaceuticalStartTime, cant be later than series time. If the activity was measured before midnight and the series taken after midnight please correct this manually or add the tag RadiopharmaceuticalStartDateTime to the dataset.");
                    }
                }
            }

            //temporally corrected injected dose (correct for decay)
            double decayed_total_dose_base = total_dose_base * Math.Pow(2, -(time.TotalSeconds / half_life));

            //SUV normalization factor
            double scaleFactor = decayed_total_dose_base / weight_grams;


            SetRunProgress(100);
            // Example: a 370 MBq override becomes 3.7e8 Bq, and an elapsed time equal to one half
            // life halves it to 1.85e8; at 70 kg (70000 g) the factor is about 2642.9, so a voxel
            // of 5000 Bq/ml becomes about 1.89.
            for (int i = 0; i < inputImage.Count; i++) {
                resultImage[i] = (float)(inputImage[i] / scaleFactor);
            }

            // The output value is set before the outputs are flagged ready.
            Outputs["Result"].SetValue(resultImage);
            SetAllOutputsReady();
        }
    }
}
