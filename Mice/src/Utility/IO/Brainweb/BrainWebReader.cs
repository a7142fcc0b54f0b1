/*
 * Builds per-voxel tissue parameter maps from a BrainWeb phantom. The constructor loads one
 * tissue-fraction volume per tissue from gzipped raw files, and a copied DataTable supplies the
 * per-tissue values that GetValue looks up. Each map method adds membership fraction (byte/255)
 * times a tissue value into a fresh template on the same 362x434x362 grid. T1, T2, T2* and the
 * kinetic maps are weighted by proton density, so they first make sure the cached PD map exists.
 * That cache stays in place until ClearProtonDensity is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading.Tasks;
using Mice.LinearAlgebra;
using Mice.Types;
using static Mice.Utility.ITK.ITKEnumHelper;
using itk.simple;

namespace Mice.Utility.IO.Brainweb
{
    class BrainWebReader
    {
        /// <summary>
        /// Maps each tissue name to its fraction volume. The keys are the names in the
        /// constructor's files dictionary, and callers must pass exactly these names in their
        /// tissue collections.
        /// </summary>
        Dictionary<string, Uint8Containiner3D> phantomImages;
        /// <summary>
        /// Private copy of the caller's table, so later edits to the original do not change
        /// looked-up values. Rows are matched on their first column.
        /// </summary>
        DataTable table;
        /// <summary>
        /// Cached proton density map shared by all the map methods; null means it has not been
        /// computed yet.
        /// </summary>
        Image4DFloat PD;
        string phantomName;

        public BrainWebReader(string phantomName, DataTable t)
        {
            table = t.Copy();
            this.phantomName = phantomName;

            phantomImages = new Dictionary<string, Uint8Containiner3D>();
            // Phantom files are resolved relative to the running assembly's folder, in a subfolder
            // named after the phantom.
            string basepath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + @"\External\Brainweb\"+ phantomName + @"\";
            string prefix = phantomName.ToLower() + "_";
            string suffix = "_v.rawb.gz";
            Dictionary<string, string> files = new Dictionary<string, string>
            {
                { "Background", basepath + prefix + "bck"      + suffix},
                { "CSF", basepath + prefix + "csf"        + suffix},
                { "Dura Mater", basepath + prefix + "dura"     + suffix},
                { "Fat", basepath + prefix + "fat"      + suffix},
                { "Connective", basepath + prefix + "fat2"     + suffix},
                { "Gray Matter", basepath + prefix + "gm"       + suffix},
                { "Bone Marrow", basepath + prefix + "marrow"   + suffix},
                { "Muscles Skin", basepath + prefix + "muscles_skin" + suffix},
                { "Muscles", basepath + prefix + "muscles"    + suffix},
                { "Skull", basepath + prefix + "skull"      + suffix},
                { "Vessels", basepath + prefix + "vessels"   + suffix},
                { "White Matter", basepath + prefix + "wm"       + suffix},

            };

            // Files load concurrently. Dictionary is not thread-safe, so each insert locks it. A
            // missing or unreadable file surfaces from Parallel.ForEach as an AggregateException.
            Parallel.ForEach(files, kvp => {
                Uint8Containiner3D image = new Uint8Containiner3D(362, 434, 362);
                image = ReadRaw(kvp.Value, image);
                lock (phantomImages)
                {
                    phantomImages.Add(kvp.Key, image);
                }
            });
        }

        Image4DFloat GetTemplate(string name)
        {
            // Every map shares this grid and geometry: 0.5 mm-style spacing of 0.5 per axis and a
            // fixed origin, so voxel i means the same point in every map and in the phantom
            // volumes.
            Image4DFloat template = Image4DFloat.CreateEmpty(name, 362, 434, 362);
            template.SetVoxelSize(0.5, 0.5, 0.5);
            template.SetPosition(-90.25, -126.25, -72.25);
            template.Metadata.Add("PatientID", phantomName);
            template.Metadata.Add("PatientName", "Brainweb Phantom");
            // Each template gets its frame-of-reference UID from DicomHelper.GetUID at creation
            // time.
            template.Metadata.Add("FrameOfReferenceUID", Utility.Dicom.DicomHelper.GetUID());
            template.Metadata.Add("PatientPosition", "HFS");

            string dateTime = DateTime.Now.ToString("yyyyMMdd");
            string time = DateTime.Now.ToString("HHmmss");

            template.Metadata.Add("SeriesDate", dateTime);
            template.Metadata.Add("SeriesTime", time);
            return template;
        }

        public void ClearProtonDensity()
        {
            PD = null;
        }

        /// <summary>
        /// Returns the cached map if one exists, whatever tissues are passed now. Call
        /// ClearProtonDensity before requesting a different tissue set.
        /// </summary>
        public Image4DFloat GetProtonDensity(StringCollection tissues)
        {
            if (PD != null) return PD;
            PD = GetTemplate("PD");
            Uint8Containiner3D backgroundImage = phantomImages["Background"];
            foreach (string tissue in tissues)
            {
                Uint8Containiner3D tissueImage = phantomImages[tissue];
                float PDvalue = (float)GetValue(tissue, "pd");

                for (int i = 0; i < PD.Count; i++)
                {
                    // Voxels with any background membership stay at 0. That zero later makes the
                    // weighted maps skip those voxels.
                    if (backgroundImage[i] == 0)
                    {
                        // Example: a voxel byte of 51 (fraction 0.2) for a tissue with pd 0.8 adds
                        // 0.16.
                        PD[i] += tissueImage[i] * PDvalue / 255;
                    }
                }
            }
            return PD;
        }

        public Image4DFloat GetT1(StringCollection tissues)
        {
            // Relaxation times are averaged through their reciprocals in CalculateMapInv. The
            // kinetic parameters below use the direct weighted average.
            return CalculateMapInv("T1", tissues);
        }

        public Image4DFloat GetT2(StringCollection tissues)
        {
            return CalculateMapInv("T2", tissues);
        }

        public Image4DFloat GetT2Star(StringCollection tissues)
        {
            return CalculateMapInv("T2*", tissues);
        }

        public Image4DFloat GetKtrans(StringCollection tissues)
        {
            return CalculateMapNonInv("Ktrans", tissues);
        }

        public Image4DFloat Getve(StringCollection tissues)
        {
            return CalculateMapNonInv("ve", tissues);
        }

        public Image4DFloat Getvp(StringCollection tissues)
        {
            return CalculateMapNonInv("vp", tissues);
        }

        /// <summary>
        /// Fraction-weighted sum of each tissue's X column, with no proton density weighting and no
        /// background mask.
        /// </summary>
        Image4DFloat GetSusceptibility(StringCollection tissues)
        {
            Image4DFloat susceptibility = GetTemplate("Susceptibility");
            foreach (string tissue in tissues)
            {
                Uint8Containiner3D tissueImage = phantomImages[tissue];
                float vSusceptibility = (float)GetValue(tissue, "X");
                for (int i = 0; i < susceptibility.Count; i++)
                {
                    susceptibility[i] += tissueImage[i] * vSusceptibility / 255;
                }
            }
            return susceptibility;
        }
        
        /// <summary>
        /// Computes a PD-weighted average of reciprocals and then inverts it. For a voxel made of a
        /// single tissue, this returns that tissue's value. Example: two tissues at fraction 0.5,
        /// both with PD 1 and T1 values of 1000 and 500, give PD 1 and a sum of 0.0005 + 0.001 =
        /// 0.0015, so T1 is about 666.7.
        /// </summary>
        Image4DFloat CalculateMapInv(string name, StringCollection tissues)
        {
            if (PD == null) GetProtonDensity(tissues);
            Image4DFloat image = GetTemplate(name);
            foreach (string tissue in tissues)
            {
                Uint8Containiner3D tissueImage = phantomImages[tissue];
                float PD2 = (float)GetValue(tissue, "PD");
                float vname = (float)GetValue(tissue, name);
                for (int i = 0; i < image.Count; i++)
                {
                    // Voxels with zero proton density, including background, get no contribution
                    // and keep the value 0.
                    if (PD[i] != 0)
                        image[i] += tissueImage[i] * PD2 / 255 / PD[i] / vname;
                }
            }
            for (int i = 0; i < image.Count; i++)
            {
                // The check against 0 avoids dividing by zero, so voxels that received no
                // contribution stay 0 rather than becoming infinity.
                if (image[i] != 0)
                    image[i] = 1 / image[i];
            }
            return image;
        }

        /// <summary>
        /// Computes the PD-weighted mean of the value. Example: fractions 0.5 and 0.5, PD 1 and 3,
        /// Ktrans 0.1 and 0.2 give PD 2, and the map is 0.5*0.1*1/2 + 0.5*0.2*3/2 = 0.175.
        /// </summary>
        Image4DFloat CalculateMapNonInv(string name, StringCollection tissues)
        {
            if (PD == null) GetProtonDensity(tissues);
            Image4DFloat image = GetTemplate(name);
            foreach (string tissue in tissues)
            {
                Uint8Containiner3D tissueImage = phantomImages[tissue];
                float PD2 = (float)GetValue(tissue, "PD");
                float vname = (float)GetValue(tissue, name);
                for (int i = 0; i < image.Count; i++)
                {
                    if (PD[i] != 0)
                        image[i] += tissueImage[i] * vname / 255 * PD2 / PD[i];
                }
            }
            return image;
        }

        /// <summary>
        /// Returns the named column of the first row whose first column equals the tissue name. The
        /// string is parsed with Double.Parse, which uses the current culture.
        /// </summary>
        double GetValue(string tissue, string value)
        {
            if (tissue == "Background")
            {
                // The background volume's properties are stored under the row name Air.
                tissue = "Air";
            }
            foreach (DataRow row in table.Rows)
            {
                if (row.ItemArray[0].ToString() == tissue)
                {
                    return Double.Parse(row[value].ToString());
                }
            }
            // This is reached only when no row matches the tissue. An unknown column name makes
            // the row indexer throw instead.
            throw new Exception("Tissue or value not found");
        }

        /// <summary>
        /// Element (i,j) comes from index i+3j, so each consecutive triple of the vector fills a
        /// column. For example, VD[1] goes to (1,0) and VD[3] goes to (0,1).
        /// </summary>
        Matrix3 VDtoM3(VectorDouble VD)
        {
            Matrix3 mat3 = new Matrix3();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    mat3[i, j] = VD[i + 3 * j];
                }
            }
            return mat3;
        }

        VectorDouble V3toVD(Vector3 v3)
        {
            return new VectorDouble() { v3[0], v3[1], v3[2] };
        }

        Vector3 VDtoV3(VectorDouble vd)
        {
            return new Vector3(vd[0], vd[1], vd[2]);
        }

        /// <summary>
        /// Resamples the image onto a new grid that is rotated by angle degrees about axis. The new
        /// grid is centred on the input's physical centre, and samples outside the input take
        /// ExtrapVal.
        /// </summary>
        private Image4DFloat ResampleImage(Image4DFloat image, int SizeX, int SizeY, int SizeZ, double VoxelSizeX, double VoxelSizeY, double VoxelSizeZ, Vector3 axis, double angle, Vector3 Position, float ExtrapVal, ResampleInterpolatorType interpolator)
        {
            Vector3 imCentre = new Vector3(((double)image.SizeX - 1) * image.VoxelSizeX / 2.0, ((double)image.SizeY - 1) * image.VoxelSizeY / 2.0, ((double)image.SizeZ - 1) * image.VoxelSizeZ / 2.0);
            // Physical centre of the input: its origin plus half the extent along each oriented
            // axis.
            Vector3 patDOI = image.Position + image.Orientation * imCentre;

            // The output image position is the physical point in output image space that is transformed into the physical point pointed to by the input image position
            Vector3 newCentre = new Vector3(((double)SizeX - 1) * VoxelSizeX / 2.0, ((double)SizeY - 1) * VoxelSizeY / 2.0, ((double)SizeZ - 1) * VoxelSizeZ / 2.0);
            // Places the output origin so that the new grid, at its own size and spacing, shares
            // that physical centre.
            Vector3 newPos = patDOI - image.Orientation * newCentre;

            axis = axis.Normalize();
            VectorDouble newVoxSize = new VectorDouble() { VoxelSizeX, VoxelSizeY, VoxelSizeZ };
            VectorDouble axisvec = V3toVD(axis);
            // Converts degrees to radians. The sign is flipped because the resampling transform
            // maps output points to input points.
            double angleRad = -angle * 2 * Math.PI / 360;
            Vector3 DOIpos = Position;

            // Rotation about the input centre, starting with zero translation.
            VersorRigid3DTransform transform = new VersorRigid3DTransform(axisvec, angleRad, new VectorDouble() { 0, 0, 0 }, V3toVD(patDOI));


            // The translation is set to where the rotation, still without translation, sends
            // Position.
            VectorDouble tempTrans = transform.TransformPoint(V3toVD(DOIpos));
            transform.SetTranslation(tempTrans);

            // The output position and orientation are the transformed origin and the inverse
            // rotation matrix. These are set again after the copy so the returned image carries
            // them.
            Vector3 outPos = VDtoV3(transform.TransformPoint(V3toVD(newPos)));
            VectorDouble m = transform.GetMatrix();
            Matrix3 outOrientation = VDtoM3(m).Inverse();
            ResampleImageFilter filter = new ResampleImageFilter();
            filter.SetTransform(transform);
            filter.SetOutputOrigin(V3toVD(newPos));
            filter.SetOutputPixelType(PixelIDValueEnum.sitkFloat32);
            VectorUInt32 sizeVec = new VectorUInt32(3);
            sizeVec.Add((uint)SizeX);
            sizeVec.Add((uint)SizeY);
            sizeVec.Add((uint)SizeZ);
            filter.SetSize(sizeVec);
            filter.SetOutputSpacing(newVoxSize);
            filter.SetInterpolator(ConvertInterpolatorEnum(interpolator));
            filter.SetNumberOfThreads((uint)Environment.ProcessorCount);
            filter.SetDefaultPixelValue(ExtrapVal);
            Image4DFloat output = Image4DFloat.CreateEmpty("Template", SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, outPos, outOrientation);
            output.Metadata = image.Metadata.Clone();
            itk.simple.Image resampImage = filter.Execute(image.ToItkImage());
            // Fills the prepared output, with its metadata cloned from the input, using the voxels
            // from the ITK result.
            Image4DFloat resampled = Image4D.CopyVoxels(output, resampImage);
            resampled.SetOrientation(outOrientation);
            resampled.SetPosition(outPos);
            return resampled;
        }

        /// <summary>
        /// Fills the given container in place and returns it. The decompressed data must hold at
        /// least Count bytes, or BinaryReader throws EndOfStreamException.
        /// </summary>
        public Uint8Containiner3D ReadRaw(string filename, Uint8Containiner3D image)
        {
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (GZipStream decompressionStream = new GZipStream(fileStream, CompressionMode.Decompress))
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // The whole decompressed volume is buffered in memory before any voxel is
                        // read.
                        decompressionStream.CopyTo(memoryStream);
                        decompressionStream.Close();
                        memoryStream.Position = 0;

                        using (BinaryReader br = new BinaryReader(memoryStream))
                        {
                            for (int i = 0; i < image.Count; i++)
                            {
                                // Stored bytes are signed; adding 128 maps -128 to 0 and 127 to
                                // 255. Rows are written in mirrored y order.
                                image[FlipYIndex(i, image.SizeX, image.SizeY, image.SizeZ)] = (byte)(br.ReadSByte() + 128);
                            }
                        }
                    }
            return image;
        }

        /// <summary>
        /// Splits the flat index into x, y and z, then rebuilds it with y mirrored. Example: for a
        /// 362x434 slice, i=0 (0,0,0) becomes 362*433 = 156746.
        /// </summary>
        private int FlipYIndex(int i,int nx,int ny,int nz)
        {
            int tempz = i / (nx * ny);
            i -= tempz * nx * ny;
            int tempy = i / nx;
            int tempx = i - nx * tempy;
            i = tempz * nx * ny + nx * (ny - tempy - 1) + tempx;
            return i;
        }


    }
}
