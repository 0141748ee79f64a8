/*
 * Connects a hand-tracking client at startup and copies the text of its pinch and welcome messages
 * into static fields of MiClase, where the window's timer picks them up. StartApp.Main creates the
 * client and the PrintMessage before the WPF app runs, so the handlers are attached and Connect is
 * called before any window exists. Global keeps one shared 2×20×10 int array that the window reads
 * and writes through SetValue and GetValue.
 */
using System;
using ThreeGear;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Forms;

namespace EscribirCoord
{
    class PrintMessage
    {
        private readonly ThreeGear.HandTrackingClient client;
        public PrintMessage(ThreeGear.HandTrackingClient client_in)
        {
            client = client_in;
            // The handlers are attached before Connect, so messages delivered once the connection
            // is up reach them.
            client.MessageCallback += new ThreeGear.MessageHandler(HandleEvent);
            client.ErrorCallback += new ThreeGear.ErrorHandler(HandleError);
            client.Connect();
        }

        private void HandleEvent(ThreeGear.HandTrackingMessage message)
        {
            // IsAssignableFrom also accepts subclasses of PinchMessage, not only that exact type.
            if (typeof(PinchMessage).IsAssignableFrom(message.GetType()))
            {
                // Splitting on periods as well as spaces cuts each decimal in two, so "12.5"
                // becomes "12" and "5", and a later Int32.Parse sees only the integer part.
                char[] delimiterChars = { ' ', '.' };
                String keypoints = message.Serialize();
                String[] cadena = keypoints.Split(delimiterChars);

                // The lock guards only this writer; the timer reads MiClase.PinzaTroceada without
                // it, so readers must tolerate the array being replaced between reads.
                lock (this)
                {
                    MiClase.PinzaTroceada = cadena;
                }
            }

            if (typeof(WelcomeMessage).IsAssignableFrom(message.GetType()))
            {
                String mensaje = message.Serialize();

                MiClase.MensajeBienvenida = mensaje;

            }

        }

        private void HandleError(String err)
        {
            System.Console.WriteLine("ERROR: " + err);
        }

    }

    class StartApp
    {
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main()
        {
            EscribirCoord.App app = new EscribirCoord.App();
            ThreeGear.HandTrackingClient client = new ThreeGear.HandTrackingClient();
            PrintMessage pm = new PrintMessage(client);
            app.InitializeComponent();
            app.Run();
        }

        public StartApp(){ }
    }

    public class Global
    {
        /// <summary>
        /// Indexed as [mode, action slot, field]; fields 0–3 hold x, y, z and click type, and
        /// fields 4–9 hold year, month, day, hour, minute and second, as written by
        /// guardarOperacion.
        /// </summary>
        private static int[,,] puntosxyz = new int[2, 20, 10];

        public static int[,,] Puntosxyz
        {
            get { return puntosxyz; }
            // Replacing the array changes the slot count that MainWindow reads through
            // GetLength(1).
            set { puntosxyz = value; }
        }

        public static void SetValue(int modo, int accion, int campo, int value)
        {
            // Indexes outside 2×20×10 throw IndexOutOfRangeException.
            puntosxyz[modo, accion, campo] = value;
        }

        public static int GetValue(int modo, int accion, int campo)
        {
            return puntosxyz[modo, accion, campo];
        }
    }

}
