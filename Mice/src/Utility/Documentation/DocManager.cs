/*
 * Generates markdown documentation pages for registered node types and checks existing
 * documentation against the nodes' own settings. BuildNodesDocumentation walks a menu definition
 * XML through the recursive WriteElement. Each node button becomes a Page entry in the chosen
 * project file plus a markdown file from GenerateTemplate, which also saves the node icon.
 * CheckNodeDescriptions reads every .md file through ProcessDocFile and compares its settings
 * headings with the node's settings. Where descriptions differ, it rewrites the Description
 * attribute in the node's .cs file through FixSettingDesc, so the code follows the docs. The
 * PaintHelper field ph supplies icons and IO colors and must be initialized before
 * GenerateTemplate or GetIOSvg uses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.Painting;
using Mice.Utility.UI;
using Rennovia.Licensing;
using LicenseManager = Rennovia.Licensing.LicenseManager;

namespace Mice.Utility.Documentation
{
    class DocManager
    {
        /// <summary>
        /// Maps a type's short Name, not its full name, to the type used for labeling. Every entry
        /// maps to string, so these setting types get the text label in GetTypeLabel.
        /// </summary>
        static Dictionary<string, Type> TypeConversionDict = new Dictionary<string, Type>();
        static DocManager()
        {
            TypeConversionDict.Add("ElastixString", typeof(string));
            TypeConversionDict.Add("PathString", typeof(string));
            TypeConversionDict.Add("FileString", typeof(string));
            TypeConversionDict.Add("String", typeof(string));
            TypeConversionDict.Add("DataTableString", typeof(string));
            TypeConversionDict.Add("AdvancedTextString", typeof(string));
            TypeConversionDict.Add("DataConnection", typeof(string));
            TypeConversionDict.Add("MiceProcess", typeof(string));
            TypeConversionDict.Add("StringMappingTable", typeof(string));
            TypeConversionDict.Add("PythonString", typeof(string));
            TypeConversionDict.Add("MatlabString", typeof(string));
            TypeConversionDict.Add("DicomTagString", typeof(string));
            
            TypeConversionDict.Add("Type", typeof(string));
        }

        /// <summary>
        /// Runs only after the user picks a project XML file. The file must contain
        /// Project/Content/Pages; otherwise the Element chain yields null and the Add throws. Each
        /// run appends a new "Nodes" Menu under Pages, fills it from MenuDefinition.xml in the
        /// application base folder, and saves the project file in place.
        /// </summary>
        public void BuildNodesDocumentation()
        {
            if (Dialog.OpenFile("xml", out FileInfo mdocProjectFile))
            {
                // Created here so every page generated in this run shares one initialized painter.
                ph = new PaintHelper();
                ph.Initialize();

                XDocument doc = XDocument.Load(mdocProjectFile.FullName);
                XElement pages = doc.Element("Project").Element("Content").Element("Pages");

                XElement nodesElement = new XElement("Menu");
                nodesElement.Add(new XAttribute("Title", "Nodes"));
                pages.Add(nodesElement);

                XElement pagesOnly = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MenuDefinition.xml"));

                foreach (XElement item in pagesOnly.Elements())
                    WriteElement(item, nodesElement, Path.Combine(mdocProjectFile.DirectoryName, "content"));

                doc.Save(mdocProjectFile.FullName);
            }
        }

        public void CheckNodeDescriptions()
        {
            // Both folder dialogs must be confirmed. The report lists per-file problems from
            // ProcessDocFile, then every registered node type that no documentation file names,
            // and is shown in a modal text viewer.
            if (Dialog.SelectFolder(out string docFolder, "Select documentation folder") && Dialog.SelectFolder(out string cSharpFolder, "Select VS project folder"))
            {
                Dictionary<string, Dictionary<string, string>> documentationDict = new Dictionary<string, Dictionary<string, string>>();
                Dictionary<string, string> codeDict = new Dictionary<string, string>();
                HashSet<string> documentedNodes = new HashSet<string>();
                StringBuilder sblr = new StringBuilder();

                foreach (string filePath in Directory.GetFiles(cSharpFolder, "*.cs", SearchOption.AllDirectories))
                {
                    // Keys on the bare file name; when two .cs files share a name in different
                    // folders, the first one found is kept.
                    string codeFileName = new FileInfo(filePath).Name;
                    if (!codeDict.ContainsKey(codeFileName))
                        codeDict.Add(codeFileName, filePath);
                }

                string[] docFiles = Directory.GetFiles(docFolder, "*.md", SearchOption.AllDirectories);
                foreach (string file in docFiles)
                {
                    string docClassName = ProcessDocFile(file, documentationDict, sblr, codeDict);
                    // Files with no Class line return "" and are not counted as documenting
                    // anything.
                    if (docClassName.Trim().Length > 0 && !documentedNodes.Contains(docClassName))
                        documentedNodes.Add(docClassName);
                }

                List<string> undocumentedNodes = new List<string>();
                // NodeDictionary keys are compared with the names taken from the Class lines, so a
                // doc must name the key exactly.
                foreach (string nodeName in TypeDictionary.NodeDictionary.Keys)
                {
                    if (!documentedNodes.Contains(nodeName))
                        undocumentedNodes.Add(nodeName);
                }

                if (undocumentedNodes.Count > 0)
                {
                    sblr.AppendLine("***** Nodes Lacking Documentation *****");
                    foreach (string node in undocumentedNodes)
                    {
                        sblr.AppendLine(node);
                    }
                }

                TextViewerForm viewer = new TextViewerForm();
                viewer.SetText("Info", sblr.ToString());
                viewer.ShowDialog();
            }
        }

        /// <summary>
        /// Normalizes a description so it can be compared with, and written into, a C#
        /// Description("...") attribute. Whitespace runs become one space, double quotes become
        /// single quotes, and "**" bold markers are removed. For example, "  Sets the
        /// **\"gain\"**\tvalue " becomes "Sets the 'gain' value".
        /// </summary>
        private string CleanDescription(string description)
        {
            description = Regex.Replace(description, @"\s+", " ");
            return description.Replace("\"", "'").Replace("**", "").Trim();
        }

        /// <summary>
        /// Returns the class name found in one markdown file and appends that file's problems to
        /// sblr. documentationDict collects, per class, each setting name mapped to its cleaned
        /// description across all files, which is how duplicate class docs are detected. codeDict
        /// maps "Name.cs" to a path for FixSettingDesc.
        /// </summary>
        private string ProcessDocFile(string file, Dictionary<string, Dictionary<string, string>> documentationDict,
            StringBuilder sblr, Dictionary<string, string> codeDict)
        {
            List<string> currentErrors = new List<string>();
            string[] lines = File.ReadAllLines(file);

            string foundClassName = "";

            foreach (string line in lines)
            {
                // Only the first "Class:" line counts. The name is the text between the first two
                // "**" markers, so "Class: **GaussianBlur**" yields "GaussianBlur"; a line without
                // "**" makes the [1] index throw.
                if (line.StartsWith("Class:"))
                {
                    foundClassName = line.Split(new[] { "**" }, StringSplitOptions.None)[1];
                    break;
                }
            }

            if (foundClassName.Length > 0)
            {
                // The header is padded with '*' to 100 characters (for example "** Blur " plus 92
                // stars) to separate files in the report.
                string paddedName = "** " + foundClassName + " ";
                while (paddedName.Length < 100)
                    paddedName += "*";

                currentErrors.Add(paddedName);
                // The path must contain the split marker; only the part after its first occurrence
                // is shown, and a path without the marker throws.
                currentErrors.Add("File: [" + file.Split(new[] { "GitHub" }, StringSplitOptions.None)[1] + "]");

                if (documentationDict.ContainsKey(foundClassName))
                    currentErrors.Add("!! Duplicate class, one or more documentation files for the same node.");
                else
                {
                    documentationDict.Add(foundClassName, new Dictionary<string, string>());
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Settings are read from the line after a "## Settings" heading up to the
                        // next "## " heading. "### " category headings match neither test and are
                        // skipped.
                        if (lines[i].Contains("## Settings"))
                        {
                            i++;
                            for (; i < lines.Length; i++)
                            {
                                if (lines[i].StartsWith("## "))
                                {
                                    break;
                                }
                                else if (lines[i].StartsWith("#### "))
                                {
                                    // The text before the first '<' is the name, which drops the
                                    // type label span that GenerateTemplate writes. For example,
                                    // "#### Kernel Size <span class=...>" gives "Kernel Size".
                                    string settingName = lines[i].Split('<')[0].Replace("#", "").Trim();
                                    // A repeated name gets '!' appended until it is unique, so
                                    // both entries stay and the extra one later shows up as a name
                                    // mismatch.
                                    while (documentationDict[foundClassName].ContainsKey(settingName))
                                    {
                                        currentErrors.Add("Duplicate Setting Name, Setting: [" + settingName + "]");
                                        settingName += "!"; // For error checking, not for generating.
                                    }

                                    // Check Capitalization of setting name.
                                    int nameLen = settingName.Split(' ').Length;
                                    // With n words, at least n-1 capitals are needed, and two-word
                                    // names need two. "Kernel size" (1 capital, 2 words) is
                                    // flagged; "Number of Iterations" (2 capitals, 3 words)
                                    // passes. Single words are never checked.
                                    if (nameLen > 1)
                                    {
                                        int upperCount = 0;
                                        for (int c = 0; c < settingName.Length; c++)
                                        {
                                            if (char.IsUpper(settingName[c]))
                                                upperCount++;
                                        }

                                        if (upperCount < (nameLen - 1) || (nameLen == 2 && upperCount < 2))
                                            currentErrors.Add("Capitalization: [" + settingName + "]");
                                    }

                                    // The line right after each heading is taken as that setting's
                                    // description, cleaned so it compares equal to the code text.
                                    documentationDict[foundClassName].Add(settingName, CleanDescription(lines[i + 1]));
                                }
                            }
                        }
                    }


                    if (TypeDictionary.NodeDictionary.ContainsKey(foundClassName))
                    {
                        // Requires a parameterless constructor on the registered type.
                        Node currentNode = (Node)Activator.CreateInstance(TypeDictionary.NodeDictionary[foundClassName]);

                        Dictionary<string, string> settingsDict = new Dictionary<string, string>();

                        // Nodes with a Settings collection are read from it; other nodes fall back
                        // to their writable properties, with DisplayName as the setting name. Both
                        // paths skip "RunSingle".
                        if (currentNode.Settings.Count > 0)
                        {
                            foreach (NodeSetting nodeSetting in currentNode.Settings.GetProperties())
                            {
                                if (nodeSetting.Name == "RunSingle") continue;

                                settingsDict.Add(nodeSetting.Name, nodeSetting.Description);
                            }
                        }
                        else
                        {
                            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(currentNode);
                            foreach (PropertyDescriptor property in properties)
                            {
                                // The ReadOnlyAttribute indexer returns the default (No) when the
                                // attribute is absent, so undecorated properties count as
                                // settings.
                                if (property.Attributes[typeof(ReadOnlyAttribute)].Equals(ReadOnlyAttribute.No) && property.Name != "RunSingle")
                                {
                                    string settingName = property.DisplayName;
                                    while (settingsDict.ContainsKey(settingName))
                                    {
                                        currentErrors.Add("Duplicate Node Setting Name, Setting: [" + settingName + "]");
                                        settingName += "!"; // For error checking, not for generating.
                                    }

                                    settingsDict.Add(settingName, property.Description);
                                }
                            }
                        }

                        // Forward pass: each node setting must appear in the docs with an
                        // identical cleaned description.
                        foreach (KeyValuePair<string, string> setting in settingsDict)
                        {
                            if (documentationDict[foundClassName].ContainsKey(setting.Key))
                            {
                                // The docs are treated as the source: a differing description is
                                // written back into the node's .cs file, found by the
                                // "ClassName.cs" file-name key.
                                if (documentationDict[foundClassName][setting.Key] != setting.Value)
                                {
                                    currentErrors.Add("Settings description mismatch, Setting: [" + setting.Key + "] ");

                                    if (codeDict.ContainsKey(foundClassName + ".cs"))
                                    {
                                        if (!FixSettingDesc(codeDict[foundClassName + ".cs"], setting.Key, documentationDict[foundClassName][setting.Key]))
                                        {
                                            currentErrors.Add("Failed fix.");
                                        }
                                    }
                                    else
                                    {
                                        currentErrors.Add("!! Can't find class file: " + foundClassName + ".cs");
                                    }
                                }
                            }
                            else
                            {
                                currentErrors
                                    .Add("Settings name mismatch, Setting: [" + setting.Key +
                                         "] not present in documentation.");
                            }
                        }

                        // Reverse pass: reports documented settings that the node lacks.
                        foreach (KeyValuePair<string, string> setting in documentationDict[foundClassName])
                        {
                            if (!settingsDict.ContainsKey(setting.Key))
                            {
                                currentErrors
                                    .Add("Settings name mismatch, Setting: [" + setting.Key +
                                         "] not present in MICE node.");
                            }
                        }
                    }
                    else
                    {
                        currentErrors.Add("No class named [" + foundClassName + "] exists in MICE.");
                    }
                }

                currentErrors.Add("");

                // The header, the file line and the trailing blank are always present in this
                // branch, so more than three entries means at least one real problem. Files
                // without problems add nothing to the report.
                if (currentErrors.Count > 3)
                {
                    foreach (string curErr in currentErrors)
                    {
                        sblr.AppendLine(curErr);
                    }
                }
            }

            return foundClassName;
        }

        /// <summary>
        /// Rewrites the first source line containing DisplayName("setting") so that its Description
        /// carries the given text, then saves the whole file. Returns false when no line matches.
        /// </summary>
        private bool FixSettingDesc(string file, string setting, string description)
        {
            string[] lines = File.ReadAllLines(file);
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("DisplayName(\"" + setting + "\")"))
                {
                    // Found the Setting.
                    string line = lines[i].Trim().TrimEnd(']').TrimStart('[');

                    bool inQoutes = false;
                    // Commas inside quoted strings become 'Æ' so the split on ',' separates
                    // attributes only; the placeholder is turned back into ',' after splitting.
                    // Replacing one character keeps the length, so c stays a valid index.
                    for (int c = 0; c < line.Length; c++)
                    {
                        if (inQoutes && line[c] == ',')
                            line = ReplaceAtIndex(c, 'Æ', line);

                        if (line[c] == '"')
                            inQoutes = !inQoutes;
                    }

                    List<string> split = line.Split(',').ToList();
                    bool replaced = false;

                    for (int c = 0; c < split.Count; c++)
                    {
                        split[c] = split[c].Trim().Replace('Æ', ',');
                        if (split[c].Contains("Description("))
                        {
                            // The text before "Description(" in that piece is kept and the rest is
                            // replaced. For example, [Category("A"), DisplayName("Size"),
                            // Description("Old, text")] becomes [Category("A"),
                            // DisplayName("Size"), Description("New")]. The description is
                            // inserted unescaped, which depends on CleanDescription having already
                            // turned '"' into '\''.
                            split[c] = split[c].Substring(0, split[c].IndexOf("Description(")) + "Description(\"" + description + "\")";
                            replaced = true;
                            break;
                        }
                    }

                    // Lines with no Description attribute get one appended at the end.
                    if (!replaced)
                    {
                        split.Add("Description(\"" + description + "\")");
                        replaced = true;
                    }

                    lines[i] = "        [" + string.Join(", ", split.ToArray()) + "]";

                    File.WriteAllLines(file, lines);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a copy of word with the character at index i replaced; i must be inside the
        /// string.
        /// </summary>
        private static string ReplaceAtIndex(int i, char value, string word)
        {
            char[] letters = word.ToCharArray();

            letters[i] = value;

            return string.Join("", letters);
        }

        static char[] chars = "abcdef0123456789".ToCharArray();
        static Random random = new Random();
        /// <summary>
        /// Builds a 16-character ID from the shared Random and the chars table; it is used for page
        /// IDs and markdown file names.
        /// </summary>
        public static string NewID()
        {
            char[] buffer = new char[16];
            for (int i = 0; i < 16; i++)
            {
                buffer[i] = chars[random.Next(chars.Length - 1)];
            }

            return new string(buffer);
        }

        /// <summary>
        /// Elements with a License attribute are skipped along with all their children. A Menu
        /// becomes a titled Menu and is recursed into, and a Group's children are added flat into
        /// the current menu. A Button produces a page, and any other element name is ignored.
        /// </summary>
        private void WriteElement(XElement e, XElement nodesElement, string contentFolder)
        {
            if (e.Attribute("License") != null)
            {
                return;
            }
            else if (e.Name == "Menu")
            {
                XElement ele = new XElement("Menu");
                ele.Add(new XAttribute("Title", e.Attribute("Name").Value));

                foreach (XElement item in e.Elements())
                    WriteElement(item, ele, contentFolder);

                nodesElement.Add(ele);
            }
            else if (e.Name == "Button")
            {
                // The button's first attribute value is the node type key, and its element text
                // becomes the page title.
                string nodeName = e.Attributes().First().Value.ToString();

                if (TypeDictionary.NodeDictionary.ContainsKey(nodeName))
                {
                    Node currentNode = (Node)Activator.CreateInstance(TypeDictionary.NodeDictionary[nodeName]);

                    // Nodes with the PROMICE feature get no page and no markdown file.
                    if (!currentNode.HasFeature(LicenseManager.LicenseFeature.PROMICE))
                    {
                        string source = GenerateTemplate(currentNode, contentFolder);

                        string id = NewID();

                        XElement page = new XElement("Page", e.Value.ToString());
                        page.Add(new XAttribute("ID", id));
                        page.Add(new XAttribute("Code", "py"));

                        nodesElement.Add(page);
                        File.WriteAllText(Path.Combine(contentFolder, "pages", id + ".md"), source);
                    }
                }
            }
            else if (e.Name == "Group")
            {
                foreach (XElement item in e.Elements())
                    WriteElement(item, nodesElement, contentFolder);
            }
        }

        /// <summary>
        /// Created lazily by GenerateTemplate when null. GetIOSvg also reads it, so it must exist
        /// before any template is built.
        /// </summary>
        private PaintHelper ph = null;

        public string GenerateTemplate(Node CurrentNode, string contentFolder, bool selectImagePath = false, bool copyToClipboard = false)
        {
            if (ph == null)
            {
                ph = new PaintHelper();
                ph.Initialize();
            }

            string template = Properties.Resources.NodeMarkdownTemplate;
            string nodeInputs = "";

            foreach (NodeIO input in CurrentNode.Inputs.Values)
            {
                nodeInputs += ":::box\r\n";
                nodeInputs += "#### " + GetIOSvg(input) + input.Name + "\r\n";
                nodeInputs += "*Missing description.*\r\n";
                nodeInputs += ":::tiny\r\n";
                // An optional multi input of value type Image with MinInputs 2 reads "Type:
                // **Image**, Optional, Multiple (Minimum = 2)". The minimum appears only when it
                // is above 1.
                nodeInputs += "Type: **" + input.ValueType.Name + "**" + ", " + (input.IsOptional ? "Optional" : "Required") + ", " + (input.IsMultiInput ? "Multiple" : "Single") + (input.MinInputs > 1 ? " (Minimum = " + input.MinInputs + ")" : "") + "\r\n";
                nodeInputs += ":::\r\n";
                nodeInputs += ":::\r\n";
            }

            string nodeOutputs = "";

            foreach (NodeIO output in CurrentNode.Outputs.Values)
            {
                nodeOutputs += ":::box\r\n";
                nodeOutputs += "#### " + GetIOSvg(output) + output.Name + "\r\n";
                nodeOutputs += "*Missing description.*\r\n";
                nodeOutputs += ":::tiny\r\n";
                nodeOutputs += "Type: **" + output.ValueType.Name + "**\r\n";
                nodeOutputs += ":::\r\n";
                nodeOutputs += ":::\r\n";
            }

            string nodeReferences = "";
            int refCount = 1;
            if (CurrentNode.References.Count > 0)
            {
                // References become numbered <p> lines, starting at 1, inside a :::tiny block.
                nodeReferences = ":::tiny\r\n";
                foreach (string reference in CurrentNode.References.ToList())
                {
                    nodeReferences += "<p> " + refCount + ". " + reference.Trim() + "</p>\r\n";
                    refCount++;
                }
                nodeReferences += ":::\r\n";
            }

            // Entries are grouped by category name.
            Dictionary<string, List<string>> settingsDict = new Dictionary<string, List<string>>();

            if (CurrentNode.Settings.Count > 0)
            {
                foreach (NodeSetting nodeSetting in CurrentNode.Settings.GetProperties())
                {
                    if (nodeSetting.Name == "RunSingle") continue;

                    if (!settingsDict.ContainsKey(nodeSetting.Category))
                        settingsDict.Add(nodeSetting.Category, new List<string>());

                    string entry = "";
                    // This "#### Name <label>" heading shape is what ProcessDocFile parses back,
                    // cutting the name at '<'.
                    entry += "#### " + nodeSetting.Name + " " + GetTypeLabel(nodeSetting.Type) + "\r\n";
                    entry += (nodeSetting.Description.Trim().Length == 0 ? "*Missing description.*" : nodeSetting.Description.Trim()) + "\r\n";

                    if (nodeSetting.Type.IsEnum)
                    {
                        entry += ":::tiny\r\n";
                        entry += "Values: **" + string.Join(", ", Enum.GetNames(nodeSetting.Type)) + "**\r\n";
                        entry += ":::\r\n";
                    }

                    settingsDict[nodeSetting.Category].Add(entry);
                }
            }
            else
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(CurrentNode);

                foreach (PropertyDescriptor property in properties)
                {
                    if (property.Attributes[typeof(ReadOnlyAttribute)].Equals(ReadOnlyAttribute.No) && property.Name != "RunSingle")
                    {
                        if (!settingsDict.ContainsKey(property.Category))
                            settingsDict.Add(property.Category, new List<string>());

                        string entry = "";
                        entry += "#### " + property.DisplayName + " " + GetTypeLabel(property.PropertyType) + "\r\n";
                        entry += (property.Description.Trim().Length == 0 ? "*Missing description.*" : property.Description.Trim()) + "\r\n";

                        if (property.PropertyType.IsEnum)
                        {
                            entry += ":::tiny\r\n";
                            entry += "Values: **" + string.Join(", ", Enum.GetNames(property.PropertyType)) + "**\r\n";
                            entry += ":::\r\n";
                        }

                        settingsDict[property.Category].Add(entry);
                    }
                }
            }

            string nodeSettings = "";
            // With one category, no "### " category headings are written; with two or more, each
            // category gets a heading above its boxes. With none, nodeSettings stays empty.
            if (settingsDict.Count == 1)
            {
                foreach (string settingEntry in settingsDict.First().Value)
                {
                    nodeSettings += ":::box\r\n";
                    nodeSettings += settingEntry;
                    nodeSettings += ":::\r\n";
                }
            }
            else
            {
                foreach (KeyValuePair<string, List<string>> settingCategory in settingsDict)
                {
                    nodeSettings += "### " + settingCategory.Key + "\r\n";

                    foreach (string settingEntry in settingCategory.Value)
                    {
                        nodeSettings += ":::box\r\n";
                        nodeSettings += settingEntry;
                        nodeSettings += ":::\r\n";
                    }
                }
            }

            string nodeName = CurrentNode.GetType().Name;
            // The icon file name is the lowercased class name, so "GaussianBlur" gives
            // "gaussianblur.png". The page always links the icon under images/nodes.
            string finalIconPath = nodeName.ToLower() + ".png";
            if (selectImagePath == true)
            {
                // Cancelling the folder dialog writes no icon.
                if (Dialog.SelectFolder(out string imageFolder, "Select Image Folder"))
                {
                    if (!Directory.Exists(imageFolder))
                        Directory.CreateDirectory(imageFolder);

                    string iconPath = Path.Combine(imageFolder, finalIconPath);
                    ph.GenerateIcon(CurrentNode).Save(iconPath, ImageFormat.Png);
                }
            }
            else
            {
                string folder = Path.Combine(contentFolder, "images", "nodes");
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                string iconPath = Path.Combine(folder, finalIconPath);
                ph.GenerateIcon(CurrentNode).Save(iconPath, ImageFormat.Png);
            }

            // An empty section loses its heading. The match succeeds only when the template has
            // CRLF line endings before "## Inputs" and the other headings.
            if (nodeInputs.Length == 0)
                template = template.Replace("\r\n## Inputs", "");

            if (nodeOutputs.Length == 0)
                template = template.Replace("\r\n## Outputs", "");

            if (nodeSettings.Length == 0)
                template = template.Replace("\r\n## Settings", "");

            if (nodeReferences.Length == 0)
                template = template.Replace("\r\n## References", "");

            template = template.Replace("@nodeimage", "![Node Icon](images/nodes/" + finalIconPath + ")");
            template = template.Replace("@title", CurrentNode.Name);
            template = template.Replace("@classname", nodeName);
            // This fixed tooltip text is swapped for the missing-description marker.
            template = template.Replace("@description", (CurrentNode.ToolTip == "No description available."
                ? "*Missing description.*"
                : CurrentNode.ToolTip));
            template = template.Replace("@inputs", nodeInputs.Trim());
            template = template.Replace("@outputs", nodeOutputs.Trim());
            template = template.Replace("@settings", nodeSettings.Trim());
            template = template.Replace("@references", nodeReferences.Trim());

            if (copyToClipboard == true)
            {
                System.Windows.Clipboard.SetText(template);
                Dialog.Message("Clipboard", "Node template copied to clipboard.");
            }

            return template;
        }

        /// <summary>
        /// Names found in TypeConversionDict are first mapped to string, so a FileString setting
        /// gets the red "Text" label. Enums become "Selection", bool "Boolean", double and float
        /// "Number", int, long and uint "Integer", and DateTime "Date". Any other type shows its
        /// own Name.
        /// </summary>
        private string GetTypeLabel(Type type)
        {
            if (TypeConversionDict.ContainsKey(type.Name))
                type = TypeConversionDict[type.Name];

            string start = "<span class=\"label ";

            if (type.IsEnum)
                return start + " label-purple\">Selection</span>";
            else if (type == typeof(bool))
                return start + " label-light-blue\">Boolean</span>";
            else if (type == typeof(string))
                return start + " label-red\">Text</span>";
            else if (type == typeof(double))
                return start + " label-blue\">Number</span>";
            else if (type == typeof(float))
                return start + " label-blue\">Number</span>";
            else if (type == typeof(int))
                return start + " label-green\">Integer</span>";
            else if (type == typeof(long))
                return start + " label-green\">Integer</span>";
            else if (type == typeof(uint))
                return start + " label-green\">Integer</span>";
            else if (type == typeof(DateTime))
                return start + " label-yellow\">Date</span>";
            else
                return start + " label-default\">" + type.Name + "</span>";
        }

        /// <summary>
        /// Required IOs draw a circle and optional ones a square, both stroked and filled with ph's
        /// IO colors. Multi-inputs add a smaller, half-transparent black shape inside. The result
        /// is a 20x20 inline SVG placed before the IO name in headings.
        /// </summary>
        private string GetIOSvg(NodeIO io)
        {
            string svgString = "";
            if (!io.IsOptional)
            {
                svgString += "<svg width=\"20\" height=\"20\"><circle cx=\"10\" cy=\"8\" r=\"6\" stroke=\"" +
                             ToHex(ph.GetIOStrokeColor(io)) +
                             "\" stroke-width=\"1\" fill=\"" + ToHex(ph.GetIOFillColor(io)) + "\" />";

                if (io.IsMultiInput)
                {
                    svgString += "<circle cx=\"10\" cy=\"8\" r=\"3\" fill=\"#000\" opacity=\"0.5\"/>";
                }
            }
            else
            {
                svgString += "<svg width=\"20\" height=\"20\"><rect x=\"4\" y=\"3\" width=\"11\" height=\"11\" stroke=\"" +
                             ToHex(ph.GetIOStrokeColor(io)) +
                             "\" stroke-width=\"1\" fill=\"" + ToHex(ph.GetIOFillColor(io)) + "\" />";

                if (io.IsMultiInput)
                {
                    svgString += "<rect x=\"7\" y=\"6\" width=\"5\" height=\"5\" fill=\"#000\" opacity=\"0.5\"/>";
                }
            }

            svgString += "</svg>";
            return svgString;
        }

        /// <summary>
        /// Formats the color as uppercase "#RRGGBB" and drops alpha; red 255, green 128, blue 0
        /// gives "#FF8000".
        /// </summary>
        public string ToHex(System.Drawing.Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Gives the same channels in CSS rgb() form, for example "rgb(255,128,0)", with alpha
        /// dropped.
        /// </summary>
        public string ToRgb(System.Drawing.Color c)
        {
            return "rgb(" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString() + ")";
        }
    }
}
