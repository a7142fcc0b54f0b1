/*
 * Hosts the batch view for one process on one database connection. SetDocument collects the
 * process's batch variables and asks the connection's manager to fill the series tree from the
 * enabled DICOM database import nodes, then removes tree branches that cannot supply every import
 * node. After the user checks series and optionally imports variable values,
 * generateJobsButton_Click loads a fresh copy of the process from XML for each checked
 * second-level node and each iteration, points its import nodes at the chosen series, applies the
 * variable values, saves a job file and adds a row to the jobs grid. Run then evaluates a clone of
 * each idle or aborted job in turn on the UI thread, pumping messages while it waits, and merges
 * finished Excel and CSV export tables into consolidated files. Jobs, the consolidated tables and
 * the running and abort flags are shared by generation and running, so jobs must be generated
 * before START can run them; while either loop is busy the same button sets abort.
 */
#pragma warning disable 1591

#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.UI;
using Rennovia.Licensing;
using BarManager = DevExpress.XtraBars.BarManager;
using LicenseManager = Rennovia.Licensing.LicenseManager;

#endregion

namespace Mice.Controls
{
	internal class BatchControl : XtraUserControl
	{
		/// <summary>
		/// Its image indices are the StateImageIndex values the tree checks: 0 marks a checked node
		/// that failed validation, 1 a valid one and 2 an unchecked one.
		/// </summary>
		private ImageCollection statusImages = new ImageCollection();
		public DevExpress.XtraBars.Docking2010.Views.BaseDocument Document;

		internal MiceProcess MiceProcess;
		public DataConnection Connection;

		public DataManager Manager;
		/// <summary>
		/// OpenProcessEvt is raised by openJobProcessButton_ItemClick without a file name, so
		/// fileName keeps its null default there.
		/// </summary>
		internal delegate void OpenProcessEventHandler(object sender, List<MiceProcess> processList, string fileName = null);

		internal event OpenProcessEventHandler OpenProcessEvt;

		/// <summary>
		/// Keyed by the job id that is also stored in the grid's "id" column; ids start at 1 and
		/// are rebuilt on every generation.
		/// </summary>
		public Dictionary<int, BatchJob> Jobs;
		private int maxRetries = 2;
		/// <summary>
		/// Set by unselectAllButton_Click so that unchecking every node does not trigger one
		/// validation pass per node through AfterCheckNode.
		/// </summary>
		private bool disableBatchStatus;
		/// <summary>
		/// True while jobs are being generated or run; Run reads it to decide whether a START click
		/// starts jobs or asks the current work to stop.
		/// </summary>
		private bool running;
		/// <summary>
		/// Polled by the generation loops and by the evaluation wait loop in Run; it can only
		/// change while those loops pump messages with Application.DoEvents.
		/// </summary>
		private bool abort;
		/// <summary>
		/// These five colours are picked by gridView1_RowCellStyle from the prefix of a job's
		/// status text.
		/// </summary>
		private Color colorIdle = Color.DimGray;
		private Color colorRun = Color.White;
		private Color colorPartial = Color.FromArgb(255, 205, 34);
		private Color colorComplete = Color.LightGreen;
		private Color colorFail = Color.Crimson;
		/// <summary>
		/// Both tables are keyed by export name, reset when jobs are generated and extended by Run
		/// after every finished job.
		/// </summary>
		private Dictionary<string, DataTable> consolidatedDataExcel;
		private Dictionary<string, DataTable> consolidatedDataCSV;

		/// <summary>
		/// Receives one metadata page per series chosen from the tree's context menu in
		/// ViewDicomInfo.
		/// </summary>
		private MetadataViewerControl DicomTagControl;
		/// <summary>
		/// Raised for node events of the cloned job processes that Run evaluates; see
		/// ProcessNodeEvent.
		/// </summary>
		internal event Node.NodeEventHandler NodeEvent;

		public BatchControl(MetadataViewerControl dicomTagsViewerControl)
		{
			InitializeComponent();

			DicomTagControl = dicomTagsViewerControl;

			// Each icon is 10 by 10 pixels to match the image list size; the fourth, 13-pixel icon
			// is scaled to that size by the list.
			statusImages.ImageSize = new Size(10, 10);
			statusImages.Images.Add(GenerateStatusIcon(10, Color.FromArgb(180, 80, 80), Color.FromArgb(37, 37, 38)));
			statusImages.Images.Add(GenerateStatusIcon(10, Color.FromArgb(80, 170, 80), Color.FromArgb(37, 37, 38))); //all ok
			statusImages.Images.Add(GenerateStatusIcon(10, Color.FromArgb(80, 80, 80), Color.FromArgb(37, 37, 38)));
			statusImages.Images.Add(GenerateStatusIcon(13, Color.FromArgb(80, 170, 80), Color.FromArgb(45, 45, 48))); //all ok

			// The tree draws each node's StateImageIndex from this list, so the order of the Add
			// calls above fixes what indices 0, 1 and 2 look like.
			batchList.StateImageList = statusImages;

			// The default delimiter for importing values is chosen so that it does not clash with
			// the decimal separator of the installed culture.
			if (System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator != ",")
			{
				separatorTextEdit.EditValue = ",";
			}
			else
				separatorTextEdit.EditValue = ";";
		}

		/// <summary>
		///     Sets up the batch document
		/// </summary>
		internal void SetDocument(DevExpress.XtraBars.Docking2010.Views.BaseDocument document, MiceProcess process, DataConnection connection)
		{
			// The caption ends with a completion percentage, which Run recomputes after each job
			// and job generation resets to 0.0%.
			Document = document;
			MiceProcess = process;
			Connection = connection;

			// Manager is used later for metadata and linked-series lookups; FindAllBatchSeries
			// asks the connection for a manager again for its own Batch call.
			Manager = Connection.GetManager();

			Document.Caption = "Batch [" + connection.Name + " » " + process.Name + "] 0.0%";

			// FindAllBatchSeries already updates the Generate Jobs button, but at that point
			// Variables is still empty, so the call after AddVariables is what lets a process with
			// only batch variables enable the button.
			FindAllBatchSeries();
			AddVariables();
			CheckGenerateJobsStatus();
		}

		/// <summary>
		///     Check if given process is valid for batch processing
		/// </summary>
		/// <param name="process"></param>
		/// <param name="errors">List of errors</param>
		internal bool ValidateProcess(MiceProcess process, out List<string> errors)
		{
			//Count of import nodes, export nodes
			errors = new List<string>();

			// Only NodeReadDicomDB import nodes whose IgnoreBatch is false are counted, and the
			// exact type is compared, so subclasses of it are not treated as batch import nodes.
			int numImp = 0;
			int numExp = 0;
			bool linkedNodes = true;
			bool importNodesRequirement = true;
			bool matchStringRequirement = true;
			bool varNamesRequirement = true;

			string problemVar = "";

			var nodeSettings = new Dictionary<string, int>();
			// Counts how often each batch variable name occurs, so the error message can list
			// every duplicated name, not just the first.
			var varSettings = new Dictionary<string, int>();

			foreach (Node n in process.Nodes)
			{
				if (n.NodeType == Node.NodeTypes.Import && n.GetType() == typeof(NodeReadDicomDB))
				{
					Nodes.NodeReadDicomDB tempn = n as NodeReadDicomDB;

					if (!tempn.IgnoreBatch)
					{
						numImp++;

						// Two import nodes with the same match string and date offset would match
						// the same series, so the tree could not tell which node a series belongs
						// to.
						if (nodeSettings.ContainsKey(tempn.MatchString + ":" + tempn.DateOffset.ToString()))
						{
							importNodesRequirement = false;
						}
						else
						{
							nodeSettings.Add(tempn.MatchString + ":" + tempn.DateOffset.ToString(), 1);
						}

						if (tempn.MatchString.Trim().Length == 0)
						{
							matchStringRequirement = false;
						}
					}
				}
				//check for duplicate batch variable names
				if (BatchVariable.IsBatchVarNode(n))
				{
					// For example, variables named a, b, a leave varSettings as a:2 and b:1, so
					// only a is reported as a duplicate.
					problemVar = BatchVariable.GetBatchVarName(n);
					if (varSettings.ContainsKey(problemVar))
					{
						varNamesRequirement = false;
						varSettings[problemVar]++;
					}
					else
					{
						varSettings.Add(problemVar, 1);
					}
				}

				if (n.NodeType == Node.NodeTypes.Export)
				{
					numExp++;
				}

				// A node whose inputs are not ready is taken as not correctly linked; this only
				// adds a message and never fails the check by itself.
				if (n.Status == Node.NodeStatus.InputsNotReady)
				{
					linkedNodes = false;
				}
			}

			// Missing export nodes and unlinked nodes are reported in the error list but do not by
			// themselves make the process invalid.
			if ((numImp > 0 || varSettings.Count > 0) && importNodesRequirement && matchStringRequirement && varNamesRequirement)
			{
				return true;
			}
			else
			{
				// errors is filled only on this failing path, so a valid process returns with an
				// empty list even when it has no export nodes or has unlinked nodes.
				if (numImp == 0 && varSettings.Count == 0)
					errors.Add("There are no database import nodes or batch variables.");

				if (numExp == 0)
					errors.Add("There are no export nodes.");

				if (!linkedNodes)
					errors.Add("There are nodes that are not connected correctly.");

				if (!importNodesRequirement)
					errors.Add("There are ambiguous batch settings for two or more import nodes.");

				if (!matchStringRequirement)
					errors.Add("The match string is empty for one or more import nodes.");

				if (!varNamesRequirement)
				{
					List<string> duplicateVariables = new List<string>();

					foreach (KeyValuePair<string, int> pair in varSettings)
					{
						if (pair.Value > 1)
							duplicateVariables.Add(pair.Key);
					}

					errors.Add("The following batch variables have duplicate names: " + String.Join(", ", duplicateVariables));

				}
				return false;
			}
		}

		private void ViewDicomInfo()
		{
			// Selected tree rows carrying a NodeReadDicomDB in Tag use that node's series and
			// description; other rows use their "seriesId" and "name" column values.
			List<NodeReadDicomDB> availableSeries = new List<NodeReadDicomDB>();

			List<string> availableRTSeriesIDs = new List<string>();
			List<string> availableRTSeriesDescriptions = new List<string>();

			//Check if all series is availble in current batces
			for (int i = 0; i < batchList.Selection.Count; i++)
			{
				string seriesId = "";
				if (batchList.Selection[i].GetValue("seriesId") != null && !batchList.Selection[i].GetValue("seriesId").Equals(""))
				{
					seriesId = batchList.Selection[i].GetValue("seriesId").ToString();
				}
				if (batchList.Selection[i].Tag != null || seriesId != null || seriesId != "")
				{
					try
					{
						//Handle case with locals
						if (batchList.Selection[i].Tag != null)
						{
							availableSeries.Add((NodeReadDicomDB)batchList.Selection[i].Tag);
						}
						//Handle case with other RT's
						else if (seriesId != null && seriesId != "")
						{
							availableRTSeriesIDs.Add(seriesId);
							availableRTSeriesDescriptions.Add((string)batchList.Selection[i].GetValue("name"));
						}
					}
					catch
					{
						continue;
					}
				}
			}
			// The connection is opened once around all metadata queries and closed after the last
			// page is added.
			Manager.OpenConnection();
			foreach (NodeReadDicomDB type in availableSeries)
			{
				DicomTagControl.AddPage(type.Description, Manager.GetMetaData(type.SeriesID.ToString()));
			}

			for (int i = 0; i < availableRTSeriesIDs.Count; i++)
			{
				DicomTagControl.AddPage(availableRTSeriesDescriptions[i], Manager.GetMetaData(availableRTSeriesIDs[i]));
			}

			Manager.CloseConnection();
		}


		/// <summary>
		///     Generates an image used to indicate the state of the node.
		/// </summary>
		/// <param name="size">The width and height of the image.</param>
		/// <returns>An ellipse</returns>
		public Bitmap GenerateStatusIcon(int size, Color c, Color backColor)
		{
			// Ellipses are offset one pixel to the right and inset by one pixel so the outline
			// fits inside the bitmap.
			var img = new Bitmap(size, size, PixelFormat.Format32bppPArgb);
			// The Graphics object is disposed by the using block; the bitmap itself is returned to
			// the caller, which keeps it in statusImages.
			using (var g = Graphics.FromImage(img))
			{
				g.Clear(backColor);
				// The fill is drawn before anti-aliasing is switched on, so only the outline is
				// smoothed.
				g.FillEllipse(new SolidBrush(c), 1, 0, size - 1, size - 1);
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.DrawEllipse(new Pen(Color.FromArgb(50, 50, 50)), 1, 0, size - 1, size - 1);
				// Smoothing is reset before the Graphics object is disposed.
				g.SmoothingMode = SmoothingMode.None;
			}
			return img;
		}

