/*
 * Runs a batch DICOM de-identification from this dialog. The START/STOP button either starts Run
 * on the UI thread or sets an abort flag, which Run checks after each file. Run builds a tag
 * scheme from the Basic scheme plus the checkbox options. It then anonymizes every file under the
 * source folder and saves it in a per-patient, per-series folder under the destination.
 * Application.DoEvents keeps the window responsive, so a second click or a close can set abort
 * while Run is still inside the button handler. After a run, the patient ID keys the anonymizer
 * collected can be written to a text file.
 */
using Dicom.IO.Writer;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static Mice.Utility.IO.Dicom.DicomAnonymizerScheme;

namespace Mice.Forms
{
    internal partial class AnonymizerForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// One instance serves the form for its whole lifetime; SetEnable and savePatKeys_Click
        /// read its KeysPatientID mapping after a run.
        /// </summary>
        private readonly Utility.IO.Dicom.DicomAnonymizer anonymizer =
            new Utility.IO.Dicom.DicomAnonymizer();


        /// <summary>
        /// Times one reporting interval at a time; Run restarts it after each UI update, so its
        /// elapsed time is the length of the latest interval.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch sw =
            new System.Diagnostics.Stopwatch();

        public bool IsShown;

        /// <summary>
        /// abort is set by the STOP click or by closing the form and is checked once per file;
        /// started is true while Run is on the stack.
        /// </summary>
        private bool abort,
                     started;

        /// <summary>
        /// tempProcessed holds the processed count at the previous UI update, and timeCount counts
        /// updates since the last time-left estimate.
        /// </summary>
        private int processed,
                    tempProcessed,
                    failed,
                    timeCount,
                    numFiles;

        /// <summary>
        /// Speeds measured per interval, which are averaged to estimate the remaining time.
        /// </summary>
        private readonly List<double> timeQueue =
            new List<double>();

        public AnonymizerForm()
        {
            InitializeComponent();
        }

        protected void SetStatus(string text)
        {
            // DoEvents lets the label repaint even though the caller keeps the UI thread busy.
            statusLabel.Text = text.Trim();
            Application.DoEvents();
        }

        private void SetEnable(bool enable)
        {
            keepSDEdit.Enabled = enable;
            keepBValEdit.Enabled = enable;
            keepPWeightEdit.Enabled = enable;
            destEdit.Enabled = enable;
            sourceEdit.Enabled = enable;
            simpleButton1.Enabled = enable;
            simpleButton2.Enabled = enable;

            // savePatKeys starts disabled and is only touched once the anonymizer holds at least
            // one key, so it stays disabled until a run has recorded a patient.
            if (anonymizer.KeysPatientID.Count > 0)
            {
                savePatKeys.Enabled = enable;
            }
        }

