/*
 * Plots the curve-valued outputs of one node in a panel made of an output picker above a line
 * chart. SetNode fills the picker with the node's outputs whose value type is CurveCollection and
 * subscribes to their value changes. A new selection or a value change then calls RefreshPlot,
 * which clears the chart and adds one line series per curve. The Enabled flag gates all drawing.
 * ClearCallbacks must run while the old outputs are still listed. A right-click menu on the chart
 * exports it as a PNG file.
 */
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable CS0169 // Never used
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraCharts;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.UI;
using DevExpress.XtraBars.Docking;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraCharts.Native;
using System.IO;
using System.Drawing.Imaging;
using DevExpress.XtraBars;

namespace Mice.Controls
{
    /// <summary>
    /// Shares the picker's item list with the handlers, so an output stays subscribed exactly while
    /// it is listed.
    /// </summary>
    internal class PlotOutputsControl : XtraUserControl
    {
        /// <summary>
        /// SetNode writes ImageIndex on this panel whenever it changes the list, so Panel must be
        /// assigned before the first SetNode call that lists or clears outputs.
        /// </summary>
        public DockPanel Panel;

        /// <summary>
        /// Hides the inherited Enabled. Disabling also clears the chart, and RefreshPlot draws
        /// nothing while this is false.
        /// </summary>
        public bool Enabled {
            get { return enabled; }
            set {
                this.plotChartControl.Enabled = value;
                this.plotOutputsComboBox.Enabled = value;
                enabled = value;
                if (!enabled) {
                    this.ClearChart();
                }
                this.RefreshPlot();
            }
        }

        /// <summary>
        /// Alias of the picker's item list, taken in the constructor; it only ever receives NodeIO
        /// objects, which RefreshPlot and ClearCallbacks cast back.
        /// </summary>
        private ComboBoxItemCollection Collection;
        /// <summary>
        /// Created once so that every cross-thread change passes the same delegate to Invoke.
        /// </summary>
        private Action updateAction;
        /// <summary>
        /// Starts false, matching the chart and picker that InitializeComponent creates disabled.
        /// </summary>
        private bool enabled;

        private IContainer components;
        private ComboBoxEdit plotOutputsComboBox;
        private ChartControl plotChartControl;
        private PopupMenu popupMenuChart;
        private BarButtonItem exportAsPngButton;
        private BarManager barManager1;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;

        /// <summary>
        /// InitializeComponent must come first, because Collection is read from the combo box it
        /// creates.
        /// </summary>
        public PlotOutputsControl() {
            this.InitializeComponent();
            this.Collection = plotOutputsComboBox.Properties.Items;
            this.updateAction = new Action(this.RefreshPlot);
        }

        /// <summary>
        /// Lists the node's CurveCollection outputs in the combo box and hooks their value changes.
        /// A null node, or one with no curve outputs, empties the panel, but only if it currently
        /// lists something.
        /// </summary>
        public void SetNode(Node node) {
            // A first pass gathers the curve outputs only to decide between rebuilding the list
            // and emptying it.
            List<NodeIO> list = new List<NodeIO>();
            if (node != null && node.Outputs.Values.Count > 0) {
                foreach (NodeIO io in node.Outputs.Values) {
                    if (io.ValueType == typeof(CurveCollection)) {
                        list.Add(io);
                    }
                }
            }
            if (list.Count > 0) {
                // Starts false, so a node whose curve outputs all hold null is listed but stays
                // disabled. With two curve outputs, one null and one set, the result is true.
                bool enabled = false;
                // This must run before Collection.Clear, because it unsubscribes by walking the
                // current items.
                this.ClearCallbacks();
                this.ClearChart();
                this.Collection.BeginUpdate();
                this.Collection.Clear();
                if (node != null) {
                    foreach (NodeIO io2 in node.Outputs.Values) {
                        if (io2.ValueType == typeof(CurveCollection)) {
                            this.Collection.Add(io2);
                            // The panel is enabled when any curve output holds a value.
                            enabled |= !io2.IsNullValue();
                            // This subscribes only to the curve outputs added to the list.
                            io2.AfterValueChange += new NodeIO.ChangedEventHandler(this.UpdateCallback);
                        }
                    }
                }
                if (this.Collection.Count > 0) {
                    // Setting the index raises SelectedIndexChanged while Enabled still holds its
                    // old value. The Enabled assignment below then redraws again with the new
                    // state.
                    this.plotOutputsComboBox.SelectedIndex = 0;
                    this.Enabled = enabled;
                    // Shows an icon on the dock panel while curve outputs are listed; -1 removes
                    // it.
                    this.Panel.ImageIndex = 3;
                }
                else {
                    this.plotOutputsComboBox.SelectedIndex = -1;
                    this.Enabled = enabled;
                    this.Panel.ImageIndex = -1;
                }
                // BeginUpdate and EndUpdate batch the clear and the adds into a single list
                // refresh.
                this.Collection.EndUpdate();
            }
            else if (this.Collection.Count > 0) {
                this.ClearCallbacks();
                this.ClearChart();
                this.Collection.BeginUpdate();
                this.Collection.Clear();
                this.plotOutputsComboBox.SelectedIndex = -1;
                this.Enabled = false;
                this.Panel.ImageIndex = -1;
                this.Collection.EndUpdate();
            }
        }

