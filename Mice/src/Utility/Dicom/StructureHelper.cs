/*
 * Rasterizes a contour structure onto a reference image grid as fractional voxel coverage, and
 * reports volume statistics. Render tests offset points around each voxel centre inside the
 * structure's voxel bounds and stores the fraction that falls inside. The offsets are the centre
 * alone, a regular grid or random points. An optional adaptive pass resamples only partly covered
 * voxels with a second set of points. GetOffsetVoxels builds each offset set once per pass,
 * turning fractional voxel index positions into world-space offsets. Statistics compares summed
 * coverage and counted mask voxels with the summed contour volumes.
 */
using Mice.Nodes;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Globalization;
using Mice.LinearAlgebra;

namespace Mice.Utility.Dicom
{
    /// <summary>
    /// Per-voxel sampling pattern: the method, the grid divisions per axis used by Grid, and the
    /// point count used by Random.
    /// </summary>
    class SuperSampleParameters
    {
        public enum SuperSampleMethod { None, Grid, Random }

        public SuperSampleMethod Method { get; set; }
        public int GridDivisionsX { get; set; }
        public int GridDivisionsY { get; set; }
        public int GridDivisionsZ { get; set; }
        public int NumberOfPoints { get; set; }

        /// <summary>
        /// Grid divisions are set to 1, which gives 2 samples per axis (8 in total) if this object
        /// is used with Grid.
        /// </summary>
        public SuperSampleParameters(SuperSampleMethod method, int numberOfPoints)
        {
            this.Method = method;
            this.GridDivisionsX = 1;
            this.GridDivisionsY = 1;
            this.GridDivisionsZ = 1;
            this.NumberOfPoints = numberOfPoints;
        }

        public SuperSampleParameters(
            SuperSampleMethod method,
            int gridDivisionsX,
            int gridDivisionsY,
            int gridDivisionsZ,
            int numberOfPoints = 1)
        {
            this.Method = method;

            this.GridDivisionsX = gridDivisionsX;
            this.GridDivisionsY = gridDivisionsY;
            this.GridDivisionsZ = gridDivisionsZ;

            this.NumberOfPoints = numberOfPoints;
        }

        /// <summary>
        /// Centre-only sampling, so each voxel is either 0 or 1.
        /// </summary>
        public SuperSampleParameters()
        {
            this.Method = SuperSampleMethod.None;
            this.GridDivisionsX = 1;
            this.GridDivisionsY = 1;
            this.GridDivisionsZ = 1;

            this.NumberOfPoints = 1;
        }
    }

