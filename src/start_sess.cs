/*
 * A modal dialog that asks for a session name and returns it through memory the caller owns. The
 * constructor keeps the caller's name buffer, its size, the result flag and the message and
 * results pointers. The Start handler turns the text into a NUL-terminated byte string, checks it
 * with session_name_valid, and copies it into the caller's buffer only when it passes. Update
 * Configuration opens cfg_frm on the same message and results pointers. The caller's buffers must
 * stay valid while the form lives, since the handlers write through them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using rem_app;

public partial class start_sess : Form
{
	private unsafe msgs* m_messages = null;

	private unsafe results_marshall* m_results = null;

	private unsafe sbyte* m_session_name = null;

	/// <summary>
	/// Size of the caller's name buffer in bytes; a name must be shorter than this so that its NUL
	/// also fits.
	/// </summary>
	private int m_length = 0;

	private unsafe bool* m_name_ok = null;

	private bool m_isInm = false;

	private System.ComponentModel.Container components;

	private Label label1;

	private TextBox txt_session_name;

	private Button btn_cancel;

	private GroupBox grp_session_settings;

	private Button btn_update_config;

	private Button btn_ok;

	protected start_sess()
	{
	}

	public unsafe start_sess(msgs* messages, results_marshall* results, sbyte* name, int len, bool* name_test, bool* isInm)
	{
		m_messages = messages;
		m_results = results;
		m_session_name = null;
		m_length = 0;
		m_name_ok = null;
		// isInm is read once here, so the form keeps the value and not the pointer.
		m_isInm = *(byte*)isInm != 0;
		bool flag = false;
		// If InitializeComponent throws, the finally block disposes the half-built form before the
		// exception leaves the constructor.
		try
		{
			m_session_name = name;
			m_length = len;
			m_name_ok = name_test;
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
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				System.ComponentModel.Container container = components;
				if (container != null)
				{
					((IDisposable)container).Dispose();
				}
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

	private void InitializeComponent()
	{
		label1 = new Label();
		txt_session_name = new TextBox();
		btn_cancel = new Button();
		btn_ok = new Button();
		grp_session_settings = new GroupBox();
		btn_update_config = new Button();
		grp_session_settings.SuspendLayout();
		this.SuspendLayout();
		label1.AutoSize = true;
		label1.Location = new Point(7, 22);
		label1.Name = "label1";
		label1.Size = new Size(81, 13);
		label1.TabIndex = 0;
		label1.Text = "Session Name :";
		txt_session_name.Location = new Point(88, 19);
		txt_session_name.Name = "txt_session_name";
		txt_session_name.Size = new Size(191, 20);
		txt_session_name.TabIndex = 1;
		btn_cancel.DialogResult = DialogResult.Cancel;
		btn_cancel.Location = new Point(217, 66);
		btn_cancel.Name = "btn_cancel";
		btn_cancel.Size = new Size(75, 23);
		btn_cancel.TabIndex = 4;
		btn_cancel.Text = "Cancel";
		btn_cancel.UseVisualStyleBackColor = true;
		btn_ok.Location = new Point(136, 66);
		btn_ok.Name = "btn_ok";
		btn_ok.Size = new Size(75, 23);
		btn_ok.TabIndex = 3;
		btn_ok.Text = "Start";
		btn_ok.UseVisualStyleBackColor = true;
		btn_ok.Click += new EventHandler(btn_ok_Click);
		grp_session_settings.Controls.Add(txt_session_name);
		grp_session_settings.Controls.Add(label1);
		grp_session_settings.Location = new Point(6, 12);
		grp_session_settings.Name = "grp_session_settings";
		grp_session_settings.Size = new Size(286, 48);
		grp_session_settings.TabIndex = 5;
		grp_session_settings.TabStop = false;
		grp_session_settings.Text = "Session Settings";
		btn_update_config.Location = new Point(6, 66);
		btn_update_config.Name = "btn_update_config";
		btn_update_config.Size = new Size(124, 22);
		btn_update_config.TabIndex = 6;
		btn_update_config.Text = "Update Configuration";
		btn_update_config.UseVisualStyleBackColor = true;
		btn_update_config.Click += new EventHandler(btn_update_config_Click);
		this.AcceptButton = btn_ok;
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new Size(297, 97);
		this.Controls.Add(btn_update_config);
		this.Controls.Add(grp_session_settings);
		this.Controls.Add(btn_ok);
		this.Controls.Add(btn_cancel);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "start_sess";
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Start Session";
		grp_session_settings.ResumeLayout(false);
		grp_session_settings.PerformLayout();
		this.ResumeLayout(false);
	}

	private unsafe void btn_update_config_Click(object sender, EventArgs e)
	{
		// cfg_frm works on this dialog's message and results pointers, so any change it makes is
		// seen by whoever reads them after this dialog closes.
		using (cfg_frm cfgForm = new cfg_frm(m_messages, m_results, true, true, m_isInm))
		{
			cfgForm.ShowDialog();
		}
		GC.KeepAlive(this);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private unsafe bool session_name_valid(sbyte* name)
	{
		sbyte* end = name;
		while (*end != 0)
		{
			end++;
		}
		// This is the length without the NUL. For example, with m_length 32, names of 1 to 31
		// characters pass.
		int length = (int)(end - name);
		if (length == 0 || length >= m_length)
		{
			return false;
		}
		for (sbyte* ptr = name; *ptr != 0; ptr++)
		{
			sbyte c = *ptr;
			// 32, 45 and 95 are space, hyphen and underscore in ASCII. Any other byte that isalnum
			// rejects makes the whole name invalid.
			if (Module1.isalnum(c) == 0 && c != 32 && c != 45 && c != 95)
			{
				return false;
			}
		}
		GC.KeepAlive(this);
		return true;
	}

	/// <summary>
	/// Copies a valid name into the caller's buffer, sets its flag and closes with OK; a bad or empty
	/// name is told to the user and the dialog stays open. btn_ok has no DialogResult of its own:
	/// Mono closes a modal form as soon as the button sets one, before this handler runs.
	/// </summary>
	private unsafe void btn_ok_Click(object sender, EventArgs e)
	{
		string text = txt_session_name.Text;
		sbyte* name = stackalloc sbyte[text.Length + 1];
		for (int i = 0; i < text.Length; i++)
		{
			// Characters above 127 become '/', which session_name_valid rejects, so a non-ASCII
			// name never reaches the caller's buffer.
			name[i] = text[i] < 128 ? (sbyte)text[i] : (sbyte)'/';
		}
		name[text.Length] = 0;
		bool valid = session_name_valid(name);
		*m_name_ok = valid;
		if (valid)
		{
			Module1.memmove(m_session_name, name, (uint)(text.Length + 1));
			this.DialogResult = DialogResult.OK;
		}
		else
		{
			MessageBox.Show("A session name has 1 to " + (m_length - 1) + " letters, digits, spaces, hyphens or underscores.", "Invalid Session Name", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			// None keeps the modal dialog open so the user can correct the name.
			this.DialogResult = DialogResult.None;
		}
		GC.KeepAlive(this);
	}
}
