/*
 * Records hand pinches as numbered actions in two sessions, a reference one and an execution one,
 * then steps through them and compares each pair. A 50 ms timer copies the latest token array from
 * MiClase into the text boxes. When the left-hand value first turns 1 or 2, it stores position,
 * type and time in the next Global slot for the current mode. Start clears the slots and records
 * mode 0, Execution records mode 1 from slot 0, and Check stops the timer and shows one slot per
 * press. The field accion serves both recording and checking, and primero decides when checking
 * restarts at slot 0.
 */
namespace EscribirCoord
{
    using global::System;
    using global::System.ComponentModel;
    using global::System.Diagnostics;
    using global::System.Runtime;
    using global::System.Windows;
    using global::System.Windows.Input;
    using global::System.Windows.Media;

    using global::System.Windows.Controls;

    using global::System.Windows.Threading;
    using global::System.Threading;

    using global::System.Windows.Media.Media3D;


    public partial class MainWindow : Window
    {
        /// <summary>
        /// A Windows Forms timer raises Tick on the thread that started it, here the UI thread, so
        /// lectura_Tick can set control text directly.
        /// </summary>
        private System.Windows.Forms.Timer lectura = new System.Windows.Forms.Timer();
        /// <summary>
        /// While recording, the next slot to fill; while checking, the next slot to show.
        /// </summary>
        private int accion=0;
        System.DateTime tiempo;
        /// <summary>
        /// Set to 1 once a pinch has been saved and reset when the hand value returns to 0, so one
        /// held pinch fills only one slot.
        /// </summary>
        private int contarclick = 0;
        private int manoizqclick = 0;
        /// <summary>
        /// 0 means the next Check press starts again at slot 0.
        /// </summary>
        private int primero = 0;
        private int modo = 0; //0-> referencia, 1-> ejecucion

        public MainWindow()
        {
            this.InitializeComponent();

            lectura.Tick += new EventHandler(lectura_Tick);
            // 50 ms gives about twenty reads per second.
            lectura.Interval = 50;

        }

        private void iniciarClick(object sender, RoutedEventArgs e)
        {

            // Clears every action slot before accion is reset to 0, so no slot of the previous
            // session is left.
            limpiarAcciones();

            accion = 0;
            modo = 0;
            lectura.Enabled = true;
            lectura.Start();
        }

        private void pararClick(object sender, RoutedEventArgs e)
        {

            lectura.Stop();
            // Resetting primero makes the first Check after stopping begin at slot 0.
            primero = 0;

            limpiarCampos();

        }

        private void ComprobarClick(object sender, RoutedEventArgs e)
        {

            // Later presses keep the incremented accion, stepping through the actions one by one,
            // and start again at action 0 after the last slot.
            if (primero == 0 || accion == Global.Puntosxyz.GetLength(1))
            {
                primero = 1;
                accion = 0;
            }


            // Stopping the timer keeps a later tick from overwriting the boxes that show the
            // compared slot.
            lectura.Stop();

           

            limpiarCampos();

            mostrarOperacionReferencia(accion);

            mostrarOperacionEjecucion(accion);

            comprobarOperacion(accion);

            accion++;

        }

        private void ejecucionClick(object sender, RoutedEventArgs e)
        {
            // Execution does not clear slots; mode 1 slots keep earlier values until overwritten
            // or until Start clears them.
            accion = 0;
            modo = 1;
            lectura.Start();
        }


        private void lectura_Tick(object sender, EventArgs e)
        {
            // Stays null until the first pinch message arrives.
            if (MiClase.PinzaTroceada == null)
            {
                return;
            }

            manoizqclick = 0;

            // Y is read from token 5 and z from token 3, the same positions guardarOperacion
            // stores, so shown and saved values match.
            coordxi.Text = MiClase.PinzaTroceada[1];
            coordyi.Text = MiClase.PinzaTroceada[5];
            coordzi.Text = MiClase.PinzaTroceada[3];
            quatwi.Text = MiClase.PinzaTroceada[7];
            quatxi.Text = MiClase.PinzaTroceada[9];
            quatyi.Text = MiClase.PinzaTroceada[11];
            quatzi.Text = MiClase.PinzaTroceada[13];
            // Int32.Parse throws FormatException if token 15 is not integer text.
            manoizqclick = Int32.Parse(MiClase.PinzaTroceada[15]);

            coordxd.Text = MiClase.PinzaTroceada[16];
            coordyd.Text = MiClase.PinzaTroceada[20];
            coordzd.Text = MiClase.PinzaTroceada[18];
            quatwd.Text = MiClase.PinzaTroceada[22];
            quatxd.Text = MiClase.PinzaTroceada[24];
            quatyd.Text = MiClase.PinzaTroceada[26];
            quatzd.Text = MiClase.PinzaTroceada[28];


            if (manoizqclick == 0 && contarclick == 1)
            {
                contarclick = 0;
            }

            // Pinches past the last action slot are not saved.
            if (manoizqclick == 1 && contarclick == 0 && accion < Global.Puntosxyz.GetLength(1))
            {
                // Example: a pinch held for five ticks saves on the first tick, sets contarclick
                // to 1, and the next four ticks do nothing until the value returns to 0.
                contarclick = 1;
                guardarOperacion(modo,accion,0);
                accion++;
            }
            if (manoizqclick == 2 && contarclick == 0 && accion < Global.Puntosxyz.GetLength(1))
            {
                contarclick = 1;
                // A left-hand value of 2 is stored as type 1, a two-click operation.
                guardarOperacion(modo,accion,1);
                accion++;
            }
        }


