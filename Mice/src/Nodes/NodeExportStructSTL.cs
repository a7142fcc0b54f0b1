using Kitware.VTK;
using Mice;
using Mice.Types;
using Mice.Utility.StringUtils;
using System.ComponentModel;
using System.IO;

namespace Mice.Nodes
{
	internal class NodeExportStructSTL : AbstractNodeExport
	{
		string label;

		[DisplayName("File Prefix")]
		[Category("Export")]
		[Browsable(true)]
		[Description("String which is added to the beginning of the filename. The last part of the filename is taken from the specific structure name.")]
		public string Label
		{
			get
			{
				return label;
			}
			set
			{
				label = value;
				Invalidate();
			}
		}

		public NodeExportStructSTL()
        {
			Name = "STL";
			NodeVersion = "0.1";
			ToolTip = "Converts a RTSTRUCT to a mesh and exports it as an STL-file.";

			AddInputMulti<RTStructCollection>("Structures");

			// The default prefix is "Struct", so file names read "Struct <ROI name>.stl".
			label = "Struct";
		}

        public override void Evaluate()
		{
			System.Collections.Generic.List<RTStructCollection> structs = Inputs["Structures"].GetValues<RTStructCollection>();
			Directory.CreateDirectory(OutPath);

			// Progress counts collections, not individual structures.
			SetMaxProgressSteps(structs.Count);

            foreach (RTStructCollection rtStructCol in structs)
			{
                foreach (RTStruct rtStruct in rtStructCol.RTStructs)
                {
                    string fileName = Path.Combine(OutPath, IOStringHelper.MakeValidFileName(Label + " " + rtStruct.ROIName + ".stl"));
                    int c = 1;

                    // Existing files are not overwritten. The counter starts at 2, so the names
                    // run "name(2).stl", "name(3).stl" and so on.
                    while (File.Exists(fileName))
                    {
                        c++;
                        fileName = Path.Combine(OutPath, IOStringHelper.MakeValidFileName(Label + " " + rtStruct.ROIName + "(" + c.ToString() + ")" + ".stl"));
                    }
                    WriteStruct(fileName, rtStruct);
                }

                ProgressStep();
            }
		}

		/// <summary>
		/// Builds two point sets from the contours. One uses the slice index as z, on the unit
		/// grid the surface filter needs, and one uses the real z. The mesh is then shifted back to
		/// the real z centre.
		/// </summary>
		private void WriteStruct(string fileName, RTStruct rtStruct)
		{
            vtkPoints points = vtkPoints.New();
            vtkPoints points2 = vtkPoints.New();

            vtkCellArray cellArray1 = vtkCellArray.New();
            vtkCellArray cellArray2 = vtkCellArray.New();

            int n = 0;
            double currentZ = 0;
            double lastZ = 0;
            int i = -1;
            
            foreach(RTStructContourSeq seq in rtStruct.ContourSeqs.Values)
            {
                foreach (RTStructPolygon polygon in seq.Polygons)
                {
                    // A polygon on a new slice starts the next layer; polygons on one slice share
                    // its layer. The first slice has no previous one, so its lastZ is its own z.
                    if (i < 0 || polygon.Vertecies[0][2] != currentZ)
                    {
                        lastZ = i < 0 ? polygon.Vertecies[0][2] : currentZ;
                        i++;
                    }
                    cellArray1.InsertNextCell(polygon.Vertecies.Count);
                    cellArray2.InsertNextCell(polygon.Vertecies.Count);
                    for (int j = 0; j < polygon.Vertecies.Count; j++)
                    {
                        // z is the running slice index i, counted across all contour
                        // sequences of the structure.
                        points.InsertNextPoint(polygon.Vertecies[j][0], polygon.Vertecies[j][1], i);
                        points2.InsertNextPoint(polygon.Vertecies[j][0], polygon.Vertecies[j][1], polygon.Vertecies[j][2]);
                        cellArray1.InsertCellPoint(n);
                        cellArray2.InsertCellPoint(n);
                        n++;
                    }

                    // currentZ holds the last slice's z, and lastZ the previous slice's. Their
                    // difference sets the slice spacing.
                    currentZ = polygon.Vertecies[0][2];
                }
            }

            vtkPolyData cont = vtkPolyData.New();
            cont.SetPoints(points);
            cont.SetPolys(cellArray1);

            vtkPolyData cont2 = vtkPolyData.New();
            cont2.SetPoints(points2);
            cont2.SetPolys(cellArray2);

            vtkPolyDataMapper cont2Mapper = vtkPolyDataMapper.New();
            cont2Mapper.SetInputData(cont2);

            vtkVoxelContoursToSurfaceFilter filter = vtkVoxelContoursToSurfaceFilter.New();
            filter.SetInputData(cont);
            // The slice spacing comes only from the last two slices, which assumes that every
            // slice is equally spaced. With a single slice the step is 0 and the mesh is flat.
            var step = currentZ - lastZ;
            filter.SetSpacing(1.0, 1.0, step);
            filter.Update();

            var XYZCenterFilter = filter.GetOutput().GetCenter();
            var XYZCenterContour = cont2.GetCenter();

            vtkTransformPolyDataFilter transformFilter = vtkTransformPolyDataFilter.New();
            vtkTransform transform = vtkTransform.New();
            // The mesh is translated in z only, aligning its centre with that of the
            // real-coordinate contours.
            transform.Translate(0.0, 0.0, XYZCenterContour[2] - XYZCenterFilter[2]);
            transformFilter.SetInputConnection(filter.GetOutputPort());
            transformFilter.SetTransform(transform);

            vtkPolyDataNormals normal = vtkPolyDataNormals.New();
            normal.SetInputConnection(transformFilter.GetOutputPort());
            normal.AutoOrientNormalsOn();

            vtkPolyDataMapper cont3Mapper = vtkPolyDataMapper.New();
            cont3Mapper.SetInputConnection(transformFilter.GetOutputPort());
            cont3Mapper.ScalarVisibilityOff();

            vtkSTLWriter writer = vtkSTLWriter.New();
            writer.SetFileName(fileName);
            // The writer takes the translated mesh directly, so the normals filter and mappers do
            // not affect the STL output.
            writer.SetInputConnection(transformFilter.GetOutputPort());
            writer.Write();
        }
    }


}
