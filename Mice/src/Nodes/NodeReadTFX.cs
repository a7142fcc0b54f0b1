/*
 * Loads a transformix parameter file together with the chain of initial transforms it names.
 * Evaluate opens the chosen file, then repeatedly reads the InitialTransformParametersFileName
 * entry of the newest set. It opens that file from the folder of the first file and links it as
 * the InitialTransform of the set that named it, stopping at NoInitialTransform. Only the head of
 * the chain is output on TFX; the later sets are reached through those links.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mice.LinearAlgebra;
using Mice.Types;

using System.IO;
using System.ComponentModel;
using System.Drawing;

namespace Mice.Nodes
{
    /// <summary>
    /// Reads TransformParameterFiles from disk.
    /// </summary>
    class NodeReadTFX : Node
    {
        /// <summary>
        /// The current path of the file
        /// </summary>
        private string file = "";

        /// <summary>
        /// The current path of the file
        /// </summary>
        [Category("Transformix File")]
        [Browsable(true)]
        [ReadOnly(false)]
        public FileString FilePath
        {
            get { return (FileString)file; }
            set
            {
                file = (string)value;
                Description = file.Split(System.IO.Path.DirectorySeparatorChar).Last();
                Redraw();
                Invalidate();
            }
        }

        /// <summary>
        /// Default node constructor
        /// </summary>
        public NodeReadTFX()
        {
            Name = "TFX";
            AllowInMenu = false;
            NodeVersion = "0.1";

            Description = "If the transform requires initial transforms, all files should be in the same folder.";

            NodeType = NodeTypes.Import;

            //Change the color of the node
            FillColor = Color.FromArgb(78, 94, 53);

            AddOutput<Mice.Types.TransformixParameter>("TFX");

            Redraw();
        }

        #region Evaluate_Function
        /// <summary>
        /// Evaluation function for the node
        /// </summary>
        public override void Evaluate()
        {
            var tfx = new List<TransformixParameter>();
            var dir = System.IO.Path.GetDirectoryName(file);
            if (!System.IO.File.Exists(file)) throw new Exception("The file does not exist.");
            tfx.Add(TransformixParameter.Open(file));

            // run for all initial transforms
            var initialTransformFilename = System.IO.Path.GetFileName(String.Join("", tfx[0].TransformParameters[0]["InitialTransformParametersFileName"]).Trim(new Char[] { '"' }));
            int count = 0;
            while (initialTransformFilename != "NoInitialTransform")
            {
                if (!System.IO.File.Exists(System.IO.Path.Combine(dir, initialTransformFilename))) throw new Exception("The initial transform file " + System.IO.Path.Combine(dir, initialTransformFilename) + " does not exist.");
                tfx.Add(TransformixParameter.Open(System.IO.Path.Combine(dir, initialTransformFilename)));
                // tfx[count] is the set whose entry named the file just opened, so each set links
                // to the one it names.
                tfx[count].InitialTransform = tfx[count + 1];
                initialTransformFilename = System.IO.Path.GetFileName(String.Join("", tfx[count + 1].TransformParameters[0]["InitialTransformParametersFileName"]).Trim(new Char[] { '"' }));
                count++;
            }

            Outputs["TFX"].SetValue(tfx[0]);
            SetAllOutputsReady();
        }
        #endregion Evaluate_Function
    }
}
