/*
 * Builds a flip-angle scaling map from two acquisitions with the double angle method. For each
 * voxel, the ratio of the 'Angle 2' signal to the 'Angle 1' signal gives the actual angle, which
 * is divided by the nominal angle read from the first image's metadata. Evaluate reads both
 * inputs, checks their 3D sizes, converts the nominal angle to radians and fills the map in
 * parallel before publishing it.
 */
using System;
using System.Threading.Tasks;
using Extreme.Mathematics;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeBOneCorrection : Node
    {
        public NodeBOneCorrection()
        {
            Name = "B1 Correction Map";

            ToolTip = "Use the double angle method to compute a B1 correction map. Two images are required. Flip angles (FAs) are detected automatically and it is important that all other parameter affecting the contrast, e.g. TE, is the same for both angles."
                    + "<br><br>Produces a B1 - correction map.The map represents a scaling of flip angles, hence value 1 indicates that the nominal FA is achieved.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("B1 Map");
            AddInput<Image4DFloat>("Angle 1");
            AddInput<Image4DFloat>("Angle 2");

            References.Add("J. Wang, W. Mao, M. Qiu, M. B. Smith, and R. T. Constable, “Factors Influencing Flip Angle Mapping in MRI\u202F: RF Pulse and B 0 Inhomogeneities Measurement of Relative Flip Angles,” Magn. Reson. Med., vol. 56, no. 2, pp. 463–468, 2006");
        }

        public override void Evaluate()
        {
            Image4DFloat image1 = Inputs["Angle 1"].GetValue<Image4DFloat>();
            Image4DFloat image2 = Inputs["Angle 2"].GetValue<Image4DFloat>();
            Image4DFloat result = image1.CloneEmpty3D("B1 Correction Map");

            if (!image1.IsSizeCompatible3D(image2))
            {
                throw new Exception("Incompatible matrix sizes.");
            }             

            // The metadata holds degrees; for example, 60 becomes π/3 radians, the unit Math.Acos
            // returns.
            double FA = image1.Metadata.GetValue<double>("FlipAngle") / 180 * Math.PI;

            if (FA == 0)
            {
                throw new Exception("Flip angle cant be 0.");
            }

            SetRunProgress(100);

            // The formula assumes 'Angle 2' was acquired at twice the angle of 'Angle 1': since
            // S(2a)/S(a) = 2cos(a), the actual angle is acos(S2/S1/2). Example: a nominal 60° with
            // S2/S1 = 1 gives acos(0.5) = π/3, and π/3 divided by π/3 is 1.
            Parallel.For(0, result.Count, (i,state) =>
            {
                double B1 = (float)(Math.Acos(image2[i] / image1[i] / 2) / FA);
                // A ratio outside -2..2 makes Acos return NaN, and a zero first signal gives a
                // non-finite quotient; such voxels are not written and keep the value CloneEmpty3D
                // gave them.
                if (!double.IsInfinity(B1) && !double.IsNaN(B1))
                {
                    result[i] = (float)B1;
                }
                if (Aborting)
                {
                    state.Break();
                }
            });

            Outputs["B1 Map"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
