using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using rem_app;

/// <summary>
/// The logger's configuration: asks the logger for it on open, shows each configuration message
/// as it arrives in results_marshall's Configs (one control a field), and on OK sends back each
/// message the user changed. The logger's measurement settings and its trigger parameters shape
/// the session about to start: they can be changed only where the caller says so (start_sess,
/// before a session starts); from the main menu, where a session may be running, they are shown.
/// </summary>
public partial class cfg_frm : Form
{
	/// <summary>One field of a configuration message: its control and where it lies in Configs.</summary>
	private sealed class cfg_field
	{
		public msgs.message_id id;
		public int message;     // offset of its message in Configs
		public int size;        // size of its message
		public int offset;      // offset of the field in its message
		public char kind;       // 'i' int, 'f' float, 'b' int 0/1, 's' text
		public int length;      // bytes of a text field, with its NUL
		public string name;
		public Control control;
	}

	private unsafe results_marshall* m_results = null;

	// The configuration as last shown; what the controls are compared against on OK.
	private unsafe Configs* m_shown = null;

	private bool m_edit_logger = false;

	private bool m_edit_trigger = false;

	private bool m_isInm = false;

	private readonly System.Collections.Generic.List<cfg_field> m_fields = new System.Collections.Generic.List<cfg_field>();

	private IContainer components;

	private TabControl tab_config;

	private Label lbl_status;

	private Button btn_ok;

	private Button btn_cancel;

	private Timer tmr_config;

