using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mice.Controls;
using Mice.Nodes;
using Xunit;
using static Mice.Tests.Kit;
using static Mice.Tests.Rig;
using static Mice.Tests.Run.RunKit;

namespace Mice.Tests.Run
{
	/// <summary>Run or stop a process, clear results.</summary>
	public class ProcessRunTests
	{
		static List<Node> Started(params Node[] nodes)
		{
			List<Node> started = new List<Node>();
			foreach (Node n in nodes) n.EvaluationStarted += (s, e) => { lock (started) started.Add((Node)s); };
			return started;
		}

		[Fact]
		public void RunRefusesTheNodesItStartsAndLeavesTheirConsumersWaiting()
		{
			NodeGenerateDouble a = new NodeGenerateDouble { V = 2 }, b = new NodeGenerateDouble { V = 3 };
			NodeGenerateDouble heavy = new NodeGenerateDouble { V = 1, RunSingle = true };
			NodeDoubleAdd add = new NodeDoubleAdd();
			NodeDoubleDisplay shown = new NodeDoubleDisplay();
			MiceProcessControl panel = Panel(a, b, heavy, add, shown);
			Connect(a.Outputs["Value"], add.Inputs["In"]);
			Connect(b.Outputs["Value"], add.Inputs["In"]);
			Connect(add.Outputs["Value"], shown.Inputs["In"]);
			List<Node> started = Started(a, b, heavy, add, shown);
			int before = 0, after = 0;
			panel.BeforeEvaluation += (s, e) => before++;
			panel.AfterEvaluation += (s, e) => after++;

			panel.Evaluate();

			// The sources start together; the run-single node only once nothing else runs.
			Assert.False(panel.CurrentProcess.Evaluating);
			Assert.Equal(3, started.Count);
			Assert.Same(heavy, started[2]);
			foreach (Node n in new Node[] { a, b, heavy })
			{
				Assert.True(n.RunError);
				Assert.StartsWith("The current license is missing the following features", n.RunErrorMessage);
				Assert.Equal(Node.NodeStatus.Idle, n.Status);
				Assert.False(n.Outputs["Value"].IsReady);
			}
			foreach (Node n in new Node[] { add, shown })
			{
				Assert.False(n.RunError);
				Assert.Equal(Node.NodeStatus.Idle, n.Status);
			}
			Assert.Equal(3, panel.CurrentProcess.CountErrors());
			Assert.Equal(0, panel.CurrentProcess.GetCompletionStatus());
			Assert.StartsWith("Evaluated 0.0% to 0.0% with 3 errors in 00:00:", panel.StatusText);
			Assert.Equal(MiceProcessControl.StatusMessageType.Warning, panel.StatusType);
			Assert.Equal(1, before);
			Assert.Equal(1, after);
		}

		[Fact]
		public void AbortStopsTheRunBeforeWaitingNodesStartAndTheNextRunStartsAfresh()
		{
			NodeGenerateDouble a = new NodeGenerateDouble { V = 2 };
			NodeGenerateDouble heavy = new NodeGenerateDouble { V = 1, RunSingle = true };
			MiceProcessControl panel = Panel(a, heavy);
			List<Node> started = Started(a, heavy);
			// The Start/Stop button asks for the abort while the first node runs.
			Node.ChangedEventHandler stop = (s, e) => panel.AbortEvaluation();
			a.EvaluationStarted += stop;

			panel.Evaluate();

			Assert.True(panel.CurrentProcess.Aborted);
			Assert.Equal(new Node[] { a }, started);
			Assert.StartsWith("Aborted evaluation at 00:00:", panel.StatusText);

			a.EvaluationStarted -= stop;
			panel.Evaluate();

			Assert.False(panel.CurrentProcess.Aborted);
			Assert.Equal(new Node[] { a, a, heavy }, started);

			// A stop request when nothing runs is ignored.
			panel.AbortEvaluation();
			Assert.False(panel.CurrentProcess.Aborting);
		}

		[Fact]
		public void NodesBecomeRunnableWhenTheirInputsAreReadyAndAChangeResetsEverythingDownstream()
		{
			NodeGenerateDouble a = new NodeGenerateDouble { V = 9 }, b = new NodeGenerateDouble { V = 16 };
			NodeDoubleAdd add = new NodeDoubleAdd();
			NodeDoubleSqrt root = new NodeDoubleSqrt();
			NodeDoubleDisplay shown = new NodeDoubleDisplay();
			Node[] all = { a, b, add, root, shown };
			Panel(all);
			Connect(a.Outputs["Value"], add.Inputs["In"]);
			Connect(b.Outputs["Value"], add.Inputs["In"]);
			Connect(add.Outputs["Value"], root.Inputs["In"]);
			Connect(root.Outputs["Value"], shown.Inputs["In"]);
			// The test MiceProcess.Evaluate makes before it starts a node.
			Func<Node[]> runnable = () => all.Where(n => n.Status == Node.NodeStatus.Idle && n.IsInputsReady() && !n.RunError && !n.RunSingle).ToArray();

			Assert.Equal(new Node[] { a, b }, runnable());
			Eval(a);
			Assert.Equal(new Node[] { b }, runnable());
			Eval(b);
			Assert.Equal(new Node[] { add }, runnable());
			Eval(add, root, shown);
			Assert.Empty(runnable());
			Assert.Equal(5.0, shown.Outputs["Value"].GetValue<double>());
			Assert.All(all, n => Assert.Equal(Node.NodeStatus.Ready, n.Status));

			// A setting change resets the node and everything downstream, breadth first; only those run again.
			List<Node> reset = new List<Node>();
			foreach (Node n in all) n.Invalidated += (s, e) => reset.Add((Node)s);
			b.V = 0;
			Assert.Equal(new Node[] { b, add, root, shown }, reset.Distinct());
			Assert.True(a.Outputs["Value"].IsReady);
			Assert.All(new Node[] { b, add, root, shown }, n => Assert.False(n.Outputs["Value"].IsReady));
			Assert.Equal(new Node[] { b }, runnable());
			Eval(b, add, root, shown);
			Assert.Equal(3.0, shown.Outputs["Value"].GetValue<double>());

			// Unlinking a required input leaves its node unable to start.
			Connect(add.Outputs["Value"], root.Inputs["In"]);
			Assert.Equal(Node.NodeStatus.InputsNotReady, root.Status);
			Assert.Empty(runnable());

			// A repeater goes as soon as one of its sources is ready; other nodes wait for all of them.
			NodeIORepeater repeater = new NodeIORepeater(typeof(double));
			Connect(a.Outputs["Value"], repeater.Inputs["In"]);
			Connect(b.Outputs["Value"], repeater.Inputs["In"]);
			b.Invalidate();
			Assert.True(repeater.IsInputsReady());
			Assert.False(add.IsInputsReady());
		}

