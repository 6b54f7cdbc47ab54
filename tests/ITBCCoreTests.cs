/*
 * Checks ITBC_core's @CMD protocol: replies over TCP and UDP, parameter storage, the text log that
 * INPUTTEXT builds and GET-DISP lists, the clear and undo commands, and GetTextStringText's
 * wrapping, line limit, block marker and hyphenation. Most tests call ParseControlCommand directly
 * and compare the reply strings it returns. Only the first test starts the network services, on
 * loopback ports found free just before.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BriraLio;
using Xunit;

public class ITBCCoreTests
{
    /// <summary>
    /// Port 0 makes the system pick a free port; the listener is stopped so the core can bind that
    /// port.
    /// </summary>
    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public void AnswersOverTcpAndUdpToTheSender()
    {
        ITBC_core core = new ITBC_core { LocalIP = "127.0.0.1", TCPPort = FreePort(), UDPPort = FreePort() };
        core.Start();
        try
        {
            using (TcpClient tcp = new TcpClient("127.0.0.1", core.TCPPort))
            {
                StreamWriter w = new StreamWriter(tcp.GetStream());
                w.Write("@CMD:INPUTTEXT:tcp\n");
                w.Flush();
                byte[] buf = new byte[100];
                // The reply is short, so one read is taken to hold all of it.
                Assert.Equal("@CMD:OK:\n", Encoding.Default.GetString(buf, 0, tcp.GetStream().Read(buf, 0, 100)));
            }
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Client.ReceiveTimeout = 5000;
                byte[] cmd = Encoding.Default.GetBytes("@CMD:INPUTTEXT:udp\n");
                udp.Send(cmd, cmd.Length, "127.0.0.1", core.UDPPort);
                IPEndPoint from = null;
                Assert.Equal("@CMD:OK:\n", Encoding.Default.GetString(udp.Receive(ref from)));
            }
            // Both INPUTTEXT commands extend one line: tcp then udp gives tcpudp, wrapped at width
            // 10 within 2 lines.
            Assert.Equal("tcpudp\r\n", core.GetTextStringText(2, 10, false));
        }
        finally
        {
            core.Stop();
        }
    }

    [Fact]
    public void SetParamThenGetParam()
    {
        ITBC_core core = new ITBC_core();
        Assert.Equal(new[] { "@CMD:OK:\n" }, core.ParseControlCommand("@CMD:SET-PARAM:speed:fast"));
        Assert.Equal(new[] { "@CMD:PARAM:fast:\n" }, core.ParseControlCommand("@CMD:GET-PARAM:speed"));
        // An unknown name gives no reply at all.
        Assert.Empty(core.ParseControlCommand("@CMD:GET-PARAM:unknown"));
    }

    static string Disp(ITBC_core core)
    {
        return string.Concat(core.ParseControlCommand("@CMD:GET-DISP"));
    }

    [Fact]
    public void InputTextIsShownByGetDisp()
    {
        ITBC_core core = new ITBC_core();
        // @[CR] splits the entry into lines while @[CLON] stays in the text; the next INPUTTEXT
        // extends the last line, so d and e make de.
        Assert.Equal(new[] { "@CMD:OK:\n" }, core.ParseControlCommand("@CMD:INPUTTEXT:ab@[CLON]c@[CR]d"));
        core.ParseControlCommand("@CMD:INPUTTEXT:e");
        Assert.Equal("@CMD:PUT-LINE-START\n@CMD:PUT-LINE-ADD:ab@[CLON]c\n@CMD:PUT-LINE-ADD:de\n@CMD:PUT-LINE-END\n", Disp(core));
    }

    [Fact]
    public void ClearAndUndoCommandsEditTheLog()
    {
        ITBC_core core = new ITBC_core();
        core.ParseControlCommand("@CMD:INPUTTEXT:abc@[CR]def");
        core.ParseControlCommand("@CMD:INPUTTEXT:gh");
        // UNDO-INPUT removes the last INPUTTEXT and answers with its text; CLEAR-CHAR:5 then
        // removes f, e, d, the line break and c, leaving ab.
        Assert.Equal(new[] { "@CMD:OK:gh\n" }, core.ParseControlCommand("@CMD:UNDO-INPUT"));
        Assert.Equal(new[] { "@CMD:OK\n" }, core.ParseControlCommand("@CMD:CLEAR-CHAR:5"));
        Assert.Equal("@CMD:PUT-LINE-START\n@CMD:PUT-LINE-ADD:ab\n@CMD:PUT-LINE-END\n", Disp(core));
        Assert.Equal(new[] { "@CMD:OK:\n" }, core.ParseControlCommand("@CMD:CLEAR-LINE:1"));
        Assert.Equal("@CMD:PUT-LINE-START\n@CMD:PUT-LINE-END\n", Disp(core));

        // After CLEAR-DISP the listing is MaxLineforClear lines, two here, each @[CR], and the x
        // entry no longer shows.
        core.MaxLineforClear = 2;
        core.ParseControlCommand("@CMD:INPUTTEXT:x");
        Assert.Equal(new[] { "@CMD:OK:\n" }, core.ParseControlCommand("@CMD:CLEAR-DISP"));
        Assert.Equal("@CMD:PUT-LINE-START\n@CMD:PUT-LINE-ADD:@[CR]\n@CMD:PUT-LINE-ADD:@[CR]\n@CMD:PUT-LINE-END\n", Disp(core));
        Assert.Equal(new[] { "@CMD:OK:\n" }, core.ParseControlCommand("@CMD:CLEAR-LOG"));
        Assert.Equal("@CMD:PUT-LINE-START\n@CMD:PUT-LINE-END\n", Disp(core));
    }

    [Fact]
    public void CountCommandsWithoutANumberAnswerNothing()
    {
        ITBC_core core = new ITBC_core();
        core.ParseControlCommand("@CMD:INPUTTEXT:abc");
        // A count that is not a number, or no count, gives no reply and leaves the text as it was.
        Assert.Empty(core.ParseControlCommand("@CMD:CLEAR-LINE:x"));
        Assert.Empty(core.ParseControlCommand("@CMD:CLEAR-CHAR"));
        Assert.Contains("PUT-LINE-ADD:abc\n", Disp(core));
    }

    [Fact]
    public void DisplayTextWrapsAtTheWidthAndKeepsTheLastLines()
    {
        ITBC_core core = new ITBC_core();
        core.ParseControlCommand("@CMD:INPUTTEXT:first@[CR]abcdefghij");
        // Width 4 wraps abcdefghij into abcd, efgh and ij; keeping 3 lines drops first.
        Assert.Equal("abcd\r\nefgh\r\nij\r\n", core.GetTextStringText(3, 4, false));

        core.AddBlockChar = true;
        // With AddBlockChar the last line ends in ◆ and the one before in U+3000; html mode ends
        // each line with <br>, and only the last 2 lines are kept.
        Assert.Equal("efgh\u3000<br>\r\nij◆<br>\r\n", core.GetTextStringText(2, 4, true));

        // After AdjustBackLog(1) only the last line shows, although 5 are allowed; after CLEAR-LOG
        // only the marker is left.
        core.AdjustBackLog(1);
        Assert.Equal("abcdefghij◆\r\n", core.GetTextStringText(5, 10, false));
        core.ParseControlCommand("@CMD:CLEAR-LOG");
        Assert.Equal("◆", core.GetTextStringText(5, 10, false));
    }

    [Fact]
    public void HyphenationKeepsClosingPunctuationOffALineStart()
    {
        ITBC_core core = new ITBC_core();
        core.ParseControlCommand("@CMD:INPUTTEXT:あいう。えお");
        // Width 3 would start the second line with 。; with ExecuteHyph it stays on the first line,
        // which grows to 4 characters.
        Assert.Equal("あいう\r\n。えお\r\n", core.GetTextStringText(5, 3, false));
        core.ExecuteHyph = true;
        Assert.Equal("あいう。\r\nえお\r\n", core.GetTextStringText(5, 3, false));
    }
}
