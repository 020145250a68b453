using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

class results_display : IDisposable
{
    private Label m_pLabel;
    private ProgressBar m_pBar;
    private unsafe char* m_pwcText;
    private UInt32 m_bOverload_counter_decay;
    /// <summary>
    /// The minimum overload display is kept in a static field, so it is shared by every instance.
    /// </summary>
    private static UInt32 MIN_OLOAD_DISPLAY = 10;
    private Boolean m_bLeq;
    private Boolean m_bOverload;
    private Single m_fLeqAccumulator;
    private Int32 m_iLeqLen;

    private unsafe results_display()
    {
        m_pwcText = null;
    }

    public unsafe results_display(Label pLabel, ProgressBar pBar, char* pwcPrefix, Boolean bLeq)
    {
        m_pLabel = pLabel;
        m_pBar = pBar;
        // The prefix pointer is kept as given, so the caller must keep that memory valid while
        // this object uses it.
        m_pwcText = pwcPrefix;
        m_bOverload_counter_decay = 0;
        m_bLeq = bLeq;
        m_bOverload = false;
        m_fLeqAccumulator = 0;
        m_iLeqLen = 0;
    }

    private void dispose_managed()
    {
    }

    public void ResetOverload()
    {
        m_bOverload = false;
    }

    /// <summary>
    /// Toggling clears the running average either way, so an average never mixes samples from
    /// before and after the switch.
    /// </summary>
    public void ToggleLeq(Boolean bOn)
    {
        m_bLeq = bOn;
        m_fLeqAccumulator = 0;
        m_iLeqLen = 0;
    }

    public void ResetLeq()
    {
        m_fLeqAccumulator = 0;
        m_iLeqLen = 0;
    }


    /// <summary>
    /// Shows a new level: the label gets the prefix and the value (the running Leq of the levels
    /// when Leq is on) and the bar follows it. An overload is shown and held for MIN_OLOAD_DISPLAY
    /// updates after the last one.
    /// </summary>
    public unsafe void Display(Single fLevel, Boolean bOverload)
    {
        Single fShown = fLevel;
        if (m_bLeq)
        {
            m_fLeqAccumulator += (Single)Math.Pow(10.0, fLevel / 10.0);
            m_iLeqLen++;
            fShown = (Single)(10.0 * Math.Log10(m_fLeqAccumulator / m_iLeqLen));
        }
        if (bOverload)
        {
            m_bOverload = true;
            m_bOverload_counter_decay = MIN_OLOAD_DISPLAY;
        }
        else if (m_bOverload_counter_decay > 0 && --m_bOverload_counter_decay == 0)
        {
            m_bOverload = false;
        }
        m_pLabel.Text = new string(m_pwcText) + fShown.ToString("0.0") + (m_bOverload ? "  OVERLOAD" : "");
        m_pBar.Value = Math.Max(m_pBar.Minimum, Math.Min(m_pBar.Maximum, (int)fShown));

        // Why do I do this?
        GC.KeepAlive(this);
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            this.dispose_managed();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        // No finalizer is declared here, but SuppressFinalize still keeps the pattern right for
        // any subclass that adds one.
        GC.SuppressFinalize(this);

        // Why do I do this?
        GC.KeepAlive(this);
    }
}
