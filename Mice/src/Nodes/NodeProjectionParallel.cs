/*
 * Collapses a four-dimensional image (x, y, z, t) along one axis by reducing every line of values
 * along that axis to its minimum, maximum or mean, leaving one value per remaining position. IType
 * selects which of three image kinds the node accepts and emits, and changing it rebuilds the
 * ports through UpdateIO. The port names stay the same for every kind, so Evaluate can look them
 * up without caring which kind is active. Evaluate reads the input, runs the matching static
 * Projection overload for X, then Y, then Z, and only writes the outputs and marks them ready
 * after all three are done. Each Projection overload gets its result image from NodeExtractSlices
 * or NodeExtractFrames and fills it with Parallel.For, where every iteration writes only its own
 * cells.
 */
using System;
using System.ComponentModel;
using System.Numerics;
using System.Threading.Tasks;

using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Node that turns one input image into three projections, one along each spatial axis, with
    /// Evaluate doing all the work from the current IType and PT settings.
    /// </summary>
    class NodeProjectionParallel : Node
    {
        /// <summary>
        /// Selects how each line of values along the collapsed axis becomes one value; every
        /// Projection overload compares against this value for each output cell.
        /// </summary>
        public enum ProjectionType
        {
            /// <summary>
            /// Smallest value along the axis; for masks this is true only when every value is true.
            /// It is the first member, so a new node starts with this method.
            /// </summary>
            Min,
            /// <summary>
            /// Largest value along the axis; for masks this is true when any value is true, and the
            /// mask overload also uses this branch for any value other than Min.
            /// </summary>
            Max,
            /// <summary>
            /// Arithmetic mean along the axis, worked out in the wider type before it is stored;
            /// Evaluate rejects it for masks.
            /// </summary>
            Average
        }
        
        /// <summary>
        /// Picks the voxel type of the input and output ports, and through that which Projection
        /// overload Evaluate calls.
        /// </summary>
        protected internal enum ImageType
        {
            Mask, Image, Complex
        }
        
        /// <summary>
        /// Backing field for IType; it starts at Image, so the constructor's UpdateIO builds float
        /// ports.
        /// </summary>
        ImageType iType = ImageType.Image;
        /// <summary>
        /// Backing field for PT; it is not initialised, so it holds the default enum value, Min.
        /// </summary>
        ProjectionType pT;

        [DisplayName("Image Type")]
        [Category("Data")]
        [Browsable(true)]
        [Description("The type of image to visualize.")]
        public ImageType IType
        {
            // Returns the backing field only; the ports are rebuilt only through the setter.
            get
            {
                return iType;
            }
            set
            {
                // The field must be stored before UpdateIO runs, because UpdateIO reads iType to
                // decide which port types to create.
                iType = value;
                // Invalidate is called first, so the node is flagged for re-evaluation before its
                // ports are torn down and rebuilt.
                Invalidate();
                // Rebuilds the ports so their types match the new image kind. Without this,
                // Evaluate would ask the old ports for the new type.
                UpdateIO();
            }
        }

        [DisplayName("Projection Method")]
        [Category("Projection")]
        [Browsable(true)]
        [Description("Specifies the projection method, either average, maximum or minimum intensity projection.")]
        public ProjectionType PT
        {
            // Returns the stored method; Evaluate reads this through the property in the mask case
            // and through the field elsewhere, and both give the same value.
            get
            {
                return pT;
            }
            set
            {
                // Only the result depends on the method, not the ports, so unlike the IType setter
                // no port rebuild follows.
                pT = value;
                // Flags the node so the outputs are recomputed with the new method.
                Invalidate();
            }
        }

        /// <summary>
        /// Sets display metadata and creates the initial ports for the default Image kind, so the
        /// node has working ports before any property is changed.
        /// </summary>
        public NodeProjectionParallel()
        {
            Name = "Projection";
            NodeVersion = "0.1";
            ToolTip = "Orthogonally projects a slice stack into a single slice in the x, y and z-directions.";
            // Needed here because the field initialisers only set iType; without this call the
            // node would have no ports until IType was assigned.
            UpdateIO();
        }

        /// <summary>
        /// Clears every port and re-adds one input named Image and three outputs named X, Y and Z,
        /// all typed for the current iType.
        /// </summary>
        private void UpdateIO()
        {
            // Clearing first keeps ports of a previous image kind from staying next to the new
            // ones when IType changes.
            RemoveAllIO();
            // Each case adds the same four port names with a different voxel type. Evaluate
            // indexes Inputs and Outputs by these exact strings, so they must stay the same across
            // all three cases.
            switch (iType)
            {
                case ImageType.Mask:
                    AddInput<Image4DBool>("Image");
                    AddOutput<Image4DBool>("X");
                    AddOutput<Image4DBool>("Y");
                    AddOutput<Image4DBool>("Z");
                    break;
                case ImageType.Image:
                    AddInput<Image4DFloat>("Image");
                    AddOutput<Image4DFloat>("X");
                    AddOutput<Image4DFloat>("Y");
                    AddOutput<Image4DFloat>("Z");
                    break;
                case ImageType.Complex:
                    AddInput<Image4DComplex>("Image");
                    AddOutput<Image4DComplex>("X");
                    AddOutput<Image4DComplex>("Y");
                    AddOutput<Image4DComplex>("Z");
                    break;
            }
            // Field inputs are added after the image ports on every rebuild, because RemoveAllIO
            // at the top also removed them.
            AddFieldInputs();
        }

        /// <summary>
        /// Computes the X, Y and Z projections of the input for the current image kind and method,
        /// then publishes them. The T axis is never requested here.
        /// </summary>
        public override void Evaluate()
        {
            // Dispatches on the backing field, so the branch taken always matches the port types
            // UpdateIO last created.
            switch (iType)
            {
                case ImageType.Mask:
                    // Checked before the input is read or progress is set, so a mask in Average
                    // mode fails at once without touching any output.
                    if (PT == ProjectionType.Average)
                    {
                        throw new Exception("Average projection method not meaningful for masks.");
                    }
                    // GetValue is typed to match the Mask ports; the same pattern repeats for the
                    // other two kinds.
                    Image4DBool inputMask = Inputs["Image"].GetValue<Image4DBool>();
                    // Three steps, one per projected axis; each ProgressStep below advances by
                    // one, so the bar reaches its maximum after the Z projection.
                    SetMaxProgressSteps(3);
                    // Each call builds a new result image and only reads inputMask, so the three
                    // calls share the input without changing it.
                    Image4DBool outMaskX = Projection(inputMask, Image4D.ImageDimension.X, pT);
                    ProgressStep();
                    Image4DBool outMaskY = Projection(inputMask, Image4D.ImageDimension.Y, pT);
                    ProgressStep();
                    Image4DBool outMaskZ = Projection(inputMask, Image4D.ImageDimension.Z, pT);
                    ProgressStep();

                    // Outputs are written only after all three projections finish, so an exception
                    // in any one of them leaves every output unchanged.
                    Outputs["X"].SetValue(outMaskX);
                    Outputs["Y"].SetValue(outMaskY);
                    Outputs["Z"].SetValue(outMaskZ);
                    break;

                case ImageType.Image:
                    // Float path, taken for the default Image kind; it has the same steps as the
                    // mask path but has no restriction on the projection method.
                    Image4DFloat inputImage = Inputs["Image"].GetValue<Image4DFloat>();
                    // Progress is reset here for this branch, since only one case runs per
                    // evaluation.
                    SetMaxProgressSteps(3);
                    Image4DFloat outImageX = Projection(inputImage, Image4D.ImageDimension.X, pT);
                    ProgressStep();
                    Image4DFloat outImageY = Projection(inputImage, Image4D.ImageDimension.Y, pT);
                    ProgressStep();
                    Image4DFloat outImageZ = Projection(inputImage, Image4D.ImageDimension.Z, pT);
                    ProgressStep();

                    // Writes the three float projections to the ports of the same names that
                    // UpdateIO created for the Image kind.
                    Outputs["X"].SetValue(outImageX);
                    Outputs["Y"].SetValue(outImageY);
                    Outputs["Z"].SetValue(outImageZ);
                    break;

                // Complex path; Min and Max here choose the values with the smallest or largest
                // magnitude, as the complex overload shows.
                case ImageType.Complex:
                    Image4DComplex inputComplex = Inputs["Image"].GetValue<Image4DComplex>();
                    SetMaxProgressSteps(3);
                    Image4DComplex outComplexX = Projection(inputComplex, Image4D.ImageDimension.X, pT);
                    ProgressStep();
                    Image4DComplex outComplexY = Projection(inputComplex, Image4D.ImageDimension.Y, pT);
                    ProgressStep();
                    Image4DComplex outComplexZ = Projection(inputComplex, Image4D.ImageDimension.Z, pT);
                    ProgressStep();

                    Outputs["X"].SetValue(outComplexX);
                    Outputs["Y"].SetValue(outComplexY);
                    Outputs["Z"].SetValue(outComplexZ);
                    break;
            }
            // Runs after whichever branch completed, so outputs are marked ready only once all
            // three have been set.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Float projection along dim: for each remaining (a, b, c) position it scans every index
        /// of the collapsed axis and stores the min, max or mean at index 0 of that axis. Example
        /// along X with SizeX = 3 and values 2, 5, 8: minimum 2, maximum 8, sum 15, average 15 / 3
        /// = 5, and pT chooses which one goes to result[0, y, z, t].
        /// </summary>
        public static Image4DFloat Projection(Image4DFloat input, Image4D.ImageDimension dim, ProjectionType pT)
        {
            // Placeholder that each of the four named dimension cases replaces; for any other dim
            // value this empty image is what is returned.
            Image4DFloat result = new Image4DFloat();
            // Each case collapses a different axis and writes at index 0 of that axis. The result
            // image must therefore accept index 0 there and the input's full range on the other
            // three axes.
            switch (dim)
            {
                case Image4D.ImageDimension.X:
                    // The result image comes from the YZ plane of the input. The loop below
                    // overwrites every cell it addresses, so only the image's shape matters here,
                    // not its values.
                    result = NodeExtractSlices.GetSlice(input, Image4D.ImagePlane.YZ, 1, 1);
                    // Parallelises over y. Each iteration writes only result cells with its own y,
                    // and the min, max and average accumulators are declared inside, so no two
                    // iterations share a written variable.
                    Parallel.For(0, input.SizeY, (y, state) =>
                    {
                        for (int z = 0; z < input.SizeZ; z++)
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                // Starting at the extreme double values means the first element
                                // read always replaces them, so no separate first-element case is
                                // needed.
                                double minimum = double.MaxValue;
                                double maximum = double.MinValue;
                                // The sum is kept in double and cast to float only when stored, so
                                // rounding happens once at the end rather than at every addition.
                                double average = 0.0;
                                // Every x along the line is read once and updates all three
                                // statistics, so one pass serves whichever method pT asks for.
                                for (int x = 0; x < input.SizeX; x++)
                                {
                                    if (input[x, y, z, t] < minimum)
                                    { 
                                        minimum = input[x, y, z, t]; 
                                    }
                                    if (input[x, y, z, t] > maximum)
                                    { 
                                        maximum = input[x, y, z, t]; 
                                    }
                                    average += input[x, y, z, t];
                                }
                                // Divides the sum by the number of elements along the collapsed
                                // axis to get the mean.
                                average /= input.SizeX;
                                // pT is checked after the scan for every cell. Any value other
                                // than Average or Min falls to the final branch and stores the
                                // maximum.
                                if (pT == ProjectionType.Average)
                                {
                                    result[0, y, z, t] = (float)average;
                                }
                                else if (pT == ProjectionType.Min)
                                {
                                    result[0, y, z, t] = (float)minimum;
                                }
                                else
                                {
                                    result[0, y, z, t] = (float)maximum;
                                }
                            }
                        }
                    });
                    break;
                // Same as the X case with the roles swapped: parallel over x, scanning y, writing
                // at y index 0 of the XZ plane.
                case Image4D.ImageDimension.Y:
                    // The XZ plane gives the result image for the Y projection; cells are then
                    // written at result[x, 0, z, t].
                    result = NodeExtractSlices.GetSlice(input, Image4D.ImagePlane.XZ, 1, 1);
                    Parallel.For(0, input.SizeX, (x, state) =>
                    {
                        for (int z = 0; z < input.SizeZ; z++)
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                double minimum = double.MaxValue;
                                double maximum = double.MinValue;
                                double average = 0.0;
                                for (int y = 0; y < input.SizeY; y++)
                                {
                                    if (input[x, y, z, t] < minimum)
                                    {
                                        minimum = input[x, y, z, t];
                                    }
                                    if (input[x, y, z, t] > maximum)
                                    {
                                        maximum = input[x, y, z, t];
                                    }
                                    average += input[x, y, z, t];
                                }
                                average /= input.SizeY;
                                if (pT == ProjectionType.Average)
                                {
                                    result[x, 0, z, t] = (float)average;
                                }
                                else if (pT == ProjectionType.Min)
                                {
                                    result[x, 0, z, t] = (float)minimum;
                                }
                                else
                                {
                                    result[x, 0, z, t] = (float)maximum;
                                }
                            }
                        }
                    });
                    break;
                // Collapses z: parallel over x, with y and t as inner loops, writing result[x, y,
                // 0, t] into the image taken from the XY plane.
                case Image4D.ImageDimension.Z:
                    result = NodeExtractSlices.GetSlice(input, Image4D.ImagePlane.XY, 1, 1);
                    Parallel.For(0, input.SizeX, (x, state) =>
                    {
                        for (int y = 0; y < input.SizeY; y++)
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                double minimum = double.MaxValue;
                                double maximum = double.MinValue;
                                double average = 0.0;
                                for (int z = 0; z < input.SizeZ; z++)
                                {
                                    if (input[x, y, z, t] < minimum)
                                    {
                                        minimum = input[x, y, z, t];
                                    }
                                    if (input[x, y, z, t] > maximum)
                                    {
                                        maximum = input[x, y, z, t];
                                    }
                                    average += input[x, y, z, t];
                                }
                                average /= input.SizeZ;
                                if (pT == ProjectionType.Average)
                                {
                                    result[x, y, 0, t] = (float)average;
                                }
                                else if (pT == ProjectionType.Min)
                                {
                                    result[x, y, 0, t] = (float)minimum;
                                }
                                else
                                {
                                    result[x, y, 0, t] = (float)maximum;
                                }
                            }
                        }
                    });
                    break;
                // Collapses time, which Evaluate does not request but other callers of this public
                // method may. The result comes from NodeExtractFrames instead of a plane slice.
                case Image4D.ImageDimension.T:
                    // The cells are then written at t index 0, so this image must hold at least
                    // one frame and the input's full x, y and z ranges.
                    result = NodeExtractFrames.ExtractFrames(input, 1, 1);
                    // Parallel over x; the inner loops cover y and z, and the innermost loop runs
                    // over t for each spatial position.
                    Parallel.For(0, input.SizeX, (x, state) =>
                    {
                        for (int y = 0; y < input.SizeY; y++)
                        {
                            for (int z = 0; z < input.SizeZ; z++)
                            {
                                double minimum = double.MaxValue;
                                double maximum = double.MinValue;
                                double average = 0.0;
                                for (int t = 0; t < input.SizeT; t++)
                                {
                                    if (input[x, y, z, t] < minimum)
                                    {
                                        minimum = input[x, y, z, t];
                                    }
                                    if (input[x, y, z, t] > maximum)
                                    {
                                        maximum = input[x, y, z, t];
                                    }
                                    average += input[x, y, z, t];
                                }
                                // Averages over the number of frames, so each output voxel holds
                                // its mean over time.
                                average /= input.SizeT;
                                if (pT == ProjectionType.Average)
                                {
                                    result[x, y, z, 0] = (float)average;
                                }
                                else if (pT == ProjectionType.Min)
                                {
                                    result[x, y, z, 0] = (float)minimum;
                                }
                                else
                                {
                                    result[x, y, z, 0] = (float)maximum;
                                }
                            }
                        }
                    });
                    break;
            }
            // Returns the filled image from the matching case, or the empty placeholder for an
            // unmatched dimension.
            return result;
        }

        /// <summary>
        /// Boolean projection: Min is a logical AND along the axis and any other method is a
        /// logical OR. Example along X with values false, true, false: minimum becomes false at the
        /// first false and maximum becomes true at the true, so Min stores false and Max stores
        /// true.
        /// </summary>
        public static Image4DBool Projection(Image4DBool input, Image4D.ImageDimension dim, ProjectionType pT)
        {
            // Placeholder that each named dimension case replaces, as in the float overload.
            Image4DBool result = new Image4DBool();
            switch (dim)
            {
                case Image4D.ImageDimension.X:
                    result = NodeExtractSlices.GetSlice(input, Image4D.ImagePlane.YZ, 1, 1);
                    Parallel.For(0, input.SizeY, (y, state) =>
                    {
                        for (int z = 0; z < input.SizeZ; z++)
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                // Starting at true and only ever turning false makes minimum the
                                // AND of every value scanned; with no values scanned it stays
                                // true.
                                bool minimum = true;
                                // Starting at false and only ever turning true makes maximum the
                                // OR of every value scanned.
                                bool maximum = false;
                                for (int x = 0; x < input.SizeX; x++)
                                {
                                    // The non-short-circuit & still reads the voxel when minimum
                                    // is already false, but the assignment then does not run, so a
                                    // false value never changes back.
                                    if (minimum & !input[x, y, z, t])
                                    {
                                        minimum = false;
                                    }
                                    if (!maximum & input[x, y, z, t])
                                    {
                                        maximum = true;
                                    }
                                }
                                // There is no Average branch: Average or any other non-Min value
                                // stores the OR result. Evaluate throws before reaching here for
                                // Average masks.
                                if (pT == ProjectionType.Min)
                                {
                                    result[0, y, z, t] = minimum;
                                }
                                else
                                {
                                    result[0, y, z, t] = maximum;
                                }
                            }
                        }
                    });
                    break;
                // Y case of the mask projection: parallel over x, scanning y, writing at y index 0
                // of the XZ plane.
                case Image4D.ImageDimension.Y:
                    result = NodeExtractSlices.GetSlice(input, Image4D.ImagePlane.XZ, 1, 1);
                    Parallel.For(0, input.SizeX, (x, state) =>
                    {
                        for (int z = 0; z < input.SizeZ; z++)
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                bool minimum = true;
                                bool maximum = false;
                                for (int y = 0; y < input.SizeY; y++)
                                {
                                    if (minimum & !input[x, y, z, t])
                                    {
                                        minimum = false;
                                    }
                                    if (!maximum & input[x, y, z, t])
                                    {
                                        maximum = true;
                                    }
                                }
                                if (pT == ProjectionType.Min)
                                {
                                    result[x, 0, z, t] = minimum;
                                }
                                else
                                {
                                    result[x, 0, z, t] = maximum;
                                }
                            }
                        }
                    });
                    break;
                // Z case: parallel over x, scanning z for each (y, t), writing result[x, y, 0, t]
                // into the XY plane image.
                case Image4D.ImageDimension.Z:
                    result = NodeExtractSlices.GetSlice(input, Image4D.ImagePlane.XY, 1, 1);
                    Parallel.For(0, input.SizeX, (x, state) =>
                    {
                        for (int y = 0; y < input.SizeY; y++)
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                bool minimum = true;
                                bool maximum = false;
                                for (int z = 0; z < input.SizeZ; z++)
                                {
                                    if (minimum & !input[x, y, z, t])
                                    {
                                        minimum = false;
                                    }
                                    if (!maximum & input[x, y, z, t])
                                    {
                                        maximum = true;
                                    }
                                }
                                if (pT == ProjectionType.Min)
                                {
                                    result[x, y, 0, t] = minimum;
                                }
                                else
                                {
                                    result[x, y, 0, t] = maximum;
                                }
                            }
                        }
                    });
                    break;
                // Time case: parallel over x, scanning t for each (y, z), writing frame 0 of the
                // image from NodeExtractFrames.
                case Image4D.ImageDimension.T:
                    result = NodeExtractFrames.ExtractFrames(input, 1, 1);
                    Parallel.For(0, input.SizeX, (x, state) =>
                    {
                        for (int y = 0; y < input.SizeY; y++)
                        {
                            for (int z = 0; z < input.SizeZ; z++)
                            {
                                // The accumulators are reset for each spatial position, so a
                                // result from one voxel never carries over to the next.
                                bool minimum = true;
                                bool maximum = false;
                                for (int t = 0; t < input.SizeT; t++)
                                {
                                    if (minimum & !input[x, y, z, t])
                                    {
                                        minimum = false;
                                    }
                                    if (!maximum & input[x, y, z, t])
                                    {
                                        maximum = true;
                                    }
                                }
                                if (pT == ProjectionType.Min)
                                {
                                    result[x, y, z, 0] = minimum;
                                }
                                else
                                {
                                    result[x, y, z, 0] = maximum;
                                }
                            }
                        }
                    });
                    break;
            }
            // Returns the AND or OR projection, or the empty placeholder for an unmatched
            // dimension.
            return result;
        }

        /// <summary>
        /// Complex projection that ranks values by Magnitude for Min and Max and averages them as
        /// complex numbers. Example along X with 3+4i (magnitude 5), 1 (magnitude 1) and -6
        /// (magnitude 6): minimum 1, maximum -6, average (3+4i + 1 - 6) / 3 = (-2+4i) / 3.
        /// </summary>
        public static Image4DComplex Projection(Image4DComplex input, Image4D.ImageDimension dim, ProjectionType pT)
        {
            // Placeholder that each named dimension case replaces, as in the other overloads.
            Image4DComplex result = new Image4DComplex();
            switch (dim)
            {
                case Image4D.ImageDimension.X:
                    result = NodeExtractSlices.GetSlice(input, Image4D.ImagePlane.YZ, 1, 1);
                    Parallel.For(0, input.SizeY, (y, state) =>
                    {
                        for (int z = 0; z < input.SizeZ; z++)
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                // Seeding from the first element on the axis, not from an extreme
                                // value, keeps the stored result one of the actual complex values.
                                // It also means index 0 must exist on the collapsed axis.
                                Complex minimum = input[0, y, z, t];
                                Complex maximum = input[0, y, z, t];
                                // The sum starts at complex zero and adds each value's real and
                                // imaginary parts. Values with opposite phase can cancel, giving
                                // an average smaller in magnitude than any single input.
                                Complex average = 0;
                                for (int x = 0; x < input.SizeX; x++)
                                {
                                    // The strict comparison keeps the earliest value when several
                                    // share the smallest magnitude, so ties resolve to the lowest
                                    // index along the axis.
                                    if (input[x, y, z, t].Magnitude < minimum.Magnitude)
                                    {
                                        minimum = input[x, y, z, t];
                                    }
                                    // Likewise the earliest value with the largest magnitude is
                                    // kept, which can differ from the minimum only when magnitudes
                                    // differ.
                                    if (input[x, y, z, t].Magnitude > maximum.Magnitude)
                                    {
                                        maximum = input[x, y, z, t];
                                    }
                                    average += input[x, y, z, t];
                                }
                                // Complex division by the element count scales real and imaginary
                                // parts alike to give the mean.
                                average /= input.SizeX;
                                // Average stores the complex mean, Min the smallest-magnitude
                                // value, and any other method the largest-magnitude value.
                                if (pT == ProjectionType.Average)
                                {
                                    result[0, y, z, t] = average;
                                }
                                else if (pT == ProjectionType.Min)
                                {
                                    result[0, y, z, t] = minimum;
                                }
                                else
                                {
                                    result[0, y, z, t] = maximum;
                                }
                            }
                        }
                    });
                    break;
                // Y case: parallel over x, scanning y, seeded from input[x, 0, z, t] and writing
                // at y index 0 of the XZ plane.
                case Image4D.ImageDimension.Y:
                    result = NodeExtractSlices.GetSlice(input, Image4D.ImagePlane.XZ, 1, 1);
                    Parallel.For(0, input.SizeX, (x, state) =>
                    {
                        for (int z = 0; z < input.SizeZ; z++)
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                // The seed is taken at y index 0, the start of the line being
                                // scanned in this case.
                                Complex minimum = input[x, 0, z, t];
                                Complex maximum = input[x, 0, z, t];
                                Complex average = 0;
                                for (int y = 0; y < input.SizeY; y++)
                                {
                                    if (input[x, y, z, t].Magnitude < minimum.Magnitude)
                                    {
                                        minimum = input[x, y, z, t];
                                    }
                                    if (input[x, y, z, t].Magnitude > maximum.Magnitude)
                                    {
                                        maximum = input[x, y, z, t];
                                    }
                                    average += input[x, y, z, t];
                                }
                                average /= input.SizeY;
                                if (pT == ProjectionType.Average)
                                {
                                    result[x, 0, z, t] = average;
                                }
                                else if (pT == ProjectionType.Min)
                                {
                                    result[x, 0, z, t] = minimum;
                                }
                                else
                                {
                                    result[x, 0, z, t] = maximum;
                                }
                            }
                        }
                    });
                    break;
                // Z case: parallel over x, scanning z for each (y, t), writing into the XY plane
                // image at z index 0.
                case Image4D.ImageDimension.Z:
                    result = NodeExtractSlices.GetSlice(input, Image4D.ImagePlane.XY, 1, 1);
                    Parallel.For(0, input.SizeX, (x, state) =>
                    {
                        for (int y = 0; y < input.SizeY; y++)
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                // The seed is the z = 0 voxel of this line, so the first loop step
                                // compares it with itself and leaves it unchanged.
                                Complex minimum = input[x, y, 0, t];
                                Complex maximum = input[x, y, 0, t];
                                Complex average = 0;
                                for (int z = 0; z < input.SizeZ; z++)
                                {
                                    if (input[x, y, z, t].Magnitude < minimum.Magnitude)
                                    {
                                        minimum = input[x, y, z, t];
                                    }
                                    if (input[x, y, z, t].Magnitude > maximum.Magnitude)
                                    {
                                        maximum = input[x, y, z, t];
                                    }
                                    average += input[x, y, z, t];
                                }
                                average /= input.SizeZ;
                                if (pT == ProjectionType.Average)
                                {
                                    result[x, y, 0, t] = average;
                                }
                                else if (pT == ProjectionType.Min)
                                {
                                    result[x, y, 0, t] = minimum;
                                }
                                else
                                {
                                    result[x, y, 0, t] = maximum;
                                }
                            }
                        }
                    });
                    break;
                // Time case: parallel over x, scanning every frame for each (y, z), writing frame
                // 0 of the image from NodeExtractFrames.
                case Image4D.ImageDimension.T:
                    result = NodeExtractFrames.ExtractFrames(input, 1, 1);
                    Parallel.For(0, input.SizeX, (x, state) =>
                    {
                        for (int y = 0; y < input.SizeY; y++)
                        {
                            for (int z = 0; z < input.SizeZ; z++)
                            {
                                // Seeded from frame 0, so a series with one frame returns that
                                // frame's value for every method.
                                Complex minimum = input[x, y, z, 0];
                                Complex maximum = input[x, y, z, 0];
                                Complex average = 0;
                                for (int t = 0; t < input.SizeT; t++)
                                {
                                    if (input[x, y, z, t].Magnitude < minimum.Magnitude)
                                    {
                                        minimum = input[x, y, z, t];
                                    }
                                    if (input[x, y, z, t].Magnitude > maximum.Magnitude)
                                    {
                                        maximum = input[x, y, z, t];
                                    }
                                    average += input[x, y, z, t];
                                }
                                // Divides the complex sum by the frame count to give the mean over
                                // time for this voxel.
                                average /= input.SizeT;
                                if (pT == ProjectionType.Average)
                                {
                                    result[x, y, z, 0] = average;
                                }
                                else if (pT == ProjectionType.Min)
                                {
                                    result[x, y, z, 0] = minimum;
                                }
                                else
                                {
                                    result[x, y, z, 0] = maximum;
                                }
                            }
                        }
                    });
                    break;
            }
            // Returns the filled complex projection, or the empty placeholder for an unmatched
            // dimension.
            return result;
        }
    }
    
}
