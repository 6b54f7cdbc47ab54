// Part of the stand-ins for Windows Media Player and VLC: a media file's length, read from its
// WAV header.
using System;
using System.IO;
using System.Text;

static class WavFile
{
    /// <summary>
    /// The length in seconds of the WAV file at path (data size / bytes per second); 0 when it
    /// can't be read.
    /// </summary>
    public static double Seconds(string path)
    {
        try
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                r.ReadBytes(12);
                int byteRate = 0;
                while (true)
                {
                    string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                    int size = r.ReadInt32();
                    if (id == "data")
                        return (double)size / byteRate;
                    byte[] chunk = r.ReadBytes(size + (size & 1));
                    if (id == "fmt ")
                        byteRate = BitConverter.ToInt32(chunk, 8);
                }
            }
        }
        catch (Exception)
        {
            return 0;
        }
    }
}
