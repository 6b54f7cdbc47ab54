using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using BriraLio.Comm;
using System.Runtime.InteropServices;

namespace IPCap_Sound
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// PostMessage is how timer1_Tick pushes the position to sendHandle; it queues the message
        /// and returns without waiting for the target window.
        /// </summary>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        UDPService UDPs = new UDPService();
        /// <summary>
        /// Every HTTP-mode command goes through this client, and its response body is searched for
        /// the &lt;time&gt;, &lt;length&gt; or &lt;state&gt; tags.
        /// </summary>
        BriraLio.Comm.HttpClient HTTPc = new BriraLio.Comm.HttpClient();
        /// <summary>
        /// Target window for position messages; 0 means none, and PLAY sets it from its argument.
        /// </summary>
        int sendHandle = 0;
        /// <summary>
        /// Last lParam the timer handled; Play sets it to -1 so the next tick posts even an
        /// unchanged position, because a non-negative position never gives -1.
        /// </summary>
        long SendedTime = 0;
        /// <summary>
        /// Last position applied by SetPos (the value read back from the control in WMP mode, whole
        /// seconds in HTTP mode); PLAY applies it again before starting.
        /// </summary>
        double SetPosHist = 0;
        /// <summary>
        /// Path Open last loaded; asking for it again returns early, and an empty value forces the
        /// next Open to load.
        /// </summary>
        string LoadedFileName = "";

        /// <summary>
        /// Position string taken when WMP playback starts and reported by GETSTARTPOS; Open resets
        /// it.
        /// </summary>
        string PlayStartPos = "00:00:00";

        public Form1()
        {
            InitializeComponent();       
        }

        private void Form1_Load(object sender, EventArgs e)
        {            
        }

        /// <summary>
        /// A message must be "CMD\n&lt;verb&gt;\n&lt;argument&gt;"; with fewer than three parts it
        /// is ignored, so verbs without an argument still need the trailing newline: "CMD\nSTOP\n"
        /// splits into "CMD", "STOP" and "" and is accepted. Any exception from a verb is answered
        /// with ERROR on the sender's port plus one.
        /// </summary>
        void recv(System.Net.IPEndPoint groupEP, string data)
        {
            string[] sData = data.Split(new char[] { '\n' });
            try
            {
                if (sData.Count() >= 3 && sData[0] == "CMD")
                {
                    // The verb is shown for every accepted message, even one that matches no
                    // branch below.
                    StatusLabel.Text = sData[1];
                    if (sData[1] == "OPEN")
                    {
                        if (Open(sData[2]))
                        {
                            string FileName = System.IO.Path.GetFileName(sData[2]);
                            toolStripStatusLabel2.Text = FileName;
                        }
                    }
                    if (sData[1] == "CLOSE")
                    {
                        FileClose();
                    }
                    if (sData[1] == "PLAY")
                    {
                        // The stored position is applied before the handle is parsed; a
                        // non-numeric handle throws here, so Play is skipped and ERROR is sent.
                        SetPos(SetPosHist);
                        sendHandle = int.Parse(sData[2]);
                        Play();
                    }
                    if (sData[1] == "STOP")
                    {
                        Stop();
                    }
                    if (sData[1] == "PITCH")
                    {
                        double Pitch = 1;
                        // A missing or unparsable speed falls back to 1; double.Parse follows the
                        // current culture.
                        try { Pitch = double.Parse(sData[2]); }
                        catch { Pitch = 1; }
                        SetPitch(Pitch);
                    }
                    if (sData[1] == "SETPOS")
                    {
                        double pos = 0;
                        try { pos = double.Parse(sData[2]); }
                        catch { pos = 0; }
                        SetPos(pos);
                    }
                    if (sData[1] == "GETPOS")
                    {
                        double pos = GetPos();
                        // Sends "POS\n<seconds>\n", with the number formatted in the current
                        // culture.
                        UDPs.Transmit("127.0.0.1", groupEP.Port, "POS\n" + pos + "\n", false);
                    }
                    if (sData[1] == "GETSTARTPOS")
                    {
                        if (PlayStartPos != "")
                        {
                            // A short position string gets an hour field: "01:23" (5 characters)
                            // is sent as "00:01:23", while "00:01:23" goes out unchanged.
                            if (PlayStartPos.Length > 5)
                            {
                                UDPs.Transmit("127.0.0.1", groupEP.Port, "STARTPOS\n" + PlayStartPos + "\n", false);
                            }
                            else
                            {
                                UDPs.Transmit("127.0.0.1", groupEP.Port, "STARTPOS\n00:" + PlayStartPos + "\n", false);
                            }
                        }
                    }
                    if (sData[1] == "GETLEN")
                    {
                        // The length is read only after a Play and Stop cycle; READY runs the same
                        // cycle but discards the length and sends only an acknowledgement.
                        Play();
                        Stop();

                        double len = GetLen();
                        UDPs.Transmit("127.0.0.1", groupEP.Port, "LEN\n" + len + "\n", false);
                    }
                    if (sData[1] == "READY")
                    {
                        Play();
                        Stop();

                        GetLen();
                        UDPs.Transmit("127.0.0.1", groupEP.Port, "READY\n", false);
                    }
                    if (sData[1] == "QUIT")
                    {
                        // Failures while stopping are ignored, because the finally block must
                        // always end the process.
                        try
                        {
                            axWindowsMediaPlayer1.Ctlcontrols.stop();
                            UDPs.Stop();
                        }
                        catch (Exception)
                        {

                        }
                        finally
                        {
                            Application.Exit();
                            // Environment.Exit ends the process at once instead of waiting for the
                            // message loop that Application.Exit asks to stop.
                            System.Environment.Exit(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UDPs.Transmit("127.0.0.1", groupEP.Port + 1, "ERROR\n" + ex.Message + "\n", false);
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The window position is saved before the form closes; the process then ends with it.
            Properties.Settings.Default.FormLeft = this.Left;
            Properties.Settings.Default.FormTop = this.Top;
            Properties.Settings.Default.Save();
            
            // Stop errors are swallowed so closing is never blocked by the player or the socket.
            try
            {
                UDPs.Stop();
                axWindowsMediaPlayer1.Ctlcontrols.stop();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// 指定したファイルを開く
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        [STAThread]
        public bool Open(string Filename)
        {
            try
            {
                // Playback is stopped and the start position reset even when the same path is
                // requested again, which then returns true without reloading or checking the file.
                Stop();

                PlayStartPos = "00:00:00";
                if (LoadedFileName == Filename)
                {
                    return true;
                }

                // Both branches first resolve a missing path through a dialog filtered on that
                // path's extension; cancelling returns false and loads nothing.
                if (UseWMP.Checked)
                {
                    //指定したファイルが存在しないならファイル開く
                    if (!System.IO.File.Exists(Filename))
                    {
                        OpenFileDialog FileOpenDlg = new OpenFileDialog();
                        FileOpenDlg.FileName = Filename;
                        string ext = System.IO.Path.GetExtension(Filename);
                        FileOpenDlg.Filter = "メディア(*" + ext + ")|*" + ext + "|すべてのファイル(*.*)|*.*";
                        FileOpenDlg.FilterIndex = 1;
                        FileOpenDlg.Title = "メディアファイルを選んでください。";
                        FileOpenDlg.CheckFileExists = true;
                        FileOpenDlg.CheckPathExists = true;
                        // The dialog runs on its own STA thread, and this call blocks until it
                        // closes.
                        DialogResult rst = STAShowDialog(FileOpenDlg);
                        try
                        {
                            if (rst == DialogResult.OK)
                                Filename = FileOpenDlg.FileName;
                            else
                                return false;
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    // Autostart plus polling for a status containing "再生" confirms the file is
                    // loaded; the wait is about 1.1 s first, then up to 1000 more checks 100 ms
                    // apart, all blocking this thread. If none confirms it, the open fails.
                    axWindowsMediaPlayer1.settings.autoStart = true;
                    axWindowsMediaPlayer1.URL = Filename;
                    Thread.Sleep(100);

                    int i = 0;

                    Thread.Sleep(1000);
                    while (true)
                    {
                        if (axWindowsMediaPlayer1.status.IndexOf("再生") >= 0)
                        {
                            Stop();
                            break;
                        }

                        Thread.Sleep(100);
                        if (i > 1000)
                            break;
                        i++;
                    }

                    // A timeout clears LoadedFileName so the same path is loaded again next time;
                    // success records the path.
                    LoadedFileName = i > 1000 ? "" : Filename;

                    // Three Stops 100 ms apart leave the file loaded but stopped; each Stop
                    // retries on its own until the status reads "停止".
                    Stop();
                    Thread.Sleep(100);
                    Stop();
                    Thread.Sleep(100);
                    Stop();

                    return i <= 1000;
                }
                else
                {
                    //指定したファイルが存在しないならファイル開く
                    if (!System.IO.File.Exists(Filename))
                    {
                        OpenFileDialog FileOpenDlg = new OpenFileDialog();
                        FileOpenDlg.FileName = Filename;
                        string ext = System.IO.Path.GetExtension(Filename);
                        FileOpenDlg.Filter = "メディア(*" + ext + ")|*" + ext + "|すべてのファイル(*.*)|*.*";
                        FileOpenDlg.FilterIndex = 1;
                        FileOpenDlg.Title = "メディアファイルを選んでください。";
                        FileOpenDlg.CheckFileExists = true;
                        FileOpenDlg.CheckPathExists = true;
                        DialogResult rst = STAShowDialog(FileOpenDlg);
                        try
                        {
                            if (rst == DialogResult.OK)
                                Filename = FileOpenDlg.FileName;
                            else
                                return false;
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    // Backslashes are doubled and the path is URL-encoded before it goes into the
                    // request's query string.
                    string FileNameEnc = Uri.EscapeDataString(Filename.Replace("\\", "\\\\"));

                    // HTTP mode records the path and reports success without checking that the
                    // player accepted the file.
                    LoadedFileName = Filename;

                    // in_play starts the input playing, and the two Stops below pause it again.
                    HTTPc.Get("http://127.0.0.1:8080/requests/status.xml?command=in_play&input=" + FileNameEnc, "UTF-8");

                    Thread.Sleep(100);

                    Stop();
                    Thread.Sleep(100);
                    Stop();

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 再生位置を変更する
        /// </summary>
        /// <param name="Pos"></param>
        public void SetPos(double Pos)
        {
            if (UseWMP.Checked)
            {
                axWindowsMediaPlayer1.Ctlcontrols.currentPosition = Pos;
                // Reading the position back keeps whatever value the control actually accepted.
                SetPosHist = axWindowsMediaPlayer1.Ctlcontrols.currentPosition;
            }
            else
            {
                // The seek takes whole seconds, so 12.7 becomes 12, both in the request and in
                // SetPosHist; the call then waits 200 ms before returning.
                int seconds = (int)Pos;
                SetPosHist = seconds;
                HTTPc.Get("http://127.0.0.1:8080/requests/status.xml?command=seek&val=" + seconds, "UTF-8");

                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// ファイルを閉じる
        /// </summary>
        public void FileClose()
        {
            // CLOSE ends the application through Application.Exit instead of unloading the media,
            // so FormClosing still runs and saves the window position.
            Application.Exit();
        }

        /// <summary>
        /// 再生位置を取得（秒）
        /// </summary>
        /// <returns></returns>
        public double GetPos()
        {
            if (UseWMP.Checked)
            {
                return axWindowsMediaPlayer1.Ctlcontrols.currentPosition;
            }
            else
            {
                double ret = 0;
                // Returns 0 when the <time> tag is missing, sits at index 0 or holds no number;
                // "<time>42</time>" yields the text after the six-character tag, "42".
                string XML= HTTPc.Get("http://127.0.0.1:8080/requests/status.xml", "UTF-8");
                int startpos = XML.IndexOf("<time>");
                int endpos = XML.IndexOf("</time>");
                if (startpos > 0 && endpos > 0)
                {
                    string st= XML.Substring(startpos + 6, endpos - startpos - 6);
                    double.TryParse(st, out ret);
                }

                return ret;
            }
        }

        /// <summary>
        /// ファイル長取得（秒）
        /// </summary>
        /// <returns></returns>
        public double GetLen()
        {
            double ret = 0;
            if (UseWMP.Checked)
            {
                try
                {
                    // With no current media or an unparsable duration, the result stays 0.
                    string dur= axWindowsMediaPlayer1.currentMedia.getItemInfo("duration");
                    double.TryParse(dur, out ret);
                }
                catch { }
            }
            else
            {
                string XML = HTTPc.Get("http://127.0.0.1:8080/requests/status.xml", "UTF-8");
                int startpos = XML.IndexOf("<length>");
                int endpos = XML.IndexOf("</length>");
                if (startpos > 0 && endpos > 0)
                {
                    // 8 is the length of "<length>", so the substring covers only the tag's text.
                    string st = XML.Substring(startpos + 8, endpos - startpos-8);
                    double.TryParse(st, out ret);
                }

            }

            return ret;
        }

        /// <summary>
        /// 再生速度設定：１を標準
        /// </summary>
        /// <param name="Pitch"></param>
        public void SetPitch(double Pitch)
        {
            // The rate setting applies only in WMP mode; HTTP mode ignores the speed.
            if (UseWMP.Checked)
            {
                axWindowsMediaPlayer1.settings.rate = Pitch;
            }
        }

        /// <summary>
        /// 再生
        /// </summary>
        public void Play()
        {
            if (UseWMP.Checked)
            {
                SendedTime = -1;

                axWindowsMediaPlayer1.Ctlcontrols.play();
                // The start position is read right after play(), so it reflects where playback
                // began.
                PlayStartPos = axWindowsMediaPlayer1.Ctlcontrols.currentPositionString;
            }
            else
            {
                // Each of up to 10 attempts sends pl_pause, waits 100 ms and reads <state> from
                // that response; a state other than "playing" ends the loop early, and a response
                // without the tag does not.
                for (int i = 0; i < 10; i++)
                {
                    string ret = HTTPc.Get("http://127.0.0.1:8080/requests/status.xml?command=pl_pause", "UTF-8");
                    System.Threading.Thread.Sleep(100);
                    int startpos = ret.IndexOf("<state>");
                    int endpos = ret.IndexOf("</state>");

                    if (startpos > 0 && endpos > 0)
                    {
                        string res = ret.Substring(startpos + "<state>".Length, endpos - startpos - "<state>".Length);
                        if (res != "playing")
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            if (UseWMP.Checked)
            {
                // Up to 20 checks 100 ms apart (about 2 s) call stop until the status reads "停止",
                // and a final stop is always issued.
                int i = 0;
                while (i < 20)
                {
                    string status = axWindowsMediaPlayer1.status;
                    if (status == "停止")
                    {
                        break;
                    }
                    axWindowsMediaPlayer1.Ctlcontrols.stop();
                    i++;
                    System.Threading.Thread.Sleep(100);
                }
                axWindowsMediaPlayer1.Ctlcontrols.stop();
            }
            else
            {
                // This sends the same pl_pause request as Play; it ends early on a state other
                // than "paused" and otherwise gives up after 10 attempts.
                for (int i = 0; i < 10; i++)
                {
                    string ret = HTTPc.Get("http://127.0.0.1:8080/requests/status.xml?command=pl_pause", "UTF-8");
                    System.Threading.Thread.Sleep(100);
                    int startpos = ret.IndexOf("<state>");
                    int endpos = ret.IndexOf("</state>");

                    if (startpos > 0 && endpos > 0)
                    {
                        string res= ret.Substring(startpos + "<state>".Length, endpos- startpos - "<state>".Length);
                        if (res != "paused")
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 状況取得用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Shows the player status every 100 ms until the process ends; the label and the
            // player are read and written on the UI thread.
            while(true)
            {
                // Invoke needs the form's handle, which is why the loop is started only from
                // Form1_Shown.
                Invoke((MethodInvoker)delegate
                {
                    try
                    {
                        modeStatus.Text = axWindowsMediaPlayer1.status;
                    }
                    catch(Exception ex)
                    {
                        // A failure reading the status is shown as its message instead of ending
                        // the loop.
                        modeStatus.Text = ex.Message;
                    }
                });
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// タイマーイベント：再生時間表示と終了送信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Runs at the Timer's default 100 ms interval on the UI thread, so in HTTP mode every
            // tick makes a request to the player.
            double p = GetPos();

            // For p = 3725.9: h = 1, m = (int)125.9 / 60 = 2, s = (int)5.9 = 5, shown as
            // "01:02:05".
            int h = (int)(p / 60 / 60);
            int m = ((int)(p - h * 60 * 60)) / 60;
            int s = ((int)(p - h * 60 * 60 - m * 60));

            string TimeStr = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
            TimeLabel.Text = TimeStr;

            // The cast applies to p before the multiply, so 3725.9 gives 3725 * 100 = 372500 and
            // the fraction is dropped.
            int lParam = (int)((long)p * 100);
            int wParam = 0;

            try
            {
                if (sendHandle != 0 && SendedTime != lParam)
                {
                    // The position is posted only once a target handle is set and only when it
                    // differs from the last value.
                    PostMessage((IntPtr)sendHandle, 32769, (IntPtr)wParam, (IntPtr)lParam);
                }
                // The last value is recorded even when nothing was posted, so an unchanged
                // position is not sent again after a handle arrives.
                SendedTime = lParam;
            }
            catch
            {

            }
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            UDPs.Addr = "127.0.0.1";
            UDPs.Port = 20450;
            UDPs.Receive += new UDPService.GetCommandHandler(recv);
            UDPs.UseAllAddr = false;
            UDPs.Start();

            Properties.Settings.Default.Reload();
            // Holding Shift while the window appears skips restoring the saved position.
            if ((ModifierKeys & Keys.Shift) != Keys.Shift)
            {
                this.Left = Properties.Settings.Default.FormLeft;
                this.Top = Properties.Settings.Default.FormTop;
            }

            backgroundWorker1.RunWorkerAsync();
        }

        private void UseVLC_Click(object sender, EventArgs e)
        {
            // Each menu handler flips its own item and sets the other to the opposite, so exactly
            // one mode stays checked; clearing LoadedFileName makes the next Open load again in
            // the new mode.
            UseVLC.Checked = !UseVLC.Checked;
            UseWMP.Checked = !UseVLC.Checked;
            LoadedFileName = "";
        }

        private void UseWMP_Click(object sender, EventArgs e)
        {
            UseWMP.Checked = !UseWMP.Checked;
            UseVLC.Checked = !UseWMP.Checked;
            LoadedFileName = "";
        }

        /// <summary>
        /// Carries the dialog into the worker thread and brings its result back to STAShowDialog.
        /// </summary>
        public class DialogState
        {
            public DialogResult result;
            public FileDialog dialog;
            public void ThreadProcShowDialog()
            {
                result = dialog.ShowDialog();
            }
        }

        /// <summary>
        /// File dialogs need an STA thread, so the dialog is shown on a new STA thread and joined,
        /// which lets Open show it from whatever thread calls it.
        /// </summary>
        DialogResult STAShowDialog(FileDialog dialog)
        {
            DialogState state = new DialogState();
            state.dialog = dialog;
            System.Threading.Thread t = new System.Threading.Thread(state.ThreadProcShowDialog);
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.Start();
            t.Join();

            return state.result;
        }

    }
}
