/*
 * A fixed dialog with a label and a bar that a timer moves one step per tick, wrapping to zero
 * after 100, so it shows activity rather than measured progress. ShowDialog(string) sets the
 * label, empties the bar and shows the form modally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

public class progress_form : Form
{
    private System.ComponentModel.Container components = null;
    private ProgressBar bar_curr_progress;
    private Label lbl_process;
    private Timer tmr_100ms;


    protected progress_form() {}

    public progress_form(string lbl_text) : 
            base()
    {
        // Set only after InitializeComponent returns, so the finally block can tell a throw from
        // success without catching it.
        bool bInitializeCompleted = false;
        try
        {
            InitializeComponent(lbl_text);
            bInitializeCompleted = true;
        }
        finally
        {
            if (bInitializeCompleted == false) // if an exception occurred.
            {
                base.Dispose(true);
            }
        }
    }

    public void ShowDialog(string lbl_text)
    {
        lbl_process.Text = lbl_text;
        bar_curr_progress.Value = 0;
        base.ShowDialog();
    }

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                // The timer was created on this container, so disposing it stops the ticks.
                // base.Dispose still runs if this throws.
                dispose_components();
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


    private void dispose_components()
    {
        System.ComponentModel.Container container1 = this.components;
        if (container1 != null)
        {
            container1.Dispose();
        }

        // Why do I do this?
        GC.KeepAlive(this);
    }

    private void tmr100ms(object sender, EventArgs e)
    {
        // Example: at 99 a tick steps to 100 and the next tick restarts at 0. With a 958 ms
        // interval, one sweep takes about 96 s.
        if (bar_curr_progress.Value == 100)
        {
            bar_curr_progress.Value = 0;
        }
        else
        {
            bar_curr_progress.PerformStep();
        }

        // Why do I do this?
        GC.KeepAlive(this);
    }

    private void InitializeComponent(string lbl_text)
    {
        this.components = new System.ComponentModel.Container();
        this.bar_curr_progress = new System.Windows.Forms.ProgressBar();
        lbl_process = new System.Windows.Forms.Label();
        tmr_100ms = new System.Windows.Forms.Timer(this.components);
        this.SuspendLayout();

        this.bar_curr_progress.Location =       new System.Drawing.Point(12, 2);
        this.bar_curr_progress.Name =           "bar_curr_progress";
        this.bar_curr_progress.Size =           new System.Drawing.Size(237, 10);
        this.bar_curr_progress.Style =          System.Windows.Forms.ProgressBarStyle.Continuous;
        this.bar_curr_progress.Enabled =        true;
        this.bar_curr_progress.Step =           1;
        this.bar_curr_progress.Maximum =        100;
        this.bar_curr_progress.Minimum =        0;

        this.tmr_100ms.Interval =               958;
        this.tmr_100ms.Tick +=                  new EventHandler(this.tmr100ms);
        this.tmr_100ms.Enabled =                true;

        lbl_process.AutoSize =                  true;
        lbl_process.Location =                  new System.Drawing.Point(12, 15);
        lbl_process.Name =                      "lbl_process";
        lbl_process.Size =                      new System.Drawing.Size(0, 13);
        lbl_process.TabIndex =                  1;
        lbl_process.Text =                      lbl_text;

        this.AutoScaleDimensions =              new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode =                    System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize =                       new System.Drawing.Size(261, 60);

        this.ControlBox =                       false;
        this.Controls.Add(this.lbl_process);
        this.Controls.Add(this.bar_curr_progress);
        this.Name =                             "progess_form";
        this.SizeGripStyle =                    SizeGripStyle.Hide;
        this.StartPosition =                    FormStartPosition.CenterScreen;
        this.FormBorderStyle =                  FormBorderStyle.FixedDialog;
        this.Text =                             "Current Progress";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
