/*
 * Copies series names from one data connection onto matching series in another, matched by series
 * instance UID. Once the form is shown, both managers are opened, every source series row is read,
 * and each is renamed on the target while counting attempts and successes. The loop pumps UI
 * messages now and then so the labels, progress bar and stop button stay live. The stop button and
 * closing the form both set a shared flag that the loop checks after each row.
 */
using DevExpress.XtraEditors;
using Mice.Utility.DataManagement;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;

namespace Mice.Forms
{
    internal partial class BatchRenameForm : XtraForm
    {
        /// <summary>
        /// The first connection receives the names and the second supplies them.
        /// </summary>
        public BatchRenameForm(DataConnection renameToConnection, DataConnection renameFromConnection)
        {
            RenameConnection = renameToConnection;
            RenameFromConnection = renameFromConnection;
            InitializeComponent();

        }

        protected override void OnShown(EventArgs e)
        {
            // The whole rename runs here on the UI thread, so the form responds only during the
            // DoEvents calls.
            RenameFromDB();
        }

        private void RenameFromDB()
        {
            try
            {

                DataManager rename = RenameConnection.GetManager();
                DataManager renameFrom = RenameFromConnection.GetManager();

                rename.OpenConnection();
                renameFrom.OpenConnection();

                SetStatus("Indexing series..");

                var tab = renameFrom.GetSeries();

                // Maximum is the row count, so setting EditValue to processed fills the bar once
                // every row is done.
                progressBarControl1.Properties.Maximum = tab.Rows.Count;
                seriesLabel.Text = "Series: " + tab.Rows.Count;

                SetStatus("Processing..");

                simpleButton1.Enabled = true;
                Stopwatch st = new Stopwatch();
                st.Start();

                foreach (DataRow dr in tab.Rows)
                {
                    processed++;

                    if (rename.RenameSeriesByUID(dr["SeriesInstanceUID"].ToString(), dr["SeriesName"].ToString()))
                        renamed++;



                    // Refreshes at most about every 500 ms, for example after a row that ends 600
                    // ms since the last refresh.
                    if (st.ElapsedMilliseconds > 500)
                    {
                        st.Stop();

                        processedLabel.Text = "Processed: " + processed;
                        renamedLabel.Text = "Renamed: " + renamed; ;
                        progressBarControl1.EditValue = processed;
                        Application.DoEvents();
                        st.Restart();
                    }

                    // A stop click is only seen during DoEvents, so the loop ends after the
                    // current row's rename.
                    if (abort)
                        break;
                }

                simpleButton1.Enabled = false;
                processedLabel.Text = "Processed: " + processed;
                renamedLabel.Text = "Renamed: " + renamed; ;
                progressBarControl1.EditValue = processed;

                SetStatus("Done..");



                renameFrom.CloseConnection();
                rename.CloseConnection();

            }
            catch (Exception ex)
            {
                simpleButton1.Enabled = false;
                statusLabel.Text = "Error..";
                Utility.UI.Dialog.Message("Batch rename", ex.Message);
            }


        }


        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            abort = true;
        }

        protected void SetStatus(string text)
        {
            // DoEvents lets the new text paint before the next blocking call.
            statusLabel.Text = text.Trim();
            Application.DoEvents();
        }

        private int processed = 0;
        private int renamed = 0;

        private bool abort = false;

        private DataConnection RenameConnection;
        private DataConnection RenameFromConnection;

        private void simpleButton1_Click(object sender, EventArgs e)
        {
            abort = true;
        }
    }
}
