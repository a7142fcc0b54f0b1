/*
 * Runs a 3D gamma index comparison between a reference and an evaluated dose image of the same
 * size, with an optional mask. Evaluate first builds a shared stencil: sample points inside a
 * sphere of radius SRad, spaced SSize apart, sorted by distance. Each sample point is mapped to a
 * voxel offset plus inverse-distance weights over that voxel's 27-voxel neighbourhood. Each
 * reference voxel then walks this stencil in parallel to find its minimum gamma, using either a
 * global or a local dose criterion. The results are written to a gamma map, a fail map, an
 * evaluated map and a one-row summary table.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Mice.Nodes
{
    class NodeDoseGammaIndex : Node
    {
        #region Properties
        double sSize;
        [DisplayName("Sample Step Size(mm)"), Category("Gamma Index"), Browsable(true)]
        [Description("Determines the resolution of the evaluation, i.e. the accuracy of the interpolation. Recommended step size is at most 1/3 of the distance to agreement (DTA) and a fraction of the resolution of the voxel size. As an example, for a 1 mm DTA and voxel size of 2 mm, a step size of 0.25 mm would be suitable. Increasing resolution increases computation time.")]
        public double SSize
        {
            get { return sSize; }
            // Values of zero or less are ignored and do not invalidate, so the sphere sampling
            // loops in Evaluate always advance.
            set
            {
                if (value > 0)
                {
                    sSize = value;
                    Invalidate();
                }
            }
        }
        double preDose;
        [DisplayName("Prescribed Dose(Gy)"), Category("Gamma Index"), Browsable(true)]
        [Description("The dose to which the dose criteria is related to if the option Use Local Dose Reference is not selected. I.e. if a 3% dose criterion is chosen and the prescribed dose is 10 Gy, the absolute dose difference criteria in the gamma calculations will be 0.3 Gy.")]
        public double PreDose
        {
            get { return preDose; }
            set
            {
                // Not range checked. It is used only in global mode, where the absolute dose
                // tolerance is PreDose times DoseCrit percent; for example 10 Gy at 3% gives 0.3
                // Gy.
                preDose = value;
                Invalidate();
            }
        }
        bool useLocal;
        [DisplayName("Use Local Dose Reference"), Category("Gamma Index"), Browsable(true)]
        [Description("If comparing the gamma distribution on a local level, i.e. not normalized to the prescribed dose, this option should be activated. This will check the dose difference at each individual sample point and normalize it to the dose level in the current reference voxel.")]
        public bool UseLocal
        {
            get { return useLocal; }
            set
            {
                useLocal = value;
                Invalidate();
            }
        }
        double doseCrit;
        [DisplayName("Dose Criteria(%)"), Category("Gamma Index"), Browsable(true)]
        [Description("Sets the dose criteria.")]
        public double DoseCrit
        {
            get { return doseCrit; }
            set
            {
                // Values of zero or less are ignored and values above 100 are clamped to 100, but
                // Invalidate runs in every case.
                if (value > 0)
                {
                    if (value > 100) { doseCrit = 100; }
                    else { doseCrit = value; }
                }
                Invalidate();
            }
        }
        double distCrit;
        [DisplayName("Distance Criteria(mm)"), Category("Gamma Index"), Browsable(true)]
        [Description("Sets the distance criteria, or distance to agreement.")]
        public double DistCrit
        {
            get { return distCrit; }
            set
            {
                // Raising sRad here keeps the search radius at least as large as the distance
                // criterion. In the constructor, DistCrit = 3 lifts sRad from 0 to 3.
                if (value > 0)
                {
                    distCrit = value;
                    if (distCrit > SRad) { sRad = distCrit; }
                }
                Invalidate();
            }
        }
        double sRad;
        [DisplayName("Search Radius(mm)"), Category("Gamma Index"), Browsable(true)]
        [Description("Sets the radius of the sphere around each evaluated voxel to evaluate the gamma index for. If the user desires a pass/fail gamma evaluation, the Search Radius can be set equal to Distance Criteria. If a more thorough evaluation is desired, set the Search Radius to at least 3 times the Distance Criteria. Increasing the search radius increases the computation time.")]
        public double SRad
        {
            get { return sRad; }
            set
            {
                // A radius below the current DistCrit is rejected, so the search sphere cannot be
                // smaller than the distance to agreement.
                if (value > 0 && value >= DistCrit)
                {
                    sRad = value;
                }
                Invalidate();
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// DistCrit is assigned before anything assigns SRad, so the default search radius becomes
        /// 3 mm through the DistCrit setter.
        /// </summary>
        public NodeDoseGammaIndex()
        {
            Name = "Gamma Index";
            NodeVersion = "0.1";
            ToolTip = "Calculates the gamma index (Low et al) between a reference and an evaluation dose distribution in 3D with sub-voxel accuracy according to the algorithm described by Wendling et al. It will only calculate the gamma index for reference voxels >0.";
            References.Add("Low D a, Harms WB, Mutic S, et al. A technique for the quantitative evaluation of dose distributions. Med. Phys. 1998;25:656–61.");
            References.Add("Wendling M, Zijp LJ, McDermott LN, et al. A fast algorithm for gamma evaluation in 3D. Med. Phys. 2007;34:1647–54.");

            this.AddInput<Image4DFloat>("Reference Dose");
            this.AddInput<Image4DFloat>("Evaluated Dose");
            this.AddInputOptional<Image4DBool>("Mask");
            this.AddOutput<Image4DFloat>("Map");
            this.AddOutput<Image4DBool>("Fail Map");
            this.AddOutput<Image4DBool>("Evaluated Map");
            this.AddOutput<DataCollection>("Gamma Index");
            DoseCrit = 3;
            DistCrit = 3;
            SSize = 0.5;
            UseLocal = false;
        }
        #endregion

        #region Render
        /// <summary>
        /// The stencil is built once from the reference geometry and the criteria, and then reused
        /// for every voxel. Both dose branches differ only in the dose term of gamma squared.
        /// </summary>
        public override void Evaluate()
        {
            Image4DFloat refDose = Inputs["Reference Dose"].GetValue<Image4DFloat>();
            Image4DFloat evaluatedDose = Inputs["Evaluated Dose"].GetValue<Image4DFloat>();
            // The fail map and the evaluated map are cloned from the 3D result, so all three share
            // one geometry and one linear voxel count. The counting loop at the end relies on
            // this.
            Image4DFloat result = refDose.CloneEmpty3D();
            Image4DBool failMap = Image4DBool.CloneEmpty3D(result, "Gamma Index Fail Map");
            Image4DBool evaluatedMap = Image4DBool.CloneEmpty3D(result, "Gamma Index Evaluated Map");
            // This placeholder is replaced only when a mask is connected. When no mask is
            // connected it is never indexed, because of the short-circuit on useMask.
            Image4DBool mask = new Image4DBool();

            if (!refDose.IsSizeCompatible4D(evaluatedDose))
            {
                throw new Exception("Image dimensions must be the same, try re-sampling first.");
            }

            bool useMask = Inputs["Mask"].HasConnectedNodes();
            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!mask.IsSizeCompatible4D(evaluatedDose))
                {
                    throw new Exception("Mask and image dimensions must be the same, try re-sampling first.");
                }
            }

            // Uses the floating-point remainder. For example, 2 mm % 0.5 mm is 0, which counts as
            // divisible, while 2 mm % 0.3 mm is about 0.2, which triggers a warning.
            bool divX = (refDose.VoxelSizeX % SSize) == 0;
            bool divY = (refDose.VoxelSizeY % SSize) == 0;
            bool divZ = (refDose.VoxelSizeZ % SSize) == 0;
            bool divRad = (SRad % SSize) == 0;

            // The first warning covers the case where no axis divides evenly, and the second
            // covers the case where only some axes do.
            if ((!divX && !divY && !divZ))
            {
                Log("WARNING: The step size is not a fraction of the voxel size, consider changing it for better results.");
            }
            else if ((!divX || !divY || !divZ))
            {
                Log("WARNING: The step size is not a fraction of the voxel size in one or more directions, consider changing it for better results.");
            }
            if (!divRad)
            {
                Log("WARNING: The step size is not a fraction of the search radius, consider changing it for better results.");
            }

            // Holds the 26 neighbour offsets plus the centre offset (0,0,0), in voxel units. These
            // form the interpolation neighbourhood of any sample point.
            List<Vector3> examPoints = new List<Vector3>();
            examPoints.Add(new Vector3(1, 1, 1));
            examPoints.Add(new Vector3(0, 1, 1));
            examPoints.Add(new Vector3(-1, 1, 1));
            examPoints.Add(new Vector3(1, 0, 1));
            examPoints.Add(new Vector3(0, 0, 1));
            examPoints.Add(new Vector3(-1, 0, 1));
            examPoints.Add(new Vector3(1, -1, 1));
            examPoints.Add(new Vector3(0, -1, 1));
            examPoints.Add(new Vector3(-1, -1, 1));
            examPoints.Add(new Vector3(1, 1, -1));
            examPoints.Add(new Vector3(0, 1, -1));
            examPoints.Add(new Vector3(-1, 1, -1));
            examPoints.Add(new Vector3(1, 0, -1));
            examPoints.Add(new Vector3(0, 0, -1));
            examPoints.Add(new Vector3(-1, 0, -1));
            examPoints.Add(new Vector3(1, -1, -1));
            examPoints.Add(new Vector3(0, -1, -1));
            examPoints.Add(new Vector3(-1, -1, -1));
            examPoints.Add(new Vector3(1, 1, 0));
            examPoints.Add(new Vector3(0, 1, 0));
            examPoints.Add(new Vector3(-1, 1, 0));
            examPoints.Add(new Vector3(0, 0, 0));
            examPoints.Add(new Vector3(1, 0, 0));
            examPoints.Add(new Vector3(-1, 0, 0));
            examPoints.Add(new Vector3(1, -1, 0));
            examPoints.Add(new Vector3(0, -1, 0));
            examPoints.Add(new Vector3(-1, -1, 0));
            List<double> searchDistances = new List<double>();

            Vector3 voxelSize = new Vector3(refDose.VoxelSizeX, refDose.VoxelSizeY, refDose.VoxelSizeZ);

            // Converts each offset to millimetres. For voxels of 2×2×3 mm, the offset (1,1,1)
            // gives sqrt(4+4+9) ≈ 4.12 mm.
            foreach (var v in examPoints)
            {
                searchDistances.Add((v * voxelSize).Norm());
            }

            // Squared forms let gamma squared be compared without square roots. In global mode
            // with PreDose 10 and DoseCrit 3, doseCritSquared is 0.09 Gy².
            double distAppSquared = Math.Pow(DistCrit, 2); // mm
            double doseCritSquared = Math.Pow(PreDose * (DoseCrit / 100), 2);
            double searchRadius = SRad; // mm
            double searchRadiusSquared = Math.Pow(SRad, 2); // mm
            Dictionary<Vector3, double> spherePoints = new Dictionary<Vector3, double>();

            // Lays a cubic grid over the search cube. For radius 3 and step 0.5 this gives 13
            // values per axis, or 2197 candidates, before the sphere test below trims the corners.
            for (double x = -searchRadius; x <= searchRadius; x += sSize)
            {
                for (double y = -searchRadius; y <= searchRadius; y += sSize)
                {
                    for (double z = -searchRadius; z <= searchRadius; z += sSize)
                    {
                        var p = new Vector3(x, y, z);
                        var d = p.NormSquared();

                        // Only points inside the sphere are kept, and each key stores its distance
                        // from the centre in mm.
                        if (d <= searchRadiusSquared)
                        {
                            spherePoints.Add(p, Math.Sqrt(d));
                        }
                    }
                }
            }

            // The sample points are placed around the image Position. The voxel indices they hit
            // are later added to each evaluated voxel's index, so they act as offsets.
            Vector3 refVoxelCenter = refDose.Position;
            Dictionary<GammaIndexTestPoint, double> interpolationPoints = new Dictionary<GammaIndexTestPoint, double>();
            foreach (var kvp in spherePoints)
            {
                // The no-limit lookup lets samples that fall outside the image still get indices.
                // This matters because the sphere is centred at the image origin.
                var v = refDose.GetHitVoxelLocalNoLimit(kvp.Key + refVoxelCenter);
                int xpos = (int)v[0];
                int ypos = (int)v[1];
                int zpos = (int)v[2];

                Vector3 posVec = refDose.GetCenterOfVoxelLocal(xpos, ypos, zpos);
                // Residual in mm between the sample and the centre of the voxel it hit, compared
                // with the neighbour distances in mm.
                Vector3 d = (kvp.Key + refVoxelCenter) - posVec;
                GammaIndexTestPoint itp = new GammaIndexTestPoint();
                itp.Position = new Vector3(xpos, ypos, zpos);
                itp.Point = new List<IndexTestPoint>();
                // Holds the squared distance term of gamma. A sample 1.5 mm out with a 3 mm DTA
                // gives 2.25 / 9 = 0.25.
                itp.DistanceFactor = kvp.Value * kvp.Value / distAppSquared;

                // A neighbour is kept when the sample lies no farther from the neighbour's centre
                // than that centre lies from the hit voxel's centre. Its weight is the inverse of
                // that distance, so a sample 0.5 mm from a centre gets weight 2.
                for (int i = 0; i < examPoints.Count; i++)
                {
                    double dist = d.EuclidianDistance(examPoints[i] * voxelSize);
                    if (dist > 0)
                    {
                        if (dist <= searchDistances[i])
                        {
                            IndexTestPoint dp = new IndexTestPoint();
                            dp.XPos = (int)itp.Position[0] + (int)examPoints[i][0];
                            dp.YPos = (int)itp.Position[1] + (int)examPoints[i][1];
                            dp.ZPos = (int)itp.Position[2] + (int)examPoints[i][2];
                            dp.Weight = 1 / d.EuclidianDistance(examPoints[i] * voxelSize);

                            itp.Point.Add(dp);
                        }
                    }
                    else
                    {
                        IndexTestPoint dp = new IndexTestPoint();
                        dp.XPos = (int)itp.Position[0];
                        dp.YPos = (int)itp.Position[1];
                        dp.ZPos = (int)itp.Position[2];
                        dp.Weight = 1;
                        itp.Point.Clear();
                        itp.Point.Add(dp);
                        break;
                    }
                }
                // Normalises the weights to sum to 1. Raw weights of 2 and 1 become 2/3 and 1/3.
                double sumW = 0;
                foreach (var ip in itp.Point)
                {
                    sumW += ip.Weight;
                }

                foreach (var ip in itp.Point)
                {
                    ip.Weight = ip.Weight / sumW;
                }
                interpolationPoints.Add(itp, kvp.Value);
            }
            List<GammaIndexTestPoint> finalPoints = new List<GammaIndexTestPoint>();
            // Sorts the stencil by distance, nearest first. The early exit inside the voxel loops
            // depends on this order.
            foreach (var kvp in interpolationPoints.OrderBy(key => key.Value))
            {
                finalPoints.Add(kvp.Key);
            }

            // Progress is reported once per x slab, matching the outer parallel index.
            SetMaxProgressSteps(refDose.SizeX);

            if (useLocal)
            {
                double doseCritPer = doseCrit / 100;
                // Each parallel iteration owns one x slab. The writes to result, failMap and
                // evaluatedMap therefore touch disjoint voxels.
                Parallel.For(0, refDose.SizeX, (x, state) =>
                {
                    for (int y = 0; y < refDose.SizeY; y++)
                    {
                        for (int z = 0; z < refDose.SizeZ; z++)
                        {
                            // Masked-out voxels are skipped entirely and keep whatever values the
                            // clones started with.
                            if (!useMask || mask[x, y, z])
                            {
                                double rD = refDose[x, y, z];
                                double gammaMinSquared = double.MaxValue;
                                double gammaMinActual = double.MaxValue;
                                bool insideTresh = false;
                                evaluatedMap[x, y, z] = true;
                                if (rD != 0)
                                {
                                    foreach (var ip in finalPoints)
                                    {
                                        double d = 0;
                                        double w = 0;
                                        foreach (var kvp in ip.Point)
                                        {
                                            // Stencil indices are relative to the current voxel.
                                            // Contributions outside the volume are skipped, and
                                            // the dose is weighted by the weights inside alone.
                                            int xpos = kvp.XPos + x;
                                            int ypos = kvp.YPos + y;
                                            int zpos = kvp.ZPos + z;
                                            if (xpos >= 0 && xpos < refDose.SizeX && ypos >= 0 && ypos < refDose.SizeY && zpos >= 0 && zpos < refDose.SizeZ)
                                            {
                                                d = d + (evaluatedDose[xpos, ypos, zpos] * kvp.Weight);
                                                w = w + kvp.Weight;
                                            }
                                        }
                                        // Dividing by w renormalises over the neighbours that lie
                                        // inside the volume, so edge voxels still get a weighted
                                        // mean dose.
                                        double doseDiff = rD - d / w;

                                        // The tolerance scales with the reference voxel's own
                                        // dose. At 2 Gy and 3% it is 0.06 Gy, so an interpolated
                                        // 2.03 Gy at the centre sample gives a dose term of 0.25
                                        // and a gamma of 0.5.
                                        double dR = rD * doseCritPer;
                                        double gSE = ip.DistanceFactor + (doseDiff * doseDiff) / (dR * dR);
                                        if (gSE < gammaMinSquared)
                                        {
                                            gammaMinSquared = gSE;
                                        }
                                        // Later stencil points have a DistanceFactor at least as
                                        // large as this one, so their gamma squared cannot fall
                                        // below the current minimum. The search can stop here.
                                        if (gammaMinSquared < ip.DistanceFactor)
                                        {
                                            break;
                                        }
                                    }
                                    // The voxel passes when the minimum gamma is 1 or less.
                                    gammaMinActual = Math.Sqrt(gammaMinSquared);
                                    if (gammaMinActual <= 1)
                                    {
                                        insideTresh = true;
                                    }
                                }
                                else
                                {
                                    // Voxels with zero reference dose are marked as not evaluated
                                    // and get the sentinel gamma value -1.
                                    evaluatedMap[x, y, z] = false;
                                    gammaMinActual = -1;
                                }
                                // Only evaluated voxels can fail, so zero-dose voxels never appear
                                // in the fail map.
                                failMap[x, y, z] = !insideTresh && evaluatedMap[x, y, z];
                                result[x, y, z] = (float)gammaMinActual;
                            }
                        }
                    }

                    ProgressStep();

                    // Break stops new x slabs from being scheduled, while slabs that have already
                    // started run to completion. Evaluate then carries on and publishes the
                    // partial maps.
                    if (Aborting)
                    {
                        state.Break();
                    }
                });
            }
            else
            {
                // This branch is the same as the local one, except that the dose term divides by
                // the fixed tolerance doseCritSquared, which is derived from PreDose.
                Parallel.For(0, refDose.SizeX, (x, state) =>
                {
                    for (int y = 0; y < refDose.SizeY; y++)
                    {
                        for (int z = 0; z < refDose.SizeZ; z++)
                        {
                            if (!useMask || mask[x, y, z])
                            {
                                double rD = refDose[x, y, z];
                                double gammaMinSquared = double.MaxValue;
                                double gammaMinActual = double.MaxValue;
                                bool insideTresh = false;
                                evaluatedMap[x, y, z] = true;
                                if (rD != 0)
                                {
                                    foreach (var ip in finalPoints)
                                    {
                                        double d = 0;
                                        double w = 0;
                                        foreach (var kvp in ip.Point)
                                        {
                                            int xpos = kvp.XPos + x;
                                            int ypos = kvp.YPos + y;
                                            int zpos = kvp.ZPos + z;
                                            if (xpos >= 0 && xpos < refDose.SizeX && ypos >= 0 && ypos < refDose.SizeY && zpos >= 0 && zpos < refDose.SizeZ)
                                            {
                                                d = d + (evaluatedDose[xpos, ypos, zpos] * kvp.Weight);
                                                w = w + kvp.Weight;
                                            }
                                        }
                                        double doseDiff = rD - d / w;
                                        // For example, with a 0.3 Gy tolerance a 0.15 Gy
                                        // difference adds 0.0225 / 0.09 = 0.25 to the distance
                                        // factor.
                                        double gSE = ip.DistanceFactor + (doseDiff * doseDiff) / doseCritSquared;
                                        if (gSE < gammaMinSquared)
                                        {
                                            gammaMinSquared = gSE;
                                        }
                                        if (gammaMinSquared < ip.DistanceFactor)
                                        {
                                            break;
                                        }
                                    }
                                    gammaMinActual = Math.Sqrt(gammaMinSquared);
                                    if (gammaMinActual <= 1)
                                    {
                                        insideTresh = true;
                                    }
                                }
                                else
                                {
                                    evaluatedMap[x, y, z] = false;
                                    gammaMinActual = -1;
                                }
                                failMap[x, y, z] = !insideTresh && evaluatedMap[x, y, z];
                                result[x, y, z] = (float)gammaMinActual;
                            }
                        }
                    }

                    ProgressStep();

                    if (Aborting)
                    {
                        state.Break();
                    }
                });
            }


            double numPoints = 0;
            double failedPoints = 0;

            // Walks the flat voxel index over both boolean maps, which share a count because they
            // come from the same clone.
            for (int i = 0; i < failMap.Count; i++)
            {
                // This condition counts voxels that were evaluated and did not fail, which are the
                // passes. They are reported as Passed Voxels, and their ratio to the evaluated
                // count is reported as the pass rate.
                if (!failMap[i] && evaluatedMap[i])
                {
                    failedPoints++;
                }
                if (evaluatedMap[i])
                {
                    numPoints++;
                }
            }

            string failRate = "NA";
            if (numPoints > 0)
            {
                // For example, 760 passes out of 800 evaluated voxels gives 0.95.
                failRate = (failedPoints / numPoints).ToString();
            }

            var data = new DataCollection();
            data.Name = "Gamma Index";
            List<string> headers = new List<string>();
            headers.Add("Patient ID");
            headers.Add("Patient Name");
            headers.Add("Series Date");
            headers.Add("Reference Image");
            headers.Add("Evaluated Image");
            headers.Add("Mask Name");
            headers.Add("Prescribed Dose(Gy)");
            headers.Add("Distance Criteria(mm)");
            headers.Add("Dose Criteria(%)");
            headers.Add("Local Gamma");
            headers.Add("Evaluated Voxels");
            headers.Add("Passed Voxels");
            headers.Add("Gamma Pass Rate");
            // The headers define the column order, and the values list below must follow the same
            // order.
            data.NewDataTable("Gamma Index", headers);

            var m = "Not Used";
            if (useMask)
            {
                m = mask.Name;
            }
            var pd = "Not Used";
            // The prescribed dose is reported only in global mode, because the local mode never
            // reads it.
            if (!UseLocal)
            {
                pd = PreDose.ToString();
            }

            List<string> values = new List<string>
            {
                refDose.Metadata.PatientID,
                refDose.Metadata.PatientName,
                refDose.Metadata.SeriesDate,
                refDose.Name,
                evaluatedDose.Name,
                m,
                pd,
                DistCrit.ToString(),
                DoseCrit.ToString(),
                useLocal.ToString(),
                numPoints.ToString("0"),
                failedPoints.ToString("0"),
                failRate
            };
            data.AddRow(values.ToArray());
            // The maps and the table are published together, and then all outputs are flagged
            // ready.
            Outputs["Map"].SetValue(result);
            Outputs["Fail Map"].SetValue(failMap);
            Outputs["Evaluated Map"].SetValue(evaluatedMap);
            Outputs["Gamma Index"].SetValue(data);
            SetAllOutputsReady();
        }
        #endregion
    }
}
