/*
 * Imports a whole-slide image as three float channels at a chosen zoom level. Evaluate reads the
 * file through OpenSlideImageIO, either whole or, when the optional Subregion input is connected,
 * only the window given by that image's position and size. Each of the three returned planes is
 * copied into a new single-slice, single-frame image sharing the first plane's size, voxel spacing
 * and position with identity orientation. These are published on R, G and B. Setting File also
 * sets the node's Description to the bare file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mice.LinearAlgebra;
using Mice.Types;

using Rennovia.Images.IO;

using System.IO;
using System.ComponentModel;
using System.Drawing;

namespace Mice.Nodes
{
    /// <summary>
    /// Reads whole-slide images as red, green and blue channels.
    /// </summary>
    class NodeReadOpenSlide : Node
    {
        /// <summary>
        /// The current path of the opened slide
        /// </summary>
        private string file = "";

        /// <summary>
        /// The current path of the opened slide
        /// </summary>
        [Category("Import")]
        [Browsable(true)]
        [ReadOnly(false)]
        public FileString File
        {
            get { return (FileString)file; }
            set
            {
                file = (string)value;
                // Keeps the text after the last platform directory separator, so
                // "data/slides/a.svs" on a '/' platform gives "a.svs".
                Description = file.Split(System.IO.Path.DirectorySeparatorChar).Last();
                Redraw();
                Invalidate();
            }
        }

        /// <summary>
        /// The zoom level to read the image in
        /// </summary>
        private int level = 5;
        
        /// <summary>
        /// The zoom level to read the image in.
        /// </summary>
        [DisplayName("Zoom Level")]
        [Category("Import")]
        [Description("Sets the zoom level to read the image in, 0 is the highest resolution image available " +
                     "but might use a lot of memory.")]
        [Browsable(true)]
        public int Level
        {
            get { return level; }
            set
            {
                // Negative levels are ignored and the previous level stays; no upper bound is
                // checked here.
                if (value >= 0)
                {
                    level = value;                   
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Default node constructor
        /// </summary>
        public NodeReadOpenSlide()
        {
            Name = "Image";
            AllowInMenu = false;
            NodeVersion = "0.1";

            NodeType = NodeTypes.Import;

            //Change the color of the node
            FillColor = Color.FromArgb(78, 94, 53);

            AddOutput<Types.Image4DFloat>("R");
            AddOutput<Types.Image4DFloat>("G");
            AddOutput<Types.Image4DFloat>("B");
            AddInputOptional<Types.Image4DFloat>("Subregion");

            References.Add("Adam Goode, Benjamin Gilbert, Jan Harkes, Drazen Jukic, M.Satyanarayanan. 'OpenSlide: A Vendor-Neutral Software Foundation for Digital Pathology' Journal of Pathology Informatics 2013, 4:27");

            Redraw();
        }

        #region Evaluate_Function
        /// <summary>
        /// Evaluation function for the node
        /// </summary>
        public override void Evaluate()
        {
            Rennovia.Images.Image4DFloat[] images = null;
            if (!Inputs["Subregion"].HasConnectedNodes())
            {
                images = OpenSlideImageIO.Read((string)File, level);
            }
            else
            {
                    // Only the subregion's geometry is used: Position[0] and Position[1] are
                    // truncated to int and, with Width and Height, give the window to read; its
                    // voxels are ignored.
                    var subImage = Inputs["Subregion"].GetValue<Image4DFloat>();
                    images = OpenSlideImageIO.Read((string)File, level, (int)subImage.Position[0], (int)subImage.Position[1], subImage.Width, subImage.Height);
            }

            // The code indexes three returned planes as red, green and blue; G and B take R's
            // size, spacing and position, so all three outputs share the first plane's geometry.
            Image4DFloat imageR = Image4DFloat.CreateEmpty(images[0].Name,
                                                      (int)images[0].SizeX, (int)images[0].SizeY,
                                                      1, 1,
                                                      images[0].VoxelSizeX, images[0].VoxelSizeY, images[0].VoxelSizeZ,
                                                      new Vector3(images[0].Position[0], images[0].Position[1], images[0].Position[2]), Matrix3.Identity,
                                                      null);

            Image4DFloat imageG = imageR.CloneEmpty(images[1].Name);
            Image4DFloat imageB = imageR.CloneEmpty(images[2].Name);

            // Each plane's values are copied flat from index 0 into the matching channel, so each
            // is expected to match R's SizeX by SizeY layout.
            images[0].GetArray().CopyTo(imageR.GetArray(), 0);
            images[1].GetArray().CopyTo(imageG.GetArray(), 0);
            images[2].GetArray().CopyTo(imageB.GetArray(), 0);

            Outputs["R"].SetValue(imageR);
            Outputs["G"].SetValue(imageG);
            Outputs["B"].SetValue(imageB);
            SetAllOutputsReady();
        }
        #endregion Evaluate_Function
    }
}
