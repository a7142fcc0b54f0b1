/*
 * Reads one value of a DICOM tag from the connected image's metadata and outputs it as a string.
 * Known tags are read from the dataset. Tags whose dictionary keyword is "Unknown" go through
 * DicomHelper's private-tag reader. FieldIndex is 1-based: the first value is fetched on its own,
 * and later values are picked out of the tag's full list, with a range check.
 */
using System;
using System.Linq;
using Mice.Types;
using Mice.Utility.Dicom;

namespace Mice.Nodes
{
    class NodeDicomTagToString : Node
    {
        #region Properties
        [System.ComponentModel.DisplayName("Tag")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The DICOM tag to be extracted. It can be selected from a the list, or written. Private tags are defined like (gggg,eeee).")]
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
        public NodeDicomTagToString()
        {
            Name = "Dicom Tag";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;

            this.AddOutput<string>("Value");
            this.AddInput<Image4DFloat>("Image");
            FieldIndex = 1;
        }

        /// <summary>
        /// When SC is true, shows the tag's string form and the index. Otherwise clears the
        /// caption.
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
            // Tags with a real dictionary keyword are read from the dataset. Unknown ones fall to
            // the private branch below.
            if (!Tag.Tag.DictionaryEntry.Keyword.Equals("Unknown"))
            {
                if (FieldIndex == 1)
                {
                    // The first value is read directly as a string. A null result becomes an
                    // exception instead of an empty output.
                    string v = ds.Get<string>(Tag.Tag, 0);
                    if (v == null)
                        throw new Exception("Could not fetch value.");
                    else
                        Outputs["Value"].SetValue(v);
                }
                else
                {
                    // Later values are read as a string array and indexed. Example: for a tag with
                    // 3 values, FieldIndex 4 gives 3 <= 3, so the range error reports a length of
                    // 3; FieldIndex 3 returns v[2].
                    string[] v = ds.Get<string[]>(Tag.Tag, 0);
                    if (v == null)
                        throw new Exception("Could not fetch value.");
                    else if (v.Length <= FieldIndex - 1)
                        throw new Exception("Field index is out of range, this tag has a length of " + v.Length.ToString() + ".");
                    else
                        Outputs["Value"].SetValue(v[FieldIndex - 1]);
                }
            }
            else
            {
                // Private tags use DicomHelper. The first value is read without an index, and
                // others pass FieldIndex - 1.
                if (FieldIndex == 1)
                    Outputs["Value"].SetValue(DicomHelper.GetPrivateTagAsString(ds, Tag.Tag));
                else
                    Outputs["Value"].SetValue(DicomHelper.GetPrivateTagAsString(ds, Tag.Tag, FieldIndex - 1));
            }

            this.SetAllOutputsReady();
        }
        #endregion
    }
}
