/*
 * Reads one value of a DICOM tag from the metadata of the connected image and outputs it as a
 * double. Tags the dictionary knows are read directly from the dataset. Tags whose dictionary
 * keyword is "Unknown" are treated as private and read through DicomHelper. FieldIndex is 1-based
 * in the property grid and is turned into the 0-based index the readers expect.
 */
using System;
using System.Linq;
using Mice.Types;
using Mice.Utility.Dicom;

namespace Mice.Nodes
{
    class NodeDicomTagToDouble : Node
    {
        #region Properties
        [System.ComponentModel.DisplayName("Tag")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The tag to extract, private tags are defined like (gggg,eeee).")]
        public DicomTagString Tag
        {
            get { return tag; }
            set
            {
                tag = value;
                ShowCondition();
                Invalidate();
            }
        }
        private DicomTagString tag = new DicomTagString();

        [System.ComponentModel.DisplayName("Field Index")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The index of the element to extract from the tag, if it is a single value set this to 1.")]
        public int FieldIndex
        {
            get { return fieldIndex; }
            set 
            {
                if (value > 0)
                {
                    fieldIndex = value;
                    ShowCondition();
                    Invalidate();
                }
            }
        }
        private int fieldIndex;

        [System.ComponentModel.DisplayName("Show Tag")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Should the tag be displayed in the node representation.")]
        public bool SC
        {
            get { return sc; }
            set { sc = value; ShowCondition(); Invalidate(); }
        }
        private bool sc;
        #endregion

        #region Constructors
        public NodeDicomTagToDouble()
        {
            Name = "Dicom Tag";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;

            this.AddOutput<double>("Value");
            this.AddInput<Image4DFloat>("Image");
            FieldIndex = 1;
        }

        /// <summary>
        /// When SC is true, shows the tag's string form followed by the index, such as "tag : 2".
        /// Otherwise clears the caption.
        /// </summary>
        private void ShowCondition()
        {
            if (sc)
            {
                Description = (string)Tag + " : " + FieldIndex.ToString();
                this.BitmapValueOperator = null;
            }
            else
                Description = "";
        } 
        #endregion

        #region Code Execution
        public override void Evaluate()
        {
            Dicom.DicomDataset ds = Inputs["Image"].GetValue<Image4DFloat>().Metadata.DicomData;
            if (Tag == null)
                throw new Exception("Invalid tag.");
            // A tag the dictionary does not know has the keyword "Unknown", which sends it to the
            // private-tag reader instead.
            if(!Tag.Tag.DictionaryEntry.Keyword.Equals("Unknown"))
                Outputs["Value"].SetValue(ds.Get<double>(            Tag.Tag,            FieldIndex- 1));
            else
            {
                // For the first value the private reader is called without an index. Any later
                // value passes FieldIndex - 1.
                if(FieldIndex == 1)
                    Outputs["Value"].SetValue(DicomHelper.GetPrivateTagAsDouble(ds, Tag.Tag));
                else
                    Outputs["Value"].SetValue(DicomHelper.GetPrivateTagAsDouble(ds, Tag.Tag, FieldIndex-1));
            }

            this.SetAllOutputsReady();
        }
        #endregion
    }
}
