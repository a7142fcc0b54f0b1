/*
 * Defines a node whose settings describe a 3D affine transform: centre, translation, rotation (two
 * axis values, an angle and a degrees flag) and a scale factor. It has a single AffineTransform
 * output named "Out". Every property setter stores its value and then calls Invalidate. Evaluate
 * constructs a three-dimensional ITK AffineTransform and marks all outputs ready.
 */
using Mice.Types;
using DevExpress.XtraEditors.Repository;
using Mice.Utility.UI;
using itk.simple;

namespace Mice.Nodes
{
    class NodeGenerateTransform : Node
    {
        /// <summary>
        /// Centre coordinates, edited through CX, CY and CZ; they start at 0.
        /// </summary>
        double cX;
        double cY;
        double cZ;
        /// <summary>
        /// Translation components, edited through TX, TY and TZ; they start at 0.
        /// </summary>
        double tX;
        double tY;
        double tZ;
        /// <summary>
        /// Shown in the property grid as "Angle in Degrees"; it starts false.
        /// </summary>
        bool rAD;
        /// <summary>
        /// The two rotation axis values and the rotation angle, edited through RA1, RA2 and RAng.
        /// </summary>
        double rA1;
        double rA2;
        double rAng;
        /// <summary>
        /// Scale factor, set to 1 in the constructor, while every other setting starts at 0.
        /// </summary>
        double sF;

        [System.ComponentModel.DisplayName("Center X"), System.ComponentModel.Category("Center"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double CX {
            get { return cX; }
            set {
                cX = value;
                Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Center Y"), System.ComponentModel.Category("Center"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double CY {
            get { return cY; }
            set {
                cY = value;
                Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Center Z"), System.ComponentModel.Category("Center"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double CZ {
            get { return cZ; }
            set {
                cZ = value;
                Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Translate X"), System.ComponentModel.Category("Translate"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double TX {
            get { return tX; }
            set {
                tX = value;
                Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Translate Y"), System.ComponentModel.Category("Translate"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double TY {
            get { return tY; }
            set {
                tY = value;
                Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Translate Z"), System.ComponentModel.Category("Translate"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double TZ {
            get { return tZ; }
            set {
                tZ = value;
                Invalidate();
            }
        }
        /// <summary>
        /// The display name frames this flag as whether RAng is given in degrees.
        /// </summary>
        [System.ComponentModel.DisplayName("Angle in Degrees"), System.ComponentModel.Category("Rotate"), System.ComponentModel.Browsable(true)]
        public bool RAD {
            get { return rAD; }
            set {
                rAD = value;
                Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Axis 1"), System.ComponentModel.Category("Rotate"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double RA1 {
            get { return rA1; }
            set {
                rA1 = value;
                Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Axis 2"), System.ComponentModel.Category("Rotate"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double RA2 {
            get { return rA2; }
            set {
                rA2 = value;
                Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Angle"), System.ComponentModel.Category("Rotate"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double RAng {
            get { return rAng; }
            set {
                rAng = value;
                Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Factor"), System.ComponentModel.Category("Scale"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("")]
        public double SF {
            get { return sF; }
            set {
                sF = value;
                Invalidate();
            }
        }

        /// <summary>
        /// AllowInMenu is false, and a literature reference to ITK is registered for the node.
        /// </summary>
        public NodeGenerateTransform() {
            Name = "Affine Transform";

            NodeVersion = "0.1";

            AllowInMenu = false;

            AddOutput<AffineTransform>("Out");

            // Assigns the field directly, so the initial factor of 1 does not go through SF's
            // setter or its Invalidate call.
            sF = 1;

            // Add literature reference
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate() {
            // SimpleITK's AffineTransform(3) constructor creates a 3D transform.
            AffineTransform t = new AffineTransform(3);
            // All outputs are marked ready after the transform is built.
            SetAllOutputsReady();
        }
    }
}
