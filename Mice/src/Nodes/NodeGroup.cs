using System;
using Mice.Types;
using System.Collections.Generic;
using DevExpress.XtraEditors.Repository;
using System.Threading;

namespace Mice.Nodes
{
	/// <summary>
	/// Allows the the user to execute single instances of MiceProcesses dynamically.
	/// </summary>
	class NodeGroup : Node
	{
		public NodeGroup() {
			NodeVersion = "0.1";
			AllowParameterInputs = false;
			AllowInMenu = false;
			GroupName = "Group";
			FillColor = System.Drawing.Color.FromArgb(111, 102, 94);
			TT = "No description.";
		}

		string groupName;
		[System.ComponentModel.DisplayName("Name"), System.ComponentModel.Category("Group"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Name of the group node.")]
		public string GroupName {
			get {
				return groupName;
			}
			set {
				groupName = value;
				// Keeps the displayed node name in sync with the group name.
				Name = groupName;
				Invalidate();
				Redraw();
			}
		}

		AdvancedTextString tT;
		[System.ComponentModel.DisplayName("Tool Tip"), System.ComponentModel.Category("Group"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Tool tip description of the node.")]
		public AdvancedTextString TT {
			get {
				return tT;
			}
			set {
				tT = value;
				CustomTooltip = tT;
			}
		}

		MiceProcess groupProcess;
		[System.ComponentModel.Browsable(false)]
		public MiceProcess GroupProcess {
			get {
				return groupProcess;
			}
			set {
				groupProcess = value;
				// Rebuilds all IO, which drops existing connections on this node.
				UpdateIO();
				this.Invalidate(true);
			}
		}

		/// <summary>
		/// Remaps inputs and outputs to match the process.
		/// </summary>
		private void UpdateIO() {
			// Clears first so that a null process leaves the node without any IO.
			RemoveAllIO();
			if (groupProcess != null) {
				foreach (KeyValuePair<string, NodeIO> nIO in GetProcessInputs(groupProcess)) {
					NodeIO io = nIO.Value.Clone();
					io.Name = nIO.Key;
					io.Parent = this;
					Inputs.Add(nIO.Key, io);
				}
				foreach (KeyValuePair<string, NodeIO> nIO in GetProcessOutputs(groupProcess)) {
					NodeIO io = nIO.Value.Clone();
					io.Name = nIO.Key;
					io.Parent = this;
					Outputs.Add(nIO.Key, io);
				}
			}
		}
		/// <summary>
		/// Finds all io repeaters where "Input" has no connected node(s) and output has connected node(s).
		/// </summary>
		/// <returns></returns>
		private Dictionary<string, NodeIO> GetProcessInputs(MiceProcess process) {
			Dictionary<string, NodeIO> returnIOs = new Dictionary<string, NodeIO>();
			if (process != null) {
				foreach (Node node in process.Nodes) {
					if (node.GetType() == typeof(NodeIORepeater)) {
						// Repeaters are keyed by Description; only the first repeater with a given
						// description becomes a group input.
						if (!node.Inputs["In"].HasConnectedNodes() && node.Outputs["Out"].HasConnectedNodes() && !returnIOs.ContainsKey(node.Description)) {
							returnIOs.Add(node.Description, node.Inputs["In"]);
						}
					}
				}
			}
			return returnIOs;
		}
		/// <summary>
		/// Finds all io repeaters where "Input" has connected node(s) and outputs has no connected node(s)
		/// </summary>
		/// <returns></returns>
		private Dictionary<string, NodeIO> GetProcessOutputs(MiceProcess process) {
			Dictionary<string, NodeIO> returnIOs = new Dictionary<string, NodeIO>();
			if (process != null) {
				foreach (Node node in process.Nodes) {
					if (node.GetType() == typeof(NodeIORepeater)) {
						if (node.Inputs["In"].HasConnectedNodes() && !node.Outputs["Out"].HasConnectedNodes() && !returnIOs.ContainsKey(node.Description)) {
							returnIOs.Add(node.Description, node.Outputs["Out"]);
						}
					}
				}
			}
			return returnIOs;
		}

		/// <summary>
		/// Loads, validates and executes the group process.
		/// </summary>
		public override void Evaluate() {
			// Load groupprocess
			MiceProcess groupProc = (MiceProcess)GroupProcess.Clone();

			// Attach runtime inputs and outputs
			Dictionary<string, NodeIO> grabbedInputs = GetProcessInputs(groupProc);
			Dictionary<string, NodeIO> grabbedOutputs;
			foreach (NodeIO nIO in Inputs.Values) {
				if (grabbedInputs.ContainsKey(nIO.Name)) {
					foreach (NodeIO connected in nIO.ConnectedNodes) {
						grabbedInputs[nIO.Name].ConnectedNodes.Add(connected);
					}
					// Invalidates the repeater so it re-evaluates with the newly attached
					// connections.
					grabbedInputs[nIO.Name].Parent.Invalidate();
				}
				else {
					throw new Exception("Unable to find input: " + nIO.Name);
				}
			}
			// Results are read only after the run, so the output repeaters' parent nodes opt out
			// of garbage collection.
			groupProc.MemoryEfficientEvaluation = true;
			grabbedOutputs = GetProcessOutputs(groupProc);
			foreach (NodeIO nIO in grabbedOutputs.Values) {
				nIO.Parent.DisableGarbageCollection = true;
			}

			// Execute group process
			groupProc.Run();

			// Wait for subprocess to finish running
			while (groupProc.Evaluating) {
				// Polls every 75 ms and blocks this evaluation thread until the sub-process
				// finishes.
				Thread.Sleep(75);
				SetRunProgress(groupProc.GetCompletionStatus());
			}

			// Ensure we grab runtime messages from subprocess and pass it on to the parent process.
			foreach (Node node in groupProc.Nodes) {
				if (node.RuntimeMessage != null && node.RuntimeMessage.Trim().Length > 0) {
					RuntimeMessage += node.RuntimeMessage;
					HasRuntimeMessage = true;
				}
			}

			// Get output from nodes we stored from repeaters earlier
			foreach (NodeIO nIO in Outputs.Values) {
				if (grabbedOutputs.ContainsKey(nIO.Name)) {
					// A parent node that is not Ready means the sub-process failed; the error
					// messages are collected into exc.Data with integer keys 0, 1, and so on.
					if (grabbedOutputs[nIO.Name].Parent.Status == NodeStatus.Ready) {
						Type ValueType = nIO.ValueType;
						Outputs[nIO.Name].SetValue(grabbedOutputs[nIO.Name].GetValue<object>());
					}
					else {
						Exception exc = new Exception("Error when executing group process.");
						int i = 0;
						foreach (Node node in groupProc.Nodes) {
							if (node.RunError) {
								exc.Data[i] = node.RunErrorMessage;
								i++;
							}
						}
						throw exc;
					}
				}
				else {
					throw new Exception("Unable to find output: " + nIO.Name);
				}
			}

			// Set group node finished
			SetAllOutputsReady();
		}
	}
}