        //Funciones

        private void guardarOperacion(int modo,int num_accion,int tipo)
        {

            System.DateTime tiempo = System.DateTime.Now;
            // One copy of the tokens, so x, y and z come from the same message.
            String[] tokens = MiClase.PinzaTroceada;

            // Int32.Parse gets only the integer piece of each coordinate, because the split cut at
            // the decimal point.
            Global.SetValue(modo, num_accion, 0, Int32.Parse(tokens[1])); // Guardamos las coordenadas x
            Global.SetValue(modo, num_accion, 1, Int32.Parse(tokens[5])); // y
            Global.SetValue(modo, num_accion, 2, Int32.Parse(tokens[3])); // z
            Global.SetValue(modo, num_accion, 3, tipo); // tipo 0->1 click , tipo 1->2 click

            // The local tiempo is the time of this save, stored down to the second.
            Global.SetValue(modo, num_accion, 4, tiempo.Year);
            Global.SetValue(modo, num_accion, 5, tiempo.Month);
            Global.SetValue(modo, num_accion, 6, tiempo.Day);
            Global.SetValue(modo, num_accion, 7, tiempo.Hour);
            Global.SetValue(modo, num_accion, 8, tiempo.Minute);
            Global.SetValue(modo, num_accion, 9, tiempo.Second);
        }

        /// <summary>
        /// Shows the reference slot in the left boxes; a type other than 0 or 1 leaves
        /// quatIzquierda as limpiarCampos left it, empty.
        /// </summary>
        private void mostrarOperacionReferencia(int num_accion)
        {

            coordxi.Text = (Global.GetValue(0, num_accion, 0)).ToString();
            coordyi.Text = (Global.GetValue(0, num_accion, 1)).ToString();
            coordzi.Text = (Global.GetValue(0, num_accion, 2)).ToString();
          

            switch (Global.GetValue(0, num_accion, 3))
            {
                case 0:
                    quatIzquierda.Text = "Operacion 1 click";
                    break;

                case 1:
                    quatIzquierda.Text = "Operacion 2 click";
                    break;
            }
        }

        private void mostrarOperacionEjecucion(int num_accion)
        {
            coordxd.Text = (Global.GetValue(1, num_accion, 0)).ToString();
            coordyd.Text = (Global.GetValue(1, num_accion, 1)).ToString();
            coordzd.Text = (Global.GetValue(1, num_accion, 2)).ToString();
         

            switch (Global.GetValue(1, num_accion, 3))
            {
                case 0:
                    quatDerecha.Text = "Operacion 1 click";
                    break;

                case 1:
                    quatDerecha.Text = "Operacion 2 click";
                    break;
            }
        }

        /// <summary>
        /// Returns 0 for a match, 1 when the click types differ, and 2 when some axis differs by
        /// more than 50, and paints rectangulo red or green to match.
        /// </summary>
        private int comprobarOperacion(int num_accion)
        {
            int error = 0;

            if (Global.GetValue(0, num_accion, 3) != Global.GetValue(1, num_accion, 3))
            {

                rectangulo.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
                
                error = 1;

                comprobar.Text = "Error de operación";

            }

            if (error != 1)
            {
                // Example: a reference x of 100 with an execution x of 160 fails, because 100 <
                // 160 − 50 = 110; with 140 it passes, because 100 ≥ 90. The first failing axis
                // breaks the loop.
                for (int i = 0; i <= 2; i++)
                {
                   if (Global.GetValue(0, num_accion, i) > Global.GetValue(1, num_accion, i) + 50)
                    {
                       

                      rectangulo.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));

                        error = 2;

                        comprobar.Text = "Error de ubicación";



                        break;
                    }
                   else if (Global.GetValue(0, num_accion, i) < Global.GetValue(1, num_accion, i) - 50)
                   {
                       

                       rectangulo.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));

                       error = 2;

                       comprobar.Text = "Error de ubicación";


                       break;
                   }
                   else
                   {
                      // Passing axes set green each time, so the result turns red only if a later
                      // axis fails.
                      rectangulo.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
                    
                      error = 0;

                      comprobar.Text = "Operación correcta";



                

                   }
                }
            }


          



            return error;

        }

        private void limpiarCampos()
        {
            coordxi.Text = "";
            coordyi.Text = "";
            coordzi.Text = "";
            quatIzquierda.Text = "";
            quatwi.Text = "";
            quatxi.Text = "";
            quatyi.Text = "";
            quatzi.Text = "";

            coordxd.Text = "";
            coordyd.Text = "";
            coordzd.Text = "";
            quatDerecha.Text = "";
            quatwd.Text = "";
            quatxd.Text = "";
            quatyd.Text = "";
            quatzd.Text = "";

            comprobar.Text = "";

            // White marks that no comparison is shown.
            rectangulo.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));

        }

        /// <summary>
        /// Zeroes fields 0–3 (position and type) of every slot in both modes; timestamp fields 4–9
        /// keep their old values.
        /// </summary>
        private void limpiarAcciones()
        {

            for (int i = 0; i < Global.Puntosxyz.GetLength(1); i++)
            {
                for (int j = 0; j <= 3; j++)
                {
                    Global.SetValue(0, i, j, 0);
                    Global.SetValue(1, i, j, 0);

                }
            }

        }

    }
}
