/*
 * A window that polls the logger once a second for its 50 trigger buffers and lists them in a
 * grid. Each timer tick sends a get-triggers request and redraws the grid from a static unmanaged
 * block. update_triggers, called from outside with the logger's answer, copies the records into
 * that block. The constructor allocates the block and sends the first request. Dispose frees the
 * block and sets it to null, so an answer that arrives later is dropped.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using rem_app;

public partial class trigger_frm : Form
{
	private static unsafe msgs.trigger_status_type* trigger_stats = null;

	private IContainer components;

	private Button btn_cancel;

	private Timer refresh_timer;

	private DataGridView datagrid_triggers;

	private DataGridViewTextBoxColumn col_record;

	private DataGridViewTextBoxColumn col_status;

	private DataGridViewTextBoxColumn col_duration;

	private DataGridViewTextBoxColumn col_filename;

	private GroupBox grp_buffer_stats;

	public unsafe trigger_frm()
	{
		bool flag = false;
		try
		{
			InitializeComponent();
			// One row per buffer. display_triggers writes rows 0 to 49 and relies on them
			// existing.
			datagrid_triggers.RowCount = 50;
			// 26600 bytes hold the 50 records that update_triggers copies. malloc does not clear
			// them, so rows show leftover bytes until the first answer arrives.
			trigger_stats = (msgs.trigger_status_type*)Module1.malloc(26600u);
			this.get_triggers();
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
				Module1.free((void*)trigger_stats);
				trigger_stats = null;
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
		this.components = new System.ComponentModel.Container();
		grp_buffer_stats = new GroupBox();
		datagrid_triggers = new DataGridView();
		col_record = new DataGridViewTextBoxColumn();
		col_status = new DataGridViewTextBoxColumn();
		col_duration = new DataGridViewTextBoxColumn();
		col_filename = new DataGridViewTextBoxColumn();
		btn_cancel = new Button();
		refresh_timer = new Timer(this.components);
		grp_buffer_stats.SuspendLayout();
		((ISupportInitialize)datagrid_triggers).BeginInit();
		this.SuspendLayout();
		grp_buffer_stats.Controls.Add(datagrid_triggers);
		grp_buffer_stats.Location = new Point(12, 12);
		grp_buffer_stats.Name = "grp_buffer_stats";
		grp_buffer_stats.Size = new Size(635, 801);
		grp_buffer_stats.TabIndex = 0;
		grp_buffer_stats.TabStop = false;
		grp_buffer_stats.Text = "Trigger Buffer Status";
		datagrid_triggers.AllowUserToAddRows = false;
		datagrid_triggers.AllowUserToDeleteRows = false;
		datagrid_triggers.AllowUserToResizeRows = false;
		datagrid_triggers.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		datagrid_triggers.Columns.AddRange(new DataGridViewColumn[4] { col_record, col_status, col_duration, col_filename });
		datagrid_triggers.Location = new Point(6, 19);
		datagrid_triggers.MultiSelect = false;
		datagrid_triggers.Name = "datagrid_triggers";
		datagrid_triggers.ReadOnly = true;
		datagrid_triggers.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		datagrid_triggers.ShowCellErrors = false;
		datagrid_triggers.ShowCellToolTips = false;
		datagrid_triggers.ShowEditingIcon = false;
		datagrid_triggers.ShowRowErrors = false;
		datagrid_triggers.Size = new Size(623, 782);
		datagrid_triggers.TabIndex = 1;
		col_record.HeaderText = "Buffer";
		col_record.Name = "col_record";
		col_record.ReadOnly = true;
		col_status.HeaderText = "Status";
		col_status.Name = "col_status";
		col_status.ReadOnly = true;
		col_duration.HeaderText = "Duration";
		col_duration.Name = "col_duration";
		col_duration.ReadOnly = true;
		col_filename.HeaderText = "Filename";
		col_filename.Name = "col_filename";
		col_filename.ReadOnly = true;
		btn_cancel.DialogResult = DialogResult.Cancel;
		btn_cancel.Location = new Point(572, 819);
		btn_cancel.Name = "btn_cancel";
		btn_cancel.Size = new Size(75, 23);
		btn_cancel.TabIndex = 1;
		btn_cancel.Text = "Cancel";
		btn_cancel.UseVisualStyleBackColor = true;
		refresh_timer.Enabled = true;
		refresh_timer.Interval = 1000;
		refresh_timer.Tick += new EventHandler(refresh_timer_Tick);
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new Size(659, 854);
		this.Controls.Add(btn_cancel);
		this.Controls.Add(grp_buffer_stats);
		this.MaximizeBox = false;
		this.Name = "trigger_frm";
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Detailed Trigger Buffer View";
		grp_buffer_stats.ResumeLayout(false);
		((ISupportInitialize)datagrid_triggers).EndInit();
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Sends the next request, then shows the block as it was last filled. That data may predate
	/// this tick's request.
	/// </summary>
	private void refresh_timer_Tick(object sender, EventArgs e)
	{
		this.get_triggers();
		this.display_triggers();
	}

	/// <summary>
	/// Measures the distance from start to end around a ring of 540 blocks. When end has wrapped
	/// past the top, 540 is added; for example, start 530 and end 10 give 10 - 530 + 540 = 20.
	/// </summary>
	private uint bchain_diff(int from, int to)
	{
		if (from <= to)
		{
			return (uint)(to - from);
		}
		return (uint)(to - from + 540);
	}

	/// <summary>Status texts by the logger's status number: free slot, still recording, closed.</summary>
	private static readonly string[] status_names = { "Empty", "Recording", "Complete" };

	/// <summary>Asks the logger for its trigger buffers; the answer lands in trigger_stats through update_triggers.</summary>
	private unsafe void get_triggers()
	{
		if (Form1.messages.write(msgs.message_id.remote_get_triggers, 0, null) <= 0)
		{
			Form1.write_error("Error Sending Get Triggers Request");
		}
		GC.KeepAlive(this);
	}

	/// <summary>Copies the logger's 50 trigger records into the shared block; shown on the next timer tick.</summary>
	public static unsafe void update_triggers(msgs.trigger_status_type* stats)
	{
		// An answer to the last request may come after the form closed and freed the block.
		if (trigger_stats != null)
		{
			Module1.memmove(trigger_stats, stats, 26600u);
		}
	}

	/// <summary>One row a buffer: its number, status, length in blocks from start to end, file name.</summary>
	private unsafe void display_triggers()
	{
		for (int i = 0; i < 50; i++)
		{
			msgs.trigger_status_type* t = trigger_stats + i;
			DataGridViewCellCollection cells = datagrid_triggers.Rows[i].Cells;
			cells[0].Value = i + 1;
			// Status numbers outside 0 to 2 are shown as the raw number.
			cells[1].Value = t->status >= 0 && t->status < status_names.Length ? status_names[t->status] : t->status.ToString();
			cells[2].Value = this.bchain_diff(t->start, t->end);
			cells[3].Value = new string(t->file_name);
		}
		GC.KeepAlive(this);
	}
}
