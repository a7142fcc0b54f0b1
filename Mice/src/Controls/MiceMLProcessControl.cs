using Mice.Utility.UI;

namespace Mice.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Mice.Utility.MachineLearning;

    /// <summary>
    /// MiceMLProcessControl
    /// </summary>
    internal class MiceMLProcessControl : MiceProcessControl
    {
        /// <summary>
        /// The deep learning backend.
        /// </summary>
        private MLHelper.Backend deepLearningBackend;

        /// <summary>
        /// The components.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// The font.
        /// </summary>
        private Font font = new Font("Arial", 11, FontStyle.Bold);

        /// <summary>
        /// The brush.
        /// </summary>
        private Brush brush = new SolidBrush(Color.FromArgb(160, 240, 240, 240));

        /// <summary>
        /// The brush shadow.
        /// </summary>
        private Brush brushShadow = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MiceMLProcessControl" /> class.
        /// </summary>
        /// <param name="dlBackend">The Model Factory DLBackend</param>
        public MiceMLProcessControl(MLHelper.Backend dlBackend)
        {
            this.InitializeComponent();
            this.deepLearningBackend = dlBackend;
        }

        /// <summary>
        /// Called when [paint].
        /// </summary>
        /// <param name="e">The <see cref="PaintEventArgs"/> instance containing the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The same text is drawn twice, first one pixel lower and to the right in the darker
            // brush, to give a drop shadow behind the lighter label.
            e.Graphics.DrawString("MACHINE LEARNING", this.font, this.brushShadow, 6, 6);
            e.Graphics.DrawString("MACHINE LEARNING", this.font, this.brush, 5, 5);
        }

        /// <summary>
        /// Called when [key down].
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // The space key regenerates the code and opens a new editor window every time it is
            // pressed.
            if (e.KeyCode == Keys.Space)
            {
                this.GenerateCode();
            }
        }

        /// <summary>
        /// Generates the Code from the graph
        /// </summary>
        public void GenerateCode()
        {
            // Generate the code!
            var vertices = CurrentProcess.Nodes;

            Utility.Maths.DirectedGraph<Nodes.MachineLearning.NodeML, bool> mainGraph =
                new Utility.Maths.DirectedGraph<Nodes.MachineLearning.NodeML, bool>(true);
            // Every node is added as a vertex before any edge is added, so an edge never refers to
            // a vertex that is not yet in the graph.
            foreach (Nodes.MachineLearning.NodeML vertex in vertices)
            {
                mainGraph.AddVertex(vertex);
            }

            foreach (Nodes.MachineLearning.NodeML vertex in vertices)
            {
                // Edges follow each node's output connections, so after this loop the graph
                // mirrors the wiring on the canvas.
                foreach (Nodes.MachineLearning.NodeML outNode in vertex.GetConnectedOutputNodes())
                {
                    mainGraph.AddEdge(vertex, outNode, true);
                }
            }

            // Extract the sub-graphs
            var graphComponents = mainGraph.GetConnectedComponents();

            // Extract the Codings
            List<Nodes.MachineLearning.Backends.BaseBackend> codings = new List<Nodes.MachineLearning.Backends.BaseBackend>();
            foreach (var graphComponent in graphComponents)
            {
                // Keras is the only backend handled; any other value throws on the first
                // component, before any dialog or editor is shown.
                if (deepLearningBackend == MLHelper.Backend.Keras)
                {
                    try
                    {
                        // The constructor throws ModelNotReadyException for a graph that is not
                        // ready, and that graph is then left out without stopping the others.
                        Nodes.MachineLearning.Backends.KerasBackend coding = new Nodes.MachineLearning.Backends.KerasBackend(graphComponent);
                        codings.Add(coding);
                    }
                    catch (Nodes.MachineLearning.Backends.BaseBackend.ModelNotReadyException)
                    { 
                        // Do nothing
                    }

                }
                else
                {
                    throw new Exception("Unknown deep learning backend!");
                }
            }

            // With no valid models the method returns early, leaving node IDs unchanged and
            // opening no editor.
            if (codings.Count == 0)
            {
                Dialog.Message("No valid models", "No valid models found. Doing nothing.");
                return;
            }

            // Components whose backend threw ModelNotReadyException are missing from codings, so a
            // smaller count means at least one graph was skipped; the valid ones still go ahead.
            if (codings.Count != graphComponents.Count)
            {
                Dialog.Message("Invalid models", "Some models were not valid. They will not be included.");
            }
            
            // Generate names for Variables
            Dictionary<string, int> namePrefixCounts = new Dictionary<string, int>();
            // IDs are numbered per name prefix across every node of the process, including nodes
            // in skipped graphs, so the numbers seen in the output can have gaps. For example,
            // three nodes sharing a prefix get 1, 2 and 3 in enumeration order.
            foreach (Nodes.MachineLearning.NodeML vertex in vertices)
            {
                var prefix = vertex.GetNamePrefix();

                if (!namePrefixCounts.ContainsKey(prefix))
                {
                    namePrefixCounts.Add(prefix, 0);
                }

                namePrefixCounts[prefix]++;

                vertex.AssignID(namePrefixCounts[prefix]);
            }

            // Codings draw from the same counter dictionary as the nodes, so a coding whose prefix
            // matches a node prefix continues that node's numbering rather than restarting at 1.
            foreach (var coding in codings)
            {
                var prefix = coding.GetNamePrefix();

                if (!namePrefixCounts.ContainsKey(prefix))
                {
                    namePrefixCounts.Add(prefix, 0);
                }

                namePrefixCounts[prefix]++;

                coding.AssignID(namePrefixCounts[prefix]);
            }

            // Invoke the codings' generator method
            List<string> importCode = new List<string>();
            List<string> constructionCode = new List<string>();
            List<string> connectionCode = new List<string>();
            List<string> modelCode = new List<string>();
            foreach (var coding in codings)
            {
                importCode.AddRange(coding.GenerateImport());
                constructionCode.AddRange(coding.GenerateConstruction());
                connectionCode.AddRange(coding.GenerateConnection());
                modelCode.AddRange(coding.GenerateModel());
            }

            // Combine the Strings
            string fullText = String.Join("\n", importCode.ToArray());
            fullText += "\n\n";
            fullText += String.Join("\n", constructionCode.ToArray());
            fullText += "\n\n";
            fullText += String.Join("\n", connectionCode.ToArray());
            fullText += "\n\n";
            fullText += String.Join("\n", modelCode.ToArray());

            var editorForm = new Forms.PythonEditorForm();
            editorForm.SetText(fullText);
            editorForm.Show();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