    static class StructureHelper
    {
        public static Image4DFloat Render(Node node, RTStruct rtstruct, Image4DFloat referenceImage, SuperSampleParameters initialParameters, SuperSampleParameters adaptiveParameters)
        {
            // The first three bounds are minimum indices and the last three are maximum indices.
            // Both ends are inclusive, as the loops below use <=.
            int[] bounds = rtstruct.GetVoxelBounds(referenceImage);
            int[] min = new int[] { bounds[0], bounds[1], bounds[2] };
            int[] max = new int[] { bounds[3], bounds[4], bounds[5] };

            List<Vector3> voxelOffsetPoints = StructureHelper.GetOffsetVoxels(referenceImage, initialParameters);

            // Render writes only voxels inside the bounds. Every other voxel keeps whatever
            // CloneEmpty3D produced.
            Image4DFloat result = referenceImage.CloneEmpty3D(rtstruct.ROIName);

            // Each inside point adds an equal share, so the result ranges from 0 to 1. For
            // example, with 8 points each adds 0.125, and 3 inside gives 0.375.
            double pointValue = 1.0 / voxelOffsetPoints.Count;

            if (adaptiveParameters.Method == SuperSampleParameters.SuperSampleMethod.None)
            {
                // One progress step per x slice per pass, so an adaptive pass doubles the total.
                node.SetMaxProgressSteps(max[0] + 1 - min[0]);
            }
            else
            {
                node.SetMaxProgressSteps((max[0] + 1 - min[0]) * 2);
            }
            // Parallel over x. Each iteration writes only its own x slice, so iterations never
            // write the same voxel. Abort is checked after each y row and after each slice.
            Parallel.For(min[0], max[0] + 1, (x, state) =>
            {
                double value = 0;

                for (int y = min[1]; y <= max[1]; y++)
                {
                    for (int z = min[2]; z <= max[2]; z++)
                    {
                        // The value is reset per voxel because the variable is declared outside
                        // the y and z loops.
                        value = 0;

                        foreach (var point in voxelOffsetPoints)
                        {
                            // The test point is the world-space voxel centre plus a world-space
                            // offset.
                            if (rtstruct.IsPointInStruct(referenceImage.GetCenterOfVoxel(x, y, z) + point))
                            {
                                value = value + pointValue;
                            }
                        }
                        result[x, y, z] = (float)value;
                    }

                    if (node.Aborting)
                    {
                        state.Break();
                    }
                }

                node.ProgressStep();

                if (node.Aborting)
                {
                    state.Break();
                }
            });

            // The adaptive pass refines only voxels strictly between 0 and 1. A voxel that every
            // first-pass point agreed on is never revisited.
            if (adaptiveParameters.Method != SuperSampleParameters.SuperSampleMethod.None)
            {
                voxelOffsetPoints = StructureHelper.GetOffsetVoxels(referenceImage, adaptiveParameters);
                pointValue = 1.0 / voxelOffsetPoints.Count;

                Parallel.For(min[0], max[0] + 1, (x, state) =>
                {
                    double value = 0;

                    for (int y = min[1]; y <= max[1]; y++)
                    {
                        for (int z = min[2]; z <= max[2]; z++)
                        {
                            if (result[x, y, z] > 0 && result[x, y, z] < 1)
                            {
                                value = 0;

                                Vector3 voxelCenter = referenceImage.GetCenterOfVoxel(x, y, z);

                                foreach (var point in voxelOffsetPoints)
                                {
                                    if (rtstruct.IsPointInStruct(voxelCenter + point))
                                    {
                                        value = value + pointValue;
                                    }
                                }
                                result[x, y, z] = (float)value;
                            }
                        }
                        if (node.Aborting)
                        {
                            state.Break();
                        }
                    }

                    node.ProgressStep();
                });
            }

            return result;
        }

        private static List<Vector3> GetOffsetVoxels(Image4DFloat image, SuperSampleParameters parameters)
        {
            switch (parameters.Method)
            {
                case SuperSampleParameters.SuperSampleMethod.None:
                    // A single zero offset makes pointValue 1, so each voxel is 0 or 1.
                    return new List<Vector3>() { Vector3.Zero };
                case SuperSampleParameters.SuperSampleMethod.Grid:
                    return GetOffsetVoxelsGrid(image, parameters);
                case SuperSampleParameters.SuperSampleMethod.Random:
                    return GetOffsetVoxelsRandom(image, parameters);
                default:
                    throw new Exception("Unknowm sample method: " + parameters.Method.ToString());
            }
        }

        private static List<Vector3> GetOffsetVoxelsRandom(Image4DFloat image, SuperSampleParameters parameters)
        {
            List<Vector3> result = new List<Vector3>();
            // imageCenter is the world position of voxel 0. Each point is a fractional index of
            // -0.5 plus rand() per axis, mapped to world space, then made relative to voxel 0 so
            // it can be added to any voxel centre.
            var imageCenter = image.GetCenterOfVoxel(0);
            for(int i = 0; i < parameters.NumberOfPoints; i++)
            {
                result.Add(image.GetCenterOfVoxel(new Vector3(-0.5 + Mathematics.rand(), -0.5 + Mathematics.rand(), -0.5 + Mathematics.rand())) - imageCenter);
            }
            return result;
        }

        private static List<Vector3> GetOffsetVoxelsGrid(Image4DFloat image, SuperSampleParameters parameters)
        {
            List<Vector3> result = new List<Vector3>();

            // The samples are cell centres of divisions+1 equal cells per axis. With 1 division:
            // step 0.5, offset 0.25, giving x = -0.25 and 0.25 (2 points). With 0 divisions: a
            // single point at 0. With 2 divisions: -1/3, 0 and 1/3.
            var stepX = 1.0 / (parameters.GridDivisionsX + 1.0);
            var stepY = 1.0 / (parameters.GridDivisionsY + 1.0);
            var stepZ = 1.0 / (parameters.GridDivisionsZ + 1.0);

            var offsetX = stepX / 2.0;
            var offsetY = stepY / 2.0;
            var offsetZ = stepZ / 2.0;

            // Subtracting the world position of voxel 0 turns each mapped fractional index into a
            // world offset that includes spacing and orientation.
            var imageCenter = image.GetCenterOfVoxel(0);

            for (var x = -0.5 + offsetX; x < 0.5; x += stepX)
            {
                for (var y = -0.5 + offsetY; y < 0.5; y += stepY)
                {
                    for (var z = -0.5 + offsetZ; z < 0.5; z += stepZ)
                    {
                        result.Add(image.GetCenterOfVoxel(new Vector3(x, y, z)) - imageCenter);
                    }
                }
            }

            return result;
        }

