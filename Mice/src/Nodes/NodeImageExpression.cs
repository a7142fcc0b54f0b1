/*
 * Evaluates a user-written arithmetic expression voxel by voxel over one or more float images,
 * with optional number and bit inputs, and outputs a float image with the same voxel count. The
 * three input counts drive UpdateInputs, which names the inputs with single letters so the
 * expression can use them as variables. Evaluate gathers the input values by type and declares
 * every variable in a Flee expression context. It sets the constant image properties once,
 * compiles once, then loads each voxel's values and coordinates before evaluating. Infinite and
 * undefined results are replaced by InfNum and UnNum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Flee.PublicTypes;
using Mice.Types;

// The Mice.Nodes namespace contains all nodes and their dependencies.
namespace Mice.Nodes
{
    /// <summary>
    /// The node <c>NodeExpression</c> calculates a expression.
    /// </summary>
    internal class NodeImageExpression : Node
    {
        /// <summary>
        /// Value indicating wether the expression should be shown.
        /// </summary>
        [DisplayName("Show Expression")]
        [Category("Display")]
        [Browsable(true)]
        [Description("If checked, the expression will be displayed beneath the node name in the process window.")]
        public bool SC
        {
            get { return sc; }
            // ShowCondition already redraws; the description switches between the expression and
            // an empty string.
            set
            {
                sc = value;
                ShowCondition();
                Redraw();
            }
        }

        /// <summary>
        /// The expression to calculate the mask from.
        /// </summary>
        [DisplayName("Expression")]
        [Category("Expression")]
        [Browsable(true)]
        [Description("The expression which should be calculated.")]
        public string Expression
        {
            get { return expression; }
            set
            {
                // The value is trimmed before it is stored. The Description set here is then
                // replaced by ShowCondition, which leaves it empty unless SC is on.
                expression = value.Trim();
                Description = expression;
                ShowCondition();
                Invalidate();
            }
        }

        /// <summary>
        /// The number of images.
        /// </summary>
        [DisplayName("Images")]
        [Category("Inputs")]
        [Browsable(true)]
        [Description("The number of input images.")]
        public int NumImages
        {
            get { return numImages; }
            set
            {
                if (value > 0)
                {
                    // The three counts together are capped at 25, the number of letters
                    // UpdateInputs can use after skipping 'e'. For example, with NumNum 10 and
                    // NumBits 10, a request of 8 gives 28, so it is cut to 25 - 20 = 5.
                    if (value + NumNum + NumBits >= 26)
                    {
                        value = 25 - (NumNum + NumBits);
                    }
                    numImages = value;
                    UpdateInputs();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The number of number inputs.
        /// </summary>
        [DisplayName("Numbers")]
        [Category("Inputs")]
        [Browsable(true)]
        [Description("The number of input numbers.")]
        public int NumNum
        {
            get { return numNum; }
            set
            {
                // Zero is allowed here because numbers are optional; the same cap of 25 inputs
                // applies.
                if (value >= 0)
                {
                    if (value + NumImages + NumBits >= 26)
                    {
                        value = 25 - (NumImages + NumBits);
                    }
                    numNum = value;
                    UpdateInputs();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The number of bit inputs.
        /// </summary>
        [DisplayName("Bits")]
        [Category("Inputs")]
        [Browsable(true)]
        [Description("The number of input bits.")]
        public int NumBits
        {
            get { return numBits; }
            set
            {
                // Follows the same rule as NumNum: zero is allowed and the total is capped at 25.
                if (value >= 0)
                {
                    if (value + NumImages + NumNum >= 26)
                    {
                        value = 25 - (NumImages + NumNum);
                    }
                    numBits = value;
                    UpdateInputs();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Number to replace Infinity with.
        /// </summary>
        [DisplayName("Set Infinity To")]
        [Category("Result")]
        [Browsable(true)]
        [Description("What value should Infity be set to.")]
        public float InfNum
        {
            get { return infNum; }
            set
            {
                // Evaluate applies this to any result that is positive or negative infinity after
                // conversion to float.
                infNum = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Number to replace undefined values with.
        /// </summary>
        [DisplayName("Set Undefined Numbers To")]
        [Category("Result")]
        [Browsable(true)]
        [Description("What value should Undifined numbers be set to.")]
        public float UnNum
        {
            get { return unNum; }
            set
            {
                // Evaluate applies this to NaN results, for example log(a) for a negative voxel
                // value.
                unNum = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The name of the result iamge.
        /// </summary>
        [DisplayName("Resulting Image Name")]
        [Category("Result")]
        [Browsable(true)]
        [Description("The name of the resulting image.")]
        public string NewName
        {
            get { return newName; }
            set
            {
                // Blank names fall back to "Result"; Evaluate gives the trimmed name to the output
                // image through CloneEmpty.
                if(value.Trim().Length == 0)
                {
                    value = "Result";
                }
                newName = value.Trim();
                Invalidate();
            }
        }

        /// <summary>
        /// The name of the node.
        /// </summary>
        [DisplayName("Node Name")]
        [Category("Display")]
        [Browsable(true)]
        [Description("The display name of the node in the process window.")]
        public string NodeName
        {
            get { return nodeName; }
            set
            {
                // Blank names fall back to "Expression"; the name is also copied to the node's
                // Name shown in the process window.
                if (value.Trim().Length == 0)
                {
                    value = "Expression";
                }
                nodeName = value.Trim();
                Name = NodeName;
                Redraw();
            }
        }

        // Initializations.
        private bool sc = false;
        private string expression;
        private int numImages = 0;
        private int numNum = 0;
        private int numBits = 0;

        private float infNum;
        private float unNum;
        private string newName = "Result";
        private string nodeName = "Expression";

        /// <summary>
        /// Creates a new instance of the <c>NodeExpression</c> class.
        /// </summary>
        public NodeImageExpression()
        {
            Name = "Expression";
            NodeVersion = "0.1";
            ToolTip = "Create a custom expression.<br><br>" +
            "<b>Special Variables:</b><br><br>" +
            "<b>e:</b> The natural logarithmic base.<br>" +
            "<b>pi:</b> The ratio of the circumference of a circle to its diameter.<br>" +
            "<b>vpx, vpy, vpz:</b> The x, y, and z coordinate of the current voxel.<br>" +
            "<b>vix, viy, viz:</b> The x, y, and z index of the current voxel.<br>" +
            "<b>vsx, vsy, vsz:</b> The x, y, and z size of one voxel.<br>" +
            "<b>vcx, vcy, vcz:</b> The x, y, and z voxel count of the image.<br>" +
            "<b>ipx, ipy, ipz:</b> The x, y, and z position of the image.<br><br>" +
            "<b>Some Functions:</b><br><br>" +
            "abs(x), acos(x), asin(x), atan(x), atan2(x,\u2002y), ceiling(x), cos(x), cosh(x), floor(x), log(x), log(x,\u2002b), log10(x), max(x,\u2002y), min(x,\u2002y),  rand(x), rande(x), randg(o, s), randn(m, sd), round(x), sign(x), sin(x), sinh(x), sqrt(x), tan(x), tanh(x), truncate(x)";
            FillColor = Color.FromArgb(62, 55, 74);
            AddOutput<Image4DFloat>("Result");
            // Set through the property so that UpdateInputs builds the single image input "a".
            NumImages = 1;
            AllowParameterInputs = false;
            // Assigned to the field, bypassing the setter, so the default expression uses the "a"
            // input without changing Description or invalidating the node.
            expression = "a^2";
        }

        /// <summary>
        /// Shows or hides the conditions in the node description.
        /// </summary>
        private void ShowCondition()
        {
            // Decides the final Description: the expression when SC is on, otherwise an empty
            // string.
            if (sc)
            {
                Description = Expression;
            }
            else
            {
                Description = "";
            }
            Redraw();
        }

        /// <summary>
        /// Updates the inputs.
        /// </summary>
        private void UpdateInputs()
        {
            RemoveInputs();
            // Letters start at 'a' (97) and run on across images, then numbers, then bits. Right
            // after 'd' (100) is used, current jumps so the next letter is 'f', leaving 'e' free
            // for the natural logarithmic base. For example, two images and three numbers give
            // images a and b and numbers c, d and f.
            int current = 97;
            for (int i = 0; i < numImages; i++)
            {
                this.AddInput<Image4DFloat>(((char)(current)).ToString() ?? "");
                if (current == 100)
                {
                    current = 101;
                }
                current++;
            }
            for (int i = 0; i < numNum; i++)
            {
                this.AddInput<double>(((char)(current)).ToString() ?? "");
                if (current == 100)
                {
                    current = 101;
                }
                current++;
            }
            for (int i = 0; i < numBits; i++)
            {
                this.AddInput<bool>(((char)(current)).ToString() ?? "");
                if (current == 100)
                {
                    current = 101;
                }
                current++;
            }
        }

        /// <summary>
        /// Evaluates the inputs.
        /// </summary>
        public override void Evaluate()
        {
            List<Image4DFloat> inImages = new List<Image4DFloat>();
            Dictionary<string, Image4DFloat> allImages = new Dictionary<string, Image4DFloat>();
            Dictionary<string, double> allNums = new Dictionary<string, double>();
            Dictionary<string, bool> allBits = new Dictionary<string, bool>();
            List<string> specialsUsed = new List<string>();

            // Specials are found by plain substring search, so only those mentioned in the
            // expression text are declared and computed; a name that appears inside a longer word
            // still counts.
            foreach (string special in new List<string> { "vpx", "vpy", "vpz", "vix", "viy", "viz", "vsx", "vsy", "vsz", "vcx", "vcy", "vcz", "ipx", "ipy", "ipz" })
            {
                if (Expression.Contains(special))
                {
                    specialsUsed.Add(special);
                }
            }
            // Inputs are sorted by value type and keyed by their letter title, which becomes the
            // variable name in the expression.
            foreach (var input in Inputs.Values)
            {
                if (input.ValueType == typeof(Image4DFloat))
                {
                    allImages.Add(input.Title, input.GetValue<Image4DFloat>());
                    inImages.Add(input.GetValue<Image4DFloat>());
                }
                else if (input.ValueType == typeof(double))
                {
                    allNums.Add(input.Title, input.GetValue<double>());
                }
                else if (input.ValueType == typeof(bool))
                {
                    allBits.Add(input.Title, input.GetValue<bool>());
                }
            }

            // This needs at least one image input, which the positive NumImages provides. All
            // images must have the same voxel count because they are read with one flat index i.
            int count = inImages[0].Count;
            foreach (var img in inImages)
            {
                if (img.Count != count)
                {
                    throw new Exception("All images must have same voxel count.");
                }
            }

            // The output copies the first image's geometry, so voxel sizes, position and voxel
            // coordinates come from that image.
            Image4DFloat outImage = inImages[0].CloneEmpty(newName);

            // Math and Mathematics are imported so their static functions can be called by name in
            // the expression.
            ExpressionContext expression = new ExpressionContext();
            expression.Imports.AddType(typeof(Math));
            expression.Imports.AddType(typeof(Mathematics));
            // Each variable gets a double value before compiling so that Flee knows its type.
            // Image variables start at 0 and are overwritten for each voxel; bits become 1 or 0.
            foreach (var variable in allImages)
            {
                expression.Variables[variable.Key] = 0D;
            }
            foreach (var number in allNums)
            {
                expression.Variables[number.Key] = number.Value;
            }
            foreach (var bit in allBits)
            {
                expression.Variables[bit.Key] = bit.Value ? 1D : 0D;
            }
            foreach (var special in specialsUsed)
            {
                expression.Variables[special] = 0D;
            }

            // Special cases which does not change.
            foreach (var special in specialsUsed)
            {
                // Voxel size, image position and voxel counts are the same for every voxel, so
                // they are set once here.
                switch (special)
                {
                    case "vsx":
                        expression.Variables[special] = outImage.VoxelSizeX;
                        break;
                    case "vsy":
                        expression.Variables[special] = outImage.VoxelSizeY;
                        break;
                    case "vsz":
                        expression.Variables[special] = outImage.VoxelSizeZ;
                        break;
                    case "ipx":
                        expression.Variables[special] = outImage.Position[0];
                        break;
                    case "ipy":
                        expression.Variables[special] = outImage.Position[1];
                        break;
                    case "ipz":
                        expression.Variables[special] = outImage.Position[2];
                        break;
                    case "vcx":
                        expression.Variables[special] = (double)outImage.SizeX;
                        break;
                    case "vcy":
                        expression.Variables[special] = (double)outImage.SizeY;
                        break;
                    case "vcz":
                        expression.Variables[special] = (double)outImage.SizeZ;
                        break;
                    default:
                        break;
                }
            }
            // Removing the constant names leaves only the voxel position and voxel index names, so
            // the loop and GetSpecial handle only those.
            specialsUsed.Remove("vsx");
            specialsUsed.Remove("vsy");
            specialsUsed.Remove("vsz");
            specialsUsed.Remove("vcx");
            specialsUsed.Remove("vcy");
            specialsUsed.Remove("vcz");
            specialsUsed.Remove("ipx");
            specialsUsed.Remove("ipy");
            specialsUsed.Remove("ipz");

            // Compiled once after all variables exist; the loop then only updates variable values
            // and re-evaluates.
            IGenericExpression<double> generic = expression.CompileGeneric<double>(Expression);
            SetMaxProgressSteps(count);

            for (int i = 0; i < count; i++)
            {
                foreach (var image in allImages)
                {
                    // Each image variable gets that image's value at flat index i.
                    expression.Variables[image.Key] = (double)image.Value[i];
                }
                foreach (var special in specialsUsed)
                {
                    expression.Variables[special] = GetSpecial(special, i, outImage);
                }
                // The double result is narrowed to float, so a finite value beyond float range
                // also becomes infinity and is replaced by InfNum.
                float value = (float)generic.Evaluate();
                if (float.IsInfinity(value))
                {
                    value = InfNum;
                }

                if (float.IsNaN(value))
                {
                    value = UnNum;
                }
                outImage[i] = value;
                ProgressStep();
            }

            Outputs["Result"].SetValue(outImage);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Returns one component of a per-voxel vector: the voxel centre from GetCenterOfVoxel for
        /// vpx, vpy and vpz, or the 3D index from GetVoxelIndex for vix, viy and viz. The whole
        /// vector is computed on each call, so using all three components of one kind costs three
        /// computations per voxel. Evaluate passes only these six names, so the default branch is
        /// not reached from it.
        /// </summary>
        private static double GetSpecial(string s, int voxelIndex, Image4DFloat image)
        {
            switch (s)
            {
                case "vpx":
                    return image.GetCenterOfVoxel(voxelIndex, true)[0];
                case "vpy":
                    return image.GetCenterOfVoxel(voxelIndex, true)[1];
                case "vpz":
                    return image.GetCenterOfVoxel(voxelIndex, true)[2];
                case "vix":
                    return image.GetVoxelIndex(voxelIndex)[0];
                case "viy":
                    return image.GetVoxelIndex(voxelIndex)[1];
                case "viz":
                    return image.GetVoxelIndex(voxelIndex)[2];
                default:
                    throw new Exception("Unknown parameter");
            }
        }
    }
}
