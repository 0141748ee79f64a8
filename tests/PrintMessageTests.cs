/*
 * Feeds text lines to the client from a local listener and checks the static results on MiClase.
 * Each test builds a Servidor, sends lines, then polls with Esperar until the client thread has
 * stored them. Tests share MiClase's static fields, so each one sets PinzaTroceada first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EscribirCoord;
using Xunit;

namespace Pruebas
{
    /// <summary>
    /// A listener on loopback port 1988 plays the hand-tracking server, and PrintMessage is joined
    /// to the client as StartApp joins it.
    /// </summary>
    public class PrintMessageTests
    {
        private const string Bienvenida = "WELCOME 0.3 conectado";
        private const string Pinza = "PINCH 120.5 30.25 -45.75 0.98 0.10 0.05 0.02 1 200.0 31.5 -40.2 0.97 0.11 0.06 0.03";

        [Fact]
        public void GuardaLaPinzaTroceadaYLaBienvenida()
        {
            // Cleared so the wait below cannot pass on a value left by an earlier test.
            MiClase.PinzaTroceada = null;
            using (Servidor servidor = new Servidor())
            {
                servidor.Enviar(Bienvenida);
                servidor.Enviar(Pinza);

                Esperar(() => MiClase.PinzaTroceada != null);
                // Split on both spaces and dots, so "120.5" becomes the separate parts "120" and
                // "5".
                Assert.Equal(Pinza.Split(' ', '.'), MiClase.PinzaTroceada);
                Assert.Equal(Bienvenida, MiClase.MensajeBienvenida);
            }
        }

        [Fact]
        public void OtroMensajeNoCambiaLaPinza()
        {
            string[] anterior = { "PINCH", "1" };
            MiClase.PinzaTroceada = anterior;
            using (Servidor servidor = new Servidor())
            {
                servidor.Enviar("POSE 1.5 2.5 3.5");
                servidor.Enviar("WELCOME fin");

                // The WELCOME line is sent after POSE on the same stream, so seeing it shows the
                // POSE line was already read.
                Esperar(() => MiClase.MensajeBienvenida == "WELCOME fin");
                // Same checks reference identity: POSE must not replace the array, not even with
                // equal contents.
                Assert.Same(anterior, MiClase.PinzaTroceada);
            }
        }

        private static void Esperar(Func<bool> condicion)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            // Polls every 10 ms for at most 5 seconds, then asserts once more so a timeout fails
            // the test.
            while (!condicion() && reloj.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            Assert.True(condicion());
        }

        private sealed class Servidor : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 1988);
            private readonly TcpClient conexion;
            private readonly StreamWriter writer;

            public Servidor()
            {
                listener.Start();
                new PrintMessage(new ThreeGear.HandTrackingClient());
                // Blocks until the client started on the line above connects to the listener.
                conexion = listener.AcceptTcpClient();
                writer = new StreamWriter(conexion.GetStream());
                writer.AutoFlush = true;
            }

            public void Enviar(string linea)
            {
                writer.WriteLine(linea);
            }

            public void Dispose()
            {
                // Stopping the listener frees port 1988 for the next test's Servidor.
                conexion.Close();
                listener.Stop();
            }
        }
    }
}
