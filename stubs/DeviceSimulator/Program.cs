// Stand-in for the hardware controller reached over TCP (and for the Simulator mode's local
// core): a console server on 127.0.0.1 that speaks the controller protocol.
using System;
using System.Threading;

namespace DeviceSimulator
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [port (default 12000)] [device type] [firmware version "major.minor"].
        /// Runs until the process is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 12000;
            string deviceType = args.Length > 1 ? args[1] : SimulatedDevice.DefaultDeviceType;
            uint firmware = args.Length > 2 ? SimulatedDevice.ParseVersion(args[2]) : SimulatedDevice.DefaultFirmware;
            using SimulatedDevice device = new SimulatedDevice(deviceType, firmware);
            device.Start(port);
            Console.WriteLine("DeviceSimulator {0} {1}.{2} on 127.0.0.1:{3}", deviceType, firmware >> 16, firmware & 0xFFFF, device.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
