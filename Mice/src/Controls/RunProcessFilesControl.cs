/*
 * Keeps a list of process files in a DataTable bound to the grid and runs, re-saves or sets them
 * to learn mode one file at a time, all on the UI thread. Files are added by the Add Files and Add
 * Folder items as IDLE rows. Run loads each runnable row, starts it, then polls until evaluation
 * ends while pumping messages with Application.DoEvents, and finally grades the result from the
 * node statuses. The running and abort flags are shared between clicks of the START/STOP button: a
 * click during a run re-enters Run through DoEvents and only sets abort, which the polling loop
 * acts on. Double-clicking a row reloads that file and hands it out through OpenProcessEvt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Mice.Nodes;
using Mice.Utility.UI;
using Rennovia.Licensing;
using LicenseManager = Rennovia.Licensing.LicenseManager;

namespace Mice.Controls
{
    internal partial class RunProcessFilesControl : XtraUserControl
    {
        /// <summary>
        /// Carries the processes to open plus the file path they came from; the double-click
        /// handler always passes a one-item list and the row's path.
        /// </summary>
        internal delegate void OpenProcessEventHandler(object sender, List<MiceProcess> processList, string fileName = null);
        
        /// <summary>
        /// Raised only from jobsGridControl_DoubleClick; with no subscriber the loaded process is
        /// simply dropped.
        /// </summary>
        internal event OpenProcessEventHandler OpenProcessEvt;

        /// <summary>
        /// Assigned by SetDocument; Run and ReSave write their overall percentage into its caption
        /// after each file.
        /// </summary>
        public BaseDocument Document;
        /// <summary>
        /// One row per file with string columns file, status and progress; the grid columns bind to
        /// these names through their FieldName, and status text drives both the run logic and the
        /// cell colouring.
        /// </summary>
        DataTable jobsDataTable = new DataTable();
        ImageCollection statusImages = new ImageCollection();
        /// <summary>
        /// Status text colours picked by gridView_RowCellStyle from the prefix of the status value.
        /// </summary>
        private Color colorIdle = Color.DimGray;
        private Color colorRun = Color.White;
        private Color colorPartial = Color.FromArgb(255, 205, 34);
        private Color colorComplete = Color.LightGreen;
        private Color colorFail = Color.Crimson;
        /// <summary>
        /// running is true while Run's file loop is active; abort is set by a second START/STOP
        /// click and read only inside the evaluation polling loop.
        /// </summary>
        private bool running = false;
        private bool abort = false;


        public RunProcessFilesControl()
        {
            InitializeComponent();

            // Four round status icons are drawn in code; the last is drawn at 13 px on a slightly
            // lighter background.
            statusImages.ImageSize = new Size(10, 10);
            statusImages.Images.Add(GenerateStatusIcon(10, Color.FromArgb(180, 80, 80), Color.FromArgb(37, 37, 38)));
            statusImages.Images.Add(GenerateStatusIcon(10, Color.FromArgb(80, 170, 80), Color.FromArgb(37, 37, 38)));
            statusImages.Images.Add(GenerateStatusIcon(10, Color.FromArgb(80, 80, 80), Color.FromArgb(37, 37, 38)));
            statusImages.Images.Add(GenerateStatusIcon(13, Color.FromArgb(80, 170, 80), Color.FromArgb(45, 45, 48)));

            // These names must match the designer column FieldName values and the row["..."]
            // indexers used throughout.
            jobsDataTable.Columns.Add("file", typeof(string));
            jobsDataTable.Columns.Add("status", typeof(string));
            jobsDataTable.Columns.Add("progress", typeof(string));

            jobsGridControl.DataSource = jobsDataTable;

            // The designer hides Re-Save, Set to Re-Learn and Save and Save After 100%; only with
            // this feature are they shown, and only then is saving after a run switched on by
            // default, so without it runs never save.
            if (LicenseManager.HasFeature(LicenseManager.LicenseFeature.ProcessEditor))
            {
                reSaveButton.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                setAllLearnButtonItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                saveAfterCheckItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;

                saveAfterCheckItem.Checked = true;
            }
        }


        internal void SetDocument(BaseDocument document)
        {
            Document = document;
            // Starts at 0.0% so the caption has the same form Run uses later.
            Document.Caption = "Run Files [0.0%]";
        }


        /// <summary>
        /// Fills the circle without antialiasing, then draws a smoothed outline over it. For size
        /// 10 the ellipse box starts at column 1, row 0 and is 9 by 9 pixels; smoothing is reset
        /// before the Graphics is disposed.
        /// </summary>
        public Bitmap GenerateStatusIcon(int size, Color c, Color backColor)
        {
            Bitmap bitmap = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(backColor);
                g.FillEllipse(new SolidBrush(c), 1, 0, size - 1, size - 1);

                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawEllipse(new Pen(Color.FromArgb(50, 50, 50)), 1, 0, size - 1, size - 1);
                g.SmoothingMode = SmoothingMode.None;
            }
            return bitmap;
        }


        /// <summary>
        /// Toggles only the toolbar items; startButton is handled separately by Run and ReSave
        /// because it doubles as the STOP button.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            addFilesButtonItem.Enabled = enable;
            addFolderButtonItem.Enabled = enable;

            reSaveButton.Enabled = enable;
            saveAfterCheckItem.Enabled = enable;
            setAllLearnButtonItem.Enabled = enable;
        }


        /// <summary>
        /// Plays two roles on one button: when idle with at least one row it starts a batch, and
        /// when a batch is running it only requests an abort. When idle with no rows it does
        /// nothing.
        /// </summary>
        private void Run()
        {
            // The license is checked before starting and again before each row, so a licence
            // change mid-batch stops the loop before the next file.
            if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.MiceConvert))
            {
                Dialog.Message("Error", "License changed, you are not allowed to run process files with the current license.");
                return;
            }

            if (!running && jobsDataTable.Rows.Count > 0)
            {
                running = true;
                abort = false;
                startButton.Text = "STOP";
                EnableButtons(false);

                // The maximum is the total row count, but only rows that finish a run or were
                // already COMPLETE step the bar. For example, with 2 IDLE rows that complete, 1
                // COMPLETE row and 1 ERROR row, the bar ends at 3 of 4.
                progressBar.Properties.Maximum = jobsDataTable.Rows.Count;
                progressBar.EditValue = 0;

                foreach (DataRow row in jobsDataTable.Rows)
                {
                    if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.MiceConvert))
                    {
                        Dialog.Message("Error", "License changed, you are not allowed to run process files with the current license.");
                        break;
                    }

                    // Only IDLE and ABORTED rows are run; PARTIAL, FAILED and ERROR rows are
                    // skipped and do not step the progress bar.
                    if (row["status"].ToString() == "IDLE" || row["status"].ToString() == "ABORTED")
                    {
                        row["status"] = "RUNNING";
                        double status = 0;
                        try
                        {
                            // The using block disposes each process before the next row is loaded.
                            using (MiceProcess process = MiceProcess.Load(row["file"].ToString()))
                            {
                                process.MemoryEfficientEvaluation = true;
                                // Completion is awaited by the polling loop below, which watches
                                // Evaluating, rather than by this call.
                                process.Run();


                                row["status"] = "RUNNING";

                                System.Threading.Thread.Sleep(16);
                                int count = 0;

                                // Polls every 50 ms and forces a garbage collection after 101
                                // polls, about every five seconds of evaluation. DoEvents keeps
                                // the grid repainting and lets a STOP click re-enter Run and set
                                // abort.
                                while(process.Evaluating)
                                {
                                    System.Threading.Thread.Sleep(50);

                                    count++;
                                    if (count > 100)
                                    {
                                        GC.Collect();
                                        count = 0;
                                    }

                                    status = process.GetCompletionStatus();

                                    // On abort the process is asked to stop and the UI keeps
                                    // pumping until Aborted is true. Run then returns at once, so
                                    // later rows keep their status, and this row is marked ABORTED
                                    // so the next START retries it.
                                    if (abort)
                                    {
                                        row["status"] = "ABORTING";

                                        process.Aborting = true;

                                        while (!process.Aborted)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                            System.Threading.Thread.Sleep(50);
                                        }

                                        row["status"] = "ABORTED";

                                        running = false;
                                        abort = false;

                                        startButton.Text = "START";
                                        startButton.Enabled = true;

                                        EnableButtons(true);

                                        return;
                                    }

                                    row["progress"] = status.ToString("0.0") + "%";

                                    Application.DoEvents();
                                }

                                // Grades the run by nodes not in Ready state. For example, 2 of 5
                                // not ready gives PARTIAL, 5 of 5 gives FAILED, and a process with
                                // no nodes stays COMPLETE.
                                string processStatus = "COMPLETE";
                                int nodeCount = 0;
                                int idleCount = 0;

                                foreach (Node node in process.Nodes)
                                {
                                    nodeCount++;
                                    if (node.Status != Node.NodeStatus.Ready)
                                    {
                                        idleCount++;
                                    }
                                }

                                if (idleCount > 0)
                                {
                                    processStatus = "PARTIAL";
                                }

                                if (idleCount == nodeCount && idleCount > 0)
                                {
                                    processStatus = "FAILED";
                                }

                                // Writes back over the source file only for fully complete runs,
                                // and only when Save After 100% is checked.
                                if (saveAfterCheckItem.Checked && processStatus == "COMPLETE")
                                {
                                    process.Save(row["file"].ToString());
                                }

                                row["status"] = processStatus;
                                row["progress"] = process.GetCompletionStatus().ToString("0.0") + "%";

                                progressBar.PerformStep();

                                // Overall batch percentage. For example, EditValue 3 and Maximum 8
                                // give 37.5%.
                                double value = (int)progressBar.EditValue;
                                double max = progressBar.Properties.Maximum;
                                double percent = (value / max) * 100.0;

                                Document.Caption = "Run Files [" + percent.ToString("0.0") + "%]";
                            }

                            // About half a second of short sleeps with message pumping between
                            // files, after the process has been disposed.
                            for (int i = 0; i < 100; i++)
                            {
                                System.Threading.Thread.Sleep(5);
                                Application.DoEvents();
                            }
                        }
                        catch
                        {
                            // Any exception while loading, running or saving marks the row ERROR;
                            // the bar is not stepped and the loop moves on to the next row.
                            row["status"] = "ERROR";
                            continue;
                        }
                    }
                    else if (row["status"].ToString() == "COMPLETE")
                    {
                        progressBar.PerformStep();
                    }
                
                }

                // Reached when the loop ends normally or breaks on a licence change; the abort
                // path returns earlier and restores the same state itself.
                running = false;
                abort = false;
                EnableButtons(true);

                startButton.Text = "START";
                startButton.Enabled = true;
            }
            else if (running)
            {
                // Only flags the abort and disables the button; the polling loop re-enables it
                // once the process reports Aborted.
                abort = true;
                startButton.Enabled = false;
            }
        }


        /// <summary>
        /// With learn false, loads and re-saves every file that loads without error. With learn
        /// true, it asks for confirmation first and then saves only files that contained at least
        /// one assert node after switching those nodes to learn mode. It does nothing while a run
        /// is active, and START is disabled for the whole pass.
        /// </summary>
        private void ReSave(bool learn)
        {
            if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.MiceConvert))
            {
                Dialog.Message("Error", "License changed, you are not allowed to run process files with the current license.");
                return;
            }

            if (learn)
            {
                if (!Dialog.Ask("Really?!", "Are you sure you want to set all assert nodes to learn mode? this might ruin the tests or make you miss a truly failed test."))
                {
                    return;
                }
            }

            int saveCount = 0;
            if (!running && jobsDataTable.Rows.Count > 0)
            {
                EnableButtons(false);

                startButton.Enabled = false;

                progressBar.Properties.Maximum = jobsDataTable.Rows.Count;
                progressBar.EditValue = 0;

                foreach (DataRow row in jobsDataTable.Rows)
                {
                    if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.MiceConvert))
                    {
                        Dialog.Message("Error", "License changed, you are not allowed to run process files with the current license.");
                        break;
                    }

                    try
                    {
                        // A file that loads with LoadError set is reported and left unchanged on
                        // disk.
                        MiceProcess process = MiceProcess.Load(row["file"].ToString());

                        if (!process.LoadError)
                        {
                            if (learn)
                            {
                                bool isAssert = false;
                                foreach (Node node in process.Nodes)
                                {
                                    // This is an exact type match, so subclasses of NodeAssertImage4DFloat are
                                    // not switched to learn mode.
                                    if (node.GetType() == typeof(NodeAssertImage4DFloat))
                                    {
                                        (node as NodeAssertImage4DFloat).Learn = true;
                                        isAssert = true;
                                    }
                                }

                                if (isAssert)
                                {
                                    process.Save(row["file"].ToString());
                                    saveCount++;
                                }
                            }
                            else
                            {
                                process.Save(row["file"].ToString());
                                saveCount++;
                            }
                        }
                        else
                        {
                            Dialog.Message("Error", "Failed to load/save file: " + row["file"].ToString());
                        }
                    }
                    catch
                    {
                        Dialog.Message("Error", "Failed to load/save file: " + row["file"].ToString());
                    }

                    // Unlike Run, every row steps the bar, including failures, so the bar reaches
                    // its maximum unless the licence check breaks the loop.
                    progressBar.PerformStep();

                    double value = (int)progressBar.EditValue;
                    double max = progressBar.Properties.Maximum;
                    double percent = (value / max) * 100.0;

                    Document.Caption = "Save Files [" + percent.ToString("0.0") + "%]";

                    System.Windows.Forms.Application.DoEvents();
                }

                // The denominator is the total row count, so files that failed or had no assert
                // nodes show up as the difference.
                if (!learn)
                {
                    Dialog.Message("Save", "Saved " + saveCount + " of " + jobsDataTable.Rows.Count + " process files.");
                }
                else
                {
                    Dialog.Message("Learn and Save", "Saved " + saveCount + " of " + jobsDataTable.Rows.Count + " process files that contained assert nodes.");
                }

                EnableButtons(true);

                startButton.Enabled = true;
            }
        }


        /// <summary>
        /// Colours only the status column. ABO matches both ABORTING and ABORTED, and ERROR,
        /// ABORT*, MISS* and FAILED all share colorFail; a null value or an unmatched prefix keeps
        /// the default colour.
        /// </summary>
        private void gridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.Column.FieldName != "status")
            {
                return;
            }

            string value = (string)e.CellValue;

            if (value != null)
            {
                if (value.StartsWith("ID"))
                {
                    e.Appearance.ForeColor = colorIdle;
                }
                else if (value.StartsWith("RUN"))
                {
                    e.Appearance.ForeColor = colorRun;
                }
                else if (value.StartsWith("PAR"))
                {
                    e.Appearance.ForeColor = colorPartial;
                }
                else if (value.StartsWith("COMP"))
                {
                    e.Appearance.ForeColor = colorComplete;
                }
                else if (value.StartsWith("FAI"))
                {
                    e.Appearance.ForeColor = colorFail;
                }
                else if (value.StartsWith("ERR"))
                {
                    e.Appearance.ForeColor = colorFail;
                }
                else if (value.StartsWith("ABO"))
                {
                    e.Appearance.ForeColor = colorFail;
                }
                else if (value.StartsWith("MISS"))
                {
                    e.Appearance.ForeColor = colorFail;
                }
            }
        }


        private void startButton_Click(object sender, EventArgs e)
        {
            Run();
        }


        /// <summary>
        /// Each selected file becomes an IDLE row at 0.0%. Paths are not checked for duplicates, so
        /// a file added twice is run once per row.
        /// </summary>
        private void addFilesButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            XtraOpenFileDialog openFileDialog = new XtraOpenFileDialog();
            openFileDialog.Filter = "MICE (.ice)|*.ice|All Files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = true;


            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    DataRow row = jobsDataTable.NewRow();
                    row["file"] = openFileDialog.FileNames[i];
                    row["status"] = "IDLE";
                    row["progress"] = "0.0%";

                    jobsDataTable.Rows.Add(row);
                }
            }
        }


        /// <summary>
        /// Searches the chosen folder and all its subfolders for .ice files. GetFiles builds the
        /// whole list before any row is added, so an I/O or access failure adds no rows and only
        /// shows the error text.
        /// </summary>
        private void addFolderButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            string folderPath;
            if (Dialog.SelectFolder(out folderPath))
            {
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(folderPath);

                    foreach (FileInfo file in directory.GetFiles("*.ice", SearchOption.AllDirectories))
                    {
                        DataRow row = jobsDataTable.NewRow();
                        row["file"] = file.FullName;
                        row["status"] = "IDLE";
                        row["progress"] = "0.0%";

                        jobsDataTable.Rows.Add(row);
                    }
                }
                catch(Exception ex)
                {
                    Dialog.Message("Error", ex.Message);
                }
            }
        }

        private void reSaveButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ReSave(false);
        }

        private void setAllLearnButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ReSave(true);
        }

        /// <summary>
        /// Hit-tests the current mouse position, so only double-clicks on a row open a file. The
        /// file is loaded again from disk rather than reused from a run, and it is passed to
        /// subscribers of OpenProcessEvt.
        /// </summary>
        private void jobsGridControl_DoubleClick(object sender, EventArgs e)
        {
            GridView gridView = jobsGridControl.FocusedView as GridView;
            Point ptClick = jobsGridControl.PointToClient(Control.MousePosition);
            GridHitInfo info = gridView.CalcHitInfo(ptClick);

            if (info.InRow || info.InRowCell)
            {
                DataRow row = ((DataRowView)gridView.GetRow(info.RowHandle)).Row;
                
                MiceProcess processItem = MiceProcess.Load(row["file"].ToString());
                OpenProcessEvt?.Invoke(this, new List<MiceProcess>() { processItem }, row["file"].ToString());
            }
        }
    }
}
