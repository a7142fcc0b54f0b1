/*
 * Builds a read-only, filterable DevExpress tree list from a dataset walk. Each element becomes a
 * row showing its tag and dictionary name, its value, its VR code and its length. Sequences,
 * sequence items, fragment sequences and fragments become parent rows, and the rows that follow
 * nest under them. currentElement is the parent for new rows and the stack holds the earlier
 * parents: each begin callback pushes its new row and the matching end callback pops it.
 * SubItemCounter numbers items within a sequence and is saved and restored around nested
 * sequences.
 */
using Dicom;
using Dicom.IO.Buffer;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Data;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.Utils;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mice.Utility.Dicom
{
    class DumpWalker : IDicomDatasetWalker
    {
        /// <summary>
        /// Ancestors of currentElement, with the nearest parent on top. Null is never pushed here.
        /// </summary>
        private Stack<TreeListNode> stack = new Stack<TreeListNode>();

        public TreeList List { get; set; }

        /// <summary>
        /// The parent passed to AppendNode. Null means new rows go in at the root level.
        /// </summary>
        private TreeListNode currentElement;

        private string Indent { get; set; }

        /// <summary>
        /// One-based number of the last item or fragment added at the current nesting level. Zero
        /// means none has been added yet.
        /// </summary>
        public int SubItemCounter = 0;

        /// <summary>
        /// Counters of the enclosing sequences, restored when each sequence ends.
        /// </summary>
        private Stack<int> itemCounterStack = new Stack<int>();

        public void OnBeginWalk()
        {
            // The list is created and configured only when none was assigned. The column
            // FieldNames must match the names used in the SetValue calls below.
            if (this.List == null)
            {
                this.List = new TreeList();
                this.List.BeginUpdate();
                this.List.Dock = DockStyle.Fill;

                this.List.OptionsBehavior.EnableFiltering = true;
                this.List.OptionsView.ShowAutoFilterRow = true;
                this.List.OptionsFilter.FilterMode = FilterMode.Extended;
                this.List.OptionsFind.HighlightFindResults = true;
                this.List.OptionsBehavior.ReadOnly = true;
                this.List.OptionsView.AutoWidth = true;
                TreeListColumn tag = this.List.Columns.Add();
                tag.Name = "Tag";
                tag.FieldName = "Tag";
                tag.ColumnEditName = "Tag";
                tag.OptionsFilter.AutoFilterCondition = AutoFilterCondition.Contains;
                tag.UnboundType = UnboundColumnType.String;
                tag.OptionsColumn.FixedWidth = true;
                // Tag, Code and Length have fixed widths (350, 40 and 50). The Value column has no
                // fixed width, so with AutoWidth it takes the remaining space.
                tag.Width = 350;
                tag.Visible = true;

                TreeListColumn value = this.List.Columns.Add();
                value.Name = "Value";
                value.FieldName = "Value";
                value.ColumnEditName = "Value";
                value.OptionsFilter.AutoFilterCondition = AutoFilterCondition.Contains;
                value.UnboundType = UnboundColumnType.String;
                value.Visible = true;

                TreeListColumn code = this.List.Columns.Add();
                code.Name = "Code";
                code.FieldName = "Code";
                code.ColumnEditName = "Code";
                code.OptionsFilter.AutoFilterCondition = AutoFilterCondition.Contains;
                code.OptionsColumn.FixedWidth = true;
                code.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                code.Width = 40;
                code.Visible = true;

                TreeListColumn length = this.List.Columns.Add();
                length.Name = "Length";
                length.FieldName = "Length";
                length.ColumnEditName = "Length";
                length.OptionsFilter.AutoFilterCondition = AutoFilterCondition.Contains;
                length.OptionsColumn.FixedWidth = true;
                length.Width = 50;
                length.Visible = true;
            }
        }

        public bool OnElement(DicomElement element)
        {
            // The upper-cased tag text, then two spaces, then the dictionary name of the tag.
            string tag = string.Format("{0}  {1}", element.Tag.ToString().ToUpper(), element.Tag.DictionaryEntry.Name);

            string value = "<TOO LARGE>";
            // Values longer than 2048 bytes keep the placeholder so that large data is not
            // converted to text. Shorter multi-valued elements are joined with a backslash, the
            // DICOM value separator.
            if (element.Length <= 2048)
            {
                value = string.Join(@"\", element.Get<string[]>());
            }

            // For UID elements, the dictionary name of the first UID is appended in parentheses
            // unless it is "Unknown". Only the first value is looked up, even when the element
            // holds several.
            if (element.ValueRepresentation == DicomVR.UI && element.Count > 0)
            {
                string uidType = element.Get<DicomUID>(0).Name;
                if (uidType != "Unknown")
                {
                    value = string.Format("{0} ({1})", value, uidType);
                }
            }

            // Element rows are appended under the current parent but never pushed, so they never
            // become parents.
            var node = List.AppendNode(null, currentElement);
            node.SetValue("Tag", tag);
            node.SetValue("Code", element.ValueRepresentation.Code);
            node.SetValue("Length", element.Length.ToString());
            node.SetValue("Value", value);
            return true;
        }

        public Task<bool> OnElementAsync(DicomElement element)
        {
            return Task.FromResult(this.OnElement(element));
        }

        public bool OnBeginSequence(DicomSequence sequence)
        {
            // Saving the counter lets item numbering restart at 1 inside this sequence and resume
            // from the outer value once OnEndSequence restores it.
            this.itemCounterStack.Push(this.SubItemCounter);
            this.SubItemCounter = 0;

            var node = List.AppendNode(null, currentElement);
            node.SetValue("Tag", sequence.Tag.ToString().ToUpper() + " " + sequence.Tag.DictionaryEntry.Name);
            node.SetValue("Code", "");
            node.SetValue("Length", "");
            node.SetValue("Value", "");

            // Item rows that follow nest under this sequence row.
            this.Push(node);

            return true;
        }

        public bool OnBeginSequenceItem(DicomDataset dataset)
        {
            // The first item in a sequence is labelled "Item 1".
            this.SubItemCounter++;

            var node = List.AppendNode(null, currentElement);
            node.SetValue("Tag", "Item " + this.SubItemCounter);
            node.SetValue("Code", "");
            node.SetValue("Length", "");
            node.SetValue("Value", "");

            this.Push(node);
            return true;
        }

        public bool OnEndSequenceItem()
        {
            this.Pop();
            return true;
        }

        public bool OnEndSequence()
        {
            // The counter is restored before the sequence row is popped, mirroring the order used
            // in OnBeginSequence.
            this.SubItemCounter = this.itemCounterStack.Pop();
            this.Pop();
            return true;
        }

        /// <summary>
        /// Unlike OnBeginSequence, this method neither saves nor resets SubItemCounter, so
        /// fragments are numbered on from the counter's current value.
        /// </summary>
        public bool OnBeginFragment(DicomFragmentSequence fragment)
        {
            var node = List.AppendNode(null, currentElement);
            node.SetValue("Tag", fragment.Tag.ToString().ToUpper() + " " + fragment.Tag.DictionaryEntry.Name);
            node.SetValue("Code", "");
            node.SetValue("Length", "");
            node.SetValue("Value", "");

            this.Push(node);

            return true;
        }

        /// <summary>
        /// Each fragment row is pushed as a parent, so every call needs a matching
        /// OnEndFragmentItem to return to the fragment sequence row.
        /// </summary>
        public bool OnFragmentItem(IByteBuffer item)
        {
            this.SubItemCounter++;

            var node = List.AppendNode(null, currentElement);
            node.SetValue("Tag", "Fragment " + this.SubItemCounter);
            node.SetValue("Code", "");
            node.SetValue("Length", item.Size.ToString());
            node.SetValue("Value", "");

            this.Push(node);

            return true;
        }

        public Task<bool> OnFragmentItemAsync(IByteBuffer item)
        {
            return Task.FromResult(this.OnFragmentItem(item));
        }

        public bool OnEndFragmentItem()
        {
            this.Pop();
            return true;
        }

        public bool OnEndFragment()
        {
            this.Pop();
            return true;
        }

        /// <summary>
        /// Resets the walk state so the walker can be reused. EndUpdate lets the list redraw after
        /// the batch of appended rows.
        /// </summary>
        public void OnEndWalk()
        {
            this.stack.Clear();
            this.currentElement = null;
            this.SubItemCounter = 0;

            this.List.EndUpdate();
        }

        /// <summary>
        /// A null current parent (root level) is not pushed, so the first push leaves the stack
        /// empty.
        /// </summary>
        public void Push(TreeListNode node)
        {
            if (this.currentElement != null)
            {
                this.stack.Push(this.currentElement);
            }

            this.currentElement = node;
        }

        /// <summary>
        /// With an empty stack, popping returns to the root level.
        /// </summary>
        public void Pop()
        {
            if (this.stack.Count > 0)
            {
                this.currentElement = this.stack.Pop();
            }
            else
            {
                this.currentElement = null;
            }
        }
    }
}
