/*
 * Builds an empty 4D image of a chosen type from properties for size, voxel spacing, position
 * offset, rotation and frame timing. The image type sets the element type of the "Out" port. When
 * metadata cloning is on, a "Metadata" input of the chosen metadata type is added. Changing either
 * property rebuilds the ports through UpdateIO. Evaluate turns the axis and angle into a direction
 * matrix via an ITK rigid transform, stamps each frame with a time and optionally takes metadata
 * from the connected image. It then emits the empty image through the factory that matches the
 * type.
 */
using Mice.Types;
using System;
using System.Linq;
using DC = System.ComponentModel;
using Mice.LinearAlgebra;

namespace Mice.Nodes {
    /// <summary>
    /// This node outputs a Mice image with specified properties
    /// </summary>
    class NodeImageCreate : Node {

        #region Instance Variables

        /// <summary>
        /// Trimmed when set and mirrored into Description, so the node's label follows the name.
        /// </summary>
        private string imageName = "New Image";
        private Image4D.ImageType iType = Image4D.ImageType.Image;
        /// <summary>
        /// When true, UpdateIO adds a "Metadata" input and Evaluate copies that input's metadata
        /// into the new image.
        /// </summary>
        private bool cmd = false;
        /// <summary>
        /// Only sets the declared type of the "Metadata" input. It has no effect while cmd is
        /// false.
        /// </summary>
        private Image4D.ImageType mType = Image4D.ImageType.Image;
        /// <summary>
        /// Voxel counts per axis and the frame count. The setters keep each between 1 and 1024, and
        /// the defaults give 256 × 256 × 64 × 1.
        /// </summary>
        private int matrixX = 256;
        private int matrixY = 256;
        private int matrixZ = 64;
        private int matrixT = 1;
        private double posX;
        private double posY;
        private double posZ;
        /// <summary>
        /// Spacing in mm, plus dT in seconds between frames. The setters keep all four strictly
        /// positive.
        /// </summary>
        private double dX = 1.0;
        private double dY = 1.0;
        private double dZ = 2.5;
        private double dT = 1.0;
        private double rotX;
        private double rotY;
        /// <summary>
        /// The default axis (0, 0, 1) with angle 0 gives the identity direction matrix.
        /// </summary>
        private double rotZ = 1.0;
        private double rotAngle;

        #endregion

        #region Public Properties

        [DC.DisplayName("Name"), DC.Category("Image"), DC.Browsable(true), DC.Description("Name of the image.")]
        public string ImageName {
            get { return imageName; }
            // Calling Trim on a null value throws before anything is stored.
            set { imageName = value.Trim(); Description = imageName; Invalidate(); }
        }

        [DC.DisplayName("Image Type"), DC.Category("Image"), DC.Browsable(true), DC.Description("The type of image to create.")]
        public Image4D.ImageType IType {
            get { return iType; }
            // UpdateIO runs right after the change, so the type of the "Out" port always follows
            // IType.
            set { iType = value; Invalidate(); UpdateIO(); }
        }
        [DC.DisplayName("Clone Metadata"), DC.Category("Image"), DC.Browsable(true), DC.Description("Name of the image.")]
        public bool CMD {
            get { return cmd; }
            set { cmd = value; Invalidate(); UpdateIO(); }
        }
        [DC.DisplayName("Metadata Image Type"), DC.Category("Image"), DC.Browsable(true), DC.Description("The type of image to create.")]
        public Image4D.ImageType MType {
            get { return mType; }
            set { mType = value; Invalidate(); UpdateIO(); }
        }

