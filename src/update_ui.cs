/*
 * A software-update window. On load it opens a CUdp listener on ANNOUNCE_PORT and starts a
 * background worker that waits for a logger's announcement. When one arrives, the worker calls
 * back onto the form's thread to show the address and run TftpDownload. TftpDownload asks for an
 * image file and starts tftp.exe to PUT it to the logger, and TftpDone reports the result when the
 * process exits. Cancel stops the wait, and Dispose closes the listener along with the form's
 * components.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public partial class update_ui : Form
{
	private Button btnCancel;

	private Label label1;

	private BackgroundWorker bgnUdp;

	private System.ComponentModel.Container components;

	/// <summary>
	/// Created in update_ui_Load and owned by this form. The worker reads from it, and Dispose
	/// closes its socket and Winsock.
	/// </summary>
	private CUdp m_UdpClient;

	/// <summary>
	/// Set by TftpDownload and disposed by TftpDone when the process exits.
	/// </summary>
	private System.Diagnostics.Process procTftp;

	public update_ui()
	{
		bool flag = false;
		try
		{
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
				CUdp cUdp = m_UdpClient;
				if (cUdp != null)
				{
					((IDisposable)cUdp).Dispose();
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
		btnCancel = new Button();
		label1 = new Label();
		bgnUdp = new BackgroundWorker();
		this.SuspendLayout();
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(205, 43);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 0;
		btnCancel.Text = "Cancel";
		btnCancel.UseVisualStyleBackColor = true;
		btnCancel.Click += new EventHandler(btnCancel_Click);
		label1.AutoSize = true;
		label1.Location = new Point(12, 9);
		label1.Name = "label1";
		label1.Size = new Size(35, 13);
		label1.TabIndex = 1;
		label1.Text = "Waiting...";
		bgnUdp.WorkerReportsProgress = true;
		bgnUdp.WorkerSupportsCancellation = true;
		bgnUdp.DoWork += new DoWorkEventHandler(UdpWork);
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new Size(292, 83);
		this.Controls.Add(label1);
		this.Controls.Add(btnCancel);
		this.FormBorderStyle = FormBorderStyle.Fixed3D;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "update_ui";
		this.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "Software Update";
		this.Load += new EventHandler(update_ui_Load);
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	private void SetButtons([MarshalAs(UnmanagedType.U1)] bool bEnable)
	{
		btnCancel.Enabled = bEnable;
		GC.KeepAlive(this);
	}

	private void TftpDone(object sender, EventArgs e)
	{
		// tftp.exe exits 0 only when the logger acknowledged the whole file.
		int exitCode = procTftp.ExitCode;
		// ExitCode is read before Close, which releases the process.
		procTftp.Close();
		System.Diagnostics.Process obj = procTftp;
		if (obj != null)
		{
			obj.Dispose();
		}
		SetButtons(true);
		label1.Text = exitCode == 0 ? "Download Complete" : "Download Failed";
		GC.KeepAlive(this);
	}

	private void TftpDownload(string pstrIp)
	{
		using (OpenFileDialog openFileDialog = new OpenFileDialog())
		{
			openFileDialog.Multiselect = false;
			openFileDialog.DefaultExt = "bin";
			openFileDialog.Filter = "Binary Files |*.bin|All Files|*.*";
			openFileDialog.RestoreDirectory = true;
			IPAddress address;
			// An address that does not parse and a cancelled file choice both end without starting
			// tftp.exe. Both show the same error text.
			if (IPAddress.TryParse(pstrIp, out address) && openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				System.Diagnostics.Process process = (procTftp = new System.Diagnostics.Process());
				if (process != null)
				{
					process.EnableRaisingEvents = true;
					// Exited then runs TftpDone on the form's thread.
					process.SynchronizingObject = this;
					procTftp.StartInfo.CreateNoWindow = false;
					procTftp.StartInfo.Domain = "";
					procTftp.StartInfo.FileName = "tftp.exe";
					procTftp.StartInfo.Arguments = " -i -p980 " + pstrIp + " PUT \"" + openFileDialog.FileName + "\" boot.bin";
					procTftp.StartInfo.LoadUserProfile = false;
					procTftp.StartInfo.UseShellExecute = true;
					procTftp.StartInfo.RedirectStandardOutput = false;
					procTftp.StartInfo.RedirectStandardError = false;
					procTftp.StartInfo.UserName = "";
					procTftp.Exited += new EventHandler(TftpDone);
					// Cancel stays disabled until TftpDone re-enables it, or until starting tftp.exe
					// fails.
					SetButtons(false);
					try
					{
						procTftp.Start();
						label1.Text = "Downloading...";
					}
					catch (Win32Exception)
					{
						SetButtons(true);
						label1.Text = "Error Starting TFTP Process";
					}
				}
			}
			else
			{
				label1.Text = "Error Starting TFTP Process";
			}
		}
		GC.KeepAlive(this);
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		// This only signals the worker. UdpWork sees CancellationPending after its current 100 ms
		// wait and returns.
		bgnUdp.CancelAsync();
		GC.KeepAlive(this);
	}

	// The UDP port a logger ready for new software announces itself to. The announcement is one
	// datagram holding the logger's IP address as ASCII text (e.g. "192.168.1.20"), optionally
	// NUL-terminated.
	internal const int ANNOUNCE_PORT = 7211;

	private unsafe void update_ui_Load(object sender, EventArgs e)
	{
		void* hEvent = null;
		// CUdp sets hEvent to -1 and replaces it only when the bind and event setup succeed. If
		// its malloc fails, hEvent stays null.
		m_UdpClient = new CUdp(ANNOUNCE_PORT, &hEvent);
		// The handle is passed as an IntPtr because DoWork's argument is an object.
		bgnUdp.RunWorkerAsync((IntPtr)hEvent);
		GC.KeepAlive(this);
	}

	private void SetStatus(string text)
	{
		label1.Text = text;
		GC.KeepAlive(this);
	}

	// Waits up to the client's iListenWait seconds, or until Cancel, for the announcement, then
	// hands the address it holds to TftpDownload on the form's thread.
	private unsafe void UdpWork(object sender, DoWorkEventArgs e)
	{
		void* hEvent = (void*)(IntPtr)e.Argument;
		BackgroundWorker worker = (BackgroundWorker)sender;
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		sbyte* buffer = stackalloc sbyte[256];
		Invoke(new Action<string>(SetStatus), "Waiting for the logger...");
		// ListenWait is 60 seconds, the value CUdp's constructor sets.
		while (watch.Elapsed.TotalSeconds < m_UdpClient.ListenWait)
		{
			if (worker.CancellationPending)
			{
				e.Cancel = true;
				return;
			}
			// Waiting at most 100 ms lets Cancel and the time limit be checked about ten times a
			// second. A result of 0 means the single event is signalled.
			if (Module1.WSAWaitForMultipleEvents(1u, &hEvent, false, 100u, false) == 0)
			{
				// Reading at most 255 bytes leaves room for the NUL written after the data. A
				// negative result is a negated Winsock error; like an empty datagram, it just
				// keeps the loop waiting.
				int num = m_UdpClient.Read(buffer, 255u);
				if (num > 0)
				{
					buffer[num] = 0;
					// new string(sbyte*) stops at the first NUL, so both a NUL-terminated and a
					// bare announcement give the address text.
					string ip = new string(buffer);
					Invoke(new Action<string>(SetStatus), "Logger found at " + ip);
					// Invoke blocks the worker until TftpDownload, including its file dialog,
					// returns on the form's thread.
					Invoke(new Action<string>(TftpDownload), ip);
					return;
				}
			}
		}
		// Reached only when the time limit passes with no datagram read.
		Invoke(new Action<string>(SetStatus), "Timed out waiting for the logger");
	}
}
