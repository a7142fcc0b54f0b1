/*
 * Imports an NRRD volume as one Image4DFloat per channel, plus an optional one-row header table.
 * SetOutputType must run before Evaluate: it stores the channel count and sets FileType, whose
 * setter calls UpdateIO to rebuild the outputs C1..Cn and, when HeaderOut is set, a Header output.
 * Evaluate then calls Process, which reopens the file and splits its flat voxel array into
 * per-channel images. Process writes each image to the output with the same name UpdateIO created.
 * Changing HeaderOut also rebuilds the outputs, so the Header port follows the flag.
 */
using Mice.Types;
using Mice.Utility.Nrrd;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Mice.Nodes
{
    class NodeReadNrrd : Node
    {
        [CategoryAttribute("NRRD Reader")]
        [Browsable(true)]
        [ReadOnly(false)]
        public FileString File
        {
            get
            {
                var c = new FileString();
                c = file;
                return c;

            }
            set
            {
                file = value;
                // The caption shows only the file name: the path is split on the platform
                // directory separator and the last piece is kept.
                Description = file.Split(Path.DirectorySeparatorChar).Last();
                Redraw();
                Invalidate();
            }
        }
        string file;
        [CategoryAttribute("NRRD Reader")]
        [Browsable(true)]
        [DisplayName("Output Header")]
        [Description("If set the reader will output the header as a data table.")]
        public bool HeaderOut
        {
            get
            {
                return headerOut;
            }
            set
            {
                headerOut = value;
                // Rebuilding the outputs adds or drops the Header port to match the new value.
                UpdateIO();
                Invalidate();
            }
        }
        bool headerOut = false;
        [CategoryAttribute("Change Image Name")]
        [Browsable(true)]
        [DisplayName("Set New Image Name")]
        [Description("Should the image get a new name.")]
        public bool SetNewName
        {
            get
            {
                return setNewName;
            }
            set
            {
                setNewName = value;
                Invalidate();
            }
        }
        bool setNewName = false;
        [CategoryAttribute("Change Image Name")]
        [Browsable(true)]
        [DisplayName("New Name")]
        [Description("New name of the image.")]
        public string NewName
        {
            get
            {
                return newName;
            }
            set
            {
                newName = value;
                Invalidate();

            }
        }
        string newName;
        [Browsable(false)]
        public int numOfCh {get; set;}
        [Browsable(false)]
        public Type FileType
        {
            get
            {
                return fileType;
            }
            set
            {
                fileType = value;
                // Every type change rebuilds the output ports.
                UpdateIO();
            }
        }
        Type fileType;

        /// <summary>
        /// Constructor of NodeReadNrrd
        /// </summary>
        public NodeReadNrrd()
        {
            Name = "NRRD";
            AllowInMenu = false;
            NodeVersion = "0.1";
            NodeType = NodeTypes.Import;
            newName = "";
            FillColor = Color.FromArgb(78, 94, 53);
            Redraw();
        }
        public void SetOutputType(NrrdFile file)
        {
            // The count is stored before FileType is set because the FileType setter calls
            // UpdateIO at once, and UpdateIO reads numOfCh to create the channel outputs.
            numOfCh = file.Channels;
            FileType = typeof(Image4DFloat);
        }
        void UpdateIO()
        {
            // Old outputs are cleared first. For any type other than Image4DFloat the node is left
            // with no outputs.
            RemoveOutputs();
            if (fileType == typeof(Image4DFloat))
            {
                for (int i = 0; i < numOfCh; i++)
                {
                    // Ports are named C1..Cn, counting from one. Process looks them up by these
                    // exact names.
                    AddOutput(new NodeIO("C" + (i + 1).ToString(), fileType, this, 1, 1, false));
                }
                if (HeaderOut)
                {
                    AddOutput<DataCollection>("Header");
                }
            }
        }
        public override void Evaluate()
        {
           
            // Only Image4DFloat is handled. Outputs are marked ready only after Process has filled
            // them.
            if (fileType == typeof(Image4DFloat))
            {
                Process();
            }
            else
            { throw new Exception("Unknown type: " + FileType.ToString()); }
            SetAllOutputsReady();
        }

        private void Process()
        {
            NrrdFile Nfile = NrrdFile.Open(File, true);
            Image4DFloat[] img = new Image4DFloat[numOfCh];
            string name = "NRRD";
            // With SetNewName on, every channel image gets NewName; otherwise each is named NRRD.
            if (setNewName) { name = NewName; }
            for (int i = 0; i < numOfCh; i++)
            {
                // All channels share the file's dimensions, voxel sizes, position and orientation.
                img[i] = Image4DFloat.CreateEmpty(name, Nfile.SizeX, Nfile.SizeY, Nfile.SizeZ, Nfile.SizeT, Nfile.VoxelSizeX, Nfile.VoxelSizeY, Nfile.VoxelSizeZ, Nfile.Position, Nfile.Orientation);
                
            }
            // j walks the flat voxel array, which is read as channel-interleaved. With two
            // channels, Voxels[0] goes to C1 voxel 0, Voxels[1] to C2 voxel 0, and Voxels[2] to C1
            // voxel 1.
            int j = 0;
            // Progress advances once per voxel position, not once per channel sample.
            SetMaxProgressSteps(img[0].Count);
            for (int i = 0; i < img[0].Count; i++)
            {
                for (int c = 0; c < numOfCh; c++)
                { 
                    img[c][i] = Nfile.Voxels[j];
                    j++;
                }
                ProgressStep();
            }
            if (HeaderOut)
            {
                DataCollection dc = new DataCollection();
                dc.Name = "NRRD";
                List<string> heads = new List<string>();
                List<string> rows = new List<string>();
                foreach(KeyValuePair<string, string[]> item in Nfile.Header)
                {
                    // Multi-valued keys are flattened into one column per value. For example, a
                    // key with three values becomes the columns key(0), key(1) and key(2), each
                    // holding its own value.
                    if (item.Value.Length > 1)
                    {
                        for(int i = 0; i < item.Value.Length; i++)
                        {
                            heads.Add(item.Key +"(" + i.ToString() +")");
                            rows.Add(item.Value[i]);
                        }
                    }
                    else
                    {
                        heads.Add(item.Key);
                        rows.Add(item.Value[0]);
                    }
                }
               // The header becomes a table with a single row whose cells line up one-to-one with
               // the column names in heads.
               dc.NewDataTable("NRRD",heads);
               dc.AddRow(rows.ToArray());
                Outputs["Header"].SetValue(dc);
            }
            for (int i = 0; i < numOfCh; i++)
            {
                Outputs["C" + (i + 1).ToString()].SetValue(img[i]);
            }
        }
    }
}
