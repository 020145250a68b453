/*
 * A dialog that gathers settings for sound-level statistics and then does one of two things. The
 * settings are frequency weighting, statistics interval, an optional short Leq interval, EL-215 or
 * EL-316 layout, and percentiles. In DATA_GATHER mode, OK writes the choices into a caller's
 * request struct and closes. In CONVERTER mode, OK asks for a session folder and a base CSV name,
 * then starts a BackgroundWorker on build_stats_file. That worker feeds each 16-byte level record
 * into a native meter. At each interval boundary it writes a row through write_stats_row or
 * write_leq_row, and after CSV_MAX_LINES rows these roll over to numbered files through
 * file_reopen and file_open. The UI thread sets the percentile buffers, counters and m_baseFile
 * before RunWorkerAsync, and the worker then reads and updates them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace rem_app
{
	/// <summary>
	/// Summary description for el_conversion.
	/// </summary>
	
public partial class el_conversion : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
        private System.Windows.Forms.GroupBox grp_freq_weight;
        private System.Windows.Forms.RadioButton rad_c_weight;
        private System.Windows.Forms.RadioButton rad_a_weight;
        private System.Windows.Forms.GroupBox grp_convert_to;
        private System.Windows.Forms.RadioButton rad_316_style;
        private System.Windows.Forms.RadioButton rad_215_style;
        private System.Windows.Forms.Label lbl_interval;
        private System.Windows.Forms.ComboBox cmb_interval;
        private System.Windows.Forms.ComboBox cmb_short_leq_interval;
        private System.Windows.Forms.Label lbl_short_leq;
        private System.Windows.Forms.GroupBox grp_short_leq;
        private System.Windows.Forms.CheckBox chk_leq_enable;
        private System.Windows.Forms.GroupBox grp_percentiles;
        private System.Windows.Forms.Button btn_default;
        private System.Windows.Forms.TextBox percentile5;
        private System.Windows.Forms.TextBox percentile6;
        private System.Windows.Forms.TextBox percentile7;
        private System.Windows.Forms.TextBox percentile8;
        private System.Windows.Forms.TextBox percentile4;
        private System.Windows.Forms.TextBox percentile3;
        private System.Windows.Forms.TextBox percentile2;
        private System.Windows.Forms.TextBox percentile1;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.FolderBrowserDialog folder_dialog;
        private System.ComponentModel.BackgroundWorker wrk_conversion_worker;
        private System.Windows.Forms.ProgressBar conversion_progress;
        private System.Windows.Forms.Label lbl_timer;
        private System.Windows.Forms.Timer timer_1s;
        // SessInfo Input Variables
        private freq_weight_type m_freq_weight;             // used for setting Meas Type
        /// <summary>
        /// Minutes per statistics row, except that 60 minutes is stored as INTERVAL_60MIN, whose
        /// value is 0 (btn_ok_Click uses minutes % 60).
        /// </summary>
        private interval_type m_interval;              //  Set by Interval combobox
        private unsafe sbyte* m_selected_interval; // used for converting from hours/mins to milli-seconds HEX
        // Output Variables
        private convert_to_type m_output_format;    // set by radio buttons
        /// <summary>
        /// 7 for EL-215 and 8 for EL-316, set only in set_percentiles. It bounds every loop over
        /// the 8-float percentile buffers.
        /// </summary>
        private UInt32 m_numb_percentiles;
        /// <summary>
        /// Native 32-byte block (8 floats) allocated in init_form and freed in Dispose. It holds
        /// the percentiles as typed, e.g. 90 for L90, not as fractions.
        /// </summary>
        private unsafe float* m_percentiles;       // set by user inputs on form at opening
        /// <summary>
        /// Filled by SlmGetPercentiles for each statistics row, one level per requested percentile,
        /// in the same order as m_percentiles.
        /// </summary>
        private unsafe float* m_return_percentiles;     // used to output actual percentiles returned by STATSx
        private bool m_leq_enabled;             // defaulted false set by checkbox
        /// <summary>
        /// Seconds per short Leq row, with 60 seconds stored as LEQ_60SEC, whose value is 0.
        /// </summary>
        private leq_interval_type m_leq_interval;  // defaulted 60sec  - set by text box if enabled
        /// <summary>
        /// Has the .csv extension and any _stats or _leq suffix stripped. file_open rebuilds each
        /// output name from it as base + suffix + file number + .csv.
        /// </summary>
        private string m_baseFile;   // Base file name. Same as what user enters in export dialog-box.
        /// <summary>
        /// Created and freed inside build_stats_file and null outside it. write_stats_row and
        /// file_reopen work on it while the worker runs.
        /// </summary>
        private unsafe CFile* m_fileStats;  // Output CSV file for Stats.  
        private unsafe CFile* m_fileLeq;    // Output CSV file for Leq.  
        private unsafe CFile* m_fileStats_bp;      // Used with percentile 3rd Band.
        private unsafe CFile* m_fileLeq_bp;
        private string m_suffixStats;     // Suffix added to the end of Stats files.
        private string m_suffixLeq;       // Suffix added to the end of Leq files.
        private string m_suffixBp;        // Suffix used in calling ASurveyor percentile band function.
        private string m_suffixBpUsed;    // Suffix that actually had STATS recorded for this percentiles
        private unsafe std.basic_string* m_bandDescription;     // Band description for suffixBpUsed.
        private form_mode m_form_mode;   // used to identify if call from ASurveyor Data-Gather or Session Converter
        private unsafe msgs.stat_download_message* req_params;   // used if call from ASurveyor (required percentiles sent)
        /// <summary>
        /// Boxed DateTime taken when a conversion starts. timer_1s_tick unboxes it to show the
        /// elapsed time.
        /// </summary>
        private ValueType m_elapsed;               // Processed Time.  Timestamped start/end of each stat/leq file for conversion report.
        /// <summary>
        /// Incremented before each row is written. Header lines are not counted. Once it passes
        /// CSV_MAX_LINES the file is closed and file_open continues in the next numbered file.
        /// </summary>
        private UInt32 m_stats_lines;         // current row index for open stats file
        private UInt32 m_stats_file;          // index appended to stats file if overlapping filesize limit
        private UInt32 m_leq_lines;           // current row index for open leq file
        private UInt32 m_leq_file;            // index appended to leq file if overlapping filesize limit
        /// <summary>
        /// Name of the statistics file currently open, recomputed by file_open at every rollover.
        /// </summary>
        private string m_strStatsFile;        // Stats file used in ASurveyor to display in Spectrum-viewer. One always generated.
        /// <summary>
        /// Points into the CSessionInfo owned by build_stats_file and is set to null when that
        /// method ends. file_open reads the session name and start from it, so it must be set
        /// before any file is opened.
        /// </summary>
        private unsafe CSessionInfo.structSessInfo* m_pSessionInfo;  // pointer to session to be converted
        private bool m_inm;            // Send to output file whether the measurement is inm or spl measurement.

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected unsafe override void Dispose( bool disposing )
		{
			// Native buffers are freed only on an explicit Dispose, never from a finalizer pass.
			if( disposing )
			{
                sbyte* pStr;
                float* pPerc;
                
				if(components != null)
				{
					components.Dispose();
				}

                pPerc = m_percentiles;
                if (pPerc != null)
                {
                    // Each pointer is set to null after it is freed, so a second Dispose call
                    // skips the delete.
                    Module1.delete((void*)pPerc, 4u);
                    m_percentiles = null;
                }
                pPerc = m_return_percentiles;
                if (pPerc != null)
                {
                    Module1.delete((void*)pPerc, 4u);
                    m_return_percentiles = null;
                }
                pStr = m_selected_interval;
                if (pStr != null)
                {
                    Module1.delete((void*)pStr, 1u);
                    m_selected_interval = null;
                }
                GC.KeepAlive(this);
			}
			base.Dispose( disposing );
		}
        /// <summary>
        /// While the worker is idle this just closes the form. During a conversion it only requests
        /// cancellation. The worker checks CancellationPending once per record, and
        /// wrk_conversion_worker_completed then reports the cancel.
        /// </summary>
        unsafe private void btn_cancel_Click(object sender, System.EventArgs e)
        {
            // could be busy with the worker thread doing conversion
            if (wrk_conversion_worker.IsBusy != true)
                Close(); // just close if no file conversion active

            else
            {   // concurrent thread run - cancel.  Will cancel and close form when
                // the worker thread responds to CancelAsync
                wrk_conversion_worker.CancelAsync();
                // Stops repeated cancel requests. set_converting(false) enables the button again
                // when the worker finishes.
                btn_cancel.Enabled = false; // disable cancel button
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Overwrites whatever the user typed with the defaults for the format currently selected.
        /// </summary>
        unsafe private void btn_default_Click(object sender, System.EventArgs e)
        {
            set_percentiles();
        }

        /// <summary>
        /// Flips the combo's state instead of reading chk_leq_enable.Checked. This works because
        /// both start off, and because set_converting(false) re-syncs the combo from Checked.
        /// </summary>
        unsafe private void leq_check_click(object sender, System.EventArgs e)
        {
            // if cmb previously disabled it is being enabled, etc.
            cmb_short_leq_interval.Enabled = !cmb_short_leq_interval.Enabled;
            GC.KeepAlive(this);
            }

        /// <summary>
        /// Shared Click handler of both format radio buttons. Changing format resets the percentile
        /// count and the typed values to that format's defaults.
        /// </summary>
        unsafe private void set_output_file_type(object sender, System.EventArgs e)
        {
            if (rad_316_style.Checked == true)
            {
                m_output_format = convert_to_type.EL_316_FORMAT;
            }
            else
            {
                m_output_format = convert_to_type.EL_215_FORMAT;
            }
            set_percentiles();
            // sets m_percentiles and m_numb_percentiles and number of bands
        }

        /// <summary>
        /// ProgressBar.Value throws outside Minimum..Maximum, so the reported value is clamped
        /// first. For example, 600 records done against a session record count of 0 gives 600*100/1
        /// = 60000, which is shown as the bar's Maximum.
        /// </summary>
        unsafe private void wrk_conversion_worker_progress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            int val = e.ProgressPercentage;
            if (val > conversion_progress.Maximum)
                val = conversion_progress.Maximum;
            if (val < conversion_progress.Minimum)
                val = conversion_progress.Minimum;
            conversion_progress.Value = val;

            GC.KeepAlive(this);
        }
        /// <summary>
        /// Runs on the UI thread. The controls are enabled again before any message box appears,
        /// whatever the outcome.
        /// </summary>
        unsafe private void wrk_conversion_worker_completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            set_converting(false);

            // Error and Cancelled must be checked before e.Result is read, because Result throws
            // when the worker raised an exception or was cancelled. A missing session.txt, for
            // example, arrives here as a FileNotFoundException message.
            if (e.Error != null)
                Module1.ShowErrorBox(e.Error.Message);
            else if (e.Cancelled)
            {
                MessageBox.Show(@"Conversion Cancelled", 
                    @"Error", MessageBoxButtons.OK);
            }
            else
            {
                // Holds the error count set at the end of build_stats_file.
                Int32 n_errors = (int)e.Result;
                MessageBox.Show(@"Conversion Completed with " + n_errors + " Errors.",
                    @"Completed", MessageBoxButtons.OK);
            }
            GC.KeepAlive(this);
        }

 
        /// <summary>
        /// Returns true only when the folder dialog ends with OK. The chosen
        /// folder_dialog.SelectedPath is then passed to the worker as its argument.
        /// </summary>
        unsafe private bool get_directories()
        {
            // Dispalys folder dialog boxes for source/destination of el conversion
            // These are always sessions
            bool bRet = true;

            folder_dialog.ShowNewFolderButton = false;
            bRet = (folder_dialog.ShowDialog() == DialogResult.OK) ? true : false;
            
            
            GC.KeepAlive(this);
            return (bRet);
        }

        /// <summary>
        /// Example: name "C:\d\run_stats.csv", suffix "_stats", ext ".csv", file 2 gives "C:\d\run"
        /// + "_stats" + "2" + ".csv". With file 0 no number is inserted, giving
        /// "C:\d\run_stats.csv".
        /// </summary>
        private string cleanFilename(string name, string suffix, string ext, UInt32 file)
        {
            string strLine = name.ToString();
            string fileInt = (file != 0) ? file.ToString() : null;

            // Remove suffix if previously added (i.e. adding _stats to automatically added stats extensions)
            if (suffix != null)
            {
                if (strLine.Contains(suffix))
                {
                    // Remove(IndexOf) drops everything from the first match onward, and the search
                    // runs over the whole path string.
                    strLine = strLine.Remove(strLine.IndexOf(suffix));
                }
            }

            // Remove the extension if there already.  
            if (ext != null)
            {
                if (strLine.Contains(ext))
                {
                    strLine = strLine.Remove(strLine.IndexOf(ext));
                }
            }
            // Re-apply {suffix+file+ext} extension.
            string str = strLine + suffix + fileInt + ext;

            GC.KeepAlive(this);
            return (str);
        }

        /// <summary>
        /// Closes only the file whose row counter has passed CSV_MAX_LINES. file_open then reopens
        /// whichever file is closed, moving it to its next number.
        /// </summary>
        unsafe private bool file_reopen(CFile* pStatsFile, CFile* pLeqFile)
        {
            if (m_stats_lines > CSV_MAX_LINES)                  
               Module1.CFileClose(pStatsFile);            // (2) Redress Stat's file lines reached flush and close

            if (m_leq_lines > CSV_MAX_LINES)
               Module1.CFileClose(pLeqFile);               // (2) Redress Leq's file lines reached flush and close

            GC.KeepAlive(this);
            return file_open(pStatsFile, pLeqFile, m_baseFile);  // redress m_stats_lines and m_stats_file (+1) and append filename and open all files.
        }

        /// <summary>
        /// All row and file counters are reset before the dialog opens, so numbering starts again
        /// from the unnumbered file even if the user cancels.
        /// </summary>
        unsafe private bool file_get_base(CFile* pStatsFile, CFile* pLeqFile)
        {
            string new_filename;
            bool bRet = false;

            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = @"CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.Title = @"Enter location to save STATISTICS file";
                m_stats_lines = 0;
                m_stats_file = 0;
                m_leq_lines = 0;
                m_leq_file = 0;

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Example: the user enters "C:\d\run_stats.csv". Stripping ".csv" gives
                    // "C:\d\run_stats", and stripping "_stats" below gives the base "C:\d\run".
                    new_filename = cleanFilename(saveFileDialog.FileName, null, @".csv", 0);
                    m_baseFile = new_filename;
                    // Remove suffix for stats to get the base name.
                    if (new_filename.Contains(m_suffixStats))
                    {
                        m_baseFile = m_baseFile.Remove(m_baseFile.IndexOf(m_suffixStats));
                    }

                    // Remove suffix for leq to get the base name.
                    if (m_baseFile.Contains(m_suffixLeq) == true)
                    {
                        m_baseFile = m_baseFile.Remove(m_baseFile.IndexOf(m_suffixLeq));
                    }

                    bRet = true;
                }
                GC.KeepAlive(this);
            }
            return (bRet);
        }

        /// <summary>
        /// A boundary is only possible on a record at an exact whole minute (second 0, millisecond
        /// 0).
        /// </summary>
        unsafe private bool reached_stat_interval(_SYSTEMTIME* time, uint interval)
        {
            bool bRet = false;

            if ((time->wSecond == 0) && (time->wMilliseconds == 0))  // Force new interval if/when times synch
            {
                // INTERVAL_60MIN is 0, and taking minute % 0 would throw, so hourly rows close
                // only at minute 0. Otherwise, with a 15-minute interval, minute 45 is a boundary
                // and minute 50 is not.
                if (interval == (uint)interval_type.INTERVAL_60MIN)                      // 60 min interval
                    bRet = (time->wMinute == 0) ? true : false;
                else            
                    bRet = ((time->wMinute % interval) == 0);
            }
            
            return (bRet);
        }

        /// <summary>
        /// Short Leq boundaries need millisecond 0. LEQ_60SEC is 0, so it is handled separately and
        /// closes a row at second 0.
        /// </summary>
        unsafe private bool reached_leq_interval(_SYSTEMTIME* time, uint interval)
        {
            bool bRet = false;

            if (time->wMilliseconds == 0) // Force new interval if/when times synch
            {
                if (interval == (uint)leq_interval_type.LEQ_60SEC)                      // 1 min interval
                    bRet = (time->wSecond == 0) ? true : false;
                else 
                    bRet = (((uint)((time->wHour * 60 + time->wMinute) * 60 + time->wSecond)) % interval) == 0;
            }

            return (bRet);
        }

 
        /// <summary>
        /// Checks the first m_numb_percentiles values for non-decreasing order. Equal neighbours
        /// pass.
        /// </summary>
        unsafe private bool is_sorted(float* sorted_array)
        {
// If sorted return true
	        bool bRet = true;
	        UInt32 i=0;
	        UInt32 last = m_numb_percentiles-1;
            
	        while ((bRet == true)&&(i < last))
	        {
		        // Written as !(a <= b) so that a NaN accepted by float.TryParse fails the check as
		        // out of order.
		        if (!(sorted_array[i] <= sorted_array[i+1]))
			        bRet = false;	// must be ascending order
		        i++;
	        }
            
	        return (bRet);
        }
    
        /// <summary>
        /// During a conversion every input is disabled and the progress bar is shown. Afterwards
        /// the inputs are enabled again. The Cancel button stays enabled in both states.
        /// </summary>
        unsafe private void set_converting(bool current_conversion)
        {
            conversion_progress.Visible = 
                current_conversion;
            btn_default.Enabled = 
                current_conversion == true ? false: true;
            btn_ok.Enabled = 
                current_conversion == true ? false: true;
            percentile1.Enabled = 
                current_conversion == true ? false: true;
            percentile2.Enabled = 
                current_conversion == true ? false: true;
            percentile3.Enabled = 
                current_conversion == true ? false: true;
            percentile4.Enabled = 
                current_conversion == true ? false: true;
            percentile5.Enabled = 
                current_conversion == true ? false: true;
            percentile6.Enabled = 
                current_conversion == true ? false: true;
            percentile7.Enabled = 
                current_conversion == true ? false: true;
            percentile8.Enabled = 
                current_conversion == true ? false: true;
            chk_leq_enable.Enabled = 
                current_conversion == true ? false: true;
            cmb_interval.Enabled =
                current_conversion == true ? false: true;
            rad_a_weight.Enabled = 
                current_conversion == true ? false: true;
            rad_c_weight.Enabled =
                current_conversion == true ? false: true;
            // The short Leq combo is re-synced here from the checkbox instead of being simply
            // enabled, so it stays off when short Leq is unchecked.
            cmb_short_leq_interval.Enabled =
                (current_conversion == false) && (chk_leq_enable.Checked == true) ? true : false;
            rad_215_style.Enabled =
                current_conversion == true ? false : true;
            rad_316_style.Enabled =
                current_conversion == true ? false : true;
            btn_cancel.Enabled = 
                true;

            // if currently converting, start then timer that updates display
            timer_1s.Enabled = current_conversion;
				// The label is cleared at both start and end, so the elapsed time disappears once
				// the conversion ends.
				lbl_timer.Text = "";

            GC.KeepAlive(this);
        }

        /// <summary>
        /// percentile8 is hidden for EL-215. btn_ok_Click only reads the first m_numb_percentiles
        /// boxes, so whatever that box holds is ignored.
        /// </summary>
        unsafe private void set_percentiles()
        {
            switch(m_output_format)
            {
                case convert_to_type.EL_215_FORMAT:
                    percentile8.Visible = false;
                    m_numb_percentiles = 7;
                    set_default_215_percentiles();
                    break;
                case convert_to_type.EL_316_FORMAT:
                    percentile8.Visible = true;
                    m_numb_percentiles = 8;
                    set_default_316_percentiles();
                    break;
            }
        }
        unsafe private void set_default_316_percentiles()
        {
            percentile1.Text = @"1";
            percentile2.Text = @"5";
            percentile3.Text = @"10";
            percentile4.Text = @"25";
            percentile5.Text = @"50";
            percentile6.Text = @"75";
            percentile7.Text = @"90";
            percentile8.Text = @"99";

            GC.KeepAlive(this);
        }
        unsafe private void set_default_215_percentiles()
        {
            percentile1.Text = @"1";
            percentile2.Text = @"5";
            percentile3.Text = @"10";
            percentile4.Text = @"50";
            percentile5.Text = @"90";
            percentile6.Text = @"95";
            percentile7.Text = @"99";

            GC.KeepAlive(this);
        }
#region Windows Form Designer generated code

        /// <summary>
        /// Limit on data rows per CSV file. The session line and column line at the top of each
        /// file are not counted.
        /// </summary>
        const UInt32 CSV_MAX_LINES = 65000;

        /// <summary>
        /// The numeric value is used as a float offset into each level record: 0 reads the float at
        /// byte 8 and 1 reads the one at byte 12.
        /// </summary>
        enum freq_weight_type { A_WEIGHTED = 0, C_WEIGHTED };
        enum convert_to_type { EL_215_FORMAT = 0 , EL_316_FORMAT = 1};
        /// <summary>
        /// Values are minutes, except that 60 minutes is 0. That lets btn_ok_Click map the combo
        /// text with minutes % 60.
        /// </summary>
        enum interval_type { INTERVAL_1MIN = 1, INTERVAL_2MIN = 2, INTERVAL_3MIN = 3, INTERVAL_4MIN = 4, INTERVAL_5MIN = 5,
                             INTERVAL_10MIN = 10, INTERVAL_15MIN = 15, INTERVAL_20MIN = 20, INTERVAL_30MIN = 30, INTERVAL_60MIN = 0};
        /// <summary>
        /// Values are seconds, with 60 seconds as 0, mapped the same way with seconds % 60.
        /// </summary>
        enum leq_interval_type { LEQ_1SEC = 1, LEQ_2SEC = 2, LEQ_4SEC = 4, LEQ_8SEC = 8, LEQ_10SEC = 10, LEQ_20SEC = 20, LEQ_30SEC = 30, LEQ_60SEC = 0 };

        /// <summary>
        /// Chooses what OK does: CONVERTER runs the conversion here, DATA_GATHER returns the
        /// choices through req_params.
        /// </summary>
        enum form_mode { CONVERTER = 0, DATA_GATHER = 1 };

        /// <summary>
        /// Besides the layout, this connects both format radios to set_output_file_type, OK and
        /// Cancel to their handlers, the worker's DoWork to build_stats_file, and the 1000 ms timer
        /// to timer_1s_tick.
        /// </summary>
        unsafe private void InitializeComponent()
        {
            this.grp_freq_weight = new System.Windows.Forms.GroupBox();
            this.rad_c_weight = new System.Windows.Forms.RadioButton();
            this.rad_a_weight = new System.Windows.Forms.RadioButton();
            this.grp_convert_to = new System.Windows.Forms.GroupBox();
            this.rad_316_style = new System.Windows.Forms.RadioButton();
            this.rad_215_style = new System.Windows.Forms.RadioButton();
            this.lbl_interval = new System.Windows.Forms.Label();
            this.cmb_interval = new System.Windows.Forms.ComboBox();
            this.cmb_short_leq_interval = new System.Windows.Forms.ComboBox();
            this.lbl_short_leq = new System.Windows.Forms.Label();
            this.lbl_timer = new System.Windows.Forms.Label();
            this.timer_1s = new System.Windows.Forms.Timer();
            this.grp_short_leq = new System.Windows.Forms.GroupBox();
            this.chk_leq_enable = new System.Windows.Forms.CheckBox();
            this.grp_percentiles = new System.Windows.Forms.GroupBox();
            this.btn_default = new System.Windows.Forms.Button();
            this.percentile5 = new System.Windows.Forms.TextBox();
            this.percentile6 = new System.Windows.Forms.TextBox();
            this.percentile7 = new System.Windows.Forms.TextBox();
            this.percentile8 = new System.Windows.Forms.TextBox();
            this.percentile4 = new System.Windows.Forms.TextBox();
            this.percentile3 = new System.Windows.Forms.TextBox();
            this.percentile2 = new System.Windows.Forms.TextBox();
            this.percentile1 = new System.Windows.Forms.TextBox();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.folder_dialog = new System.Windows.Forms.FolderBrowserDialog();
            this.btn_ok = new System.Windows.Forms.Button();
            this.wrk_conversion_worker = new System.ComponentModel.BackgroundWorker();
            this.conversion_progress = new System.Windows.Forms.ProgressBar();
            this.grp_freq_weight.SuspendLayout();
            this.grp_convert_to.SuspendLayout();
            this.grp_short_leq.SuspendLayout();
            this.grp_percentiles.SuspendLayout();
            this.SuspendLayout();
            // 
            // grp_freq_weight
            // 
            this.grp_freq_weight.Controls.Add(this.rad_c_weight);
            this.grp_freq_weight.Controls.Add(this.rad_a_weight);
            this.grp_freq_weight.Location = new System.Drawing.Point(12, 12);
            this.grp_freq_weight.Name = "grp_freq_weight";
            this.grp_freq_weight.Size = new System.Drawing.Size(126, 66);
            this.grp_freq_weight.TabIndex = 0;
            this.grp_freq_weight.TabStop = false;
            this.grp_freq_weight.Text = "Freq. Weight";
            // 
            // rad_c_weight
            // 
            this.rad_c_weight.AutoSize = true;
            this.rad_c_weight.Location = new System.Drawing.Point(6, 42);
            this.rad_c_weight.Name = "rad_c_weight";
            this.rad_c_weight.Size = new System.Drawing.Size(81, 17);
            this.rad_c_weight.TabIndex = 1;
            this.rad_c_weight.TabStop = true;
            this.rad_c_weight.Text = "C Weighted";
            this.rad_c_weight.UseVisualStyleBackColor = true;
            // 
            // rad_a_weight
            // 
            this.rad_a_weight.AutoSize = true;
            this.rad_a_weight.Checked = true;
            this.rad_a_weight.Location = new System.Drawing.Point(6, 19);
            this.rad_a_weight.Name = "rad_a_weight";
            this.rad_a_weight.Size = new System.Drawing.Size(81, 17);
            this.rad_a_weight.TabIndex = 0;
            this.rad_a_weight.TabStop = true;
            this.rad_a_weight.Text = "A Weighted";
            this.rad_a_weight.UseVisualStyleBackColor = true;
            // 
            // grp_convert_to
            // 
            this.grp_convert_to.Controls.Add(this.rad_316_style);
            this.grp_convert_to.Controls.Add(this.rad_215_style);
            this.grp_convert_to.Location = new System.Drawing.Point(12, 190);
            this.grp_convert_to.Name = "grp_convert_to";
            this.grp_convert_to.Size = new System.Drawing.Size(126, 66);
            this.grp_convert_to.TabIndex = 0;
            this.grp_convert_to.TabStop = false;
            this.grp_convert_to.Text = "Convert To...";
            // 
            // rad_316_style
            // 
            this.rad_316_style.AutoSize = true;
            this.rad_316_style.Checked = true;
            this.rad_316_style.Location = new System.Drawing.Point(6, 19);
            this.rad_316_style.Name = "rad_316_style";
            this.rad_316_style.Size = new System.Drawing.Size(110, 17);
            this.rad_316_style.TabIndex = 0;
            this.rad_316_style.TabStop = true;
            this.rad_316_style.Text = "EL-316 Format";
            this.rad_316_style.UseVisualStyleBackColor = true;
            this.rad_316_style.Click += new System.EventHandler(set_output_file_type);
            // 
            // rad_215_style
            // 
            this.rad_215_style.AutoSize = true;
            this.rad_215_style.Location = new System.Drawing.Point(6, 42);
            this.rad_215_style.Name = "rad_215_style";
            this.rad_215_style.Size = new System.Drawing.Size(110, 17);
            this.rad_215_style.TabIndex = 1;
            this.rad_215_style.TabStop = true;
            this.rad_215_style.Text = "EL-215 Format";
            this.rad_215_style.UseVisualStyleBackColor = true;
            this.rad_215_style.Click += new System.EventHandler(set_output_file_type);
            // 
            // lbl_interval
            // 
            this.lbl_interval.AutoSize = true;
            this.lbl_interval.Location = new System.Drawing.Point(9, 87);
            this.lbl_interval.Name = "lbl_interval";
            this.lbl_interval.Size = new System.Drawing.Size(42, 13);
            this.lbl_interval.TabIndex = 1;
            this.lbl_interval.Text = "Interval";
            // 
            // cmb_interval
            // 
            this.cmb_interval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_interval.FormattingEnabled = true;
            this.cmb_interval.Items.AddRange(new object[] {
            "1min",
            "2min",
            "3min",
            "4min",
            "5min",
            "10min",
            "15min",
            "20min",
            "30min",
            "60min"});
            this.cmb_interval.Location = new System.Drawing.Point(57, 84);
            this.cmb_interval.Name = "cmb_interval";
            this.cmb_interval.Size = new System.Drawing.Size(81, 21);
            this.cmb_interval.TabIndex = 2;
            // 
            // cmb_short_leq_interval
            // 
            this.cmb_short_leq_interval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_short_leq_interval.Enabled = false;
            this.cmb_short_leq_interval.FormattingEnabled = true;
            this.cmb_short_leq_interval.Items.AddRange(new object[] {
            "1sec",
            "2sec",
            "4sec",
            "8sec",
            "10sec",
            "20sec",
            "30sec",
            "60sec"});
            this.cmb_short_leq_interval.Location = new System.Drawing.Point(55, 38);
            this.cmb_short_leq_interval.Name = "cmb_short_leq_interval";
            this.cmb_short_leq_interval.Size = new System.Drawing.Size(81, 21);
            this.cmb_short_leq_interval.TabIndex = 4;
            // 
            // lbl_short_leq
            // 
            this.lbl_short_leq.AutoSize = true;
            this.lbl_short_leq.Location = new System.Drawing.Point(7, 41);
            this.lbl_short_leq.Name = "lbl_short_leq";
            this.lbl_short_leq.Size = new System.Drawing.Size(42, 13);
            this.lbl_short_leq.TabIndex = 3;
            this.lbl_short_leq.Text = "Interval";
            // 
            // grp_short_leq
            // 
            this.grp_short_leq.Controls.Add(this.chk_leq_enable);
            this.grp_short_leq.Controls.Add(this.lbl_short_leq);
            this.grp_short_leq.Controls.Add(this.cmb_short_leq_interval);
            this.grp_short_leq.Location = new System.Drawing.Point(144, 12);
            this.grp_short_leq.Name = "grp_short_leq";
            this.grp_short_leq.Size = new System.Drawing.Size(142, 66);
            this.grp_short_leq.TabIndex = 5;
            this.grp_short_leq.TabStop = false;
            this.grp_short_leq.Text = "Short Leq";
            // 
            // chk_leq_enable
            // 
            this.chk_leq_enable.AutoSize = true;
            this.chk_leq_enable.Location = new System.Drawing.Point(6, 18);
            this.chk_leq_enable.Name = "chk_leq_enable";
            this.chk_leq_enable.Size = new System.Drawing.Size(65, 17);
            this.chk_leq_enable.TabIndex = 5;
            this.chk_leq_enable.Text = "Enabled";
            this.chk_leq_enable.UseVisualStyleBackColor = true;
            this.chk_leq_enable.Click += new System.EventHandler(leq_check_click);
            // 
            // grp_percentiles
            // 
            this.grp_percentiles.Controls.Add(this.btn_default);
            this.grp_percentiles.Controls.Add(this.percentile5);
            this.grp_percentiles.Controls.Add(this.percentile6);
            this.grp_percentiles.Controls.Add(this.percentile7);
            this.grp_percentiles.Controls.Add(this.percentile8);
            this.grp_percentiles.Controls.Add(this.percentile4);
            this.grp_percentiles.Controls.Add(this.percentile3);
            this.grp_percentiles.Controls.Add(this.percentile2);
            this.grp_percentiles.Controls.Add(this.percentile1);
            this.grp_percentiles.Location = new System.Drawing.Point(12, 111);
            this.grp_percentiles.Name = "grp_percentiles";
            this.grp_percentiles.Size = new System.Drawing.Size(274, 77);
            this.grp_percentiles.TabIndex = 6;
            this.grp_percentiles.TabStop = false;
            this.grp_percentiles.Text = "Required Percentiles";
            // 
            // btn_default
            // 
            this.btn_default.Location = new System.Drawing.Point(183, 48);
            this.btn_default.Name = "btn_default";
            this.btn_default.Size = new System.Drawing.Size(78, 23);
            this.btn_default.TabIndex = 8;
            this.btn_default.Text = "Default";
            this.btn_default.UseVisualStyleBackColor = true;
            this.btn_default.Click += new System.EventHandler(btn_default_Click);
            // 
            // percentile5
            // 
            this.percentile5.Location = new System.Drawing.Point(139, 19);
            this.percentile5.Name = "percentile5";
            this.percentile5.Size = new System.Drawing.Size(23, 20);
            this.percentile5.TabIndex = 4;
            // 
            // percentile6
            // 
            this.percentile6.Location = new System.Drawing.Point(172, 19);
            this.percentile6.Name = "percentile6";
            this.percentile6.Size = new System.Drawing.Size(23, 20);
            this.percentile6.TabIndex = 5;
            // 
            // percentile7
            // 
            this.percentile7.Location = new System.Drawing.Point(205, 19);
            this.percentile7.Name = "percentile7";
            this.percentile7.Size = new System.Drawing.Size(23, 20);
            this.percentile7.TabIndex = 6;
            // 
            // percentile8
            // 
            this.percentile8.Location = new System.Drawing.Point(238, 19);
            this.percentile8.Name = "percentile8";
            this.percentile8.Size = new System.Drawing.Size(23, 20);
            this.percentile8.TabIndex = 7;
            // 
            // percentile4
            // 
            this.percentile4.Location = new System.Drawing.Point(106, 19);
            this.percentile4.Name = "percentile4";
            this.percentile4.Size = new System.Drawing.Size(23, 20);
            this.percentile4.TabIndex = 3;
            // 
            // percentile3
            // 
            this.percentile3.Location = new System.Drawing.Point(73, 19);
            this.percentile3.Name = "percentile3";
            this.percentile3.Size = new System.Drawing.Size(23, 20);
            this.percentile3.TabIndex = 2;
            // 
            // percentile2
            // 
            this.percentile2.Location = new System.Drawing.Point(40, 19);
            this.percentile2.Name = "percentile2";
            this.percentile2.Size = new System.Drawing.Size(23, 20);
            this.percentile2.TabIndex = 1;
            // 
            // percentile1
            // 
            this.percentile1.Location = new System.Drawing.Point(7, 19);
            this.percentile1.Name = "percentile1";
            this.percentile1.Size = new System.Drawing.Size(23, 20);
            this.percentile1.TabIndex = 0;
            // 
            // btn_cancel
            // 
            this.btn_cancel.Location = new System.Drawing.Point(220, 233);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(65, 23);
            this.btn_cancel.TabIndex = 7;
            this.btn_cancel.Text = "Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(btn_cancel_Click);
            // 
            // folder_dialog
            // 
            this.folder_dialog.Description = "Select Location of Session to Convert";
            // 
            // btn_ok
            // 
            this.btn_ok.Location = new System.Drawing.Point(150, 233);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(65, 23);
            this.btn_ok.TabIndex = 8;
            this.btn_ok.Text = "OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(btn_ok_Click);
            // 
            // wrk_conversion_worker
            // 
            this.wrk_conversion_worker.WorkerReportsProgress = true;
            this.wrk_conversion_worker.WorkerSupportsCancellation = true;
            this.wrk_conversion_worker.DoWork += new System.ComponentModel.DoWorkEventHandler(build_stats_file);
            this.wrk_conversion_worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(wrk_conversion_worker_completed);
            this.wrk_conversion_worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(wrk_conversion_worker_progress);
            // 
            // conversion_progress
            // 
            this.conversion_progress.Location = new System.Drawing.Point(150, 212);
            this.conversion_progress.Name = "conversion_progress";
            this.conversion_progress.Size = new System.Drawing.Size(130, 14);
            this.conversion_progress.Step = 1;
            this.conversion_progress.TabIndex = 4;
            this.conversion_progress.Visible = false;
            // 
            // lbl_timer
            // 
            this.lbl_timer.AutoSize = true;
            this.lbl_timer.Location = new System.Drawing.Point(150, 195);
            this.lbl_timer.Name = "lbl_interval";
            this.lbl_timer.Size = new System.Drawing.Size(42, 13);
            this.lbl_timer.TabIndex = 1;
            this.lbl_timer.Text = "";
            // 
            // timer_1s
            // 
            this.timer_1s.Tick += new System.EventHandler(timer_1s_tick);
            this.timer_1s.Interval = 1000;
            // 
            // el_conversion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 270);
            this.Controls.Add(this.lbl_timer);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.grp_percentiles);
            this.Controls.Add(this.grp_short_leq);
            this.Controls.Add(this.cmb_interval);
            this.Controls.Add(this.lbl_interval);
            this.Controls.Add(this.grp_freq_weight);
            this.Controls.Add(this.grp_convert_to);
            this.Controls.Add(this.conversion_progress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "el_conversion";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "el_conversion";
            this.grp_freq_weight.ResumeLayout(false);
            this.grp_freq_weight.PerformLayout();
            this.grp_convert_to.ResumeLayout(false);
            this.grp_convert_to.PerformLayout();
            this.grp_short_leq.ResumeLayout(false);
            this.grp_short_leq.PerformLayout();
            this.grp_percentiles.ResumeLayout(false);
            this.grp_percentiles.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
#endregion

        /// <summary>
        /// If InitializeComponent or init_form throws, flag stays false and the finally block
        /// disposes the partly built form before the exception propagates.
        /// </summary>
        public unsafe el_conversion()
        {
            bool flag = false;
            try
            {
                InitializeComponent();
                init_form(form_mode.CONVERTER, null);
                flag = true;
            }
            finally
            {
                if (!flag)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// DATA_GATHER: OK fills *req with the choices (interval in minutes, short Leq interval in
        /// seconds, percentiles as typed, from 0 to below 100) and closes with DialogResult.OK.
        /// </summary>
        public unsafe el_conversion(msgs.stat_download_message* req)
        {
            bool flag = false;
            try
            {
                InitializeComponent();
                // The pointer is stored, not copied, and btn_ok_Click writes through it, so the
                // struct must stay valid while the dialog is open.
                init_form(form_mode.DATA_GATHER, req);
                flag = true;
            }
            finally
            {
                if (!flag)
                    base.Dispose(true);
            }
        }

        unsafe private void init_form(form_mode mode, msgs.stat_download_message* req)
        {
            m_form_mode = mode;
            req_params = req;
            // 32 bytes hold 8 floats, enough for the EL-316 count, which is the larger of the two.
            m_percentiles = (float*)Module1.@new(32u);
            m_return_percentiles = (float*)Module1.@new(32u);
            m_suffixStats = @"_stats";
            m_suffixLeq = @"_leq";
            cmb_interval.SelectedIndex = 6;             // 15min
            cmb_short_leq_interval.SelectedIndex = 7;   // 60sec
            // The format is set before set_percentiles so that the count, the visibility of the
            // eighth box and the defaults all match the checked EL-316 radio.
            m_output_format = convert_to_type.EL_316_FORMAT;
            set_percentiles();
            GC.KeepAlive(this);
        }

        unsafe private void btn_ok_Click(object sender, System.EventArgs e)
        {
            TextBox[] boxes = { percentile1, percentile2, percentile3, percentile4, percentile5, percentile6, percentile7, percentile8 };
            // The combo texts end in "min" or "sec"; 60 is INTERVAL_60MIN / LEQ_60SEC, which are 0.
            uint minutes = uint.Parse(cmb_interval.Text.Substring(0, cmb_interval.Text.Length - 3));
            // Example: "60sec" gives 60, and 60 % 60 = 0, which is LEQ_60SEC. "10min" gives 10,
            // and 10 % 60 = 10. The raw 60 is still what is sent in DATA_GATHER mode.
            uint seconds = uint.Parse(cmb_short_leq_interval.Text.Substring(0, cmb_short_leq_interval.Text.Length - 3));
            bool valid = true;

            m_freq_weight = rad_a_weight.Checked ? freq_weight_type.A_WEIGHTED : freq_weight_type.C_WEIGHTED;
            m_interval = (interval_type)(minutes % 60);
            m_leq_enabled = chk_leq_enable.Checked;
            m_leq_interval = (leq_interval_type)(seconds % 60);
            m_output_format = rad_316_style.Checked ? convert_to_type.EL_316_FORMAT : convert_to_type.EL_215_FORMAT;
            // Only the boxes in use are read, so with EL-215 the eighth box never affects the
            // result.
            for (int i = 0; i < m_numb_percentiles; i++)
            {
                float value;
                if (!float.TryParse(boxes[i].Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)
                    || value < 0f || value >= 100f)     // SlmGetPercentiles has no level exceeded by more than 100%
                    valid = false;
                // A failed parse stores 0. The value is still written so the array stays aligned,
                // and the valid flag rejects the whole set afterwards.
                m_percentiles[i] = value;
            }
            // Defaults such as 1,5,10,50,90,95,99 pass. "5,1,…" fails the order check, and "100"
            // fails the range check.
            if (!valid || !is_sorted(m_percentiles))
            {
                MessageBox.Show(@"Percentiles must be numbers from 0 up to (not including) 100, in ascending order.",
                    @"Error", MessageBoxButtons.OK);
            }
            else if (m_form_mode == form_mode.DATA_GATHER)
            {
                req_params->weighting = (int)m_freq_weight;
                req_params->interval = (int)minutes;
                req_params->leq_enabled = m_leq_enabled ? 1 : 0;
                req_params->leq_interval = (int)seconds;
                req_params->num_percentiles = (int)m_numb_percentiles;
                // All 8 slots are written and any beyond the count are zeroed, so the receiver
                // never sees leftover values.
                for (int i = 0; i < 8; i++)
                    req_params->percentiles[i] = (i < m_numb_percentiles) ? m_percentiles[i] : 0f;
                DialogResult = DialogResult.OK;
                Close();
            }
            else if (get_directories() && file_get_base(m_fileStats, m_fileLeq))
            {
                set_converting(true);
                // The start time is stored after the timer is enabled. The first tick comes a
                // second later, so m_elapsed is set by then.
                m_elapsed = DateTime.Now;
                wrk_conversion_worker.RunWorkerAsync(folder_dialog.SelectedPath);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The worker: reads the session description, then each hour's levels file in time order,
        /// and writes a statistics row whenever a record starts a new interval (and the last,
        /// partial, interval at the end), and likewise a short Leq row. e.Result is the error
        /// count: unreadable description lines, levels files or records, and failed writes.
        /// </summary>
        unsafe private void build_stats_file(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. It must not touch controls, and reports only through
            // ReportProgress and e.Result.
            BackgroundWorker worker = (BackgroundWorker)sender;
            string folder = (string)e.Argument;
            int errors = 0;
            uint done = 0;
            // Native blocks of fixed byte sizes. The finally block releases every one on success,
            // error and cancel alike.
            CSessParse* parse = (CSessParse*)Module1.@new(68u);
            CSessionInfo* info = (CSessionInfo*)Module1.@new((uint)sizeof(CSessionInfo));
            slm* meter = (slm*)Module1.@new(11228u);
            CFile* levels = Module1.CFileInit((CFile*)Module1.@new(64u), Module1.FILE_READ);
            sbyte* record = (sbyte*)Module1.@new(16u);
            float* fractions = (float*)Module1.@new(32u);
            _SYSTEMTIME time, stat_start = default(_SYSTEMTIME), leq_start = default(_SYSTEMTIME);
            IntPtr path = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(System.IO.Path.Combine(folder, @"session.txt"));

            // The output file objects exist only while this method runs, which is why file_open
            // and the write_* methods find them through the fields.
            m_fileStats = Module1.CFileInit((CFile*)Module1.@new(64u), Module1.FILE_WRITE);
            m_fileLeq = Module1.CFileInit((CFile*)Module1.@new(64u), Module1.FILE_WRITE);
            // Must be set before file_open, which reads the session name and start time through
            // it.
            m_pSessionInfo = &info->info;
            try
            {
                if (!Module1.OpenSessionParse(parse, (sbyte*)path))
                    throw new System.IO.FileNotFoundException(@"No session description (session.txt) in " + folder);
                // An unreadable description is counted as an error but does not stop the
                // conversion.
                if (!Module1.ReadSessionInfo(info, parse))
                    errors++;
                Module1.CloseSessionParse(parse);
                if (!file_open(m_fileStats, m_fileLeq, m_baseFile))
                    throw new System.IO.IOException(@"Cannot create the output files at " + m_baseFile);

                // SlmGetPercentiles takes the shares exceeded as fractions.
                for (int i = 0; i < m_numb_percentiles; i++)
                    fractions[i] = m_percentiles[i] / 100f;
                Module1.ResetMeter(meter);
                Module1.SlmResetShortLeq(meter);

                // Only names of eight characters, an underscore, two characters and .lvl are
                // taken. Ordinal sorting processes these fixed-width names character by character,
                // in name order.
                string[] files = System.IO.Directory.GetFiles(folder, @"????????_??.lvl");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    IntPtr name = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(file);
                    IntPtr hour = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(System.IO.Path.GetFileName(file));
                    // Reset for each file. fill_time_struct fills it from the file name, and each
                    // record then overwrites the minute, second and millisecond.
                    time = default(_SYSTEMTIME);
                    Module1.fill_time_struct(&time, (sbyte*)hour);
                    int opened = Module1.CFileOpen(levels, (sbyte*)name);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(name);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(hour);
                    // A levels file that cannot be opened counts as one error and is skipped.
                    if (opened == 0)
                    {
                        errors++;
                        continue;
                    }
                    int got;
                    while ((got = Module1.CFileRead(levels, record, 16u)) == 16)
                    {
                        // Cancelling returns without setting e.Result. The finally block still
                        // closes and frees everything.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        // Record layout: ushort minute, second and millisecond, then a ushort
                        // whose bit 0 is the overload flag, then two floats from byte 8.
                        ushort* fields = (ushort*)record;
                        bool overload = (fields[3] & 1) != 0;
                        float* level = (float*)(record + 8) + (int)m_freq_weight;    // LAeq, then LCeq

                        time.wMinute = fields[0];
                        time.wSecond = fields[1];
                        time.wMilliseconds = fields[2];
                        // The first int of the meter is used as the "has samples" test. At a
                        // boundary, the row for the finished interval is written before this
                        // record is added, so the boundary record opens the next interval. With 15
                        // minutes, a record at minute 15, second 0, millisecond 0 closes the row
                        // started at minute 0.
                        if (*(int*)meter != 0 && reached_stat_interval(&time, (uint)m_interval))
                        {
                            errors += write_stats_row(meter, &stat_start, fractions);
                            Module1.ResetMeter(meter);
                        }
                        if (*(int*)meter == 0)
                            stat_start = time;
                        Module1.SlmAddSample(meter, level, level, overload);

                        if (m_leq_enabled)
                        {
                            // Same pattern for the short Leq, using the int at byte 4 of the
                            // meter.
                            if (*(int*)((byte*)meter + 4) != 0 && reached_leq_interval(&time, (uint)m_leq_interval))
                            {
                                errors += write_leq_row(meter, &leq_start);
                                Module1.SlmResetShortLeq(meter);
                            }
                            if (*(int*)((byte*)meter + 4) == 0)
                                leq_start = time;
                            Module1.SlmAddShortLeqSample(meter, level, overload);
                        }
                        // Progress is reported every 300 records. The 100L keeps done*100 from
                        // overflowing an int, and Math.Max avoids dividing by a record count of 0.
                        if (++done % 300 == 0)
                            worker.ReportProgress((int)(done * 100L / Math.Max(1, info->info.records)));
                    }
                    // A read that returned neither 16 nor 0 bytes left a partial record at the end
                    // of the file.
                    if (got != 0)
                        errors++;   // a record cut short
                    Module1.CFileClose(levels);
                }
                // Writes the last, partial interval that no boundary closed.
                if (*(int*)meter != 0)
                    errors += write_stats_row(meter, &stat_start, fractions);
                if (m_leq_enabled && *(int*)((byte*)meter + 4) != 0)
                    errors += write_leq_row(meter, &leq_start);
                worker.ReportProgress(100);
                e.Result = errors;
            }
            finally
            {
                Module1.CloseSessionParse(parse);
                Module1.CFileClose(levels);
                Module1.CFileClose(m_fileStats);
                Module1.CFileClose(m_fileLeq);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(path);
                Module1.delete(m_fileStats);
                Module1.delete(m_fileLeq);
                m_fileStats = null;
                m_fileLeq = null;
                m_pSessionInfo = null;
                Module1.delete(parse);
                Module1.delete(info);
                Module1.delete(meter);
                Module1.delete(levels);
                Module1.delete(record);
                Module1.delete(fractions);
            }
        }

        /// <summary>
        /// Statistics row: date, interval start, Leq, the requested percentiles, min, max, overload
        /// (0/1). Returns the errors (0 or 1).
        /// </summary>
        unsafe private int write_stats_row(slm* meter, _SYSTEMTIME* start, float* fractions)
        {
            float leq;
            System.Text.StringBuilder row = new System.Text.StringBuilder(csv_time(start));

            // One call returns both the percentile levels, into m_return_percentiles, and the
            // interval Leq.
            Module1.SlmGetPercentiles(meter, m_numb_percentiles, fractions, m_return_percentiles, &leq);
            row.Append(',').Append(csv_level(leq));
            for (int i = 0; i < m_numb_percentiles; i++)
                row.Append(',').Append(csv_level(m_return_percentiles[i]));
            row.Append(',').Append(csv_level(Module1.SlmGetMin(meter))).Append(',').Append(csv_level(Module1.SlmGetMax(meter)));
            row.Append(Module1.SlmGetOverload(meter) ? @",1" : @",0");
            // The counter is incremented before writing. If it passes the limit the files roll
            // over, and this row becomes row 1 of the new file. If reopening fails the row is
            // dropped and counted as one error.
            if ((++m_stats_lines > CSV_MAX_LINES) && !file_reopen(m_fileStats, m_fileLeq))
                return 1;
            return write_line(m_fileStats, row.ToString()) ? 0 : 1;
        }

        /// <summary>Short Leq row: date, start of the short interval, Leq, overload (0/1).</summary>
        unsafe private int write_leq_row(slm* meter, _SYSTEMTIME* start)
        {
            // file_reopen is given both files but closes only the ones past the limit, so the
            // statistics file is reopened only when it too has run over.
            string row = csv_time(start) + "," + csv_level(Module1.SlmGetShortLeq(meter)) + (Module1.SlmGetShortLeqOverload(meter) ? @",1" : @",0");

            if ((++m_leq_lines > CSV_MAX_LINES) && !file_reopen(m_fileStats, m_fileLeq))
                return 1;
            return write_line(m_fileLeq, row) ? 0 : 1;
        }

        /// <summary>
        /// Produces two CSV fields matching the "Date,Time" columns, zero-padded, to whole seconds.
        /// Milliseconds are dropped.
        /// </summary>
        unsafe private static string csv_time(_SYSTEMTIME* t)
        {
            return string.Format(@"{0:D4}-{1:D2}-{2:D2},{3:D2}:{4:D2}:{5:D2}", t->wYear, t->wMonth, t->wDay, t->wHour, t->wMinute, t->wSecond);
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal mark, so a comma can never split the field.
        /// Example: 65.04 gives "65.0".
        /// </summary>
        private static string csv_level(float level)
        {
            return level.ToString(@"F1", System.Globalization.CultureInfo.InvariantCulture);
        }

        unsafe private static bool write_line(CFile* file, string line)
        {
            // Appends CRLF and encodes with the system ANSI code page. Success means every byte
            // was reported written.
            byte[] text = System.Text.Encoding.Default.GetBytes(line + "\r\n");
            fixed (byte* p = text)
                return Module1.CFileWrite(file, (sbyte*)p, (uint)text.Length) == text.Length;
        }

        unsafe private void timer_1s_tick(object sender, System.EventArgs e)
        {
            // The hh format shows only the hours part of the TimeSpan, so after 24 hours the whole
            // days are not shown.
            lbl_timer.Text = (DateTime.Now - (DateTime)m_elapsed).ToString(@"hh\:mm\:ss");
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Opens whichever of the two files is closed (the leq file only with short Leq on): a file
        /// that passed CSV_MAX_LINES moves to the next number and keeps the row that passed. Each
        /// file starts with a line describing the session and the choices, then the column names.
        /// </summary>
        unsafe private bool file_open(CFile* pStatsFile, CFile* pLeqFile, string baseFile)
        {
            bool bRet = true;
            // The session name is read as a null-terminated ANSI string from the native session
            // info.
            string session = new string(m_pSessionInfo->name);
            _SYSTEMTIME* start = &m_pSessionInfo->start;
            // The start's comma is replaced by a space so that the date and time stay in a single
            // field of this one-line summary.
            string about = @"Session," + session + @",Start," + csv_time(start).Replace(',', ' ')
                + @",Weighting," + (m_freq_weight == freq_weight_type.A_WEIGHTED ? @"A" : @"C");

            if (Module1.CFileIsOpen(pStatsFile) == 0)
            {
                System.Text.StringBuilder columns = new System.Text.StringBuilder(@"Date,Time,Leq");
                for (int i = 0; i < m_numb_percentiles; i++)
                    columns.Append(@",L").Append(m_percentiles[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                columns.Append(@",Lmin,Lmax,Overload");
                // Rollover: the number goes up and the row that passed the limit is counted as row
                // 1. For example, the 65001st row of run_stats.csv becomes the first data row of
                // run_stats1.csv.
                if (m_stats_lines > CSV_MAX_LINES)
                {
                    m_stats_file++;
                    m_stats_lines = 1;
                }
                m_strStatsFile = cleanFilename(baseFile, m_suffixStats, @".csv", m_stats_file);
                // The 60-minute interval is stored as 0, so it is printed as 60 here.
                bRet = open_csv(pStatsFile, m_strStatsFile, about + @",Format," + (m_output_format == convert_to_type.EL_316_FORMAT ? @"EL-316" : @"EL-215")
                    + @",Interval," + ((m_interval == interval_type.INTERVAL_60MIN) ? 60 : (int)m_interval) + @"min", columns.ToString());
            }
            if (m_leq_enabled && Module1.CFileIsOpen(pLeqFile) == 0)
            {
                if (m_leq_lines > CSV_MAX_LINES)
                {
                    m_leq_file++;
                    m_leq_lines = 1;
                }
                // open_csv runs first and its result is combined with the earlier one, so the Leq
                // file is opened even when the statistics file failed, and either failure makes
                // the result false.
                bRet = open_csv(pLeqFile, cleanFilename(baseFile, m_suffixLeq, @".csv", m_leq_file),
                    about + @",Short Leq," + ((m_leq_interval == leq_interval_type.LEQ_60SEC) ? 60 : (int)m_leq_interval) + @"sec", @"Date,Time,Leq,Overload") && bRet;
            }
            GC.KeepAlive(this);
            return bRet;
        }

        /// <summary>
        /// The ANSI copy of the name is freed right after the open. Short-circuiting means the
        /// summary line is written only if the open succeeded, and the column line only if the
        /// summary line was written.
        /// </summary>
        unsafe private static bool open_csv(CFile* file, string name, string about, string columns)
        {
            IntPtr path = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(name);
            bool bRet = Module1.CFileOpen(file, (sbyte*)path) != 0;

            System.Runtime.InteropServices.Marshal.FreeHGlobal(path);
            return bRet && write_line(file, about) && write_line(file, columns);
        }
	}
}
