// Stand-in for Windows Media Player's ActiveX control, which doesn't exist off Windows. It plays
// no sound: it loads a file's length from its WAV header and keeps the play position on a clock.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace AxWMPLib
{
    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        private string url = "";

        public AxWindowsMediaPlayer()
        {
            settings = new PlayerSettings(this);
            Ctlcontrols = new PlayerControls(this);
        }

        public AxHost.State OcxState { get; set; }
        public PlayerSettings settings { get; private set; }
        public PlayerControls Ctlcontrols { get; private set; }
        public PlayerMedia currentMedia { get; private set; }

        public string URL
        {
            get { return url; }
            set
            {
                url = value;
                currentMedia = new PlayerMedia(WavFile.Seconds(value));
                Ctlcontrols.stop();
                if (settings.autoStart)
                    Ctlcontrols.play();
            }
        }

        /// <summary>
        /// The status text of a Japanese Windows Media Player.
        /// </summary>
        public string status
        {
            get
            {
                if (currentMedia == null) return "準備完了";
                return Ctlcontrols.Playing ? "再生中" : "停止";
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class PlayerSettings
    {
        private readonly AxWindowsMediaPlayer player;
        private double speed = 1;

        internal PlayerSettings(AxWindowsMediaPlayer player) { this.player = player; }

        public bool autoStart { get; set; } = true;

        /// <summary>
        /// Playback speed; the position moves on from where it is at the new speed.
        /// </summary>
        public double rate
        {
            get { return speed; }
            set
            {
                double pos = player.Ctlcontrols.currentPosition;
                speed = value;
                player.Ctlcontrols.currentPosition = pos;
            }
        }
    }

    public class PlayerControls
    {
        private readonly AxWindowsMediaPlayer player;
        private readonly Stopwatch clock = new Stopwatch();
        private double from;

        internal PlayerControls(AxWindowsMediaPlayer player) { this.player = player; }

        internal bool Playing { get { return clock.IsRunning; } }

        public void play()
        {
            if (player.currentMedia != null)
                clock.Start();
        }

        /// <summary>
        /// Stops and rewinds to the start.
        /// </summary>
        public void stop()
        {
            clock.Reset();
            from = 0;
        }

        /// <summary>
        /// Seconds from the start; grows with the clock times the rate while playing, never past
        /// the length.
        /// </summary>
        public double currentPosition
        {
            get
            {
                double length = player.currentMedia == null ? 0 : player.currentMedia.Duration;
                return Math.Min(length, from + clock.Elapsed.TotalSeconds * player.settings.rate);
            }
            set
            {
                from = value;
                if (clock.IsRunning) clock.Restart(); else clock.Reset();
            }
        }

        /// <summary>
        /// "mm:ss", or "hh:mm:ss" from an hour on.
        /// </summary>
        public string currentPositionString
        {
            get
            {
                TimeSpan t = TimeSpan.FromSeconds((int)currentPosition);
                return t.ToString(t.Hours > 0 ? @"hh\:mm\:ss" : @"mm\:ss");
            }
        }
    }

    public class PlayerMedia
    {
        internal PlayerMedia(double duration) { Duration = duration; }

        internal double Duration { get; private set; }

        public string getItemInfo(string name)
        {
            return name == "duration" ? Duration.ToString() : "";
        }
    }
}
