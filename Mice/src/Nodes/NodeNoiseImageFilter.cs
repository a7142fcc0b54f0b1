/*
 * Computes a local standard-deviation image by running SimpleITK's NoiseImageFilter over a
 * neighbourhood of Radius voxels. The filter runs on a separate thread while the calling thread
 * polls it every 20 ms, passing on its progress and forwarding an abort request once. A filter
 * exception is carried back and rethrown on the calling thread, and an aborted run returns an
 * empty Image4DFloat.
 */
using System;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeNoiseImageFilter : Node
    {
        private int radius;

        [System.ComponentModel.DisplayName("Radius")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The distance from the center where pixels are included when calculating the standard deviation.")]
        public int Radius
        {
            get { return radius; }
            set
            {
                // Values of zero or less are ignored, but the node is still invalidated.
                if (value > 0)
                {
                    radius = value;
                }
                this.Invalidate();
            }
        }

        public NodeNoiseImageFilter()
            : base()
        {
            Name = "Noise Image";
            ToolTip = "Calculate the local noise in an image.<br><br>Computes an image where a given pixel is the standard deviation of the pixels in a neighborhood about the corresponding input pixel. This serves as an estimate of the local noise (or texture) in an image. Currently, this noise estimate assume a piecewise constant image.";
            NodeVersion = "0.1";
            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            // Going through the setter with 1 makes the smallest accepted radius the default.
            Radius = 1;
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            this.SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat input)
        {
            itk.simple.Image image = input.ToItkImage();
            itk.simple.NoiseImageFilter Filter = new itk.simple.NoiseImageFilter();
            // The radius is known to be positive from the setter, so the cast to uint keeps its
            // value.
            Filter.SetRadius((uint)radius);
            Image4DFloat output = new Image4DFloat();
            bool abort = false;
            string exceptionMessage = null;
            // The worker reassigns the captured image and exceptionMessage. The calling thread
            // reads them only after IsAlive turns false.
            System.Threading.Thread alg = new System.Threading.Thread(() =>
            {
                try
                {
                    image = Filter.Execute(image);
                }
                catch (Exception e)
                {
                    exceptionMessage = e.Message;
                }
            });
            alg.Start();
            while (alg.IsAlive)
            {
                System.Threading.Thread.Sleep(20);
                // GetProgress reports a fraction from 0 to 1, so it is scaled to a percentage.
                this.SetRunProgress((Filter.GetProgress() * 100));
                // The abort flag makes sure Filter.Abort is called only once, however many polls
                // see Aborting.
                if (this.Aborting && !abort)
                {
                    abort = true;
                    Filter.Abort();
                }
            }
            if (exceptionMessage != null)
            {
                // Only the message is carried over; the original exception type and stack are not.
                throw new Exception(exceptionMessage);
            }
            // On abort, the empty Image4DFloat created above is returned instead of the filtered
            // voxels.
            if (!Aborting)
            {
                output = Image4DFloat.CopyVoxels(input, image);
            }
            return output;
        }
    }
}
