/*
 * Renders RT-struct contours onto the voxel grid of a reference image, producing a float "Smooth
 * Mask", a thresholded boolean "Mask" and a statistics table. Evaluate selects structures by name
 * or takes all of them. For each one it calls StructureHelper.Render with growing sampling until
 * GetVolumeError, comparing summed voxel values with the polygon volume, is within MError percent,
 * the error stops changing by more than SCond percent, or MIter passes run out. CreateMask
 * thresholds each smooth mask. Per-structure images, masks and tables are then stacked in the same
 * order into time-series frames and one merged table.
 */
using System;
using System.Collections.Generic;
using itk.simple;
using Mice.Types;
using Mice.Utility;
using StringUtils = Mice.Utility.StringUtils;
using DevExpress.XtraEditors.Repository;
using Mice.Utility.UI;
using Rennovia.Licensing;
using Mice.Utility.Dicom;

namespace Mice.Nodes
{
	internal class NodeStructToMask : Node
	{
		public enum SuperSampleQuality { Low = 0, Medium = 1, High = 2 }

		/// <summary>
		/// First renders only the first listed name that matches; All renders every listed name
		/// that matches; Any ignores StructName and renders every structure in the input.
		/// </summary>
		public enum SelectionType { First = 0, All = 1, Any = 2 }

		/// <summary>
		/// Defaults: a 0.08 % volume error target, 5 render passes and a 15 % stop-on-stagnation
		/// limit.
		/// </summary>
		double mError = 0.08;

		int mIter = 5;

		double sCond = 15;

		/// <summary>
		/// Requires the RTStructIO licence feature. The constructor sets Ect to 0.0001 mm and
		/// Threshold to 50 %, so a voxel needs half its value to pass the default threshold type.
		/// </summary>
		public NodeStructToMask() {
			AddLicenseFeature(LicenseManager.LicenseFeature.RTStructIO);
			Name = "Struct to Mask";
			ToolTip = "Selects and renders a structure from a RT-Struct Collection on a reference image.";

			// Add Inputs and outputs
			AddOutput<Image4DBool>("Mask");
			AddOutput<Image4DFloat>("Smooth Mask");
			AddOutput<DataCollection>("Statistics");
			AddInput<Image4DFloat>("Image");
			AddInput<RTStructCollection>("Structures");

			NodeVersion = "1.0";

			StructName = "";
			CaseSensitive = false;

			ect = 0.0001;
			threshold = 50;
		}

