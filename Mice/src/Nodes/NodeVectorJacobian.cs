/*
 * Computes the Jacobian determinant of a displacement field, frame by frame, with the SimpleITK
 * filter of that name, and returns one float image shaped like the input. All frames are converted
 * to ITK images first. Each frame is then filtered on a worker thread while the calling thread
 * polls every 20 ms to report progress and forward an abort. An exception in the worker is stored
 * as a message and rethrown after that worker ends. Voxels are copied into the output only if no
 * abort is pending.
 */
using Mice.Types;

namespace Mice.Nodes {

    class NodeVectorJacobian : Node {

        public NodeVectorJacobian() {
            Name = "Jacobian Determinant";
            ToolTip =
                "Computes a scalar image from a vector image (e.g., deformation field) input, where each output scalar at each pixel " +
                "is the Jacobian determinant of the vector field at that location. This calculation is correct in the case where the " +
                "vector image is a \"displacement\" from the current location.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DVector3>("In");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");

            NodeType = NodeTypes.Micro;
            MicroIcon = "microJacobian";
        }

        public override void Evaluate() {
            Outputs["Out"].SetValue(ITKFilter(Inputs["In"].GetValue<Image4DVector3>()));
            SetAllOutputsReady();
        }

        Image4DFloat ITKFilter(Image4DVector3 inputImage) {

            // Setup the ITK filter
            itk.simple.DisplacementFieldJacobianDeterminantFilter Filter = new itk.simple.DisplacementFieldJacobianDeterminantFilter();
            // The filter uses the image spacing, so derivatives are taken in physical units rather
            // than voxel steps.
            Filter.SetUseImageSpacing(true);

            // Get a list of all input images
            System.Collections.Generic.List<itk.simple.Image> inputImagesITK = new System.Collections.Generic.List<itk.simple.Image>();
            // One ITK image per frame, in frame order, is built before any filtering starts.
            for(int i = 0; i < inputImage.SizeT; i++) { // For each image frame
                inputImagesITK.Add(inputImage.ToItkImage(i));
            }

            // Execute Filter for each image and save the result
            System.Collections.Generic.List<itk.simple.Image> resultImageITK = new System.Collections.Generic.List<itk.simple.Image>();
            // This flag ensures Filter.Abort is called at most once, even though the polling loop
            // keeps running until the worker exits.
            bool DidAbort = false;
            int frame = 0;
            string exceptionMessage = null;
            foreach(itk.simple.Image img in inputImagesITK) { // For each image frame
                                                              // Execute ITK Filter
                System.Threading.Thread t = new System.Threading.Thread(() => {
                    try { resultImageITK.Add(Filter.Execute(img)); }
                    catch(System.Exception exc) { exceptionMessage = exc.Message; }
                });
                t.Start();

                // Sleep and thread management
                while(t.IsAlive) {
                    // The filter's progress is read every 20 ms while the worker is alive.
                    System.Threading.Thread.Sleep(20);

                    // Progress management
                    SetRunProgress(Filter.GetProgress());

                    // Abort management
                    if(Aborting && !DidAbort) {
                        DidAbort = true;
                        // The abort goes to the shared filter. The loop keeps waiting for the
                        // worker to finish before the break below.
                        Filter.Abort();
                    }
                }

                // After an abort no further frames are filtered, so resultImageITK may hold fewer
                // images than there are frames.
                if(DidAbort) {
                    break;
                }

                // Throw exceptions caught in thread
                if(exceptionMessage != null) throw new System.Exception(exceptionMessage);

                frame++;
            }

            // The output starts as an empty float image shaped like the input. If Aborting is set,
            // it is returned in that empty state.
            var outputImage = Image4DFloat.CloneEmpty((Image4D)inputImage);

            // Transfer the voxels if an abortion didn't occur.
            if(!Aborting) outputImage = Image4D.CopyVoxelsAsDouble(outputImage, resultImageITK);

            // Return the output image
            return outputImage;
        }
    }

}
