using System.IO.Ports;

namespace DOTLCD_DEBUG
{
    /// <summary>
    /// The serial port of a session, with SerialPort's own defaults (9600 baud, 8N1).
    /// </summary>
    class MySerialPort : SerialPort
    {
        public void WriteByte(byte data)
        {
            Write(new byte[1] { data }, 0, 1);
        }
    }
}
