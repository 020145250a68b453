/*
 * Defines a fixed-size About dialog with two text labels and a Close button whose OK result closes
 * it, and disposes its component container along with the form.
 */
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace rem_app
{
	public class about_frm : Form
	{
		private global::System.ComponentModel.Container components;

		private Button btn_close;

		private Label label1;

		private Label label2;

		/// <summary>
		/// If building the controls throws, the partly built form is disposed before the exception
		/// is rethrown.
		/// </summary>
		public about_frm()
		{
			try
			{
				InitializeComponent();
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		private void DestroyComponents()
		{
			global::System.ComponentModel.Container container = components;
			if (container != null)
			{
				container.Dispose();
			}
		}

		private void InitializeComponent()
		{
			btn_close = new Button();
			label1 = new Label();
			label2 = new Label();
			SuspendLayout();
			btn_close.DialogResult = DialogResult.OK;
			btn_close.Location = new Point(139, 73);
			btn_close.Name = "btn_close";
			btn_close.RightToLeft = RightToLeft.No;
			btn_close.Size = new Size(75, 23);
			btn_close.TabIndex = 0;
			btn_close.Text = "Close";
			btn_close.UseVisualStyleBackColor = true;
			label1.AutoSize = true;
			label1.Location = new Point(14, 9);
			label1.Name = "label1";
			label1.Size = new Size(165, 13);
			label1.TabIndex = 1;
			label1.Text = "Example Instruments Co.";
			label2.AutoSize = true;
			label2.Location = new Point(54, 31);
			label2.Name = "label2";
			label2.Size = new Size(93, 13);
			label2.TabIndex = 2;
			label2.Text = "(c) Copyright 2012";
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(226, 108);
			base.Controls.Add(label2);
			base.Controls.Add(label1);
			base.Controls.Add(btn_close);
			base.ForeColor = SystemColors.ControlText;
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "about_frm";
			base.StartPosition = FormStartPosition.CenterParent;
			base.Text = "About...";
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// When disposing, the container is disposed first and base.Dispose runs in the finally
		/// even if that throws. The return then skips the second base call, which only the
		/// non-disposing path reaches.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					DestroyComponents();
					return;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			base.Dispose(disposing);
		}
	}
}
