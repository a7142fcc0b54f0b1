using System;
using Mice.Utility;
using StringUtils = Mice.Utility.StringUtils;
using System.Collections.Generic;
using DevExpress.XtraEditors.Controls;
using Mice.Types;
using System.ComponentModel;
using System.Xml.Serialization;
using Mice.LinearAlgebra;
using Extreme.Mathematics.Curves;
using Extreme.Mathematics.LinearAlgebra;

namespace Mice.Nodes {
    /// <label>Decimate</label>
    /// <summary>
    /// This filter is used to reduce the number of vertices in a structure. Please note that this is a destructive compression of the structure and depending on your settings will not generate exactly the same mask after decimation.
    /// </summary>
    /// <skip/>
    class NodeStructDecimator : Node {

        private double maxAd = 10;
        /// <category>Decimation</category>
        /// <priority>10</priority>
        /// <gui>valueslider</gui>
        /// <min>0.01</min>
        /// <max>100</max>
        /// <step>0.01</step>
        /// <digits>2</digits>
        /// <description>Set the maximum allowed area difference after the decimation for each polygon in the structure.</description>
        [DisplayName("Max Area Difference (%)")]
        [Category("Decimation")]
        [Browsable(true)]
        [Description("Set the maximum allowed area difference after the decimation for each polygon in the structure.")]
        public double MaxAD {
            get { return maxAd; }
            // Values outside the range (0, 100] are ignored silently and the previous value is
            // kept, so the UI cannot store zero or a negative percentage.
            set { if(value > 0 && value <= 100) { maxAd = value; Invalidate(); } }
        }

        private int it = 5;
        /// <category>Decimation</category>
        /// <priority>20</priority>
        /// <gui>valueslider</gui>
        /// <min>1</min>
        /// <max>20</max>
        /// <step>1</step>
        /// <description>Set the maximum number of iterations.</description>
        [DisplayName("Max Iterations")]
        [Category("Decimation")]
        [Browsable(true)]
        [Description("Set the maximum number of iterations.")]
        public int It {
            get { return it; }
            // Values of zero or below are ignored and the previous value is kept.
            set { if(value > 0) { it = value; Invalidate(); } }
        }

        private bool useFd = false;
        /// <category>Decimation</category>
        /// <priority>30</priority>
        /// <description>If set the fixed delta value will be used to determine if a vertex should be kept or not. The default method is to remove a vertex if the distance to the line formed by the preceding and succeeding vertices is below a fraction of a voxel.</description>
        [DisplayName("Use Fixed Delta")]
        [Category("Decimation")]
        [Browsable(true)]
        [Description("If set the fixed delta value will be used to determine if a vertex should be kept or not. The default method is to remove a vertex if the distance to the line formed by the preceding and succeeding vertices is below a fraction of a voxel.")]
        public bool UseFD {
            get { return useFd; }
            set { useFd = value; Invalidate(); }
        }
        private double delta = 0;
        /// <category>Decimation</category>
        /// <priority>40</priority>
        /// <gui>valueslider</gui>
        /// <min>0</min>
        /// <max>2</max>
        /// <step>0.01</step>
        /// <digits>2</digits>
        /// <description>Sets the threshold distance to the line formed by the preceding and succeeding vertices that will determine if a vertex will be kept or not.</description>
        [DisplayName("Fixed Delta (mm)")]
        [Category("Decimation")]
        [Browsable(true)]
        [Description("Sets the threshold distance to the line formed by the preceding and succeeding vertices that will determine if a vertex will be kept or not.")]
        public double Delta {
            get { return delta; }
            // The stored value is always non-negative; -0.5 is kept as 0.5.
            set { delta = Math.Abs(value); Invalidate(); }
        }

        public NodeStructDecimator() {
            this.Name = "Decimate";
            this.ToolTip = "This filter is used to reduce the number of vertices in a structure. Please note that this is a destructive compression of the structure and depending on your settings will not generate exactly the same mask after decimation.";

            this.AddInput<RTStruct>("In");
            this.AddOutput<RTStruct>("Out");
            this.NodeVersion = "0.1";

        }
        /// <summary>
        /// The settings above only invalidate the node; this method sets no output.
        /// </summary>
        public override void Evaluate() {
        }
    }

