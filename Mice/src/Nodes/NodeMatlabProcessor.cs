/*
 * Runs a user-written MATLAB script as a graph node, exchanging all data through files in a folder
 * of its own. The count properties decide which typed input and output ports UpdateIO creates. The
 * same port names, such as Image(1) or OutNumber(2), are also written verbatim as MATLAB variable
 * expressions. Evaluate finds MATLAB.exe, writes image inputs as MHD files and scalar inputs as
 * literals into a generated ioscript.m, wraps that in container.m to catch errors, and starts
 * MATLAB on it. After MATLAB exits it turns logged errors into exceptions, reads exported files
 * back into the output ports and removes the folder.
 */
using Dicom.Imaging.Render;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Mice.Nodes
{
    /// <summary>
    /// Node whose ports are rebuilt from the fourteen count fields below; every count starts at
    /// zero and is only changed through its setter.
    /// </summary>
    class NodeMatlabProcessor : Node
    {
        /// <summary>
        /// Sets the fixed paths once per instance. workDirectory embeds the node ID, so two nodes
        /// never share exchange files, and includeDirectory points at a library folder beside the
        /// running assembly. UpdateIO runs last, while every count is still zero, so a new node has
        /// no typed data ports until a count is set.
        /// </summary>
        public NodeMatlabProcessor()
        {
            Name = "MATLAB";
            NodeVersion = "0.5";
            ToolTip = "";

            workDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MICE Toolkit\\", "matlab\\", ID.ToString() + "\\");
            includeDirectory = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).Directory.FullName + "\\External\\Matlab Library\\";

            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.MATLABConnector);
            AllowParameterInputs = false;
            // Default script content, kept in the same encoded form that Evaluate decodes with
            // ConvertFromBase64 and that the interactive round trip re-encodes from UTF-8 bytes.
            Script = @"JSBWYXJpYWJsZXMgYXJlIHN0b3JlZCBpbiB0aGlzIHNjb3BlIGFzIHRoYXkgYXJlIG5hbWVkIG9uIHRoZSBub2RlLiBUaGlzIA0KJSBhcHBsaWVzIHRvIGJvdGggaW5wdXRzIGFuZCBvdXRwdXRzLiBJLmUuIGVhY2ggdHlwZSBvZiBpbnB1dCBpcyBhbiBhcnJheQ0KJSB3aXRoIGluZGV4ZXMgdGhhdCB5b3UgY2FuIHVzZSB0byBhY2Nlc3MgYSBwYXJ0aWN1bGFyIGlucHV0LiANCiUNCiUgSW5wdXRzIGFyZSByZXByZXNlbnRlZCBpbiBNYXRsYWIgYXM6DQolIEJpdCAgICAgICAgICAgLSBMb2dpY2FsIGFycmF5cw0KJSBOdW1iZXJzICAgICAgIC0gRG91YmxlIGFycmF5DQolIFRleHQgICAgICAgICAgLSBTdHJpbmcgYXJyYXkNCiUgQ29tcGxleCAgICAgICAtIENvbXBsZXggSW1hZ2U0RCBhcnJheSAod2l0aCBjb21wbGV4IGRvdWJsZSBkYXRhIG1hdHJpeCApDQolIEltYWdlICAgICAgICAgLSBJbWFnZTREIGFycmF5ICh3aXRoIHNpbmdsZSBkYXRhIG1hdHJpeCkNCiUgTWFzayAgICAgICAgICAtIEltYWdlNEQgYXJyYXkgKHdpdGggbG9naWNhbCBkYXRhIG1hdHJpeCkNCiUgVmVjdG9yICAgICAgICAtIEN1cnJlbnRseSBub3Qgc3VwcG9ydGVkIQ0KJQ0KJSBUbyBCaXRzLCBOdW1iZXJzIGFuZCBUZXh0IHVzZSBidWlsdC1pbiB0eXBlcyBhbmQgY2FuIGJlIHVzZWQgYWNjb3JkaW5seS4NCiUgVGhlIG90aGVyIGRhdGEgdHlwZXMgdXNlcyBJbWFnZTREIG9iamVjdCBhIHNwZWNpYWwgdHlwZSBkZXZlbG9wZWQgdG8gYmUNCiUgdXNlZCBpbiB3aXRoIE1JQ0UgVG9vbGtpdC4gQSBJbWFnZTREIG9iamVjdCByZXByZXNlbnRzIGEgc3BhdGlvLXRlbXBvcmFsDQolIGdlb21ldHJpYyBvYmplY3QgKDNEICsgVGltZSkuIEl0IGNvbnRhaW5zIDREIGRhdGEgKGRpbWVuc2lvbnMgY2FuIGJlIHNpbmdlbHRvbikNCiUgYXMgd2VsbCBhcyBnZW9tZXRyaWMgYW5kIHRlbXBvcmFsIGluZm9ybWF0aW9uLiBUbyBnZXQgZG9jdW1lbnRhdGlvbiBhYm91dA0KJSB0aGUgSW1hZ2U0RCBvYmplY3Qgd3JpdGU6DQolDQolID4+IGRvYyBJbWFnZTREIGluIE1hdGxhYiwgZS5nLiBpbiB0aGUgZGVidWcgbW9kZS4NCiUNCiUgU2ltaWxhciB0byB0aGUgaW5wdXRzLCBvdXRwdXRzIGFyZSBuYW1lZCBieSB0aGUgdHlwZSBhbmQgaW5kZXggYnkgYQ0KJSBudW1iZXIuIEkuZS4gT3V0SW1hZ2UsIE91dE1hc2ssIE91dENvbXBsZXgsIE91dE51bWJlciwgT3V0Qml0LCBPdXRUZXh0Lg0KJSBWZWN0b3JzIGFyZSBjdXJyZW50bHkgbm90IHN1cHBvcnRlZC4gVGhlIGRhdGEgcmVwcmVzZW50YXRpb24gb2YgdGhlDQolIG91dHB1dCBpcyB0aGUgc2FtZSBhcyBmb3IgdGhlIGlucHV0cy4NCiUNCiUgRVhBTVBMRTogQW4gSW1hZ2UgYW5kIGEgdHdvIE51bWJlciBpbnB1dC4gVGhlIG91dHB1dCBpcyBhbiBJbWFnZS4NCiUgIA0KJSBPdXRJbWFnZSgxKSA9IEltYWdlKDEpLkNsb25lKCk7IA0KJSBPdXRJbWFnZSgxKS5NYXRyaXggPSBPdXRJbWFnZSgxKS5NYXRyaXggKiBOdW1iZXIoMSkgKyBOdW1iZXIoMik7DQolDQolDQolIE92ZXJ2aWV3IG9mIHByb3BlcnRpZXMgYW5kIG1ldGhvZHMgaW4gSW1hZ2U0RC4gRm9yIGhlbHAgYWJvdXQgdGhlc2UgdXNlDQolIHRoZSBNYXRsYWIgZG9jIGZ1bmN0aW9uLiBOb3RlIHRoYXQgSW1hZ2U0RCBpcyBhIGhhbmRsZSBjbGFzcy4gVGh1cyB0byBnZXQNCiUgY29weSBvZiB0aGUgb2JqZWN0IGFuZCBub3QganVzdCB0aGUgcmVmZXJlbmNlIHVzZSBDbG9uZSgpLg0KJSANCiUgUHJvcGVydGllczoNCiUgRGltT3JkZXIgICAgICAgICAgICAgICAgICAtIFRoZSBvcmRlciBvZiB0aGUgc3BhdGlhbCBhbmQgdGVtcG9yYWwgZGltZXNpb25zIGluIHRoZSBkYXRhIG1hdHJpeCAoeHl6dCkuDQolIERpbVVuaXRzICAgICAgICAgICAgICAgICAgLSBUaGUgdW5pdHMgb2YgdGhlIHNwYXRpYWwgYW5kIHRlbXBvcmFsIGRpbWVuc2lvbnMgKG1pbGxpbWV0ZXJzIGFuZCBzZWNvbmRzKS4NCiUgSW1hZ2VJbmZvcm1hdGlvbiAgICAgICAgICAtIEluZm9ybWF0aW9uIGFib3V0IHRoZSBJbWFnZTREIG9iamVjdCwgZS5nLiBtZXRhZGF0YSwgY3JlYXRpb24gZGF0YS4NCiUgTWF0cml4ICAgICAgICAgICAgICAgICAgICAtIFRoZSBkYXRhIG1hdHJpeCAoNEQpICh4eXp0KS4NCiUgTmFtZSAgICAgICAgICAgICAgICAgICAgICAtIFRoZSBuYW1lIG9mIHRoaXMgb2JqZWN0Lg0KJSBPcmllbnRhdGlvbiAgICAgICAgICAgICAgIC0gVGhlIG9yaWVudGF0aW9uIG1hdHJpeCAoMyB4IDMpLg0KJSBQb3NpdGlvbiAgICAgICAgICAgICAgICAgIC0gVGhlIHBvc2l0aW9uIHZlY3RvciAoMyB4IDEpIFttbV0uDQolIFRpbWVTdGFtcCAgICAgICAgICAgICAgICAgLSBUaGUgdGltZXN0YW1wIGZvciB0aGUgdm9sdW1lcyBpbiB0aGUgZGF0YSBtYXRyaXggKG50IHggMSkgW3NdLg0KJSBWb3hlbFNpemUgICAgICAgICAgICAgICAgIC0gVGhlIHZveGVsIHNpemUgdmVjdG9yICgzIHggMSkgW21tXQ0KJQ0KJSBNZXRob2RzOg0KJSBBcnJheSAgICAgICAgICAgICAgICAgICAgIC0gQ3JlYXRlIGFuIGFycmF5IG9mIGRlZmF1bHQgSW1hZ2U0RC1vYmplY3RzIA0KJSBDbG9uZSAgICAgICAgICAgICAgICAgICAgIC0gQ2xvbmVzIGFuIGFycmF5IG9mIEltYWdlNEQgb2JqZWN0cy4gDQolIENvb3JkaW5hdGVUcmFuc2Zvcm0gICAgICAgLSBQZXJmb3JtIGNvb3JkaW5hdGUgdHJhbnNmb3JtYXRpb25zLiANCiUgRXhwb3J0TUhEICAgICAgICAgICAgICAgICAtIEV4cG9ydHMgdGhlIGltYWdlcyBjb250YWluZWQgaW4gSSB0byBNSEQgZmlsZXMuICANCiUgRXhwb3J0TmFtZWRNSEQgICAgICAgICAgICAtIEV4cG9ydHMgdGhlIGltYWdlcyBjb250YWluZWQgaW4gSSB0byBNSEQgZmlsZXMuICANCiUgR2V0QW5hdG9taWNhbE9yaWVudGF0aW9uCS0gR2V0IHRoZSBhbmF0b21pY2FsIG9yaWVudGF0aW9uIGNvZGUgb2YgdGhlIGRhdGEuICANCiUgR2V0UG9zaXRpb25HcmlkICAgICAgICAgICAtIEdldCBncmlkcyBjb250YWluaW5nIHRoZSBwb3NpdGlvbnMgb2YgdGhlIHZveGVscy4gDQolIEdldFBvc2l0aW9uT2ZWb3hlbCAgICAgICAgLSBHZXQgdGhlIHBvc2l0aW9ucyBvZiBhIHZveGVsIHdpdGggaW5kZXggaSxqLGsuIA0KJSBHZXRWb3hlbE9mUG9zaXRpb24gICAgICAgIC0gR2V0IHRoZSBpbmRleCBvZiBhIHZveGVsIHdpdGggd29ybGQgcG9zaXRpb24geCx5LHouIA0KJSBJbXBvcnRNSEQgICAgICAgICAgICAgICAgIC0gSW1wb3J0cyBNSEQgZmlsZXMgaW50byBhbiBhcnJheSBvZiBJbWFnZTREIG9iamVjdHMuICANCiUgTWF0cml4U2l6ZSAgICAgICAgICAgICAgICAtIEdldCB0aGUgc2l6ZSBvZiB0aGUgbWF0cml4IGluIGVhY2ggSW1hZ2U0RCBvYmplY3Qu";
            UpdateIO();
        }
        /// <summary>
        /// Backing count for the Image(i) inputs. The setter, UpdateIO and Evaluate all loop from 1
        /// to this value, so port names and MATLAB variables stay in step.
        /// </summary>
        int numFloatImages;
        /// <summary>
        /// Specifies how many image inputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Images")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of image inputs.")]
        public int NumFloatImages
        {
            get
            {
                return numFloatImages;
            }
            set
            {
                // A negative value is ignored without error and the ports stay as they were. Any
                // other value, even the current one, rebuilds every port and invalidates the node;
                // all the count setters below follow this same rule.
                if (value >= 0)
                {
                    numFloatImages = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of Mask(i) inputs; each is written into an M&lt;i&gt; subfolder and imported in
        /// MATLAB with Image4D.ImportMHD.
        /// </summary>
        int numMaskImages;
        /// <summary>
        /// Specifies how many mask inputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Masks")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of mask inputs.")]
        public int NumMaskImages
        {
            get
            {
                return numMaskImages;
            }
            set
            {
                if (value >= 0)
                {
                    numMaskImages = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of Complex(i) inputs, exchanged through C&lt;i&gt; subfolders in the same way as
        /// images.
        /// </summary>
        int numComplexImages;
        /// <summary>
        /// Specifies how many complex image inputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Complex Images")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of complex image inputs.")]
        public int NumComplexImages
        {
            get
            {
                return numComplexImages;
            }
            set
            {
                if (value >= 0)
                {
                    numComplexImages = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of Vector(i) inputs, exchanged through V&lt;i&gt; subfolders in the same way as
        /// images.
        /// </summary>
        int numVectorImages;
        /// <summary>
        /// Specifies how many vector image inputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Vector Images")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of vector image inputs.")]
        public int NumVectorImages
        {
            get
            {
                return numVectorImages;
            }
            set
            {
                if (value >= 0)
                {
                    numVectorImages = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of Number(i) inputs, which are written as numeric literals rather than files.
        /// </summary>
        int numNumbers;
        /// <summary>
        /// Specifies how many number inputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Numbers")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of number inputs.")]
        public int NumNumbers
        {
            get
            {
                return numNumbers;
            }
            set
            {
                if (value >= 0)
                {
                    numNumbers = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of Bit(i) inputs, written as MATLAB true or false literals.
        /// </summary>
        int numBits;
        /// <summary>
        /// Specifies how many bit inputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Bits")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of bit inputs.")]
        public int NumBits
        {
            get
            {
                return numBits;
            }
            set
            {
                if (value >= 0)
                {
                    numBits = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of Text(i) inputs, written as quoted string literals.
        /// </summary>
        int numText;
        /// <summary>
        /// Specifies how many string inputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Text Strings")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of string inputs.")]
        public int NumText
        {
            get
            {
                return numText;
            }
            set
            {
                if (value >= 0)
                {
                    numText = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Count of OutImage(i) outputs, read back from IO&lt;i&gt;\image.mhd after the run.
        /// </summary>
        int numFloatImagesOut;
        /// <summary>
        /// Specifies how many image outputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Images")]
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of image outputs.")]
        public int NumFloatImagesOut
        {
            get
            {
                return numFloatImagesOut;
            }
            set
            {
                if (value >= 0)
                {
                    numFloatImagesOut = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of OutMask(i) outputs, read back from MO&lt;i&gt;\image.mhd.
        /// </summary>
        int numMaskImagesOut;
        /// <summary>
        /// Specifies how many mask outputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Masks")]
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of mask outputs.")]
        public int NumMaskImagesOut
        {
            get
            {
                return numMaskImagesOut;
            }
            set
            {
                if (value >= 0)
                {
                    numMaskImagesOut = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of OutComplex(i) outputs, read back from CO&lt;i&gt;\image.mhd.
        /// </summary>
        int numComplexImagesOut;
        /// <summary>
        /// Specifies how many complex image outputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Complex Images")]
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of complex image outputs.")]
        public int NumComplexImagesOut
        {
            get
            {
                return numComplexImagesOut;
            }
            set
            {
                if (value >= 0)
                {
                    numComplexImagesOut = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of OutVector(i) outputs, read back from VO&lt;i&gt;\image.mhd.
        /// </summary>
        int numVectorImagesOut;
        /// <summary>
        /// Specifies how many vector image outputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Vector Images")]
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of vector image outputs.")]
        public int NumVectorImagesOut
        {
            get
            {
                return numVectorImagesOut;
            }
            set
            {
                if (value >= 0)
                {
                    numVectorImagesOut = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of OutNumber(i) outputs, read back from NO&lt;i&gt;.txt.
        /// </summary>
        int numNumbersOut;
        /// <summary>
        /// Specifies how many number outputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Numbers")]
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of number outputs.")]
        public int NumNumbersOut
        {
            get
            {
                return numNumbersOut;
            }
            set
            {
                if (value >= 0)
                {
                    numNumbersOut = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of OutBit(i) outputs, read back from BO&lt;i&gt;.txt.
        /// </summary>
        int numBitsOut;
        /// <summary>
        /// Specifies how many bit outputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Bits")]
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of bit outputs.")]
        public int NumBitsOut
        {
            get
            {
                return numBitsOut;
            }
            set
            {
                if (value >= 0)
                {
                    numBitsOut = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Count of OutText(i) outputs, read back from TO&lt;i&gt;.txt.
        /// </summary>
        int numOutText;
        /// <summary>
        /// Specifies how many string outputs the node has.
        /// </summary>
        [System.ComponentModel.DisplayName("Text Strings")]
        [System.ComponentModel.Category("Output")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of string outputs.")]
        public int NumOutText
        {
            get
            {
                return numOutText;
            }
            set
            {
                if (value >= 0)
                {
                    numOutText = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Held in encoded form. Evaluate writes its decoded text to micescript.m, and after an
        /// interactive session it may replace this field with the edited file's text.
        /// </summary>
        Types.MatlabString script = "";
        /// <summary>
        /// The script that will be run.
        /// </summary>
        [System.ComponentModel.DisplayName("MATLAB Script")]
        [System.ComponentModel.Category("Script")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Script to execute.")]
        public MatlabString Script
        {
            get
            {
                return script;
            }
            set
            {
                // The script does not affect the ports, so unlike the count setters no UpdateIO
                // call is needed here.
                script = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Switches Evaluate between a hidden batch run that exits on its own and a visible session
        /// the user closes. It changes where the export code goes and whether a log file is
        /// written.
        /// </summary>
        bool interactiveMode;
        /// <summary>
        /// Opens a interactive session on evaluation.
        /// </summary>
        [System.ComponentModel.DisplayName("Interactive Mode")]
        [System.ComponentModel.Category("Interactive")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Opens matlab and the script when running.")]
        public bool InteractiveMode
        {
            get
            {
                return interactiveMode;
            }
            set
            {
                interactiveMode = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Empty until Evaluate first finds MATLAB. Once set it is kept for every later evaluation
        /// of this instance, so the search only runs while it is empty.
        /// </summary>
        string matlabExe = "";

        /// <summary>
        /// Folder holding one evaluation's exchange files; Evaluate deletes it at the start, at the
        /// end and on abort.
        /// </summary>
        string workDirectory;
        /// <summary>
        /// Added to the MATLAB path before the work folder in every generated ioscript.m.
        /// </summary>
        string includeDirectory;
        /// <summary>
        /// Rebuilds every port in a fixed order, inputs first and then outputs, with each type
        /// numbered from 1. Evaluate indexes Inputs and Outputs by these exact strings, e.g.
        /// "Number(2)", and also writes them unchanged into MATLAB assignments, so renaming a port
        /// here must be matched in both places.
        /// </summary>
        void UpdateIO()
        {
            // Everything is removed before re-adding, so the resulting ports depend only on the
            // current counts and not on the previous set.
            RemoveAllIO();

            for (int i = 1; i <= numFloatImages; i++)
            {
                AddInput<Image4DFloat>("Image(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numMaskImages; i++)
            {
                AddInput<Image4DBool>("Mask(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numComplexImages; i++)
            {
                AddInput<Image4DComplex>("Complex(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numVectorImages; i++)
            {
                AddInput<Image4DVector3>("Vector(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numNumbers; i++)
            {
                AddInput<double>("Number(" + i.ToString() + ")");
            }


            
            for (int i = 1; i <= numBits; i++)
            {
                AddInput<bool>("Bit(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numText; i++)
            {
                AddInput<string>("Text(" + i.ToString() + ")");
            }




            for (int i = 1; i <= numFloatImagesOut; i++)
            {
                AddOutput<Image4DFloat>("OutImage(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numMaskImagesOut; i++)
            {
                AddOutput<Image4DBool>("OutMask(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numComplexImagesOut; i++)
            {
                AddOutput<Image4DComplex>("OutComplex(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numVectorImagesOut; i++)
            {
                AddOutput<Image4DVector3>("OutVector(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numNumbersOut; i++)
            {
                AddOutput<double>("OutNumber(" + i.ToString() + ")");
            }



            for (int i = 1; i <= numBitsOut; i++)
            {
                AddOutput<bool>("OutBit(" + i.ToString() + ")");
            }

            for (int i = 1; i <= numOutText; i++)
            {
                AddOutput<string>("OutText(" + i.ToString() + ")");
            }

            // Runs after the typed ports exist, on the freshly rebuilt set.
            AddFieldInputs();
        }

        /// <summary>
        /// Scans the direct children of one folder for a name containing "matlab" in any case, then
        /// checks each of their subfolders for bin\win64\MATLAB.exe and then bin\win32\MATLAB.exe.
        /// The first hit is stored in matlabExe and ends the search, so within one install folder
        /// 64-bit wins, but an earlier folder's 32-bit build beats a later folder's 64-bit build.
        /// E.g. ProgramFiles\MATLAB\&lt;release&gt;\bin\win64\MATLAB.exe is found with d2 = MATLAB
        /// and d3 = &lt;release&gt;. With no match, matlabExe is left as it was.
        /// </summary>
        void GetMatlab(DirectoryInfo inf)
        {
            foreach (DirectoryInfo d2 in inf.EnumerateDirectories())
            {
                if (d2.Name.ToLower().Contains("matlab"))
                {
                    foreach (DirectoryInfo d3 in d2.EnumerateDirectories())
                    {
                        if (File.Exists(Path.Combine(d3.FullName, @"bin\win64" + "\\" + @"MATLAB.exe")))
                        {
                            matlabExe = Path.Combine(d3.FullName, @"bin\win64" + "\\" + @"MATLAB.exe");
                            return;
                        }
                        if (File.Exists(Path.Combine(d3.FullName, @"bin\win32" + "\\" + @"MATLAB.exe")))
                        {
                            matlabExe = Path.Combine(d3.FullName, @"bin\win32" + "\\" + @"MATLAB.exe");
                            return;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs one full exchange: clear the work folder, find MATLAB, write the inputs and
        /// scripts, run MATLAB, check its log, read the results and clean up. The scripts chain so
        /// that container.m runs ioscript.m, which loads the inputs, presets the outputs and runs
        /// micescript.m, the user's script. Export code either follows inside ioscript.m or goes to
        /// finish.m. Outputs are marked ready only on the normal path; an abort returns early and
        /// errors throw.
        /// </summary>
        public override void Evaluate()
        {
            // Clears what an earlier run left behind, e.g. log.txt or progress.txt, which would
            // otherwise be read as this run's log or progress.
            DeleteWorkDir();
            if (!Directory.Exists(workDirectory))
            {
                Directory.CreateDirectory(workDirectory);
            }



            // PATH entries are used when they mention both matlab and bin, e.g.
            // ...\MATLAB\<release>\bin. Under each one the win64 subfolder is tried before win32,
            // and the first executable found stops the loop.
            if (matlabExe.Length == 0)
            {
                string[] s = Environment.ExpandEnvironmentVariables("%Path%").Split(';');
                foreach (string d in s)
                {
                    if (d.ToLower().Contains("matlab") && d.ToLower().Contains("bin"))
                    {
                        if (File.Exists(Path.Combine(d, @"win64\MATLAB.exe")))
                        {
                            matlabExe = Path.Combine(d, @"win64\MATLAB.exe");
                            break;
                        }
                        if (File.Exists(Path.Combine(d, @"win32\MATLAB.exe")))
                        {
                            matlabExe = Path.Combine(d, @"win32\MATLAB.exe");
                            break;
                        }
                    }
                }
            }


            // Fallback searches in order: Program Files, then Program Files (x86), then the Start
            // menu Programs folder, each only if everything before it found nothing.
            if (matlabExe.Length == 0)
            {
                GetMatlab(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)));
            }

            if (matlabExe.Length == 0)
            {
                GetMatlab(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)));
            }

            if (matlabExe.Length == 0)
            {
                GetMatlab(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Programs)));
            }

            // Without an executable nothing can run, so evaluation stops here, before any script
            // or input file is written.
            if (matlabExe.Length == 0)
            {
                throw new Exception("Could not find MATLAB.exe. MATLAB is required for this node to function, please go to www.mathworks.com for more information.");
            }

            Log("Using MATLAB: " + matlabExe);


            // Fixed file names inside the per-node folder. The generated MATLAB code refers to
            // them by absolute path.
            string micescriptPath = Path.Combine(workDirectory, "micescript.m");
            string ioscriptPath = Path.Combine(workDirectory, "ioscript.m");
            string containerPath = Path.Combine(workDirectory, "container.m");
            string finishPath = Path.Combine(workDirectory, "finish.m");
            string logPath = Path.Combine(workDirectory, "log.txt");

            List<string> ioScriptContent = new List<string>();
            List<string> containerContent = new List<string>();


            // These notes are added only in interactive mode, where the user sees the generated
            // files.
            if (InteractiveMode)
            {
                ioScriptContent.Add("% NOTE: This is the script that handles IO between mice and matlab.");
                containerContent.Add("% NOTE: This is a wrapper script used to run your script.");
            }


            // Both folders go on the MATLAB path first. The generated lines call Image4D and
            // ExportNamedMHD, which are not defined in these scripts, and in interactive mode the
            // work folder entry also puts finish.m on the path.
            ioScriptContent.Add("addpath('" + includeDirectory + "');");
            ioScriptContent.Add("addpath('" + workDirectory + "');");

            // Each image input is written to I<i>\image.mhd, and a matching line imports it into
            // the same indexed variable, e.g. Image(2) = Image4D.ImportMHD('...\I2\image.mhd');.
            // Masks, complex and vector inputs do the same under M, C and V, with the same two
            // flags passed to the writer.
            for (int i = 1; i <= numFloatImages; i++)
            {
                Utility.MHD.MHDParser.Write(Inputs["Image(" + i.ToString() + ")"].GetValue<Image4DFloat>(), Path.Combine(workDirectory, "I" + i.ToString() + "\\" + "image.mhd"), false, true);
                ioScriptContent.Add("Image(" + i.ToString() + ") = Image4D.ImportMHD('" + Path.Combine(workDirectory, "I" + i.ToString() + "\\" + "image.mhd") + "');");
            }

            for (int i = 1; i <= numMaskImages; i++)
            {
                Utility.MHD.MHDParser.Write(Inputs["Mask(" + i.ToString() + ")"].GetValue<Image4DBool>(), Path.Combine(workDirectory, "M" + i.ToString() + "\\" + "image.mhd"), false, true);
                ioScriptContent.Add("Mask(" + i.ToString() + ") = Image4D.ImportMHD('" + Path.Combine(workDirectory, "M" + i.ToString() + "\\" + "image.mhd") + "');");
            }
            
            for (int i = 1; i <= numComplexImages; i++)
            {
                Utility.MHD.MHDParser.Write(Inputs["Complex(" + i.ToString() + ")"].GetValue<Image4DComplex>(), Path.Combine(workDirectory, "C" + i.ToString() + "\\" + "image.mhd"), false, true);
                ioScriptContent.Add("Complex(" + i.ToString() + ") = Image4D.ImportMHD('" + Path.Combine(workDirectory, "C" + i.ToString() + "\\" + "image.mhd") + "');");
            }

            for (int i = 1; i <= numVectorImages; i++)
            {
                Utility.MHD.MHDParser.Write(Inputs["Vector(" + i.ToString() + ")"].GetValue<Image4DVector3>(), Path.Combine(workDirectory, "V" + i.ToString() + "\\" + "image.mhd"), false, true);
                ioScriptContent.Add("Vector(" + i.ToString() + ") = Image4D.ImportMHD('" + Path.Combine(workDirectory, "V" + i.ToString() + "\\" + "image.mhd") + "');");
            }

            for (int i = 1; i <= numNumbers; i++)
            {
                // Invariant culture always writes a dot as the decimal separator, whatever the
                // system locale. So 2.5 appears as Number(1) = 2.5; and not with a comma, which
                // MATLAB would not read as one number.
                ioScriptContent.Add("Number(" + i.ToString() + ") = " + Inputs["Number(" + i.ToString() + ")"].GetValue<double>().ToString(CultureInfo.InvariantCulture) + ";");
            }
            
            for (int i = 1; i <= numBits; i++)
            {
                // A bool prints as True or False, and lowering it gives MATLAB's literals, e.g.
                // Bit(1) = true;.
                ioScriptContent.Add("Bit(" + i.ToString() + ") = " + Inputs["Bit(" + i.ToString() + ")"].GetValue<bool>().ToString(CultureInfo.InvariantCulture).ToLower() + ";");
            }

            for (int i = 1; i <= numText; i++)
            {
                // A null text input becomes an empty string. Single quotes are doubled, MATLAB's
                // escape inside a quoted literal, e.g. it's becomes 'it''s'; line breaks are joined
                // in as char(13) and char(10), since a literal cannot span lines.
                ioScriptContent.Add("Text(" + i.ToString() + ") = string(['" + (Inputs["Text(" + i.ToString() + ")"].GetValue<string>() ?? "").Replace("'", "''").Replace("\r", "' char(13) '").Replace("\n", "' char(10) '") + "']);");
            }





            // Every output variable is preset before the user script runs, with images as 10x10x10
            // zero volumes of the matching class. A script that never assigns an output still
            // leaves a value to export, and that port then receives this placeholder.
            for (int i = 1; i <= numFloatImagesOut; i++)
            {
                ioScriptContent.Add("OutImage(" + i.ToString() + ") = Image4D(zeros(10,10,10,'single'));");
            }

            for (int i = 1; i <= numMaskImagesOut; i++)
            {
                ioScriptContent.Add("OutMask(" + i.ToString() + ") = Image4D(zeros(10,10,10,'logical'));");
            }

            for (int i = 1; i <= numComplexImagesOut; i++)
            {
                ioScriptContent.Add("OutComplex(" + i.ToString() + ") = Image4D(complex(zeros(10,10,10)));");
            }

            for (int i = 1; i <= numVectorImagesOut; i++)
            {
                ioScriptContent.Add("OutVector(" + i.ToString() + ") = Image4D(zeros(10,10,10,'double'));");
            }

            for (int i = 1; i <= numNumbersOut; i++)
            {
                ioScriptContent.Add("OutNumber(" + i.ToString() + ") = 0;");
            }
            


            for (int i = 1; i <= numBitsOut; i++)
            {
                ioScriptContent.Add("OutBit(" + i.ToString() + ") = false;");
            }

            for (int i = 1; i <= numOutText; i++)
            {
                ioScriptContent.Add("OutText(" + i.ToString() + ") = string('');");
            }



            // The user script runs only after the inputs and placeholders exist. run executes it
            // in the caller's workspace, so it sees them by name.
            ioScriptContent.Add("run('" + micescriptPath + "');");

            // Export code for the outputs. Images go to IO, MO, CO and VO subfolders, which are
            // created here before MATLAB starts.
            List<string> finishContent = new List<string>();

            for (int i = 1; i <= numFloatImagesOut; i++)
            {
                finishContent.Add("ExportNamedMHD(OutImage(" + i.ToString() + "), '" + Path.Combine(workDirectory, "IO" + i.ToString() + "\\" + "image.mhd") + "', false);");
                Directory.CreateDirectory(Path.Combine(workDirectory, "IO" + i.ToString()));
            }

            for (int i = 1; i <= numMaskImagesOut; i++)
            {
                finishContent.Add("ExportNamedMHD(OutMask(" + i.ToString() + "), '" + Path.Combine(workDirectory, "MO" + i.ToString() + "\\" + "image.mhd") + "', false);");
                Directory.CreateDirectory(Path.Combine(workDirectory, "MO" + i.ToString()));
            }

            for (int i = 1; i <= numComplexImagesOut; i++)
            {
                finishContent.Add("ExportNamedMHD(OutComplex(" + i.ToString() + "), '" + Path.Combine(workDirectory, "CO" + i.ToString() + "\\" + "image.mhd") + "', false);");
                Directory.CreateDirectory(Path.Combine(workDirectory, "CO" + i.ToString()));
            }

            for (int i = 1; i <= numVectorImagesOut; i++)
            {
                finishContent.Add("ExportNamedMHD(OutVector(" + i.ToString() + "), '" + Path.Combine(workDirectory, "VO" + i.ToString() + "\\" + "image.mhd") + "', false);");
                Directory.CreateDirectory(Path.Combine(workDirectory, "VO" + i.ToString()));
            }

            for (int i = 1; i <= numNumbersOut; i++)
            {
                // Numbers are printed with %.14e, e.g. pi becomes 3.14159265358979e+00, which
                // double.Parse with invariant culture reads back later.
                finishContent.Add("fileID = fopen('" + Path.Combine(workDirectory, "NO" + i.ToString() + ".txt") + "','w');");
                finishContent.Add("fprintf(fileID, '%.14e', OutNumber(" + i.ToString() + "));");
                finishContent.Add("fclose(fileID);");
            }


            for (int i = 1; i <= numBitsOut; i++)
            {
                finishContent.Add("fileID = fopen('" + Path.Combine(workDirectory, "BO" + i.ToString() + ".txt") + "','w');");
                // A logical prints through %i as 1 or 0; the reading side below checks for "1".
                finishContent.Add("fprintf(fileID, '%i', OutBit(" + i.ToString() + "));");
                finishContent.Add("fclose(fileID);");
            }

            for (int i = 1; i <= numOutText; i++)
            {
                finishContent.Add("fileID = fopen('" + Path.Combine(workDirectory, "TO" + i.ToString() + ".txt") + "','w');");
                // Text is printed with %s and no line ending added.
                finishContent.Add("fprintf(fileID, '%s', OutText(" + i.ToString() + "));");
                finishContent.Add("fclose(fileID);");
            }

            // In batch mode the export code and exit are appended to ioscript.m, so they run only
            // if the user script finished. An error jumps to container.m's catch instead, the
            // export files stay unwritten, and the exit on the command line ends MATLAB.
            if (!InteractiveMode)
            {
                ioScriptContent.AddRange(finishContent);
                ioScriptContent.Add("exit;");
            }
            else
            {
                // In interactive mode the export goes to finish.m, which MATLAB runs from its path
                // when the user quits, so whatever values the outputs hold at that moment are
                // exported. Its own try/catch prints the same two error markers as container.m.
                finishContent.Insert(0, "% NOTE: Do not change or delete this script, it ensures that the data is imported back into MICE when you exit MATLAB.");
                finishContent.Insert(1, "try");
                finishContent.Add("catch e");
                finishContent.Add("disp('ErrorLine='+string(e.stack(1).line)+';'+string(e.stack(1).name))");
                finishContent.Add("MiceScriptError = e.message");
                finishContent.Add("end");
                File.WriteAllLines(finishPath, finishContent.ToArray());
            }

            // Written after the branch above so that, in batch mode, the appended export lines are
            // included.
            File.WriteAllLines(ioscriptPath, ioScriptContent.ToArray());



            // t1 is kept because the interactive read-back strips exactly this header from the
            // edited file before comparing it.
            string t1 = "";
            if (InteractiveMode)
            {
                t1 = "% NOTE: Any changes made to this file will be imported back into the MATLAB-node.\n" +
                      "%\n" +
                      "% MICE Toolkit will continue execution of the process when MATLAB is closed." +
                      "\n\n";
            }

            // The decoded user script is written as plain text; in interactive mode this is the
            // file the user edits.
            File.WriteAllText(micescriptPath, t1 + script.ConvertFromBase64());

            // The wrapper catches any error from ioscript.m or the user script and prints two
            // markers. The first is ErrorLine=<line>;<name> from the top stack frame; the second
            // is MiceScriptError = <message>, with no semicolon so MATLAB echoes it. The log
            // parser below keys on both.
            containerContent.Add("try");
            containerContent.Add("run('" + ioscriptPath + "');");
            containerContent.Add("catch e");
            containerContent.Add("disp('ErrorLine='+string(e.stack(1).line)+';'+string(e.stack(1).name))");
            containerContent.Add("MiceScriptError = e.message");
            containerContent.Add("end");
            File.WriteAllLines(containerPath, containerContent.ToArray());





            Process process = new Process();
            process.StartInfo.FileName = matlabExe;
            // Batch mode passes -logfile, -nosplash and -nodesktop and ends the -r command with
            // exit, e.g. -logfile "...\log.txt" -nosplash -nodesktop -r
            // "run('...\container.m');exit;". Interactive mode writes no log; it opens
            // micescript.m, changes to the work folder and leaves MATLAB running for the user.
            string t2 = InteractiveMode ? "" : " -logfile \"" + logPath + "\" -nosplash -nodesktop";
            string t3 = InteractiveMode ? "open('" + micescriptPath + "');cd('" + workDirectory + "');" : "exit;";
            process.StartInfo.Arguments = t2 + " -r \"run('" + containerPath + "');" + t3 + "\"";
            if (!InteractiveMode) { process.StartInfo.CreateNoWindow = true; }
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();

            // Polls every 100 ms until MATLAB exits or an abort is requested. cnt limits progress
            // reads: after nine ticks, about 0.9 s, progress.txt is read if present and cnt resets
            // to 0. While the file is absent, every later tick checks again, and it must hold one
            // number in invariant format.
            int cnt = 0;
            while (!process.HasExited && !Aborting)
            {
                Thread.Sleep(100);
                cnt++;
                if (cnt > 8 && File.Exists(Path.Combine(workDirectory, "progress.txt")))
                {
                    SetRunProgress(double.Parse(File.ReadAllText(Path.Combine(workDirectory, "progress.txt")), CultureInfo.InvariantCulture));
                    cnt = 0;
                }
                // On abort the MATLAB process is killed and the folder removed, and the outputs
                // are neither set nor marked ready.
                if (Aborting)
                {
                    process.Kill();
                    DeleteWorkDir();
                    return;
                }
            }

            if (InteractiveMode)
            {
                string content = "";
                try
                {
                    // The header t1 is removed, and the text is trimmed so that whitespace alone
                    // does not count as an edit.
                    content = File.ReadAllText(micescriptPath).Replace(t1, "").Trim();
                }
                catch
                {
                    throw new Exception("Could not read micescript.m, please make sure this file exists after a interactive session.");
                }
                // Only a real change replaces the stored script, as Base64 of its UTF-8 bytes.
                // This assigns the field directly, so the Script setter and its Invalidate call
                // are bypassed.
                if (content != script.ConvertFromBase64().Trim())
                {
                    script = Convert.ToBase64String(Encoding.UTF8.GetBytes(content.Trim()));
                }
            }



            // Catches an abort that arrives after the loop ended, e.g. just as MATLAB exited, with
            // the same cleanup and no outputs.
            if (Aborting)
            {
                DeleteWorkDir();
                return;
            }

            // Only batch runs write log.txt, and the folder was emptied at the start, so an
            // interactive session or an old log never reaches this block.
            if (File.Exists(logPath))
            {
                // retScript turns true at the MiceScriptError line. Since it is tested before
                // being set, that line itself is skipped and only the lines after it, the echoed
                // message, are gathered into file.
                bool retScript = false;
                string[] log = File.ReadAllLines(logPath);
                string file = "";

                for (int i = 0; i < log.Length; i++)
                {
                    if (retScript)
                    {
                        file += log[i] + "\n";
                    }
                    
                    // Turns the marker into a header, e.g. ErrorLine=12;micescript becomes Error
                    // on Line: 12 in 'micescript' followed by a blank line.
                    if (log[i].Trim().StartsWith("ErrorLine")) { file += "Error on Line: " + log[i].Trim().Split('=')[1].Split(';')[0] + " in '" + log[i].Trim().Split('=')[1].Split(';')[1] + "'" + "\r\n\r\n"; }
                    if (log[i].Trim().StartsWith("MiceScriptError"))
                    {
                        retScript = true;
                    }
                }

                // With no error marker the run counts as a success and the log is forwarded from
                // its second line on. With one, the gathered text becomes the exception message
                // and no output is set.
                if (!retScript)
                {
                    for (int i = 1; i < log.Length; i++)
                    {
                        Log(log[i]);

                    }
                }
                else
                {
                    throw new Exception(file);
                }

            }


            // Each output is read back from the file its export code wrote, under the same prefix
            // and index used when the scripts were generated.
            for (int i = 1; i <= numFloatImagesOut; i++)
            {
                Outputs["OutImage(" + i.ToString() + ")"].SetValue(Utility.MHD.MHDParser.Read(Path.Combine(workDirectory, "IO" + i.ToString() + "\\" + "image.mhd")));
            }

            for (int i = 1; i <= numMaskImagesOut; i++)
            {
                Outputs["OutMask(" + i.ToString() + ")"].SetValue(Utility.MHD.MHDParser.Read(Path.Combine(workDirectory, "MO" + i.ToString() + "\\" + "image.mhd")));
            }

            for (int i = 1; i <= numComplexImagesOut; i++)
            {
                Outputs["OutComplex(" + i.ToString() + ")"].SetValue(Utility.MHD.MHDParser.Read(Path.Combine(workDirectory, "CO" + i.ToString() + "\\" + "image.mhd")));
            }

            for (int i = 1; i <= numVectorImagesOut; i++)
            {
                Outputs["OutVector(" + i.ToString() + ")"].SetValue(Utility.MHD.MHDParser.Read(Path.Combine(workDirectory, "VO" + i.ToString() + "\\" + "image.mhd")));
            }

            for (int i = 1; i <= numNumbersOut; i++)
            {
                // The 14-digit exponent form written by fprintf is parsed with invariant culture,
                // so the locale cannot change the result.
                Outputs["OutNumber(" + i.ToString() + ")"].SetValue(double.Parse(File.ReadAllText(Path.Combine(workDirectory, "NO" + i.ToString() + ".txt")), CultureInfo.InvariantCulture));
            }

            for (int i = 1; i <= numBitsOut; i++)
            {
                // A bit is true only when its file holds exactly 1 after trimming; any other
                // content gives false.
                Outputs["OutBit(" + i.ToString() + ")"].SetValue(File.ReadAllText(Path.Combine(workDirectory, "BO" + i.ToString() + ".txt")).Trim() == "1");
            }

            for (int i = 1; i <= numOutText; i++)
            {
                // Text is taken exactly as MATLAB printed it, without trimming.
                Outputs["OutText(" + i.ToString() + ")"].SetValue(File.ReadAllText(Path.Combine(workDirectory, "TO" + i.ToString() + ".txt")));
            }



            // The exchange files are removed before the outputs are signalled ready, so none of
            // them outlives a successful run.
            DeleteWorkDir();
            SetAllOutputsReady();
        }

        /// <summary>
        /// Deletes the work folder and everything in it, doing nothing if it does not exist. When
        /// Directory.Delete fails it waits 500 ms and tries again. The fifth failure throws, after
        /// 2.5 s of waiting in all.
        /// </summary>
        private void DeleteWorkDir()
        {
            if (Directory.Exists(workDirectory))
            {
                int tryN = 0;
                bool deleted = false;
                while(tryN < 10 && !deleted)
                {
                    try
                    {
                        Directory.Delete(workDirectory, true);
                        deleted = true;
                    }
                    catch
                    {
                        Thread.Sleep(500);
                        tryN++;
                        if (tryN == 5) { throw new Exception("Could not delete work directory"); }
                    }
                }
            }
        }
    }
}
