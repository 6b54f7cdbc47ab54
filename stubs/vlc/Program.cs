// Stand-in for VLC's web interface (http://127.0.0.1:8080/requests/status.xml), which isn't on
// this machine. It plays no sound: in_play loads a file's length from its WAV header, pl_pause
// toggles playing and paused, seek sets the time, and the time runs on a clock while playing.
// Each answer describes the player as it was when the request arrived; the command acts after.
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Text;

static class Program
{
    static string state = "stopped";
    static double length, from;
    static readonly Stopwatch clock = new Stopwatch();

    static void Main()
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:8080/");
        listener.Start();
        Console.WriteLine("VLC stand-in listening on http://127.0.0.1:8080/");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            double time = Math.Min(length, from + clock.Elapsed.TotalSeconds);
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<root><state>" + state + "</state><time>"
                + (int)time + "</time><length>" + (int)length + "</length></root>\n";
            Apply(context.Request.QueryString);
            byte[] body = Encoding.UTF8.GetBytes(xml);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    static void Apply(NameValueCollection query)
    {
        switch (query["command"])
        {
            case "in_play":
                length = WavFile.Seconds(query["input"]);
                Seek(0);
                Run(true);
                break;
            case "pl_pause":
                if (state != "stopped") Run(state != "playing");
                break;
            case "seek":
                Seek(double.Parse(query["val"]));
                break;
        }
    }

    static void Run(bool playing)
    {
        state = playing ? "playing" : "paused";
        if (playing) clock.Start(); else clock.Stop();
    }

    static void Seek(double seconds)
    {
        from = seconds;
        if (clock.IsRunning) clock.Restart(); else clock.Reset();
    }
}