		[Fact]
		public void CtrlSpaceRunsMemoryEfficientlyAndFreesOutputsWhoseConsumersAreReady()
		{
			NodeGenerateDouble a = new NodeGenerateDouble { V = 4 }, other = new NodeGenerateDouble();
			NodeDoubleSqrt root = new NodeDoubleSqrt();
			NodeDoubleDisplay shown = new NodeDoubleDisplay();
			MiceProcessControl panel = Panel(a, root, shown, other);
			Connect(a.Outputs["Value"], root.Inputs["In"]);
			Connect(root.Outputs["Value"], shown.Inputs["In"]);
			Eval(a, root, shown);
			bool efficient = false;
			panel.BeforeEvaluation += (s, e) => efficient = panel.CurrentProcess.MemoryEfficientEvaluation;

			// Space: a normal run keeps every output.
			Call(panel, "OnKeyDown", new KeyEventArgs(Keys.Space));
			Assert.False(efficient);
			Assert.True(a.Outputs["Value"].IsReady);

			// Ctrl+Space: once a thread ends, nodes whose consumers are all ready give their data up; the leaf keeps its result.
			Call(panel, "OnKeyDown", new KeyEventArgs(Keys.Space | Keys.Control));
			Assert.True(efficient);
			Assert.False(panel.CurrentProcess.MemoryEfficientEvaluation);
			Assert.True(other.RunError);
			Assert.True(a.GarbageCollected && root.GarbageCollected);
			Assert.False(a.Outputs["Value"].IsReady || root.Outputs["Value"].IsReady);
			Assert.Equal(2.0, shown.Outputs["Value"].GetValue<double>());

			// An output is kept while a consumer still waits, and always when collection is disabled.
			NodeGenerateDouble b = new NodeGenerateDouble { V = 1 }, kept = new NodeGenerateDouble { V = 1, DisableGarbageCollection = true };
			NodeDoubleAdd add = new NodeDoubleAdd();
			Panel(b, kept, add);
			Connect(b.Outputs["Value"], add.Inputs["In"]);
			Connect(kept.Outputs["Value"], add.Inputs["In"]);
			Eval(b, kept);
			b.GarbageCollect();
			Assert.True(b.Outputs["Value"].IsReady);
			Assert.False(b.GarbageCollected);
			Eval(add);
			b.GarbageCollect();
			kept.GarbageCollect();
			Assert.False(b.Outputs["Value"].IsReady);
			Assert.True(kept.Outputs["Value"].IsReady);
		}

		[Fact]
		public void AnAbortedNodePublishesNothing()
		{
			NodeGenerateDouble a = new NodeGenerateDouble { V = 4 };
			NodeDoubleSqrt root = new NodeDoubleSqrt();
			Panel(a, root);
			Connect(a.Outputs["Value"], root.Inputs["In"]);
			a.Abort();
			Eval(a);
			Assert.True(a.Outputs["Value"].IsNullValue());
			Assert.False(root.IsInputsReady());
		}

		[Fact]
		public void CtrlKClearsTheResultsButKeepsTheProcess()
		{
			NodeGenerateDouble a = new NodeGenerateDouble { V = 4 };
			NodeDoubleSqrt root = new NodeDoubleSqrt();
			NodeDoubleDisplay shown = new NodeDoubleDisplay();
			MiceProcessControl panel = Panel(a, root, shown);
			Connect(a.Outputs["Value"], root.Inputs["In"]);
			Connect(root.Outputs["Value"], shown.Inputs["In"]);
			Eval(a, root, shown);
			panel.SetUnchanged();
			Node[] all = { a, root, shown };

			// Nothing is cleared while the process runs.
			panel.CurrentProcess.Evaluating = true;
			Call(panel, "OnKeyDown", new KeyEventArgs(Keys.K | Keys.Control));
			Assert.All(all, n => Assert.True(n.Outputs["Value"].IsReady));
			panel.CurrentProcess.Evaluating = false;

			Call(panel, "OnKeyDown", new KeyEventArgs(Keys.K | Keys.Control));
			Assert.All(all, n => Assert.True(n.Outputs["Value"].IsNullValue()));
			Assert.All(all, n => Assert.Equal(Node.NodeStatus.Idle, n.Status));
			Assert.Equal("Cleared all evaluated data.", panel.StatusText);
			Assert.False(panel.Changed);
			Assert.Equal(all, panel.CurrentProcess.Nodes);
			Assert.Same(root.Inputs["In"], a.Outputs["Value"].ConnectedNodes.Single());
		}
	}
}