	/// <summary>
	/// edit_logger and edit_trigger let the user change the logger's measurement settings and its
	/// trigger parameters. isInm is the caller's measurement type; no field here depends on it.
	/// results must stay valid while the form is open. The requests go through Form1.messages, the
	/// link every dialog uses (the one messages points to).
	/// </summary>
	public unsafe cfg_frm(msgs* messages, results_marshall* results, bool edit_logger, bool edit_trigger, bool isInm)
	{
		m_results = results;
		m_edit_logger = edit_logger;
		m_edit_trigger = edit_trigger;
		m_isInm = isInm;
		bool flag = false;
		try
		{
			m_shown = (Configs*)Module1.@new((uint)sizeof(Configs));
			InitializeComponent();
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

	[HandleProcessCorruptedStateExceptions]
	protected override unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				IContainer container = components;
				if (container != null)
				{
					container.Dispose();
				}
				// Freed after components, whose disposal stops tmr_config.
				Module1.delete(m_shown);
				m_shown = null;
				GC.KeepAlive(this);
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
	/// Adds a page of one message's fields; spec lists them as "Name:kind offset[,length]" joined by
	/// ';', e.g. "Threshold (dB):f4;Text:s16,32".
	/// </summary>
	private unsafe void add_page(string title, msgs.message_id id, void* message, int size, bool editable, string spec)
	{
		TabPage page = new TabPage(title);
		int y = 10;
		foreach (string item in spec.Split(';'))
		{
			int colon = item.LastIndexOf(':');
			string[] where = item.Substring(colon + 2).Split(',');
			cfg_field field = new cfg_field();
			field.id = id;
			field.message = (int)((byte*)message - (byte*)m_shown);
			field.size = size;
			field.kind = item[colon + 1];
			field.offset = int.Parse(where[0], CultureInfo.InvariantCulture);
			field.length = where.Length > 1 ? int.Parse(where[1], CultureInfo.InvariantCulture) : 4;
			field.name = item.Substring(0, colon);
			if (field.kind == 'b')
			{
				CheckBox check = new CheckBox();
				check.Location = new Point(10, y);
				check.Size = new Size(300, 20);
				check.Text = field.name;
				field.control = check;
			}
			else
			{
				Label label = new Label();
				label.Location = new Point(10, y + 3);
				label.Size = new Size(130, 16);
				label.Text = field.name + " :";
				page.Controls.Add(label);
				TextBox box = new TextBox();
				box.Location = new Point(140, y);
				box.Size = new Size(260, 20);
				if (field.kind == 's')
				{
					box.MaxLength = field.length - 1;
				}
				field.control = box;
			}
			field.control.Name = "txt_" + (int)id + "_" + field.offset;
			field.control.Enabled = editable;
			page.Controls.Add(field.control);
			m_fields.Add(field);
			y += 26;
		}
		tab_config.TabPages.Add(page);
		GC.KeepAlive(this);
	}

	/// <summary>The field's value in cfg as its control shows it.</summary>
	private unsafe string field_text(Configs* cfg, cfg_field field)
	{
		byte* p = (byte*)cfg + field.message + field.offset;
		switch (field.kind)
		{
			case 'f':
				return (*(float*)p).ToString(CultureInfo.CurrentCulture);
			case 's':
				int n = 0;
				while (n < field.length && p[n] != 0)
				{
					n++;
				}
				return new string((sbyte*)p, 0, n);
			default:
				return (*(int*)p).ToString(CultureInfo.CurrentCulture);
		}
	}

	private static string control_text(cfg_field field)
	{
		return field.kind == 'b' ? (((CheckBox)field.control).Checked ? "1" : "0") : field.control.Text;
	}

	/// <summary>Shows the configuration as it last arrived and keeps it as the one shown.</summary>
	private unsafe void show_config()
	{
		*m_shown = m_results->configs;
		foreach (cfg_field field in m_fields)
		{
			string text = field_text(m_shown, field);
			if (field.kind == 'b')
			{
				((CheckBox)field.control).Checked = text != "0";
			}
			else
			{
				field.control.Text = text;
			}
		}
		GC.KeepAlive(this);
	}

	private unsafe void cfg_frm_Load(object sender, EventArgs e)
	{
		Module1.ClearViewed(m_results);
		if (Form1.messages.write(msgs.message_id.get_config, 0, null) <= 0)
		{
			Form1.write_error("Error asking the logger for its configuration.");
			lbl_status.Text = "The logger's configuration is not available.";
		}
		else
		{
			tmr_config.Enabled = true;
		}
		GC.KeepAlive(this);
	}

	/// <summary>Shows the configuration each time more of it arrives.</summary>
	private unsafe void tmr_config_Tick(object sender, EventArgs e)
	{
		if (Module1.HasConfigData(m_results))
		{
			Module1.ClearViewed(m_results);
			show_config();
			lbl_status.Text = "";
			btn_ok.Enabled = true;
		}
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Reads the changed fields into a copy of the configuration shown, sends each message that
	/// changed and closes with OK; a value that is not a number is told to the user and the dialog
	/// stays open (btn_ok sets no DialogResult itself: Mono would close before this runs).
	/// </summary>
	private unsafe void btn_ok_Click(object sender, EventArgs e)
	{
		Configs* edited = (Configs*)Module1.@new((uint)sizeof(Configs));
		try
		{
			*edited = *m_shown;
			foreach (cfg_field field in m_fields)
			{
				string text = control_text(field);
				if (!field.control.Enabled || text == field_text(m_shown, field))
				{
					continue;
				}
				byte* p = (byte*)edited + field.message + field.offset;
				int i;
				float f;
				if (field.kind == 's')
				{
					for (i = 0; i < field.length; i++)
					{
						p[i] = (byte)(i < text.Length && i < field.length - 1 ? (text[i] < 128 ? text[i] : '?') : 0);
					}
				}
				else if (field.kind == 'f' && float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out f))
				{
					*(float*)p = f;
				}
				else if (field.kind != 'f' && int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out i))
				{
					*(int*)p = i;
				}
				else
				{
					MessageBox.Show(field.name + " must be a number.", "Configuration", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					tab_config.SelectedTab = (TabPage)field.control.Parent;
					field.control.Focus();
					return;
				}
			}
			cfg_field last = null;
			foreach (cfg_field field in m_fields)
			{
				if (last != null && last.id == field.id)
				{
					continue;
				}
				last = field;
				byte* was = (byte*)m_shown + field.message;
				byte* now = (byte*)edited + field.message;
				int n = 0;
				while (n < field.size && was[n] == now[n])
				{
					n++;
				}
				if (n == field.size)
				{
					continue;
				}
				if (Form1.messages.write(field.id, field.size, now) <= 0)
				{
					Form1.write_error("Error sending the configuration to the logger.");
					return;
				}
				Module1.memmove(was, now, (uint)field.size);
			}
		}
		finally
		{
			Module1.delete(edited);
		}
		this.DialogResult = DialogResult.OK;
		GC.KeepAlive(this);
	}

	private unsafe void InitializeComponent()
	{
		this.components = new Container();
		tab_config = new TabControl();
		lbl_status = new Label();
		btn_ok = new Button();
		btn_cancel = new Button();
		tmr_config = new Timer(this.components);
		this.SuspendLayout();
		tab_config.Location = new Point(6, 6);
		tab_config.Name = "tab_config";
		tab_config.Size = new Size(420, 200);
		tab_config.TabIndex = 0;
		add_page("Logger", msgs.message_id.logger_config, &m_shown->logger_config, sizeof(msgs.logger_config_message), m_edit_logger,
			"Sample rate (Hz):i0;Weighting:i4;Time weighting:i8;Log interval (s):i12;Calibration:f16;Logger name:s20,64");
		add_page("Trigger", msgs.message_id.trigger_params, &m_shown->trigger, sizeof(msgs.trigger_params_message), m_edit_trigger,
			"Enabled:b0;Threshold (dB):f4;Pre-trigger (s):i8;Post-trigger (s):i12;Min. duration (s):i16;File prefix:s20,52");
		add_page("Alarm", msgs.message_id.alarm_desc, &m_shown->alarm, sizeof(msgs.alarm_desc_message), true,
			"Enabled:b0;Threshold (dB):f4;Duration (s):i8;Hysteresis (dB):i12;Text:s16,32");
		add_page("E-mail", msgs.message_id.email_desc, &m_shown->email, sizeof(msgs.email_desc_message), true,
			"Enabled:b0;Server:s4,260;From:s264,260;To:s524,1040;Subject:s1564,112");
		add_page("Aux Output", msgs.message_id.aux_output_params, &m_shown->aux, sizeof(msgs.aux_output_params_message), true,
			"Mode:i0;Threshold (dB):f4;Duration (s):i8;Text:s12,160");
		add_page("Noise Cloud", msgs.message_id.noise_cloud, &m_shown->noise_cloud, sizeof(msgs.noise_cloud_message), true,
			"Enabled:b0;Port:i4;Interval (s):i8;Host:s12,148");
		add_page("Noise Cloud (orig.)", msgs.message_id.noise_cloud_orig, &m_shown->noise_cloud_orig, sizeof(msgs.noise_cloud_message_orig), true,
			"Enabled:b0;Host:s4,60");
		lbl_status.Location = new Point(6, 216);
		lbl_status.Name = "lbl_status";
		lbl_status.Size = new Size(250, 16);
		lbl_status.Text = "Waiting for the logger's configuration...";
		btn_ok.Enabled = false;
		btn_ok.Location = new Point(270, 212);
		btn_ok.Name = "btn_ok";
		btn_ok.Size = new Size(75, 23);
		btn_ok.TabIndex = 1;
		btn_ok.Text = "OK";
		btn_ok.UseVisualStyleBackColor = true;
		btn_ok.Click += new EventHandler(btn_ok_Click);
		btn_cancel.DialogResult = DialogResult.Cancel;
		btn_cancel.Location = new Point(351, 212);
		btn_cancel.Name = "btn_cancel";
		btn_cancel.Size = new Size(75, 23);
		btn_cancel.TabIndex = 2;
		btn_cancel.Text = "Cancel";
		btn_cancel.UseVisualStyleBackColor = true;
		tmr_config.Interval = 100;
		tmr_config.Tick += new EventHandler(tmr_config_Tick);
		this.AcceptButton = btn_ok;
		this.CancelButton = btn_cancel;
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new Size(432, 242);
		this.Controls.Add(tab_config);
		this.Controls.Add(lbl_status);
		this.Controls.Add(btn_ok);
		this.Controls.Add(btn_cancel);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "cfg_frm";
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Logger Configuration";
		this.Load += new EventHandler(cfg_frm_Load);
		this.ResumeLayout(false);
	}
}
