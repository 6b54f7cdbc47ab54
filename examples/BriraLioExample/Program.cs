using System;
using System.Windows.Forms;
using BriraLio;
using BriraLio.IMMTextBox_ns;

/// <summary>
/// BriraLio's example: an ITBC_core caption log that takes @CMD: lines over TCP and UDP, an
/// IMMTextBox whose IME events are printed, and a label that shows the log as
/// GetTextStringText wraps it. Arguments: TCP port, UDP port.
/// </summary>
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        ITBC_core core = new ITBC_core();
        core.LocalIP = "127.0.0.1";
        core.TCPPort = args.Length > 0 ? int.Parse(args[0]) : 20460;
        core.UDPPort = args.Length > 1 ? int.Parse(args[1]) : 20461;
        core.Start();
        Console.WriteLine("ITBC_core on 127.0.0.1: TCP " + core.TCPPort + ", UDP " + core.UDPPort);

        IMMTextBox box = new IMMTextBox();
        box.Dock = DockStyle.Top;
        box.ImeCompositionHira += (s, e) => Console.WriteLine("ImeCompositionHira " + e);
        box.ImeCompositionKata += (s, e) => Console.WriteLine("ImeCompositionKata " + e);
        box.ImeCompositedHira += (s, e) => Console.WriteLine("ImeCompositedHira " + e);
        box.ImeCompositedKata += (s, e) => Console.WriteLine("ImeCompositedKata " + e);
        box.ImeInputText += (s, e) => Console.WriteLine("ImeInputText " + e);

        Label label = new Label();
        label.Dock = DockStyle.Fill;
        Timer timer = new Timer();
        timer.Interval = 200;
        timer.Tick += (s, e) => label.Text = core.GetTextStringText(10, 20, false);
        timer.Start();

        Form form = new Form();
        form.Text = "BriraLio example";
        form.Controls.Add(label);
        form.Controls.Add(box);
        Application.Run(form);
        core.Stop();
    }
}
