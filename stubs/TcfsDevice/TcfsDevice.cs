// Stand-in for the TCF-S focuser itself, which is a device and is not rebuilt: a plain program that
// answers the serial commands of shared/tcfs-protocol.md on a pseudo-terminal, from its own state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace TcfsDevice
{
    /// <summary>
    /// A focuser on the far end of a pseudo-terminal; PortName is the end a driver opens.
    /// </summary>
    public class TcfsDevice : IDisposable
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);

        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc")]
        private static extern int tcgetattr(int fd, byte[] termios);

        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);

        [DllImport("libc")]
        private static extern int tcsetattr(int fd, int actions, byte[] termios);

        [DllImport("libc")]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int close(int fd);

        /// <summary>
        /// The values FSET takes, with their ranges; MO takes A or B, and the rest are read-only.
        /// </summary>
        private static readonly Dictionary<string, (double Min, double Max)> Ranges = new Dictionary<string, (double, double)>
        {
            ["TY"] = (0, 3), ["CA"] = (-9999, 9999), ["CB"] = (-9999, 9999), ["IA"] = (-32766, 32766), ["IB"] = (-32766, 32766),
            ["DA"] = (1, 999), ["DB"] = (1, 999), ["TO"] = (-10, 10), ["PD"] = (0, 1), ["TS"] = (0, 1), ["BL"] = (0, 1), ["LB"] = (0, 4)
        };

        private readonly int master;
        private readonly int slave;
        private readonly int type;
        private readonly double probe;
        private readonly bool focusLynx;
        private Dictionary<string, string> stored;
        private int position;
        private bool serialMode;

        /// <param name="type">TY at start and after FRESET, 0 to 3.</param>
        /// <param name="probe">What its probe reads, in °C.</param>
        /// <param name="focusLynx">Answer as a FocusLynx instead.</param>
        public TcfsDevice(int type = 0, double probe = 20.0, bool focusLynx = false)
        {
            this.type = type;
            this.probe = probe;
            this.focusLynx = focusLynx;
            Reset();
            if (openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new InvalidOperationException("openpty failed: " + Marshal.GetLastWin32Error());
            }
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            // Raw, so the terminal echoes nothing back before a driver sets its own mode. The far
            // end stays open here, so reads don't fail while no driver has the port open.
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            new Thread(Run) { IsBackground = true }.Start();
        }

        public string PortName { get; }

        /// <summary>
        /// Once no driver has the port open, the reader stops and the terminal is closed.
        /// </summary>
        public void Dispose()
        {
            close(slave);
        }

        private void Run()
        {
            byte[] buffer = new byte[256];
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int count = (int)read(master, buffer, (IntPtr)buffer.Length);
                if (count <= 0)
                {
                    break;
                }
                for (int i = 0; i < count; i++)
                {
                    char c = (char)buffer[i];
                    if (focusLynx)
                    {
                        // A FocusLynx command runs from '<' to '>', with no line end.
                        line.Append(c);
                        if (c == '>')
                        {
                            if (line.ToString().EndsWith("<F1GETSTATUS>"))
                            {
                                Reply("STATUS1 !");
                            }
                            line.Clear();
                        }
                    }
                    else if (c == '\n')
                    {
                        string command = line.ToString().Trim();
                        line.Clear();
                        if (command.Length > 0)
                        {
                            Reply(Answer(command));
                        }
                    }
                    else
                    {
                        line.Append(c);
                    }
                }
            }
            close(master);
        }

        private void Reply(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text + "\n");
            write(master, bytes, (IntPtr)bytes.Length);
        }

        private void Reset()
        {
            stored = new Dictionary<string, string>
            {
                ["FV"] = "3.10", ["TY"] = type.ToString(CultureInfo.InvariantCulture), ["MO"] = "A", ["CA"] = "86", ["CB"] = "86",
                ["IA"] = "0", ["IB"] = "0", ["DA"] = "1", ["DB"] = "1", ["TO"] = "0.0", ["PD"] = "0", ["TS"] = "0",
                ["BL"] = "0", ["HB"] = "1", ["LB"] = "1", ["LA"] = "1"
            };
        }

        /// <summary>
        /// TCF_S and TCF_S_i travel 7000 steps of 2.18 microns, TCF_Si and TCF_Si_i 10000 of 2.54.
        /// </summary>
        private bool LongTravel
        {
            get { return stored["TY"] == "2" || stored["TY"] == "3"; }
        }

        private int MaxStep
        {
            get { return LongTravel ? 10000 : 7000; }
        }

        private string Answer(string command)
        {
            if (command == "FWAKEE")
            {
                return "WAKE";
            }
            if (command == "FMMODE")
            {
                serialMode = true;
                return "!";
            }
            if (!serialMode)
            {
                return "?";
            }
            bool probeDisabled = stored["PD"] == "1";
            switch (command)
            {
                case "FFMODE":
                    serialMode = false;
                    return "END";
                case "FPOSRO":
                    return "P=" + position.ToString("0000", CultureInfo.InvariantCulture);
                case "FTMPRO":
                    double temperature = probe + double.Parse(stored["TO"], CultureInfo.InvariantCulture);
                    return probeDisabled ? "?" : "T=" + temperature.ToString("+00.0;-00.0", CultureInfo.InvariantCulture);
                case "FCENTR":
                    position = MaxStep / 2;
                    return "CENTER";
                case "FAMODE":
                case "FBMODE":
                    return probeDisabled ? "?" : command.Substring(1, 1);
                case "FRESET":
                    Reset();
                    position = Math.Min(position, MaxStep);
                    return "*";
            }
            string tail = command.Length > 4 ? command.Substring(4) : "";
            if ((command.StartsWith("FI") || command.StartsWith("FO")) && command.Length >= 6
                && int.TryParse(command.Substring(2), NumberStyles.None, CultureInfo.InvariantCulture, out int steps))
            {
                position = Math.Clamp(command[1] == 'O' ? position + steps : position - steps, 0, MaxStep);
                return "*";
            }
            if (command.StartsWith("FGET") && (stored.ContainsKey(tail) || tail == "MX" || tail == "SS"))
            {
                string value = tail == "MX" ? MaxStep.ToString(CultureInfo.InvariantCulture) : tail == "SS" ? (LongTravel ? "2.54" : "2.18") : stored[tail];
                return tail + "=" + value;
            }
            if (command.StartsWith("FSET") && tail.Length > 2 && Store(tail.Substring(0, 2), tail.Substring(2)))
            {
                return "*";
            }
            return "?";
        }

        /// <summary>
        /// Keeps a value in its range; false for anything else.
        /// </summary>
        private bool Store(string key, string value)
        {
            if (key == "MO")
            {
                if (value != "A" && value != "B")
                {
                    return false;
                }
                stored[key] = value;
                return true;
            }
            if (!Ranges.TryGetValue(key, out var range)
                || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                || number < range.Min || number > range.Max || (key != "TO" && number != Math.Floor(number)))
            {
                return false;
            }
            stored[key] = key == "TO" ? number.ToString("0.0", CultureInfo.InvariantCulture) : number.ToString(CultureInfo.InvariantCulture);
            position = Math.Min(position, MaxStep);
            return true;
        }
    }
}
