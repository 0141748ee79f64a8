namespace AjustarSeguimiento
{
    public static class AlmacenaPuntos
    {
        /// <summary>
        /// Indexed [elemento, componente]: elements 0 to NUM_MARCADORES, of which markers 1 to 3
        /// write 2 to 4, and components 0-2 are x, y, z.
        /// </summary>
        private static float[,] posiciones = new float[5, 3];

        public static void SetPosicion(int elemento, int componente, float valor)
        {
            posiciones[elemento, componente] = valor;
        }

        public static float GetPosicion(int elemento, int componente)
        {
            return posiciones[elemento, componente];
        }
    }
}
