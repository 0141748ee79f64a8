// Stand-in for the ThreeGear hand-tracking client library, which no registry serves: a small
// working client with only the members that EscribirCoord calls. It reads the hand-tracking
// server's text lines from localhost, port 1988; the server itself is not part of this project.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ThreeGear
{
    public delegate void MessageHandler(HandTrackingMessage message);

    public delegate void ErrorHandler(String errorMessage);

    public class HandTrackingClient
    {
        private const string Host = "localhost";
        private const int Port = 1988;

        public event MessageHandler MessageCallback;
        public event ErrorHandler ErrorCallback;

        /// <summary>
        /// Opens the link to the server and reads it on a background thread, one message a line.
        /// A link that cannot be opened goes to ErrorCallback.
        /// </summary>
        public void Connect()
        {
            TcpClient conexion;
            try
            {
                conexion = new TcpClient(Host, Port);
            }
            catch (SocketException ex)
            {
                ReportError(ex.Message);
                return;
            }

            Thread lector = new Thread(() => Read(conexion));
            lector.IsBackground = true;
            lector.Start();
        }

        private void Read(TcpClient conexion)
        {
            try
            {
                using (conexion)
                using (StreamReader reader = new StreamReader(conexion.GetStream()))
                {
                    String line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        MessageHandler handler = MessageCallback;
                        if (handler != null)
                        {
                            handler(HandTrackingMessage.Deserialize(line));
                        }
                    }
                }
                ReportError("The hand-tracking server closed the connection");
            }
            catch (IOException ex)
            {
                ReportError(ex.Message);
            }
        }

        private void ReportError(String error)
        {
            ErrorHandler handler = ErrorCallback;
            if (handler != null)
            {
                handler(error);
            }
        }
    }
}
