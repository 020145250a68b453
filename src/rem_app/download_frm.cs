namespace rem_app
{
	using static msgs;
	using std;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	public partial class download_frm : Form
	{
		private IContainer components;

		private Button btn_cancel;

		private Button btn_download;

		private ProgressBar progress;

		private Label lbl_info;

		private FolderBrowserDialog folder_dialog;

		private Label lbl_prog;

		private Label lbl_time;

		private BackgroundWorker file_worker;

		private RadioButton rad_detail_dload;

		private RadioButton rad_stat_dload;

		private GroupBox grp_dload_type;

		private unsafe net* download_con;

		private unsafe sbyte* m_tx_buffer;

		private unsafe sbyte* m_rx_buffer;

		private int m_nsessions;

		private int m_nlines;

		private uint m_start_tick;

		private uint m_finish_tick;

		private TimeSpan m_time;

		private uint m_time_of_last_chunk;

		private int m_elapsed_seconds;

		private int m_elapsed_minutes;

		private int m_elapsed_hour;

		private bool m_toggle_time;

		private unsafe stat_download_message* m_stat_parameters;

		private unsafe kt* m_sessions;

		private unsafe fe* m_strSavePath;

		private uint m_session;

		private DataGridView gridSessData;

		private DataGridViewTextBoxColumn colName;

		private DataGridViewTextBoxColumn colFiles;

		private DataGridViewTextBoxColumn colSize;

		private static int BUFFER_SIZE;

		private static uint CSV_MAX_LINES;

		private Timer tmr_1000ms;

		private bool m_inm;

		protected download_frm()
		{
			m_inm = false;
		}

		public unsafe int send_msg(message_id id)
		{
			return send_msg(id, null);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.btn_cancel = new Button();
			this.btn_download = new Button();
			this.progress = new ProgressBar();
			this.lbl_info = new Label();
			this.lbl_time = new Label();
			this.folder_dialog = new FolderBrowserDialog();
			this.lbl_prog = new Label();
			this.file_worker = new BackgroundWorker();
			this.tmr_1000ms = new Timer(this.components);
			this.rad_detail_dload = new RadioButton();
			this.rad_stat_dload = new RadioButton();
			this.grp_dload_type = new GroupBox();
			this.gridSessData = new DataGridView();
			this.colName = new DataGridViewTextBoxColumn();
			this.colFiles = new DataGridViewTextBoxColumn();
			this.colSize = new DataGridViewTextBoxColumn();
			this.grp_dload_type.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridSessData)).BeginInit();
			this.SuspendLayout();
			Point location = new Point(556, 377);
			this.btn_cancel.Location = location;
			this.btn_cancel.Name = "btn_cancel";
			Size size = new Size(68, 26);
			this.btn_cancel.Size = size;
			this.btn_cancel.TabIndex = 1;
			this.btn_cancel.Text = "Cancel";
			this.btn_cancel.UseVisualStyleBackColor = true;
			this.btn_cancel.Click += new EventHandler(cancel_button_click);
			Point location2 = new Point(482, 377);
			this.btn_download.Location = location2;
			this.btn_download.Name = "btn_download";
			Size size2 = new Size(68, 26);
			this.btn_download.Size = size2;
			this.btn_download.TabIndex = 2;
			this.btn_download.Text = "Download";
			this.btn_download.UseVisualStyleBackColor = true;
			this.btn_download.Click += new EventHandler(btn_dload_click);
			Point location3 = new Point(178, 344);
			this.progress.Location = location3;
			this.progress.Name = "progress";
			Size size3 = new Size(446, 10);
			this.progress.Size = size3;
			this.progress.TabIndex = 4;
			this.progress.Visible = false;
			this.lbl_info.AutoSize = true;
			Point location4 = new Point(178, 377);
			this.lbl_info.Location = location4;
			this.lbl_info.Name = "lbl_info";
			Size size4 = new Size(0, 13);
			this.lbl_info.Size = size4;
			this.lbl_info.TabIndex = 5;
			this.lbl_info.TextAlign = ContentAlignment.MiddleLeft;
			this.lbl_time.AutoSize = true;
			Point location5 = new Point(178, 357);
			this.lbl_time.Location = location5;
			this.lbl_time.Name = "lbl_time";
			Size size5 = new Size(0, 13);
			this.lbl_time.Size = size5;
			this.lbl_time.TabIndex = 5;
			this.lbl_time.TextAlign = ContentAlignment.MiddleLeft;
			this.lbl_prog.AutoSize = true;
			Point location6 = new Point(120, 352);
			this.lbl_prog.Location = location6;
			this.lbl_prog.Name = "lbl_prog";
			Size size6 = new Size(0, 13);
			this.lbl_prog.Size = size6;
			this.lbl_prog.TabIndex = 6;
			this.lbl_prog.TextAlign = ContentAlignment.MiddleRight;
			this.file_worker.WorkerReportsProgress = true;
			this.file_worker.WorkerSupportsCancellation = true;
			this.file_worker.DoWork += new DoWorkEventHandler(file_builder_worker_do_work);
			this.file_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(file_builder_worker_completed);
			this.file_worker.ProgressChanged += new ProgressChangedEventHandler(file_builder_worker_progress);
			this.tmr_1000ms.Interval = 1000;
			this.tmr_1000ms.Tick += new EventHandler(tmr_1000ms_tick);
			this.rad_detail_dload.AutoSize = true;
			this.rad_detail_dload.Checked = true;
			Point location7 = new Point(6, 19);
			this.rad_detail_dload.Location = location7;
			this.rad_detail_dload.Name = "rad_detail_dload";
			Size size7 = new Size(107, 17);
			this.rad_detail_dload.Size = size7;
			this.rad_detail_dload.TabIndex = 7;
			this.rad_detail_dload.TabStop = true;
			this.rad_detail_dload.Text = "Detailed CSV File";
			this.rad_detail_dload.UseVisualStyleBackColor = true;
			this.rad_stat_dload.AutoSize = true;
			Point location8 = new Point(6, 42);
			this.rad_stat_dload.Location = location8;
			this.rad_stat_dload.Name = "rad_stat_dload";
			Size size8 = new Size(67, 17);
			this.rad_stat_dload.Size = size8;
			this.rad_stat_dload.TabIndex = 8;
			this.rad_stat_dload.Text = "Statistics";
			this.rad_stat_dload.UseVisualStyleBackColor = true;
			this.grp_dload_type.Controls.Add(this.rad_detail_dload);
			this.grp_dload_type.Controls.Add(this.rad_stat_dload);
			Point location9 = new Point(12, 334);
			this.grp_dload_type.Location = location9;
			this.grp_dload_type.Name = "grp_dload_type";
			Size size9 = new Size(160, 63);
			this.grp_dload_type.Size = size9;
			this.grp_dload_type.TabIndex = 9;
			this.grp_dload_type.TabStop = false;
			this.grp_dload_type.Text = "Download Type";
			this.gridSessData.AllowUserToAddRows = false;
			this.gridSessData.AllowUserToDeleteRows = false;
			this.gridSessData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridSessData.Columns.AddRange(new DataGridViewColumn[3]
			{
				this.colName,
				this.colFiles,
				this.colSize
			});
			this.gridSessData.EditMode = DataGridViewEditMode.EditProgrammatically;
			Point location10 = new Point(12, 12);
			this.gridSessData.Location = location10;
			this.gridSessData.MultiSelect = false;
			this.gridSessData.Name = "gridSessData";
			this.gridSessData.ReadOnly = true;
			this.gridSessData.RowTemplate.ReadOnly = true;
			this.gridSessData.RowTemplate.Resizable = DataGridViewTriState.False;
			this.gridSessData.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			Size size10 = new Size(611, 315);
			this.gridSessData.Size = size10;
			this.gridSessData.TabIndex = 10;
			this.colName.HeaderText = "Session Name";
			this.colName.Name = "colName";
			this.colName.ReadOnly = true;
			this.colName.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.colName.Width = 300;
			this.colFiles.HeaderText = "Number of Files";
			this.colFiles.Name = "colFiles";
			this.colFiles.ReadOnly = true;
			this.colFiles.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.colFiles.Width = 120;
			this.colSize.HeaderText = "Total Size (MB)";
			this.colSize.Name = "colSize";
			this.colSize.ReadOnly = true;
			this.colSize.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.colSize.Width = 120;
			SizeF autoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleDimensions = autoScaleDimensions;
			this.AutoScaleMode = AutoScaleMode.Font;
			Size clientSize = new Size(636, 408);
			this.ClientSize = clientSize;
			this.Controls.Add(this.gridSessData);
			this.Controls.Add(this.grp_dload_type);
			this.Controls.Add(this.lbl_prog);
			this.Controls.Add(this.lbl_info);
			this.Controls.Add(this.lbl_time);
			this.Controls.Add(this.progress);
			this.Controls.Add(this.btn_download);
			this.Controls.Add(this.btn_cancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "download_frm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Session Download";
			this.grp_dload_type.ResumeLayout(false);
			this.grp_dload_type.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridSessData)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private unsafe void display_session_names()
		{
			int row = 0;
			gridSessData.Rows.Clear();
			kt* sessions = m_sessions;
			// Each 32-byte record keeps its name inline at offset 0 unless the value at offset 20
			// is 16 or more, in which case offset 0 holds a pointer to the name.
			byte* current = *(byte**)sessions;
			// The record range runs from the pointer at offset 0 to the pointer at offset 4 of the
			// kt block; equal pointers mean no rows are shown.
			byte* last = *(byte**)((byte*)sessions + 4);
			while (current != last)
			{
				string[] cells = new string[3];
				sbyte* name = (sbyte*)current;
				if (*(uint*)(current + 20) >= 16u)
				{
					name = *(sbyte**)current;
				}
				string text = new string(name);
				cells[0] = text.ToString();
				int total = Convert.ToInt32(*(short*)(current + 26));
				int done = Convert.ToInt32(*(short*)(current + 24));
				// The Files column reads "done/total", e.g. 3 of 12 files shows as "3/12".
				cells[1] = string.Concat(done.ToString(), "/") + total.ToString();
				float sizeMb = Convert.ToSingle(*(float*)(current + 28));
				cells[2] = sizeMb.ToString();
				gridSessData.Rows.Insert(row, cells);
				row++;
				current = current + 32;
			}
			GC.KeepAlive(this);
		}

		private unsafe uint snd_buffer(uint size)
		{
			uint sent = 0u;
			uint retries = 0u;
			if (0u < size)
			{
				while (retries < 10u && sent < size)
				{
					// Sends whatever is still pending, so a partial send resumes at the offset
					// already reached.
					int count = Module1.NetSend(download_con, m_tx_buffer + sent, (int)(size - sent));
					if (count < 0)
					{
						// Only -10035 counts as a retryable result; any other negative value ends
						// the send with 0.
						if (count != -10035)
						{
							return 0u;
						}
						// Retries count only the -10035 results, not successful partial sends, so
						// a slow but progressing link never uses them up.
						retries++;
					}
					else
					{
						sent = (uint)count + sent;
					}
				}
				// After ten -10035 results the send reports 0 even if some bytes already went out.
				if (retries == 10u)
				{
					GC.KeepAlive(this);
					return 0u;
				}
			}
			return sent;
		}

		private unsafe uint rcv_buffer(sbyte* buffer, uint size)
		{
			uint received = 0u;
			uint retries = 0u;
			if (0u < size)
			{
				// Same rule as the send loop: ten -10035 results end the receive, which then
				// reports 0 bytes.
				while (retries < 10u && received < size)
				{
					int count = Module1.NetReceive(download_con, buffer + received, (int)(size - received));
					if (count < 0)
					{
						if (count != -10035)
						{
							return 0u;
						}
						retries++;
					}
					else
					{
						received = (uint)count + received;
					}
				}
				if (retries == 10u)
				{
					received = 0u;
				}
			}
			GC.KeepAlive(this);
			return received;
		}

		private void cancel_button_click(object sender, EventArgs e)
		{
			// While a transfer runs, Cancel only asks the worker to stop and greys itself out; the
			// form stays open until the worker completes.
			if (!file_worker.IsBusy)
			{
				Close();
			}
			else
			{
				file_worker.CancelAsync();
				btn_cancel.Enabled = false;
			}
			GC.KeepAlive(this);
		}

		private void file_builder_worker_completed(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				MessageBox.Show(e.Error.Message);
			}
			else if (e.Cancelled)
			{
				MessageBox.Show("Download Cancelled", "Error");
				// The device is told about the cancel only after the worker has really stopped.
				send_msg(message_id.DOWNLOAD_CANCELLED);
			}
			else
			{
				MessageBox.Show("Completed. Duration - " + m_time.ToString("hh\\:mm\\:ss"), "Success");
			}
			// Re-enables Cancel, which was disabled when a cancel was requested.
			set_downloading(false);
		}

		private void tmr_1000ms_tick(object sender, EventArgs e)
		{
			// Elapsed time grows by one second per tick rather than from a clock, so it drifts if
			// ticks are delayed.
			TimeSpan value = new TimeSpan(0, 0, 1);
			m_time = m_time.Add(value);
			lbl_time.Text = "Elapsed Time - " + m_time.ToString("hh\\:mm\\:ss");
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool create_output_files(void** stat_file, void** leq_file)
		{
			bool result = create_stat_file(stat_file, 0);
			// The leq file is only created when the stat file succeeded and the int at offset 12
			// of the stat parameters is nonzero.
			if (result && *(int*)((byte*)m_stat_parameters + 12) != 0)
			{
				result = create_leq_file(leq_file, 0) & result;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool initiate_stat_download()
		{
			bool result = true;
			if (send_msg(message_id.REQUEST_STAT_DOWNLOAD, m_stat_parameters) <= 0)
			{
				Module1.aua("Error initiating Statistics Download");
				result = false;
			}
			GC.KeepAlive(this);
			return result;
		}

		private void set_downloading([MarshalAs(UnmanagedType.U1)] bool downloading)
		{
			btn_cancel.Enabled = true;
			btn_download.Enabled = !downloading;
			gridSessData.Enabled = !downloading;
			tmr_1000ms.Enabled = downloading;
			progress.Visible = downloading;
			grp_dload_type.Enabled = !downloading;
			m_elapsed_seconds = 0;
			m_elapsed_minutes = 0;
			m_elapsed_hour = 0;
			progress.Value = 0;
			lbl_info.Text = " ";
			lbl_time.Text = " ";
			GC.KeepAlive(this);
		}

		private unsafe void free_inbuffer()
		{
			sbyte* rx_buffer = m_rx_buffer;
			if (rx_buffer != null)
			{
				Module1.cbw(rx_buffer);
				m_rx_buffer = null;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool realloc_inbuffer(uint len)
		{
			// The previous buffer is always released first, so on allocation failure m_rx_buffer
			// is null and false is returned.
			free_inbuffer();
			m_rx_buffer = (sbyte*)Module1.cbx(len);
			GC.KeepAlive(this);
			return m_rx_buffer != null;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					ccx();
				}
				finally
				{
					// base.Dispose runs even if ccx throws.
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		static download_frm()
		{
			BUFFER_SIZE = 10284;
			CSV_MAX_LINES = 65000u;
		}
	
		// PENDING (issue 7)
		public unsafe download_frm(sbyte* address, sbyte* password, int length, bool inm) { InitializeComponent(); }
		public unsafe int send_msg(message_id id, void* data) { return 0; }
		private void btn_dload_click(object sender, EventArgs e) { }
		private void file_builder_worker_do_work(object sender, DoWorkEventArgs e) { }
		private void file_builder_worker_progress(object sender, ProgressChangedEventArgs e) { }
		private unsafe bool create_stat_file(void** f, int n) { return false; }
		private unsafe bool create_leq_file(void** f, int n) { return false; }
		private void ccx() { }
}
}
