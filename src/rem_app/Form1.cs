/*
 * Runs the main window of a remote logger client. The constructor allocates native buffers for the
 * message connection, the results, the link counter, the password and the time reply, then starts
 * disconnected. Connecting goes through the password dialog and Module1.ConnectClient, then starts
 * the 100 ms timer. Each tick calls Poll, which drains and dispatches incoming messages into the
 * shared results and redraws the level bars and status labels. set_connected keeps the timer, the
 * address box and the menu in step with the link. Dispose stops the timer before it frees the
 * native objects.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace rem_app
{
	/// <summary>
	/// The main window: the logger's address, the connection, its live levels and state, and a
	/// menu to every dialog.
	/// </summary>
	public unsafe partial class Form1 : Form
	{
		/// <summary>The logger's control port.</summary>
		internal const ushort LOGGER_PORT = 7210;

		/// <summary>Polls of the link (every 100 ms) with nothing heard before it counts as lost.</summary>
		internal const int LINK_TIMEOUT_POLLS = 50;

		/// <summary>
		/// Static, so every dialog reaches the same connection and results through these pointers.
		/// They are valid from the constructor until Dispose sets them to null, and constructing a
		/// second Form1 would replace them.
		/// </summary>
		internal static msgs* m_messages;
		internal static results_marshall* m_results;

		/// <summary>The connection every dialog sends its requests through.</summary>
		public static ref msgs messages => ref *m_messages;

		/// <summary>
		/// Poll resets this counter whenever a message arrives and calls CounterFail on each quiet
		/// poll.
		/// </summary>
		private Counter* m_link;
		/// <summary>
		/// The network event handle that ConnectClient returns; Poll passes it to GetNetworkEvents.
		/// </summary>
		private void* m_socket_event;
		/// <summary>
		/// These are filled by psw_dlg and reused for every later connect and by the download
		/// dialog, which logs in with the same password.
		/// </summary>
		private sbyte* m_password;
		private int* m_password_len;
		private msgs.results_response* m_latest;
		private time_message* m_time;
		/// <summary>
		/// Poll sets this when a time message of the exact size arrives. mnu_time_Click clears it
		/// before asking for the time.
		/// </summary>
		private bool m_time_arrived;
		private bool m_connected;
		private bool m_arl;
		private bool m_isInm;
		private ip_history m_history;
		private results_display m_display_a;
		private results_display m_display_c;
		private msclr.interop.UnicodeStringMarshaler m_prefix_a;
		private msclr.interop.UnicodeStringMarshaler m_prefix_c;
		/// <summary>
		/// Non-null only while the calibration dialog is open; show_results feeds it each new
		/// A-weighted level.
		/// </summary>
		private Calibration.CalibrationFrm.AsyncNewTime m_new_time;

		private IContainer components;
		private MenuStrip menu;
		private ToolStripMenuItem mnu_file;
		private ToolStripMenuItem mnu_exit;
		private ToolStripMenuItem mnu_logger;
		private ToolStripMenuItem mnu_connect;
		private ToolStripMenuItem mnu_disconnect;
		private ToolStripMenuItem mnu_start;
		private ToolStripMenuItem mnu_stop;
		private ToolStripMenuItem mnu_config;
		private ToolStripMenuItem mnu_time;
		private ToolStripMenuItem mnu_triggers;
		private ToolStripMenuItem mnu_buffers;
		private ToolStripMenuItem mnu_download;
		private ToolStripMenuItem mnu_erase;
		private ToolStripMenuItem mnu_update;
		private ToolStripMenuItem mnu_tools;
		private ToolStripMenuItem mnu_calibration;
		private ToolStripMenuItem mnu_el;
		private ToolStripMenuItem mnu_help;
		private ToolStripMenuItem mnu_about;
		private Label lbl_address;
		private Label lbl_level_a;
		private Label lbl_level_c;
		private Label lbl_state;
		private Label lbl_version;
		private Label lbl_session;
		private TextBox txt_address;
		private Button btn_connect;
		private ProgressBar bar_a;
		private ProgressBar bar_c;
		private CheckBox chk_leq;
		private Timer tmr_poll;

		/// <summary>
		/// m_arl must be set before InitializeComponent, which reads it to show or hide the EL menu
		/// item. The controls must exist before the displays and set_connected use them. If any
		/// step throws, flag stays false and the finally disposes the half-built form.
		/// </summary>
		public Form1(bool arl, bool timeout)
		{
			bool flag = false;
			try
			{
				m_arl = arl;
				InitializeComponent();
				m_messages = Module1.MsgsInit((msgs*)Module1.@new(4524u));
				m_results = Module1.ResultsMarshallInit((results_marshall*)Module1.@new(3640u));
				m_link = Module1.CounterInit((Counter*)Module1.@new(20u), LINK_TIMEOUT_POLLS, timeout);
				m_password = (sbyte*)Module1.@new(261u);
				m_password_len = (int*)Module1.@new(4u);
				m_latest = (msgs.results_response*)Module1.@new(356u);
				m_time = (time_message*)Module1.@new(188u);
				// A single pointer serves both prefixes. Each marshaler is kept in a field and
				// disposed only after its display.
				char* prefix;
				m_prefix_a = new msclr.interop.UnicodeStringMarshaler(&prefix, "LAeq ");
				m_display_a = new results_display(lbl_level_a, bar_a, prefix, false);
				m_prefix_c = new msclr.interop.UnicodeStringMarshaler(&prefix, "LCeq ");
				m_display_c = new results_display(lbl_level_c, bar_c, prefix, false);
				m_history = new ip_history(txt_address.AutoCompleteCustomSource);
				set_connected(false);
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

		/// <summary>Tells the user of an error in a dialog's request.</summary>
		public static void write_error(string error)
		{
			MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// The timer runs only while connected, so Poll never ticks on a closed socket. The address
		/// box is locked for the length of the session.
		/// </summary>
		private void set_connected(bool connected)
		{
			m_connected = connected;
			tmr_poll.Enabled = connected;
			txt_address.Enabled = !connected;
			btn_connect.Text = connected ? "Disconnect" : "Connect";
			mnu_connect.Enabled = !connected;
			foreach (ToolStripMenuItem item in new[] { mnu_disconnect, mnu_start, mnu_stop, mnu_config, mnu_time, mnu_triggers, mnu_buffers, mnu_download, mnu_calibration })
				item.Enabled = connected;
			if (!connected)
			{
				lbl_state.Text = "Not connected";
				lbl_session.Text = "";
			}
			GC.KeepAlive(this);
		}

		/// <summary>Connects to the address typed, with the password the user gives.</summary>
		internal bool Connect()
		{
			string address = txt_address.Text.Trim();
			if (address.Length == 0)
			{
				write_error("Enter the logger's address.");
				return false;
			}
			// A cancelled password dialog returns false and leaves the connection untouched.
			using (psw_dlg dlg = new psw_dlg(m_password, m_password_len, "Logger Password", "Password :", (sbyte)'*'))
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return false;
			}
			return Connect(address);
		}

		/// <summary>Connects with the password already in m_password; a refused one leaves nothing open.</summary>
		internal bool Connect(string address)
		{
			bool con_stat = false;
			// The ANSI copy is freed in the finally, even if ConnectClient throws.
			IntPtr addr = Marshal.StringToHGlobalAnsi(address);
			void* socket_event;
			bool ok;
			try
			{
				ok = Module1.ConnectClient(m_messages, (sbyte*)addr, &socket_event, LOGGER_PORT, ref con_stat, m_password, *m_password_len);
			}
			finally
			{
				Marshal.FreeHGlobal(addr);
			}
			if (!ok)
			{
				// The socket is read before CleanClient resets it. A failure that still left a
				// socket open is reported as a refused password; a failure with no socket is
				// reported as unreachable.
				bool refused = m_messages->client.m_Socket != -1;
				Module1.CleanClient(m_messages);
				write_error(refused ? "The logger refused the password." : "Could not connect to " + address + ".");
				return false;
			}
			m_socket_event = socket_event;
			// The address is added to the history and the autocomplete list is reloaded from it.
			m_history.add(address);
			m_history.get(txt_address.AutoCompleteCustomSource);
			// The counter is reset so the timeout counts from the moment of connection.
			Module1.CounterReset(m_link);
			lbl_state.Text = "Connected";
			set_connected(true);
			return true;
		}

		internal void Disconnect(string reason)
		{
			Module1.CleanClient(m_messages);
			// Clears the partial-header count so the next connection starts reading from zero.
			m_messages->rx_header_got = 0;
			set_connected(false);
			if (reason != null)
				lbl_state.Text = reason;
			GC.KeepAlive(this);
		}

		/// <summary>Reads what the logger sent and hands each message on; counts a quiet poll toward the timeout.</summary>
		internal void Poll()
		{
			if (!m_connected)
				return;
			_WSANETWORKEVENTS events;
			void* ev = m_socket_event;
			Module1.GetNetworkEvents(m_messages, &ev, &events);
			bool heard = false;
			if ((events.lNetworkEvents & Module1.FD_READ) != 0)
			{
				int got;
				// ReadMessage returns a positive value for each message it reads, 0 when nothing
				// is left, and a negative value on error.
				while ((got = Module1.ReadMessage(m_messages)) > 0)
				{
					heard = true;
					Module1.DispatchMessage(m_messages, m_results);
					// Only a time message whose length equals sizeof(time_message) is copied, so a
					// short reply never overruns m_time.
					if (m_messages->rx_id == msgs.message_id.time && m_messages->rx_length == sizeof(time_message))
					{
						*m_time = *(time_message*)m_messages->rx_buffer;
						m_time_arrived = true;
					}
				}
				if (got < 0)
				{
					Disconnect("Connection lost");
					return;
				}
			}
			// FD_CLOSE is checked after the read loop, so any data that arrived together with the
			// close is still dispatched.
			if ((events.lNetworkEvents & Module1.FD_CLOSE) != 0)
			{
				Disconnect("Connection lost");
				return;
			}
			// With 50 polls every 100 ms, about 5 s of silence disconnects. Polls from
			// mnu_time_Click's 20 ms loop also count toward this limit.
			if (heard)
				Module1.CounterReset(m_link);
			else if (Module1.CounterFail(m_link))
			{
				Disconnect("Connection timed out");
				return;
			}
			show_results();
		}

		private void show_results()
		{
			// The levels change only when new results exist. The state, version and session labels
			// below are refreshed on every poll.
			if (Module1.TakeLatestResults(m_results, m_latest))
			{
				bool overload = m_latest->overload != 0;
				m_display_a.Display(m_latest->spl_a, overload);
				m_display_c.Display(m_latest->spl_c, overload);
				if (m_new_time != null)
					m_new_time(DateTime.Now, m_latest->spl_a);
			}
			float version;
			string text = "Logger: " + Module1.GetLoggerState(m_results);
			if (Module1.GetLoggerWarnings(m_results) != 0)
				text += ", warnings 0x" + Module1.GetLoggerWarnings(m_results).ToString("X");
			lbl_state.Text = text;
			// The version is shown only when GetSlaveVersion succeeds; for example, 1.5 is shown
			// as "Software 1.50".
			lbl_version.Text = Module1.GetSlaveVersion(m_results, &version) ? "Software " + version.ToString("0.00") : "";
			// The error appears in brackets and the operation after a comma, with " starting"
			// appended while the operation starts.
			lbl_session.Text = "Session: " + Module1.GetSessionState(m_results)
				+ (Module1.GetSessionError(m_results) != msgs.session_error.none ? " (" + Module1.GetSessionError(m_results) + ")" : "")
				+ (Module1.GetOperationType(m_results) != msgs.logger_operation_type.none ? ", " + Module1.GetOperationType(m_results)
					+ (Module1.IsOperationStarting(m_results) ? " starting" : "") : "");
			GC.KeepAlive(this);
		}

		/// <summary>Sends a request that carries no data, telling the user when it cannot go.</summary>
		private bool request(msgs.message_id id)
		{
			// A result of zero or less from write means the request was not sent.
			if (messages.write(id, 0, null) <= 0)
			{
				write_error("Error sending the request to the logger.");
				return false;
			}
			return true;
		}

		private void btn_connect_Click(object sender, EventArgs e)
		{
			if (m_connected)
				Disconnect(null);
			else
				Connect();
		}

		private void mnu_disconnect_Click(object sender, EventArgs e)
		{
			Disconnect(null);
		}

		private void tmr_poll_Tick(object sender, EventArgs e)
		{
			Poll();
		}

		private void chk_leq_CheckedChanged(object sender, EventArgs e)
		{
			m_display_a.ToggleLeq(chk_leq.Checked);
			m_display_c.ToggleLeq(chk_leq.Checked);
		}

		private void mnu_start_Click(object sender, EventArgs e)
		{
			// start_sess fills this 32-byte buffer, and the whole 32 bytes are sent whatever the
			// length of the name.
			sbyte* name = stackalloc sbyte[32];
			bool name_ok = false;
			bool isInm = m_isInm;
			using (start_sess dlg = new start_sess(m_messages, m_results, name, 32, &name_ok, &isInm))
			{
				if (dlg.ShowDialog(this) != DialogResult.OK || !name_ok)
					return;
			}
			if (messages.write(msgs.message_id.start_session, 32, name) <= 0)
				write_error("Error sending the start of the session.");
		}

		private void mnu_stop_Click(object sender, EventArgs e)
		{
			request(msgs.message_id.stop_session);
		}

		private void mnu_config_Click(object sender, EventArgs e)
		{
			using (cfg_frm dlg = new cfg_frm(m_messages, m_results, false, false, m_isInm))
				dlg.ShowDialog(this);
		}

		/// <summary>Asks the logger for its clock, lets the user set it, and sends it back on OK.</summary>
		private void mnu_time_Click(object sender, EventArgs e)
		{
			// The flag is cleared before the request so that a reply left over from an earlier
			// request is not taken.
			m_time_arrived = false;
			if (!request(msgs.message_id.get_time))
				return;
			// Waits up to 3000 ms in 20 ms steps, calling Poll by hand on the UI thread. It stops
			// early if Poll disconnects.
			for (int waited = 0; !m_time_arrived && m_connected && waited < 3000; waited += 20)
			{
				Module1.Sleep(20);
				Poll();
			}
			if (!m_time_arrived)
			{
				write_error("The logger did not report its time.");
				return;
			}
			// time_frm edits m_time in place, and the edited struct is sent back whole on OK.
			using (time_frm dlg = new time_frm(m_time))
			{
				if (dlg.ShowDialog(this) == DialogResult.OK && messages.write(msgs.message_id.time, sizeof(time_message), m_time) <= 0)
					write_error("Error sending the time to the logger.");
			}
		}

		private void mnu_triggers_Click(object sender, EventArgs e)
		{
			using (trigger_frm dlg = new trigger_frm())
				dlg.ShowDialog(this);
		}

		private void mnu_buffers_Click(object sender, EventArgs e)
		{
			using (buffer_chain_frm dlg = new buffer_chain_frm())
				dlg.ShowDialog(this);
		}

		private void mnu_download_Click(object sender, EventArgs e)
		{
			// The download dialog gets its own ANSI copy of the address, which is freed once the
			// dialog closes.
			IntPtr addr = Marshal.StringToHGlobalAnsi(txt_address.Text.Trim());
			try
			{
				using (download_frm dlg = new download_frm((sbyte*)addr, m_password, *m_password_len, m_isInm))
					dlg.ShowDialog(this);
			}
			finally
			{
				Marshal.FreeHGlobal(addr);
			}
		}

		private void mnu_erase_Click(object sender, EventArgs e)
		{
			using (disk_frmt dlg = new disk_frmt())
				dlg.ShowDialog(this);
		}

		private void mnu_update_Click(object sender, EventArgs e)
		{
			using (update_ui dlg = new update_ui())
				dlg.ShowDialog(this);
		}

		private void mnu_calibration_Click(object sender, EventArgs e)
		{
			using (Calibration.CalibrationFrm dlg = new Calibration.CalibrationFrm())
			{
				// The delegate lives only while the dialog is open; the finally clears it even if
				// ShowDialog throws.
				m_new_time = new Calibration.CalibrationFrm.AsyncNewTime(dlg.NewLevel);
				try
				{
					dlg.ShowDialog(this);
				}
				finally
				{
					m_new_time = null;
				}
			}
		}

		private void mnu_el_Click(object sender, EventArgs e)
		{
			using (el_conversion dlg = new el_conversion())
				dlg.ShowDialog(this);
		}

		private void mnu_about_Click(object sender, EventArgs e)
		{
			using (about_frm dlg = new about_frm())
				dlg.ShowDialog(this);
		}

		private void mnu_exit_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// The timer is stopped first so that no Poll runs against freed native
					// objects.
					tmr_poll.Enabled = false;
					if (components != null)
						components.Dispose();
					// A second Dispose finds m_link null and frees nothing again.
					if (m_link != null)
					{
						Module1.DestroyMsgs(m_messages, 1u);
						Module1.DestroyResultsMarshall(m_results, 1u);
						Module1.DestroyCounter(m_link, 1u);
						m_messages = null;
						m_results = null;
						m_link = null;
					}
					// The displays are disposed before the marshalers that hold their prefixes.
					m_display_a.Dispose();
					m_display_c.Dispose();
					m_prefix_a.Dispose();
					m_prefix_c.Dispose();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		/// <summary>
		/// The Connect menu item shares btn_connect_Click. Both bars run from 0 to 140, and the
		/// poll timer fires every 100 ms.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			menu = new MenuStrip();
			mnu_file = new ToolStripMenuItem();
			mnu_exit = new ToolStripMenuItem();
			mnu_logger = new ToolStripMenuItem();
			mnu_connect = new ToolStripMenuItem();
			mnu_disconnect = new ToolStripMenuItem();
			mnu_start = new ToolStripMenuItem();
			mnu_stop = new ToolStripMenuItem();
			mnu_config = new ToolStripMenuItem();
			mnu_time = new ToolStripMenuItem();
			mnu_triggers = new ToolStripMenuItem();
			mnu_buffers = new ToolStripMenuItem();
			mnu_download = new ToolStripMenuItem();
			mnu_erase = new ToolStripMenuItem();
			mnu_update = new ToolStripMenuItem();
			mnu_tools = new ToolStripMenuItem();
			mnu_calibration = new ToolStripMenuItem();
			mnu_el = new ToolStripMenuItem();
			mnu_help = new ToolStripMenuItem();
			mnu_about = new ToolStripMenuItem();
			lbl_address = new Label();
			txt_address = new TextBox();
			btn_connect = new Button();
			lbl_level_a = new Label();
			bar_a = new ProgressBar();
			lbl_level_c = new Label();
			bar_c = new ProgressBar();
			chk_leq = new CheckBox();
			lbl_state = new Label();
			lbl_version = new Label();
			lbl_session = new Label();
			tmr_poll = new Timer(this.components);
			menu.SuspendLayout();
			this.SuspendLayout();
			menu.Items.AddRange(new ToolStripItem[] { mnu_file, mnu_logger, mnu_tools, mnu_help });
			mnu_file.DropDownItems.Add(mnu_exit);
			mnu_file.Text = "&File";
			mnu_exit.Text = "E&xit";
			mnu_exit.Click += new EventHandler(mnu_exit_Click);
			mnu_logger.DropDownItems.AddRange(new ToolStripItem[] { mnu_connect, mnu_disconnect, new ToolStripSeparator(), mnu_start, mnu_stop,
				mnu_config, mnu_time, new ToolStripSeparator(), mnu_triggers, mnu_buffers, mnu_download, new ToolStripSeparator(), mnu_erase, mnu_update });
			mnu_logger.Text = "&Logger";
			mnu_connect.Text = "&Connect...";
			mnu_connect.Click += new EventHandler(btn_connect_Click);
			mnu_disconnect.Text = "&Disconnect";
			mnu_disconnect.Click += new EventHandler(mnu_disconnect_Click);
			mnu_start.Text = "&Start Session...";
			mnu_start.Click += new EventHandler(mnu_start_Click);
			mnu_stop.Text = "S&top Session";
			mnu_stop.Click += new EventHandler(mnu_stop_Click);
			mnu_config.Text = "Con&figuration...";
			mnu_config.Click += new EventHandler(mnu_config_Click);
			mnu_time.Text = "Set &Time...";
			mnu_time.Click += new EventHandler(mnu_time_Click);
			mnu_triggers.Text = "T&rigger Buffers...";
			mnu_triggers.Click += new EventHandler(mnu_triggers_Click);
			mnu_buffers.Text = "&Internal Buffer Status...";
			mnu_buffers.Click += new EventHandler(mnu_buffers_Click);
			mnu_download.Text = "Do&wnload Sessions...";
			mnu_download.Click += new EventHandler(mnu_download_Click);
			mnu_erase.Text = "&Erase Disk...";
			mnu_erase.Click += new EventHandler(mnu_erase_Click);
			mnu_update.Text = "Software &Update...";
			mnu_update.Click += new EventHandler(mnu_update_Click);
			mnu_tools.DropDownItems.Add(mnu_calibration);
			mnu_tools.DropDownItems.Add(mnu_el);
			mnu_tools.Text = "&Tools";
			mnu_calibration.Text = "&Calibration...";
			mnu_calibration.Click += new EventHandler(mnu_calibration_Click);
			mnu_el.Text = "&EL Conversion...";
			mnu_el.Visible = m_arl;
			mnu_el.Click += new EventHandler(mnu_el_Click);
			mnu_help.DropDownItems.Add(mnu_about);
			mnu_help.Text = "&Help";
			mnu_about.Text = "&About...";
			mnu_about.Click += new EventHandler(mnu_about_Click);
			lbl_address.AutoSize = true;
			lbl_address.Location = new Point(12, 36);
			lbl_address.Text = "Logger Address :";
			txt_address.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
			txt_address.AutoCompleteSource = AutoCompleteSource.CustomSource;
			txt_address.Location = new Point(110, 33);
			txt_address.Name = "txt_address";
			txt_address.Size = new Size(150, 20);
			btn_connect.Location = new Point(270, 31);
			btn_connect.Name = "btn_connect";
			btn_connect.Size = new Size(80, 23);
			btn_connect.Text = "Connect";
			btn_connect.Click += new EventHandler(btn_connect_Click);
			lbl_level_a.Font = new Font(FontFamily.GenericSansSerif, 11f, FontStyle.Bold);
			lbl_level_a.Location = new Point(12, 70);
			lbl_level_a.Name = "lbl_level_a";
			lbl_level_a.Size = new Size(200, 20);
			bar_a.Location = new Point(12, 92);
			bar_a.Maximum = 140;
			bar_a.Minimum = 0;
			bar_a.Size = new Size(338, 14);
			lbl_level_c.Font = new Font(FontFamily.GenericSansSerif, 11f, FontStyle.Bold);
			lbl_level_c.Location = new Point(12, 114);
			lbl_level_c.Name = "lbl_level_c";
			lbl_level_c.Size = new Size(200, 20);
			bar_c.Location = new Point(12, 136);
			bar_c.Maximum = 140;
			bar_c.Minimum = 0;
			bar_c.Size = new Size(338, 14);
			chk_leq.AutoSize = true;
			chk_leq.Location = new Point(240, 70);
			chk_leq.Text = "Running Leq";
			chk_leq.CheckedChanged += new EventHandler(chk_leq_CheckedChanged);
			lbl_state.Location = new Point(12, 162);
			lbl_state.Name = "lbl_state";
			lbl_state.Size = new Size(338, 16);
			lbl_version.Location = new Point(12, 180);
			lbl_version.Name = "lbl_version";
			lbl_version.Size = new Size(338, 16);
			lbl_session.Location = new Point(12, 198);
			lbl_session.Name = "lbl_session";
			lbl_session.Size = new Size(338, 16);
			tmr_poll.Interval = 100;
			tmr_poll.Tick += new EventHandler(tmr_poll_Tick);
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(362, 222);
			this.Controls.Add(lbl_address);
			this.Controls.Add(txt_address);
			this.Controls.Add(btn_connect);
			this.Controls.Add(lbl_level_a);
			this.Controls.Add(bar_a);
			this.Controls.Add(lbl_level_c);
			this.Controls.Add(bar_c);
			this.Controls.Add(chk_leq);
			this.Controls.Add(lbl_state);
			this.Controls.Add(lbl_version);
			this.Controls.Add(lbl_session);
			this.Controls.Add(menu);
			this.MainMenuStrip = menu;
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "Remote Logger";
			menu.ResumeLayout(false);
			menu.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
