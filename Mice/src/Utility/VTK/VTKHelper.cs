using System;
using System.Runtime.InteropServices;
using Kitware.VTK;

namespace Mice.Utility.VTK
{
    static class VTKHelper
    {
        /// <summary>
        /// Deep copy of an unsigned-char image (a ROI mask): same extent, origin and spacing, and
        /// its own copy of the voxels, so changing the clone leaves the source as it was.
        /// </summary>
        public static vtkImageData CloneByteImage(vtkImageData source)
        {
            vtkImageData clone = vtkImageData.New();
            clone.CopyStructure(source);
            int components = source.GetNumberOfScalarComponents();
            // Scalar type 3 is VTK_UNSIGNED_CHAR.
            clone.AllocateScalars(3, components);

            int[] dims = source.GetDimensions();
            byte[] voxels = new byte[dims[0] * dims[1] * dims[2] * components];
            Marshal.Copy(source.GetScalarPointer(), voxels, 0, voxels.Length);
            Marshal.Copy(voxels, 0, clone.GetScalarPointer(), voxels.Length);
            return clone;
        }
    }
}
