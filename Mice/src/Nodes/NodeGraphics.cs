/*
 * Holds the drawing state of one node: pre-rendered bitmaps keyed by zoom scale, the rectangles of
 * its input and output connectors, its colors and its position. Assigning Scale picks the bitmap
 * stored for that exact scale as MainMap, so a map for that scale must already be in MipMaps.
 * Setup empties all three dictionaries and resets the bounds and position.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Mice.Types;

using Mice;

namespace Mice.Nodes
{
    class NodeGraphics : IDisposable
    {
        //Stuff for drawing the node in any size without rendering it first
        Dictionary<float, Bitmap> MipMaps;
        /// <summary>
        /// Hit areas of each connector, keyed by its NodeIO.
        /// </summary>
        Dictionary<NodeIO, Rectangle> InputBounds;
        Dictionary<NodeIO, Rectangle> OutputBounds;

        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }

        public float Scale 
        { 
            get { return scale; } 
            set 
            {
                scale = value;
                UpdateScale();
            } 
        }
        float scale;

        public Bitmap MainMap { get; set; }
        public Rectangle Bounds { get; set; }
        public Point Position { get; set; }
        public bool Initialized { get; private set; }

        public NodeGraphics() 
        { 
            MipMaps = new Dictionary<float,Bitmap>();
            InputBounds = new Dictionary<NodeIO,Rectangle>();
            OutputBounds = new Dictionary<NodeIO,Rectangle>();
        }
        /// <summary>
        /// Float keys match only by exact equality; an absent scale makes the dictionary indexer
        /// throw KeyNotFoundException.
        /// </summary>
        void UpdateScale()
        {
            MainMap = MipMaps[scale];
        }

        public void Setup(Node node)
        {
            Bounds = new Rectangle();
            Position = new Point();
            MipMaps.Clear();
            InputBounds.Clear();
            OutputBounds.Clear();
        }

        /// <summary>
        /// Font sizes grow linearly with scale; at 0.5 the title font is 11 and the output name
        /// font is 9.
        /// </summary>
        void GenerateMaps(Node node, float scale)
        {
            Font TitleFont = new Font("Arial", 22*scale,FontStyle.Bold);
            Font InputNameFont = new Font("Arial", 20*scale,FontStyle.Bold);
            Font OutputNameFont = new Font("Arial", 18*scale,FontStyle.Bold);

            Font InputSettingNameFont = new Font("Arial", 18*scale,FontStyle.Regular);
            Font InputSettingValueFont = new Font("Franklin Gothic", 18*scale,FontStyle.Regular);
            Font DescriptionFont = new Font("Arial Unicode MS", 18*scale,FontStyle.Regular);

        }

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
