/*
 * Imports a single image from an ORA file into one output whose type matches the image in the
 * file. Setting File calls SetOutputType, which asks a new OraFile for the image type and adds one
 * output named after that OraFile's Name. Evaluate reads the file with a second OraFile and writes
 * the result to the output under that instance's Name.
 */
using Mice.Utility;
using System;
using System.ComponentModel;
using Mice.Types;
using System.Drawing;
using Mice.Utility.Ora;

namespace Mice.Nodes
{
   class NodeReadORA : Node
    {
        [CategoryAttribute("ORA Reader")]
        [Browsable(true)]
        [ReadOnly(false)]
        public FileString File
        {
            get
            {
                var c = new FileString();
                c = file;
                return c;

            }
            set
            {
                file = value;
                SetOutputType(file);
                Redraw();
                Invalidate();
            }
        }
        string file;

        public NodeReadORA()
        {
            Name = "ORA";
            AllowInMenu = false;
            NodeVersion = "0.1";
            NodeType = NodeTypes.Import;
            FillColor = Color.FromArgb(78, 94, 53);
            Redraw();
        }
        public void SetOutputType(string filename)
        {
            
            var c = new OraFile();
            // Old outputs are removed first. A type outside the four checked here leaves the node
            // with no output.
            RemoveOutputs();
            Type ImageType = c.GetImageType(filename);
            if (ImageType == typeof(Image4DFloat))
            {
                AddOutput<Image4DFloat>(c.Name);
            }
            if (ImageType == typeof(Image4DBool))
            {
                AddOutput<Image4DBool>(c.Name);
            }
            if (ImageType == typeof(Image4DVector3))
            {
                AddOutput<Image4DVector3>(c.Name);
            }
            if (ImageType == typeof(Image4DComplex))
            {
                AddOutput<Image4DComplex>(c.Name);
            }
        }
        public override void Evaluate()
        {
            OraFile c = new OraFile();
            var v = c.Read(file);
            // This lookup succeeds only if the new OraFile's Name equals the name the output was
            // created with in SetOutputType.
            Outputs[c.Name].SetValue(v);
            SetAllOutputsReady();
        }
    }
}
