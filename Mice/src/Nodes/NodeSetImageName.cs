/*
 * Outputs a copy of the input image that carries a new name, leaving the incoming image object
 * unchanged. The Image Type property decides which typed input and output ports exist. Evaluate
 * switches on the same field to cast and clone the image as that concrete type before renaming it.
 * The port set and the cast therefore depend on each other, and both must change together when a
 * new type is handled.
 */
using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeSetImageName:Node
    {
        #region Properties

        private Image4D.ImageType iType = Image4D.ImageType.Image;

        [DisplayName("Image Type"), Category("Rename"), Browsable(true),
        Description("Select the input and output image type.")]
        public Image4D.ImageType IType
        {
            get { return iType; }
            set
            {
                iType = value;
                Invalidate();
                UpdateIOs();
            }
        }

        private string newName = "";
        [DisplayName("New Name"), Category("Rename"), Browsable(true),
        Description("Set the new name.")]
        public string NewName
        {
            get { return newName; }
            set
            {
                newName = value;
                Invalidate();
            }
        }
        #endregion Properties

        public NodeSetImageName()
        {
            Name = "Rename";
            NodeVersion = "1.0";
            // Assigned through the property so that UpdateIOs creates the ports during
            // construction.
            IType = Image4D.ImageType.Image;
        }

        private void UpdateIOs()
        {
            RemoveAllIO();
            switch (iType)
            {
                case Image4D.ImageType.Mask:
                    this.AddInput<Image4DBool>("Image");
                    this.AddOutput<Image4DBool>("Image");
                    break;
                case Image4D.ImageType.Image:
                    this.AddInput<Image4DFloat>("Image");
                    this.AddOutput<Image4DFloat>("Image");
                    break;
                case Image4D.ImageType.Complex:
                    this.AddInput<Image4DComplex>("Image");
                    this.AddOutput<Image4DComplex>("Image");
                    break;
                case Image4D.ImageType.Vector:
                    this.AddInput<Image4DVector3>("Image");
                    this.AddOutput<Image4DVector3>("Image");
                    break;
            }
            // Called after RemoveAllIO and the image ports, so the field inputs are added again
            // each time the type changes.
            AddFieldInputs();
        }

        public override void Evaluate()
        {
            // Read through the base type; the switch below recovers the concrete type that iType
            // selects.
            Image4D inputImage = Inputs["Image"].GetValue<Image4D>();
            switch (iType)
            {
                case Image4D.ImageType.Mask:
                    // The as cast gives a non-null image only when the incoming object really is
                    // the concrete type for this iType. That type matches the input port UpdateIOs
                    // creates for the same value.
                    Image4DBool mask = inputImage as Image4DBool;
                    // Cloned before renaming so that the renamed image is a separate object from
                    // the one the upstream node produced.
                    mask = mask.Clone();
                    mask.Name = newName;
                    inputImage = mask;
                    break;
                case Image4D.ImageType.Image:
                    Image4DFloat img = inputImage as Image4DFloat;
                    img = img.Clone();
                    img.Name = newName;
                    inputImage = img;
                    break;
                case Image4D.ImageType.Complex:
                    Image4DComplex complex = inputImage as Image4DComplex;
                    complex = complex.Clone();
                    complex.Name = newName;
                    inputImage = complex;
                    break;
                case Image4D.ImageType.Vector:
                    Image4DVector3 vector = inputImage as Image4DVector3;
                    vector = vector.Clone();
                    vector.Name = newName;
                    inputImage = vector;
                    break;
            }
            // The renamed clone goes out. For an iType outside the four cases, the input object
            // itself is passed on without renaming.
            Outputs["Image"].SetValue(inputImage);
            SetAllOutputsReady();
        }
    }
}
