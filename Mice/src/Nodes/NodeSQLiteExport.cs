/*
 * Appends the data of one graph evaluation to a SQLite file as rows of a single Data table, to
 * build up a training set for machine learning. The counts NumImages and NumNum drive
 * UpdateInputs, which rebuilds the input list: a multi-input of feature images, then image
 * targets, then number targets, labelled with consecutive letters from "Target A". Evaluate
 * creates the file through CreateDB when it is absent, opens one connection and inserts every 2D
 * slice of every feature image, then every target, all under one fresh series GUID. Evaluate must
 * walk the targets in the same letter order that UpdateInputs created them, or the lookups by name
 * fail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;

using Mice.Types;

using System.Data.SQLite;


namespace Mice.Nodes
{
    class NodeSQLiteExport : Node
    {
        /// <summary>
        /// Default location; Evaluate creates the database here on first use if no file exists.
        /// </summary>
        private FileString filename = @"C:\Mice Export\database.sqlite";
        private string dbDescription = "";
        /// <summary>
        /// Written into the Setting table only when CreateDB builds a new file.
        /// </summary>
        private string DBVersion = "1.01";

        [Category("Database"), DisplayName("File"), Browsable(true), Description("The path to the database file.")]
        public FileString Filename
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
                Invalidate();
            }
        }

        [Category("Database"), DisplayName("Description"), Browsable(true), Description("Description added to each row in the database.")]
        public string DBDescription
        {
            get
            {
                return dbDescription;
            }
            set
            {
                dbDescription = value;
                Invalidate();
            }
        }

        private int numImages = 0;

        [DisplayName("Images"), Category("Targets"), Browsable(true)]
        public int NumImages
        {
            get
            {
                return numImages;
            }
            set
            {
                // Zero and negative values are ignored, so once set the image count stays at one
                // or more unless the clamp below drops it.
                if (value > 0)
                {
                    // Keeps images plus numbers at 25 or fewer, so the letters run no further than
                    // Y; with NumNum 5, a request for 30 gives 25 - 5 = 20 images.
                    if (value + NumNum >= 26)
                    {
                        value = 25 - NumNum;
                    }
                    numImages = value;
                    // Rebuilding the inputs here reassigns the target letters to match the new
                    // counts.
                    UpdateInputs();
                    Invalidate();
                }
            }
        }

        private int numNum = 0;

        [DisplayName("Numbers"), Category("Targets"), Browsable(true)]
        public int NumNum
        {
            get
            {
                return numNum;
            }
            set
            {
                // Unlike NumImages, zero is accepted, which removes all number targets.
                if (value >= 0)
                {
                    // Same clamp as NumImages: with 20 images, a request for 10 numbers becomes 25
                    // - 20 = 5.
                    if (value + NumImages >= 26)
                    {
                        value = 25 - NumImages;
                    }
                    numNum = value;
                    UpdateInputs();
                    Invalidate();
                }
            }
        }

        void UpdateInputs()
        {
            // Every input is dropped and re-added, so "Inputs" always comes first and the letters
            // restart at A on each rebuild.
            RemoveInputs();
            AddInputMulti<Image4DFloat>("Inputs");
            // 65 is 'A'; images take the first letters and numbers carry on after them, so 2
            // images and 1 number give Target A and Target B as images and Target C as a number.
            int charval = 65;
            for (int i = 0; i < numImages; i++)
            {
                AddInput<Image4DFloat>("Target " + ((char)charval).ToString());
                charval++;
            }
            for (int i = 0; i < numNum; i++)
            {
                AddInput<double>("Target " + ((char)charval).ToString());
                charval++;
            }
        }

        public NodeSQLiteExport()
        {
            Name = "Training Data";
            Description = "SQLite";
            NodeVersion = "0.1";
            ToolTip = "Appends data to a database of training data for machine learning.";
            NodeType = NodeTypes.Export;

            // Both counts start at zero, so a new node has only the "Inputs" multi-input.
            UpdateInputs();
        }

        public override void Evaluate()
        {
            List<Image4DFloat> inputs = Inputs["Inputs"].GetValues<Image4DFloat>();

            if (!File.Exists(filename))
            {
                // CreateDB reports failure by returning false instead of throwing, so the failure
                // is raised here.
                if (!CreateDB(filename))
                {
                    throw new Exception("Could not create database.");
                }
            }

            // One connection serves every insert of this call and is closed after the last one.
            SQLiteConnection TheDB = new SQLiteConnection("Data Source = " + filename + "; Version = 3;");
            TheDB.Open();
            int channel = 0;

            // A new GUID per call groups all rows of this sample; CreateDB indexes SeriesID for
            // lookups by it.
            string seriesUID = System.Guid.NewGuid().ToString();

            foreach (Image4DFloat im in inputs)
            {
                float[] array = im.GetArray();
                // A float is 4 bytes, so t is the byte size of one XY slice, e.g. 256 × 256 voxels
                // give 262144 bytes; the same buffer is refilled for each slice.
                int t = im.CountXY*4;
                byte[] bytes = new byte[t];
                for (int j = 0; j < im.SizeT; j++)
                {
                    for (int k = 0; k < im.SizeZ; k++)
                    {
                        using (SQLiteCommand Command = TheDB.CreateCommand())
                        {
                            // The sum is used as the element index of the first voxel of slice k
                            // in frame j; BlockCopy counts in bytes, hence index * 4.
                            int index = im.GetFirstIndexFrame(j) + im.GetFirstIndexSlice(k);

                            System.Buffer.BlockCopy(array, index * 4, bytes, 0, t);

                            // Each feature image is stored as a channel: Name is "CH" plus its
                            // position in the multi-input, C holds the same number, and Type is
                            // 'input'. Only the description and the blob are bound as parameters.
                            Command.CommandText = "INSERT INTO Data (SeriesID, Name, Description, Width, Height, Z, T, C, DataType, Class, Type, Data) VALUES ('" + seriesUID + "', 'CH" + channel.ToString() + "', @description, '" + im.SizeX.ToString() + "', '" + im.SizeY.ToString() + "', '" + k.ToString() + "', '" + j.ToString() + "', '" + channel.ToString() + "', 'float32', 'tensor', 'input', @data)";
                            Command.Parameters.AddWithValue("@description", dbDescription.Trim());
                            Command.Parameters.Add("@data", System.Data.DbType.Binary, bytes.Length).Value = bytes;

                            try
                            {
                                Command.ExecuteNonQuery();
                            }
                            catch
                            {
                                // The original exception is replaced by this generic one, so its
                                // detail does not reach the caller.
                                throw new Exception("Can't insert into database.");
                            }
                        }
                    }
                }
                // Channels are numbered in the order GetValues returns the connected images.
                channel++;
            }

            // Restarting at 'A' rebuilds the names that UpdateInputs gave the image targets.
            int charval = 65;

            for (int i = 0; i < numImages; i++)
            {
                string inputname = "Target " + ((char)charval).ToString();
                Image4DFloat im = Inputs[inputname].GetValue<Image4DFloat>();
                float[] array = im.GetArray();
                int t = im.CountXY * 4;
                byte[] bytes = new byte[t];
                for (int j = 0; j < im.SizeT; j++)
                {
                    for (int k = 0; k < im.SizeZ; k++)
                    {
                        using (SQLiteCommand Command = TheDB.CreateCommand())
                        {
                            int index = im.GetFirstIndexFrame(j) + im.GetFirstIndexSlice(k);

                            System.Buffer.BlockCopy(array, index * 4, bytes, 0, t);

                            // Target slices use the input name as Name, a fixed channel of 0, and
                            // Type 'output'.
                            Command.CommandText = "INSERT INTO Data (SeriesID, Name, Description, Width, Height, Z, T, C, DataType, Class, Type, Data) VALUES ('" + seriesUID + "', '" + inputname + "', @description, '" + im.SizeX.ToString() + "', '" + im.SizeY.ToString() + "', '" + k.ToString() + "', '" + j.ToString() + "', '" + "0" + "', 'float32', 'tensor', 'output', @data)";
                            Command.Parameters.AddWithValue("@description", dbDescription.Trim());
                            Command.Parameters.Add("@data", System.Data.DbType.Binary, bytes.Length).Value = bytes;

                            try
                            {
                                Command.ExecuteNonQuery();
                            }
                            catch
                            {
                                throw new Exception("Can't insert into database.");
                            }
                        }
                    }
                }
                charval++;
            }

            // charval is not reset, so number targets continue from the letter after the last
            // image target, matching UpdateInputs.
            for (int i = 0; i < numNum; charval++, i++)
            {
                string inputname = "Target " + ((char)charval).ToString();

                double num = Inputs[inputname].GetValue<double>();

                using (SQLiteCommand Command = TheDB.CreateCommand())
                {
                    // BitConverter yields the 8 bytes of the double in machine byte order; the row
                    // records it as a 1 × 1 float64 scalar with Z and T set to 1.
                    byte[] bytes = BitConverter.GetBytes(num);

                    Command.CommandText = "INSERT INTO Data (SeriesID, Name, Description, Width, Height, Z, T, C, DataType, Class, Type, Data) VALUES ('" + seriesUID + "', '" + inputname + "', @description, '" + "1" + "', '" + "1" + "', '" + "1" + "', '" + "1" + "', '" + "0" + "', 'float64', 'scalar', 'output', @data)";
                    Command.Parameters.AddWithValue("@description", dbDescription.Trim());
                    Command.Parameters.Add("@data", System.Data.DbType.Binary, bytes.Length).Value = bytes;

                    try
                    {
                        Command.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw new Exception("Can't insert into database.");
                    }
                }
            }

            TheDB.Close();

            SetAllOutputsReady();
        }

        /// <summary>
        /// Creates the file, then builds the Data and Setting tables, the version row and the
        /// SeriesID index inside one transaction. Returns true only after the commit; every
        /// exception is caught, leaving false for Evaluate to turn into its own error.
        /// </summary>
        private bool CreateDB(string fileName)
        {
            bool successful = false;
            // An existing file is left untouched and counts as failure.
            if (!File.Exists(fileName))
            {
                try
                {
                    SQLiteConnection.CreateFile(fileName);
                    SQLiteConnection DB = new SQLiteConnection("Data Source = " + fileName + "; Version = 3;");
                    DB.Open();
                    try
                    {
                        using (SQLiteTransaction Transaction = DB.BeginTransaction())
                        {
                            using (SQLiteCommand Command = DB.CreateCommand())
                            {
                                Command.Transaction = Transaction;
                                // Each slice or scalar becomes one row: its sizes and Z, T, C
                                // position in INTEGER columns, its element type, kind and role as
                                // text, and the raw bytes in Data.
                                Command.CommandText = "CREATE TABLE Data (ID INTEGER PRIMARY KEY, SeriesID TEXT, Name TEXT, Description TEXT, Width INTEGER, Height INTEGER, Z INTEGER, T INTEGER, C INTEGER, DataType TEXT, Class TEXT, Type TEXT, Data BLOB)";
                                Command.ExecuteNonQuery();

                                Command.CommandText = "CREATE TABLE Setting (SettingID INTEGER PRIMARY KEY, Name TEXT, Value TEXT)";
                                Command.ExecuteNonQuery();

                                Command.CommandText = "INSERT INTO Setting (Name, Value) VALUES ('Version', '" + DBVersion + "')";
                                Command.ExecuteNonQuery();

                                Command.CommandText = "CREATE INDEX IndexDataSeriesUID ON Data (SeriesID)";
                                Command.ExecuteNonQuery();
                            }

                            Transaction.Commit();
                            successful = true;
                        }
                    }
                    catch
                    {

                    }
                    DB.Close();
                }
                catch
                {

                }
            }
            return successful;
        }


    }


}