    /// <label>Struct Filter</label>
    /// <summary>
    /// This filter is used to filter struct collections by removing or keeping some structures depending on their name.
    /// </summary>
    /// <skip/>
    class NodeStructFilter : Node {
        /// <category>Struct Selection</category>
        /// <priority>5</priority>
        /// <description>A comma separated list of names to match.</description>
        [DisplayName("Structure Name(s)")]
        [Category("Struct Selection")]
        [Browsable(true)]
        [Description("A comma separated list of names to match.")]
        public string StructName {
            get { return structName; }
            set { structName = value; Invalidate(); }
        }
        string structName;


        /// <category>Struct Selection</category>
        /// <priority>10</priority>
        /// <description>Condition to use when matching strings to find the structure(s).</description>
        [DisplayName("Condition")]
        [Category("Struct Selection")]
        [Browsable(true)]
        [Description("Condition to use when matching strings to find the structure(s).")]
        public StringUtils.ComparatorCondition Cond {
            get { return this.cond; }
            set { this.cond = value; this.Invalidate(); }
        }
        StringUtils.ComparatorCondition cond;

        /// <category>Struct Selection</category>
        /// <priority>10</priority>
        /// <description>What action should be taken when a structure matches the filter condition.</description>
        [DisplayName("Action")]
        [Category("Struct Selection")]
        [Browsable(true)]
        [Description("What action should be taken when a structure matches the filter condition.")]
        public StructFilterAction Action {
            get { return this.action; }
            set { this.action = value; this.Invalidate(); }
        }
       public enum StructFilterAction { Discard, Keep }
        StructFilterAction action;

        /// <category>Struct Selection</category>
        /// <priority>20</priority>
        /// <description>If TRUE, a case sensitive string match will be used.</description>
        [DisplayName("Case Sensitive")]
        [Category("Struct Selection")]
        [Browsable(true)]
        [Description("If TRUE, a case sensitive string match will be used.")]
        public bool CaseSensitive {
            get { return caseSensitive; }
            set { caseSensitive = value; Invalidate(); }
        }
        bool caseSensitive;

        public NodeStructFilter() {
            this.Name = "Struct Filter";
            this.ToolTip = "This filter is used to filter struct collections by removing or keeping some structures depending on their name.";

            this.AddInput<RTStructCollection>("In");
            this.AddOutput<RTStructCollection>("Out");
            this.NodeVersion = "0.1";

            // This starts out as an empty string rather than null because Evaluate calls Split on
            // it without a check.
            StructName = "";
            CaseSensitive = false;
        }
        
        public override void Evaluate() {
            List<RTStruct> keeps = new List<RTStruct>();
            RTStructCollection s = Inputs["In"].GetValue<RTStructCollection>();
            RTStructCollection s1 = new RTStructCollection();

            // An empty name list splits to one empty entry, so the result then depends on how an
            // empty name matches under the chosen condition.
            string[] sa = StructName.Split(',');

            if(Action == StructFilterAction.Keep) {
                foreach(string st in sa) {
                    List<RTStruct> l = s.GetStructsByName(st.Trim(), CaseSensitive, Cond);
                    foreach(RTStruct ss in l) {
                        // A structure can match several comma separated names; the keeps list
                        // stops it being cloned into the output twice.
                        if(!keeps.Contains(ss)) {
                            s1.RTStructs.Add(ss.Clone());
                            keeps.Add(ss);
                        }
                    }
                }
            }
            // This is a separate if rather than an else; exactly one branch runs because Action is
            // either Keep or Discard. Any other value leaves s1 as the new, empty collection.
            if(Action == StructFilterAction.Discard) {
                s1 = s.Clone();
                foreach(string st in sa) {
                    // Matches are looked up in the cloned collection s1 rather than in s, so the
                    // references returned are the ones s1 actually holds and can remove.
                    List<RTStruct> l = s1.GetStructsByName(st.Trim(), CaseSensitive, Cond);
                    foreach(RTStruct ss in l) {
                        s1.RTStructs.Remove(ss);
                    }
                }
            }
            Outputs["Out"].SetValue(s1);
            SetAllOutputsReady();
        }
    }


