// Stand-in for the TCF-S focuser itself: starts a TcfsDevice and links the given path, such as
// /dev/ttyUSB0, to it until it is stopped.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace TcfsDevice
{
    public static class Program
    {
        /// <summary>
        /// Usage: TcfsDevice PATH [--type N] [--temp T] [--focuslynx]
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: TcfsDevice PATH [--type N] [--temp T] [--focuslynx]");
                return 2;
            }
            string link = args[0];
            int type = 0;
            double temperature = 20.0;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--type")
                {
                    type = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--temp")
                {
                    temperature = double.Parse(args[++i], CultureInfo.InvariantCulture);
                }
            }
            using TcfsDevice device = new TcfsDevice(type, temperature, Array.IndexOf(args, "--focuslynx") > 0);
            // Only a link of an earlier run is replaced, never a real device.
            if (new FileInfo(link).LinkTarget != null)
            {
                File.Delete(link);
            }
            File.CreateSymbolicLink(link, device.PortName);
            Console.WriteLine("TCF-S stand-in on " + device.PortName + ", linked at " + link);
            using ManualResetEventSlim stop = new ManualResetEventSlim();
            using PosixSignalRegistration interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
            using PosixSignalRegistration terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            stop.Wait();
            File.Delete(link);
            return 0;
        }
    }
}