        /// <summary>
        /// Titles[0] is the single title created in InitializeComponent.
        /// </summary>
        private void ClearChart() {
            // Titles are kept and only blanked, so RefreshPlot can always write Titles[0].
            if (this.plotChartControl.Series.Count > 0) {
                this.plotChartControl.Series.Clear();
            }
            this.plotChartControl.Titles[0].Text = "";
        }

        private void plotOutputsComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            this.RefreshPlot();
        }

        /// <summary>
        /// Rebuilds every series from the selected output. A null value leaves the chart empty. An
        /// empty curve list also leaves the chart empty and skips the title and axis setup.
        /// </summary>
        private void RefreshPlot() {
            // With no selection or while disabled, the chart is left as it is. Disabling has
            // already cleared it through the Enabled setter.
            if (this.plotOutputsComboBox.SelectedItem != null && Enabled) {
                NodeIO selectedItem = (NodeIO)this.plotOutputsComboBox.SelectedItem;
                this.ClearChart();
                if (selectedItem != null & !selectedItem.IsNullValue()) {
                    CurveCollection value = selectedItem.GetValue<CurveCollection>();
                    if (value.Curves.Count > 0) {
                        foreach (Curve curve in value.Curves) {
                            // One line series per curve, named by the curve title. Each point uses
                            // vector[0] as X and vector[1] as Y.
                            Series series = new Series(curve.Title, ViewType.Line);
                            // A curve with points (0, 1) and (2, 3) becomes a two-point series
                            // with X values 0 and 2 and Y values 1 and 3.
                            foreach (Mice.LinearAlgebra.Vector2 vector in curve.Points) {
                                series.Points.Add(new SeriesPoint(vector[0], vector[1]));
                            }
                            plotChartControl.Series.Add(series);
                        }
                        // Titles and axis styling are set again on every refresh with fresh Font
                        // objects. The axis titles use the same light grey as the chart title from
                        // InitializeComponent.
                        plotChartControl.Titles[0].Text = value.Title;
                        // The cast relies on the chart having an XY diagram, which exists once
                        // line series have been added.
                        XYDiagram diagram = (XYDiagram)this.plotChartControl.Diagram;
                        diagram.AxisX.Title.Text = value.XTitle;
                        diagram.AxisY.Title.Text = value.YTitle;
                        diagram.AxisX.Title.Alignment = StringAlignment.Center;
                        diagram.AxisY.Title.Alignment = StringAlignment.Center;
                        diagram.AxisX.Title.TextColor = Color.FromArgb(240, 240, 240);
                        diagram.AxisX.Title.EnableAntialiasing = DefaultBoolean.True;
                        diagram.AxisX.Title.Font = new Font("Segoe-UI", 10f, FontStyle.Regular);
                        diagram.AxisY.Title.TextColor = Color.FromArgb(240, 240, 240);
                        diagram.AxisY.Title.EnableAntialiasing = DefaultBoolean.True;
                        diagram.AxisY.Title.Font = new Font("Segoe-UI", 10f, FontStyle.Regular);
                        diagram.AxisX.Title.Visibility = DefaultBoolean.True;
                        diagram.AxisY.Title.Visibility = DefaultBoolean.True;
                        // Scrolling and zooming are enabled on both axes, so the user can inspect
                        // dense curves.
                        diagram.EnableAxisXScrolling = true;
                        diagram.EnableAxisXZooming = true;
                        diagram.EnableAxisYScrolling = true;
                        diagram.EnableAxisYZooming = true;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the handler from every output currently in the combo box.
        /// </summary>
        public void ClearCallbacks() {
            // The handler is matched by delegate equality, so removing a new delegate for the same
            // method and target detaches the one SetNode added.
            foreach (object obj in this.Collection) {
                (obj as NodeIO).AfterValueChange -= new NodeIO.ChangedEventHandler(this.UpdateCallback);
            }
        }

        /// <summary>
        /// Value changes may be raised off the UI thread. Invoke runs the redraw on the control's
        /// thread and blocks until it finishes.
        /// </summary>
        private void UpdateCallback(object sender, EventArgs e) {
            // Invoke blocks the thread that raised the change until RefreshPlot has finished on
            // the UI thread.
            if (!base.InvokeRequired) {
                this.RefreshPlot();
            }
            else {
                base.Invoke(updateAction);
            }
        }
        /// <summary>
        /// The chart is rendered into a memory stream and decoded back into an Image.
        /// </summary>
        private Image GetChartImage(ChartControl chart, ImageFormat format) {
            // Image.FromStream needs its stream to stay open for the image's lifetime, so the
            // decoded image is copied into a new Bitmap. The stream can then be disposed before
            // the copy is returned.
            Image image = null;
            using (MemoryStream stream = new MemoryStream()) {
                chart.ExportToImage(stream, format);
                using (Image decoded = Image.FromStream(stream)) {
                    image = new Bitmap(decoded);
                }
            }
            return image;
        }

        private void exportAsPngButton_ItemClick(object sender, ItemClickEventArgs e) {
            // The image is rendered before the save dialog opens, even if the user then cancels.
            Image image = GetChartImage(this.plotChartControl, ImageFormat.Png);
            FileInfo info;
            // The file is written only when Dialog.SaveFile returns true, using the path it passes
            // back in info.
            if (Dialog.SaveFile(".png", out info)) {
                try {
                    // Save errors are shown to the user instead of being thrown.
                    image.Save(info.FullName);
                }
                catch (Exception exception) {
                    Dialog.Message("Error", exception.Message);
                }
            }
        }

        /// <summary>
        /// The components container owns the popup menu and the bar manager, so disposing it
        /// releases them with the control.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 503 by 456 control with the picker along the top and the chart below it, both
        /// disabled at first. The chart has one light grey title and a line series template.
        /// barManager1 attaches the export menu to the chart as its right-click menu and owns the
        /// four zero-size dock controls. The BeginInit and EndInit pairs hold back initialization
        /// until all properties are set.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            LineSeriesView lineSeriesView1 = new LineSeriesView();
            ChartTitle chartTitle1 = new ChartTitle();
            this.plotOutputsComboBox = new ComboBoxEdit();
            this.plotChartControl = new ChartControl();
            this.popupMenuChart = new PopupMenu(this.components);
            this.exportAsPngButton = new BarButtonItem();
            this.barManager1 = new BarManager(this.components);
            this.barDockControlTop = new BarDockControl();
            this.barDockControlBottom = new BarDockControl();
            this.barDockControlLeft = new BarDockControl();
            this.barDockControlRight = new BarDockControl();
            ((ISupportInitialize)this.plotOutputsComboBox.Properties).BeginInit();
            ((ISupportInitialize)this.plotChartControl).BeginInit();
            ((ISupportInitialize)lineSeriesView1).BeginInit();
            ((ISupportInitialize)this.popupMenuChart).BeginInit();
            ((ISupportInitialize)this.barManager1).BeginInit();
            this.SuspendLayout();
            // 
            // plotOutputsComboBox
            // 
            this.plotOutputsComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.plotOutputsComboBox.Enabled = false;
            this.plotOutputsComboBox.Location = new Point(3, 3);
            this.plotOutputsComboBox.Name = "plotOutputsComboBox";
            this.plotOutputsComboBox.Properties.AllowFocused = false;
            this.plotOutputsComboBox.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.plotOutputsComboBox.Properties.HighlightedItemStyle = HighlightStyle.Skinned;
            this.plotOutputsComboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.plotOutputsComboBox.Size = new Size(497, 20);
            this.plotOutputsComboBox.TabIndex = 9;
            this.plotOutputsComboBox.SelectedIndexChanged += new EventHandler(this.plotOutputsComboBox_SelectedIndexChanged);
            // 
            // plotChartControl
            // 
            this.plotChartControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.plotChartControl.Enabled = false;
            this.plotChartControl.Legend.Name = "Default Legend";
            this.plotChartControl.Location = new Point(3, 29);
            this.plotChartControl.Name = "plotChartControl";
            this.plotChartControl.PaletteName = "Pastel Kit";
            this.barManager1.SetPopupContextMenu(this.plotChartControl, this.popupMenuChart);
            this.plotChartControl.SeriesSerializable = new Series[0];
            this.plotChartControl.SeriesTemplate.View = lineSeriesView1;
            this.plotChartControl.Size = new Size(497, 424);
            this.plotChartControl.TabIndex = 10;
            chartTitle1.Font = new Font("Tahoma", 11.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            chartTitle1.Text = "";
            chartTitle1.TextColor = Color.FromArgb(240, 240, 240);
            this.plotChartControl.Titles.AddRange(new ChartTitle[] { chartTitle1 });
            // 
            // popupMenuChart
            // 
            this.popupMenuChart.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
                new LinkPersistInfo(this.exportAsPngButton)});
            this.popupMenuChart.Manager = this.barManager1;
            this.popupMenuChart.Name = "popupMenuChart";
            // 
            // exportAsPngButton
            // 
            this.exportAsPngButton.Caption = "Export as PNG...";
            this.exportAsPngButton.Id = 0;
            this.exportAsPngButton.Name = "exportAsPngButton";
            this.exportAsPngButton.ItemClick += new ItemClickEventHandler(this.exportAsPngButton_ItemClick);
            // 
            // barManager1
            // 
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new BarItem[] { this.exportAsPngButton });
            this.barManager1.MaxItemId = 1;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = DockStyle.Top;
            this.barDockControlTop.Location = new Point(0, 0);
            this.barDockControlTop.Manager = this.barManager1;
            this.barDockControlTop.Size = new Size(503, 0);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = DockStyle.Bottom;
            this.barDockControlBottom.Location = new Point(0, 456);
            this.barDockControlBottom.Manager = this.barManager1;
            this.barDockControlBottom.Size = new Size(503, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = DockStyle.Left;
            this.barDockControlLeft.Location = new Point(0, 0);
            this.barDockControlLeft.Manager = this.barManager1;
            this.barDockControlLeft.Size = new Size(0, 456);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = DockStyle.Right;
            this.barDockControlRight.Location = new Point(503, 0);
            this.barDockControlRight.Manager = this.barManager1;
            this.barDockControlRight.Size = new Size(0, 456);
            // 
            // PlotOutputsControl
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.plotChartControl);
            this.Controls.Add(this.plotOutputsComboBox);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "PlotOutputsControl";
            this.Size = new Size(503, 456);
            ((ISupportInitialize)this.plotOutputsComboBox.Properties).EndInit();
            ((ISupportInitialize)lineSeriesView1).EndInit();
            ((ISupportInitialize)this.plotChartControl).EndInit();
            ((ISupportInitialize)this.popupMenuChart).EndInit();
            ((ISupportInitialize)this.barManager1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
#pragma warning restore IDE1006 // Naming Styles