        [DC.DisplayName("Matrix Size X"), DC.Category("Size"), DC.Browsable(true), DC.Description("Number of pixels in x-direction")]
        public int MatrixX {
            get { return matrixX; }
            // A value outside 1–1024 is dropped silently; the previous size stays and the node is
            // not invalidated.
            set { if (value > 0 && value <= 1024) { matrixX = value; Invalidate(); } }
        }
        [DC.DisplayName("Matrix Size Y"), DC.Category("Size"), DC.Browsable(true), DC.Description("Number of pixels in y-direction")]
        public int MatrixY {
            get { return matrixY; }
            set { if (value > 0 && value <= 1024) { matrixY = value; Invalidate(); } }
        }
        [DC.DisplayName("Matrix Size Z"), DC.Category("Size"), DC.Browsable(true), DC.Description("Number of pixels in z-direction")]
        public int MatrixZ {
            get { return matrixZ; }
            set { if (value > 0 && value <= 1024) { matrixZ = value; Invalidate(); } }
        }
        [DC.DisplayName("Matrix Size T"), DC.Category("Size"), DC.Browsable(true), DC.Description("Number of frames")]
        public int MatrixT {
            get { return matrixT; }
            set { if (value > 0 && value <= 1024) { matrixT = value; Invalidate(); } }
        }

        [DC.DisplayName("Position Offset X [mm]"), DC.Category("Position"), DC.Browsable(true), DC.Description("Offset in x-direction")]
        public double PosX {
            get { return posX; }
            set { posX = value; Invalidate(); }
        }
        [DC.DisplayName("Position Offset Y [mm]"), DC.Category("Position"), DC.Browsable(true), DC.Description("Offset in y-direction")]
        public double PosY {
            get { return posY; }
            set { posY = value; Invalidate(); }
        }
        [DC.DisplayName("Position Offset Z [mm]"), DC.Category("Position"), DC.Browsable(true), DC.Description("Offset in z-direction")]
        public double PosZ {
            get { return posZ; }
            set { posZ = value; Invalidate(); }
        }

        [DC.DisplayName("Resolution X [mm]"), DC.Category("Resolution"), DC.Browsable(true), DC.Description("Resolution in x-direction")]
        public double DX {
            get { return dX; }
            set { if (value > 0) { dX = value; Invalidate(); } }
        }
        [DC.DisplayName("Resolution Y [mm]"), DC.Category("Resolution"), DC.Browsable(true), DC.Description("Resolution in y-direction")]
        public double DY {
            get { return dY; }
            set { if (value > 0) { dY = value; Invalidate(); } }
        }
        [DC.DisplayName("Resolution Z [mm]"), DC.Category("Resolution"), DC.Browsable(true), DC.Description("Resolution in z-direction")]
        public double DZ {
            get { return dZ; }
            set { if (value > 0) { dZ = value; Invalidate(); } }
        }
        [DC.DisplayName("Resolution T [s]"), DC.Category("Resolution"), DC.Browsable(true), DC.Description("Time step between frames in seconds")]
        public double DT {
            get { return dT; }
            set { if (value > 0) { dT = value; Invalidate(); } }
        }

        [DC.DisplayName("Rotation Axis X"), DC.Category("Rotation"), DC.Browsable(true), DC.Description("Rotation axis x-direction (not normalized)")]
        public double RotX {
            get { return rotX; }
            // Axis components are unrestricted because Evaluate normalises the axis, so (0, 0, 2)
            // and (0, 0, 1) give the same rotation.
            set { rotX = value; Invalidate(); }
        }
        [DC.DisplayName("Rotation Axis Y"), DC.Category("Rotation"), DC.Browsable(true), DC.Description("Rotation axis y-direction (not normalized)")]
        public double RotY {
            get { return rotY; }
            set { rotY = value; Invalidate(); }
        }
        [DC.DisplayName("Rotation Axis Z"), DC.Category("Rotation"), DC.Browsable(true), DC.Description("Rotation axis z-direction (not normalized)")]
        public double RotZ {
            get { return rotZ; }
            set { rotZ = value; Invalidate(); }
        }
        [DC.DisplayName("Rotation Angle [degrees]"), DC.Category("Rotation"), DC.Browsable(true), DC.Description("Rotation angle around the rotation axis in degrees")]
        public double RotAngle {
            get { return rotAngle; }
            set { rotAngle = value; Invalidate(); }
        }

        #endregion

        #region Constructor

        public NodeImageCreate() {
            Name = "Create";
            NodeVersion = "1.0";
            Description = imageName;
            ToolTip = "Creates a new image based on user settings.";

            // Builds the first set of ports: a float "Out" port and no "Metadata" input, since cmd
            // starts false.
            UpdateIO();
        }

        #endregion