    /// <label>Struct Merge</label>
    /// <summary>
    /// This filter is used to merge multiple struct collections into one collection.
    /// </summary>
    /// <skip/>
    class NodeStructMerge : Node {
        public NodeStructMerge() {
            this.Name = "Struct Merge";
            this.ToolTip = "This filter is used to merge multiple struct collections into one collection.";

            this.AddInputMulti<RTStructCollection>("In");
            this.AddOutput<RTStructCollection>("Out");
            this.NodeVersion = "1.0";
        }
        public override void Evaluate() {
            List<RTStructCollection> inCollection = Inputs["In"].GetValues<RTStructCollection>();
            RTStructCollection outCollection = new RTStructCollection();

            int i = 1;
            foreach(RTStructCollection c in inCollection) {
                foreach(RTStruct s in c.RTStructs) {
                    RTStruct s2 = s.Clone();
                    // ROI numbers are reassigned from 1 across all inputs in input order, so
                    // numbers that clash between collections become unique. For example, two
                    // inputs holding 3 and 2 structures produce numbers 1 to 5.
                    s2.ROINumber = i++;
                    outCollection.RTStructs.Add(s2);
                }
            }
            Outputs["Out"].SetValue(outCollection);
            SetAllOutputsReady();
        }
    }

    /// <label>Reduce</label>
    /// <summary>
    /// Removes parallel vertex points in a structure.
    /// </summary>
    /// <reference name="ITK">The Insight Segmentation and Registration Toolkit [www.itk.org]</reference>
    /// <skip/>
    class NodeStructReduce : Node {
        int it = 5;
        /// <category>Decimation</category>
        /// <priority>0</priority>
        /// <gui>valueslider</gui>
        /// <min>1</min>
        /// <max>20</max>
        /// <step>1</step>
        /// <digits>0</digits>
        /// <steps>1</steps>
        /// <description>Set the maximum number of iterations for polygon reduction.</description>
        [DisplayName("Iterations")]
        [Category("Decimation")]
        [Browsable(true)]
        [Description("Set the maximum number of iterations for polygon reduction.")]
        public int It {
            get { return it; }
            // Values of zero or below are ignored and the previous iteration count is kept.
            set { if(value > 0) { it = value; Invalidate(); } }
        }

        double maxnorm = 0.5;
        /// <category>Decimation</category>
        /// <priority>1</priority>
        /// <gui>valueslider</gui>
        /// <min>0.0</min>
        /// <max>2</max>
        /// <defaultmax>5</defaultmax>
        /// <step>0.1</step>
        /// <digits>2</digits>
        /// <steps>0.1</steps>
        /// <description>The maximum area the parallelogram can have for a point to be removed in mm<sup>2</sup>.</description>
        [DisplayName("Stopping Criteria")]
        [Category("Decimation")]
        [Browsable(true)]
        [Description("The maximum area the parallelogram can have for a point to be removed in mm<sup>2</sup>.")]
        public double MaxNorm {
            // Unlike It, this setter accepts any value, including negative ones.
            get { return maxnorm; }
            set { maxnorm = value; Invalidate(); }
        }

        public NodeStructReduce() {
            Name = "Reduce";
            NodeVersion = "1.0";
            ToolTip = "Reduces the number of points in a structure.";

            AddOutput<RTStructCollection>("Out");
            AddInput<RTStructCollection>("Structure");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }
        public override void Evaluate() {
            // The input is cloned before Optimize and Initialize change the structures in place,
            // so the upstream collection is left unchanged.
            RTStructCollection s = Inputs["Structure"].GetValue<RTStructCollection>().Clone();
            foreach(RTStruct n in s.RTStructs) {
                n.Optimize(maxnorm, It);
                // Initialize runs after Optimize so anything derived from the vertices is rebuilt
                // from the reduced polygons.
                n.Initialize();
            }
            Outputs["Out"].SetValue(s);
            this.SetAllOutputsReady();

        }
    }

