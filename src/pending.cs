// TEMPORARY: declarations of the members later issues fill in.
using System;
using System.ComponentModel;
using System.Windows.Forms;

public partial class time_frm
{
	public unsafe time_frm(time_message* msg) { InitializeComponent(); }
	private void btn_OK_Click(object sender, EventArgs e) { }
}
public partial class trigger_frm
{
	private void get_triggers() { }
	private void display_triggers() { }
}
public partial class cfg_frm : Form
{
	public unsafe cfg_frm(msgs* messages, results_marshall* results, bool a, bool b, bool isInm) { }
}
public partial class update_ui
{
	private void update_ui_Load(object sender, EventArgs e) { }
	private void UdpWork(object sender, DoWorkEventArgs e) { }
}
internal partial class CUdp
{
	private unsafe void Listen(void** phEvent) { }
}
public partial class disk_frmt
{
	private void BuildDriveList() { }
	private void AddDrives() { }
	private void wrk_format_DoWork(object sender, DoWorkEventArgs e) { }
}
internal partial class Module1
{
	internal static unsafe void construct_drive_list(std.DriveList* l) { }
	internal static unsafe void destroy_drive_list(std.DriveList* l) { }
	internal static unsafe vcnet.CFreqTable* bks(vcnet.CFreqTable* t, int n) { return t; }
	internal static unsafe void bkt(vcnet.CFreqTable* t) { }
	internal static unsafe void bku(vcnet.CFreqTable* t, int a, int b) { }
	internal static unsafe void bkv(vcnet.CFreqTable* t, int a, int b) { }
	internal static unsafe bool btn(CSessParse* e, sbyte* c) { return false; }
}
namespace Calibration
{
	partial class CArb
	{
		public bool Set(float f, float l) { return false; }
	}
}
namespace rem_app
{
	public partial class download_frm
	{
		public unsafe download_frm(sbyte* address, sbyte* password, int length, bool inm) { InitializeComponent(); }
		public unsafe int send_msg(msgs.message_id id, void* data) { return 0; }
		private void btn_dload_click(object sender, EventArgs e) { }
		private void file_builder_worker_do_work(object sender, DoWorkEventArgs e) { }
		private void file_builder_worker_progress(object sender, ProgressChangedEventArgs e) { }
		private unsafe bool create_stat_file(void** f, int n) { return false; }
		private unsafe bool create_leq_file(void** f, int n) { return false; }
		private void ccx() { }
	}
	public partial class el_conversion
	{
		public el_conversion() { InitializeComponent(); }
		private void btn_ok_Click(object sender, EventArgs e) { }
		private void build_stats_file(object sender, DoWorkEventArgs e) { }
		private void timer_1s_tick(object sender, EventArgs e) { }
		private unsafe bool file_open(CFile* a, CFile* b, string n) { return false; }
	}
}
