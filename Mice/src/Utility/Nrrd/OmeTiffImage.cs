/*
 * Holds the dimensions and channels of one OME Image. Build reads each channel into its own SizeX
 * x SizeY x SizeZ x SizeT volume and appends it to Images.
 */
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using System.Collections.Generic;

namespace Mice.Utility.Nrrd
{
    class OmeTiffImage
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int SizeX { get; set; }
        public int SizeY { get; set; }
        public int SizeZ { get; set; }
        public int SizeT { get; set; }
        public int SizeC { get; set; }

        public List<OmeTiffChannel> Channels = new List<OmeTiffChannel>();
        /// <summary>
        /// Holds the same LogicalChannel entries that ProcessHeader also copied into Channels.
        /// </summary>
        public List<OmeTiffChannel> LogicalChannels = new List<OmeTiffChannel>();

        public List<Image4DFloat> Images = new List<Image4DFloat>();
        public OmeTiffImage(string id, string name, int x, int y, int z, int t, int c)
        {
            Name = name;
            ID = id;
            SizeX = x;
            SizeY = y;
            SizeZ = z;
            SizeT = t;
            SizeC = c;
        }

        /// <summary>
        /// Calling Build again appends a second set of volumes rather than replacing the first.
        /// </summary>
        public void Build(Node node)
        {
            foreach (var channel in Channels)
            {
                Images.Add(channel.Read(Name, SizeX, SizeY, SizeZ, SizeT, node));
            }
        }
    }
}
