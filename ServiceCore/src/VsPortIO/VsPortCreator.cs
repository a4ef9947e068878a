using System;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO
{
    /// <summary>
    /// Wraps either a ready port or a factory that makes a port from the stored name.
    /// </summary>
    internal class VsPortCreator
    {
        VirtualSerialPort port;

        readonly Func<string, Task<VirtualSerialPort>> func;

        public VsPortCreator(string vsPortName, VirtualSerialPort port)
        {
            VsPortName = vsPortName;

            this.port = port;
        }

        public VsPortCreator(string vsPortName, Func<string, Task<VirtualSerialPort>> func)
        {
            VsPortName = vsPortName;

            // Only the factory constructor checks for null, since Create calls the factory whenever one is set.
            this.func = func ?? throw new ArgumentNullException(nameof(func));
        }

        public string VsPortName { get; }

        /// <summary>
        /// Returns the ready port, or invokes the factory again on each call and overwrites the held port.
        /// </summary>
        public async Task<VirtualSerialPort> Create()
        {
            if (func == null)
                return port;

            port = await func.Invoke(VsPortName);

            return port;
        }
    }
}
