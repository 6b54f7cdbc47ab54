/*
 * Keeps a backlog of text lines that remote clients edit through a line-based command protocol
 * over TCP and UDP, and renders the newest lines as wrapped display text. Start hooks TCP_Recv and
 * UDP_Recv to the two services. Both receivers pass the received text to ParseControlCommand and
 * send each reply string back to the sender. The commands append text to BackLog, remove lines or
 * characters, undo the last input using counts kept in InputCount, and read or write parameters
 * through DataMng. GetTextStringText and AdjustBackLog read and trim the same BackLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BriraLio.Comm;

namespace BriraLio
{
    public class ITBC_core
    {
        /// <summary>
        /// While hyphenation is on, a listed character that would start a wrapped line is appended
        /// to the previous line instead.
        /// </summary>
        private const string HyphenationH = "\"),.>]}、。，＞）」〕］｝〉》』】";
        /// <summary>
        /// While hyphenation is on, a listed character arriving at the width limit stays on the
        /// current line, pushing the wrap one character later.
        /// </summary>
        private const string HyphenationF = "\"([{<（「〔［｛〈《『【＜";

        /// <summary>
        /// One entry per line; the last entry is the line that INPUTTEXT appends to and that the
        /// undo and clear commands shorten.
        /// </summary>
        private List<string> BackLog = new List<string>();

        /// <summary>
        /// The setter writes the address to both services, while the getter reads only the TCP one.
        /// </summary>
        public string LocalIP { get { return CommTCP.Addr; } set { CommTCP.Addr = value; CommUDP.Addr = value; } }
        public int TCPPort { get { return CommTCP.Port; } set { CommTCP.Port = value; } }
        public int UDPPort { get { return CommUDP.Port; } set { CommUDP.Port = value; } }
        public bool AddBlockChar { get { return AddStrBlockChar; } set { AddStrBlockChar = value; } }
        public bool asRootMode { get { return RootMode; } set { RootMode = value; } }
        public bool ExecuteHyph { get { return ExecuteHyphenation; } set { ExecuteHyphenation = value; } }
        /// <summary>
        /// Serves both as the number of blank entries CLEAR-DISP adds and as the window size
        /// GET-DISP returns.
        /// </summary>
        public int MaxLineforClear { get { return ClearMaxLine; } set { ClearMaxLine = value; } }

        private bool AddStrBlockChar;
        private bool ExecuteHyphenation;
        private bool RootMode;
        private int ClearMaxLine = 30;

        public TCPService CommTCP = new TCPService();
        public UDPService CommUDP = new UDPService();
        public BriraLio.Misc.DataManager DataMng = new Misc.DataManager();

        /// <summary>
        /// Stack of character counts, one per INPUTTEXT, popped by UNDO-INPUT.
        /// </summary>
        private List<int> InputCount = new List<int>();

        /// <summary>
        /// Replies go back on the same client connection, one Transmit call per reply string.
        /// </summary>
        private void TCP_Recv(TcpClient client, NetworkStream stream, string Data)
        {
            List<string> ret = ParseControlCommand(Data);
            foreach (string s in ret)
                CommTCP.Transmit(client, s);
        }

        /// <summary>
        /// Replies are sent to the address and port the datagram came from.
        /// </summary>
        private void UDP_Recv(IPEndPoint groupEP, string data)
        {
            List<string> ret = ParseControlCommand(data);
            foreach (string s in ret)
                CommUDP.Transmit(groupEP.Address.ToString(), groupEP.Port, s, false);
        }

        /// <summary>
        /// Each call adds another subscription, so calling Start twice without Stop makes every
        /// message handled and answered twice.
        /// </summary>
        public void Start()
        {
            CommTCP.Receive += new TCPService.GetCommandHandler(TCP_Recv);
            CommUDP.Receive += new UDPService.GetCommandHandler(UDP_Recv);
            CommTCP.Start();
            CommUDP.Start();
        }

        public void Stop()
        {
            // A new delegate for the same instance method compares equal, so this removes the
            // handler added in Start.
            CommTCP.Receive -= new TCPService.GetCommandHandler(TCP_Recv);
            CommUDP.Receive -= new UDPService.GetCommandHandler(UDP_Recv);
            CommTCP.Stop();
            CommUDP.Stop();
        }

        public List<string> ParseControlCommand(string str)
        {
            List<string> ret = new List<string>();

            // A trailing newline leaves an empty last line; it has one field and is ignored, as is
            // any line not starting with "@CMD".
            string[] lines = str.Split('\n');
            for (int i = 0; i < lines.Count(); i++)
            {
                string[] elem = lines[i].Split(':');
                for (int n = 0; n < elem.Count(); n++)
                {
                    // Fields are split on ':' first, so a colon or newline inside a value must
                    // arrive escaped as "@[CLON]" or "@[CR]".
                    elem[n] = elem[n].Replace("@[CLON]", ":");
                    elem[n] = elem[n].Replace("@[CR]", "\n");
                }

                if (elem.Count() > 1 && elem[0] == "@CMD")
                {
                    if (elem[1] == "CLEAR-LOG")
                    {
                        // Only BackLog is cleared; the counts in InputCount are kept.
                        BackLog.Clear();
                        ret.Add("@CMD:OK:\n");
                    }
                    if (elem[1] == "CLEAR-DISP")
                    {
                        // With the default of 30, this appends 30 "\n" entries, so the newest
                        // window GET-DISP returns holds only these.
                        for (int n = ClearMaxLine; n > 0; n--)
                            BackLog.Add("\n");
                        ret.Add("@CMD:OK:\n");
                    }
                    if (elem[1] == "CLEAR-LINE")
                    {
                        int l;
                        // A non-numeric or missing count sends no reply; zero or a negative count
                        // removes nothing but still replies OK.
                        if (elem.Count() > 2 && int.TryParse(elem[2], out l))
                        {
                            for (int n = 0; n < l && BackLog.Count > 0; n++)
                                BackLog.RemoveAt(BackLog.Count - 1);

                            ret.Add("@CMD:OK:\n");
                        }
                    }
                    if (elem[1] == "UNDO-INPUT")
                    {
                        // Removes the characters of the most recent INPUTTEXT, counting each line
                        // break as one. Example: BackLog ["x"] plus INPUTTEXT "ab@[CR]c" gives
                        // ["xab","c"] and a count of 4. Undo takes "c", drops the emptied entry as
                        // "\n", then takes "b" and "a", replying "ab\nc" and leaving ["x"].
                        int undoCount = InputLineRec_get();
                        string undostr = "";

                        for (int n = 0; n < undoCount; n++)
                        {
                            if (BackLog.Count > 0)
                            {
                                if (BackLog[BackLog.Count - 1].Length > 0)
                                {
                                    undostr = BackLog[BackLog.Count - 1].Substring(BackLog[BackLog.Count - 1].Length - 1, 1) + undostr;
                                    BackLog[BackLog.Count - 1] = BackLog[BackLog.Count - 1].Remove(BackLog[BackLog.Count - 1].Length - 1, 1);
                                }
                                else
                                {
                                    undostr = "\n" + undostr;
                                    BackLog.RemoveAt(BackLog.Count - 1);
                                }
                            }
                        }

                        // The reply escapes colons as "@[COLON]", while GET-DISP uses "@[CLON]".
                        undostr = undostr.Replace(":", "@[COLON]");
                        undostr = undostr.Replace("\n", "@[CR]");

                        ret.Add("@CMD:OK:" + undostr + "\n");
                    }
                    if (elem[1] == "CLEAR-CHAR")
                    {
                        int l;
                        if (elem.Count() > 2 && int.TryParse(elem[2], out l))
                        {
                            // Same removal as UNDO-INPUT, but with a count taken from the command
                            // and without collecting the removed text.
                            for (int n = 0; n < l && BackLog.Count > 0; n++)
                            {
                                if (BackLog[BackLog.Count - 1].Length > 0)
                                    BackLog[BackLog.Count - 1] = BackLog[BackLog.Count - 1].Remove(BackLog[BackLog.Count - 1].Length - 1, 1);
                                else
                                    BackLog.RemoveAt(BackLog.Count - 1);
                            }

                            ret.Add("@CMD:OK\n");
                        }
                    }

                    if (elem[1] == "GET-DISP")
                    {
                        // Example: with 45 entries and ClearMaxLine 30, entries 15 through 44 are
                        // sent between the START and END markers.
                        int m_start = BackLog.Count - ClearMaxLine;
                        int m_end = BackLog.Count;
                        if (m_start < 0) m_start = 0;

                        try
                        {

                            ret.Add("@CMD:PUT-LINE-START\n");
                            for (int n = m_start; n < m_end; n++)
                            {
                                string s = BackLog[n].Replace(":", "@[CLON]");
                                s = s.Replace("\n", "@[CR]");
                                ret.Add("@CMD:PUT-LINE-ADD:" + s + "\n");
                            }
                            ret.Add("@CMD:PUT-LINE-END\n");
                        }
                        catch
                        {
                        }
                    }

                    // Requires at least four fields: elem[2] is the key and elem[3] is the value.
                    if (elem[1] == "SET-PARAM" && elem.Count() > 3)
                    {
                        DataMng.SetValue(elem[2], elem[3]);

                        try
                        {
                            ret.Add("@CMD:OK:\n");
                        }
                        catch
                        {
                        }
                    }

                    if (elem[1] == "GET-PARAM")
                    {
                        // A missing key field or any exception from GetValue ends in the empty
                        // catch, with no reply sent.
                        try
                        {
                            string s = DataMng.GetValue(elem[2]);
                            ret.Add("@CMD:PARAM:" + s + ":\n");
                        }
                        catch
                        {
                        }
                    }

                    if (elem[1] == "INPUTTEXT" && elem.Count() > 2)
                    {
                        // The first line is appended to the last entry unless BackLog is empty;
                        // every later line becomes a new entry. An appended piece counts its own
                        // length, and each new entry counts its length plus one for the line
                        // break.
                        bool addstr = false;
                        if (BackLog.Count == 0) addstr = true;

                        string s1 = elem[2].Replace("@[COLON]", ":");
                        s1 = s1.Replace("@[CR]", "\n");

                        string[] Lines = s1.Split('\n');
                        int total_counter = 0;
                        for (int row = 0; row < Lines.Count(); row++)
                        {
                            if (addstr == false)
                            {
                                BackLog[BackLog.Count - 1] += Lines[row];
                                addstr = true;
                                total_counter += Lines[row].Length;
                            }
                            else
                            {
                                BackLog.Add(Lines[row]);
                                total_counter += Lines[row].Length + 1;
                            }
                        }

                        // The total is recorded so that UNDO-INPUT can remove exactly this input.
                        InputLineRec_add(total_counter);
                        try
                        {
                            ret.Add("@CMD:OK:\n");
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Walks entries from newest to oldest and wraps each into pieces of at most Width
        /// characters, apart from the hyphenation exceptions. Pieces are prepended to table, and
        /// the walk stops once enough lines exist. The last LineCount lines are then joined.
        /// </summary>
        public string GetTextStringText(int LineCount, int Width, bool htmlCR)
        {
            string result = "";

            List<string> table = new List<string>();
            List<string> entryLines = new List<string>();

            for (int n = BackLog.Count - 1; n >= 0; n--)
            {
                string s = BackLog[n];
                string str = "";

                int l = 0;
                bool pending = false;

                entryLines.Clear();
                foreach (char c in s)
                {
                    // l counts the characters in the current piece; reaching Width closes it
                    // before c is added.
                    if (l >= Width)
                    {
                        bool wrap = true;
                        if (ExecuteHyphenation && HyphenationF.IndexOf(c) >= 0) wrap = false;
                        if (wrap)
                        {
                            entryLines.Add(str);
                            str = "";
                            pending = false;
                            l = 0;
                        }
                    }

                    bool add = true;
                    // Example with Width 3 and "abc。d": "abc" closes, '。' is appended to it as
                    // "abc。", and "d" starts the next piece.
                    if (ExecuteHyphenation && str.Length == 0 && entryLines.Count > 0 && HyphenationH.IndexOf(c) >= 0) add = false;

                    if (add)
                    {
                        str += c;
                        l++;
                        pending = true;
                    }
                    else
                    {
                        entryLines[entryLines.Count - 1] += c;
                    }
                }

                // An empty entry still yields one blank display line, except the entry at index 0,
                // which yields none.
                if (n > 0 && BackLog[n].Length == 0)
                {
                    str = "";
                    pending = true;
                }

                // Set when a piece holds characters not yet flushed, so a wrap that ends exactly
                // at the entry's end adds no extra empty line.
                if (pending)
                {
                    entryLines.Add(str);
                    str = "";
                }

                for (int m = entryLines.Count - 1; m >= 0; m--)
                    table.Insert(0, entryLines[m]);

                // Older entries are not wrapped once the table already holds at least LineCount
                // lines.
                if (table.Count >= LineCount) break;
            }

            int last = table.Count - 1;
            // Example: table ["a","b","c"] with LineCount 2 keeps "b" and "c".
            int start = table.Count - LineCount;
            if (start < 0) start = 0;

            if (table.Count > 0)
            {
                // Lines are prepended in reverse. The newest line gets "◆" when the block marker
                // is on; other lines end with an ideographic space plus "<br>" in HTML mode, or
                // with a plain CRLF otherwise.
                for (int n = last; n >= start; n--)
                    if (AddStrBlockChar && n == last)
                        if (htmlCR) result = table[n] + "◆<br>\r\n" + result;
                        else result = table[n] + "◆\r\n" + result;
                    else if (htmlCR) result = table[n] + "\u3000<br>\r\n" + result;
                    else result = table[n] + "\r\n" + result;
            }
            else if (AddStrBlockChar)
            {
                // With nothing to show, the marker alone is returned so the cursor block stays
                // visible.
                result = "◆";
            }
            else
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Drops the oldest entries until at most MaxLine remain; MaxLine 0 empties it. InputCount
        /// is not adjusted.
        /// </summary>
        public void AdjustBackLog(int MaxLine)
        {
            while (BackLog.Count > MaxLine)
                BackLog.RemoveAt(0);
        }

        private void InputLineRec_add(int CharCount)
        {
            InputCount.Add(CharCount);
            // Keeps at most 101 counts: at 102 the loop runs once (n = 101) and drops the oldest.
            if (InputCount.Count() > 100)
                for (int n = InputCount.Count() - 1; n > 100; n--)
                    InputCount.RemoveAt(0);
        }

        /// <summary>
        /// An empty history returns 0, so UNDO-INPUT then removes nothing and replies with empty
        /// text.
        /// </summary>
        private int InputLineRec_get()
        {
            if (InputCount.Count() > 0)
            {
                int n = InputCount[InputCount.Count() - 1];
                InputCount.RemoveAt(InputCount.Count() - 1);
                return n;
            }
            else
            {
                return 0;
            }
        }
    }
}
