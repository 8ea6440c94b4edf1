// Stands in for the ASCOM Platform: its serial port object, built on System.IO.Ports.SerialPort.
using System;
using System.IO.Ports;
using System.Linq;

namespace ASCOM.Utilities
{
    public enum SerialSpeed
    {
        ps19200 = 19200,
    }

    public class Serial : IDisposable
    {
        readonly SerialPort port = new SerialPort();

        /// <summary>
        /// The port number. Linux has no COM numbers: n is the listed port whose digits make n.
        /// </summary>
        public int Port { get; set; }

        public SerialSpeed Speed { get; set; }

        /// <summary>In seconds.</summary>
        public int ReceiveTimeout { get; set; } = 5;

        public bool Connected
        {
            get => port.IsOpen;
            set
            {
                if (!value)
                {
                    port.Close();
                    return;
                }
                port.PortName = SerialPort.GetPortNames().First(name =>
                    int.TryParse(new string(name.Where(char.IsDigit).ToArray()), out int number) && number == Port);
                port.BaudRate = (int)Speed;
                port.Open();
            }
        }

        /// <summary>Sends the text as it is, with no line end.</summary>
        public void Transmit(string text) => port.Write(text);

        public void ClearBuffers()
        {
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
        }

        /// <summary>Returns the text up to and including the terminator; throws TimeoutException on timeout.</summary>
        public string ReceiveTerminated(string terminator)
        {
            port.ReadTimeout = ReceiveTimeout * 1000;
            return port.ReadTo(terminator) + terminator;
        }

        public void Dispose() => port.Dispose();
    }
}