    /// <label>Rename</label>
    /// <summary>
    /// Renames structures according to a set of rules defined by the user. Supports export and import of predefined sets of renaming rules.
    /// </summary>
    /// <skip/>
    class NodeStructRenamer : Node {
        public enum NameMapperAction { Keep, Rename, Discard, Stop }

        StringMappingTable rules = "";
        /// <category>Structure Renaming</category>
        /// <priority>99</priority>
        /// <gui>mappingtable</gui>
        /// <description>A list of rules to apply when renaming structures, the list is evaluated from top to bottom and the first matching rule will be applied.</description>
        [DisplayName("Renaming Rules")]
        [Category("Structure Renaming")]
        [Browsable(true), ReadOnly(false)]
        [Description("A list of rules to apply when renaming structures, the list is evaluated from top to bottom and the first matching rule will be applied.")]
        public StringMappingTable Rules {
            get { return rules; }
            set { rules = value; Invalidate(); }
        }

        private NameMapperAction da;
        /// <category>Structure Renaming</category>
        /// <priority>100</priority>
        /// <gui>option</gui>
        /// <description>This is the default action that will be applied if no rules on the list matches the structure.</description>
        [DisplayName("Default Action")]
        [Category("Structure Renaming")]
        [Browsable(true), ReadOnly(false)]
        [Description("This is the default action that will be applied if no rules on the list matches the structure.")]
        public NameMapperAction DA {
            get { return da; }
            set { da = value; Invalidate(); }
        }

        string dName = "_UNKNOWN_";
        /// <category>Structure Renaming</category>
        /// <priority>110</priority>
        /// <gui>text</gui>
        /// <description>If the default action is 'Rename' this is the name that non matching structures will be renamed to. Use <b>$n</b> to insert old structure name and <b>$c</b> to insert duplicate name counter.</description>
        [DisplayName("Default Name")]
        [Category("Structure Renaming")]
        [Browsable(true)]
        [Description("If the default action is 'Rename' this is the name that non matching structures will be renamed to. Use <b>$n</b> to insert old structure name and <b>$c</b> to insert duplicate name counter.")]
        public string DName {
            get { return dName; }
            set { dName = value; Invalidate(); }
        }
        
