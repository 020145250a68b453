/*
 * A modal form downloads recorded sessions from a logger over a network link. The constructor
 * connects, sends the password and reads the session list, which it shows in the grid. The
 * Download button sends a detailed or statistics request and starts file_worker. The worker reads
 * framed messages and writes CSV files, starting a new numbered file every CSV_MAX_LINES rows.
 * m_cancelled carries over between downloads, so frames left over from a cancelled or failed run
 * are skipped. All unmanaged buffers, strings and the connection are freed in release_resources
 * when the form is disposed.
 */
namespace rem_app
{
	using static msgs;
	using std;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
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

		/// <summary>
		/// Connection to the logger, opened in the constructor and used by every send and receive
		/// until release_resources destroys it.
		/// </summary>
		private unsafe net* download_con;

		/// <summary>
		/// Outgoing frame buffer of BUFFER_SIZE bytes; send_frame writes an 8-byte header and then
		/// the data, so data longer than BUFFER_SIZE - 8 does not fit.
		/// </summary>
		private unsafe sbyte* m_tx_buffer;

		/// <summary>
		/// Body of the last received message; receive_msg reallocates it for each message, so a
		/// pointer into it is stale after the next receive.
		/// </summary>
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

		/// <summary>
		/// Statistics request block; el_conversion edits it, and create_stat_file and
		/// create_leq_file read the weighting and percentiles from it.
		/// </summary>
		private unsafe stat_download_message* m_stat_parameters;

		/// <summary>
		/// Twelve-byte block holding three pointers: the start of the 32-byte session records,
		/// their end, and a third set equal to the end.
		/// </summary>
		private unsafe session_vector* m_sessions;

		private unsafe basic_string* m_strSavePath;

		/// <summary>
		/// Grid row index of the chosen session, which is also its record index, because rows are
		/// inserted in record order.
		/// </summary>
		private uint m_session;

		private DataGridView gridSessData;

		private DataGridViewTextBoxColumn colName;

		private DataGridViewTextBoxColumn colFiles;

		private DataGridViewTextBoxColumn colSize;

		private static int BUFFER_SIZE;

		/// <summary>
		/// Rows per CSV file before write_row starts the next numbered file; the header line is not
		/// counted.
		/// </summary>
		private static uint CSV_MAX_LINES;

		private Timer tmr_1000ms;

		private bool m_inm;

		// A cancelled download's frames are still on their way until the logger answers the cancel.
		private bool m_cancelled;

		private const string DETAIL_HEADER = "Date,Time,LAeq,LCeq,Overload";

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
			this.FormClosing += new FormClosingEventHandler(this.download_frm_closing);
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
			session_vector* sessions = m_sessions;
			// The record range is read from the pointer at offset 0 of the session_vector block.
			byte* current = (byte*)*(int*)sessions;
			// The record range runs from the pointer at offset 0 to the pointer at offset 4 of the
			// session_vector block; equal pointers mean no rows are shown.
			byte* last = (byte*)*(int*)((byte*)sessions + 4);
			while (current != last)
			{
				string[] cells = new string[3];
				sbyte* name = (sbyte*)current;
				// When the uint at offset 20 is 16 or more, the name's characters are read through
				// the pointer stored at offset 0. Otherwise they are read in place at the start of
				// the record.
				if (*(uint*)(current + 20) >= 16u)
				{
					name = *(sbyte**)current;
				}
				string text = new string(name);
				cells[0] = text.ToString();
				int total = Convert.ToInt32(*(short*)(current + 26));
				int done = Convert.ToInt32(*(short*)(current + 24));
				// Shown as done/total, for example 3 of 7 files gives "3/7".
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
				// Partial sends move the offset forward. For example, a 20-byte frame sent as 8
				// and then 12 bytes takes two calls, each sending from m_tx_buffer + sent.
				while (retries < 10u && sent < size)
				{
					int count = Module1.NetSend(download_con, m_tx_buffer + sent, (int)(size - sent));
					if (count < 0)
					{
						// Any negative count other than -10035 ends the send with 0. A count of
						// -10035 uses one of the ten retries.
						if (count != -10035)
						{
							return 0u;
						}
						retries++;
					}
					else
					{
						sent = (uint)count + sent;
					}
				}
				// Running out of retries also returns 0, so callers see a partly sent frame as a
				// failure (not > 0).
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
				// Same loop as snd_buffer, filling the caller's buffer. A failed read or ten
				// retries returns 0, so receive_msg's length check fails.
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
			if (!file_worker.IsBusy)
			{
				// With no transfer running, Cancel just closes the form. During a transfer it asks
				// the worker to stop and disables itself until set_downloading turns it back on.
				Close();
			}
			else
			{
				file_worker.CancelAsync();
				btn_cancel.Enabled = false;
			}
			GC.KeepAlive(this);
		}

