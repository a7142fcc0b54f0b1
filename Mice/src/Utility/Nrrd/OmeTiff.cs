/*
 * Reads OME-TIFF metadata and pixel planes into float volumes. OpenHeader loads the TIFF through
 * System.Drawing and parses the embedded OME-XML from one property item. ProcessHeader then turns
 * each Image/Pixels element into an OmeTiffImage whose channels list the planes (file, IFD, Z, T,
 * C) they own. Read must follow OpenHeader: it sets the progress maximum to NumFiles, the count of
 * plane entries made while processing, then builds every image. Each channel yields one
 * Image4DFloat, and all are returned in one flat list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Mice.Types;

namespace Mice.Utility.Nrrd
{
    class OmeTiff
    {
        /// <summary>
        /// Counts plane entries added to channels. A plane listed under several channels counts
        /// once per channel, which matches the one progress step each read makes.
        /// </summary>
        public int NumFiles;
        public XElement Header { get; set; }
        public string Directory { get; set; }
        public List<OmeTiffImage> Images = new List<OmeTiffImage>();

        public List<Image4DFloat> Read(Mice.Nodes.Node node)
        {
            var result = new List<Image4DFloat>();
            node.SetMaxProgressSteps(NumFiles);
            foreach (var item in Images)
            {
                item.Build(node);
                foreach (var image in item.Images)
                    result.Add(image);
            }
            return result;
        }

        public static OmeTiff OpenHeader(string filename)
        {
            var ome = new OmeTiff();

            var tif = new Bitmap(filename);
            var fileInformation = new FileInfo(filename);
            ome.Directory = fileInformation.DirectoryName;

            // Header comes from the property whose id prints as hex 10e. If several match, the
            // last wins; if none match, Header stays null and ProcessHeader throws.
            foreach (var el in tif.PropertyItems)
            {
                if (el.Id.ToString("x") == "10e")
                {
                    // The final byte of the property value is left out before the text is parsed
                    // as XML.
                    ome.Header = XElement.Parse(Encoding.Default.GetString(el.Value, 0, el.Len - 1));
                }
            }

            ome.ProcessHeader();

            return ome;
        }

        void ProcessHeader()
        {
            // Only direct children of the root named Image are read. Names are compared by local
            // name, so the XML namespace does not matter.
            foreach (var item in this.Header.Elements())
            {
                if (item.Name.LocalName == "Image")
                {
                    // LogicalChannel elements that come before the Image's Pixels element become
                    // channels of that image. Ones that come after are not added to it.
                    var logicalChannels = new List<OmeTiffChannel>();
                    foreach (var el in item.Elements())
                    {
                        if (el.Name.LocalName == "LogicalChannel")
                        {
                            logicalChannels.Add(new OmeTiffChannel(el.Attribute("Name").Value, int.Parse(el.Attribute("SamplesPerPixel").Value), el.Attribute("Type").Value));
                        }
                        if (el.Name.LocalName == "Pixels")
                        {
                            var img = new OmeTiffImage(item.Attribute("ID").Value, item.Attribute("Name").Value, int.Parse(el.Attribute("SizeX").Value), int.Parse(el.Attribute("SizeY").Value), int.Parse(el.Attribute("SizeZ").Value), int.Parse(el.Attribute("SizeT").Value), int.Parse(el.Attribute("SizeC").Value));
                            img.LogicalChannels = logicalChannels;
                            foreach (var channel in logicalChannels)
                            {
                                img.Channels.Add(channel);
                            }

                            foreach (var sub in el.Elements())
                            {
                                if (sub.Name.LocalName == "Channel")
                                {
                                    // Channel elements take their value type from the enclosing
                                    // Pixels element's Type attribute.
                                    img.Channels.Add(new OmeTiffChannel(sub.Attribute("ID").Value, int.Parse(sub.Attribute("SamplesPerPixel").Value), el.Attribute("Type").Value));
                                }
                                if (sub.Name.LocalName == "TiffData")
                                {
                                    // Missing FirstZ, FirstC, FirstT or IFD attributes default to
                                    // 0.
                                    var z = sub.Attribute("FirstZ") != null ? int.Parse(sub.Attribute("FirstZ").Value) : 0;
                                    var c = sub.Attribute("FirstC") != null ? int.Parse(sub.Attribute("FirstC").Value) : 0;
                                    var t = sub.Attribute("FirstT") != null ? int.Parse(sub.Attribute("FirstT").Value) : 0;
                                    var ifd = sub.Attribute("IFD") != null ? int.Parse(sub.Attribute("IFD").Value) : 0;
                                    foreach (var uuid in sub.Elements())
                                    {
                                        if (uuid.Name.LocalName == "UUID")
                                        {
                                            foreach (var channel in img.Channels)
                                            {
                                                // A plane is attached to every channel whose ID ends
                                                // with the digits of FirstC, e.g. ID "Channel:0:2"
                                                // receives planes with FirstC 2. Each UUID child
                                                // names the file that holds the plane.
                                                if (channel.ID.EndsWith(c.ToString()))
                                                {
                                                    channel.Files.Add(new OmeTiffFile(Path.Combine(Directory, uuid.Attribute("FileName").Value), img.SizeX, img.SizeY, z, t, c, ifd));
                                                    NumFiles++;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            Images.Add(img);
                        }
                    }
                }
            }
        }
    }
}