        public NodeStructRenamer() {
            Name = "Rename";
            ToolTip = "Renames structures according to a set of rules defined by the user. Supports export and import of predefined sets of renaming rules.";

            AddInput<RTStructCollection>("In");
            AddOutput<RTStructCollection>("Out");
            this.NodeVersion = "0.1";
        }
        public override void Evaluate() {
            RTStructCollection incol = Inputs["In"].GetValue<RTStructCollection>();
            RTStructCollection outcol = new RTStructCollection();

            Dictionary<StringUtils.StringComparatorRule, string> lrules = Rules.ToRulesDictionary();
            Dictionary<string, int> counter = new Dictionary<string, int>();

            int count = 1;
            foreach(RTStruct s in incol.RTStructs) {
                bool done = false;
                foreach(KeyValuePair<StringUtils.StringComparatorRule, string> kvp in lrules) {
                    // Rules are tried in dictionary enumeration order, and only the first match is
                    // applied because of the break below.
                    if(kvp.Key.Match(s.ROIName)) {
                        // $n is replaced before $i and $c are checked, so an old name that itself
                        // contains $i or $c is treated as a placeholder as well.
                        string newname = kvp.Value.Replace("$n", s.ROIName);
                        // The $i counter is shared by every rule and by the default rename, and it
                        // only advances when a name actually uses $i.
                        if(newname.Contains("$i")) {
                            newname = newname.Replace("$i", count.ToString());
                            count++;
                        }
                        // The $c counter is keyed by the name with $n and $i already replaced, so
                        // each distinct resulting name counts its own duplicates starting at 1.
                        // For example, two structures renamed to "PTV_$c" become PTV_1 and PTV_2.
                        if(newname.Contains("$c")) {
                            if(!counter.ContainsKey(newname)) {
                                counter.Add(newname, 0);
                            }
                            counter[newname]++;
                            newname = newname.Replace("$c", counter[newname].ToString());
                        }
                        RTStruct news = s.Clone();
                        news.ROIName = newname;
                        outcol.RTStructs.Add(news);
                        done = true;
                        break;
                    }
                }
                if(!done) {
                    // Discard has no case here, so a structure that matches no rule is left out of
                    // the output.
                    switch(DA) {
                        case NameMapperAction.Keep:
                            outcol.RTStructs.Add(s.Clone());
                            break;
                        case NameMapperAction.Rename:
                            RTStruct s2 = s.Clone();
                            // The default name goes through the same $n, $i, $c substitution as
                            // the rules and shares the same counters, so rule and default renames
                            // that produce the same name keep counting together.
                            s2.ROIName = DName.Replace("$n", s.ROIName);
                            if(s2.ROIName.Contains("$i")) {
                                s2.ROIName = s2.ROIName.Replace("$i", count.ToString());
                                count++;
                            }
                            if(s2.ROIName.Contains("$c")) {
                                if(!counter.ContainsKey(s2.ROIName)) {
                                    counter.Add(s2.ROIName, 0);
                                }
                                counter[s2.ROIName]++;
                                s2.ROIName = s2.ROIName.Replace("$c", counter[s2.ROIName].ToString());
                            }
                            outcol.RTStructs.Add(s2);
                            break;
                        case NameMapperAction.Stop:
                            // Stop aborts the whole evaluation on the first unmatched structure,
                            // and no output is set.
                            throw new Exception("Stopped because structure named '" + s.ROIName + "' did not match any rule.");
                    }
                }
            }
            Outputs["Out"].SetValue(outcol);
            SetAllOutputsReady();
        }
    }

    /// <label>Re-Slice</label>
    /// <summary>
    /// Re-slices the structure to fit in a new image space..
    /// </summary>
    /// <skip/>
    class NodeStructReslice : Node {
        Image4D.ImageType iType = Image4D.ImageType.Image;
        /// <category>Reference Image</category>
        /// <priority>100</priority>
        /// <gui>option</gui>
        /// <description>The type of image to get new slice positions from.</description>
        [DisplayName("Image Type")]
        [Category("Reference Image")]
        [Browsable(true)]
        [Description("The type of image to get new slice positions from.")]
        public Image4D.ImageType IType {
            get { return iType; }
            // Changing the image type rebuilds the inputs, so the Reference input takes the
            // matching image class and any existing link to it has to be made again.
            set { iType = value; Invalidate(); UpdateIOs(); }
        }

        double minArea = 0.01;
        /// <category>Structure Generation</category>
        /// <priority>10</priority>
        /// <gui>valueslider</gui>
        /// <min>0</min>
        /// <max>5</max>
        /// <digits>2</digits>
        /// <step>0.01</step>
        /// <smallchange>0.01</smallchange>
        /// <largechange>0.5</largechange>
        /// <editbox>true</editbox>
        /// <description>Sets the minimum area a closed contour must have to be kept after re-slicing.</description>
        [DisplayName("Min Polygon Area (mm2)")]
        [Category("Structure Generation")]
        [Browsable(true)]
        [Description("Sets the minimum area a closed contour must have to be kept after re-slicing.")]
        public double MinArea {
            get { return minArea; }
            set { minArea = value; Invalidate(); }
        }

        public NodeStructReslice() {
            Name = "Re-Slice";
            ToolTip = "Re-slices the structure to fit in a new image space..";

            AddOutput<RTStructCollection>("Out");
            this.NodeVersion = "1.0";

            UpdateIOs();
        }

