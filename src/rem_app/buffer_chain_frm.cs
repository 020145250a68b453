/*
 * Draws the remote buffer status as a pie chart. The constructor asks the server, through
 * Form1.messages, to start sending buffer counts. The static update_buffers copies each new status
 * into the shared struct. A one-second timer repaints the form, and OnPaint draws a green disc
 * with a red wedge spanning the buffered part. Disposing sends a stop request.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace rem_app
{
	public class buffer_chain_frm : Form
	{
		private System.ComponentModel.IContainer components;
		Pen pen_circle;
		Pen pen_start_of_file;
		Pen pen_end_of_file;
		Pen pen_look_ahead;
		Pen pen_buffered_data;
		Pen pen_free_blocks;
		Brush brush_free_blocks;
		Brush brush_buffered_data;

		/// <summary>
		/// Static so update_buffers can write into it without an instance; the first form allocates
		/// it and each new form zeroes it.
		/// </summary>
		static unsafe msgs.buffer_status_message* curr_buffer_status;

		public unsafe buffer_chain_frm()
		{
			InitializeComponent();
			Color color;

			if (curr_buffer_status == null)
				curr_buffer_status = (msgs.buffer_status_message*)Module1.@new(8u);
			curr_buffer_status->blocks_buffered = 0;
			curr_buffer_status->buffer_size = 0;

			color = Color.Black;
			pen_circle = new Pen(color, 2);
			color = Color.Black;
			pen_buffered_data = new Pen(color, 2);
			color = Color.Black;
			pen_free_blocks = new Pen(color, 2);		
			
			// Send request to get buffer status
			if (Form1.messages.write(msgs.message_id.remote_get_buffer_count, 0, null) <= 0)
			{
				Form1.write_error("Error Sending Get Buffers Request");
			}
		}
		/// <summary>
		/// A buffer_chain_frm must already have been constructed, because only the constructor
		/// allocates curr_buffer_status.
		/// </summary>
		static public unsafe void update_buffers(msgs.buffer_status_message* new_buffer_status)
		{
			curr_buffer_status->blocks_buffered = new_buffer_status->blocks_buffered;
			curr_buffer_status->buffer_size = new_buffer_status->buffer_size;
		}
		private unsafe void release_resources()
		{
			if (components != null) { components.Dispose(); }
			pen_circle.Dispose();
			pen_buffered_data.Dispose();
			pen_free_blocks.Dispose();
			// Send Request to server to stop sending updates
			if (Form1.messages.write(msgs.message_id.remote_get_buffer_count_stop, 0, null) <= 0)
			{
				Form1.write_error("Error Sending Get Buffers Request");
			}
		}
		protected override unsafe void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			Color color;

			Rectangle rect = this.ClientRectangle;
			color = Color.White;
			using (SolidBrush brush = new SolidBrush(color)) graphics.FillRectangle(brush,rect);
			float start_angle;
			float end_angle;
			float fill_angle;

			// A count of 540 maps to a full turn: a buffer_size of 135 gives 90°, and a
			// blocks_buffered of 270 gives 180°. The wedge starts at 90° and sweeps 90°, clockwise
			// from the positive x-axis as GDI+ measures.
			start_angle = (float)curr_buffer_status->buffer_size * ((float)1.0 / 540.0f) * 360;
			end_angle = (float)curr_buffer_status->blocks_buffered * ((float)1.0 / 540.0f) * 360;
			fill_angle = angle_diff(start_angle, end_angle);

			rect = this.ClientRectangle;
			color = Color.Green;
			// The full green disc is painted first, so the red wedge drawn after it shows on top.
			using (SolidBrush brush = new SolidBrush(color)) e.Graphics.FillPie(brush, rect,(float)0.0, (float)(360));

			rect = this.ClientRectangle;
			color = Color.Red;
			using (SolidBrush brush = new SolidBrush(color)) e.Graphics.FillPie(brush, rect, start_angle, fill_angle);
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.refresh_timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// refresh_timer
			// 
			this.refresh_timer.Enabled = true;
			this.refresh_timer.Interval = 1000;
			this.refresh_timer.Tick += new System.EventHandler(this.refresh_timer_Tick);
			// 
			// buffer_chain_frm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(395, 368);
			this.Name = "buffer_chain_frm";
			this.Text = "Internal Buffer Status";
			this.ResumeLayout(false);
		}

		private void refresh_timer_Tick(object sender, EventArgs e)
		{
			// Refresh repaints synchronously, so values written by update_buffers appear within a
			// second.
			this.Refresh();
		}
		private System.Windows.Forms.Timer refresh_timer;

		private float angle_diff(float from, float to)
		{
			// When from is past to, the sweep wraps through 0°: from 270 to 90 gives 360 − 180 =
			// 180.
			if (from <= to)
				return (to - from);
			else
				return 360 - (from - to);
		}
		private Color colorDraw = Color.DarkBlue;

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// On the disposing path the finally runs base.Dispose(true) even if the stop request
			// or a pen Dispose throws.
			if (disposing)
			{
				try
				{
					release_resources();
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
	}
}
