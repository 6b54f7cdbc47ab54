/*
 * Starts the form's message loop unless another process with the same name is already running, in
 * which case it returns at once.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace IPCap_Sound
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form1 frm = new Form1();
            Process[] processes;
            // The list includes the current process, so a length above 1 means another copy
            // exists.
            processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);

            //２つ以上起動してたら終了
            if (processes.Length > 1)
            {
                Application.Exit();
                return;
            }
            Application.Run(frm);
        }
    }
}
