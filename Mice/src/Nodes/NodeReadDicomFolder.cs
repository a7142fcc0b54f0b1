/*
 * Import node that reads every file in the top level of a folder, keeps those that DicomFile.Open
 * accepts, and turns them into one output selected by FileType. The choices are an Image4DFloat,
 * an RTStructCollection built from the first parsed file, or a RegistrationCollection.
 * SetOutputType can set FileType from a DICOM file's Modality tag, and setting FileType replaces
 * the node's outputs with a single "File" output of that type. Tag-set and private-tag settings
 * are passed to the image reader, and an optional new name is applied to image results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dicom;
using Mice.Types;
using Mice.Utility.Dicom;
using Mice.Utility.DataManagement;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// A node that reads a DICOM folder.
    /// </summary>
    class NodeReadDicomFolder : Node
    {
        private string folder;
        [Category("Folder DICOM Reader")]
        [Browsable(true)]
        [ReadOnly(false)]
        public PathString Folder
        {
            get
            {
                return folder;
            }
            set
            {
                folder = value;
                // The last path segment becomes the node's description. For example, "/data/scan"
                // shows "scan".
                Description = folder.Split(Path.DirectorySeparatorChar).Last();
                Redraw();
                Invalidate();
            }
        }

        private bool setNewName;
        [DisplayName("Set New Image Name")]
        [Category("Change Image Name")]
        [System.ComponentModel.Browsable(true)]
        [Description("Should the image get a new name.")]
        public bool SetNewName
        {
            get { return setNewName; }
            set
            {
                setNewName = value;
                Invalidate();
            }
        }
        private string newName;
        [DisplayName("New Name")]
        [Category("Change Image Name")]
        [System.ComponentModel.Browsable(true)]
        [Description("New name of the image.")]
        public string NewName
        {
            get { return newName; }
            set
            {
                newName = value;
                Invalidate();
            }
        }

        private DicomTagsSet.DicomTagsSetEnum tagsSet;
        [DisplayName("Tags")]
        [Category("Metadata")]
        [Browsable(true)]
        [ReadOnly(false)]
        public DicomTagsSet.DicomTagsSetEnum TagsSet
        {
            get
            {
                return tagsSet;
            }
            set
            {
                tagsSet = value;
                Invalidate();
            }
        }

        private bool privateTags;
        [DisplayName("Include Private Tags")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("Should private tags be included in the metadata.")]
        public bool PrivateTags
        {
            get { return privateTags; }
            set
            {
                privateTags = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Decides which branch of Evaluate builds the output.
        /// </summary>
        private Type fileType;
        [Browsable(false)]
        public Type FileType
        {
            get
            {
                return fileType;
            }
            set
            {
                // Existing outputs are removed first, so the node always has exactly one "File"
                // output of the current type.
                RemoveOutputs();
                this.AddOutput(new NodeIO("File", value, this, 1, 1, false));
                fileType = value;
            }   
        }


        public NodeReadDicomFolder()
        {
            Name = "DICOM";
            AllowInMenu = false;
            NodeVersion = "0.1";
            NodeType = NodeTypes.Import;
            FillColor = System.Drawing.Color.FromArgb(78, 94, 53);
            // Set through the property so that the "File" output exists from construction.
            FileType = typeof(Image4DFloat);
            // Starts empty, so enabling SetNewName without a name gives the image an empty name.
            newName = "";
            Redraw();
        }

        /// <summary>
        /// Sets the output type based on the provided file.
        /// </summary>
        /// <param name="file">DicomFile with modality metadata.</param>
        /// <returns>True if the output type has been set, false otherwise.</returns>
        public bool SetOutputType(DicomFile file)
        {
            // A missing Modality is read as "". When DataManager.GetMiceType returns null, the
            // output type is left unchanged and the method returns false.
            Type type = DataManager.GetMiceType(file.Dataset.Get(DicomTag.Modality, ""));
            if (type != null)
            {
                FileType = type;
                return true;
            }
            return false;
        }

        public override void Evaluate()
        {
            //Load files in directory
            List<DicomFile> dcmFiles = new List<DicomFile>();
            // The chosen tag set decides which DICOM tags reach the metadata, and AllowPrivate
            // adds private tags when PrivateTags is set.
            DicomTagsSet tags = DicomTagsSet.GetSet(tagsSet);
            tags.AllowPrivate = privateTags;
            DirectoryInfo dir = new DirectoryInfo(folder);
            // GetFiles lists only files directly in the folder, not in subfolders.
            FileInfo[] files = dir.GetFiles();

            if (files.Length == 0)
            {
                throw new Exception("No files to read.");
            }


            SetMaxProgressSteps(files.Length);
            foreach (FileInfo file in files)
            {
                // Files that fail to open are skipped, but each file still advances progress by
                // one step.
                try
                {
                    dcmFiles.Add(DicomFile.Open(file.FullName));
                }
                catch
                {
                    //Ignore files that are not DICOM
                }
                ProgressStep();
            }

            if(fileType == typeof(Image4DFloat))
            {
                Image4DFloat output = DicomProcessor.ProcessImage(dcmFiles, this, tags);
                // The rename applies only to image results.
                if (setNewName)
                {
                    output.Name = NewName;
                }
                Outputs["File"].SetValue(output);
            }
            else if(fileType == typeof(RTStructCollection))
            {
                // Only the first parsed file is used, and First throws if no file opened as DICOM.
                Outputs["File"].SetValue(DicomProcessor.ProcessStructs(dcmFiles.First(), this));
            }
            else if (fileType == typeof(RegistrationCollection))
            {
                Outputs["File"].SetValue(DicomProcessor.ProcessRegistrations(dcmFiles));
            }
            else
            {
                // Reached when FileType is none of the three types handled above.
                throw new Exception("Unknown type: " + FileType.ToString());
            }

            SetAllOutputsReady();
        }
    }
}
