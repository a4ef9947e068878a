using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Common.Utils
{
    public static class SerialPortExtensions
    {
        /// <summary>
        /// COM1 to COM255 without the names this machine already has.
        /// </summary>
        public static List<string> GetComs() => GetComs(null);

        /// <summary>
        /// Like GetComs(), but current stays in the list even when it exists, so a port's own name
        /// can still be chosen.
        /// </summary>
        public static List<string> GetComs(string current)
        {
            var present = SerialPort.GetPortNames();
            return Enumerable.Range(1, 255).Select(i => $"COM{i}")
                .Where(name => name == current || !present.Contains(name))
                .ToList();
        }

        /// <summary>
        /// The number of a COM name: "COM12" gives 12.
        /// </summary>
        public static int GetPortName(this string portName) => int.Parse(portName.Substring("COM".Length));
    }
}
