/*
 * Holds the settings of a scripted node: a Python script, an optional interpreter path, and port
 * counts for each supported input and output type. Every count setter rebuilds the node's ports
 * through UpdateIO, so the ports always reflect the stored counts. Evaluate throws
 * unconditionally, so this class keeps and exposes these settings but never runs the script.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Mice.Types;
using Mice.Utility.Python;
using Rennovia.Licensing;
using LicenseManager = Rennovia.Licensing.LicenseManager;

namespace Mice.Nodes {
	/// <summary>
	/// Mice node object.
	/// </summary>
	class NodePythonProcessor : Node {
		#region Block Variables
		// I/O
		private bool useInterp = false;
		/// <summary>
		/// Stores every port count. The properties below read and write through it, and UpdateIO
		/// reads it to create the ports.
		/// </summary>
		private PythonProcessor.PythonIODefinition io;
		#region IO
		/// <summary>
		/// Each count setter ignores negative values. For a valid value, it rebuilds all ports
		/// before invalidating, so the new ports already exist when invalidation runs.
		/// </summary>
		[DisplayName("Images"), Category("Input"), Browsable(true), Description("Specifies the io.Number of image inputs.")]
		public int NumFloatImages { get { return io.NumFloatImages; } set { if (value >= 0) { io.NumFloatImages = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Masks"), Category("Input"), Browsable(true), Description("Specifies the io.Number of mask inputs.")]
		public int NumMaskImages { get { return io.NumMaskImages; } set { if (value >= 0) { io.NumMaskImages = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Complex Images"), Category("Input"), Browsable(true), Description("Specifies the io.Number of complex image inputs.")]
		public int NumComplexImages { get { return io.NumComplexImages; } set { if (value >= 0) { io.NumComplexImages = value; UpdateIO(); Invalidate(); } } }
		
		[DisplayName("Vector Images"), Category("Input"), Browsable(true), Description("Specifies the io.Number of vector image inputs.")]
		public int NumVectorImages { get { return io.NumVectorImages; } set { if (value >= 0) { io.NumVectorImages = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Numbers"), Category("Input"), Browsable(true), Description("Specifies the io.Number of io.Number inputs.")]
		public int NumNumbers { get { return io.NumNumbers; } set { if (value >= 0) { io.NumNumbers = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Bits"), Category("Input"), Browsable(true), Description("Specifies the io.Number of bit inputs.")]
		public int NumBits { get { return io.NumBits; } set { if (value >= 0) { io.NumBits = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Text Strings"), Category("Input"), Browsable(true), Description("Specifies the io.Number of string inputs.")]
		public int NumText { get { return io.NumText; } set { if (value >= 0) { io.NumText = value; UpdateIO(); Invalidate(); } } }


		/// <summary>
		/// Output counts follow the same rule as the inputs. Changing any one of them also
		/// recreates all input ports, because UpdateIO rebuilds everything.
		/// </summary>
		[DisplayName("Images"), Category("Output"), Browsable(true), Description("Specifies the io.Number of image outputs.")]
		public int NumFloatImagesOut { get { return io.NumFloatImagesOut; } set { if (value >= 0) { io.NumFloatImagesOut = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Masks"), Category("Output"), Browsable(true), Description("Specifies the io.Number of mask outputs.")]
		public int NumMaskImagesOut { get { return io.NumMaskImagesOut; } set { if (value >= 0) { io.NumMaskImagesOut = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Complex Images"), Category("Output"), Browsable(true), Description("Specifies the io.Number of complex image outputs.")]
		public int NumComplexImagesOut { get { return io.NumComplexImagesOut; } set { if (value >= 0) { io.NumComplexImagesOut = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Vector Images"), Category("Output"), Browsable(true), Description("Specifies the io.Number of vector image outputs.")]
		public int NumVectorImagesOut { get { return io.NumVectorImagesOut; } set { if (value >= 0) { io.NumVectorImagesOut = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Numbers"), Category("Output"), Browsable(true), Description("Specifies the io.Number of io.Number outputs.")]
		public int NumNumbersOut { get { return io.NumNumbersOut; } set { if (value >= 0) { io.NumNumbersOut = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Bits"), Category("Output"), Browsable(true), Description("Specifies the io.Number of bit outputs.")]
		public int NumBitsOut { get { return io.NumBitsOut; } set { if (value >= 0) { io.NumBitsOut = value; UpdateIO(); Invalidate(); } } }

		[DisplayName("Text Strings"), Category("Output"), Browsable(true), Description("Specifies the io.Number of string outputs.")]
		public int NumOutText { get { return io.NumOutText; } set { if (value >= 0) { io.NumOutText = value; UpdateIO(); Invalidate(); } } }
		#endregion

		// Script
		private PythonString script = "";
		[DisplayName("Python Script"), Category("Script"), Browsable(true), Description("Script to execute.")]
		public PythonString Script { get { return script; } set { script = value; Invalidate(); } }


		// Settings
		[DisplayName("Use Specific Interpreter"), Category("Python"), Browsable(true), Description("If set a specific python.exe will be used.")]
		public bool UseInterp { get { return useInterp; } set { useInterp = value; Invalidate(); } }

		/// <summary>
		/// Holds the interpreter file path, paired with UseInterp. Evaluate reads neither of them.
		/// </summary>
		private FileString interp = "";
		[DisplayName("Interpreter Binary File"), Category("Python"), Browsable(true), Description("Python binary file.")]
		public FileString Interp { get { return interp; } set { interp = value; Invalidate(); } }
		#endregion
		#region Variables
		private StringBuilder errorStringBuilder = new StringBuilder();
		#endregion
		#region Public Methods
		/// <summary>
		/// The node registers a scripting license feature and turns off parameter inputs. It then
		/// sets a default script and builds its initial ports from the counts held in io.
		/// </summary>
		public NodePythonProcessor() {
			this.Name = "Python";
			this.NodeVersion = "0.5";
			this.ToolTip = "";
			this.AddLicenseFeature(LicenseManager.LicenseFeature.Scripting);
			// This is set before UpdateIO, which ends by calling AddFieldInputs.
			this.AllowParameterInputs = false;

			// The default script is an encoded string literal. It is converted through
			// PythonString's conversion from string and assigned through the property, which also
			// invalidates the node.
			this.Script = @"IyBWYXJpYWJsZXMgYXJlIHN0b3JlZCBpbiB0aGlzIHNjb3BlIGFzIHRoZXkgYXJlIG5hbWVkIG9uIHRoZSBub2RlLg0KIw0KIyBJbWFnZXMgYXJlIHN0b3JlZCBhcyBvYmplY3RzIG9mIGEgY3VzdG9tIGNsYXNzIEltYWdlNEQgd2l0aCB0aGUgZm9sbG93aW5nIGF0dHJpYnV0ZXM6DQojICAgbmFtZTogVGhlIG5hbWUgb2YgdGhlIGltYWdlDQojICAgdmFsdWVfdHlwZTogSW1hZ2UgdmFsdWUgdHlwZSwgbXVzdCBiZSAnZmxvYXQnLCAnYm9vbCcsICdjb21wbGV4JyBvciAndmVjdG9yJw0KIyAgIHRpbWVfb2Zmc2V0OiBBbiBhcnJheSB3aXRoIGZyYW1lIHRpbWVzdGFtcHMgZGVmaW5lZCBpbiBzZWNvbmRzDQojICAgcG9zaXRpb246IEFuIGFycmF5IHdpdGggdGhlIHgsIHkgYW5kIHogcG9zaXRpb24gaW4gbW0gb2YgdGhlIGNlbnRlciBvZiB0aGUgdXBwZXIgdG9wIGxlZnQgdm94ZWwNCiMgICBvcmllbnRhdGlvbjogQSAzeDMgbWF0cml4IGRlZmluaW5nIHRoZSByb3RhdGlvbiBvZiB0aGUgaW1hZ2UNCiMgICB2b3hlbF9zaXplOiBBbiBhcnJheSBkZWZpbmluZyB4LCB5IGFuZCB6IHNpemUgaW4gbW0gb2YgYSBzaW5nbGUgdm94ZWwNCiMgICBtYXRyaXhfc2l6ZTogQW4gYXJyYXkgZGVmaW5pbmcgdGhlIHgsIHkgYW5kIHogc2l6ZSBvZiB0aGUgaW1hZ2UgaW4gdm94ZWxzDQojICAgbWF0cml4OiBBIG51bXB5IG1hdHJpeCBjb250YWluaW5nIHRoZSBpbWFnZSBkYXRhIGlmIHRoZSBpbWFnZSBpcyBvZiB0aGUgdHlwZSAnZmxvYXQnLCAnYm9vbCcgb3IgJ2NvbXBsZXgnDQojICAgbWF0cml4X3g6IEEgbnVtcHkgbWF0cml4IGNvbnRhaW5pbmcgdGhlIHggbGVuZ3RoIG9mIHRoZSB2ZWN0b3JzIGlmIHRoZSBpbWFnZSBpcyBvZiB0aGUgdHlwZSAndmVjdG9yJw0KIyAgIG1hdHJpeF95OiBBIG51bXB5IG1hdHJpeCBjb250YWluaW5nIHRoZSB5IGxlbmd0aCBvZiB0aGUgdmVjdG9ycyBpZiB0aGUgaW1hZ2UgaXMgb2YgdGhlIHR5cGUgJ3ZlY3RvcicNCiMgICBtYXRyaXhfejogQSBudW1weSBtYXRyaXggY29udGFpbmluZyB0aGUgeiBsZW5ndGggb2YgdGhlIHZlY3RvcnMgaWYgdGhlIGltYWdlIGlzIG9mIHRoZSB0eXBlICd2ZWN0b3InDQojDQojIEFuZCB0aGUgZm9sbG93aW5nIGZ1bmN0aW9uczoNCiMgICBjbG9uZSgpOiBDcmVhdGVzIGEgY2xvbmUgb2YgdGhlIGltYWdlDQojICAgY2xvbmVfZW1wdHkodmFsdWVfdHlwZSk6IENyZWF0ZXMgYW4gZW1wdHkgY2xvbmUgb2YgdGhlIGltYWdlIHdpdGggdGhlIHNwZWNpZmllZCB2YWx1ZSB0eXBlDQojICAgd3JpdGVtaGQoZmlsZW5hbWUpOiBTYXZlcyB0aGUgaW1hZ2UgdG8gYSAubWhkIGZpbGUNCiMNCiMgVG8gY3JlYXRlIG5ldyBpbWFnZXMgdXNlIHRoZSBmb2xsb3dpbmcgZnVuY3Rpb25zOg0KIyAgIGltYWdlNGQuY3JlYXRlKG5hbWUsIHNpemVfeCwgc2l6ZV95LCBzaXplX3osIHNpemVfdCwgdl9zaXplX3gsIHZfc2l6ZV95LCB2X3NpemVfeiwgcG9zX3gsIHBvc195LCBwb3Nfeiwgb3JpZW50YXRpb24sIHRpbWVfb2Zmc2V0LCB2YWx1ZV90eXBlKQ0KIyAgIGltYWdlNGQuY3JlYXRlNGQobmFtZSwgc2l6ZV94LCBzaXplX3ksIHNpemVfeiwgc2l6ZV90LCB2YWx1ZV90eXBlKQ0KIyAgIGltYWdlNGQuY3JlYXRlM2QobmFtZSwgc2l6ZV94LCBzaXplX3ksIHNpemVfeiwgdmFsdWVfdHlwZSkNCiMgICBpbWFnZTRkLmNyZWF0ZTJkKG5hbWUsIHNpemVfeCwgc2l6ZV95LCB2YWx1ZV90eXBlKQ0KIyAgIGltYWdlNGQucmVhZG1oZChmaWxlbmFtZSk=";

			// This creates the initial port set so the node has ports that match io from the
			// start.
			UpdateIO();
		}

		/// <summary>
		/// Recreates every port from the counts in io. The ports are named by kind and zero-based
		/// index, inputs first and then outputs. For example, NumFloatImages = 2 and NumBits = 1
		/// give the inputs image[0], image[1] and bit[0].
		/// </summary>
		private void UpdateIO() {
			// Clearing first means a lowered count drops its extra ports, and a raised count never
			// duplicates port names.
			this.RemoveAllIO();

			for(int i = 0; i < io.NumFloatImages; i++) { this.AddInput<Image4DFloat>("image[" + i + "]"); }
			for(int i = 0; i < io.NumMaskImages; i++) { this.AddInput<Image4DBool>("mask[" + i + "]"); }
			for(int i = 0; i < io.NumComplexImages; i++) { this.AddInput<Image4DComplex>("comp[" + i + "]"); }
			for(int i = 0; i < io.NumVectorImages; i++) { this.AddInput<Image4DVector3>("vector[" + i + "]"); }
			for(int i = 0; i < io.NumNumbers; i++) { this.AddInput<double>("number[" + i + "]"); }
			for(int i = 0; i < io.NumBits; i++) { this.AddInput<bool>("bit[" + i + "]"); }
			for(int i = 0; i < io.NumText; i++) { this.AddInput<string>("text[" + i + "]"); }

			// Output names carry an "out_" prefix, which keeps them distinct from the input names
			// of the same kind.
			for(int i = 0; i < io.NumFloatImagesOut; i++) { this.AddOutput<Image4DFloat>("out_image[" + i + "]"); }
			for(int i = 0; i < io.NumMaskImagesOut; i++) { this.AddOutput<Image4DBool>("out_mask[" + i + "]"); }
			for(int i = 0; i < io.NumComplexImagesOut; i++) { this.AddOutput<Image4DComplex>("out_comp[" + i + "]"); }
			for(int i = 0; i < io.NumVectorImagesOut; i++) { this.AddOutput<Image4DVector3>("out_vector[" + i + "]"); }
			for(int i = 0; i < io.NumNumbersOut; i++) { this.AddOutput<double>("out_number[" + i + "]"); }
			for(int i = 0; i < io.NumBitsOut; i++) { this.AddOutput<bool>("out_bit[" + i + "]"); }
			for(int i = 0; i < io.NumOutText; i++) { this.AddOutput<string>("out_text[" + i + "]"); }

			// This runs after every typed port has been added.
			this.AddFieldInputs();
		}

		/// <summary>
		/// Always throws, so a graph containing this node fails when the node is evaluated. The
		/// stored settings are not read here.
		/// </summary>
		public override void Evaluate() {
			throw new Exception("It is no longer possible to run this type of python node in MICE, please convert this into a new python plugin.");
		}
		#endregion
	}
}
