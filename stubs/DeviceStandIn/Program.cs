// A plain stand-in for the EZ-Zone controllers on the bus: the command line entry that starts the
// bus on 127.0.0.1 at the port given (or a free one) and keeps it running until stopped.
using System;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// Runs the stand-in bus: DeviceStandIn.exe [port].
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the bus on the port given as the first argument (none or 0: a free port) and
        /// prints where it listens.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 0;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe [port]");
                return 1;
            }
            StandInBus bus = new StandInBus(port);
            bus.Start();
            Console.WriteLine("Stand-in controllers at zones 1 and 2 listening on 127.0.0.1:{0}", bus.Port);
            Console.WriteLine("Set WATBUS_STANDIN=127.0.0.1:{0} for the serial and USB link stand-ins; Ctrl+C stops.", bus.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
