// Stand-in for Kitware.VTK's image filters vtkImageAccumulate, vtkImageMapToColors, vtkImageAppendComponents and vtkImageDataStreamer.
using System;
using System.Linq;

namespace Kitware.VTK
{
    /// <summary>
    /// Histogram: component c of each voxel falls in bin floor((v - origin[c]) / spacing[c]) along axis c;
    /// voxels outside the component extent are not counted. The counts are int scalars.
    /// </summary>
    public class vtkImageAccumulate : vtkImageAlgorithm
    {
        int[] extent = { 0, 255, 0, 0, 0, 0 };
        double[] origin = { 0, 0, 0 }, spacing = { 1, 1, 1 };
        public static vtkImageAccumulate New() { return new vtkImageAccumulate(); }
        public void SetComponentExtent(int x0, int x1, int y0, int y1, int z0, int z1) { extent = new[] { x0, x1, y0, y1, z0, z1 }; }
        public void SetComponentOrigin(double x, double y, double z) { origin = new[] { x, y, z }; }
        public void SetComponentSpacing(double x, double y, double z) { spacing = new[] { x, y, z }; }

        protected override void Execute()
        {
            vtkImageData input = (vtkImageData)Input(), im = new vtkImageData();
            im.SetExtent(extent[0], extent[1], extent[2], extent[3], extent[4], extent[5]);
            im.SetOrigin(origin[0], origin[1], origin[2]);
            im.SetSpacing(spacing[0], spacing[1], spacing[2]);
            im.AllocateScalars(6, 1);
            int nc = Math.Min(3, input.Components);
            int[] bin = new int[3];
            for (long v = 0, n = input.GetNumberOfPoints(); v < n; v++)
            {
                bool counted = true;
                for (int c = 0; c < 3; c++)
                {
                    double b = c < nc ? Math.Floor((input[v * input.Components + c] - origin[c]) / spacing[c]) : extent[2 * c];
                    counted &= b >= extent[2 * c] && b <= extent[2 * c + 1];
                    bin[c] = counted ? (int)b : 0;
                }
                if (counted) im.SetScalarComponentFromDouble(bin[0], bin[1], bin[2], 0, im.GetScalarComponentAsDouble(bin[0], bin[1], bin[2], 0) + 1);
            }
            output = im;
        }
    }

    /// <summary>Maps component 0 through the lookup table to unsigned char RGBA (default), RGB or luminance.</summary>
    public class vtkImageMapToColors : vtkImageAlgorithm
    {
        vtkScalarsToColors table;
        int format = 4;
        public static vtkImageMapToColors New() { return new vtkImageMapToColors(); }
        public void SetLookupTable(vtkScalarsToColors t) { table = t; }
        public void SetOutputFormatToLuminance() { format = 1; }
        public void SetOutputFormatToRGB() { format = 3; }

        protected override void Execute()
        {
            vtkImageData input = Input() as vtkImageData, im = new vtkImageData();
            output = im;
            if (input == null) return;
            im.CopyStructure(input);
            im.AllocateScalars(3, format);
            if (table == null) { vtkLookupTable lut = new vtkLookupTable(); lut.Build(); table = lut; }
            for (long v = 0, n = input.GetNumberOfPoints(); v < n; v++)
            {
                double[] c = table.MapValue(input[v * input.Components]);
                if (format == 1) im[v] = Byte(0.30 * c[0] + 0.59 * c[1] + 0.11 * c[2]);
                else for (int k = 0; k < format; k++) im[v * format + k] = Byte(c[k]);
            }
        }

        static double Byte(double c) { return Math.Round(Math.Max(0, Math.Min(1, c)) * 255); }
    }

    /// <summary>Concatenates the components of all inputs, in connection order, in the first input's scalar type.</summary>
    public class vtkImageAppendComponents : vtkImageAlgorithm
    {
        public static vtkImageAppendComponents New() { return new vtkImageAppendComponents(); }

        protected override void Execute()
        {
            vtkImageData[] inputs = Inputs().OfType<vtkImageData>().Where(i => i.GetNumberOfPoints() > 0).ToArray();
            vtkImageData im = new vtkImageData();
            output = im;
            if (inputs.Length == 0) return;
            im.CopyStructure(inputs[0]);
            int total = inputs.Sum(i => i.Components);
            im.AllocateScalars(inputs[0].ScalarType, total);
            for (long v = 0, n = im.GetNumberOfPoints(); v < n; v++)
            {
                int k = 0;
                foreach (vtkImageData i in inputs)
                    for (int c = 0; c < i.Components; c++) im[v * total + k++] = i[v * i.Components + c];
            }
        }
    }

    /// <summary>Passes its input through whole (the streaming pieces make no difference to the result).</summary>
    public class vtkImageDataStreamer : vtkImageAlgorithm
    {
        public static vtkImageDataStreamer New() { return new vtkImageDataStreamer(); }
        protected override void Execute() { output = Input() as vtkImageData ?? new vtkImageData(); }
    }
}