        #region Functions

        public override void Evaluate() {

            // The axis is scaled to unit length before it reaches the versor transform, which
            // expects a unit axis.
            Vector3 rotAxis = new Vector3(RotX, RotY, RotZ).Normalize();

            itk.simple.VersorRigid3DTransform transform = new itk.simple.VersorRigid3DTransform();
            // The angle is converted from degrees to radians: 90 becomes π/2, about 1.5708.
            transform.SetRotation(new itk.simple.VectorDouble(rotAxis.ToArray()), rotAngle * Math.PI / 180.0);

            // GetMatrix returns the 3 × 3 rotation as nine values, passed to Matrix3 in the order
            // returned.
            var mat = transform.GetMatrix();
            Matrix3 directions = new LinearAlgebra.Matrix3(mat[0], mat[1], mat[2], mat[3], mat[4], mat[5], mat[6], mat[7], mat[8]);

            // Frame i is stamped at i × dT, so 3 frames with dT = 1.5 get 0, 1.5 and 3 seconds.
            var timesTable = new TimeSpan[matrixT];
            for (int i = 0; i < matrixT; i++) {
                timesTable[i] = TimeSpan.FromSeconds(i * dT);
            }

            // md stays null when not cloning and is passed to CreateEmpty as null.
            MetaData md = null;
            if (cmd) {
                // This input exists only because UpdateIO adds it while cmd is true. Only its
                // metadata is read; its voxels are ignored.
                md = Inputs["Metadata"].GetValue<Image4D>().Metadata.Clone();
            }

            // Every case passes the same geometry and timing. For any other type no value is set,
            // but outputs are still marked ready.
            switch (IType) {
                case Image4D.ImageType.Complex:
                    Outputs["Out"].SetValue(Image4DComplex.CreateEmpty(imageName, matrixX, matrixY, matrixZ, matrixT, dX, dY, dZ, new Vector3(posX, posY, posZ), directions, md, timesTable)); break;
                case Image4D.ImageType.Image:
                    Outputs["Out"].SetValue(Image4DFloat.CreateEmpty(imageName, matrixX, matrixY, matrixZ, matrixT, dX, dY, dZ, new Vector3(posX, posY, posZ), directions, md, timesTable)); break;
                case Image4D.ImageType.Mask:
                    Outputs["Out"].SetValue(Image4DBool.CreateEmpty(imageName, matrixX, matrixY, matrixZ, matrixT, dX, dY, dZ, new Vector3(posX, posY, posZ), directions, md, timesTable)); break;
                case Image4D.ImageType.Vector:
                    Outputs["Out"].SetValue(Image4DVector3.CreateEmpty(imageName, matrixX, matrixY, matrixZ, matrixT, dX, dY, dZ, new Vector3(posX, posY, posZ), directions, md, timesTable)); break;
                default:
                    break;
            }
            SetAllOutputsReady();
        }

        public void UpdateIO() {
            // Every port is removed first, so switching type or toggling cmd never leaves a port
            // of the old type behind.
            RemoveAllIO();
            switch (IType) {
                case Image4D.ImageType.Complex:
                    AddOutput<Image4DComplex>("Out"); break;
                case Image4D.ImageType.Image:
                    AddOutput<Image4DFloat>("Out"); break;
                case Image4D.ImageType.Mask:
                    AddOutput<Image4DBool>("Out"); break;
                case Image4D.ImageType.Vector:
                    AddOutput<Image4DVector3>("Out"); break;
                default:
                    break;
            }
            // The "Metadata" input is added only while cmd is true, and its element type follows
            // MType.
            if (cmd) {
                switch (MType) {
                    case Image4D.ImageType.Complex:
                        AddInput<Image4DComplex>("Metadata"); break;
                    case Image4D.ImageType.Image:
                        AddInput<Image4DFloat>("Metadata"); break;
                    case Image4D.ImageType.Mask:
                        AddInput<Image4DBool>("Metadata"); break;
                    case Image4D.ImageType.Vector:
                        AddInput<Image4DVector3>("Metadata"); break;
                    default:
                        break;
                }
            }
            AddFieldInputs();
        }

        #endregion

    }

}
