/*
 * Converts a 4D boolean mask into an RTStructCollection holding one RTStruct. Evaluate first
 * upsamples the mask by 4 in X and Y with a one-voxel background border (UpsampleAndPad). It then
 * runs ITK BinaryContourImageFilter slice by slice on a worker thread, so that only boundary
 * voxels remain. GetPolygon traces each slice's boundary voxels into ordered point lists, flips
 * the winding of nested lists and turns indices into voxel-centre positions. The polygons go into
 * an RTStruct named SName with type ROIType, which is optionally decimated with Reduce.
 * processedImage is shared across all GetPolygon calls to mark voxels already placed in a contour,
 * so no voxel joins two contours.
 */
using System;
using System.Collections.Generic;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeMaskToStruct : Node
    {
        [System.ComponentModel.DisplayName("ROI Type")]
        [System.ComponentModel.Category("Structure")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the ROI Type.")]
        public ROIInterpretedType ROIType
        {
            get { return roiType; }
            set
            {
                roiType = value; Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("ROI Name")]
        [System.ComponentModel.Category("Structure")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the ROI Name.")]
        public string SName
        {
            get { return sName; }
            set { sName = value; Invalidate(); }
        }

        [System.ComponentModel.DisplayName("Decimate")]
        [System.ComponentModel.Category("Decimation")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Reduces the number of points used to represent the structure." +
            "<br><br><b>Note:</b> " +
            "<i>If this option is used the resulting structure will not produce exactly the same mask if rendered again.</i>")]
        public bool Reduce
        {
            get { return reduce; }
            set {
                reduce = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Max Iterations")]
        [System.ComponentModel.Category("Decimation")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the maximum number of iterations for polygon reduction.")]
        public int It
        {
            get { return it; }
            set {
                // Zero or negative iteration counts are ignored and leave the previous value.
                if (value > 0)
                {
                    it = value;
                    Invalidate();
                }
            }
        }
        
        /// <summary>
        /// Maximum iterations passed to RTStruct.Reduce when Reduce is enabled.
        /// </summary>
        private int it = 5;

        private ROIInterpretedType roiType;
        private string sName;
        private bool reduce;

        public NodeMaskToStruct()
        {
            Name = "Structure";
            Description = "Mask to Structure";
            NodeVersion = "0.1";
            ToolTip = "Converts a mask to an RT-Struct.";
            AddOutput<RTStructCollection>("Out");
            AddInput<Image4DBool>("Mask");

            sName = "New Structure";
            roiType = ROIInterpretedType.AVOIDANCE;

            References.Add($"\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            // increase the contrast of the voxel boundry through interpolation, then compute the contour
            Image4DBool mask = UpsampleAndPad(4.0, Inputs["Mask"].GetValue<Image4DBool>().Clone());
            // Same geometry as the upsampled mask and starts all false; contour voxels are written
            // into it slice by slice.
            Image4DBool binarySurfaceMask = mask.CloneEmpty();

            itk.simple.BinaryContourImageFilter contourFilter = new itk.simple.BinaryContourImageFilter();
            contourFilter.SetForegroundValue(1);
            contourFilter.SetBackgroundValue(0);
            // A single-slice, single-frame buffer with the mask's XY size, reused for every slice
            // sent to the contour filter.
            Image4DBool filterImage = Image4DBool.CreateEmpty("Temp", mask.SizeX, mask.SizeY, 1, 1, mask.VoxelSizeX, mask.VoxelSizeY, mask.VoxelSizeZ,
                mask.Position, mask.Orientation, mask.Metadata, mask.TimeOffset);
            for (int i = 0; i < filterImage.Count; i++)
                filterImage[i] = true;
            
            // run the filter and implement abort functionality, slice by slice
            SetMaxProgressSteps(mask.SizeZ);
            for (int i = 0; i < mask.SizeZ; i++)
            {
                // Slice i is taken as CountXY consecutive voxels starting at GetFirstIndexSlice(i)
                // and copied into the 2D buffer.
                int fromVoxel = mask.GetFirstIndexSlice(i);
                int toVoxel = fromVoxel + mask.CountXY;
                for (int j = fromVoxel; j < toVoxel; j++)
                    filterImage[j - fromVoxel] = mask[j];

                itk.simple.Image itkImage = filterImage.ToItkImage();

                bool aborted = false;
                // Every exception from Execute is swallowed; if Execute throws, itkImage still
                // holds the unfiltered slice.
                System.Threading.Thread resamplingThread = new System.Threading.Thread(() => {
                    try
                    {
                        itkImage = (itk.simple.Image)contourFilter.Execute(itkImage);
                    }
                    catch { /* for abort */ }
                });
                resamplingThread.Start();
                // Poll every 20 ms and pass an abort request to the filter once.
                while (resamplingThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                    if (Aborting && !aborted)
                    {
                        aborted = true;
                        contourFilter.Abort();
                    }
                }
                // break the loop if we aborted in the middle and set remaining outputs to null
                if (Aborting)
                    break;
                
                // put back together the slice data
                filterImage = Image4D.CopyVoxels(mask, itkImage);
                // copy slice back into image
                for (int j = fromVoxel; j < toVoxel; j++)
                    binarySurfaceMask[j] = filterImage[j - fromVoxel];
                
                // An abort here leaves the Out output unset, because the method ends before
                // SetValue.
                if (Aborting)
                    break;
                ProgressStep();
                if (Aborting)
                    return;
            }

            // Marks voxels already used in a traced contour; it must start empty and be the same
            // object for every slice.
            Image4DBool processedImage = binarySurfaceMask.CloneEmpty();

            // The RTStruct gets number 1, and each contour below is added with that same 1.
            RTStruct newRTStruct = new RTStruct(SName, 1, ROIType);

            // loop over each slice in the filtered image
            for (int slice = 0; slice < binarySurfaceMask.SizeZ; slice++)
            {
                // loop through each pixel in the slice and generate the boundry points
                List<RTStructPolygon> contours = GetPolygon(binarySurfaceMask, processedImage, slice);

                // convert list of contours to a list of polygon structures
                foreach(RTStructPolygon polygon in contours)
                    newRTStruct.AddContour(polygon, 1);

                if (Aborting)
                    return;
            }
            
            // Reached when no slice produced a trace longer than 3 points.
            if (newRTStruct.ContourSeqs.Count == 0)
                throw new Exception("Could not extract any polygons.");

            // Initialize runs after all contours are added, and again after Reduce changes them.
            newRTStruct.Initialize();
            
            // ***The output masks will not be EXACTLY the same as those used to compute the structure after this operation is performed.***
            if (reduce)
            {
                // Sorting puts the two smallest voxel sizes first; sizes 0.5, 0.5, 3 give
                // sqrt(0.25+0.25)*0.51 ≈ 0.361 as the distance handed to Reduce.
                List<double> voxelSorted = new List<double>() { mask.VoxelSizeX, mask.VoxelSizeY, mask.VoxelSizeZ };
                voxelSorted.Sort();

                double maxDist = Math.Sqrt((voxelSorted[0] * voxelSorted[0]) + (voxelSorted[1] * voxelSorted[1])) * 0.51;
                newRTStruct.Reduce(maxDist, it, 1.0);
                newRTStruct.Initialize();
            }

            RTStructCollection structdata = new RTStructCollection();
            structdata.RTStructs.Add(newRTStruct);

            Outputs["Out"].SetValue(structdata);
            SetAllOutputsReady();
        }

        // increases the number of samples by a factor (the BinaryContourImageFilter is very dependant on the way
        // the image is sampled) also pads the image with background for contours that were against the edge
        private Image4DBool UpsampleAndPad(double factor, Image4DBool image)
        {
            // pad the image with background if masked structure goes off the edge, a contour will not be computed if it goes off the edge
            itk.simple.ConstantPadImageFilter paddingFilter = new itk.simple.ConstantPadImageFilter();
            // One voxel of padding on each X and Y side and none in Z; SetConstant is not called,
            // so the filter's default constant 0 (background) fills the border and edge structures
            // get a closed contour.
            paddingFilter.SetPadLowerBound(new itk.simple.VectorUInt32(new uint[] { 1, 1, 0 }));
            paddingFilter.SetPadUpperBound(new itk.simple.VectorUInt32(new uint[] { 1, 1, 0 }));
            image = Image4D.CopyVoxels(image, paddingFilter.Execute(image.ToItkImage()));
            
            // The mask is turned into a float image of 1 and 0 for resampling, and turned back to
            // bool at the end.
            Image4DFloat sample = Image4DFloat.CloneEmpty(image);
            for (int i = 0; i < image.Count; i++)
                sample[i] = (float)((image[i]) ? 1 : 0);

            itk.simple.Image sampleImageITK = sample.ToItkImage();
            itk.simple.Image resultImageITK = new itk.simple.Image();

            // compute index and size
            double largestSide = image.VoxelSizeX * image.SizeX;
            double secondSide = image.VoxelSizeY * image.SizeY;
            // The new spacing is the old spacing divided by factor; a 2 mm voxel with factor 4
            // gives 0.5 mm.
            double newSamplingX = image.VoxelSizeX / factor;
            double newSamplingY = image.VoxelSizeY / factor;
            double zSamplingPixel = image.VoxelSizeZ;
            // lowerBound is the outer edge of the first voxel, and sampleCorner is the centre of
            // the first fine voxel inside it, so both grids cover the same extent; a position of
            // 10 with voxel size 2 gives edge 9 and first fine centre 9.25.
            double lowerBoundX = sample.Position[0] - sample.VoxelSizeX / 2;
            double lowerBoundY = sample.Position[1] - sample.VoxelSizeY / 2;
            LinearAlgebra.Vector3 sampleCorner = new LinearAlgebra.Vector3(lowerBoundX + newSamplingX / 2, lowerBoundY + newSamplingY / 2, sample.Position[2]);
            // add pixels to cover center of pixel, ceiling noninclusive
            uint xSamples = (uint)Math.Ceiling(largestSide / newSamplingX);
            // Samples per axis are extent divided by new spacing, rounded up; 102 voxels of 2 mm
            // at 0.5 mm give 408.
            uint ySamples = (uint)Math.Ceiling(secondSide / newSamplingY);
            uint zSamples = (uint)image.SizeZ;

            // create an empty image to resample to
            var initBuffer = new float[xSamples * ySamples * zSamples];
            // The zero buffer is pinned so its address stays fixed while ImportAsFloat reads from
            // it.
            var gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(initBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            itk.simple.Image reference = itk.simple.SimpleITK.ImportAsFloat(
                gcHandle.AddrOfPinnedObject(),
                new itk.simple.VectorUInt32(new uint[] { xSamples, ySamples, zSamples }),
                new itk.simple.VectorDouble(new double[] { newSamplingX, newSamplingY, zSamplingPixel }),
                new itk.simple.VectorDouble(sampleCorner.ToArray()),
                new itk.simple.VectorDouble(image.Orientation.ToArrayColumnMajor()));
            // The copy and MakeUnique give the reference image its own pixel data before Free
            // releases the pin; freeing first would leave the image pointing at memory the GC may
            // move.
            reference = new itk.simple.Image(reference);
            reference.MakeUnique(); // important, make a local copy so array is copied to the image class
            gcHandle.Free();

            itk.simple.ResampleImageFilter resampleFilter = new itk.simple.ResampleImageFilter();
            // Nearest neighbour keeps every fine voxel at exactly 0 or 1, copied from the coarse
            // voxel it falls in.
            resampleFilter.SetInterpolator(itk.simple.InterpolatorEnum.sitkNearestNeighbor);
            // The reference supplies the output size, spacing, origin and direction; its pixel
            // values are not used.
            resampleFilter.SetReferenceImage(reference);
            
            bool aborted = false;
            // On abort or any error the exception is swallowed, and resultImageITK stays the empty
            // Image created above.
            System.Threading.Thread resamplingThread = new System.Threading.Thread(() => {
                try
                {
                    resultImageITK = resampleFilter.Execute(sampleImageITK);
                }
                catch { /* for abort */ }
            });
            resamplingThread.Start();
            while (resamplingThread.IsAlive)
            {
                System.Threading.Thread.Sleep(20);
                if (Aborting && !aborted)
                {
                    aborted = true;
                    resampleFilter.Abort();
                }
            }

            // sample serves as the template when the resampled ITK data is copied back into an
            // Image4DFloat.
            Image4DFloat resultFloat = Image4D.CopyVoxels(sample, resultImageITK);

            Image4DBool voxelMask = Image4DBool.CloneEmpty(resultFloat);
            // Any value above 0 becomes foreground.
            for (int i = 0; i < voxelMask.Count; i++)
                voxelMask[i] = resultFloat[i] > 0;
            return voxelMask;
        }

        // compute the countours based on an image from the contour filter
        private List<RTStructPolygon> GetPolygon(Image4DBool image, Image4DBool processedImage, int slice)
        {
            //array to store the vertices of the polygon
            List<List<LinearAlgebra.Vector2>> coords = new List<List<LinearAlgebra.Vector2>>();
            int vert = 0;

            // The outer loop repeats while the previous scan found an unprocessed boundary voxel
            // to start from.
            bool done = true;
            while (done)
            {
                int vertX = -1;
                int vertY = -1;

                done = false;
                // Because of vertY < j, the scan keeps the set, unprocessed voxel with the largest
                // j and, among those, the smallest i; candidates (2,5), (1,7) and (4,7) pick
                // (1,7).
                for (int i = 0; i < image.SizeX; i++)
                    for (int j = 0; j < image.SizeY; j++)
                        if (image[i, j, slice] && vertY < j && !processedImage[i, j, slice])
                        {
                            done = true;
                            vertX = i;
                            vertY = j;
                        }

                vert += 10;

                if (done)
                {
                    List<LinearAlgebra.Vector2> points = new List<LinearAlgebra.Vector2>();
                    // follow the contour
                    while (!processedImage[vertX, vertY, slice])
                    {
                        points.Add(new LinearAlgebra.Vector2(vertX, vertY));
                        processedImage[vertX, vertY, slice] = true;
                        // Each branch checks bounds before indexing, so the walk never leaves the
                        // slice.
                        if (vertX < image.SizeX - 1 && image[vertX + 1, vertY, slice] && !processedImage[vertX + 1, vertY, slice])
                            vertX++;
                        else if (vertY > 0 && image[vertX, vertY - 1, slice] && !processedImage[vertX, vertY - 1, slice])
                            vertY--;
                        else if (vertX > 0 && image[vertX - 1, vertY, slice] && !processedImage[vertX - 1, vertY, slice])
                            vertX--;
                        else if (vertY < image.SizeY - 1 && image[vertX, vertY + 1, slice] && !processedImage[vertX, vertY + 1, slice])
                            vertY++;
                        else if (vertX < image.SizeX - 1 && vertY > 0 && image[vertX + 1, vertY - 1, slice] && !processedImage[vertX + 1, vertY - 1, slice])
                        { vertX++; vertY--; }
                        else if (vertX > 0 && vertY > 0 && image[vertX - 1, vertY - 1, slice] && !processedImage[vertX - 1, vertY - 1, slice])
                        { vertX--; vertY--; }
                        else if (vertX > 0 && vertY < image.SizeY - 1 && image[vertX - 1, vertY + 1, slice] && !processedImage[vertX - 1, vertY + 1, slice])
                        { vertX--; vertY++; }
                        else if (vertX < image.SizeX - 1 && vertY < image.SizeY - 1 && image[vertX + 1, vertY + 1, slice] && !processedImage[vertX + 1, vertY + 1, slice])
                        { vertX++; vertY++; }
                    }

                    // Traces of 3 or fewer points are dropped, but their voxels stay marked, so
                    // they are never chosen as a start again.
                    if (points.Count > 3)
                        coords.Add(points);
                }
            }

            // find inner contours and add to a separate list
            List<RTStructPolygon> structPolys = new List<RTStructPolygon>();
            // A polygon whose first point lies inside another polygon is reversed here; the
            // Contains check keeps a polygon nested in several others from being reversed more
            // than once.
            List<List<LinearAlgebra.Vector2>> holes = new List<List<LinearAlgebra.Vector2>>();
            foreach (List<LinearAlgebra.Vector2> poly1 in coords)
                foreach (List<LinearAlgebra.Vector2> poly2 in coords)
                    if (poly1 != poly2 && PnPoly(poly1, poly2[0]))
                        if (!holes.Contains(poly2))
                        {
                            poly2.Reverse(); // string polygons must be defined clockwise for all outer contours, everything else is a hole
                            holes.Add(poly2);
                        }
            
            // convert indicies to voxel values
            foreach (List<LinearAlgebra.Vector2> polygon in coords)
            {
                // string contours must be defined clockwise for all outer contours, everything else is a hole
                polygon.Reverse();

                List<LinearAlgebra.Vector3> points = new List<LinearAlgebra.Vector3>();
                foreach (LinearAlgebra.Vector2 idx in polygon)
                    points.Add(image.GetCenterOfVoxel(idx[0], idx[1], slice));
                RTStructPolygon structPoly = new RTStructPolygon(points, true);

                // remove redundant points
                structPoly.Optimize();

                // add polygon
                structPolys.Add(structPoly);
            }

            return structPolys;
        }

        /// <summary>
        /// Crossing-number test: a ray is cast in +x from test, and c flips for each edge that
        /// straddles test's y with its crossing to the right, so an odd count means inside. The
        /// straddle check guarantees the two y values differ, so the division is never by zero. For
        /// the square (0,0),(4,0),(4,4),(0,4) and test (2,1), only the edge at x=4 counts, so c is
        /// true.
        /// </summary>
        private bool PnPoly(List<LinearAlgebra.Vector2> verts, LinearAlgebra.Vector2 test)
        {
            // pnpoly point-in-polygon test
            bool c = false;

            int i, j = 0;
            for (i = 0, j = verts.Count - 1; i < verts.Count; j = i++)
            {
                if (((verts[i][1] > test[1]) != (verts[j][1] > test[1])) && (test[0] < (verts[j][0] - verts[i][0]) * (test[1] - verts[i][1]) / (verts[j][1] - verts[i][1]) + verts[i][0]))
                    c = !c;
            }

            return c;
        }
    }
}
