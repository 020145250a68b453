/*
 * Asks for a password in a small modal dialog and writes it into a caller's native buffer through
 * raw pointers. OK copies the text as single bytes with a terminating zero, stores its length, and
 * closes the dialog through its DialogResult. Cancel writes nothing. The caller can enable or
 * disable OK while the dialog is open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

public partial class psw_dlg : Form
{
    /// <summary>
    /// The buffer must hold up to MaxLength characters plus the terminating zero, 261 bytes, and
    /// stay valid until OK is clicked.
    /// </summary>
    private unsafe sbyte* m_pswd;
    private unsafe int* m_len;
    private IContainer components = null;
    private Label label1;
    private Button btn_cancel;
    private Button btn_ok;
    private TextBox txt_pswd;
    private Timer tmr_10s;

    protected psw_dlg() {}

    public unsafe psw_dlg(sbyte* password, int* len, string window_title, string caption, sbyte pswd_char)
    {
        m_pswd = null;
        m_len = null;
        bool bInitializeCompleted = false;
        try
        {
            InitializeComponent(window_title, caption, pswd_char);
            m_pswd = password;  // the address of password array in engine's struct
            m_len = len;  // the address of password length in engine's struct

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

    public void disable_ok_btn()
    {
        btn_ok.Enabled = false;

        // Why do I do this?
        GC.KeepAlive(this);
    }

    public void enable_ok_btn()
    {
        btn_ok.Enabled = true;

        // Why do I do this?
        GC.KeepAlive(this);
    }

    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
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
        IContainer container1 = this.components;
        if (container1 != null)
        {
            container1.Dispose();
        }

        // Why do I do this?
        GC.KeepAlive(this);
    }

    /// <summary>
    /// A pswd_char of zero leaves PasswordChar unset, so typed text is shown in clear.
    /// </summary>
    private void InitializeComponent(string window_title, string caption, sbyte pswd_char)
    {
        this.components = new System.ComponentModel.Container();
        this.txt_pswd = new System.Windows.Forms.TextBox();
        this.label1 = new System.Windows.Forms.Label();
        this.btn_cancel = new System.Windows.Forms.Button();
        this.btn_ok = new System.Windows.Forms.Button();
        this.tmr_10s = new System.Windows.Forms.Timer(this.components);
        this.SuspendLayout();

        this.txt_pswd.Location =        new System.Drawing.Point(81, 12);
        this.txt_pswd.MaxLength =       260;
        this.txt_pswd.Name =            "txt_pswd";
        if (pswd_char != (sbyte)'\0')
        {
            this.txt_pswd.PasswordChar = (char)pswd_char;
        }
        this.txt_pswd.Size =            new System.Drawing.Size(78, 20);
        this.txt_pswd.TabIndex =        1;

        this.label1.AutoSize =          true;
        this.label1.Location =          new System.Drawing.Point(10, 15);
        this.label1.Name =              "label1";
        this.label1.Size =              new System.Drawing.Size(28, 13);
        this.label1.TabIndex =          1;
        this.label1.Text =              caption;

        this.btn_cancel.Location =      new System.Drawing.Point(92, 43);
        this.btn_cancel.Name =          "btn_cancel";
        this.btn_cancel.Size =          new System.Drawing.Size(73, 26);
        this.btn_cancel.TabIndex =      3;
        this.btn_cancel.Text =          "&Cancel";
        this.btn_cancel.UseVisualStyleBackColor = true;

        this.btn_ok.DialogResult =      System.Windows.Forms.DialogResult.OK;
        this.btn_ok.Location =          new System.Drawing.Point(8, 43);
        this.btn_ok.Name =              "btn_ok";
        this.btn_ok.Size =              new System.Drawing.Size(73, 26);
        this.btn_ok.TabIndex =          2;
        this.btn_ok.Text =              "&OK";
        this.btn_ok.UseVisualStyleBackColor = true;
        this.btn_ok.Click +=            new System.EventHandler(this.btn_ok_Click_1);

        this.tmr_10s.Enabled =          true;
        this.tmr_10s.Interval =         10000;
        this.tmr_10s.Tick +=            new System.EventHandler(this.tmr_10s_tick);

        this.AcceptButton =             this.btn_ok;
        this.AutoScaleDimensions =      new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode =            System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton =             this.btn_cancel;
        this.ClientSize =               new System.Drawing.Size(171, 72);

        this.Controls.Add(this.btn_ok);
        this.Controls.Add(this.btn_cancel);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.txt_pswd);
        this.FormBorderStyle =          System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox =              false;
        this.MinimizeBox =              false;
        this.Name =                     "psw_dlg";
        this.ShowIcon =                 false;
        this.ShowInTaskbar =            false;
        this.StartPosition =            System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text =                     window_title;
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// The 10 s timer runs while the dialog is open, but its tick does nothing.
    /// </summary>
    private void tmr_10s_tick(object sender, EventArgs e) {}

    /// <summary>
    /// Copies the typed password, as single-byte text ending in NUL, and its length into the
    /// caller's buffers.
    /// </summary>
    private unsafe void btn_ok_Click_1(object sender, EventArgs e)
    {
        string text = txt_pswd.Text;
        int len = Math.Min(text.Length, txt_pswd.MaxLength);
        for (int i = 0; i < len; i++)
        {
            // Each char is narrowed to one byte, so 'A' (65) is stored as 65.
            m_pswd[i] = (sbyte)text[i];
        }
        // The stored length excludes the terminator: "abc" writes 97 98 99 0 and sets *m_len to 3.
        m_pswd[len] = 0;
        *m_len = len;

        // Why do I do this?
        GC.KeepAlive(this);
    }
}
