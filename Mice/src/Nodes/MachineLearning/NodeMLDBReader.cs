/*
 * Reads training samples from a SQLite database and emits the Python that loads them. InitialSetup
 * asks for a file, then fills OutputNames with the distinct sample names in the Data table and
 * records a five-slot shape for each. Setting these inherited settings rebuilds the node's Tensor
 * outputs, one per name. Code generation then yields the imports, a nethin SQLiteDataset wrapped
 * in a torch DataLoader, and one keras.layers.Input per output sized from the stored shape. Within
 * this class the database is opened only during setup; generation works from the stored strings.
 */
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.MachineLearning;
using Mice.Utility.Nodes;
using Mice.Utility.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace Mice.Nodes.MachineLearning
{
    class NodeMLDBReader : NodeMLData
    {
        private FileString filename = "C:\\Mice Export\\database.sqlite";

        private ImageFormatEnum imageFormatEnum = ImageFormatEnum.Slices;

        /// <summary>
        /// BatchSize has no range check and is written into the DataLoader call as given.
        /// </summary>
        private int batchSize = 32;
        private SamplerEnum sampler = SamplerEnum.Random;
        /// <summary>
        /// The setter rejects negatives but accepts 0, which in torch means loading happens in the
        /// main process.
        /// </summary>
        private int numWorkers = 1;

        /// <summary>
        /// File name of the SQLite database to be loaded.
        /// </summary>
        [Category("Database")]
        [DisplayName("File")]
        [Browsable(true)]
        [Description("The path to the database file.")]
        public FileString Filename { get { return filename; } set { filename = value; Invalidate(); } }

        /// <summary>
        /// Image format of the samples.
        /// </summary>
        [Category("Sampling")]
        [DisplayName("Image format")]
        [Browsable(true)]
        [Description("Slices or volume images.")]
        public ImageFormatEnum ImageFormat { get { return imageFormatEnum; } set { imageFormatEnum = value; Invalidate(); } }

        /// <summary>
        /// The number of samples to draw.
        /// </summary>
        [Category("Sampling")]
        [DisplayName("Batch size")]
        [Browsable(true)]
        [Description("The number of samples to draw each time.")]
        public int BatchSize { get { return batchSize; } set { batchSize = value; Invalidate(); } }

        /// <summary>
        /// How to indice the database sample.
        /// </summary>
        [Category("Sampling")]
        [DisplayName("Sampler")]
        [Browsable(true)]
        [Description("How to sample the data from the database.")]
        public SamplerEnum Sampler { get { return sampler; } set { sampler = value; Invalidate(); } }

        /// <summary>
        /// Number of subprocesses used to load data.
        /// </summary>
        [Category("Sampling")]
        [DisplayName("Number of workers")]
        [Browsable(true)]
        [Description("The number of subprocesses to use when loading data.")]
        public int NumWorkers { get { return numWorkers; } set { if (value >= 0) { numWorkers = value; Invalidate(); } } }

        public NodeMLDBReader()
        {
            Name = "SQLite Input";
            NodeVersion = "0.57";

            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.Premium);

            NodeType = NodeTypes.MachineLearning;
            MLNodeType = MachineLearningType.Input;
            NodeNamePrefix = "input_";
        }

        public override void InitialSetup()
        {
            // Only a confirmed dialog proceeds; cancelling leaves filename, names and shapes
            // unchanged. Names must be fetched first because FetchOutputShape reads the list from
            // OutputNames.
            if(Dialog.OpenFile("sqlite", out System.IO.FileInfo fileInfo))
            {
                Filename = fileInfo.FullName;
                FetchOutputNames();
                FetchOutputShape();
            }
        }

        /// <summary>
        /// Has no try block, so a failure to open or query the database propagates to InitialSetup.
        /// </summary>
        private void FetchOutputNames()
        {
            // Connect
            var db = new SQLiteManager();
            db.OpenConnection(Filename);

            // Query
            var response = db.SelectQuery("SELECT DISTINCT Name FROM Data;");

            // Disconnect
            db.CloseConnection();

            List<string> names = new List<string>();
           foreach(DataRow row in response.Rows)
            {
                names.Add(row["Name"].ToString());
            }
            // Assigning OutputNames runs UpdateIOs, which replaces the node's outputs with one
            // Tensor output per name, in query order.
            OutputNames = SettingString.ToString(names);
        }

        /// <summary>
        /// Stores a shape for each name in OutputNames, reusing one connection for all queries. The
        /// finally block closes the connection whether or not the loop completes.
        /// </summary>
        private void FetchOutputShape()
        {
            SQLiteManager db = null;
            try
            {
                // Connect
                db = new SQLiteManager();
                db.OpenConnection(Filename);

                List<string> names = SettingString.ToSettings<List<string>>(OutputNames);
                foreach(string name in names)
                {
                    // Query
                    var response = db.SelectQuery("SELECT Width, Height, Z, T, C FROM Data WHERE id IN (SELECT min(id) FROM Data WHERE name == @name);", new List<Tuple<string, string>>() { new Tuple<string, string>("@name", name) });
                    // The query returns the row with the lowest id for this name, bound through
                    // the @name parameter rather than spliced into the SQL. That single row stands
                    // for every sample of the name.
                    if(response.Rows.Count > 0)
                    {
                        DataRow row = response.Rows[0];

                        // Slots 0 to 4 hold Width, Height, Z, T and C. A NULL or non-integer
                        // column fails TryParse and is stored as -1; for example, a row whose Z is
                        // NULL gives [w, h, -1, t, c].
                        int[] shape = new int[NUM_DIMENSIONS];
                        if(!int.TryParse(row["Width"].ToString(), out shape[0]))
                        {
                            shape[0] = -1;
                        }
                        if (!int.TryParse(row["Height"].ToString(), out shape[1]))
                        {
                            shape[1] = -1;
                        }
                        if (!int.TryParse(row["Z"].ToString(), out shape[2]))
                        {
                            shape[2] = -1;
                        }
                        if (!int.TryParse(row["T"].ToString(), out shape[3]))
                        {
                            shape[3] = -1;
                        }
                        if (!int.TryParse(row["C"].ToString(), out shape[4]))
                        {
                            shape[4] = -1;
                        }
                        // Each call rewrites OutputShape, whose setter rebuilds the outputs and
                        // invalidates the node once per name.
                        SetOutputShape(name, shape);
                    }
                    else
                    {
                        // The empty catch below catches this and every other exception, so the
                        // loop simply stops; shapes stored for earlier names remain and later
                        // names get none.
                        throw new SQLiteManager.DatabaseValueException("Inconsistent database!");
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // Disconnect
                if (db != null) { db.CloseConnection(); }
            }

        }

        public override void Evaluate() { SetAllOutputsReady(); }
        public override List<string> GenerateImport()
        {
            return new List<string>
            {
                "import nethin.data",
                "import torch.utils.data",
                "import keras.layers"
            };
        }
        public override List<string> GenerateConstruction()
        {
            // Output
            List<string> ret = new List<string>();

            if (backend.Equals(MLHelper.Backend.Keras))
            {
                // Dataset
                string cmd = NodeVariableName + "_dataset = nethin.data.SQLiteDataset(";
                // Doubles backslashes before escaping quotes, so the backslashes added for quotes
                // are not doubled again; for example C:\a"b becomes C:\\a\"b. A null string
                // becomes an empty path.
                string path = ((string)Filename ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
                cmd += "\"" + path + "\"";
                // Slices map to form "2d" and Volumes to form "3d"; any other enum value throws.
                if(ImageFormat == ImageFormatEnum.Slices) { cmd += ", form=\"2d\""; }
                else if (ImageFormat == ImageFormatEnum.Volumes) { cmd += ", form=\"3d\""; }
                else { throw new Exception("Unknown image format!"); }
                cmd += ")";
                ret.Add(cmd);

                // Generator
                cmd = NodeVariableName + "_dataloader = torch.utils.data.DataLoader(";
                cmd += NodeVariableName + "_dataset";
                cmd += ", batch_size=" + BatchSize;
                // Only Random shuffles; None and Sequential both emit shuffle=False.
                if (Sampler == SamplerEnum.Random) { cmd += ", shuffle=True"; }
                else { cmd += ", shuffle=False"; }
                cmd += ", num_workers=" + NumWorkers;
                // drop_last=True makes torch discard a final batch smaller than BatchSize, so
                // every batch has exactly BatchSize samples.
                cmd += ", drop_last=True";
                cmd += ")";
                ret.Add(cmd);
            }
            else
            {
                throw new Exception("Backend " + backend + " not supported by this node.");
            }

            return ret;
        }
        public override List<string> GenerateConnection()
        {
            // Output
            List<string> ret = new List<string>();

            // Each name needs a stored shape; GetOutputShape indexes a dictionary and throws for a
            // name that FetchOutputShape never reached.
            foreach(string name in GetOutputNames())
            {
                string outputName = GetOutputVarName(name);

                int[] shape = GetOutputShape(name);
                int width = shape[0];
                int height = shape[1];
                int depth = shape[2];
                int time = shape[3];
                int channels = shape[4];

                string inAsString = outputName + " = keras.layers.Input(";
                // Keras shapes exclude the batch dimension and here list height before width.
                // Example: slices with width 256, height 128, Z 1 and C -1 give shape=(128, 256,
                // 1, 1).
                inAsString += "shape=(" + height + ", " + width;
                // A positive depth is appended here for slices; volumes append it below.
                if(depth > 0 && ImageFormat != ImageFormatEnum.Volumes) { inAsString += ", " + depth; }
                // For volumes a missing depth defaults to 1, so the depth slot is always present,
                // e.g. height 64, width 64, Z -1, C 3 gives (64, 64, 1, 3).
                if(ImageFormat == ImageFormatEnum.Volumes)
                {
                    if (depth > 0) { inAsString += ", " + depth; }
                    else { inAsString += ", 1"; }
                }
                // A missing or non-positive channel count becomes 1, so the last slot is always
                // present.
                if (channels > 0) { inAsString += ", " + channels; }
                else { inAsString += ", 1"; }
                inAsString += "))";
                ret.Add(inAsString);
            }

            return ret;
        }

        public enum ImageFormatEnum
        {
            Slices,
            Volumes
        }
        public enum SamplerEnum
        {
            None,
            Sequential,
            Random
        }
    }
}
