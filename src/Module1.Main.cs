/*
 * Entry point that reads command-line switches, runs the Windows Forms main window and shows any
 * exception in a message box; the error and status helpers turn native strings into
 * MessageBox.Show calls.
 */
using System;
using System.Windows.Forms;

internal partial class Module1
{
	
	
	internal static unsafe DialogResult ShowError(sbyte* error_msg, int err)
	{	return System.Windows.Forms.MessageBox.Show("Error Encountered : " + new string(error_msg) + " (" + err.ToString() + ")", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
	}

	
	
	internal static unsafe DialogResult ShowStatus(sbyte* info_msg)
	{	return System.Windows.Forms.MessageBox.Show(new string(info_msg), "Status", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	}

	
	[STAThreadAttribute()]
	internal static int Main(string[] args) => main(args);

	[STAThreadAttribute()]
	internal static int main(string[] args)
	{	
		try
		{	
			// Timeout handling is on unless turned off, and switches are read in order, so with
			// both -notimeout and -timeout the last one wins.
			bool re_arl = false, re_notimeout = true;
			if (args.Length != 0)
				for (int arg_index = 0; arg_index < args.Length; ++arg_index)
				{
					if (args[arg_index].Equals("-arl"))
						re_arl = true;
					if (args[arg_index].Equals("-notimeout"))
						re_notimeout = false;
					if (args[arg_index].Equals("-timeout"))
						re_notimeout = true;
				}
			
			Application.SetCompatibleTextRenderingDefault(true);
			Application.Run(new rem_app.Form1(re_arl, re_notimeout));
			
			return 0;
		}
		catch (Exception exp)
		{	
			// Exceptions are shown, not rethrown, and the program still returns 0.
			System.Windows.Forms.MessageBox.Show(exp.Source + " - \n" + exp.Message + "\n" + exp.StackTrace, "Program Exception");
		}

		return 0;
	}
}