		/// <summary>Closing from the title bar while a transfer runs acts as Cancel.</summary>
		private void download_frm_closing(object sender, FormClosingEventArgs e)
		{
			if (file_worker.IsBusy)
			{
				// The form stays open; a further close request after the worker finishes closes
				// it.
				e.Cancel = true;
				cancel_button_click(sender, e);
			}
		}

		private void file_builder_worker_completed(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				MessageBox.Show(e.Error.Message);
				// The logger may still be sending: it is told to stop, and the next download
				// skips what comes before its answer.
				m_cancelled = send_msg(message_id.DOWNLOAD_CANCELLED) > 0;
			}
			else if (e.Cancelled)
			{
				MessageBox.Show("Download Cancelled", "Error");
				// m_cancelled was already set by the worker when it saw the pending cancellation.
				send_msg(message_id.DOWNLOAD_CANCELLED);
			}
			else
			{
				MessageBox.Show("Completed. Duration - " + m_time.ToString("hh\\:mm\\:ss"), "Success");
			}
			// Runs for success, error and cancel alike, so the controls always return to their
			// idle state.
			set_downloading(false);
		}

		private void tmr_1000ms_tick(object sender, EventArgs e)
		{
			TimeSpan value = new TimeSpan(0, 0, 1);
			// Elapsed time is counted one second per timer tick, starting from the zero set in
			// btn_dload_click.
			m_time = m_time.Add(value);
			lbl_time.Text = "Elapsed Time - " + m_time.ToString("hh\\:mm\\:ss");
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool create_output_files(void** stat_file, void** leq_file)
		{
			bool result = create_stat_file(stat_file, 0);
			// The leq file is created only when the int at offset 12 of m_stat_parameters is
			// nonzero and the stat file was created.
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
				Module1.ShowErrorBox("Error initiating Statistics Download");
				result = false;
			}
			GC.KeepAlive(this);
			return result;
		}

		private void set_downloading([MarshalAs(UnmanagedType.U1)] bool downloading)
		{
			// Cancel is re-enabled on both transitions, undoing the disable done by
			// cancel_button_click.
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
				Module1.delete_byte_array(rx_buffer);
				m_rx_buffer = null;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool realloc_inbuffer(uint len)
		{
			// The old buffer is freed first. A null result from new_byte_array returns false and
			// leaves m_rx_buffer null.
			free_inbuffer();
			m_rx_buffer = (sbyte*)Module1.new_byte_array(len);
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
					release_resources();
				}
				finally
				{
					// base.Dispose runs even if release_resources throws.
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
			// Sizes the transmit buffer allocated in the instance constructor.
			BUFFER_SIZE = 10284;
			CSV_MAX_LINES = 65000u;
		}

		public unsafe download_frm(sbyte* address, sbyte* password, int length, bool inm)
		{
			// If anything below throws, flag stays false and the finally disposes the partly built
			// form.
			bool flag = false;
			try
			{
				m_inm = inm;
				InitializeComponent();
				m_tx_buffer = (sbyte*)Module1.new_byte_array((uint)BUFFER_SIZE);
				m_stat_parameters = (stat_download_message*)Module1.@new(56u);
				m_sessions = (session_vector*)Module1.@new(12u);
				m_strSavePath = Module1.StringInit((basic_string*)Module1.@new(24u));
				download_con = Module1.NetInit((net*)Module1.@new(404u));
				if (!Module1.NetConnect(download_con, address, Form1.LOGGER_PORT) || !send_password(password, length))
				{
					// A failed connect or a rejected password still leaves a usable form, with
					// Download disabled.
					Module1.ShowErrorBox("Unable to connect to the logger for download");
					btn_download.Enabled = false;
				}
				else if (get_session_list())
				{
					display_session_names();
				}
				else
				{
					Module1.ShowErrorBox("The logger sent no session list");
				}
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public unsafe int send_msg(message_id id, void* data)
		{
			return send_frame(id, Module1.MessageSize(id), data);
		}

		/// <summary>Sends one frame over download_con: id, length, then length bytes of data.</summary>
		private unsafe int send_frame(message_id id, int length, void* data)
		{
			*(int*)m_tx_buffer = (int)id;
			*(int*)(m_tx_buffer + 4) = length;
			if (length > 0)
			{
				// A zero-length frame is just the 8-byte header, as for send_msg(id) with no data.
				Module1.memmove(m_tx_buffer + 8, data, (uint)length);
			}
			return (int)snd_buffer((uint)(8 + length));
		}

		/// <summary>Reads one whole message from download_con into m_rx_buffer: its id, or -1 when the link fails.</summary>
		private unsafe int receive_msg(uint* length)
		{
			int* header = stackalloc int[2];
			// The header is an int id followed by an int body length. A body length of 0 still
			// allocates a buffer but reads no body.
			if (rcv_buffer((sbyte*)header, 8u) != 8u || !realloc_inbuffer((uint)header[1]))
			{
				return -1;
			}
			if (header[1] > 0 && rcv_buffer(m_rx_buffer, (uint)header[1]) != (uint)header[1])
			{
				return -1;
			}
			*length = (uint)header[1];
			return header[0];
		}

		/// <summary>Gives the password on download_con: true when the logger takes it.</summary>
		private unsafe bool send_password(sbyte* password, int length)
		{
			uint rx_length = 0u;
			int id = -1;
			if (send_frame(message_id.password, length, password) > 0)
			{
				// Frames other than password_response are skipped until that reply arrives or the
				// link fails.
				while ((id = receive_msg(&rx_length)) >= 0 && id != (int)message_id.password_response)
				{
				}
			}
			// The password is accepted only when the reply carries at least 4 bytes and its first
			// int is 1.
			return id >= 0 && rx_length >= 4u && *(int*)m_rx_buffer == 1;
		}

		/// <summary>Asks the logger for its sessions and keeps them in m_sessions; false when no list came within five seconds.</summary>
		private unsafe bool get_session_list()
		{
			uint length;
			int id = -1;
			int start = Environment.TickCount;
			if (send_msg(message_id.get_session_list) > 0)
			{
				// The five-second limit is checked only after each received message, so a receive
				// that waits is not cut short by it.
				while ((id = receive_msg(&length)) >= 0 && id != (int)message_id.session_list && Environment.TickCount - start < 5000)
				{
				}
			}
			if (id != (int)message_id.session_list)
			{
				return false;
			}
			// The list body is an int count followed by count session_list_entry items. For
			// example, a count of 3 allocates 96 bytes of records.
			int count = *(int*)m_rx_buffer;
			byte* records = (byte*)Module1.@new((uint)(count * 32));
			for (int i = 0; i < count; i++)
			{
				session_list_entry* entry = (session_list_entry*)(m_rx_buffer + 4) + i;
				basic_string* name = Module1.StringInit((basic_string*)(records + i * 32));
				uint size = 0u;
				// Names take at most 32 bytes and stop at the first zero byte.
				while (size < 32u && entry->name[size] != 0)
				{
					size++;
				}
				Module1.StringAssign(name, entry->name, size);
				*(short*)(records + i * 32 + 24) = entry->files_done;
				*(short*)(records + i * 32 + 26) = entry->files;
				*(float*)(records + i * 32 + 28) = entry->size_mb;
			}
			*(int*)m_sessions = (int)records;
			*(int*)((byte*)m_sessions + 4) = (int)(records + count * 32);
			*(int*)((byte*)m_sessions + 8) = (int)(records + count * 32);
			m_nsessions = count;
			GC.KeepAlive(this);
			return true;
		}

		private unsafe void btn_dload_click(object sender, EventArgs e)
		{
			if (gridSessData.SelectedRows.Count == 0)
			{
				Module1.ShowErrorBox("Select a session to download");
				return;
			}
			m_session = (uint)gridSessData.SelectedRows[0].Index;
			if (folder_dialog.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}
			// The path is encoded with the ANSI code page plus a terminator, and the stored length
			// leaves out the terminator.
			byte[] folder = System.Text.Encoding.Default.GetBytes(folder_dialog.SelectedPath + "\0");
			fixed (byte* path = folder)
			{
				Module1.StringAssign(m_strSavePath, (sbyte*)path, (uint)(folder.Length - 1));
			}
			bool stats = rad_stat_dload.Checked;
			bool started;
			if (stats)
			{
				// Closing the conversion dialog without OK leaves the download unstarted.
				using (el_conversion dlg = new el_conversion(m_stat_parameters))
				{
					if (dlg.ShowDialog(this) != DialogResult.OK)
					{
						return;
					}
				}
				m_stat_parameters->session = (int)m_session;
				started = initiate_stat_download();
			}
			else
			{
				int session = (int)m_session;
				// The detailed request carries just the 4-byte session index.
				started = send_frame(message_id.download_session, 4, &session) > 0;
				if (!started)
				{
					Module1.ShowErrorBox("Error initiating Session Download");
				}
			}
			if (started)
			{
				m_time = TimeSpan.Zero;
				set_downloading(true);
				// The worker receives the download type as its argument, because the radio buttons
				// belong to the UI thread.
				file_worker.RunWorkerAsync(stats);
			}
			GC.KeepAlive(this);
		}

		private unsafe void file_builder_worker_do_work(object sender, DoWorkEventArgs e)
		{
			bool stats = (bool)e.Argument;
			void* file = null;
			void* leq_file = null;
			// Index 0 counts rows and file numbers for the main output file, and index 1 for the
			// leq file.
			uint* lines = stackalloc uint[2];
			int* files = stackalloc int[2];
			uint received = 0u;
			uint length;
			int id;
			lines[0] = lines[1] = 0u;
			files[0] = files[1] = 0;
			try
			{
				// What a cancelled or failed download had in flight runs up to the logger's answer to
				// the cancel.
				while (m_cancelled)
				{
					if ((id = receive_msg(&length)) < 0)
					{
						throw new Exception("Connection to the logger lost");
					}
					// Draining ends only at a download_done whose status is 1. Every other frame,
					// including a download_done with another status, is discarded.
					m_cancelled = id != (int)message_id.download_done || ((download_done_message*)m_rx_buffer)->status != 1;
				}
				if (stats ? !create_output_files(&file, &leq_file) : !create_csv_file(&file, "", 0, DETAIL_HEADER))
				{
					throw new System.IO.IOException("Unable to create the output file in " + new string(Module1.StringData(m_strSavePath)));
				}
				for (;;)
				{
					if (file_worker.CancellationPending)
					{
						// Setting m_cancelled makes the next download drain the frames still in
						// flight.
						e.Cancel = m_cancelled = true;
						break;
					}
					if ((id = receive_msg(&length)) < 0)
					{
						throw new Exception("Connection to the logger lost");
					}
					if (id == (int)message_id.download_done)
					{
						if (((download_done_message*)m_rx_buffer)->status == 2)
						{
							throw new Exception("The logger has no such session");
						}
						break;
					}
					if (id == (int)message_id.session_record && !stats)
					{
						session_record_header* chunk = (session_record_header*)m_rx_buffer;
						DateTime hour = new DateTime(chunk->year, chunk->month, chunk->day, chunk->hour, 0, 0);
						// Each 16-byte record holds ushort minutes, seconds and milliseconds at
						// offsets 0, 2 and 4, and flags at 6, whose bit 0 is the Overload column.
						// The two floats at 8 and 12 fill the next two columns. For example,
						// offsets 5, 30 and 250 added to hour 14 give 14:05:30.250.
						for (byte* r = (byte*)(chunk + 1); r + 16 <= (byte*)m_rx_buffer + length; r += 16)
						{
							DateTime t = hour.AddMinutes(*(ushort*)r).AddSeconds(*(ushort*)(r + 2)).AddMilliseconds(*(ushort*)(r + 4));
							write_row(&file, lines, files, 0, t.ToString("yyyy-MM-dd,HH:mm:ss.fff", CultureInfo.InvariantCulture) + "," + (*(float*)(r + 8)).ToString("F2", CultureInfo.InvariantCulture)
								+ "," + (*(float*)(r + 12)).ToString("F2", CultureInfo.InvariantCulture) + "," + (*(ushort*)(r + 6) & 1).ToString());
							received++;
						}
						// Percent is records so far over the chunk's total. For example, 250 of
						// 1000 gives 25, and a total of 0 is treated as 1 to avoid dividing by
						// zero.
						file_worker.ReportProgress((int)(received * 100u / (uint)Math.Max(chunk->total_records, 1)), "Records: " + received + " of " + chunk->total_records);
					}
					else if (id == (int)message_id.stat_line && stats)
					{
						stat_line_header* line = (stat_line_header*)m_rx_buffer;
						// The line text follows an 8-byte stat_line_header, so its length is the
						// body length minus 8.
						string text = new string((sbyte*)(line + 1), 0, (int)length - 8);
						// File 0 goes to the stats file. Other lines go to the leq file only when
						// it was created, but they are still counted.
						if (line->file == 0)
						{
							write_row(&file, lines, files, 1, text);
						}
						else if (leq_file != null)
						{
							write_row(&leq_file, lines + 1, files + 1, 2, text);
						}
						received++;
						file_worker.ReportProgress(line->percent_done, "Lines: " + received);
					}
				}
			}
			finally
			{
				// Both files are closed on every exit path; close_file does nothing for a file
				// that was never opened.
				close_file(&file);
				close_file(&leq_file);
			}
		}

		/// <summary>
		/// Writes one row of a detailed (kind 0), stat (1) or leq (2) file, first starting its next
		/// numbered file once the current one holds CSV_MAX_LINES rows.
		/// </summary>
		private unsafe void write_row(void** f, uint* lines, int* files, int kind, string text)
		{
			// After 65000 rows the current file is closed and file number 1 is created, for
			// example name_stats1.csv, with its own header.
			if (*lines == CSV_MAX_LINES)
			{
				close_file(f);
				*files = *files + 1;
				if (!(kind == 0 ? create_csv_file(f, "", *files, DETAIL_HEADER) : kind == 1 ? create_stat_file(f, *files) : create_leq_file(f, *files)))
				{
					throw new System.IO.IOException("Unable to create the next output file");
				}
				*lines = 0u;
			}
			write_line(*f, text);
			*lines = *lines + 1u;
		}

		private void file_builder_worker_progress(object sender, ProgressChangedEventArgs e)
		{
			// The value is clamped because the logger's percent_done may fall outside the bar's
			// range.
			progress.Value = Math.Min(Math.Max(e.ProgressPercentage, progress.Minimum), progress.Maximum);
			lbl_prog.Text = e.ProgressPercentage.ToString() + "%";
			lbl_info.Text = (string)e.UserState;
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool create_stat_file(void** f, int n)
		{
			string w = m_stat_parameters->weighting == 0 ? "A" : "C";
			// For example, weighting 0 with percentiles 10 and 90 gives
			// "Date,Time,LAeq,LAmin,LAmax,LA10,LA90,Overload".
			string header = "Date,Time,L" + w + "eq,L" + w + "min,L" + w + "max";
			for (int i = 0; i < m_stat_parameters->num_percentiles; i++)
			{
				header = header + ",L" + w + m_stat_parameters->percentiles[i].ToString(CultureInfo.InvariantCulture);
			}
			return create_csv_file(f, "_stats", n, header + ",Overload");
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool create_leq_file(void** f, int n)
		{
			string w = m_stat_parameters->weighting == 0 ? "A" : "C";
			return create_csv_file(f, "_leq", n, "Date,Time,L" + w + "eq,Overload");
		}

		/// <summary>
		/// Creates the output file n of the chosen session in the chosen folder, named session name +
		/// suffix + n (none for 0) + ".csv", and writes its header line.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool create_csv_file(void** f, string suffix, int n, string header)
		{
			// The name is read from the m_session-th 32-byte record, which starts with the string.
			basic_string* name = (basic_string*)(*(int*)m_sessions + (int)m_session * 32);
			// For example, session "S1" with suffix "_leq" and n 2 gives S1_leq2.csv in the chosen
			// folder, and n 0 gives S1_leq.csv.
			string path = System.IO.Path.Combine(new string(Module1.StringData(m_strSavePath)), new string(Module1.StringData(name)) + suffix + (n != 0 ? n.ToString() : "") + ".csv");
			CFile* file = Module1.CFileInit((CFile*)Module1.@new(64u), Module1.FILE_WRITE);
			*f = file;
			IntPtr text = Marshal.StringToHGlobalAnsi(path);
			try
			{
				if (Module1.CFileOpen(file, (sbyte*)text) == 0)
				{
					return false;
				}
			}
			finally
			{
				Marshal.FreeHGlobal(text);
			}
			write_line(file, header);
			return true;
		}

		private unsafe void write_line(void* f, string line)
		{
			// Every line ends with CR LF and is written in the ANSI code page.
			byte[] bytes = System.Text.Encoding.Default.GetBytes(line + "\r\n");
			fixed (byte* text = bytes)
			{
				Module1.CFileWrite((CFile*)f, (sbyte*)text, (uint)bytes.Length);
			}
		}

		private unsafe void close_file(void** f)
		{
			if (*f != null)
			{
				Module1.CFileClose((CFile*)*f);
				Module1.delete(*f);
				*f = null;
			}
		}

		private unsafe void release_resources()
		{
			if (m_sessions != null)
			{
				// Each record's name string is destroyed before the record block itself is
				// deleted.
				for (byte* record = (byte*)*(int*)m_sessions; record != (byte*)*(int*)((byte*)m_sessions + 4); record += 32)
				{
					Module1.StringDestroy((basic_string*)record);
				}
				Module1.delete((void*)*(int*)m_sessions);
				Module1.delete(m_sessions);
				m_sessions = null;
			}
			free_inbuffer();
			if (download_con != null)
			{
				Module1.NetDestroy(download_con);
				Module1.delete(download_con);
				download_con = null;
			}
			if (m_tx_buffer != null)
			{
				Module1.delete_byte_array(m_tx_buffer);
				m_tx_buffer = null;
			}
			if (m_strSavePath != null)
			{
				Module1.StringDestroy(m_strSavePath);
				Module1.delete(m_strSavePath);
				m_strSavePath = null;
			}
			// m_stat_parameters is deleted without a null check and then nulled.
			Module1.delete(m_stat_parameters);
			m_stat_parameters = null;
			if (components != null)
			{
				components.Dispose();
			}
		}
	}
}
