/*
 * Shows a fixed dialog that lists removable drive roots and formats the chosen one as FAT32 on a
 * background worker. The constructor builds a native drive list, BuildDriveList fills it from the
 * system, and AddDrives copies its strings into the combo box in list order. Start saves the
 * selected index and runs the worker, which walks the same list to that index. Cancel requests a
 * stop while the worker runs and closes the dialog otherwise. Dispose releases the native list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public partial class disk_frmt : Form
{
	Button btn_start;
	BackgroundWorker wrk_format;
	Timer tmr_1sec;
	Label lbl_time;
	Button btn_cancel;
	ComboBox comboBox1;
	OpenFileDialog openFileDialog1;
	IContainer components;

	unsafe std.DriveList* m_lstDrives;
	int m_iIdx;
	public unsafe disk_frmt()
	{
		bool flag = false;
		try
		{
			this.InitializeComponent();
			// The 8-byte list header is zeroed before construct_drive_list builds the list in
			// place; flag2 frees the header only if construction throws.
			std.DriveList* ptr = (std.DriveList*)Module1.@new(8u);
			bool flag2 = false;
			std.DriveList* result;
			try
			{
				if (ptr != null)
				{
					*(int*)ptr = 0;
					*(int*)((byte*)ptr + 4) = 0;
					Module1.construct_drive_list(ptr);
					result = ptr;
					flag2 = true;
					
				}
				else
				{
					result = null;
					flag2 = true;
				}
			}
			finally
			{
				if (!flag2)
				{
					Module1.delete((void*)ptr, 8u);
				}

			}
			this.m_lstDrives = result;
			this.BuildDriveList();
			this.AddDrives();
			flag = true;
		}
		finally
		{
			// If any constructor step throws, the form is disposed before the exception
			// propagates.
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	private unsafe void release_resources()
	{
		// The list contents are destroyed before the header is freed, and the field is nulled so a
		// repeated call skips both.
		std.DriveList* ptr = this.m_lstDrives;
		if (ptr != null)
		{
			Module1.destroy_drive_list(ptr);
			Module1.delete((void*)ptr, 8u);
			this.m_lstDrives = null;
		}
		IContainer container = this.components;
		if (container != null)
		{
			container.Dispose();
		}
		GC.KeepAlive(this);
	}

	private void tmr_1sec_Tick(object sender, EventArgs e)
	{
	}
	private void btn_start_Click(object sender, EventArgs e)
	{
		btn_start.Enabled = false;
		btn_cancel.Enabled = true;
		tmr_1sec.Enabled = true;
		// The index is copied to a field because DoWork reads it on the worker thread instead of
		// touching the combo box.
		m_iIdx = comboBox1.SelectedIndex;

		wrk_format.RunWorkerAsync();
		GC.KeepAlive(this);
	}

	private void btn_cancel_Click(object sender, EventArgs e)
	{
		// While the worker runs, Cancel only raises CancellationPending, which the format callback
		// reads; otherwise it closes the dialog.
		if (wrk_format.IsBusy == true)
		{
			wrk_format.CancelAsync();
			btn_cancel.Enabled = false;
		}
		else
		{
			this.Close();
		}

	}

	private void wrk_format_ProgressChanged(object sender, ProgressChangedEventArgs e)
	{
	}

	private void wrk_format_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		btn_start.Enabled = true;
		btn_cancel.Enabled = true;
		GC.KeepAlive(this);
	}
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.btn_start = new System.Windows.Forms.Button();
		this.wrk_format = new System.ComponentModel.BackgroundWorker();
		this.tmr_1sec = new System.Windows.Forms.Timer(this.components);
		this.lbl_time = new System.Windows.Forms.Label();
		this.btn_cancel = new System.Windows.Forms.Button();
		this.comboBox1 = new System.Windows.Forms.ComboBox();
		this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
		this.SuspendLayout();
		// 
		// btn_start
		// 
		this.btn_start.Enabled = false;
		this.btn_start.Location = new System.Drawing.Point(5, 41);
		this.btn_start.Name = "btn_start";
		this.btn_start.Size = new System.Drawing.Size(75, 23);
		this.btn_start.TabIndex = 1;
		this.btn_start.Text = "Start";
		this.btn_start.UseVisualStyleBackColor = true;
		this.btn_start.Click += new System.EventHandler(this.btn_start_Click);
		// 
		// wrk_format
		// 
		this.wrk_format.WorkerSupportsCancellation = true;
		this.wrk_format.DoWork += new System.ComponentModel.DoWorkEventHandler(this.wrk_format_DoWork);
		this.wrk_format.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.wrk_format_RunWorkerCompleted);
		this.wrk_format.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.wrk_format_ProgressChanged);
		// 
		// tmr_1sec
		// 
		this.tmr_1sec.Interval = 1000;
		this.tmr_1sec.Tick += new System.EventHandler(this.tmr_1sec_Tick);
		// 
		// lbl_time
		// 
		this.lbl_time.AutoSize = true;
		this.lbl_time.Location = new System.Drawing.Point(12, 41);
		this.lbl_time.Name = "lbl_time";
		this.lbl_time.Size = new System.Drawing.Size(0, 13);
		this.lbl_time.TabIndex = 3;
		// 
		// btn_cancel
		// 
		this.btn_cancel.Location = new System.Drawing.Point(86, 41);
		this.btn_cancel.Name = "btn_cancel";
		this.btn_cancel.Size = new System.Drawing.Size(75, 23);
		this.btn_cancel.TabIndex = 4;
		this.btn_cancel.Text = "Cancel";
		this.btn_cancel.UseVisualStyleBackColor = true;
		this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
		// 
		// comboBox1
		// 
		this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBox1.FormattingEnabled = true;
		this.comboBox1.Location = new System.Drawing.Point(5, 9);
		this.comboBox1.Name = "comboBox1";
		this.comboBox1.Size = new System.Drawing.Size(156, 21);
		this.comboBox1.TabIndex = 5;
		// 
		// openFileDialog1
		// 
		this.openFileDialog1.FileName = "openFileDialog1";
		// 
		// disk_frmt
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(168, 74);
		this.ControlBox = false;
		this.Controls.Add(this.comboBox1);
		this.Controls.Add(this.btn_cancel);
		this.Controls.Add(this.lbl_time);
		this.Controls.Add(this.btn_start);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Name = "disk_frmt";
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Erase Disk";
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				// The return still runs the finally, so base.Dispose(true) happens even if
				// release_resources throws.
				release_resources();
				return;
			}
			finally
			{
				base.Dispose(true);
			}
		}
		base.Dispose(false);
	}

	/// <summary>Fills m_lstDrives with the roots of the removable drives the system reports.</summary>
	private unsafe void BuildDriveList()
	{
		// A call with a zero size returns the length needed; the second call fills the buffer and
		// is trusted only if it fits.
		uint size = Module1.GetLogicalDriveStringsA(0u, null);
		sbyte* buffer = (sbyte*)Module1.@new(size + 1u);
		if (Module1.GetLogicalDriveStringsA(size + 1u, buffer) <= size)
		{
			// The buffer holds null-terminated roots back to back and ends with an empty string;
			// for the root "E:\" count is 3, so root advances 4 bytes.
			for (sbyte* root = buffer; *root != 0; )
			{
				uint count = 0;
				while (root[count] != 0)
					count++;
				if (Module1.GetDriveTypeA(root) == Module1.DRIVE_REMOVABLE)
					Module1.DriveListPushBack(this.m_lstDrives, root, count);
				root += count + 1;
			}
		}
		Module1.delete((void*)buffer);
		GC.KeepAlive(this);
	}

	/// <summary>Lists the drives in comboBox1, the first chosen; Start is enabled when there is one.</summary>
	private unsafe void AddDrives()
	{
		// The first int of the list points to a sentinel node, and each node's first int points to
		// the next node, so the walk stops when it comes back to the sentinel.
		int head = *(int*)this.m_lstDrives;
		for (int node = *(int*)head; node != head; node = *(int*)node)
			comboBox1.Items.Add(new string(Module1.StringData((std.basic_string*)(node + 8))));
		if (comboBox1.Items.Count > 0)
		{
			comboBox1.SelectedIndex = 0;
			btn_start.Enabled = true;
		}
		GC.KeepAlive(this);
	}

	/// <summary>Formats drive m_iIdx of the list, stopping when cancelled.</summary>
	private unsafe void wrk_format_DoWork(object sender, DoWorkEventArgs e)
	{
		// The walk follows AddDrives' order, so combo index i names the i-th node; an index past
		// the end stops at the sentinel and formats nothing.
		int head = *(int*)this.m_lstDrives;
		int node = *(int*)head;
		for (int i = 0; i < m_iIdx && node != head; i++)
			node = *(int*)node;
		if (m_iIdx >= 0 && node != head)
		{
			string root = new string(Module1.StringData((std.basic_string*)(node + 8)));
			// The callback returns 0 once cancellation is requested and 1 otherwise.
			Module1.PFMIFSCALLBACK callback = (command, sub_action, info) => (byte)(wrk_format.CancellationPending ? 0 : 1);
			fixed (char* drive = root, file_system = "FAT32", label = "")
				Module1.FormatEx(drive, Module1.FMIFS_REMOVABLE, file_system, label, 1, 0u, callback);
		}
		// Setting e.Cancel makes RunWorkerCompletedEventArgs.Cancelled report the request.
		e.Cancel = wrk_format.CancellationPending;
		GC.KeepAlive(this);
	}
}
