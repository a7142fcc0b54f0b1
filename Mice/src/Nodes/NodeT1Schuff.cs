/*
 * Computes a T1 map from one spin echo reference image and exactly two inversion recovery images,
 * reading each IR image's InversionTime from its metadata. Evaluate checks the IR count and the 3D
 * sizes, then orders the two IR images by inversion time. It then evaluates T1 = (TI large - TI
 * small) / ln((SE + IR small) / (SE - IR large)) for every voxel in parallel.
 */
using Mice.Types;
using System;
using System.Linq;

namespace Mice.Nodes
{
    class NodeT1Schuff : Node
    {
        public NodeT1Schuff() : base()
        {
            Name = "T1 Schuff";
            AddOutput<Image4DFloat>("T1 Map");
            AddInput<Image4DFloat>("SE");
            AddInputMulti<Image4DFloat>("IR");
            References.Add("G. Jahng, L. Stables, A. Ebel, G. B. Matson, D. J. Meyerhoff, M. W. Weiner, and N. Schuff, “Sensitive and fast T1 mapping based on two inversion recovery images and a reference image,” Med. Phys., vol. 32, no. 6, pp. 1524–1528, May 2005.");
            ToolTip = "Calculates a T1 map using two inversion recovery images and a reference spin echo image. Inversion times, and repetition time (TR) are detected from the input images.<br><br>Produces a T1 map[ms] as output.";
        }

        public override void Evaluate()
        {
            // A count of one connected IR image, or more than two, is rejected here.
            if(Inputs["IR"].ConnectedNodes.Count > 2)
            {
                throw new Exception("Only two IR-images are allowed.");
            }
            if (Inputs["IR"].ConnectedNodes.Count == 1)
            {
                throw new Exception("Two IR-images are needed.");
            }
            Image4DFloat IR1 = Inputs["IR"].GetValues<Image4DFloat>().ElementAt(0);
            Image4DFloat IR2 = Inputs["IR"].GetValues<Image4DFloat>().ElementAt(1);
            Image4DFloat SE = Inputs["SE"].GetValue<Image4DFloat>();
            Image4DFloat T1Map = SE.CloneEmpty("T1 Schuff");

            if (!IR1.IsSizeCompatible3D(IR2))
            {
                throw new Exception("Incompatible matrix sizes.");
            }

            if (!IR2.IsSizeCompatible3D(SE))
            {
                throw new Exception("Incompatible matrix sizes.");
            }

            double TI1 = IR1.Metadata.GetValue<double>("InversionTime");
            double TI2 = IR2.Metadata.GetValue<double>("InversionTime");
            double TINom, TIDenom;
            if (TI1 > TI2)
            { 
                TINom = TI1;
                TIDenom = TI2;
            } 
            else 
            { 
                TINom = TI2;
                TIDenom = TI1; 
            }

            // diff is the gap between the two inversion times; for example, 700 and 100 give 600.
            double diff = TINom - TIDenom;

            // iLarge is the image with the longer inversion time, and iSmall the one with the
            // shorter.
            Image4DFloat iLarge;
            Image4DFloat iSmall;
            if (TI1 < TI2)
            {
                iLarge = IR2;
                 iSmall = IR1;
            }
            else
            {
                iLarge = IR1;
                 iSmall = TI2 < TI1 ? IR2 : IR1;
            }

            SetMaxProgressSteps(IR1.Count);
            System.Threading.Tasks.Parallel.For(0, IR1.Count, (i, state) =>
            {
                // Example: diff 600, SE 1000, iSmall 200 and iLarge 500 give ln(1200 / 500) = ln
                // 2.4 ≈ 0.875, so T1 is about 685.
                float val = (float)(diff / System.Math.Log((SE[i] + iSmall[i]) / (SE[i] - iLarge[i])));
                // Voxels whose result is infinite, such as when the log is zero, or NaN, such as
                // when the ratio is negative, are skipped and keep the value from CloneEmpty.
                if (!double.IsInfinity(val) && !double.IsNaN(val))
                {
                    T1Map[i] = val;
                }
                ProgressStep();
                if (Aborting)
                {
                    state.Break();
                }
            });
            Outputs["T1 Map"].SetValue(T1Map);
            SetAllOutputsReady();
        }
    }
}
