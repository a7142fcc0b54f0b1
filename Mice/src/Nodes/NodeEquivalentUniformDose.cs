/*
 * Computes the generalised equivalent uniform dose for each connected volume mask: EUD = (mean
 * over masked voxels of dose^a)^(1/a). From each EUD it derives NTCP and TCP with the logistic
 * form 1/(1+(D50/EUD)^(4·γ50)), using TD50 or TCD50 as D50. The results go into one table in a
 * DataCollection, with one row per volume that also carries the dose image's patient metadata and
 * the value of a. Every property setter ignores values that are not positive.
 */
using Kitware.VTK;
using Mice.Types;
using Rennovia.Licensing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Mice.Nodes
{
    /// <summary>
    /// This nodes computes the equivalent uniform dose for one or more input volumes.
    /// </summary>
    class NodeEquivalentUniformDose : Node
    {
        #region Properties

        /// <summary>
        /// Exponent of the generalised mean. With a = 1 EUD is the mean dose, and as a grows EUD
        /// moves towards the highest dose in the volume.
        /// </summary>
        private double a = 1.0;
        /// <summary>
        /// Dose-volume factor
        /// </summary>
        [DisplayName("a")]
        [Category("EUD")]
        [Browsable(true)]
        [Description("Tissue specific parameter that describes volume effect.")]
        public double A
        {
            get
            {
                return a;
            }
            set
            {
                if (value > 0.0)
                {
                    a = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Enters the logistic curve as the exponent 4·γ50, so larger values give a steeper
        /// transition around D50.
        /// </summary>
        private double y50 = 3.0;
        /// <summary>
        /// Slope of the dose-response curve
        /// </summary>
        [DisplayName("γ50")]
        [Category("NTCP/TCP")]
        [Browsable(true)]
        [Description("Slope of the dose-response curve.")]
        public double Y50
        {
            get
            {
                return y50;
            }
            set
            {
                if (value > 0.0)
                {
                    y50 = value;
                    Invalidate();
                }
            }
        }

        private double td50 = 1.0;
        /// <summary> 
        /// The tissue tolerance dose, only applicable for healthy tissues
        /// </summary>
        [DisplayName("TD50")]
        [Category("NTCP/TCP")]
        [Browsable(true)]
        [Description("The tissue tolerance dose, i.e. the dose that causes normal tissue complication in 50% of cases.")]
        public double TD50
        {
            get
            {
                return td50;
            }
            set
            {
                if (value > 0.0)
                {
                    td50 = value;
                    Invalidate();
                }
            }
        }

        private double tcd50 = 1.0;
        /// <summary>
        /// The dose of radiation that locally controls of 50 % of tumors, only applicable for tumor volumes
        /// </summary>
        [DisplayName("TCD50")]
        [Category("NTCP/TCP")]
        [Browsable(true)]
        [Description("The dose of radiation that locally controls 50% of tumors.")]
        public double TCD50
        {
            get
            {
                return tcd50;
            }
            set
            {
                if (value > 0.0)
                {
                    tcd50 = value;
                    Invalidate();
                }
            }
        }
        #endregion

        public NodeEquivalentUniformDose()
        {
            this.Name = "EUD";
            this.NodeVersion = "0.1";
            this.ToolTip = "Calculates the equivalent uniform dose to volumes, which can be used for quantitatively comparing and reporting inhomogeneous dose distributions.";

            this.AddInput<Types.Image4DFloat>("Dose");
            this.AddInputMulti<Types.Image4DBool>("Volume(s)");

            this.AddOutput<Types.DataCollection>("EUD");

            this.References.Add("\"Reporting and analyzing dose distributions: A concept of equivalent uniform dose\", Medical Physics, 1996, J Marsh.");
        }

        public override void Evaluate()
        {
            var doseImage = Inputs["Dose"].GetValue<Image4DFloat>();
            var volumes = Inputs["Volume(s)"].GetValues<Types.Image4DBool>();

            // All volumes are checked against the dose image before any row is built, so one
            // mismatched volume fails the whole evaluation.
            if (!doseImage.IsSizeCompatible4D(volumes))
            {
                throw new Exception("One or more volume images are not size compatible with the dose image.");
            }

            //Results dataset
            DataCollection data = new DataCollection();
            List<string> columns = new List<string>();
            columns.Add("Patient ID");
            columns.Add("Patient Name");
            columns.Add("Series Date");
            columns.Add("Dose Image");
            columns.Add("Volume Image");
            columns.Add("a");
            columns.Add("EUD");
            columns.Add("NTCP");
            columns.Add("TCP");
            // Each row must follow this column order: the six values built below, then EUD, NTCP
            // and TCP in that order.
            data.NewDataTable("EUD", columns);

            //Compute for each input volume
            foreach (var volume in volumes)
            {
                List<string> row = new List<string>() {
                    doseImage.Metadata.PatientID,
                    doseImage.Metadata.PatientName,
                    doseImage.Metadata.SeriesDate,
                    doseImage.Name, 
                    volume.Name, 
                    a.ToString()
                };

                double doses = 0;
                int count = 0;
                for (int i = 0; i < volume.Count; i++)
                {
                    if (volume[i] == true)
                    {
                        doses += Math.Pow(doseImage[i], a);
                        count += 1;
                    }
                }
                // Example: masked doses 2 and 4 give 3 with a = 1, and √((4+16)/2) ≈ 3.16 with a =
                // 2. An empty mask gives 0/0, so EUD and both probabilities are NaN.
                double eud = Math.Pow(doses / count, 1.0 / a);

                // When EUD equals D50 the result is exactly 0.5. Example: td50 = 1, y50 = 3 and
                // eud = 2 give 1/(1+0.5^12) ≈ 0.99976. Both NTCP and TCP are reported for every
                // volume, whatever its tissue type.
                double ntcp = 1 / (1 + Math.Pow(td50 / eud, 4 * y50));
                double tcp = 1 / (1 + Math.Pow(tcd50 / eud, 4 * y50));

                row.Add(eud.ToString());
                row.Add(ntcp.ToString());
                row.Add(tcp.ToString());

                data.AddRow(row.ToArray());

            }
            Outputs["EUD"].SetValue(data);
            this.SetAllOutputsReady();
        }
    }
}
