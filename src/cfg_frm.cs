using System;
using System.Windows.Forms;

// PENDING (issue 4)
public partial class cfg_frm : Form
{
	public unsafe cfg_frm(msgs* messages, results_marshall* results, bool a, bool b, bool isInm) { }
}
