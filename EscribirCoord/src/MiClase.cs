/*
 * Static slots where the message handler leaves the latest pinch tokens and welcome text.
 */
using System;

namespace EscribirCoord
{
    public static class MiClase
    {

        public static String[] PinzaTroceada;
        public static String MensajeBienvenida;
    }
}
