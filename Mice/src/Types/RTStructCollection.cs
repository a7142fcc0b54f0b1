using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Utility;
using StringUtils = Mice.Utility.StringUtils;
using Mice.Utility.Settings;

namespace Mice.Types
{
    internal class RTStructCollectionIODescriptior : NodeIOColorDescriptor
    {
        public RTStructCollectionIODescriptior()
        {
            IOColor = System.Drawing.Color.OrangeRed;
            IOType = typeof(RTStructCollection);
            Name = "RT-Struct Collection";
        }
    }

    /// <summary>
    /// Ordered list; name lookups return matches in this order.
    /// </summary>
    internal class RTStructCollection
    {
        public List<RTStruct> RTStructs;

        /// <summary>
        /// Create an empty collection
        /// </summary>
        public RTStructCollection()
        {
            RTStructs = new List<RTStruct>();
        }

        /// <summary>
        /// Returns the first struct with a name matching the filter
        /// </summary>
        /// <param name="name"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="cond"></param>
        /// <returns></returns>
        public RTStruct GetStructByName(string name, bool caseSensitive, StringUtils.ComparatorCondition cond)
        {
            // The first match in list order wins; null means none matched.
            for (int i = 0; i < RTStructs.Count; i++)
            {
                if (StringUtils.StringComparator.Match(name, RTStructs[i].ROIName, cond, caseSensitive))
                {
                    return RTStructs[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a list of all structs with a name matching the filter
        /// </summary>
        /// <param name="name"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="cond"></param>
        /// <returns></returns>
        public List<RTStruct> GetStructsByName(string name, bool caseSensitive, StringUtils.ComparatorCondition cond)
        {
            List<RTStruct> nameEq = new List<RTStruct>();
            for (int i = 0; i < RTStructs.Count; i++)
            {
                if (StringUtils.StringComparator.Match(name, RTStructs[i].ROIName, cond, caseSensitive))
                {
                    nameEq.Add(RTStructs[i]);
                }
            }
            return nameEq;
        }

        /// <summary>
        /// Create a new deep copy of this collection
        /// </summary>
        /// <returns></returns>
        public RTStructCollection Clone()
        {
            RTStructCollection newColl = new RTStructCollection();
            foreach (RTStruct rCoQ in RTStructs)
            {
                newColl.RTStructs.Add(rCoQ.Clone());
            }
            return newColl;
        }

        /// <summary>
        /// Reslices all structures in this collection to the specified reference image plane
        /// </summary>
        /// <param name="refImage"></param>
        /// <param name="minArea"></param>
        /// <param name="node"></param>
        public void ReSliceToReference(Image4D refImage, double minArea = 0.01, Node node = null)
        {
            // Only the image's Z direction is passed as slice normal, along with its position,
            // spacing and size.
            this.ReSlice(refImage.Position, refImage.VoxelSize, refImage.DirectionZ, refImage.Size, minArea, node);
        }

        /// <summary>
        /// Reslices all structures in this collection to the specified image plane
        /// </summary>
        /// <param name="position"></param>
        /// <param name="voxelSize"></param>
        /// <param name="normal"></param>
        /// <param name="size"></param>
        /// <param name="minArea"></param>
        /// <param name="node"></param>
        public void ReSlice(Vector3 position, Vector3 voxelSize, Vector3 normal, int[] size, double minArea = 0.01, Node node = null)
        {
            // One progress step per struct.
            if (node != null) node.SetMaxProgressSteps(RTStructs.Count);
            List<RTStruct> newSlices = new List<RTStruct>();
            foreach (RTStruct roi in RTStructs)
            {
                // Aborting returns before the swap below, so the collection keeps all its original
                // structs.
                if (node != null && node.Aborting) return;
                RTStruct newRoi = roi.Reslice(position, voxelSize, normal, size, minArea);
                if (newRoi != null)
                {
                    newSlices.Add(newRoi);
                }
                if (node != null) node.ProgressStep();
            }
            // The list is replaced only after all structs are done; structs that resliced to null
            // disappear.
            RTStructs = newSlices;
        }

        /// <summary>
        /// Optimize all structures in parallel
        /// </summary>
        /// <param name="maxNorm"></param>
        /// <param name="iterations"></param>
        public void Optimize(double maxNorm, int iterations)
        {
            // Runs each struct on its own thread; this is safe only while Optimize touches nothing
            // but its own struct.
            Parallel.ForEach(this.RTStructs, (structure) =>
            {
                structure.Optimize(maxNorm, iterations);
            });
        }

        /// <summary>
        /// Creates a checksum based on all contour data
        /// </summary>
        /// <returns></returns>
        public string GetChecksum()
        {
            List<byte> allBytes = new List<byte>();
            foreach (RTStruct s in RTStructs)
            {
                // Vertex order follows dictionary and polygon order, so the same geometry stored
                // in a different order gives a different hash.
                foreach (Vector3 v in s.GetAllPoints().ToArray())
                {
                    // Raw double bytes in machine byte order, so -0.0 and 0.0, or tiny rounding
                    // differences, change the hash.
                    allBytes.AddRange(BitConverter.GetBytes(v[0]));
                    allBytes.AddRange(BitConverter.GetBytes(v[1]));
                    allBytes.AddRange(BitConverter.GetBytes(v[2]));
                }
            }

            return CryptoHelper.ComputeSha256Hash(allBytes.ToArray());
        }

        /// <summary>
        /// Creates a checksum for metadata, ONLY!!! Not data
        /// </summary>
        /// <returns></returns>
        public string GetMetadataChecksum()
        {
            List<byte> allBytes = new List<byte>();
            foreach (RTStruct s in RTStructs)
            {
                // The fields are joined with no separator, so "a"+"1" and "a1"+"" give the same
                // bytes; ASCII turns non-ASCII characters into '?'.
                allBytes.AddRange(System.Text.Encoding.ASCII.GetBytes(s.ROIName + s.Tag + s.ROINumber.ToString() + s.InterpretedType.ToString()));
            }

            return CryptoHelper.ComputeSha256Hash(allBytes.ToArray());
        }
    }
}
