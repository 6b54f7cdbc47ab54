/*
 * Extends the WinForms text box so that WM_IME_COMPOSITION messages become .NET events carrying
 * strings read from the window's IME input context. WndProc tests the message's lParam flags once
 * for each subscribed event. For each match it asks Imm32 for the string size, reads the string,
 * releases the context, cuts the text to the reported size and raises the event. One message can
 * raise several events, in a fixed order, and it is then passed on to the base text box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BriraLio.IMMTextBox_ns
{
    public class IMMTextBox : TextBox
    {
        /// <summary>
        /// Signature shared by all five IME events; the args carry the string read from the input
        /// context.
        /// </summary>
        public delegate void ImeCompositionEventHandler(object sender, ImeCompositionEventArgs e);

        /// <summary>
        /// Holds one IME string; the parameterless constructor leaves InputString and ToString null
        /// until InputString is set.
        /// </summary>
        [Serializable]
        public class ImeCompositionEventArgs : System.EventArgs
        {
            private string str = default;
            public ImeCompositionEventArgs() { }
            public ImeCompositionEventArgs(string str) { this.str = str; }
            public string InputString { get { return str; } set { str = value; } }
            public override string ToString()
            {
                return str;
            }
        }

        #region DllImport
        /// <summary>
        /// Returns the window's input context handle, declared as int here, which must be handed
        /// back through ImmReleaseContext with the same window handle.
        /// </summary>
        [DllImport("Imm32.dll")]
        static extern int ImmGetContext(System.IntPtr hWnd);

        [DllImport("Imm32.dll")]
        static extern int ImmGetCompositionString(int hIMC, int dwIndex, System.Text.StringBuilder lpBuf, int dwBufLen);

        [DllImport("Imm32.dll")]
        static extern bool ImmReleaseContext(System.IntPtr hWnd, int hIMC);

        #endregion



        /// <summary>
        /// Win32 values: the composition-changed message, and the lParam flags saying which part of
        /// the composition changed; the same flags choose which part ImmGetCompositionString reads.
        /// </summary>
        private const int WM_IME_COMPOSITION = 0x010F;
        private const int GCS_RESULTSTR = 0x800;
        private const int GCS_RESULTREADSTR = 0x200;
        private const int GCS_COMPSTR = 0x8;
        private const int GCS_COMPREADSTR = 0x1;


        /// <summary>
        /// CompositedKata and InputText both fire on the result reading string, CompositedHira on
        /// the result string, CompositionKata on the composition reading string and CompositionHira
        /// on the composition string.
        /// </summary>
        public event ImeCompositionEventHandler ImeCompositionHira;
        public event ImeCompositionEventHandler ImeCompositionKata;
        public event ImeCompositionEventHandler ImeCompositedHira;
        public event ImeCompositionEventHandler ImeCompositedKata;
        public event ImeCompositionEventHandler ImeInputText;

        private IContainer components = default;

        public IMMTextBox()
        {
        }

        /// <summary>
        /// Events with no subscribers skip their Imm32 calls entirely, so a box with no handlers
        /// only forwards messages.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Each block checks its own event, message id and flag independently, so one message
            // with several flags set raises several events in the order written here.
            if (ImeCompositedKata != null && m.Msg == WM_IME_COMPOSITION && ((int)m.LParam & GCS_RESULTREADSTR) > 0)
            {
                int Context = ImmGetContext(this.Handle);
                // With a null buffer and zero length the call returns the size needed; that size
                // becomes the buffer capacity for the second call and the number of bytes kept
                // below.
                int len = ImmGetCompositionString(Context, GCS_RESULTREADSTR, null, 0);
                System.Text.StringBuilder IMEStr = new System.Text.StringBuilder(len);
                ImmGetCompositionString(Context, GCS_RESULTREADSTR, IMEStr, IMEStr.Capacity);
                // The context is released before the handler runs, so handlers never see or hold
                // it.
                ImmReleaseContext(this.Handle, Context);

                if (ImeCompositedKata != null)
                {
                    // The text is encoded with the system default code page, and only its first
                    // len bytes are decoded back, so the event string is limited to the size Imm32
                    // reported.
                    byte[] src = System.Text.Encoding.Default.GetBytes(IMEStr.ToString());
                    byte[] dest = new byte[len];
                    Array.Copy(src, 0, dest, 0, len);
                    ImeCompositedKata(this, new ImeCompositionEventArgs(System.Text.Encoding.Default.GetString(dest)));
                }
            }

            // Reads the same flag and string as the block above, so both events get the same text
            // when both are subscribed.
            if (ImeInputText != null && m.Msg == WM_IME_COMPOSITION && ((int)m.LParam & GCS_RESULTREADSTR) > 0)
            {
                int Context = ImmGetContext(this.Handle);
                int len = ImmGetCompositionString(Context, GCS_RESULTREADSTR, null, 0);
                System.Text.StringBuilder IMEStr = new System.Text.StringBuilder(len);
                ImmGetCompositionString(Context, GCS_RESULTREADSTR, IMEStr, IMEStr.Capacity);
                ImmReleaseContext(this.Handle, Context);

                if (ImeInputText != null)
                {
                    byte[] src = System.Text.Encoding.Default.GetBytes(IMEStr.ToString());
                    byte[] dest = new byte[len];
                    Array.Copy(src, 0, dest, 0, len);
                    ImeInputText(this, new ImeCompositionEventArgs(System.Text.Encoding.Default.GetString(dest)));
                }
            }

            // Same read-and-raise sequence, using the finished result string instead of its
            // reading.
            if (ImeCompositedHira != null && m.Msg == WM_IME_COMPOSITION && ((int)m.LParam & GCS_RESULTSTR) > 0)
            {
                int Context = ImmGetContext(this.Handle);
                int len = ImmGetCompositionString(Context, GCS_RESULTSTR, null, 0);
                System.Text.StringBuilder IMEStr = new System.Text.StringBuilder(len);
                ImmGetCompositionString(Context, GCS_RESULTSTR, IMEStr, IMEStr.Capacity);
                ImmReleaseContext(this.Handle, Context);

                if (ImeCompositedHira != null)
                {
                    byte[] src = System.Text.Encoding.Default.GetBytes(IMEStr.ToString());
                    byte[] dest = new byte[len];
                    Array.Copy(src, 0, dest, 0, len);
                    ImeCompositedHira(this, new ImeCompositionEventArgs(System.Text.Encoding.Default.GetString(dest)));
                }
            }

            // Fires while composition is still in progress, on the reading of the unfinished
            // string.
            if (ImeCompositionKata != null && m.Msg == WM_IME_COMPOSITION && ((int)m.LParam & GCS_COMPREADSTR) > 0)
            {
                int Context = ImmGetContext(this.Handle);
                int len = ImmGetCompositionString(Context, GCS_COMPREADSTR, null, 0);
                System.Text.StringBuilder IMEStr = new System.Text.StringBuilder(len);
                ImmGetCompositionString(Context, GCS_COMPREADSTR, IMEStr, IMEStr.Capacity);
                ImmReleaseContext(this.Handle, Context);

                if (ImeCompositionKata != null)
                {
                    byte[] src = System.Text.Encoding.Default.GetBytes(IMEStr.ToString());
                    byte[] dest = new byte[len];
                    Array.Copy(src, 0, dest, 0, len);
                    ImeCompositionKata(this, new ImeCompositionEventArgs(System.Text.Encoding.Default.GetString(dest)));
                }
            }

            // Fires while composition is in progress, on the unfinished composition string itself.
            if (ImeCompositionHira != null && m.Msg == WM_IME_COMPOSITION && ((int)m.LParam & GCS_COMPSTR) > 0)
            {
                int Context = ImmGetContext(this.Handle);
                int len = ImmGetCompositionString(Context, GCS_COMPSTR, null, 0);
                System.Text.StringBuilder IMEStr = new System.Text.StringBuilder(len);
                ImmGetCompositionString(Context, GCS_COMPSTR, IMEStr, IMEStr.Capacity);
                ImmReleaseContext(this.Handle, Context);

                if (ImeCompositionHira != null)
                {
                    byte[] src = System.Text.Encoding.Default.GetBytes(IMEStr.ToString());
                    byte[] dest = new byte[len];
                    Array.Copy(src, 0, dest, 0, len);
                    ImeCompositionHira(this, new ImeCompositionEventArgs(System.Text.Encoding.Default.GetString(dest)));
                }
            }
            // Always reached after the IME blocks, whether or not any event fired, so the text box
            // still handles the message normally.
            base.WndProc(ref m);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.ResumeLayout(false);
        }
    }
}
