/*
 * Resamples a moving image onto the fixed image's grid, using an affine transform taken from a
 * registration collection. The registration is chosen by the two images' frame of reference UIDs,
 * the matrix type and the type code. Evaluate reads the three inputs, finds the registration and
 * copies its 4x4 matrix into SimpleITK affine parameters. It then runs a ResampleImageFilter on a
 * worker thread while the calling thread reports progress and aborts the filter if the node is
 * aborting. The output is built from the moving image and the resampled ITK image, and can
 * optionally take the fixed image's frame of reference UID.
 */
using System;
using System.Threading;

using Mice.Utility.ITK;
using Mice.Types;

using itk.simple;

namespace Mice.Nodes
{
    /// <summary>Represents a node for resampling an image volume.</summary>
    class NodeRegistrationPreDefined : Node
    {
        /// <summary>Interpolator for resampling algorithm.</summary>
        ITKEnumHelper.ResampleInterpolatorType interpolator;

        /// <summary>Interpolator for resampling algorithm.</summary>
        [System.ComponentModel.DisplayName("Interpolator")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies which interpolator should be used to resample the moving image.")]
        public ITKEnumHelper.ResampleInterpolatorType Interpolator
        {
            get { return interpolator; }
            set
            {
                // Every setter in this node stores the value and then calls Invalidate.
                interpolator = value;
                Invalidate();                
            }
        }

        /// <summary>Registration matrix type</summary>
        Registration.RegistrationMatrixType matrixType;

        /// <summary>Registration matrix type</summary>
        [System.ComponentModel.DisplayName("Matrix Type")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the matrix type of the registration to use, can be RIGID, RIGID_SCALE or AFFINE.")]
        public Registration.RegistrationMatrixType MatrixType
        {
            get { return matrixType; }
            set {
                matrixType = value;
                Invalidate();
            }
        }

        /// <summary>Registration matrix type</summary>
        Registration.RegistrationTypeCode matrixTypeCode;

        /// <summary>Registration matrix type</summary>
        [System.ComponentModel.DisplayName("Matrix Type Code")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Selects which registration should be applied based on the DICOM-tag (0008,0104) CodeMeaning.")]
        public Registration.RegistrationTypeCode MatrixTypeCode
        {
            get { return matrixTypeCode; }
            set
            {
                matrixTypeCode = value;
                Invalidate();
            }
        }

        /// <summary>Set new FOR after registrations</summary>
        bool setNewFOR;

        /// <summary>Set new FOR after registrations</summary>
        [System.ComponentModel.DisplayName("Set new frame of reference")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Changes the MICE specific Frame of reference tag of the input image to that of the reference image. This is the default setting and is recommended in most applications.")]
        public bool SetNewFOR
        {
            get { return setNewFOR; }
            set
            {
                setNewFOR = value;
                Invalidate();
            }
        }

        /// <summary>Default voxel value for extrapolated voxels</summary>
        float dVal;

        /// <summary>Default voxel value for extrapolated voxels</summary>
        [System.ComponentModel.DisplayName("Default Voxel Value")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Value assigned to extrapolated voxels.")]
        public float DVal
        {
            get { return dVal; }
            set
            {
                dVal = value;
                Invalidate();
            }
        }

        /// <summary>Initializing resample node.</summary>
        public NodeRegistrationPreDefined()
        {
            Name = "Apply Registration";
            NodeVersion = "0.1";
            ToolTip = "Applies the transform specified in a DICOM REG file. It can only be applied between the two Frame of reference UIDs specified in the file. It requires one fixed, one moving image and a Registration data type input, and will output the moving image registered and resampled to the fixed image coordinate system.";

            AddInput<Image4DFloat>("Fixed Image");
            AddInput<Image4DFloat>("Moving Image");
            AddInput<RegistrationCollection>("Registration");
            AddOutput<Image4DFloat>("Out");

            // These defaults are set through the properties, so each one also calls Invalidate.
            MatrixType = Registration.RegistrationMatrixType.RIGID;
            MatrixTypeCode = Registration.RegistrationTypeCode.ImageContentBased;
            Interpolator = ITKEnumHelper.ResampleInterpolatorType.BSpline;

            // This default is set on the field directly, so unlike the other defaults it does not
            // call Invalidate.
            setNewFOR = true;

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        /// <summary>Node processing.</summary>
        public override void Evaluate()
        {
            Image4DFloat moving = Inputs["Moving Image"].GetValue<Image4DFloat>();
            Image4DFloat fixedImage = Inputs["Fixed Image"].GetValue<Image4DFloat>();

            // Both frame of reference UIDs are the keys for the registration lookup, so a blank
            // one on either image stops evaluation before any resampling work.
            string forFixed = fixedImage.Metadata.FrameOfReferenceUID;
            if (string.IsNullOrWhiteSpace(forFixed)) {
                throw new Exception("Missing FrameOfReferenceUID for fixed image."); ;
            }

            string forMoving = moving.Metadata.FrameOfReferenceUID;
            if (string.IsNullOrWhiteSpace(forMoving)) {
                throw new Exception("Missing FrameOfReferenceUID for moving image.");
            }

            RegistrationCollection inputRegistrations = Inputs["Registration"].GetValue<RegistrationCollection>();
            // The lookup runs from the moving UID to the fixed UID, so a registration stored only
            // in the fixed-to-moving direction is not chosen here.
            Registration reg = inputRegistrations.GetRegistration(forMoving, forFixed, matrixType, matrixTypeCode);
            if (reg == null) {
                // When no registration matches, the error lists every registration in the
                // collection with its from and to UIDs and type code, so the user can see which
                // pairs exist.
                string msg = "Cant find registration to match transformation from " + forMoving + " to " + forFixed + " of the type code " + matrixTypeCode.ToString() + ".\n\n Available registrations are: \n";
                foreach(Registration r in inputRegistrations.Registrations) {
                    msg += "\n" + r.FromFrameOfReference + " -> " + r.ToFrameOfReference + " Type: " + r.MatrixTypeCode.ToString();
                }
                throw new Exception(msg);
            }

            Image referenceImageITK = fixedImage.ToItkImage();
            Image sampleImageITK = moving.ToItkImage();
            Image resultImageITK = new Image();            

            // A 3D SimpleITK affine transform takes 12 parameters: the nine 3x3 matrix entries in
            // row-major order, followed by the three translation values.
            Transform transform = new Transform(3, TransformEnum.sitkAffine);
            double[] rigidTerms = new double[12];
            // The matrix is read column by column, so ITK row r takes TransformMatrix[0..2, r].
            // For example, ITK entry (0,1) comes from TransformMatrix[1,0].
            rigidTerms[0] = reg.TransformMatrix[0, 0];
            rigidTerms[1] = reg.TransformMatrix[1, 0];
            rigidTerms[2] = reg.TransformMatrix[2, 0];
            rigidTerms[3] = reg.TransformMatrix[0, 1];
            rigidTerms[4] = reg.TransformMatrix[1, 1];
            rigidTerms[5] = reg.TransformMatrix[2, 1];
            rigidTerms[6] = reg.TransformMatrix[0, 2];
            rigidTerms[7] = reg.TransformMatrix[1, 2];
            rigidTerms[8] = reg.TransformMatrix[2, 2];
            // The translation is read from row 3 of TransformMatrix, at [3,0], [3,1] and [3,2].
            rigidTerms[9] = reg.TransformMatrix[3, 0];
            rigidTerms[10] = reg.TransformMatrix[3, 1];
            rigidTerms[11] = reg.TransformMatrix[3, 2];
            transform.SetParameters(new VectorDouble(rigidTerms));            

            ResampleImageFilter resampleFilter = new ResampleImageFilter();
            resampleFilter.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));            
            // The reference image sets the output's size, spacing, origin and direction, so the
            // result lies on the fixed image's grid. Voxels that map outside the moving image get
            // dVal.
            resampleFilter.SetReferenceImage(referenceImageITK);
            resampleFilter.SetTransform(transform);
            resampleFilter.SetDefaultPixelValue(dVal);
                        
            // Makes sure Abort is sent to the filter only once, even though the polling loop keeps
            // running until the worker thread ends.
            bool done = false;
            // Carries the worker's failure back to this thread. Only the message crosses the
            // thread, and an empty string means success.
            string exception = "";
            Thread runUT = new Thread(() =>
            {
                try
                {
                    // resultImageITK starts as an empty Image, so if Execute throws, the variable
                    // still holds that empty image.
                    resultImageITK = resampleFilter.Execute(sampleImageITK);
                }
                catch (Exception e)
                {
                    exception = e.Message;
                }
                return;
            });
            runUT.Start();

            // Run an UI update loop while thread is processing resample filter.
            while (runUT.IsAlive)
            {
                // Progress is checked every 200 ms. GetProgress returns a 0 to 1 fraction, so 0.42
                // is reported as 42.
                Thread.Sleep(200);
                SetRunProgress(resampleFilter.GetProgress() * 100f);

                if (Aborting && !done)
                {
                    done = true;
                    // After the abort, the loop keeps waiting until Execute returns or throws on
                    // the worker thread.
                    resampleFilter.Abort();
                }
            }

            // The worker's error is rethrown here, after the thread has finished, so the node
            // fails on its own thread.
            if(exception.Length > 0) {
                throw new Exception(exception);
            }

            Image4DFloat movingRegistered = Image4DFloat.CopyVoxels(moving, resultImageITK);
            if(setNewFOR) {
                // Only done when setNewFOR is true. SetAll writes the fixed image's UID under
                // FrameOfReferenceUID in the result's metadata, so later nodes see the image in
                // the fixed frame.
                movingRegistered.Metadata.SetAll("FrameOfReferenceUID", fixedImage.Metadata.FrameOfReferenceUID);
            }

            Outputs["Out"].SetValue(movingRegistered);
            SetAllOutputsReady();


        }
    }
}