		[System.ComponentModel.DisplayName("Selection Type")]
		[System.ComponentModel.Category("Struct Selection")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("When enabled a case sensitive string match will be used.")]
		public SelectionType SType {
			get {
				return sType;
			}
			set {
				sType = value;
				Invalidate();
			}
		}
		[System.ComponentModel.DisplayName("Structure Name(s)")]
		[System.ComponentModel.Category("Struct Selection")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Name of the structure to render, if you define several structures as a comma separated list it will render the first structure that matches.")]
		public string StructName {
			get {
				return structName;
			}
			set {
				structName = value;
				Invalidate();
			}
		}
		[System.ComponentModel.DisplayName("Condition")]
		[System.ComponentModel.Category("Struct Selection")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Condition to use when matching strings to find the structure.")]
		public StringUtils.ComparatorCondition Cond {
			get {
				return cond;
			}
			set {
				cond = value;
				Invalidate();
			}
		}
		[System.ComponentModel.DisplayName("Case Sensitive")]
		[System.ComponentModel.Category("Struct Selection")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("When enabled a case sensitive string match will be used.")]
		public bool CaseSensitive {
			get {
				return caseSensitive;
			}
			set {
				caseSensitive = value;
				Invalidate();
			}
		}
		[System.ComponentModel.DisplayName("Use Dynamic Supersampling")]
		[System.ComponentModel.Category("Dynamic Supersampling")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("When enabled a case sensitive string match will be used.")]
		public bool DSS {
			get {
				return dss;
			}
			set {
				dss = value;
				Invalidate();
			}
		}
		[System.ComponentModel.DisplayName("Maximum Volume Error(%)")]
		[System.ComponentModel.Category("Dynamic Supersampling")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The tolerance of difference between the numeric volumes calculated directly from the RT-struct polygons and the rendered Smooth Mask.")]
		public double MError {
			get { return mError; }
			set {
				// Values outside the open range 0 to 100 are ignored silently and the old value
				// stays; MIter and SCond follow the same rule.
				if (value > 0 && value < 100) {
					mError = value;
					Invalidate();
				}
			}
		}
		[System.ComponentModel.DisplayName("Maximum Iterations")]
		[System.ComponentModel.Category("Dynamic Supersampling")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Sets the maximum number of iterations of adaptive supersumpling to reach Maximum Volume Error (%) before breaking.")]
		public int MIter {
			get { return mIter; }
			set {
				if (value > 0 && value < 100) {
					mIter = value;
					Invalidate();
				}
			}
		}
		[System.ComponentModel.DisplayName("Use Error Stopping Criteria")]
		[System.ComponentModel.Category("Dynamic Supersampling")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("If set, the automatic upsampling will stop if the volume error doesn't change between iteration.")]
		public bool UseSc {
			get { return useSc; }
			set {
				useSc = value;
				Invalidate();
			}
		}
		[System.ComponentModel.DisplayName("Error Stopping Criteria(%)")]
		[System.ComponentModel.Category("Dynamic Supersampling")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("If using error stopping criteria the automatic upsampling will stop if the absolute volume error doesn't change by at least this much compared to the error of the previous iteration.")]
		public double SCond {
			get { return sCond; }
			set {
				if (value > 0 && value < 100) {
					sCond = value;
					Invalidate();
				}
			}
		}
		[System.ComponentModel.DisplayName("Threshold(%)")]
		[System.ComponentModel.Category("Mask Generation")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Sets how much of a single voxel that needs to be inside the structure for the voxel to be set to one in the mask.")]
		public double Threshold {
			get {
				return threshold;
			}
			set {
				// Unlike the other percentages, 0 and 100 themselves are accepted.
				if (value >= 0 && value <= 100) {
					threshold = value;
					Invalidate();
				}
			}
		}

		[System.ComponentModel.DisplayName("Threshold Type")]
		[System.ComponentModel.Category("Mask Generation")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The type of criteria used to set the resulting mask voxel to 1.")]
		public NodeImageToMask.Dividetype DivType {
			get {
				return divType;
			}
			set {
				divType = value;
				Invalidate();
			}
		}

		[System.ComponentModel.DisplayName("End Cap Thickness (mm)")]
		[System.ComponentModel.Category("Structure Geometry")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Sets the end cap thickness of the structure.")]
		public double Ect {
			get {
				return ect;
			}
			set {
				// Negative thicknesses are ignored; the value is passed to each structure's
				// Initialize in Evaluate.
				if (value >= 0) {
					ect = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Get the Percentage of volume error from the smoothmask compared to the RTStruct.
		/// </summary>
		/// <param name="image">The smoothmask.</param>
		/// <param name="structure">The rt-struct.</param>
		/// <returns></returns>
		private double GetVolumeError(Image4DFloat image, RTStruct structure) {
			// Only positive voxel values are summed, so each voxel adds its value as a fraction of
			// one voxel's volume.
			double imageVolume = 0;
			for (int i = 0; i < image.CountVolume; i++) {
				if (image[i] > 0) {
					imageVolume += image[i];
				}
			}
			// Both volumes are divided by 1000 so they stay in the same unit. Example: a structure
			// volume of 2000 gives 2.0, and a voxel sum of 1900 with VoxelVolume 1 gives 1.9, an
			// error of 5 %.
			imageVolume = imageVolume * image.VoxelVolume / 1000;
			double structVol = structure.Volume / 1000;
			// Evaluate only calls this when the structure volume is positive, so the division has
			// a non-zero denominator there.
			if (Math.Abs(structVol - imageVolume) > 0) {
				return Math.Abs(structVol - imageVolume) / structVol * 100;
			}
			else {
				return 0;
			}
		}

		string structName;
		bool caseSensitive;
		SelectionType sType;
		StringUtils.ComparatorCondition cond;
		bool dss;
		bool useSc;
		public override void Evaluate() {
			List<RTStruct> rtStructs = new List<RTStruct>();

			// Determine structure or structures to render,
			// Either render any structure from the input, the first given structure or all structures in input.
			RTStructCollection structs = Inputs["Structures"].GetValue<RTStructCollection>();
			// Names are split on commas and trimmed, e.g. "Liver, liver_1" tries "Liver" and then
			// "liver_1", using CaseSensitive and Cond for matching.
			if (sType != SelectionType.Any) {
				foreach (string sname in StructName.Split(',')) {
					RTStruct struc = structs.GetStructByName(sname.Trim(), CaseSensitive, Cond);
					if (struc != null) {
						// Each selected structure is cloned and initialized with the end cap
						// thickness before it is rendered.
						struc = struc.Clone();
						struc.Initialize(ect);
						rtStructs.Add(struc);
						if (sType == SelectionType.First) {
							break;
						}
					}
				}
			}
			else {
				foreach (var srt in structs.RTStructs) {
					RTStruct tStruct = srt.Clone();
					tStruct.Initialize(ect);
					rtStructs.Add(tStruct);
				}
			}

			// Get the reference image
			Image4DFloat referenceImage = Inputs["Image"].GetValue<Image4DFloat>();

			// Keep track of the volume error of each rendered structure
			Dictionary<Image4D, double> failed = new Dictionary<Image4D, double>();
			Dictionary<string, bool> masknames = new Dictionary<string, bool>();
			List<Image4DFloat> images = new List<Image4DFloat>();
			List<Image4DBool> masks = new List<Image4DBool>();
			List<DataCollection> stats = new List<DataCollection>();
			foreach (RTStruct struc in rtStructs) {
				// Rename the struct if found structures has the same name.
				string maskname = struc.ROIName.ToLower().Trim();
				int counter = 2;
				while (masknames.ContainsKey(maskname)) {
					maskname = struc.ROIName.ToLower().Trim() + " (" + counter.ToString() + ")";
					counter++;
				}
				masknames.Add(maskname, true);

				Image4DFloat sm = null;
				bool failedQuality = true;
				double lastError = 0;

				// Generate initial structure, voxel volume
				RTStruct mask = struc.Clone();
				// A further clone, initialized with Ect, is the one rendered and measured; its
				// Volume decides whether the structure is skipped.
				mask.Initialize(ect);
				if (mask.Volume > 0) {
					// The structure's size in reference voxels picks the sampling schedule used in
					// the loop below.
					double volume = (mask.Volume / referenceImage.VoxelVolume);
					// Setting up improved serial smoothmask
					SuperSampleParameters quick = null;
					SuperSampleParameters slow = null;

					// Starting at MaxValue means the stagnation test cannot stop the first pass,
					// since the ratio against any finite error is huge.
					double lastDif = double.MaxValue;
					for (int i = 1; i <= mIter; i++) {
						// Under 100 voxels the grid arguments grow as 4i and the random setup's
						// last argument as 3000i; for example, i = 2 gives 8, 8, 8 and 6000.
						if (volume < 100) {
							quick = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Grid, i * 4, i * 4, i * 4);
							slow = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Random, 1, 1, 1, i * 3000);
						}
						else if (volume >= 100 && volume < 10000) {
							quick = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Grid, i * 2, i * 2, i * 2);
							slow = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Random, 1, 1, 1, i * 1000);
						}
						else if (volume < 45000) {
							quick = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Grid, i, i, i);
							slow = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Random, 1, 1, 1, i * 1000);
						}
						else {
							// At 45000 voxels or more, the first pass uses method None and later
							// passes lag one step behind (i − 1).
							if (i == 1) {
								quick = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.None, i, i, i);
								slow = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.None, 1, 1, 1, i * 1000);
							}
							else {
								quick = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Grid, i - 1, i - 1, i - 1);
								slow = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Random, 1, 1, 1, (i - 1) * 1000);
							}
						}
						sm = StructureHelper.Render(this, mask, referenceImage, quick, slow);

						// On abort the node returns at once without setting any output.
						if (Aborting) {
							return;
						}

						lastError = GetVolumeError(sm, mask);
						// Reaching the error target ends the loop; otherwise the next pass renders
						// with a larger step.
						if (lastError <= mError) {
							Log("Rendered structure '" + maskname + "' in " + i + " iterations, volume error: " + lastError + " %");
							failedQuality = false;
							break;
						}
						if (UseSc && lastError > 0) {
							// Relative change between successive errors: a previous error of 1.0
							// and a current one of 0.9 give |111.1 − 100| = 11.1, which is at most
							// the default 15, so the loop stops.
							double diff = Math.Abs(lastDif / lastError * 100 - 100);
							if (diff <= SCond) {
								Log("Rendered structure '" + maskname + "' in " + i + " iterations, volume error: " + lastError + "%, iteration diff: " + diff.ToString("0.00") + "%");
								failedQuality = false;
								break;
							}
							else {
								// The previous error is only updated when the stagnation test is
								// active and the current error is positive.
								lastDif = lastError;
							}
						}
					}

					// The last rendered image is kept even when no pass met the quality rules; in
					// that case only a log line records it.
					Image4DBool mask1 = CreateMask(sm);
					images.Add(sm);
					masks.Add(mask1);
					if (failedQuality) {
						Log("Could not achieve requested quality for structure '" + struc.ROIName.Trim() + "' in " + mIter + " iterations, volume error: " + lastError + " %");
					}
					failed.Add(sm, lastError);

					// Render statistics table
					DataCollection data = StructureHelper.Statistics(sm, mask1, referenceImage, mask);
					// Add frame number to the table for convenience
					data.Data.Columns.Add("Frame");
					// Only the first row gets a frame number, counted from 1 in render order, so
					// it matches the frame index of this structure in the merged outputs.
					data.Data.Rows[0]["Frame"] = stats.Count + 1;
					stats.Add(data);
				}
				else {
					// Structures with zero volume add no frame, image, mask or statistics row.
					Log("Skipping structure '" + struc.ROIName.Trim() + "', volume: 0");
				}
			}
			// All three outputs are set only if at least one structure rendered; otherwise the
			// exception below is thrown.
			if (images.Count > 0) {
				// Merge structures to a signle time sereis object
				int iTimeFrames = images.Count;
				TimeSpan[] t = new TimeSpan[iTimeFrames];
				for (int i = 0; i < iTimeFrames; i++) {
					t[i] = new TimeSpan(0, 0, i);
				}
				// Each rendered structure becomes one frame; images and masks were appended
				// together, so the frames line up.
				Image4DFloat image = NodeImageCreateTimeSeries.CreateTimeSeries(images, 1);
				Image4DBool mask = NodeImageCreateTimeSeries.CreateTimeSeries(masks, 1);
				// The per-structure tables are stacked vertically into one table titled "Structure
				// Statistics".
				DataCollection statisticsTable = NodeMergeData.MergeData(stats, "Structure Statistics", NodeMergeData.DataMergeDirection.Vertical, false);

				// Set outputs
				Outputs["Mask"].SetValue(mask);
				Outputs["Smooth Mask"].SetValue(image);
				Outputs["Statistics"].SetValue(statisticsTable);
				SetAllOutputsReady();
				return;
			}
			throw new Exception("Could not render any structs.");
		}

