/*
 * Loads a NIfTI file through VTK into an Image4DFloat and derives its origin, voxel size and
 * orientation from the header. ReadImage copies the voxels with the second and third axes
 * reversed. GetOrientation takes the rotation from the qform when its code is set, otherwise from
 * the sform.
 */
using Extreme.Mathematics;
using Extreme.Mathematics.Curves;
using Kitware.VTK;
using Mice.LinearAlgebra;
using Mice.Types;
using System;

namespace Mice.Utility.IO.Nifti
{
    internal static class NiftiProcessor
    {
        public static Image4DFloat ReadImage(string filename)
        {
            //Load the file using VTK
            vtkNIFTIImageReader reader = vtkNIFTIImageReader.New();

            // Time points are read as scalar components, so the component count becomes the
            // image's frame count below.
            reader.TimeAsVectorOn();
            reader.SetFileName(filename);
            reader.Update();
            vtkImageData vtkim = reader.GetOutput();

            // This call comes after Update because the header and spacing it reads depend on it.
            GetOrientation(reader, out Matrix3 orientation, out Vector3 origin, out Vector3 voxelSize);

            int[] dims = vtkim.GetDimensions();
            int components = vtkim.GetNumberOfScalarComponents();

            Image4DFloat image = Image4DFloat.CreateEmpty("Nifti", dims[0], dims[1], dims[2], components, voxelSize[0], voxelSize[1], voxelSize[2], origin, orientation);

            for (int x = 0; x < image.SizeX; x++)
            {
                for (int y = 0; y < image.SizeY; y++)
                {
                    for (int z = 0; z < image.SizeZ; z++)
                    {
                        for (int t = 0; t < image.SizeT; t++)
                        {
                            //Set the data
                            image[x, image.SizeY - 1 - y, image.SizeZ - 1 - z, t] = vtkim.GetScalarComponentAsFloat(x, y, z, t);
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// With neither form code above zero, the orientation stays the identity.
        /// </summary>
        private static void GetOrientation(vtkNIFTIImageReader reader, out Matrix3 orientation, out Vector3 position, out Vector3 voxelSize)
        {
            vtkNIFTIImageHeader header = reader.GetNIFTIHeader();

            //Get the origo
            orientation = Matrix3.Identity;

            // The origin always comes from the qform offsets, whichever form sets the orientation.
            position = new Vector3(header.GetQOffsetX(), header.GetQOffsetY(), header.GetQOffsetZ());

            // Spacing comes from the reader's output rather than from the header.
            voxelSize = new Vector3(reader.GetOutput().GetSpacing());

            //Get the orientation
            if (header.GetQFormCode() > 0)
            {
                //qform defines the orientation
                double quaternB = header.GetQuaternB();
                double quaternC = header.GetQuaternC();
                double quaternD = header.GetQuaternD();

                // Only three quaternion parts are stored, so the first is recovered from the
                // unit-length rule. When b, c and d are all 0, a is 1 and the matrix below is the
                // identity.
                double quaternA = Math.Sqrt(1.0 - (quaternB * quaternB) - (quaternC * quaternC) - (quaternD * quaternD));

                double ar = quaternA * quaternA + quaternB * quaternB - quaternC * quaternC - quaternD * quaternD,
                       br = 2 * quaternB * quaternC - 2 * quaternA * quaternD,
                       cr = 2 * quaternB * quaternD + 2 * quaternA * quaternC;

                double ag = 2 * quaternB * quaternC + 2 * quaternA * quaternD,
                       bg = quaternA * quaternA + quaternC * quaternC - quaternB * quaternB - quaternD * quaternD,
                       cg = 2 * quaternC * quaternD - 2 * quaternA * quaternB;

                double ab = 2 * quaternB * quaternD - 2 * quaternA * quaternC,
                       bb = 2 * quaternC * quaternD + 2 * quaternA * quaternB,
                       cb = quaternA * quaternA + quaternD * quaternD - quaternC * quaternC - quaternB * quaternB;

                // The terms are placed row by row, as the sform rows are below; keep it in step
                // with how Matrix3 is used.
                orientation = new Matrix3(ar, br, cr, ag, bg, cg, ab, bb, cb);
            }
            else if (header.GetSFormCode() > 0)
            {
                //sform defines the orientation
                double[] srow_x = header.GetSRowX();
                // Only the first three entries of each row are used; the fourth, the translation,
                // is not read, so the origin stays the qform offset.
                double[] srow_y = header.GetSRowY();
                double[] srow_z = header.GetSRowZ();

                // Dividing each column by its spacing value removes the scaling; e.g. a row of 2, 0,
                // 0 with spacing 2 along the first axis becomes 1, 0, 0.
                for(int i = 0; i < 3; i++)
                {
                    srow_x[i] /= voxelSize[i];
                    srow_y[i] /= voxelSize[i];
                    srow_z[i] /= voxelSize[i];
                }



                orientation = new Matrix3(srow_x[0], srow_x[1], srow_x[2],
                                          srow_y[0], srow_y[1], srow_y[2],
                                          srow_z[0], srow_z[1], srow_z[2]);
            }
        }
    }
}
