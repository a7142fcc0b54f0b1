/*
 * Converts a CT image into a magnetic susceptibility map by applying a piecewise linear function
 * of the voxel value to every voxel. If the optional mask is connected, it must match the CT image
 * in size. Voxels outside the mask are set to -1024 before conversion, so they get the constant
 * value of the lowest segment. Progress advances one step per voxel.
 */
using itk.simple;
using Kitware.VTK;
using Rennovia.Licensing;
using Mice.Types;
using System;
using System.Linq;

namespace Mice.Nodes
{
    class NodeSusceptibility: Node
    {
        #region Class constructor

        /// <summary>
        /// Node Class constructor
        /// </summary>
        public NodeSusceptibility()
        {
            this.Name = "Susceptibility";
            this.ToolTip = "Converts a CT-image to a magnetic susceptibility map.";
            this.NodeVersion = "0.1";

            this.AddOutput<Types.Image4DFloat>("Susceptibility");

            this.AddInput<Types.Image4DFloat>("CT Image");
            this.AddInputOptional<Types.Image4DBool>("Mask");
            this.References.Add("K Alder, P Brandt, S Corwin, R Ellis, T Fenwick. Patient-induced susceptibility effects simulation in magnetic resonance imaging. Physics and Imaging in Radiation Oncology. (2017) DOI: 10.1016/j.phro.2017.02.004");
        }
        #endregion

        #region Node Evaluate method

        /// <summary>
        /// Executes this node
        /// </summary>
        public override void Evaluate()
        {
            // Works on a clone because masked-out voxels are overwritten below.
            var ctImage = Inputs["CT Image"].GetValue<Image4DFloat>().Clone();
            Image4DFloat output = ctImage.CloneEmpty();
            // Placeholder; it is replaced only when a mask is connected.
            Image4DBool mask = new Image4DBool();

            bool maskConnected = Inputs["Mask"].HasConnectedNodes();

            this.SetMaxProgressSteps(ctImage.Count);

            if (maskConnected)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!mask.IsSizeCompatible4D(ctImage))
                {
                    throw new Exception("Mask and image size not compatible.");
                }
                for (int i = 0; i < ctImage.Count; i++)
                {
                    if (mask[i] == false)
                    {
                        // -1024 falls in the first branch of GetSusValue, giving 0.00000036.
                        ctImage[i] = -1024;
                    }
                    output[i] = GetSusValue(ctImage[i]);
                    this.ProgressStep();
                }
            }
            else
            {
                for (int i = 0; i < ctImage.Count; i++)
                {
                    output[i] = GetSusValue(ctImage[i]);
                    this.ProgressStep();
                }
            }

            
            Outputs["Susceptibility"].SetValue(output);
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Constant at or below -1024 and above 700, and linear in between. The segments meet at
        /// -120 (-7.79e-6), 100 (-9.05e-6) and 700 (-1.13e-5). Example: 0 gives
        /// (120/220)·(−1.26e-6) − 7.79e-6 ≈ −8.48e-6.
        /// </summary>
        private float GetSusValue(float value)
        {
            if (value <= -1024)
            {
                return 0.00000036f;
            }
            else if(value <= - 120)
            {
                return (float)(((value +1000)/880) * (-0.00000815) + 0.00000036);
            }
            else if(value <= 100)
            {
                return (float)(((value + 120) / 220) * (-0.00000126) + (-0.00000779));
            }
            else if( value <= 700)
            {
                return (float)(((value - 100) / 600) * (-0.00000225) + (-0.00000905));
            }
            else
            {
                return -0.00001130f;
            }
        }

        #endregion
    }
}