		/// <summary>
		/// Create a mask image using the given threshold and dividetype.
		/// </summary>
		/// <param name="image">The source image</param>
		/// <returns></returns>
		public Image4DBool CreateMask(Image4DFloat image) {
			Image4DBool resImage = Image4DBool.CloneEmpty(image);
			// The percentage becomes a fraction of the voxel value, e.g. the default 50 gives 0.5.
			double doubleThreshold = Threshold / 100;
			// Only voxels that meet the chosen comparison are set true; all others keep the value
			// CloneEmpty gives them.
			switch (divType) {
				case NodeImageToMask.Dividetype.Equals:
					for (int i = 0; i < resImage.Count; i++) {
						if (image[i] == doubleThreshold) {
							resImage[i] = true;
						}
					}
					break;
				case NodeImageToMask.Dividetype.Lower:
					for (int i = 0; i < resImage.Count; i++) {
						if (image[i] < doubleThreshold) {
							resImage[i] = true;
						}
					}
					break;
				case NodeImageToMask.Dividetype.LowerOrEqual:
					for (int i = 0; i < resImage.Count; i++) {
						if (image[i] <= doubleThreshold) {
							resImage[i] = true;
						}
					}
					break;
				case NodeImageToMask.Dividetype.Higher:
					for (int i = 0; i < resImage.Count; i++) {
						if (image[i] > doubleThreshold) {
							resImage[i] = true;
						}
					}
					break;
				case NodeImageToMask.Dividetype.HigherOrEqual:
					for (int i = 0; i < resImage.Count; i++) {
						if (image[i] >= doubleThreshold) {
							resImage[i] = true;
						}
					}
					break;
			}
			return resImage;
		}

		double threshold;
		NodeImageToMask.Dividetype divType;
		double ect;
	}
}
