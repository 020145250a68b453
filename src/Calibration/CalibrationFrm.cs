/*
 * Runs a frequency sweep dialog. Construction allocates a native frequency table through Module1
 * and opens the generator, and Start is enabled only if one was found. Start sets 1000 Hz at 1 V
 * and fills the table with octave and/or third-octave frequencies. NewLevel, fed one measured
 * level per call, first adjusts the generator until the level is within 0.01 dB of REF_DB, then
 * steps through the table's frequencies and records one level for each. Cancel or disposal frees
 * the table and closes the generator.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using vcnet;

namespace Calibration
{
  public class CalibrationFrm : Form
  {

    public unsafe CalibrationFrm()
    {
      m_freqs = null;

      try
      {
        InitializeComponent();

        unsafe
        {
          // If FreqTableInit throws, the finally block frees the raw 36-byte block so it is not
          // lost. If allocation returns null, m_freqs stays null.
          var ptr = (CFreqTable*)Module1.@new(36u);

          CFreqTable* tmp;
          bool constructed = false;
          try
          {
            tmp = (ptr != null) ?
              Module1.FreqTableInit(ptr, MAX_SIZE) :
              null;
            constructed = true;
          }
          finally
          {
            if (!constructed)
            {
              Module1.delete(ptr, 36u);
            }
          }

          m_freqs = tmp;

          var arb = new CArb();
          m_arb = arb;
          // m_arb is kept even when no generator is found, so the later Close and Dispose calls on
          // it still have an object.
          btnStart.Enabled = arb.Init();
        }
        GC.KeepAlive(this);
      }
      catch (Exception)
      {
        // On a constructor failure the form is disposed before the exception is rethrown.
        base.Dispose(true);
        throw;
      }
    }

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(
      [MarshalAs(UnmanagedType.U1)] bool disposing
    )
    {
      if (disposing)
      {
        try
        {
          // The try/finally lets base.Dispose run even if releasing the table or generator throws.
          DestroyComponents();
        }
        finally
        {
          base.Dispose(true);
        }
        return;
      }
      base.Dispose(false);
    }

    private unsafe void DestroyComponents()
    {
      var tmp = this.components;
      if (tmp != null)
      {
        tmp.Dispose();
      }
      // Closed without Cancel (the title bar), the table and the generator are released here.
      var ptr = this.m_freqs;
      if (ptr != null)
      {
        Module1.FreqTableDestroy(ptr);
        Module1.delete(ptr, 36u);
        m_freqs = null;
      }
      m_arb.Dispose();

      GC.KeepAlive(this);
    }

    private unsafe void btnCancel_Click(object sender, EventArgs e)
    {
      // m_freqs is set to null after freeing, so DestroyComponents does not free it again when the
      // form is disposed.
      var ptr = this.m_freqs;
      if (ptr != null)
      {
        // The table is released before its memory is freed.
        Module1.FreqTableDestroy(ptr);
        Module1.delete(ptr, 36u);
        m_freqs = null;
      }

      m_arb.Close();
      Close();
    }

    unsafe private void btnStart_Click(object sender, EventArgs e)
    {
      // Hiding the button marks the sweep as started, and NewLevel tests exactly that.
      if (btnStart.Text.Equals("Start"))
      {
        m_arb.Set(1000f, 1f);
        if (chkFull.Checked)
        {
          Module1.FreqTableAddOctaves(m_freqs, FULL_MIN, FULL_MAX);
        }
        if (chkThird.Checked)
        {
          Module1.FreqTableAddThirdOctaves(m_freqs, THIRD_MIN, THIRD_MAX);
        }
        btnStart.Visible = false;
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Takes each live level from the logger (Form1 calls it once a second while the form is
    /// open). After Start the levels go to setLevel until the reference is settled; then the
    /// generator holds each of the table's frequencies for HOLD_UPDATES levels at the reference
    /// level, and the last level measured at each is kept in the table's levels.
    /// </summary>
    unsafe public void NewLevel(DateTime time, float spl)
    {
      // Nothing before Start, after Cancel or once the last frequency is done.
      if (btnStart.Visible || DialogResult != DialogResult.None)
      {
        return;
      }
      // count is reread on every call. m_step equal to count means the sweep is finished.
      int count = (int)Module1.FloatVectorSize(&m_freqs->freqs);
      if (m_step == count)
      {
        return;
      }

      if (m_step < 0)
      {
        lblFrequency.Text = "1000 Hz";
        lblTime.Text = spl.ToString("0.00") + " dB";
        if (!setLevel(&spl))
        {
          return;
        }
        // A settled reference leaves the countdown at -1; the next sweep starts from 0 again.
        Module1.setLevelCountdown = 0;
        m_step = 0;
        m_held = 0;
      }
      else if (++m_held == HOLD_UPDATES)
      {
        // Only the level taken on the last hold call is appended, so index i of levels matches
        // index i of freqs.
        Module1.PushBack(&m_freqs->levels, &spl);
        m_step++;
        m_held = 0;
      }

      if (m_step == count)
      {
        lblOctave.Text = "Sweep done";
        lblFrequency.Text = "";
        lblTime.Text = "";
        return;
      }
      // m_step is below count here because of the check above.
      float freq = m_freqs->freqs._Mypair._Myval2._Myfirst[m_step];
      // m_held is 0 only on the first call at a frequency, so the generator is retuned once per
      // step.
      if (m_held == 0)
      {
        m_arb.SetFreq(freq);
      }
      lblFrequency.Text = freq.ToString("0.##") + " Hz";
      lblOctave.Text = "1/" + m_freqs->bands._Mypair._Myval2._Myfirst[m_step] + " Octave";
      // For example, count 10, m_step 2 and m_held 1 give (10-2)*3-1 = 23 seconds, shown as 0:23.
      lblTime.Text = "Time left " + TimeSpan.FromSeconds((count - m_step) * HOLD_UPDATES - m_held).ToString(@"m\:ss");
      GC.KeepAlive(this);
    }

    private void btnConnect_Click(object sender, EventArgs e)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool setLevel(float* spl)
    {
      float change;
      bool done = false;
      // For example, a measured 113 dB gives +6, so Change roughly doubles the amplitude. A
      // measured 118.995 gives 0.005, which ends the reference phase.
      change = REF_DB - *spl;

      lblOctave.Text = "Setting Reference";
      // Module1.setLevelCountdown counts calls down, so a correction is made at most once per six calls after
      // each change.
      if (Module1.setLevelCountdown-- == 0)
      {
        if (Math.Abs(change) > 0.01f)
        {
          m_arb.Change(change);
          Module1.setLevelCountdown = 5;
        }
        else
        {
          done = true;
        }
      }

      GC.KeepAlive(this);
      return done;
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      new System.ComponentModel.ComponentResourceManager(typeof(CalibrationFrm));
      this.lblTime = new System.Windows.Forms.Label();
      this.chkFull = new System.Windows.Forms.CheckBox();
      this.grpType = new System.Windows.Forms.GroupBox();
      this.chkThird = new System.Windows.Forms.CheckBox();
      this.cmbInterval = new System.Windows.Forms.ComboBox();
      this.grpFunc = new System.Windows.Forms.GroupBox();
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnStart = new System.Windows.Forms.Button();
      this.lblTime = new System.Windows.Forms.Label();
      this.lblOctave = new System.Windows.Forms.Label();
      this.lblFrequency = new System.Windows.Forms.Label();
      this.srlPort = new System.IO.Ports.SerialPort(this.components);
      this.grpType.SuspendLayout();
      this.grpFunc.SuspendLayout();
      this.SuspendLayout();
      this.chkFull.AutoSize = true;
      this.chkFull.Location = new System.Drawing.Point(6, 19);
      this.chkFull.Name = "chkFull";
      this.chkFull.Size = new System.Drawing.Size(86, 17);
      this.chkFull.TabIndex = 0;
      this.chkFull.Text = "1/1 Octaves";
      this.chkFull.UseVisualStyleBackColor = true;
      this.grpType.Controls.Add(this.chkThird);
      this.grpType.Controls.Add(this.chkFull);
      this.grpType.Location = new System.Drawing.Point(12, 12);
      this.grpType.Name = "grpType";
      this.grpType.Size = new System.Drawing.Size(141, 100);
      this.grpType.TabIndex = 1;
      this.grpType.TabStop = false;
      this.grpType.Text = "Octave Tests";
      this.chkThird.AutoSize = true;
      this.chkThird.Location = new System.Drawing.Point(6, 42);
      this.chkThird.Name = "chkThird";
      this.chkThird.Size = new System.Drawing.Size(86, 17);
      this.chkThird.TabIndex = 1;
      this.chkThird.Text = "1/3 Octaves";
      this.chkThird.UseVisualStyleBackColor = true;
      this.grpFunc.Controls.Add(this.lblTime);
      this.grpFunc.Controls.Add(this.lblOctave);
      this.grpFunc.Controls.Add(this.lblFrequency);
      this.grpFunc.Location = new System.Drawing.Point(159, 12);
      this.grpFunc.Name = "grpFunc";
      this.grpFunc.Size = new System.Drawing.Size(141, 100);
      this.grpFunc.TabIndex = 2;
      this.grpFunc.TabStop = false;
      this.grpFunc.Text = "Status";
      this.lblTime.Location = new System.Drawing.Point(6, 19);
      this.lblTime.Name = "lblTime";
      this.lblTime.Size = new System.Drawing.Size(129, 21);
      this.lblTime.Text = "";
      this.lblOctave.Location = new System.Drawing.Point(6, 42);
      this.lblOctave.Name = "lblOctave";
      this.lblOctave.Size = new System.Drawing.Size(129, 21);
      this.lblOctave.Text = "";
      this.lblFrequency.Location = new System.Drawing.Point(6, 66);
      this.lblFrequency.Name = "lblFrequency";
      this.lblFrequency.Size = new System.Drawing.Size(129, 21);
      this.lblFrequency.Text = "";
      this.btnCancel.Location = new System.Drawing.Point(225, 118);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 3;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      this.btnStart.Location = new System.Drawing.Point(144, 118);
      this.btnStart.Name = "btnStart";
      this.btnStart.Size = new System.Drawing.Size(75, 23);
      this.btnStart.TabIndex = 4;
      this.btnStart.Text = "Start";
      this.btnStart.UseVisualStyleBackColor = true;
      this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
      this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(315, 153);
      this.Controls.Add(this.btnStart);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.grpFunc);
      this.Controls.Add(this.grpType);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Name = "CalibrationFrm";
      this.Text = "Octave Frequency Sweep";
      this.grpType.ResumeLayout(false);
      this.grpType.PerformLayout();
      this.grpFunc.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private CheckBox chkFull;
    private GroupBox grpType;
    private CheckBox chkThird;
    private ComboBox cmbInterval;
    private GroupBox grpFunc;
    private Button btnCancel;
    private Button btnStart;
    private System.IO.Ports.SerialPort srlPort;
    private System.Windows.Forms.Label lblTime;
    private System.Windows.Forms.Label lblOctave;
    private System.Windows.Forms.Label lblFrequency;
    private System.ComponentModel.IContainer components;

    private CArb m_arb;
    unsafe private CFreqTable* m_freqs;

    // The sweep's step (-1 while the reference is set) and the levels taken at its frequency.
    private int m_step = -1;
    /// <summary>
    /// Counts from 0 to HOLD_UPDATES-1 at the current step.
    /// </summary>
    private int m_held;

    /// <summary>Levels (one a second) each frequency is held for.</summary>
    private const int HOLD_UPDATES = 3;

    /// <summary>
    /// Passed to FreqTableInit when the table is built.
    /// </summary>
    private const int MAX_SIZE = 10;
    /// <summary>
    /// Range bounds passed to FreqTableAddOctaves. The third-octave pair goes to
    /// FreqTableAddThirdOctaves.
    /// </summary>
    private const int FULL_MIN = -5;
    private const int FULL_MAX = 4;
    private const int THIRD_MIN = -16;
    private const int THIRD_MAX = 12;

    /// <summary>
    /// The target level, in the same units as spl, that setLevel drives the measurement toward.
    /// </summary>
    private static int REF_DB = 119;

    /// <summary>
    /// Has the same signature as NewLevel.
    /// </summary>
    public delegate void AsyncNewTime(DateTime time, float spl);
  }
}
