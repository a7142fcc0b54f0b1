/*
 * Writes an image and any connected structure images into a SQL Server database. Each image
 * becomes one row in dbo.Series and one row in dbo.Slices for every z-slice of every frame.
 * Evaluate opens a single connection and exports the main image first, then passes its series id
 * to each structure so their series rows point back to it. ExportImage inserts the series row,
 * reads back the identity value of dbo.Series, and sends each slice as raw float bytes,
 * deflate-compressed if chosen. ExecuteNonQuery and Query report failure through their return
 * values rather than by throwing.
 */
using Mice.Types;
using Rennovia.Licensing;
using LicenseManager = Rennovia.Licensing.LicenseManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace Mice.Nodes
{
    class NodeExportDatabase : Node
    {
        #region Node Properties

        /// <summary>
        /// Stored as a plain string. The Host property returns and accepts PathString, so that type
        /// must convert implicitly to and from string.
        /// </summary>
        private string host = @"localhost\sqlexpress";
        [Category("Database")]
        [DisplayName("Host")]
        [Browsable(true)]
        [Description("Databse host.")]
        public PathString Host
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
                Invalidate();
            }
        }

        private string database = "";
        [Category("Database")]
        [DisplayName("Database")]
        [Browsable(true)]
        [Description("The database to export to.")]
        public string Database
        {
            get
            {
                return database;
            }
            set
            {
                database = value;
                Invalidate();
            }
        }

        private bool compress = false;
        [DisplayName("Compress Image")]
        [Category("Database")]
        [Browsable(true)]
        [Description("Copresses the output image with gzip.")]
        public bool Compress
        {
            get
            {
                return compress;
            }
            set
            {
                compress = value;
                Invalidate();
            }
        }



        #endregion

        public NodeExportDatabase()
        {
            Name = "SQL";
            NodeVersion = "0.1";
            ToolTip = "Appends data to a database.";
            AddLicenseFeature(LicenseManager.LicenseFeature.EXPORT, LicenseManager.LicenseFeature.MICROSCOPY);

            AddInput<Image4DFloat>("Image");
            AddInputOptionalMulti<Image4DFloat>("Structures");
        }

        public override void Evaluate()
        {
            Image4DFloat image = Inputs["Image"].GetValue<Image4DFloat>();
            List<Image4DFloat> structures = new List<Image4DFloat>();
            if (Inputs["Structures"].HasConnectedNodes())
            {
                structures = Inputs["Structures"].GetValues<Image4DFloat>();
            }
            // Logs in with the Windows identity of the running process through integrated
            // security, so no user name or password is kept on the node. The 2-second timeout
            // makes an unreachable host fail quickly.
            String connectionString = "server=" + (string)Host + ";" +
                        "database=" + Database + ";" +
                        "Connection Timeout=2;" +
                        "Persist Security Info=False;" +
                        "Integrated Security=true;" +
                        "Encrypt=yes;" +
                        "TrustServerCertificate=true";

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // If the server cannot be reached, Open throws and nothing is written.
                connection.Open();
                // The main image is stored with description Image and type input and has no
                // parent, so its reference column gets -1. Its id is then handed to every
                // structure row.
                string id = ExportImage(image, connection, image.Name, "Image", "input", Compress);
                foreach(Image4DFloat str in structures)
                {
                    ExportImage(str, connection, str.Name, "Structure", "output", Compress, id);
                }

                connection.Close();
            }
            SetAllOutputsReady();
        }

        private string ExportImage(Image4DFloat image, SqlConnection connection, string name, string description, string type, bool compress, String referencedId = null)
        {
            // -1 marks a series with no parent. Otherwise the parent's identity value, as text,
            // goes into the first column.
            string referencedQuery = "-1";
            if (referencedId != null)
            {
                referencedQuery = referencedId;

            }
            // The insert fills dbo.Series by column position in this order: reference, name,
            // description, the literals float32 and tensor, type, sizes X/Y/Z/T, a literal 1,
            // position, voxel sizes, then the 3x3 orientation column by column ([0,0], [1,0],
            // [2,0], then columns 1 and 2), and finally the compression flag. The numbers are
            // formatted with the invariant culture, so decimals are written with a dot whatever
            // the machine locale.
            string insertTable = "INSERT INTO dbo.Series VALUES(@referencedId, @name, @description, 'float32', 'tensor', @type, '"
                        + image.SizeX.ToString() + "', '"
                        + image.SizeY.ToString() + "', '"
                        + image.SizeZ.ToString() + "', '"
                        + image.SizeT.ToString() + "', '"
                        + 1.ToString() + "', '"
                        + image.Position[0].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Position[1].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Position[2].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.VoxelSizeX.ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.VoxelSizeY.ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.VoxelSizeZ.ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Orientation[0, 0].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Orientation[1, 0].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Orientation[2, 0].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Orientation[0, 1].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Orientation[1, 1].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Orientation[2, 1].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Orientation[0, 2].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Orientation[1, 2].ToString(CultureInfo.InvariantCulture) + "', '"
                        + image.Orientation[2, 2].ToString(CultureInfo.InvariantCulture) + "', '"
                        + (compress ? "1" : "0")
                        + "');";
            if (!ExecuteNonQuery(insertTable, connection,
                        new SqlParameter("@referencedId", referencedQuery),
                        new SqlParameter("@name", name ?? string.Empty),
                        new SqlParameter("@description", description ?? string.Empty),
                        new SqlParameter("@type", type ?? string.Empty)))
            {
                // ExecuteNonQuery has already caught the SQL error and returned false, so this
                // message is all the caller receives.
                throw new Exception("Could not create new series.");
            }
            // IDENT_CURRENT gives the last identity value made for dbo.Series by any session. It
            // matches the row just inserted only if no other insert into that table comes between
            // the two statements. If the query fails, Query returns an empty table and Rows[0]
            // throws, which ends the export.
            string id = Query(@"SELECT IDENT_CURRENT('dbo.Series');", connection).Rows[0].ItemArray[0].ToString();

            float[] flt = image.GetArray();
            // One slice is a single XY plane of 4-byte floats. Example: a 256x256 image gives
            // frameSize 65536 and dataSize 262144 bytes.
            int frameSize = image.SizeX * image.SizeY;
            int sliceSize = image.SizeZ;
            int dataSize = frameSize * 4;
            byte[] data = new byte[dataSize];
            using (SqlCommand cmd = connection.CreateCommand())
            {
                // One command, one @data parameter and one buffer are reused for every slice. The
                // buffer is overwritten before each insert.
                SqlParameter param = cmd.Parameters.Add("@data", SqlDbType.Binary, data.Length);
                cmd.Parameters.AddWithValue("@seriesId", id);
                for (int frame = 0; frame < image.SizeT; frame++)
                {
                    for (int slice = 0; slice < image.SizeZ; slice++)
                    {
                        // Start of this plane in the flat float array: the frame's offset plus the
                        // slice's offset, both taken from the image.
                        var i = image.GetFirstIndexFrame(frame) + image.GetFirstIndexSlice(slice);
                        cmd.CommandText = "INSERT INTO dbo.Slices (SeriesId, Z, T, C, Data) VALUES (@seriesId, '" + slice.ToString() + "', '" + frame.ToString() + "', '0', @data)";
                        // BlockCopy works in bytes, so the float index is multiplied by 4.
                        Buffer.BlockCopy(flt, i * 4, data, 0, dataSize);
                        if (compress)
                        { 
                            // Compressed length differs from slice to slice, so the parameter size
                            // is set again each time. Uncompressed slices always use the full
                            // dataSize.
                            var compressedData = CompressBytes(data);
                            param.Size = compressedData.Length;
                            param.Value = compressedData;
                        }
                        else
                        {
                            param.Size = data.Length;
                            param.Value = data;
                        }
                        // A failed slice insert stops the export and is passed on to the caller.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            // The caller passes this id as the reference for structure series.
            return id;
        }

        /// <summary>
        /// Compresses a byte array with raw deflate into memory. The deflate stream must be
        /// disposed before ToArray so that its last block is flushed into outputStream. ToArray
        /// still works after the MemoryStream has been closed.
        /// </summary>
        public static byte[] CompressBytes(byte[] data)
        {
            var outputStream = new MemoryStream();
            using (var compressionStream = new DeflateStream(outputStream, CompressionLevel.Optimal))
            {
                compressionStream.Write(data, 0, data.Length);
            }
            return outputStream.ToArray();
        }

        /// <summary>
        /// Inverse of CompressBytes: inflates raw deflate data into a new byte array.
        /// </summary>
        public static byte[] DecompressBytes(byte[] data)
        {
            var inputStream = new MemoryStream(data);
            var outputStream = new MemoryStream();
            using (var compressionStream = new DeflateStream(inputStream, CompressionMode.Decompress))
            {
                compressionStream.CopyTo(outputStream);
            }
            return outputStream.ToArray();
        }

        /// <summary>
        /// Runs one command with the given parameters and turns any exception into a false result.
        /// The command is disposed in both cases.
        /// </summary>
        private bool ExecuteNonQuery(string query, SqlConnection connection, params SqlParameter[] parameters)
        {
            try
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = query;
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overload for callers that do not need the connection flag.
        /// </summary>
        public DataTable Query(string query, SqlConnection connection)
        {
            bool connectOk;
            return Query(query, out connectOk, connection);
        }

        /// <summary>
        /// Fills a DataSet from the query and returns its first table. On an exception it returns
        /// an empty table with connectOk set to false. A query that yields no result set also
        /// returns an empty table, but with connectOk set to true.
        /// </summary>
        public DataTable Query(string query, out bool connectOk, SqlConnection connection)
        {
            var dt = new DataTable();
            var dsData = new DataSet();

            SqlDataAdapter da;
            using (da = new SqlDataAdapter(query, connection))
            {
                try
                {
                    da.Fill(dsData);
                }
                catch
                {
                    connectOk = false;
                    return dt;
                }
            }

            if (dsData.Tables.Count > 0)
            {
                dt = dsData.Tables[0];
            }
            connectOk = true;
            return dt;
        }
    }
}
