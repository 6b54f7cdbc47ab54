/*
 * Runs IPCap_Sound.exe under mono as a child process and controls it over loopback UDP, while
 * xdotool finds and moves its window by title. Each Sound owns one process, collects its standard
 * output and binds two local UDP sockets, one for answers and one on the next port number for
 * errors; every test makes its own and disposes it. Commands are text datagrams holding CMD, a
 * name and an argument, each ending in a newline. The checks read the answers, the output lines
 * and the window geometry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// IPCap_Sound started as the README starts it and driven over UDP. The tests of one class run one
// after another, as each program takes port 20450.
public class IPCapSoundTests
{
    /// <summary>
    /// Working directory for every started process, so IPCap_Sound.exe and vlc.exe are found by
    /// their bare names.
    /// </summary>
    static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    static Process Start(string file, string args, bool output)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, args);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = output;
        info.WorkingDirectory = Dir;
        return Process.Start(info);
    }

    static string Xdotool(string args)
    {
        // Finds the window titled exactly IPCap_Sound and applies args to it; an empty result
        // means no such window, and %1 in args refers to the first match.
        using (Process p = Start("xdotool", "search --name ^IPCap_Sound$ " + args, true))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    static string Wav(string name = "ipcap_5s.wav")
    {
        string path = Path.Combine(Path.GetTempPath(), name);
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts the 36 header bytes after this field plus the 40000 data bytes.
            w.Write(36 + 40000);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            // PCM, one channel, 8000 samples per second, 8000 bytes per second, one byte per
            // sample, 8 bits: 40000 data bytes make 5 seconds, the length GETLEN should report.
            w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(40000);
            w.Write(new byte[40000]);
        }
        return path;
    }

    sealed class Sound : IDisposable
    {
        /// <summary>
        /// Initialized before the constructor body runs, so the program is already starting when
        /// the handlers are attached.
        /// </summary>
        public readonly Process Proc = Start("mono", "IPCap_Sound.exe", true);
        public readonly StringBuilder Output = new StringBuilder();
        readonly UdpClient answers = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        readonly UdpClient errors;

        public Sound()
        {
            Proc.OutputDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            Proc.BeginOutputReadLine();
            // Error answers are read on the port one above the answer port.
            errors = new UdpClient(new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)answers.Client.LocalEndPoint).Port + 1));
            // Asks GETPOS up to 60 times with a 500 ms wait each, about 30 seconds in all, so a
            // test starts only once the program answers.
            for (int i = 0; i < 60 && Ask("GETPOS", "", 500) == null; i++) { }
        }

        public void Send(string name, string arg)
        {
            // Drains answers left over from earlier commands, so the next Read gets the answer to
            // this command.
            IPEndPoint from = null;
            while (answers.Available > 0) answers.Receive(ref from);
            byte[] cmd = Encoding.UTF8.GetBytes("CMD\n" + name + "\n" + arg + "\n");
            answers.Send(cmd, cmd.Length, "127.0.0.1", 20450);
        }

        public string Ask(string name, string arg, int ms = 15000)
        {
            Send(name, arg);
            return Read(answers, ms);
        }

        public string Error() { return Read(errors, 5000); }

        /// <summary>
        /// The position is the answer's second line; a timed-out Ask returns null, and Split then
        /// throws.
        /// </summary>
        public double Pos() { return double.Parse(Ask("GETPOS", "").Split('\n')[1]); }

        static string Read(UdpClient client, int ms)
        {
            // With the timeout set, a missing answer raises SocketException, which Read reports as
            // null.
            client.Client.ReceiveTimeout = ms;
            try
            {
                IPEndPoint from = null;
                return Encoding.UTF8.GetString(client.Receive(ref from));
            }
            catch (SocketException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            answers.Close();
            errors.Close();
            // The sockets close first, then a process still running is killed and awaited, so no
            // test leaves port 20450 taken.
            if (!Proc.HasExited) Proc.Kill();
            Proc.WaitForExit();
        }
    }

    [Fact]
    public void WindowOpensAndAnswersReady()
    {
        using (Sound s = new Sound())
        {
            Assert.NotEqual("", Xdotool(""));
            Assert.Equal("READY\n", s.Ask("READY", ""));
        }
    }

    [Fact]
    public void OpenThenGetLenGivesTheFilesLength()
    {
        using (Sound s = new Sound())
        {
            s.Send("OPEN", Wav());
            Assert.Equal("LEN\n5\n", s.Ask("GETLEN", ""));
        }
    }

    [Fact]
    public void PlayStartsFromSetPosAndPostsThePositionToTheHandle()
    {
        using (Sound s = new Sound())
        {
            s.Send("OPEN", Wav());
            s.Send("SETPOS", "2.5");
            s.Send("PLAY", "12345");
            // SETPOS 2.5 before PLAY: the first reading is at least 2.5, and a second later it has
            // grown by about one.
            double first = s.Pos();
            Thread.Sleep(1000);
            Assert.InRange(first, 2.5, 3.2);
            Assert.InRange(s.Pos() - first, 0.9, 1.5);
            // GETSTARTPOS gives whole seconds as hh:mm:ss, so 2.5 reads 00:00:02.
            Assert.Equal("STARTPOS\n00:00:02\n", s.Ask("GETSTARTPOS", ""));
            // The handle given to PLAY, 12345, comes back as the first value of a PostMessage line
            // in the output.
            lock (s.Output) Assert.Contains("PostMessage 12345 32769 0 300\n", s.Output.ToString());
        }
    }

    [Fact]
    public void PlayWithABadHandleAnswersAnError()
    {
        using (Sound s = new Sound())
        {
            s.Send("PLAY", "abc");
            Assert.StartsWith("ERROR\n", s.Error());
        }
    }

    [Fact]
    public void StopRewindsAndPitchSetsTheSpeed()
    {
        using (Sound s = new Sound())
        {
            s.Send("OPEN", Wav());
            s.Send("PLAY", "1");
            s.Send("STOP", "");
            Assert.Equal(0, s.Pos());
            // STOP has rewound to 0; after PITCH 2, one second of playing moves the position by
            // about two.
            s.Send("PITCH", "2");
            s.Send("PLAY", "1");
            double first = s.Pos();
            Thread.Sleep(1000);
            Assert.InRange(s.Pos() - first, 1.8, 2.8);
        }
    }

    [Fact]
    public void QuitEndsTheProcessAndTheWindowComesBackWhereItWas()
    {
        using (Sound s = new Sound())
        {
            // The second run checks that the window opens where the first run moved it before
            // QUIT.
            Xdotool("windowmove 120 90");
            Thread.Sleep(500);
            s.Send("QUIT", "");
            Assert.True(s.Proc.WaitForExit(10000));
        }
        using (Sound s = new Sound())
        {
            Thread.Sleep(500);
            Assert.Contains("Position: 120,90", Xdotool("getwindowgeometry"));
        }
    }

    [Fact]
    public void VlcChosenInTheMenuPlaysThroughTheWebInterface()
    {
        using (Process vlc = Start("mono", "vlc.exe", false))
        using (Sound s = new Sound())
        {
            try
            {
                // Two clicks at window coordinates, half a second apart, open the menu and pick
                // the entry this test is named for.
                Xdotool("mousemove --window %1 30 14 click 1 sleep 0.5 mousemove --window %1 60 59 click 1");
                // The path goes into the web interface's query string.
                s.Send("OPEN", Wav("ipcap 5s #1&2.wav"));
                Assert.Equal("LEN\n5\n", s.Ask("GETLEN", ""));
                s.Send("SETPOS", "2");
                s.Send("PLAY", "1");
                Thread.Sleep(2000);
                // SETPOS 2 and two seconds of playing put the position between 3 and 4.
                Assert.InRange(s.Pos(), 3, 4);
            }
            finally
            {
                vlc.Kill();
            }
            // After vlc.exe is killed, GETPOS still answers, with 0.
            Assert.Equal(0, s.Pos());
        }
    }
}