		/// <summary>
		/// Keyed by variable name, so names must be unique; ValidateProcess reports duplicates, and
		/// Dictionary.Add in AddVariables throws on one.
		/// </summary>
		private Dictionary<string, BatchVariable> Variables = new Dictionary<string, BatchVariable>();

		/// <summary>
		///     Searches for input nodes for variables that can be controlled by batch processing
		/// </summary>
		private void AddVariables()
		{
			int i = 0;

			foreach (Node n in MiceProcess.Nodes)
			{
				if (BatchVariable.IsBatchVarNode(n))
				{
					// The position i counts every node in MiceProcess.Nodes, not only variable
					// nodes, so it can be used as a direct index into the node list of any process
					// loaded from this process's XML.
					BatchVariable v = new BatchVariable(n, i);
					Variables.Add(v.Name, v);
				}
				i++;
			}

			// The grid shows the dictionary's value collection directly;
			// gridView1_FocusedRowChanged then shows the values table of the focused variable.
			variableGridControl.DataSource = Variables.Values;

			// Importing values only makes sense when at least one variable can receive them.
			importValuesButton.Enabled = (Variables.Count > 0);
		}

		/// <summary>
		///     Searches the current database connection based on the process and its import nodes for series
		/// </summary>
		private void FindAllBatchSeries()
		{
			// BeginUpdate is paired with EndUpdate near the end of the method, so the many
			// removals below are drawn once.
			batchList.BeginUpdate();

			// Import nodes are grouped by date offset before being passed to the manager's Batch
			// call, which fills batchList.
			Dictionary<int, List<NodeReadDicomDB>> importNodes = new Dictionary<int, List<NodeReadDicomDB>>();
			foreach (Node n in MiceProcess.Nodes)
			{
				if (n.NodeType == Node.NodeTypes.Import && n.GetType() == typeof(NodeReadDicomDB))
				{
					NodeReadDicomDB tempn = (NodeReadDicomDB)n;

					if (!tempn.IgnoreBatch)
					{
						if (!importNodes.ContainsKey(tempn.DateOffset))
						{
							importNodes.Add(tempn.DateOffset, new List<NodeReadDicomDB>());
						}

						importNodes[tempn.DateOffset].Add(tempn);
					}
				}
			}

			// Batch fills batchList with root nodes, second-level nodes under them and leaf series
			// whose "matchstring" column holds the key the pruning below compares against.
			Connection.GetManager().Batch(importNodes, batchList);

			List<TreeListNode> removeNodes = new List<TreeListNode>();

			foreach (TreeListNode rootNode in batchList.Nodes)
			{
				// Roots start as valid; CheckAllMiqaBatchStatus below sets the final image once
				// everything has been checked.
				rootNode.StateImageIndex = 1;
				foreach (TreeListNode node in rootNode.Nodes)
				{
					bool canKeep = true;

					List<TreeListNode> leftOverParents = new List<TreeListNode>();

					foreach (TreeListNode seriesNode in node.Nodes)
					{
						// Every leaf starts as left over and is taken off this list when some
						// import node claims it.
						leftOverParents.Add(seriesNode);
					}

					// A study is kept only when every import node has at least one matching series
					// under it; series that match no import node are then removed.
					foreach (KeyValuePair<int, List<NodeReadDicomDB>> dateOffsetNode in importNodes)
					{
						foreach (NodeReadDicomDB nodeNode in dateOffsetNode.Value)
						{
							bool found = false;

							foreach (TreeListNode childNode in node.Nodes)
							{
								// The key is "MatchString:DateOffset"; an import node with match
								// string CT and offset 0 claims leaves whose key is CT:0.
								if (childNode.GetValue("matchstring").ToString().Equals(nodeNode.MatchString + ":" + dateOffsetNode.Key.ToString()))
								{
									found = true;
									leftOverParents.Remove(childNode);
								}
							}

							if (!found)
							{
								//One node is missing.
								canKeep = false;
							}
						}
					}

					// A node missing any import node's series is dropped whole; otherwise only its
					// unclaimed leaves are removed.
					if (!canKeep)
					{
						removeNodes.Add(node);
					}
					else
					{
						foreach (TreeListNode childNode in leftOverParents)
						{
							childNode.ParentNode.Nodes.Remove(childNode);
						}
					}
				}
			}

			// Removal happens after the loops, because removing from a node collection while it is
			// being enumerated would break the enumeration.
			foreach (TreeListNode node in removeNodes)
			{
				batchList.Nodes.Remove(node);
			}
			removeNodes.Clear();

			//Remove rootnodes with no children
			foreach (TreeListNode rootNode in batchList.Nodes)
			{
				// A root can be left empty when all its second-level nodes were removed above.
				if (rootNode.Nodes.Count == 0)
				{
					removeNodes.Add(rootNode);
				}
			}
			foreach (TreeListNode node in removeNodes)
			{
				batchList.Nodes.Remove(node);
			}
			removeNodes.Clear();

			//Ensure a max of xx patients only in appliccations that does not have premium license
			if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium) && batchList.Nodes.Count > 5)
			{
				Dialog.LicenseNotice("Batching over more than 5 patients is only available in MICE Toolkit Premium.");
				// With 8 roots the loop collects indices 5, 6 and 7, so the first five roots stay.
				for (int i = 5; i < batchList.Nodes.Count; i++)
				{
					removeNodes.Add(batchList.Nodes[i]);
				}
			}

			foreach (TreeListNode node in removeNodes)
			{
				batchList.Nodes.Remove(node);
			}
			removeNodes.Clear();
			// All remaining nodes are checked before validation, so each root and its children
			// receive an image that reflects the checked state.
			batchList.CheckAll();
			CheckAllMiqaBatchStatus(batchList.Nodes);

			batchList.EndUpdate();

