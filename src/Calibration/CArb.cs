/*
 * Drives a signal generator over a serial line with text commands. Init tries each serial port at
 * 9600 baud, 8N1, switches the device to remote mode, asks for its identification and keeps the
 * first port whose reply contains the expected model string. Close sends the device back to local
 * mode and releases the port. SetFreq, SetLevel and Change all go through Set, which clips both
 * values, stores them and sends one sine command, so each call changes one value and resends the
 * other as last set.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Runtime.InteropServices;

using vcnet;

namespace Calibration
{
  partial class CArb : IDisposable
  {
    private SerialPort m_port;
    private float m_freq;
    private float m_level;

    public CArb()
    {
      m_freq = 0;
      m_level = 0;
    }

    private void Destroy()
    {
      this.Close();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool Init()
    {
      bool found = false;
      SerialPort port;

      try
      {
        string[] names = SerialPort.GetPortNames();
        // The loop stops at the first port that answers correctly. Later ports are never opened.
        for (int i = 0; !found && i < names.Length; ++i)
        {

          port = new SerialPort(names[i], 9600, Parity.None, 8, StopBits.One);

          try
          {
            port.Open();
          }
          catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.IO.IOException)
          {
            // A port another program holds, or one that is no serial device, is skipped.
            continue;
          }

          port.WriteLine("SYST:REM");
          Module1.Sleep(500u);
          port.WriteLine("*IDN?");

          port.ReadTimeout = 2000;

          try
          {
            // Reply lines that lack the model string are skipped. A read that waits longer than
            // 2000 ms throws TimeoutException, which closes this port and moves on to the next
            // name.
            while (!port.ReadLine().Contains("33120A"))
              ;

            found = true;

            // The matching port stays open and belongs to this object until Close.
            m_port = port;
          }
          catch (TimeoutException)
          {
            port.Close();
          }
        }
      }
      catch (System.ComponentModel.Win32Exception ex) { Console.WriteLine(ex.Message); }

      GC.KeepAlive(this);
      return found;
    }

    public void Close()
    {
      var port = m_port;
      if (port != null)
      {
        port.Write("SYST:LOC\n");
        m_port.Close();
        m_port = null;
      }
      GC.KeepAlive(this);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool SetFreq(float frequency)
    {
      return Set(frequency, m_level);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool SetLevel(float level)
    {
      return Set(m_freq, level);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool Change(float dB_level)
    {
      // Converts a dB change to an amplitude ratio of 10^(dB/20). For example, +6 dB on 1 V gives
      // about 1.995 V, and -20 dB gives 0.1 V, before Set clips the result.
      float exponent = dB_level * 0.05f;
      float level = ((float)Math.Pow(10, exponent)) * m_level;
      return Set(m_freq, level);
    }

    /// <summary>
    /// Clips both, remembers them and sets the generator to a sine of that frequency (Hz) and
    /// amplitude (V peak to peak, the 33120A's default unit); false when no generator is open.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool Set(float frequency, float level)
    {
      // Values are clipped and remembered even when no port is open, so a later call starts from
      // the clipped values.
      clip(&frequency, &level);
      m_freq = frequency;
      m_level = level;

      var port = m_port;
      if (port == null || !port.IsOpen)
      {
        return false;
      }
      // The invariant culture keeps '.' as the decimal separator whatever the machine's locale.
      port.WriteLine(string.Format(CultureInfo.InvariantCulture, "APPL:SIN {0}, {1}", frequency, level));
      GC.KeepAlive(this);
      return true;
    }

    /// <summary>
    /// Limits frequency to 0.0001 to 15e6 and level to 0.05 to 10. For example, 20e6 becomes 15e6
    /// and 0.01 becomes 0.05.
    /// </summary>
    unsafe private void clip(float* freq, float* level)
    {
      if (*freq > MAX_ALLOWABLE_F)
      {
        *freq = MAX_ALLOWABLE_F;
      }
      if (*freq < MIN_ALLOWABLE_F)
      {
        *freq = MIN_ALLOWABLE_F;
      }

      if (*level > MAX_ALLOWABLE_V)
      {
        *level = MAX_ALLOWABLE_V;
      }
      if (*level < MIN_ALLOWABLE_V)
      {
        *level = MIN_ALLOWABLE_V;
      }
    }

    //----------------------------------------------------------------
    // Dispose(Boolean disposing) 	
    //----------------------------------------------------------------
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        this.Close();
      }
    }

    //----------------------------------------------------------------
    // Dispose()
    //----------------------------------------------------------------
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }


    /// <summary>
    /// These bounds are read by clip. They are static fields, not constants.
    /// </summary>
    protected static float MIN_ALLOWABLE_V = 0.05f;
    protected static float MAX_ALLOWABLE_V = 10f;
    protected static float MIN_ALLOWABLE_F = 0.0001f;
    protected static float MAX_ALLOWABLE_F = 15000000;
  }
}