        public static DataCollection Statistics(Image4DFloat image, Image4DBool mask, Image4DFloat sourceImage, RTStruct structure)
        {
            return Statistics(image, mask, sourceImage, new List<RTStruct>() { structure });
        }

        /// <summary>
        /// Produces a single-row table. The structure volume sums every contour of every given
        /// structure, while the mask and coverage volumes come from counting voxels.
        /// </summary>
        public static DataCollection Statistics(Image4DFloat image, Image4DBool mask, Image4DFloat sourceImage, List<RTStruct> structs)
        {
            var statisticsTable = new DataCollection();
            statisticsTable.Name = "Structure Statistics";

            var header = new List<string>();
            header.Add("Patient ID");
            header.Add("Patient Name");
            header.Add("Series Date");
            header.Add("Series Name");
            header.Add("Structure Name");
            header.Add("Voxel Volume mm³");
            header.Add("Mask Volume cm³");
            header.Add("Smooth Mask Volume cm³");
            header.Add("Structure Numerical Volume cm³");
            header.Add("Mask Volume Error %");
            header.Add("Smooth Mask Volume Error %");

            var tableName = "Structure Statistics " + mask.Name;
            statisticsTable.NewDataTable(tableName, header);

            double count = 0;
            double maskVolume = 0;

            // Voxel volume in mm³. Both voxel-based volumes are divided by 1000 to give cm³.
            double voxelVolume = image.VoxelSizeX * image.VoxelSizeY * image.VoxelSizeZ;
            double structVolume = 0;
            foreach (var structure in structs)
            {
                foreach (var contour in structure.ContourSeqs)
                {
                    structVolume += contour.Value.Volume;
                }
            }
            structVolume = structVolume / 1000.0; // mm3 to cm3

            // The image and the mask are indexed over the same CountVolume. The coverage sum adds
            // only positive voxel values, and the mask volume counts true voxels. For example,
            // 1000 fully covered 1 mm³ voxels give 1 cm³.
            for (int i = 0; i < image.CountVolume; i++)
            {
                if (image[i] > 0)
                {
                    count += image[i];
                }

                if (mask[i])
                {
                    maskVolume++;
                }
            }

            maskVolume = (maskVolume * voxelVolume) / 1000.0;
            count = (count * voxelVolume) / 1000.0;

            // Relative error in percent against the contour volume. An exact match gives 0 without
            // dividing. A structure volume of 0 with a non-zero voxel volume divides by zero and
            // gives infinity.
            double errorMask = (Math.Abs(structVolume - maskVolume) > 0 ? (Math.Abs(structVolume - maskVolume) / structVolume) * 100.0 : 0);
            double errorMask2 = (Math.Abs(structVolume - count) > 0 ? (Math.Abs(structVolume - count) / structVolume) * 100.0 : 0);

            // The values follow the header order. Invariant culture keeps '.' as the decimal
            // separator whatever the system locale.
            var values = new string[]
            {
                sourceImage.Metadata.PatientID,
                sourceImage.Metadata.PatientName,
                sourceImage.Metadata.SeriesDate,
                sourceImage.Name,
                mask.Name,
                voxelVolume.ToString(CultureInfo.InvariantCulture),
                maskVolume.ToString(CultureInfo.InvariantCulture),
                count.ToString(CultureInfo.InvariantCulture),
                structVolume.ToString(CultureInfo.InvariantCulture),
                errorMask.ToString(CultureInfo.InvariantCulture),
                errorMask2.ToString(CultureInfo.InvariantCulture)
            };
            statisticsTable.AddRow(tableName, values);

            return statisticsTable;
        }
    }
}
