/*
 * One channel of an OME-TIFF image; Read fills a single volume with every plane listed in Files.
 * Planes are grouped by file name so each TIFF is decoded only once. Each plane then copies its
 * frame into the volume and advances node's progress by one step.
 */
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Mice.Utility.Nrrd
{
    class OmeTiffChannel
    {
        public List<OmeTiffFile> Files = new List<OmeTiffFile>();
        public string ID { get; set; }
        public int SamplesPerPixel { get; set; }
        public string ValueType { get; set; }

        public OmeTiffChannel(string id, int samples, string type)
        {
            ID = id;
            SamplesPerPixel = samples;
            ValueType = type;
        }

        public Image4DFloat Read(string name, int x, int y, int z, int t, Node node)
        {
            var files = new Dictionary<string, List<OmeTiffFile>>();
            foreach (var file in Files)
            {
                if (!files.ContainsKey(file.FileName))
                    files.Add(file.FileName, new List<OmeTiffFile>());
                files[file.FileName].Add(file);
            }
            // The volume gets unit voxel size, zero origin and identity orientation. Its name
            // joins the channel ID and the image name.
            var Image = Image4DFloat.CreateEmpty(ID + " " + name, x, y, z, t, 1, 1, 1, Vector3.Zero, Matrix3.Identity);
            foreach (var item in files)
            {
                TiffBitmapDecoder im;
                try
                {
                    im = new TiffBitmapDecoder(new Uri(item.Key), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                }
                catch
                {
                    // If opening fails, the tif/tiff ending is switched: a trailing run of f's is
                    // cut to one (".tiff" becomes ".tif"), otherwise an f is appended. A second
                    // failure propagates to the caller.
                    if (item.Key.EndsWith("ff"))
                        im = new TiffBitmapDecoder(new Uri(item.Key.TrimEnd('f') + "f"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    else
                        im = new TiffBitmapDecoder(new Uri(item.Key + "f"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    //Error opening file
                }
                foreach (var f in item.Value)
                {
                    f.Read(im, Image, false, SamplesPerPixel, ValueType);
                    node.ProgressStep();
                }
            }
            return Image;
        }
    }
}