        /// <summary>
        /// Every input is removed and re-added, with Structure first, then Reference, then the
        /// field inputs; Evaluate looks both of these up by name.
        /// </summary>
        private void UpdateIOs() {
            RemoveInputs();
            AddInput<RTStructCollection>("Structure");
            // An image type without a case here leaves no Reference input, and Evaluate would then
            // fail when it looks that input up.
            switch(IType) {
                case Image4D.ImageType.Mask:
                    AddInput<Image4DBool>("Reference");
                    break;
                case Image4D.ImageType.Image:
                    AddInput<Image4DFloat>("Reference");
                    break;
                case Image4D.ImageType.Complex:
                    AddInput<Image4DComplex>("Reference");
                    break;
                case Image4D.ImageType.Vector:
                    AddInput<Image4DVector3>("Reference");
                    break;
            }
            AddFieldInputs();
        }
        public override void Evaluate() {
            // The structures are cloned because re-slicing changes the collection in place.
            RTStructCollection s = Inputs["Structure"].GetValue<RTStructCollection>().Clone();
            Image4D r = Inputs["Reference"].GetValue<Image4D>();

            // Contours whose area ends up below MinArea in mm2 are dropped during re-slicing.
            s.ReSliceToReference(r, minArea, null);

            Outputs["Out"].SetValue(s);
            SetAllOutputsReady();
        }
    }

    /// <label>Point Data</label>
    /// <summary>
    /// Converts connected structures into point data.
    /// </summary>
    /// <skip/>
    class NodeStructToData : Node {
        public NodeStructToData() {
            Name = "Point Data";
            ToolTip = "Converts connected structures into point data.";

            this.AddInput<RTStructCollection>("Structure");
            this.AddOutput<DataCollection>("Points");
            this.NodeVersion = "1.0";
        }

        public override void Evaluate() {
            RTStructCollection s = Inputs["Structure"].GetValue<RTStructCollection>();
            DataCollection outdatac = new DataCollection();
            outdatac.Name = "Structure Points";
            
            List<string> headers = new List<string>();
            headers.Add("ID");
            headers.Add("Name");
            headers.Add("Number");
            headers.Add("Type");
            headers.Add("Contour");
            headers.Add("Polygon");
            headers.Add("X");
            headers.Add("Y");
            headers.Add("Z");
            headers.Add("ReferenceID");
            headers.Add("ReferenceClass");
            outdatac.NewDataTable (outdatac.Name, headers);

            int id = 1;
            foreach(RTStruct current in s.RTStructs) {
                foreach(KeyValuePair<int, RTStructContourSeq> pair in current.ContourSeqs) {
                    RTStructContourSeq cgs = pair.Value;
                    int ci = cgs.Index;
                    // Polygon numbering restarts at 1 for each contour sequence, so a row is
                    // identified by ID, Contour and Polygon together.
                    int pcount = 1;
                    foreach(RTStructPolygon poly in cgs.Polygons) {
                        // The last three slots are placeholders for X, Y and Z, filled per vertex
                        // below; the headers and this row must stay in the same column order.
                        string[] row = new string[] { id.ToString(), current.ROIName, current.ROINumber.ToString(), current.InterpretedType.ToString(), ci.ToString(), pcount.ToString()
                                ,"","","" };
                        // Every vertex reuses the same row array, overwriting only X, Y and Z;
                        // this relies on AddRow not keeping a reference to the array it is given.
                        foreach(Vector3 p in poly.Vertecies) {
                            row[6] = p[0].ToString();
                            row[7] = p[1].ToString();
                            row[8] = p[2].ToString();
                            outdatac.AddRow(row);
                        }
                        pcount++;
                    }
                }
                // The ID advances only for structures that have at least one contour sequence, so
                // empty structures add no rows and leave no gap in the IDs. For example,
                // structures A (with contours), B (none) and C (with contours) get IDs 1 and 2.
                if(current.ContourSeqs.Count > 0) {
                    id++;
                }
            }
            Outputs["Points"].SetValue(outdatac);
            SetAllOutputsReady();

        }
    }
}