        private void Run()
        {
            try
            {
                var source = sourceEdit.Text;
                var dest = destEdit.Text;

                if (!Directory.Exists(dest))
                {
                    Directory.CreateDirectory(dest);
                }

                // Each option the user checks below sets TagAction.None on its tags in this
                // scheme.
                var scheme = Utility.IO.Dicom.DicomAnonymizerScheme.Basic;


                if (keepPWeightEdit.Checked)
                {
                    scheme.SetTagAction(Dicom.DicomTag.PatientWeight, TagAction.None);
                }

                if (keepSDEdit.Checked)
                {
                    scheme.SetTagAction(Dicom.DicomTag.SeriesDescription, TagAction.None);
                }

                if (keepBValEdit.Checked)
                {
                    // The B-Values option sets all four of these tags together.
                    scheme.SetTagAction(Dicom.DicomTag.Parse("0043,107F"), TagAction.None);
                    scheme.SetTagAction(Dicom.DicomTag.Parse("0019,100C"), TagAction.None);
                    scheme.SetTagAction(Dicom.DicomTag.Parse("0018,9087"), TagAction.None);
                    scheme.SetTagAction(Dicom.DicomTag.Parse("0043,1039"), TagAction.None);
                }

                SetStatus("Indexing files..");

                // Every file in every subfolder is taken, whatever its extension; files that fail
                // to open are counted as failed.
                var files = Directory.GetFiles(source, "*.*", SearchOption.AllDirectories);

                progressBarControl1.Properties.Maximum = files.Length;
                numFiles = files.Length;

                filesLabel.Text = "Files: " + files.Length;

                SetStatus("Processing..");

                sw.Start();

                foreach (var f in files)
                {
                    processed++;

                    try
                    {
                        var file = Dicom.DicomFile.Open(f);
                        // The PatientID is read before anonymization and passed to SetPatientData;
                        // it is read again afterwards to build the output path. Modality is
                        // captured here and defaults to "NA".
                        var pat = file.Dataset.Get(Dicom.DicomTag.PatientID, "");
                        var modality = file.Dataset.Get(Dicom.DicomTag.Modality, "NA");

                        anonymizer.Anonymize(file.Dataset, scheme);
                        anonymizer.Anonymize(file.FileMetaInfo, scheme);

                        anonymizer.SetPatientData(pat, file.Dataset, scheme.PatIDLength);

                        pat = file.Dataset.Get(Dicom.DicomTag.PatientID, "");

                        // Output layout: dest/<PatientID after
                        // SetPatientData>/<SeriesInstanceUID>/<modality>.<SOPInstanceUID>.dcm.
                        var path = Path.Combine(dest, pat, file.Dataset.Get(Dicom.DicomTag.SeriesInstanceUID, ""));

                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }

                        file.Save(Path.Combine(path, modality + "." + file.Dataset.Get(Dicom.DicomTag.SOPInstanceUID, "") + ".dcm"));
                    }
                    catch (Exception)
                    {
                        // Any exception from opening, anonymizing or saving counts this file as
                        // failed, and the loop moves on.
                        failed++;
                    }
                    finally
                    {
                        // This sits in finally so that failed files also trigger the update. The
                        // UI is refreshed only once more than 500 ms have passed since the last
                        // refresh.
                        if (sw.ElapsedMilliseconds > 500)
                        {
                            sw.Stop();
                            timeCount++;

                            processedLabel.Text = "Processed: " + processed.ToString();
                            failedLabel.Text = "Failed: " + failed.ToString();

                            // Example: processed 1200, tempProcessed 1000, interval 0.52 s gives
                            // about 384.6 f/s.
                            var speed = (processed - tempProcessed) / sw.Elapsed.TotalSeconds;

                            speedLabel.Text = "Speed: " + speed.ToString("0.0") + " f/s";

                            timeQueue.Add(speed);

                            // Once the list reaches 500 entries the oldest is dropped, so the
                            // average covers at most the last 499 intervals.
                            if (timeQueue.Count >= 500)
                            {
                                timeQueue.RemoveAt(0);
                            }

                            // timeCount is incremented before this test, so the estimate is
                            // recomputed on every sixth update.
                            if (timeCount > 5)
                            {
                                timeCount = 0;

                                double val = timeQueue.Average();
                                string timeRate = "--";

                                if (val > 0)
                                {
                                    // Example: numFiles 10000, processed 4000 and an average of
                                    // 200 f/s give 30 s, which shows as "30s". An estimate of 1000
                                    // days or more leaves "--".
                                    var ts = TimeSpan.FromSeconds((numFiles - processed) / val);

                                    if (ts.Days < 1000)
                                    {
                                        if (ts.Days > 0)
                                        {
                                            timeRate = ts.ToString(@"d\d\ h\h\ m\m");
                                        }
                                        else if (ts.Hours > 0)
                                        {
                                            timeRate = ts.ToString(@"h\h\ m\m");
                                        }
                                        else if (ts.Minutes > 0)
                                        {
                                            timeRate = ts.ToString(@"m\m\ s\s");
                                        }
                                        else
                                        {
                                            timeRate = ts.ToString(@"s\s");
                                        }
                                    }
                                }

                                timeLeftLabel.Text = "Time Left: " + timeRate;
                            }

                            progressBarControl1.EditValue = processed;

                            tempProcessed = processed;

                            sw.Restart();

                            // This is where a STOP click or a form close gets processed and sets
                            // abort.
                            Application.DoEvents();
                        }
                    }

                    if (abort)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }

            // Reached when the loop finishes or is aborted, and also when an exception outside the
            // per-file handler, such as a bad source folder, is swallowed above; the labels then
            // show the final counts.
            sw.Stop();

            processedLabel.Text = "Processed: " + processed.ToString();
            failedLabel.Text = "Failed: " + failed.ToString();
            speedLabel.Text = "Speed: 0 f/s";
            timeLeftLabel.Text = "Time Left: --";
            progressBarControl1.EditValue = processed;

            Application.DoEvents();
        }

        private void simpleButton3_Click(object sender, EventArgs e)
        {
            if (!started)
            {
                SetEnable(false);

                started = true;

                simpleButton3.Text = "STOP";

                processed = 0;
                failed = 0;
                numFiles = 0;
                tempProcessed = 0;
                timeQueue.Clear();

                progressBarControl1.EditValue = 0;
                speedLabel.Text = "Speed: 0 f/s";

                // Run blocks this handler until the run ends; a second click arrives through
                // DoEvents inside Run and takes the else branch.
                Run();

                started = false;
                abort = false;

                simpleButton3.Text = "START";
                simpleButton3.Enabled = true;

                SetEnable(true);
            }
            else
            {
                abort = true;
                // The button stays disabled until Run returns, and then it is re-enabled below.
                simpleButton3.Enabled = false;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            IsShown = true;
        }

        private void AnonymizerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (started)
            {
                // Closing is not cancelled; the loop stops at its next abort check.
                abort = true;
            }
        }

        private void simpleButton1_Click(object sender, EventArgs e)
        {
            if (Utility.UI.Dialog.SelectFolder(out var sel))
            {
                sourceEdit.Text = sel;
            }
        }

        private void simpleButton2_Click(object sender, EventArgs e)
        {
            if (Utility.UI.Dialog.SelectFolder(out var sel))
            {
                destEdit.Text = sel;
            }
        }

        private void savePatKeys_Click(object sender, EventArgs e)
        {
            if (Utility.UI.Dialog.Ask("Save Patient Keys",
                "This will save a text file containing patient ID's before and after anonymization. Are you sure you want to continue?",
                "Yes", "No"))
            {
                if (Utility.UI.Dialog.SaveFile(new[] { "*.txt" }, out var saveFile))
                {
                    var sb = new StringBuilder();

                    foreach (var key in anonymizer.KeysPatientID)
                    {
                        // Each line holds a key followed by the first element of its value list.
                        sb.AppendLine(key.Key + " => " + key.Value[0]);
                    }

                    File.WriteAllText(saveFile.FullName, sb.ToString());
                }
            }
        }
    }
}
