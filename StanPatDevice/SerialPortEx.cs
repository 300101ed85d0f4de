/*
 * Extends SerialPort with a Parent reference, so a port can carry the object that owns it.
 */
using System.IO.Ports;

namespace StanPatDevice
{
    public class SerialPortEx: SerialPort
    {
        public object Parent;

        public SerialPortEx(object parent)
        {
            bool allOk = false;
            try
            {
                Parent = parent;
                allOk = true;
            }
            finally
            {
                if (!allOk)
                    Dispose(true);
            }
        }
        /// <summary>
        /// Leaves Parent null.
        /// </summary>
        public SerialPortEx() : base()
        {

        }

    }
}