			CheckGenerateJobsStatus();

		}

		/// <summary>
		/// Generating jobs is blocked if any checked root has a bad state image (index 1 means
		/// valid), and it is allowed when there are only variables and no series.
		/// </summary>
		private void CheckGenerateJobsStatus()
		{
			// With no series and no variables there is nothing to generate a job from.
			if (batchList.Nodes.Count == 0 && Variables.Count == 0)
			{
				generateJobsButton.Enabled = false;
				return;
			}

			foreach (TreeListNode node in batchList.Nodes)
			{
				//Abort if a root node is checked and is ivalid
				if (node.CheckState == CheckState.Checked || node.CheckState == CheckState.Indeterminate)
				{
					// Index 1 is the valid image set by CheckMiqaBatchStatus, so one checked
					// invalid root blocks generation even when other roots are valid.
					if (node.StateImageIndex != 1)
					{
						generateJobsButton.Enabled = false;
						return;
					}
				}
			}
			//Check if atleast one root node is checked
			if (batchList.GetAllCheckedNodes().Count > 0)
			{
				generateJobsButton.Enabled = true;
				return;
			}
			//Tollerate vars with no batch nodes
			else if (Variables.Count > 0 && batchList.Nodes.Count == 0)
			{
				generateJobsButton.Enabled = true;
				return;
			}
			//If we have a node to run but non is valid disable
			generateJobsButton.Enabled = false;
			return;
		}

		private bool CheckAllMiqaBatchStatus(TreeListNodes nodes)
		{
			//Check each batch root
			bool isComplete = true;

			// Every root is checked even after a failure, so each one receives its state image.
			foreach (TreeListNode node in nodes)
			{
				if (!(CheckMiqaBatchStatus(node)))
				{
					isComplete = false;
				}
			}

			CheckGenerateJobsStatus();

			return isComplete;
		}

		private bool CheckMiqaBatchStatus(TreeListNode rootNode)
		{
			// Starts true and becomes false as soon as one checked second-level node lacks the
			// required links.
			bool retVal = true;


			// For each match key this counts how many import nodes use it; a checked series is
			// valid only when it has exactly that many checked links.
			Dictionary<string, int> processNames = new Dictionary<string, int>();

			foreach (Node n in MiceProcess.Nodes)
			{
				if (n.NodeType == Node.NodeTypes.Import && n.GetType() == typeof(NodeReadDicomDB))
				{
					Nodes.NodeReadDicomDB tempn = n as NodeReadDicomDB;

					if (!tempn.IgnoreBatch)
					{
						string key = tempn.MatchString + ":" + tempn.DateOffset.ToString();

						if (!processNames.ContainsKey(key))
						{
							processNames.Add(key, 0);
						}
						processNames[key]++;
					}
				}
			}

			// For example, with keys CT:0 and MR:0 each used by one import node, a checked node
			// holding one checked CT:0 leaf and no checked MR:0 leaf gets image 0, and so does its
			// root.
			if (rootNode.CheckState == CheckState.Checked || rootNode.CheckState == CheckState.Indeterminate)
			{
				// The root is assumed valid here and is downgraded by any failing child below.
				rootNode.StateImageIndex = 1;
				foreach (TreeListNode seriesNode in rootNode.Nodes)
				{
					//Check only if all require links are still there
					if (seriesNode.CheckState == CheckState.Checked || seriesNode.CheckState == CheckState.Indeterminate)
					{
						foreach (KeyValuePair<string, int> processName in processNames)
						{
							//Find number of links of current type
							int numLinks = 0;
							foreach (TreeListNode childNode in seriesNode.Nodes)
							{
								// Only checked leaves count, and keys are compared after trimming
								// both sides.
								if (childNode.Checked && childNode.GetValue("matchstring").ToString().Trim().Equals(processName.Key.Trim()))
								{
									numLinks++;
								}
							}

							//If the number of links does not match return false
							if (numLinks != processName.Value)
							{
								seriesNode.StateImageIndex = 0;
								rootNode.StateImageIndex = 0;
								retVal = false;
								// Once one key fails, the remaining keys of this node are not
								// checked and the node keeps image 0.
								break;
							}
							else
							{
								seriesNode.StateImageIndex = 1;
							}
						}
					}
					else
					{
						// Unchecked second-level nodes get the neutral image and are not
						// validated.
						seriesNode.StateImageIndex = 2;
					}
				}
			}
			else
			{
				// An unchecked root and all its second-level nodes get the neutral image.
				rootNode.StateImageIndex = 2;
				foreach (TreeListNode seriesNode in rootNode.Nodes)
				{
					seriesNode.StateImageIndex = 2;
				}
			}

			CheckGenerateJobsStatus();

			return retVal;
		}

		private void RefreshMiqaBatch()
		{
			CheckGenerateJobsStatus();
		}

		private void miqaBatchList_AfterCheckNode(object sender, DevExpress.XtraTreeList.NodeEventArgs e)
		{
			// Only the root above the changed node is revalidated, which also updates the Generate
			// Jobs button.
			if (!disableBatchStatus)
			{
				CheckMiqaBatchStatus(e.Node.RootNode);
			}
		}

		private void Run()
		{
			DataTable jobsDataTable = jobsGridControl.DataSource as DataTable;
			// When already running, the method skips straight to the end and requests an abort
			// instead of starting again.
			if (!running)
			{
				// When a job runs, the job limit is checked against the number of rows in the
				// grid, so a table with more than 5 rows can only be started with the premium
				// feature.
				if (LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium) || jobsDataTable.Rows.Count <= 5)
				{
					running = true;
					startButton.Text = "STOP";
					abort = false;
					EnableControls(false);
					int idCounter = 0;

					// Every job gets the same batch data path from generation, so the first job's
					// path is used for all merged files.
					string path = Jobs.Values.First().BatchDataPath;

					foreach (DataRow row in jobsDataTable.Rows)
					{
						//Do not rerun if its been run before
						if (row["status"].ToString() == "IDLE" || row["status"].ToString() == "ABORTED")
						{
							idCounter++;

							//Prevent running more than 5 jobs if reaving premium
							if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium) && jobsDataTable.Rows.Count > 5)
							{
								Dialog.Message("Error", "License changed, batches with more than 5 jobs are not allowed, stopping.");
								EnableControls(true);
								running = false;
								startButton.Text = "START";
								startButton.Enabled = false;
								return;
							}
							// Set before the clone is made so the grid shows the job as active
							// while it is prepared.
							row["status"] = "RUNNING";

							// Each run works on a clone, so the stored job process keeps its
							// unevaluated state and can still be opened from the grid.
							MiceProcess process = (MiceProcess)Jobs[(int)row["id"]].Process.Clone();
							// The handler is attached to the clone only, so events reach this
							// control's subscribers just for the runs started here.
							process.NodeEvent += ProcessNodeEvent;
							process.MemoryEfficientEvaluation = true;

							double progress = 0.0;
							//Let the job start
							try
							{
								int attempts = 0;
								// maxRetries counts total attempts, not extra ones: with a value
								// of 2 a failing job runs at most twice.
								while (attempts < maxRetries)
								{
									// The wait loop below keeps polling Evaluating after this call
									// and returns to the retry check only once it is false.
									process.Run();

									row["status"] = "RUNNING";

									int loops = 0;
									//Wait for job completion
									while (process.Evaluating)
									{
										Thread.Sleep(50);
										loops++;

										// This forces a collection about every 100 × 50 ms, which
										// is roughly every 5 seconds of evaluation.
										if (loops > 100)
										{
											GC.Collect();
											loops = 0;
										}

										progress = process.GetCompletionStatus();

										// Checked on every poll, so a STOP click is acted on
										// within about 50 ms plus the time the process needs to
										// stop.
										if (abort)
										{
											row["status"] = "ABORTING";
											process.Aborting = true;
											// The loop waits for the evaluation to wind down after
											// Aborting is set, so the row is only shown as ABORTED
											// once the process has stopped.
											while (process.Evaluating)
											{
												Application.DoEvents();
												Thread.Sleep(50);
											}
											row["status"] = "ABORTED";
											EnableControls(true);
											running = false;
											startButton.Text = "START";
											startButton.Enabled = true;
											return;

										}

										// The per-job percentage is formatted with one decimal,
										// for example 42.0%.
										row["progress"] = (progress.ToString("0.0") + "%");
										// Pumping messages here keeps the grid repainting and lets
										// a STOP click reach Run while a job evaluates.
										Application.DoEvents();
									}

									bool hasFailed = false;
									// Any node reporting a run error makes the attempt count as
									// failed.
									foreach (Node node in process.Nodes)
									{
										if (node.RunError)
										{
											hasFailed = true;
										}
									}

									if (hasFailed == false)
									{
										break;
									}
									else
									{
										attempts++;
										// Between attempts the loop waits about half a second, 100
										// steps of 5 ms, while still pumping messages.
										for (int i = 0; i < 100; i++)
										{
											Thread.Sleep(5);

											Application.DoEvents();
										}
									}
								}
							}
							catch
							{

							}

							string status = "COMPLETE"; //assume all is fine

							int numNodes = 0;
							int numOkNodes = 0;
							// numOkNodes counts nodes that are not Ready. Any such node makes the
							// job PARTIAL, and if every node is not Ready the job is FAILED.
							foreach (Node node in process.Nodes)
							{
								numNodes++;
								if (node.Status != Node.NodeStatus.Ready)
								{
									numOkNodes++;
								}
							}

							// For example, with 10 nodes of which 3 are not Ready the job is
							// PARTIAL, all 10 gives FAILED and 0 gives COMPLETE.
							if (numOkNodes > 0)
							{
								status = "PARTIAL";
							}

							if (numOkNodes == numNodes && numOkNodes > 0)
							{
								status = "FAILED";
							}

							row["status"] = status;
							row["progress"] = ((process.GetCompletionStatus()).ToString("0.0") + "%");

							// The progress bar step is 1 and its maximum is the number of
							// generated jobs, so each finished job moves it by one.
							progressBar.PerformStep();

							// This gives the percentage of finished jobs. For example, 3 finished
							// out of a maximum of 12 gives 25.0%.
							double completion = (((int)progressBar.EditValue) / ((double)progressBar.Properties.Maximum) * 100);

							Document.Caption = "Batch [" + Connection.Name + " » " + MiceProcess.Name + "] " + completion.ToString("0.0") + "%";


							foreach (Node node in process.Nodes)
							{

								// Only Excel and CSV export nodes that finished without error at
								// 100 percent contribute to the consolidated data.
								if (node.GetType() == typeof(NodeExportExcel) && node.RunError == false && node.RunProgress == 100)
								{
									foreach (KeyValuePair<string, DataTable> pair in (node as NodeExportExcel).exportedData)
									{
										if (!consolidatedDataExcel.ContainsKey(pair.Key))
										{
											consolidatedDataExcel.Add(pair.Key, new DataTable());
										}

										// Tables from every finished job are merged under one key
										// per export name, and the files are rewritten after each
										// job, so the merged output grows as the batch runs.
										consolidatedDataExcel[pair.Key].Merge(pair.Value.Copy());
									}
								}

								if (node.GetType() == typeof(NodeExportCSV) && node.RunError == false && node.RunProgress == 100)
								{
									foreach (KeyValuePair<string, DataTable> pair in (node as NodeExportCSV).exportedData)
									{
										if (!consolidatedDataCSV.ContainsKey(pair.Key))
										{
											consolidatedDataCSV.Add(pair.Key, new DataTable());
										}

										consolidatedDataCSV[pair.Key].Merge(pair.Value.Copy());
									}
								}
								node.Invalidate(false);
							}
							//Save any consolidated data files found in excel format
							foreach (KeyValuePair<string, DataTable> pair in consolidatedDataExcel)
							{
								// Every consolidated table is written again after every job,
								// replacing the previous file.
								WriteExcel(path, pair.Key, pair.Value);
							}

							foreach (KeyValuePair<string, DataTable> pair in consolidatedDataCSV)
							{
								WriteCSV(path, pair.Key, pair.Value);
							}
						}
					}

					EnableControls(true);
					running = false;
					startButton.Text = "START";
					startButton.Enabled = true;
					return;
				}
			}
			// A second click while running lands here; the button stays disabled until the running
			// loop sees abort and re-enables it.
			abort = true;
			startButton.Enabled = false;
		}

		/// <summary>
		/// Node events from the cloned job processes are passed on to this control's subscribers.
		/// </summary>
		private void ProcessNodeEvent(Node sender, Nodes.NodeEventArgs e)
		{
			NodeEvent?.Invoke(sender, e);
		}


		private void EnableControls(bool enable)
		{
			// The start button is not part of this list; its state is handled by the callers.
			batchList.Enabled = enable;
			generateJobsButton.Enabled = enable;
			unselectAllButton.Enabled = enable;
			batchNameTextbox.Enabled = enable;
			pathEdit.Enabled = enable;
			selectPathButton.Enabled = enable;
			importValuesButton.Enabled = enable;
			separatorTextEdit.Enabled = enable;
			variableGridControl.Enabled = enable;
			varValuesGridControl.Enabled = enable;

			// Pumping messages here lets the enabled or disabled state be drawn before a long loop
			// starts.
			Application.DoEvents();
		}
		private void WriteExcel(string outPath, string filename, DataTable table)
		{
			// Any error while writing is swallowed, so a failed write leaves no file and shows no
			// message.
			try
			{
				if (!Directory.Exists(outPath))
				{
					Directory.CreateDirectory(outPath);
				}

				// The file is named after the export key, so two exports with the same key share
				// one consolidated file.
				string path = Path.Combine(outPath, filename + ".xlsx");

				if (File.Exists(path))
				{
					File.Delete(path);
				}

				//export csv table with data to excel sheet inside xlsx file
				OfficeOpenXml.ExcelPackage ex1 = new OfficeOpenXml.ExcelPackage(new FileInfo(path));
				OfficeOpenXml.ExcelWorksheet sheet1 = ex1.Workbook.Worksheets.Add("Consolidated Data");

				for (int i = 0; i < table.Columns.Count; i++)
				{
					// Excel rows and columns are 1-based: headers fill row 1 and table row 0 lands
					// in sheet row 2.
					sheet1.SetValue(1, i + 1, table.Columns[i].ColumnName);
					sheet1.Column(i + 1).AutoFit();
				}

				for (int i = 0; i < table.Rows.Count; i++)
				{
					for (int j = 0; j < table.Rows[i].ItemArray.Length; j++)
					{
						sheet1.SetValue(i + 2, j + 1, table.Rows[i].ItemArray[j]);
					}
				}
				for (int i = 0; i < table.Columns.Count; i++)
				{
					sheet1.Column(i + 1).AutoFit();
				}

				ex1.Save();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Builds one array per variable, keyed by process index and as long as the longest value
		/// list; shorter lists are padded with their last value.
		/// </summary>
		private Dictionary<int, object[]> GetIterationVariables()
		{
			// For example, variable A with 3 values and B with 1 value both get arrays of length
			// 3, and B's array repeats its single value.
			Dictionary<int, object[]> retVal = new Dictionary<int, object[]>();

			int longestList = 0;

			foreach (BatchVariable variable in Variables.Values)
			{
				if (variable.NumValues > longestList)
					longestList = variable.NumValues;
			}

			foreach (BatchVariable variable in Variables.Values)
			{
				retVal.Add(variable.ProcessIndex, new object[longestList]);
			}

			for (int r = 0; r < longestList; r++)
			{
				foreach (BatchVariable var in Variables.Values)
				{
					if (var.NumValues > r)
					{
						retVal[var.ProcessIndex][r] = var.Values.Rows[r]["Value"];
					}
					else//Reuse last value
					{
						retVal[var.ProcessIndex][r] = var.Values.Rows[var.Values.Rows.Count - 1]["Value"];
					}
				}
			}

			return retVal;
		}

		private void WriteCSV(string outPath, string filename, DataTable dt)
		{
			// Create a CSV file from the input data table
			try
			{
				if (!Directory.Exists(outPath))
				{
					Directory.CreateDirectory(outPath);
				}

				// Deleting first means each call writes the whole table again rather than
				// appending to it.
				string path = Path.Combine(outPath, filename + ".csv");

				if (File.Exists(path))
				{
					File.Delete(path);
				}

				// The file is always written with semicolons, whatever separator the import field
				// holds.
				string CSVseparator = ";";

				List<string> lines = new List<string>();

				string line = "";
				for (int c = 0; c < dt.Columns.Count; c++)
				{
					line += dt.Columns[c].ColumnName + CSVseparator; //save as semicolon's, somehow even change sep in Excel still reqire ;				
				}

				// TrimEnd removes every trailing semicolon, so empty values at the end of a row
				// leave no separator behind.
				line = line.TrimEnd(CSVseparator.ToCharArray());

				lines.Add(line);

				for (int i = 0; i < dt.Rows.Count; i++)
				{
					line = "";
					for (int j = 0; j < dt.Rows[i].ItemArray.Length; j++)
					{
						// Values are written with ToString and no quoting, so a DBNull value
						// becomes an empty field.
						line += dt.Rows[i].ItemArray[j].ToString() + CSVseparator;
					}

					line = line.TrimEnd(CSVseparator.ToCharArray());
					lines.Add(line);
				}

				// WriteAllLines uses the library's default encoding and the platform newline.
				File.WriteAllLines(path, lines.ToArray());
			}
			catch
			{
			}
		}

		/// <summary>
		///     Calculates how many jobs that will be created from the current settings
		/// </summary>
		private int CountJobs()
		{
			// Each checked series gives one job per iteration, or one job when there are no
			// variables; with no series the job count is just the number of iterations.
			int iters = 0;
			// For example, 2 checked second-level nodes with a longest variable of 3 values give 6
			// jobs; with no variables they give 2.
			int numIter = GetNumIterations();

			if (batchList.Nodes.Count > 0)
			{
				foreach (TreeListNode node in batchList.Nodes)
				{
					if (node.CheckState == CheckState.Checked || node.CheckState == CheckState.Indeterminate)
					{
						foreach (TreeListNode child in node.Nodes)
						{
							// Only second-level nodes are counted, under checked or partly checked
							// roots.
							if (child.CheckState == CheckState.Checked || child.CheckState == CheckState.Indeterminate)
							{
								if (numIter > 0)
								{
									iters += numIter;
								}
								else
									iters++;
							}
						}
					}
				}
			}
			else
			{
				// Without a tree every iteration of the variables becomes one job.
				iters = numIter;
			}
			return iters;
		}

		/// <summary>
		///     Creates the batch jobs
		/// </summary>
		private void generateJobsButton_Click(object sender, EventArgs e)
		{

			EnableControls(false);
			// This is the number of jobs, not of iterations; it also becomes the progress bar
			// maximum below.
			int numIter = CountJobs();

			//UX for large job numbers
			if (numIter > 299)
			{
				// Generation of 300 or more jobs asks for confirmation first.
				if (!Dialog.Ask("Generate Jobs?", "You are about to generate " + numIter + " jobs, are you sure?", "Yes", "No"))
				{
					EnableControls(true);
					return;
				}
			}

			// Generating again discards the previous jobs and consolidated data.
			Jobs = new Dictionary<int, BatchJob>();
			consolidatedDataExcel = new Dictionary<string, DataTable>();
			consolidatedDataCSV = new Dictionary<string, DataTable>();

			string path = pathEdit.Text.Trim();
			// Zero when there are no batch variables, which selects the one-job-per-series branch
			// below.
			int numIterations = GetNumIterations();

			if (path.Length == 0)
			{
				Dialog.Message("Error", "You need to select an output path for the batch.");
				EnableControls(true);
				return;
			}

			if (!Directory.Exists(path))
			{
				try
				{
					Directory.CreateDirectory(path);
				}
				catch
				{
					Dialog.Message("Error", "Could not create directory '" + path + "'.");
					EnableControls(true);
					return;
				}
			}

			string date = DateTime.Today.ToString("yyyyMMdd");
			string name = batchNameTextbox.Text.Trim();

			if (name.Trim().Length == 0)
			{
				// The name box mask allows only letters, digits, spaces, underscores and hyphens,
				// so an empty name is the only case that needs a generated name.
				name = Guid.NewGuid().ToString();
			}
			// The output folder is <path>\Mice Batch\<yyyyMMdd>\#<name>, so the same name can be
			// used again on a different day.
			string batchDataPath = Path.Combine(path, $@"Mice Batch\{date}\#{name}");

			//Check if a folder already exists with this batch name that day
			if (Directory.Exists(batchDataPath))
			{
				// The folder is tested before anything is written, so two batches never share a
				// folder.
				Dialog.Message("Error", "A batch with name '" + name + "' was already exist in this directory, please rename this batch.");
				EnableControls(true);
				return;
			}

			// This folder is stored in each job as BatchDataPath and receives the consolidated
			// files that Run writes.
			string batchDataBasePath = Path.Combine(batchDataPath, "#Batch Data");


			if (!Directory.Exists(batchDataBasePath))
			{
				try
				{
					Directory.CreateDirectory(batchDataBasePath);
				}
				catch
				{
					Dialog.Message("Error", "Could not create directory '" + batchDataBasePath + "'.");
					EnableControls(true);
					return;
				}
			}

			jobsGridControl.BeginUpdate();

			int jobId = 1;

			// Column names match the field names of the jobs grid columns and the keys Run reads.
			DataTable jobsDataTable = new DataTable();

			jobsDataTable.Columns.Add("id", typeof(int));
			jobsDataTable.Columns.Add("status", typeof(string));
			jobsDataTable.Columns.Add("progress", typeof(string));
			jobsDataTable.Columns.Add("name", typeof(string));
			jobsDataTable.Columns.Add("date", typeof(string));
			jobsDataTable.Columns.Add("iteration", typeof(int));

			// While jobs are generated the START button reads STOP; a click runs Run, which sets
			// abort and stops the loops below.
			running = true;
			startButton.Enabled = true;
			startButton.Text = "STOP";
			abort = false;

			progressBar.EditValue = 0;
			// Each created job performs one step, so the bar counts generated jobs here and
			// finished jobs later in Run.
			progressBar.Properties.Maximum = numIter;

			// If any checked root is invalid no jobs are made, and the grid ends up bound to an
			// empty table.
			if (CheckAllMiqaBatchStatus(batchList.Nodes) && path != null)
			{
				// The unmodified process is serialized once; each job starts from a fresh load of
				// this XML so series settings never leak between jobs.
				XmlDocument xml = MiceProcess.GenerateXML();

				if (batchList.Nodes.Count > 0)
				{
					foreach (TreeListNode rootNode in batchList.Nodes)
					{
						if (abort)
						{
							break;
						}

						if (rootNode.CheckState == CheckState.Checked || rootNode.CheckState == CheckState.Indeterminate)
						{
							foreach (TreeListNode childNode in rootNode.Nodes)
							{
								if (abort)
								{
									break;
								}

								if (childNode.CheckState == CheckState.Checked || childNode.CheckState == CheckState.Indeterminate)
								{
									// One process is loaded per checked second-level node; all its
									// checked leaves configure this same copy.
									MiceProcess process = MiceProcess.Load(xml);

									string setupError = "";

									foreach (TreeListNode idNode in childNode.Nodes)
									{
										if (abort)
										{
											break;
										}

										// Only fully checked leaves are applied; a partly checked
										// leaf cannot occur because leaves have no children.
										if (idNode.CheckState == CheckState.Checked)
										{
											string matchString = idNode.GetValue("matchstring").ToString();
											foreach (Node n in process.Nodes)
											{
												if (n.NodeType == Node.NodeTypes.Import && n.GetType() == typeof(NodeReadDicomDB))
												{
													Nodes.NodeReadDicomDB tempn = n as NodeReadDicomDB;
													if (!tempn.IgnoreBatch)
													{
														// Import nodes are matched to tree rows by
														// "MatchString:DateOffset", the same key format the
														// series tree stores in its "matchstring" column;
														// changing the format on either side breaks the
														// match.
														if (tempn.MatchString + ":" + tempn.DateOffset.ToString() == matchString)
														{
															//Save connections from original node
															Dictionary<string, List<NodeIO>> connectCurr = new Dictionary<string, List<NodeIO>>();
															// The output connections are saved before the series
															// IDs are reassigned because the Add calls below can
															// rebuild the node outputs; they are reconnected
															// afterwards by output name.
															foreach (KeyValuePair<string, NodeIO> pair in tempn.Outputs)
															{
																if (pair.Value.HasConnectedNodes())
																{
																	connectCurr.Add(pair.Key, new List<NodeIO>());

																	foreach (NodeIO nio in pair.Value.ConnectedNodes)
																	{
																		connectCurr[pair.Key].Add(nio);
																	}

																}
															}
															// The previously linked series lists are cleared so
															// that only series linked to the newly chosen series
															// are added below.
															tempn.StructSeriesIDs = "";
															tempn.RegSeriesIDs = "";
															tempn.DataSeriesIDs = "";
															//Limit selection for current series type
															tempn.SeriesID = int.Parse(idNode.GetValue("seriesId").ToString());
															tempn.MiceType = idNode.GetValue("miceType").ToString();
															tempn.Connection = Connection.Name;

															//Add LoadData nodes based on the common structures and register sets

															foreach (int structseries in Manager.GetLinkedSeries(tempn.SeriesID.ToString(), "RTSTRUCT"))
															{
																tempn.AddStruct(structseries);
															}

															foreach (int registerseries in Manager.GetLinkedSeries(tempn.SeriesID.ToString(), "REG"))
															{
																tempn.AddReg(registerseries);
															}

															foreach (int dataseries in Manager.GetLinkedSeries(tempn.SeriesID.ToString(), "DATA"))
															{
																tempn.AddData(dataseries);
															}
															//Reconnect to orginal node

															foreach (KeyValuePair<string, List<NodeIO>> pair in connectCurr)
															{
																if (tempn.Outputs.ContainsKey(pair.Key))
																{
																	foreach (NodeIO idx in pair.Value)
																	{
																		tempn.Outputs[pair.Key].ConnectTo(idx);
																	}
																}
																else
																	setupError = "MISSING FILES";
															}
														}
													}
												}
											}
										}
									}

									if (numIterations > 0)
									{
										// The series-specific setup is serialized once, so each
										// iteration starts from the same configured process and
										// only the batch variables differ between iterations.
										XmlDocument xmlIteration = process.GenerateXML();
										// Iterations are numbered from 1; SetVal turns iteration i
										// into value row i-1. For example, with 3 values,
										// iterations 1, 2 and 3 use rows 0, 1 and 2.
										for (int i = 1; i <= numIterations; i++)
										{
											if (abort)
											{
												break;
											}

											// Each iteration reloads the configured XML, so values
											// set for one iteration never carry into the next.
											process = MiceProcess.Load(xmlIteration);

											// With root name A, second-level name B and iteration
											// 2 the job folder is <batch folder>\A\B\I 2; question
											// marks become the letter a before the path is
											// cleaned.
											string jobPath = FileString.CleanPath(Path.Combine(batchDataPath, $@"{rootNode.GetValue("name")}\{childNode.GetValue("name")}\I {i}").Replace('?', 'a'));

											// The output path is set before the variables are
											// applied to the freshly loaded process.
											process.SetOutputPath(jobPath);

											foreach (BatchVariable v in Variables.Values)
											{
												v.SetVal(process, i);
											}
											// jobId starts at 1, so without the premium feature
											// this stops before the sixth job is created, and the
											// jobs built so far stay in the list.
											if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium) && jobId > 5)
											{
												Dialog.LicenseNotice("Generating more than 5 batch jobs is only available in MICE Toolkit Premium");

												// The jobs created so far are kept and bound to the
												// grid, so they can still be run.
												jobsGridControl.DataSource = jobsDataTable;
												EnableControls(true);
												startButton.Text = "START";
												running = false;
												startButton.Enabled = (Jobs.Count > 0);

												progressBar.EditValue = 0;
												// The maximum becomes the number of jobs actually
												// created so Run's percentage reaches 100.
												progressBar.Properties.Maximum = Jobs.Count;
												Document.Caption = "Batch [" + Connection.Name + " » " + MiceProcess.Name + "] 0.0%";
												jobsGridControl.EndUpdate();

												return;
											}
											process.Name = "Batch Job " + jobId.ToString();
											// The root node's name is stored as Patient and the
											// second-level name as Date.
											BatchJob job = new BatchJob(process, jobPath, batchDataBasePath, rootNode.GetValue("name").ToString(), childNode.GetValue("name").ToString(), setupError);

											XmlDocument jobxml = process.GenerateXML();

											if (!Directory.Exists(jobPath))
											{
												Directory.CreateDirectory(jobPath);
											}

											// Each job is saved as MICEjob<id>.ice inside its own
											// folder, for example MICEjob3.ice for job 3.
											jobxml.Save(Path.Combine(jobPath, "MICEjob" + jobId.ToString() + ".ice"));
											var row = jobsDataTable.NewRow();
											row["id"] = jobId;
											row["name"] = job.Patient;
											row["date"] = job.Date;
											// Status is IDLE unless the job carries a setup error
											// such as MISSING FILES.
											row["status"] = job.Status;
											row["progress"] = "0.0%";
											row["iteration"] = i;

											jobsDataTable.Rows.Add(row);

											Jobs.Add(jobId, job);
											jobId++;

											progressBar.PerformStep();

											// Pumping messages lets the grid update and lets a
											// STOP click set abort between jobs.
											Application.DoEvents();
										}
									}
									else
									{
										//Create Job folder name
										string jobPath = FileString.CleanPath(Path.Combine(batchDataPath, $@"{rootNode.GetValue("name")}\{childNode.GetValue("name")}").Replace('?', 'a'));
										process.SetOutputPath(jobPath);
										if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium) && jobId > 5)
										{
											Dialog.LicenseNotice("Generating more than 5 batch jobs is only available in MICE Toolkit Premium");

											jobsGridControl.DataSource = jobsDataTable;
											EnableControls(true);
											startButton.Enabled = (Jobs.Count > 0);

											progressBar.EditValue = 0;
											progressBar.Properties.Maximum = Jobs.Count;
											Document.Caption = "Batch [" + Connection.Name + " » " + MiceProcess.Name + "] 0.0%";
											startButton.Text = "START";
											running = false;
											jobsGridControl.EndUpdate();
											return;
										}

										process.Name = "Batch Job " + jobId.ToString();
										BatchJob job = new BatchJob(process, jobPath, batchDataBasePath, rootNode.GetValue("name").ToString(), childNode.GetValue("name").ToString(), setupError);

										XmlDocument jobxml = process.GenerateXML();

										if (!Directory.Exists(jobPath))
										{
											Directory.CreateDirectory(jobPath);
										}

										jobxml.Save(Path.Combine(jobPath, @"MICEjob" + jobId.ToString() + ".ice"));
										var row = jobsDataTable.NewRow();
										row["id"] = jobId;
										row["name"] = job.Patient;
										row["date"] = job.Date;
										row["status"] = job.Status;
										row["progress"] = "0.0%";
										// The single job is shown as iteration 1.
										row["iteration"] = 1;

										jobsDataTable.Rows.Add(row);

										Jobs.Add(jobId, job);
										jobId++;

										progressBar.PerformStep();

										Application.DoEvents();
									}
								}
							}
						}
					}
				}
				else //Auto batch
				{
					// With an empty tree each iteration becomes one job whose Patient and Date are
					// empty.
					for (int i = 1; i <= numIterations; i++)
					{
						if (abort)
						{
							break;
						}

						MiceProcess process = MiceProcess.Load(xml);

						// Folders are named I 1, I 2 and so on directly under the batch folder.
						string jobPath = FileString.CleanPath(Path.Combine(batchDataPath, $"I {i}").Replace('?', 'a'));

						process.SetOutputPath(jobPath);

						foreach (BatchVariable v in Variables.Values)
						{
							v.SetVal(process, i);
						}

						process.SetOutputPath(jobPath);

						if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium) && jobId > 5)
						{
							Dialog.LicenseNotice("Generating more than 5 batch jobs is only available in MICE Toolkit Premium.");

							jobsGridControl.DataSource = jobsDataTable;
							EnableControls(true);
							startButton.Enabled = (Jobs.Count > 0);

							progressBar.EditValue = 0;
							progressBar.Properties.Maximum = Jobs.Count;
							Document.Caption = "Batch [" + Connection.Name + " » " + MiceProcess.Name + "] 0.0%";
							startButton.Text = "START";
							running = false;
							jobsGridControl.EndUpdate();
							return;
						}

						process.Name = "Batch Job " + jobId.ToString();
						BatchJob job = new BatchJob(process, jobPath, batchDataBasePath, "", "", "");

						XmlDocument jobxml = process.GenerateXML();

						if (!Directory.Exists(jobPath))
						{
							Directory.CreateDirectory(jobPath);
						}

						jobxml.Save(Path.Combine(jobPath, "MICEjob" + jobId.ToString() + ".ice"));
						var row = jobsDataTable.NewRow();
						row["id"] = jobId;
						row["name"] = job.Patient;
						row["date"] = job.Date;
						row["status"] = job.Status;
						row["progress"] = "0.0%";
						row["iteration"] = i;

						jobsDataTable.Rows.Add(row);

						Jobs.Add(jobId, job);
						jobId++;

						progressBar.PerformStep();

						Application.DoEvents();
					}
				}
			}

			// The grid is bound only after all jobs exist, so rows added during generation are not
			// drawn one by one.
			jobsGridControl.DataSource = jobsDataTable;
			jobsGridControl.EndUpdate();

			startButton.Text = "START";
			running = false;
			EnableControls(true);
			startButton.Enabled = (Jobs.Count > 0);
			progressBar.EditValue = 0;
			// After an abort fewer jobs may exist than CountJobs predicted, so the maximum is
			// reset to the actual count.
			progressBar.Properties.Maximum = Jobs.Count;
			Document.Caption = "Batch [" + Connection.Name + " » " + MiceProcess.Name + "] 0.0%";
		}


		/// <summary>
		///     Count the length of the longest batch variable
		/// </summary>
		private int GetNumIterations()
		{
			// Returns 0 only when there are no variables, since each new variable starts with one
			// default value.
			int iter = 0;

			foreach (BatchVariable v in Variables.Values)
			{
				if (v.NumValues > iter)
					iter = v.NumValues;
			}

			return iter;
		}

		private void unselectAllButton_Click(object sender, EventArgs e)
		{
			batchList.BeginUpdate();

			// With the flag set, AfterCheckNode does not revalidate each node as it is unchecked.
			disableBatchStatus = true;
			foreach (TreeListNode node in batchList.GetAllCheckedNodes())
			{
				// Only nodes with children get the neutral image; leaves keep whatever image they
				// had.
				if (node.Nodes.Count > 0)
				{
					node.StateImageIndex = 2;
				}
			}

			batchList.UncheckAll();
			// Nothing is checked afterwards, so generation is blocked until the user checks series
			// again.
			generateJobsButton.Enabled = false;

			disableBatchStatus = false;


			batchList.EndUpdate();
		}

		private void gridView1_RowCellStyle(object sender, RowCellStyleEventArgs e)
		{
			switch (e.Column.FieldName)
			{
				// Statuses are matched by prefix, so ABORTING and ABORTED share a colour, and a
				// MISSING FILES setup error is coloured too.
				case "status":
					string status = (string)e.CellValue;

					// Rows without a status keep the grid's default colours.
					if (status == null)
						return;

					if (status.StartsWith("ID"))
					{
						e.Appearance.ForeColor = colorIdle;
					}
					else if (status.StartsWith("RUN"))
					{
						e.Appearance.ForeColor = colorRun;
					}
					else if (status.StartsWith("PAR"))
					{
						e.Appearance.ForeColor = colorPartial;
					}
					else if (status.StartsWith("COMP"))
					{
						e.Appearance.ForeColor = colorComplete;
					}
					else if (status.StartsWith("FAI"))
					{
						e.Appearance.ForeColor = colorFail;
					}
					else if (status.StartsWith("ABO"))
					{
						e.Appearance.ForeColor = colorFail;
					}
					else if (status.StartsWith("MISS"))
					{
						e.Appearance.ForeColor = colorFail;
					}
					break;
			}
		}

		private void openJobFolderButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			int[] selectedRows = gridView.GetSelectedRows();
			foreach (int curRow in selectedRows)
			{
				DataRowView rowView = gridView.GetRow(curRow) as DataRowView;
				// Opens the output folder of every selected job, one shell call per row.
				Process.Start(Utility.IO.Folders.Shell(Jobs[(int)rowView.Row["id"]].Path));
			}
		}

		private void openJobProcessButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			int[] selectedRows = gridView.GetSelectedRows();
			List<MiceProcess> processList = new List<MiceProcess>();
			foreach (int curRow in selectedRows)
			{
				DataRowView rowView = gridView.GetRow(curRow) as DataRowView;
				// Clones are handed out, as in Run, so opening a job does not give away the stored
				// job process.
				processList.Add((MiceProcess)Jobs[(int)rowView.Row["id"]].Process.Clone());
			}
			OpenProcessEvt?.Invoke(this, processList);
		}

		private void jobsGridControl_MouseUp(object sender, MouseEventArgs e)
		{
			// The menu only opens when a job row is selected, since its items act on the
			// selection.
			if (e.Button == MouseButtons.Right && gridView.SelectedRowsCount > 0)
				jobsPopupMenu.ShowPopup(jobsGridControl.PointToScreen(e.Location));
		}

		private void startButton_Click(object sender, EventArgs e)
		{
			Run();
		}

		private void barButtonItem1_ItemClick(object sender, ItemClickEventArgs e)
		{
			ViewDicomInfo();
		}

		private void batchList_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				batchPopupMenu.ShowPopup(batchList.PointToScreen(e.Location));
		}

		private void openConsolidatedDataFolderButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			int[] selectedRows = gridView.GetSelectedRows();
			if (selectedRows.Length > 0)
			{
				// Only the first selected row is used, because all jobs of one generation share
				// the same batch data folder.
				if (gridView.GetRow(selectedRows[0]) is DataRowView rowView)
				{
					Process.Start(Utility.IO.Folders.Shell(Jobs[(int)rowView.Row["id"]].BatchDataPath));
				}
			}
		}

		private void selectPathButton_Click(object sender, EventArgs e)
		{
			if (Dialog.SelectFolder(out string val))
			{
				pathEdit.Text = val;
			}
		}

		private void gridView1_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
		{
			int[] selectedRows = gridView1.GetSelectedRows();
			// The values table shown is the variable's own table, so rows added or deleted in the
			// values grid change the variable directly.
			if (selectedRows.Length == 1 && gridView1.GetRow(selectedRows[0]) is BatchVariable)
			{
				varValuesGridControl.DataSource = ((BatchVariable)gridView1.GetRow(selectedRows[0])).Values;
			}
			else
			{
				varValuesGridControl.DataSource = null;
			}

		}

		private void gridView2_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
		{
			// Refreshing the variables grid keeps its value-count column in step with edits in the
			// values grid.
			variableGridControl.RefreshDataSource();
		}

		private void gridView2_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
		{
			variableGridControl.RefreshDataSource();
		}

		private void gridView2_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
		{
			if (e.Column.FieldName != "iteration")
				return;

			// int.MinValue is the index of the new-item row, so that row is labelled "New Value"
			// instead of an iteration number.
			if (e.ListSourceRowIndex != int.MinValue)
			{
				// Row index 0 is shown as iteration 1, matching SetVal, which turns iteration 1
				// into value row 0.
				e.DisplayText = (e.ListSourceRowIndex + 1).ToString();
			}
			else
				e.DisplayText = "New Value";
		}

		private void importValuesButton_Click(object sender, EventArgs e)
		{
			// Controls stay disabled until the import ends, whether it succeeds, fails or is
			// cancelled.
			EnableControls(false);

			varValuesGridControl.BeginUpdate();

			XtraOpenFileDialog openFileDialog = new XtraOpenFileDialog();
			openFileDialog.Filter = "CSV (.csv)|*.csv|SKV (.skv)|*.skv|DSV (.dsv)|*.dsv|All Files (*.*)|*.*";
			openFileDialog.FilterIndex = 1;

			// The file filter defaults to the second entry when the delimiter is a semicolon.
			if (((string)separatorTextEdit.EditValue).Trim() == ";")
			{
				openFileDialog.FilterIndex = 2;
			}

			openFileDialog.Multiselect = false;

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{

					string[] all;

					// FileShare.ReadWrite lets the file be read while another program still has it
					// open for writing.
					using (FileStream fs = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (StreamReader reader = new StreamReader(fs))
					{
						List<string> lines = new List<string>();

						string line = "";
						while (!reader.EndOfStream)
						{
							line = reader.ReadLine();

							// Blank lines are dropped, so the first non-blank line is taken as the
							// header.
							if (line.Trim().Length > 0)
								lines.Add(line);
						}
						all = lines.ToArray();
					}
					// Each character of the delimiter field is treated as a separate split
					// character.
					char[] delimitor = ((string)separatorTextEdit.EditValue).ToCharArray();

					// An empty file leaves all with no entries, and the exception this raises is
					// shown by the catch below.
					string[] varNames = all[0].Split(delimitor);

					Dictionary<int, BatchVariable> csvIndex = new Dictionary<int, BatchVariable>();

					for (int i = 0; i < varNames.Length; i++)
					{
						string cN = varNames[i].Trim();

						foreach (BatchVariable v in Variables.Values)
						{
							// Header names must match variable names exactly, including case; a
							// matched variable's old values are cleared before the new ones are
							// read.
							if (v.Name == cN)
							{
								// Keys are column positions, so a name repeated in two header
								// columns feeds the same variable from both columns.
								csvIndex.Add(i, v);
								// Clearing also removes the default value, so a matched variable
								// holds only the imported values.
								v.ClearValues();
							}
						}
					}

					// If no header matches a variable name, nothing is changed.
					if (csvIndex.Count > 0)
					{
						for (int i = 1; i < all.Length; i++)
						{
							string[] split = all[i].Split(delimitor);

							foreach (KeyValuePair<int, BatchVariable> pair in csvIndex)
							{
								BatchVariable cV = pair.Value;
								// A row with too few fields adds no value for that column, so
								// variables can end up with different lengths.
								if (split.Length > pair.Key)
								{
									switch (cV.VarType)
									{
										case "Number":
											double num;
											// Numbers are parsed with invariant culture first and
											// then with the installed culture; a value that fails
											// both is skipped and does not add a row.
											if (double.TryParse(split[pair.Key].Trim(), NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out num))
											{
												cV.AddValue(num);
											}
											else if (double.TryParse(split[pair.Key].Trim(), NumberStyles.Any, CultureInfo.InstalledUICulture, out num))
											{
												cV.AddValue(num);
											}

											break;
										case "Text":
											// Text values are stored as they stand, without
											// trimming.
											cV.AddValue(split[pair.Key]);
											break;
										case "Bit":
											bool val;
											// Bit values accept true/false, 1/0 and t/f; any other
											// value is skipped.
											if (bool.TryParse(split[pair.Key].Trim(), out val))
											{
												cV.AddValue(val);
											}
											else if (split[pair.Key].Trim().ToLower() == "1")
											{
												cV.AddValue(true);
											}
											else if (split[pair.Key].Trim().ToLower() == "0")
											{
												cV.AddValue(false);
											}
											else if (split[pair.Key].Trim().ToLower() == "t")
											{
												cV.AddValue(true);
											}
											else if (split[pair.Key].Trim().ToLower() == "f")
											{
												cV.AddValue(false);
											}
											break;
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception during reading is shown as a message; values already added
					// before it stay in place.
					Dialog.Message("Error", ex.Message);
				}
			}

			varValuesGridControl.EndUpdate();
			EnableControls(true);
		}

		#region Component Designer generated code

		/// <summary>
		/// Owns the popup menus and the bar manager, which Dispose releases with it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraBars.PopupMenu jobsPopupMenu;
		private DevExpress.XtraBars.BarButtonItem openJobFolderButton;
		private DevExpress.XtraBars.BarButtonItem openJobProcessButton;
		private DevExpress.XtraBars.BarManager barManager;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		private DevExpress.XtraEditors.ProgressBarControl progressBar;
		private DevExpress.XtraEditors.SimpleButton startButton;
		private DevExpress.XtraGrid.GridControl jobsGridControl;
		private DevExpress.XtraGrid.Views.Grid.GridView gridView;
		private DevExpress.XtraGrid.Columns.GridColumn idColumn;
		private DevExpress.XtraGrid.Columns.GridColumn statusColumn;
		private DevExpress.XtraGrid.Columns.GridColumn progressColumn;
		private DevExpress.XtraGrid.Columns.GridColumn nameColumn;
		private DevExpress.XtraGrid.Columns.GridColumn dateColumn;
		private DevExpress.XtraEditors.TextEdit pathEdit;
		private DevExpress.XtraEditors.SimpleButton selectPathButton;
		private DevExpress.XtraEditors.LabelControl labelControl2;
		private DevExpress.XtraEditors.SimpleButton unselectAllButton;
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.TextEdit batchNameTextbox;
		private DevExpress.XtraEditors.SimpleButton generateJobsButton;
		private DevExpress.XtraTreeList.TreeList batchList;
		private DevExpress.XtraTreeList.Columns.TreeListColumn name;
		private DevExpress.XtraTreeList.Columns.TreeListColumn columnID;
		private DevExpress.XtraTreeList.Columns.TreeListColumn foreference;
		private DevExpress.XtraTreeList.Columns.TreeListColumn matchStringColumn;
		private DevExpress.XtraBars.BarButtonItem barButtonItem1;
		private DevExpress.XtraBars.PopupMenu batchPopupMenu;
		private DevExpress.XtraBars.BarButtonItem openConsolidatedDataFolderButton;
		private DevExpress.XtraTreeList.Columns.TreeListColumn modalityColumn;
		private DevExpress.XtraEditors.LabelControl labelControl5;
		private DevExpress.XtraGrid.GridControl variableGridControl;
		private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn1;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn2;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn3;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn5;
		private DevExpress.XtraEditors.LabelControl labelControl4;
		private DevExpress.XtraEditors.LabelControl labelControl3;
		private DevExpress.XtraEditors.LabelControl labelControl6;
		private DevExpress.XtraGrid.GridControl varValuesGridControl;
		private DevExpress.XtraGrid.Views.Grid.GridView gridView2;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn6;
		private DevExpress.XtraEditors.LabelControl labelControl7;
		private DevExpress.XtraEditors.SimpleButton importValuesButton;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn4;
		private DevExpress.XtraGrid.Columns.GridColumn iterationColumn;
		private DevExpress.XtraEditors.LabelControl labelControl8;
		private DevExpress.XtraEditors.TextEdit separatorTextEdit;
		private DevExpress.XtraTreeList.Columns.TreeListColumn micetypeColumn;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				// Only components created with this container are disposed here; child controls
				// are disposed by the base class.
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and wires the designer controls: the tree reports check changes through
		/// miqaBatchList_AfterCheckNode, the start, generate and import buttons start disabled, the
		/// batch name box is masked to letters, digits, spaces, underscores and hyphens of up to 64
		/// characters, and the values grid allows adding and deleting rows; the delimiter set here
		/// is replaced by the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.jobsPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
			this.openJobProcessButton = new DevExpress.XtraBars.BarButtonItem();
			this.openJobFolderButton = new DevExpress.XtraBars.BarButtonItem();
			this.openConsolidatedDataFolderButton = new DevExpress.XtraBars.BarButtonItem();
			this.barManager = new DevExpress.XtraBars.BarManager(this.components);
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
			this.name = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.columnID = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.foreference = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.batchList = new DevExpress.XtraTreeList.TreeList();
			this.matchStringColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.modalityColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.micetypeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.generateJobsButton = new DevExpress.XtraEditors.SimpleButton();
			this.batchNameTextbox = new DevExpress.XtraEditors.TextEdit();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.unselectAllButton = new DevExpress.XtraEditors.SimpleButton();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			this.selectPathButton = new DevExpress.XtraEditors.SimpleButton();
			this.pathEdit = new DevExpress.XtraEditors.TextEdit();
			this.gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.idColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.statusColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.progressColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.nameColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.dateColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.iterationColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.jobsGridControl = new DevExpress.XtraGrid.GridControl();
			this.startButton = new DevExpress.XtraEditors.SimpleButton();
			this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
			this.batchPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
			this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
			this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
			this.variableGridControl = new DevExpress.XtraGrid.GridControl();
			this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.gridColumn1 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn3 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn5 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
			this.varValuesGridControl = new DevExpress.XtraGrid.GridControl();
			this.gridView2 = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.gridColumn4 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn6 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
			this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
			this.importValuesButton = new DevExpress.XtraEditors.SimpleButton();
			this.separatorTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.jobsPopupMenu)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.batchList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.batchNameTextbox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pathEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.jobsGridControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.batchPopupMenu)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.variableGridControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.varValuesGridControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.separatorTextEdit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// jobsPopupMenu
			// 
			this.jobsPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.openJobProcessButton),
			new DevExpress.XtraBars.LinkPersistInfo(this.openJobFolderButton),
			new DevExpress.XtraBars.LinkPersistInfo(this.openConsolidatedDataFolderButton)});
			this.jobsPopupMenu.Manager = this.barManager;
			this.jobsPopupMenu.Name = "jobsPopupMenu";
			// 
			// openJobProcessButton
			// 
			this.openJobProcessButton.Caption = "Open Process";
			this.openJobProcessButton.Id = 1;
			this.openJobProcessButton.Name = "openJobProcessButton";
			this.openJobProcessButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openJobProcessButton_ItemClick);
			// 
			// openJobFolderButton
			// 
			this.openJobFolderButton.Caption = "Open Job Folder";
			this.openJobFolderButton.Id = 0;
			this.openJobFolderButton.Name = "openJobFolderButton";
			this.openJobFolderButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openJobFolderButton_ItemClick);
			// 
			// openConsolidatedDataFolderButton
			// 
			this.openConsolidatedDataFolderButton.Caption = "Open Consolidated Data Folder";
			this.openConsolidatedDataFolderButton.Id = 3;
			this.openConsolidatedDataFolderButton.Name = "openConsolidatedDataFolderButton";
			this.openConsolidatedDataFolderButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openConsolidatedDataFolderButton_ItemClick);
			// 
			// barManager
			// 
			this.barManager.DockControls.Add(this.barDockControlTop);
			this.barManager.DockControls.Add(this.barDockControlBottom);
			this.barManager.DockControls.Add(this.barDockControlLeft);
			this.barManager.DockControls.Add(this.barDockControlRight);
			this.barManager.Form = this;
			this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
			this.openJobFolderButton,
			this.openJobProcessButton,
			this.barButtonItem1,
			this.openConsolidatedDataFolderButton});
			this.barManager.MaxItemId = 4;
			// 
			// barDockControlTop
			// 
			this.barDockControlTop.CausesValidation = false;
			this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
			this.barDockControlTop.Manager = this.barManager;
			this.barDockControlTop.Size = new System.Drawing.Size(1036, 0);
			// 
			// barDockControlBottom
			// 
			this.barDockControlBottom.CausesValidation = false;
			this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.barDockControlBottom.Location = new System.Drawing.Point(0, 652);
			this.barDockControlBottom.Manager = this.barManager;
			this.barDockControlBottom.Size = new System.Drawing.Size(1036, 0);
			// 
			// barDockControlLeft
			// 
			this.barDockControlLeft.CausesValidation = false;
			this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.barDockControlLeft.Location = new System.Drawing.Point(0, 0);
			this.barDockControlLeft.Manager = this.barManager;
			this.barDockControlLeft.Size = new System.Drawing.Size(0, 652);
			// 
			// barDockControlRight
			// 
			this.barDockControlRight.CausesValidation = false;
			this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.barDockControlRight.Location = new System.Drawing.Point(1036, 0);
			this.barDockControlRight.Manager = this.barManager;
			this.barDockControlRight.Size = new System.Drawing.Size(0, 652);
			// 
			// barButtonItem1
			// 
			this.barButtonItem1.Caption = "View DICOM Tags";
			this.barButtonItem1.Id = 2;
			this.barButtonItem1.Name = "barButtonItem1";
			this.barButtonItem1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem1_ItemClick);
			// 
			// name
			// 
			this.name.Caption = "NameColumn";
			this.name.FieldName = "name";
			this.name.MinWidth = 34;
			this.name.Name = "name";
			this.name.Visible = true;
			this.name.VisibleIndex = 0;
			// 
			// columnID
			// 
			this.columnID.Caption = "id";
			this.columnID.FieldName = "seriesId";
			this.columnID.Name = "columnID";
			// 
			// foreference
			// 
			this.foreference.Caption = "Frame Of reference";
			this.foreference.FieldName = "foreference";
			this.foreference.Name = "foreference";
			// 
			// batchList
			// 
			this.batchList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left)));
			this.batchList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
			this.name,
			this.columnID,
			this.foreference,
			this.matchStringColumn,
			this.modalityColumn,
			this.micetypeColumn});
			this.batchList.Location = new System.Drawing.Point(3, 104);
			this.batchList.Name = "batchList";
			this.batchList.OptionsBehavior.AllowRecursiveNodeChecking = true;
			this.batchList.OptionsBehavior.Editable = false;
			this.batchList.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.batchList.OptionsView.CheckBoxStyle = DevExpress.XtraTreeList.DefaultNodeCheckBoxStyle.Check;
			this.batchList.OptionsView.FocusRectStyle = DevExpress.XtraTreeList.DrawFocusRectStyle.None;
			this.batchList.OptionsView.ShowColumns = false;
			this.batchList.OptionsView.ShowHorzLines = false;
			this.batchList.OptionsView.ShowIndicator = false;
			this.batchList.OptionsView.ShowVertLines = false;
			this.batchList.Size = new System.Drawing.Size(318, 487);
			this.batchList.TabIndex = 2;
			this.batchList.AfterCheckNode += new DevExpress.XtraTreeList.NodeEventHandler(this.miqaBatchList_AfterCheckNode);
			this.batchList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.batchList_MouseUp);
			// 
			// matchStringColumn
			// 
			this.matchStringColumn.Caption = "matchstring";
			this.matchStringColumn.FieldName = "matchstring";
			this.matchStringColumn.Name = "matchStringColumn";
			// 
			// modalityColumn
			// 
			this.modalityColumn.Caption = "modality";
			this.modalityColumn.FieldName = "modality";
			this.modalityColumn.Name = "modalityColumn";
			// 
			// micetypeColumn
			// 
			this.micetypeColumn.Caption = "type";
			this.micetypeColumn.FieldName = "miceType";
			this.micetypeColumn.Name = "micetypeColumn";
			// 
			// generateJobsButton
			// 
			this.generateJobsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.generateJobsButton.Enabled = false;
			this.generateJobsButton.Location = new System.Drawing.Point(3, 626);
			this.generateJobsButton.Name = "generateJobsButton";
			this.generateJobsButton.Size = new System.Drawing.Size(676, 23);
			this.generateJobsButton.TabIndex = 12;
			this.generateJobsButton.Text = "Generate Jobs";
			this.generateJobsButton.Click += new System.EventHandler(this.generateJobsButton_Click);
			// 
			// batchNameTextbox
			// 
			this.batchNameTextbox.Location = new System.Drawing.Point(50, 29);
			this.batchNameTextbox.Name = "batchNameTextbox";
			this.batchNameTextbox.Properties.AllowMouseWheel = false;
			this.batchNameTextbox.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
			this.batchNameTextbox.Properties.Mask.EditMask = "[a-zA-Z0-9 _-]{0,64}";
			this.batchNameTextbox.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
			this.batchNameTextbox.Properties.Mask.UseMaskAsDisplayFormat = true;
			this.batchNameTextbox.Properties.MaxLength = 64;
			this.batchNameTextbox.Size = new System.Drawing.Size(271, 20);
			this.batchNameTextbox.TabIndex = 14;
			// 
			// labelControl1
			// 
			this.labelControl1.Location = new System.Drawing.Point(13, 29);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(32, 13);
			this.labelControl1.TabIndex = 15;
			this.labelControl1.Text = "Name:";
			// 
			// unselectAllButton
			// 
			this.unselectAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.unselectAllButton.Location = new System.Drawing.Point(3, 597);
			this.unselectAllButton.Name = "unselectAllButton";
			this.unselectAllButton.Size = new System.Drawing.Size(318, 23);
			this.unselectAllButton.TabIndex = 16;
			this.unselectAllButton.Text = "Unselect All";
			this.unselectAllButton.Click += new System.EventHandler(this.unselectAllButton_Click);
			// 
			// labelControl2
			// 
			this.labelControl2.Location = new System.Drawing.Point(18, 57);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(26, 13);
			this.labelControl2.TabIndex = 18;
			this.labelControl2.Text = "Path:";
			// 
			// selectPathButton
			// 
			this.selectPathButton.Location = new System.Drawing.Point(300, 54);
			this.selectPathButton.Name = "selectPathButton";
			this.selectPathButton.Size = new System.Drawing.Size(21, 20);
			this.selectPathButton.TabIndex = 19;
			this.selectPathButton.Text = "...";
			this.selectPathButton.Click += new System.EventHandler(this.selectPathButton_Click);
			// 
			// pathEdit
			// 
			this.pathEdit.EditValue = "C:\\Mice Export";
			this.pathEdit.Location = new System.Drawing.Point(50, 54);
			this.pathEdit.Name = "pathEdit";
			this.pathEdit.Size = new System.Drawing.Size(244, 20);
			this.pathEdit.TabIndex = 20;
			// 
			// gridView
			// 
			this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
			this.idColumn,
			this.statusColumn,
			this.progressColumn,
			this.nameColumn,
			this.dateColumn,
			this.iterationColumn});
			this.gridView.GridControl = this.jobsGridControl;
			this.gridView.Name = "gridView";
			this.gridView.OptionsBehavior.Editable = false;
			this.gridView.OptionsMenu.EnableColumnMenu = false;
			this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gridView.OptionsSelection.MultiSelect = true;
			this.gridView.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.gridView1_RowCellStyle);
			// 
			// idColumn
			// 
			this.idColumn.AppearanceCell.Options.UseTextOptions = true;
			this.idColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.idColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.idColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.idColumn.Caption = "ID";
			this.idColumn.FieldName = "id";
			this.idColumn.MaxWidth = 50;
			this.idColumn.MinWidth = 30;
			this.idColumn.Name = "idColumn";
			this.idColumn.Visible = true;
			this.idColumn.VisibleIndex = 0;
			this.idColumn.Width = 30;
			// 
			// statusColumn
			// 
			this.statusColumn.AppearanceCell.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.statusColumn.AppearanceCell.Options.UseFont = true;
			this.statusColumn.AppearanceCell.Options.UseTextOptions = true;
			this.statusColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.statusColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.statusColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.statusColumn.Caption = "Status";
			this.statusColumn.FieldName = "status";
			this.statusColumn.MaxWidth = 80;
			this.statusColumn.MinWidth = 80;
			this.statusColumn.Name = "statusColumn";
			this.statusColumn.OptionsColumn.AllowEdit = false;
			this.statusColumn.Visible = true;
			this.statusColumn.VisibleIndex = 1;
			this.statusColumn.Width = 80;
			// 
			// progressColumn
			// 
			this.progressColumn.AppearanceCell.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.progressColumn.AppearanceCell.Options.UseFont = true;
			this.progressColumn.AppearanceCell.Options.UseTextOptions = true;
			this.progressColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.progressColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.progressColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.progressColumn.Caption = "Progress";
			this.progressColumn.FieldName = "progress";
			this.progressColumn.MaxWidth = 60;
			this.progressColumn.MinWidth = 60;
			this.progressColumn.Name = "progressColumn";
			this.progressColumn.Visible = true;
			this.progressColumn.VisibleIndex = 2;
			this.progressColumn.Width = 60;
			// 
			// nameColumn
			// 
			this.nameColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.nameColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.nameColumn.Caption = "Name";
			this.nameColumn.FieldName = "name";
			this.nameColumn.Name = "nameColumn";
			this.nameColumn.Visible = true;
			this.nameColumn.VisibleIndex = 5;
			this.nameColumn.Width = 88;
			// 
			// dateColumn
			// 
			this.dateColumn.AppearanceCell.Options.UseTextOptions = true;
			this.dateColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.dateColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.dateColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.dateColumn.Caption = "Date";
			this.dateColumn.FieldName = "date";
			this.dateColumn.MaxWidth = 70;
			this.dateColumn.MinWidth = 70;
			this.dateColumn.Name = "dateColumn";
			this.dateColumn.Visible = true;
			this.dateColumn.VisibleIndex = 3;
			this.dateColumn.Width = 70;
			// 
			// iterationColumn
			// 
			this.iterationColumn.AppearanceCell.Options.UseTextOptions = true;
			this.iterationColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.iterationColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.iterationColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.iterationColumn.Caption = "Iteration";
			this.iterationColumn.FieldName = "iteration";
			this.iterationColumn.MaxWidth = 70;
			this.iterationColumn.MinWidth = 70;
			this.iterationColumn.Name = "iterationColumn";
			this.iterationColumn.Visible = true;
			this.iterationColumn.VisibleIndex = 4;
			this.iterationColumn.Width = 70;
			// 
			// jobsGridControl
			// 
			this.jobsGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.jobsGridControl.Location = new System.Drawing.Point(685, 29);
			this.jobsGridControl.MainView = this.gridView;
			this.jobsGridControl.Name = "jobsGridControl";
			this.jobsGridControl.Size = new System.Drawing.Size(348, 562);
			this.jobsGridControl.TabIndex = 21;
			this.jobsGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
			this.gridView});
			this.jobsGridControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.jobsGridControl_MouseUp);
			// 
			// startButton
			// 
			this.startButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.startButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.startButton.Appearance.Options.UseFont = true;
			this.startButton.Enabled = false;
			this.startButton.Location = new System.Drawing.Point(685, 626);
			this.startButton.Name = "startButton";
			this.startButton.Size = new System.Drawing.Size(348, 23);
			this.startButton.TabIndex = 22;
			this.startButton.Text = "START";
			this.startButton.Click += new System.EventHandler(this.startButton_Click);
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(685, 597);
			this.progressBar.Name = "progressBar";
			this.progressBar.Properties.PercentView = false;
			this.progressBar.Properties.ShowTitle = true;
			this.progressBar.Properties.Step = 1;
			this.progressBar.Size = new System.Drawing.Size(348, 23);
			this.progressBar.TabIndex = 23;
			// 
			// batchPopupMenu
			// 
			this.batchPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem1)});
			this.batchPopupMenu.Manager = this.barManager;
			this.batchPopupMenu.Name = "batchPopupMenu";
			// 
			// labelControl3
			// 
			this.labelControl3.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelControl3.Appearance.Options.UseFont = true;
			this.labelControl3.Location = new System.Drawing.Point(8, 83);
			this.labelControl3.Name = "labelControl3";
			this.labelControl3.Size = new System.Drawing.Size(31, 15);
			this.labelControl3.TabIndex = 28;
			this.labelControl3.Text = "Series";
			// 
			// labelControl4
			// 
			this.labelControl4.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelControl4.Appearance.Options.UseFont = true;
			this.labelControl4.Location = new System.Drawing.Point(730, 8);
			this.labelControl4.Name = "labelControl4";
			this.labelControl4.Size = new System.Drawing.Size(24, 15);
			this.labelControl4.TabIndex = 29;
			this.labelControl4.Text = "Jobs";
			// 
			// variableGridControl
			// 
			this.variableGridControl.Location = new System.Drawing.Point(327, 29);
			this.variableGridControl.MainView = this.gridView1;
			this.variableGridControl.Name = "variableGridControl";
			this.variableGridControl.Size = new System.Drawing.Size(352, 209);
			this.variableGridControl.TabIndex = 30;
			this.variableGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
			this.gridView1});
			// 
			// gridView1
			// 
			this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
			this.gridColumn1,
			this.gridColumn2,
			this.gridColumn3,
			this.gridColumn5});
			this.gridView1.GridControl = this.variableGridControl;
			this.gridView1.Name = "gridView1";
			this.gridView1.OptionsMenu.EnableColumnMenu = false;
			this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gridView1.OptionsView.ShowGroupPanel = false;
			this.gridView1.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridView1_FocusedRowChanged);
			// 
			// gridColumn1
			// 
			this.gridColumn1.AppearanceCell.Options.UseTextOptions = true;
			this.gridColumn1.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn1.AppearanceHeader.Options.UseTextOptions = true;
			this.gridColumn1.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn1.Caption = "Name";
			this.gridColumn1.FieldName = "Name";
			this.gridColumn1.Name = "gridColumn1";
			this.gridColumn1.OptionsColumn.AllowEdit = false;
			this.gridColumn1.Visible = true;
			this.gridColumn1.VisibleIndex = 0;
			this.gridColumn1.Width = 50;
			// 
			// gridColumn2
			// 
			this.gridColumn2.AppearanceCell.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.gridColumn2.AppearanceCell.Options.UseFont = true;
			this.gridColumn2.AppearanceCell.Options.UseTextOptions = true;
			this.gridColumn2.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn2.AppearanceHeader.Options.UseTextOptions = true;
			this.gridColumn2.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn2.Caption = "Type";
			this.gridColumn2.FieldName = "VarType";
			this.gridColumn2.MaxWidth = 80;
			this.gridColumn2.MinWidth = 80;
			this.gridColumn2.Name = "gridColumn2";
			this.gridColumn2.OptionsColumn.AllowEdit = false;
			this.gridColumn2.Visible = true;
			this.gridColumn2.VisibleIndex = 1;
			this.gridColumn2.Width = 80;
			// 
			// gridColumn3
			// 
			this.gridColumn3.AppearanceCell.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.gridColumn3.AppearanceCell.Options.UseFont = true;
			this.gridColumn3.AppearanceCell.Options.UseTextOptions = true;
			this.gridColumn3.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn3.AppearanceHeader.Options.UseTextOptions = true;
			this.gridColumn3.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn3.Caption = "Values";
			this.gridColumn3.FieldName = "NumValues";
			this.gridColumn3.MaxWidth = 60;
			this.gridColumn3.MinWidth = 60;
			this.gridColumn3.Name = "gridColumn3";
			this.gridColumn3.OptionsColumn.AllowEdit = false;
			this.gridColumn3.Visible = true;
			this.gridColumn3.VisibleIndex = 2;
			this.gridColumn3.Width = 60;
			// 
			// gridColumn5
			// 
			this.gridColumn5.AppearanceCell.Options.UseTextOptions = true;
			this.gridColumn5.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn5.AppearanceHeader.Options.UseTextOptions = true;
			this.gridColumn5.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn5.Caption = "Permutate";
			this.gridColumn5.FieldName = "Permutate";
			this.gridColumn5.MaxWidth = 70;
			this.gridColumn5.Name = "gridColumn5";
			this.gridColumn5.UnboundType = DevExpress.Data.UnboundColumnType.Boolean;
			this.gridColumn5.Width = 70;
			// 
			// labelControl5
			// 
			this.labelControl5.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelControl5.Appearance.Options.UseFont = true;
			this.labelControl5.Location = new System.Drawing.Point(327, 8);
			this.labelControl5.Name = "labelControl5";
			this.labelControl5.Size = new System.Drawing.Size(48, 15);
			this.labelControl5.TabIndex = 31;
			this.labelControl5.Text = "Variables";
			// 
			// varValuesGridControl
			// 
			this.varValuesGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left)));
			this.varValuesGridControl.Location = new System.Drawing.Point(327, 294);
			this.varValuesGridControl.MainView = this.gridView2;
			this.varValuesGridControl.Name = "varValuesGridControl";
			this.varValuesGridControl.Size = new System.Drawing.Size(352, 297);
			this.varValuesGridControl.TabIndex = 32;
			this.varValuesGridControl.UseEmbeddedNavigator = true;
			this.varValuesGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
			this.gridView2});
			// 
			// gridView2
			// 
			this.gridView2.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
			this.gridColumn4,
			this.gridColumn6});
			this.gridView2.GridControl = this.varValuesGridControl;
			this.gridView2.Name = "gridView2";
			this.gridView2.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
			this.gridView2.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
			this.gridView2.OptionsFilter.AllowAutoFilterConditionChange = DevExpress.Utils.DefaultBoolean.False;
			this.gridView2.OptionsFilter.AllowColumnMRUFilterList = false;
			this.gridView2.OptionsFilter.AllowFilterEditor = false;
			this.gridView2.OptionsFilter.AllowFilterIncrementalSearch = false;
			this.gridView2.OptionsMenu.EnableColumnMenu = false;
			this.gridView2.OptionsMenu.EnableFooterMenu = false;
			this.gridView2.OptionsMenu.EnableGroupPanelMenu = false;
			this.gridView2.OptionsMenu.ShowAutoFilterRowItem = false;
			this.gridView2.OptionsNavigation.AutoFocusNewRow = true;
			this.gridView2.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gridView2.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
			this.gridView2.OptionsView.ShowGroupPanel = false;
			this.gridView2.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridView2_SelectionChanged);
			this.gridView2.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridView2_FocusedRowChanged);
			this.gridView2.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.gridView2_CustomColumnDisplayText);
			// 
			// gridColumn4
			// 
			this.gridColumn4.AppearanceCell.Options.UseTextOptions = true;
			this.gridColumn4.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn4.AppearanceHeader.Options.UseTextOptions = true;
			this.gridColumn4.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn4.Caption = "Iteration";
			this.gridColumn4.FieldName = "iteration";
			this.gridColumn4.Name = "gridColumn4";
			this.gridColumn4.OptionsColumn.AllowEdit = false;
			this.gridColumn4.OptionsColumn.AllowFocus = false;
			this.gridColumn4.Visible = true;
			this.gridColumn4.VisibleIndex = 0;
			// 
			// gridColumn6
			// 
			this.gridColumn6.AppearanceCell.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.gridColumn6.AppearanceCell.Options.UseFont = true;
			this.gridColumn6.AppearanceCell.Options.UseTextOptions = true;
			this.gridColumn6.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn6.AppearanceHeader.Options.UseTextOptions = true;
			this.gridColumn6.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.gridColumn6.Caption = "Value";
			this.gridColumn6.FieldName = "Value";
			this.gridColumn6.MinWidth = 120;
			this.gridColumn6.Name = "gridColumn6";
			this.gridColumn6.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
			this.gridColumn6.OptionsColumn.AllowMove = false;
			this.gridColumn6.OptionsColumn.AllowShowHide = false;
			this.gridColumn6.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
			this.gridColumn6.OptionsFilter.AllowAutoFilter = false;
			this.gridColumn6.OptionsFilter.AllowFilter = false;
			this.gridColumn6.Visible = true;
			this.gridColumn6.VisibleIndex = 1;
			this.gridColumn6.Width = 120;
			// 
			// labelControl6
			// 
			this.labelControl6.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelControl6.Appearance.Options.UseFont = true;
			this.labelControl6.Location = new System.Drawing.Point(327, 273);
			this.labelControl6.Name = "labelControl6";
			this.labelControl6.Size = new System.Drawing.Size(81, 15);
			this.labelControl6.TabIndex = 33;
			this.labelControl6.Text = "Variable Values";
			// 
			// labelControl7
			// 
			this.labelControl7.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelControl7.Appearance.Options.UseFont = true;
			this.labelControl7.Location = new System.Drawing.Point(8, 8);
			this.labelControl7.Name = "labelControl7";
			this.labelControl7.Size = new System.Drawing.Size(30, 15);
			this.labelControl7.TabIndex = 34;
			this.labelControl7.Text = "Batch";
			// 
			// importValuesButton
			// 
			this.importValuesButton.Enabled = false;
			this.importValuesButton.Location = new System.Drawing.Point(327, 244);
			this.importValuesButton.Name = "importValuesButton";
			this.importValuesButton.Size = new System.Drawing.Size(111, 23);
			this.importValuesButton.TabIndex = 38;
			this.importValuesButton.Text = "Import Values...";
			this.importValuesButton.ToolTip = "Imports variable values from a delimiter separated file, the first row must contain the case sensitive variable names.\r\n";
			this.importValuesButton.Click += new System.EventHandler(this.importValuesButton_Click);
			// 
			// separatorTextEdit
			// 
			this.separatorTextEdit.EditValue = ";";
			this.separatorTextEdit.Location = new System.Drawing.Point(506, 246);
			this.separatorTextEdit.MenuManager = this.barManager;
			this.separatorTextEdit.Name = "separatorTextEdit";
			this.separatorTextEdit.Size = new System.Drawing.Size(45, 20);
			this.separatorTextEdit.TabIndex = 43;
			// 
			// labelControl8
			// 
			this.labelControl8.Location = new System.Drawing.Point(455, 249);
			this.labelControl8.Name = "labelControl8";
			this.labelControl8.Size = new System.Drawing.Size(49, 13);
			this.labelControl8.TabIndex = 44;
			this.labelControl8.Text = "Delimiter:";
			// 
			// BatchControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.labelControl8);
			this.Controls.Add(this.separatorTextEdit);
			this.Controls.Add(this.importValuesButton);
			this.Controls.Add(this.labelControl7);
			this.Controls.Add(this.labelControl6);
			this.Controls.Add(this.varValuesGridControl);
			this.Controls.Add(this.labelControl5);
			this.Controls.Add(this.variableGridControl);
			this.Controls.Add(this.labelControl4);
			this.Controls.Add(this.labelControl3);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.startButton);
			this.Controls.Add(this.jobsGridControl);
			this.Controls.Add(this.pathEdit);
			this.Controls.Add(this.selectPathButton);
			this.Controls.Add(this.labelControl2);
			this.Controls.Add(this.unselectAllButton);
			this.Controls.Add(this.labelControl1);
			this.Controls.Add(this.batchNameTextbox);
			this.Controls.Add(this.generateJobsButton);
			this.Controls.Add(this.batchList);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.Name = "BatchControl";
			this.Size = new System.Drawing.Size(1036, 652);
			((System.ComponentModel.ISupportInitialize)(this.jobsPopupMenu)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.batchList)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.batchNameTextbox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pathEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.jobsGridControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.batchPopupMenu)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.variableGridControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.varValuesGridControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.separatorTextEdit.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// Holds one generated job: the process saved for it, its output folder, the shared batch
		/// data folder, the tree names it came from and its initial status.
		/// </summary>
		internal class BatchJob
		{
			internal MiceProcess Process;
			public string Path;
			public string BatchDataPath;
			public string Patient;
			public string Date;
			/// <summary>
			/// Run only starts jobs whose grid status is IDLE or ABORTED.
			/// </summary>
			public string Status = "IDLE";

			internal BatchJob(MiceProcess process, string outPath, string batchDataPath, string patient, string date, string setupError)
			{
				Process = process;
				// Path is the job's own output folder, opened by the Open Job Folder menu item.
				Path = outPath;
				Patient = patient;
				Date = date;
				BatchDataPath = batchDataPath;

				// A non-empty setup error becomes the job's status, so that job is not picked up
				// as IDLE by Run.
				if (setupError.Trim().Length > 0)
				{
					Status = setupError;
				}
			}
		}

		/// <summary>
		/// Describes one batch-controlled value node: its name, value type, the values to use per
		/// iteration and the node's position in the process's node list.
		/// </summary>
		internal class BatchVariable
		{
			/// <summary>
			/// A single column named Value whose data type is set by the constructor to bool,
			/// string or double.
			/// </summary>
			public DataTable Values;
			public string Name { get; set; }
			public string VarType { get; set; }
			public bool Permutate { get; set; }

			public int NumValues
			{
				// Counts the rows of Values, including the default row added by the constructor.
				get { return Values.Rows.Count; }
			}

			public int ProcessIndex
			{
				get;
				set;
			}

			public void ClearValues()
			{
				// Only rows are cleared, so the typed column stays and NumValues becomes 0.
				Values.Clear();
			}

			/// <summary>
			/// Each value node type starts with one default value, so NumValues is at least 1 until
			/// the values are cleared.
			/// </summary>
			internal BatchVariable(Node n, int processIndex)
			{
				ProcessIndex = processIndex;
				Values = new DataTable();
				Values.Columns.Add("Value");
				Permutate = false;

				// Only the three value node types shown set Name and VarType; other nodes leave
				// them null.
				if (n.NodeType == Node.NodeTypes.Value)
				{
					if (n.GetType() == typeof(NodeGenerateBool))
					{
						NodeGenerateBool temp = n as NodeGenerateBool;
						Name = temp.VariableName;
						VarType = "Bit";
						// The column type is set before the default row is added, so later values
						// are converted to that type.
						Values.Columns[0].DataType = typeof(bool);
						var row = Values.NewRow();
						row["Value"] = false;
						Values.Rows.Add(row);
					}

					if (n.GetType() == typeof(NodeGenerateString))
					{
						NodeGenerateString temp = n as NodeGenerateString;
						Name = temp.VariableName;
						VarType = "Text";
						Values.Columns[0].DataType = typeof(string);
						var row = Values.NewRow();
						row["Value"] = "Empty";
						Values.Rows.Add(row);
					}

					if (n.GetType() == typeof(NodeGenerateDouble))
					{
						NodeGenerateDouble temp = n as NodeGenerateDouble;
						Name = temp.VariableName;
						VarType = "Number";
						Values.Columns[0].DataType = typeof(double);
						var row = Values.NewRow();
						row["Value"] = 0.0;
						Values.Rows.Add(row);
					}
				}
			}

			public void SetVal(MiceProcess process, int iteration)
			{

				// Iterations are 1-based, so iteration 1 reads row 0.
				int it = iteration - 1;

				// A variable with fewer values than the longest one keeps its last value for the
				// remaining iterations. For example, with 2 values and 4 iterations, iterations 3
				// and 4 both use row 1.
				if (it >= NumValues)
				{
					//Reuse last in chain if to few
					it = NumValues - 1;
				}

				// After ClearValues NumValues is 0, so it becomes -1 here and the node keeps its
				// current value.
				if (it < 0)
				{
					return;
				}

				// The node at ProcessIndex is cast to the type matching VarType; ProcessIndex was
				// counted over all nodes of the process the variable was built from.
				switch (VarType)
				{
					case "Number":
						((NodeGenerateDouble)process.Nodes[ProcessIndex]).V = (double)Values.Rows[it]["Value"];
						break;
					case "Text":
						((NodeGenerateString)process.Nodes[ProcessIndex]).V = Values.Rows[it]["Value"].ToString();
						break;
					case "Bit":
						((NodeGenerateBool)process.Nodes[ProcessIndex]).V = (bool)Values.Rows[it]["Value"];
						break;
				}

			}

			/// <summary>
			/// Callers pass values that already match the column type, such as double for Number
			/// and bool for Bit.
			/// </summary>
			public void AddValue(object value)
			{
				// The row created here is never added; the value is added through Rows.Add, which
				// converts it to the column's data type.
				Values.NewRow()["Value"] = value;
				//Ensure corret datatype is used in column
				Values.Rows.Add(value);
			}

			/// <summary>
			/// Exact type comparison is used, so only the three value node types can be batch
			/// variables, and only when their IsBatchVariable flag is set.
			/// </summary>
			public static bool IsBatchVarNode(Node n)
			{
				if (n.NodeType == Node.NodeTypes.Value)
				{
					if (n.GetType() == typeof(NodeGenerateBool))
					{
						return ((NodeGenerateBool)n).IsBatchVariable;
					}

					if (n.GetType() == typeof(NodeGenerateString))
					{
						return ((NodeGenerateString)n).IsBatchVariable;

					}

					if (n.GetType() == typeof(NodeGenerateDouble))
					{
						return ((NodeGenerateDouble)n).IsBatchVariable;

					}
				}

				return false;
			}

			/// <summary>
			/// Returns null for any node that is not one of the three value node types.
			/// </summary>
			public static string GetBatchVarName(Node n)
			{
				if (n.NodeType == Node.NodeTypes.Value)
				{
					if (n.GetType() == typeof(NodeGenerateBool))
					{
						return ((NodeGenerateBool)n).VariableName;
					}

					if (n.GetType() == typeof(NodeGenerateString))
					{
						return ((NodeGenerateString)n).VariableName;

					}

					if (n.GetType() == typeof(NodeGenerateDouble))
					{
						return ((NodeGenerateDouble)n).VariableName;

					}
				}

				return null;
			}
		}
	}
}
