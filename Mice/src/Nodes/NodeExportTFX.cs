/*
 * Writes a transformix parameter chain to text files in the export folder. Evaluate takes each
 * transform in the input and writes it under the configured name with an index suffix. It then
 * follows the transform's initial transforms, writing each one to its own file. Each earlier file
 * points to the next through InitialTransformParametersFileName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;

using Mice.Types;

namespace Mice.Nodes
{
    class NodeExportTFX : AbstractNodeExport
    {
        private String filename = "";
        [DisplayName("Filename")]
        [Category("Export")]
        [Browsable(true)]
        [Description("Sets the file name for the parameters to be saved. <br><br>" +
            "If the parameters use initial transforms, they will be saved in the same folder as 'it\\<N>_\\<file name>', where N is the number of initial transforms.")]
        public String Filename { get => filename;
            set
            {
                // Remove leading/trailing whitepsace
                filename = value.Trim();
                Invalidate();
            }
        }

        public NodeExportTFX()
        {
            Name = "TFX";
            NodeVersion = "0.1";
            ToolTip = "Exports transformix parameters to a file.";

            AddInput<TransformixParameter>("In");

            // The default is assigned through the property, so it is trimmed and invalidates the
            // node like any user edit.
            Filename = "transformix.txt";
        }

        public override void Evaluate()
        {
            // Get the data.
            var tf = Inputs["In"].GetValue<TransformixParameter>().Clone();

            // For each transform
            for (int j = 0; j < tf.TransformParameters.Count; j++)
            {
                // Get the transform depth.
                int depth = tf.Depth();

                // With the default name, "transformix.txt" splits into "transformix" and "txt",
                // and the suffix below turns transform 0 into "transformix_0.txt".
                string[] fileAndExtension = filename.Split('.');

                if (tf.TransformParameters.Count >= 1)
                {
                    fileAndExtension[0] += "_" + j;
                }

                // The filepath of the main transform parameter file (the parameter file without initial transforms).
                string mainPath = Path.Combine(OutPath, String.Join(".", fileAndExtension));

                // For depth 2 this writes transformix_0.txt pointing to
                // transformix_0_init_tf_0.txt, then that file pointing to
                // transformix_0_init_tf_1.txt; the last file is written after the loop with its
                // own reference unchanged. Only bare file names are stored, so the files refer to
                // each other within one folder.
                for (int i = 0; i < depth; i++)
                {
                    // Primary filename of all init transforms files (in Elastix)
                    string primaryFilename = fileAndExtension[0] + "_init_tf_" + i + "." + fileAndExtension[1];

                    // Set the initial transform file name to it 
                    tf.TransformParameters[j]["InitialTransformParametersFileName"] = new List<string>() { "\"" + primaryFilename + "\"" };
                    // Write to file
                    tf.TransformParameters[j].WriteTo(mainPath);

                    // Next
                    tf = tf.InitialTransform;
                    // mainPath moves to the file name just referenced, so the next write, inside
                    // the loop or after it, lands where the previous file points.
                    mainPath = Path.Combine(OutPath, primaryFilename);
                }

                tf.TransformParameters[j].WriteTo(mainPath);
            }

            SetRunProgress(100.0);
        }

    }
}
