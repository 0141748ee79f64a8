/*
 * Edits the first line of a semicolon-separated text file that describes an activity, and keeps
 * the file's other lines unchanged. A file is chosen in one of two ways: by opening an existing
 * .txt, or by picking a folder, where a template ActividadSR.txt is written first. Both paths end
 * in cargarPropiedades, which parses the header into fields and controls and buffers every later
 * line in SRActividad. Saving rebuilds the header from the controls and rewrites the file as that
 * header plus the buffered lines. It therefore depends on an earlier load having set
 * nombreActividad and contarSR. Decimal values are written and read in es-ES form, with a comma
 * separator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;



namespace ConfOperaciones
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Folder chosen in SeleccionarRuta_Click; it is shown in NombreRutaAct and used only to
        /// build the new file's path.
        /// </summary>
        private string rutaActividad;
        /// <summary>
        /// Full path of the file that loading reads and saving overwrites; saving writes nothing
        /// while it is null or empty.
        /// </summary>
        private string nombreActividad;
        /// <summary>
        /// Header line last written by NuevaActividad or built by GuardarPropiedades_Click.
        /// </summary>
        private string Propiedades;

        /// <summary>
        /// Header values as parsed by the last load; the int fields hold combo box indexes and the
        /// string fields hold raw text.
        /// </summary>
        private string nombreAct;
        private int herramientaAct;
        private int precisionPosicion;
        private int precisionOrientacion;
        private int exactitudAct;
        private int forma;
        private string ComentariosAct;
        private string fechaAct;
        private string duracionAct;
        /// <summary>
        /// Holds the file's lines after the header at their own line index, so slot 0 is never
        /// used. Loading doubles the array when a file is longer than it.
        /// </summary>
        private string[] SRActividad = new string[2000];
        /// <summary>
        /// Number of lines the last load read, header included, so the buffered lines sit at slots
        /// 1 to contarSR - 1. Saving writes only that range, so slots left over from a longer,
        /// earlier file are ignored.
        /// </summary>
        private int contarSR = 0;

        /// <summary>
        /// x, y and z components parsed from the header, in the same order as their three text
        /// boxes.
        /// </summary>
        float[] desplazamientoHerr = new float[3];
        float[] escalaEfector = new float[3];
        float[] posCamara = new float[3];
        float[] oriCamara = new float[3];
        
        public MainWindow()
        {
            InitializeComponent();
        }

        private void SeleccionarActividad_Click(object sender, RoutedEventArgs e)
        {
            System.IO.Stream myStream = null;
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            openFileDialog1.Filter = "txt files (*.txt)|*.txt";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;
            System.Windows.Forms.DialogResult result = openFileDialog1.ShowDialog();


            // Only OK goes on; cancelling leaves the current file and controls as they were.
            if (result.ToString() == "OK")
            {
                try
                {
                    if ((myStream = openFileDialog1.OpenFile()) != null)
                    {
                        // The stream only confirms that the file opens; cargarPropiedades reads
                        // the file again by path, and this block closes the stream afterwards.
                        using (myStream)
                        {
                            // The path is stored before loading, so the catch below must clear it
                            // if cargarPropiedades throws.
                            nombreActividad = openFileDialog1.FileName;
                            NombreAc.Text = nombreActividad;

                            cargarPropiedades(nombreActividad);
                            

                        }
                    }
                }
                catch (Exception ex)
                {
                    // The half-loaded file is no longer a target, so saving cannot drop its lines.
                    nombreActividad = null;
                    System.Windows.Forms.MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }
            }
        }

        void cargarPropiedades(string ruta)
        {
            // The second argument lets the reader detect the encoding from a byte order mark.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(ruta, true))
            {
                String linea;
                string[] datos;
                char[] delimitador;

                linea = sr.ReadLine();

               
                // Reset on each load: while it is 0 the loop treats the line as the header, and
                // afterwards it gives saving the line count.
                contarSR = 0;

                while (linea != null)
                {
                    if (contarSR==0)
                    {
                        
                        delimitador = new char[] { ';' };
                        // The header needs at least 21 fields. Fewer throws
                        // IndexOutOfRangeException, and a non-numeric value throws
                        // FormatException. Because all parsing happens before any control is set,
                        // either error leaves the window unchanged. Under es-ES, for example,
                        // "1,5" parses as 1.5.
                        datos = linea.Split(delimitador);
                        nombreAct = datos[0];
                        herramientaAct = Convert.ToInt32(datos[1]);

                            desplazamientoHerr[0]=float.Parse(datos[2], new CultureInfo("es-ES"));
                            desplazamientoHerr[1]=float.Parse(datos[3], new CultureInfo("es-ES"));
                            desplazamientoHerr[2]=float.Parse(datos[4], new CultureInfo("es-ES"));
                            exactitudAct = Convert.ToInt32(datos[5]);
                            forma = Convert.ToInt32(datos[6]);
                            escalaEfector[0] = float.Parse(datos[7], new CultureInfo("es-ES"));
                            escalaEfector[1] = float.Parse(datos[8], new CultureInfo("es-ES"));
                            escalaEfector[2] = float.Parse(datos[9], new CultureInfo("es-ES"));
                            ComentariosAct = datos[10];
                            fechaAct = datos[11];
                            duracionAct = datos[12];
                            posCamara[0] = float.Parse(datos[13], new CultureInfo("es-ES"));
                            posCamara[1] = float.Parse(datos[14], new CultureInfo("es-ES"));
                            posCamara[2] = float.Parse(datos[15], new CultureInfo("es-ES"));
                            oriCamara[0] = float.Parse(datos[16], new CultureInfo("es-ES"));
                            oriCamara[1] = float.Parse(datos[17], new CultureInfo("es-ES"));
                            oriCamara[2] = float.Parse(datos[18], new CultureInfo("es-ES"));
                            precisionPosicion = Convert.ToInt32(datos[19]);
                            precisionOrientacion = Convert.ToInt32(datos[20]);



                            NombreActividad.Text = nombreAct;

                            // A value outside 0 to 3 matches no case, so the combo box keeps its
                            // previous selection; a -1 saved from an empty selection therefore
                            // reloads as whatever was selected before.
                            switch (herramientaAct)
                            {
                                case 0: nombreHerramienta.SelectedIndex = 0; break;
                                case 1: nombreHerramienta.SelectedIndex = 1; break;
                                case 2: nombreHerramienta.SelectedIndex = 2; break;
                                case 3: nombreHerramienta.SelectedIndex = 3; break;
                            }

                            switch (precisionPosicion)
                            {
                                case 0: SeleccionPrecisionPosicion.SelectedIndex = 0; break;
                                case 1: SeleccionPrecisionPosicion.SelectedIndex = 1; break;
                                case 2: SeleccionPrecisionPosicion.SelectedIndex = 2; break;
                                case 3: SeleccionPrecisionPosicion.SelectedIndex = 3; break;
                            }
                            switch (precisionOrientacion)
                            {
                                case 0: SeleccionPrecisionOrientacion.SelectedIndex = 0; break;
                                case 1: SeleccionPrecisionOrientacion.SelectedIndex = 1; break;
                                case 2: SeleccionPrecisionOrientacion.SelectedIndex = 2; break;
                                case 3: SeleccionPrecisionOrientacion.SelectedIndex = 3; break;
                            }
                            // The text boxes show the values in the file's es-ES format, since
                            // saving writes that text back unchanged.
                            despHerrx.Text = desplazamientoHerr[0].ToString(new CultureInfo("es-ES"));
                            despHerry.Text = desplazamientoHerr[1].ToString(new CultureInfo("es-ES"));
                            despHerrz.Text = desplazamientoHerr[2].ToString(new CultureInfo("es-ES"));

                            switch (exactitudAct)
                            {
                                case 0: SeleccionExactitud.SelectedIndex = 0; break;
                                case 1: SeleccionExactitud.SelectedIndex = 1; break;
                                case 2: SeleccionExactitud.SelectedIndex = 2; break;
                                case 3: SeleccionExactitud.SelectedIndex = 3; break;
                            }
                            // forma has cases only for 0 to 2, so 3 or more also leaves the
                            // selection as it was.
                            switch (forma)
                            {
                                case 0: SeleccionForma.SelectedIndex = 0; break;
                                case 1: SeleccionForma.SelectedIndex = 1; break;
                                case 2: SeleccionForma.SelectedIndex = 2; break;
                            }
                            EscalaEfecx.Text = escalaEfector[0].ToString(new CultureInfo("es-ES"));
                            EscalaEfecy.Text = escalaEfector[1].ToString(new CultureInfo("es-ES"));
                            EscalaEfecz.Text = escalaEfector[2].ToString(new CultureInfo("es-ES"));
                            Comentarios.Text = ComentariosAct;
                            fechaCreacion.Text = fechaAct;
                            Duracion.Text = duracionAct;
                            PosicionCamarax.Text = posCamara[0].ToString(new CultureInfo("es-ES"));
                            PosicionCamaray.Text = posCamara[1].ToString(new CultureInfo("es-ES"));
                            PosicionCamaraz.Text = posCamara[2].ToString(new CultureInfo("es-ES"));
                            OrientacionCamarax.Text = oriCamara[0].ToString(new CultureInfo("es-ES"));
                            OrientacionCamaray.Text = oriCamara[1].ToString(new CultureInfo("es-ES"));
                            OrientacionCamaraz.Text = oriCamara[2].ToString(new CultureInfo("es-ES"));

                    }
                    else
                    {
                        // contarSR equals the line's index, so a full array is doubled just before
                        // the write that would overflow it; with 2000 slots, the line at index
                        // 2000 grows the array to 4000.
                        if (contarSR == SRActividad.Length)
                            Array.Resize(ref SRActividad, SRActividad.Length * 2);
                        SRActividad[contarSR] = linea;
                    }
                    contarSR++;
                    linea = sr.ReadLine();
                }

            }
        }

        private void SeleccionarRuta_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Folder the dialog starts in; the user can pick any other.
            dialog.SelectedPath = "c:\\Proyecto\\Archivos\\Operaciones";
            dialog.ShowNewFolderButton = true;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            
            if (result.ToString() == "OK")
            {
                
                rutaActividad = dialog.SelectedPath;
                NombreRutaAct.Text = rutaActividad;
                // The template is written and then loaded by the same method as an opened file, so
                // the controls show its defaults and contarSR becomes 1, which means a save writes
                // only a header. Exceptions from either call are not caught here.
                NuevaActividad(rutaActividad);
                cargarPropiedades(nombreActividad);
            }

        }

        void NuevaActividad(string rutaAct)
        {
            // Writing with append set to false replaces any ActividadSR.txt already in the folder,
            // together with every line after its header.
            nombreActividad = rutaAct + "/ActividadSR.txt";
            // Template header in the loader's field order, with decimals written with commas as
            // es-ES parsing expects; the trailing ';' yields an empty 22nd field that the loader
            // never reads.
            Propiedades = "Nombre;0;0;0;0;0;0;0;0;0;comentarios;0;0;-0,06352839;0,6350171;-1,875679;13;0;0;0;0;";
            using (StreamWriter outputFile = new StreamWriter(nombreActividad, false))
            {
                outputFile.WriteLine(Propiedades);
            }
        }

        /// <summary>
        /// Numeric boxes are written exactly as typed, so the next load succeeds only if their text
        /// parses under es-ES, the same form in which loading displayed them.
        /// </summary>
        private void GuardarPropiedades_Click(object sender, RoutedEventArgs e)
        {
            // A ';' typed into the name, comments, date or duration box becomes ',', so it cannot
            // shift the later fields on the next load. A combo box with no selection writes "-1".
            Propiedades = NombreActividad.Text.Replace(";", ",") + ";" + nombreHerramienta.SelectedIndex.ToString() + ";" + despHerrx.Text + ";" + despHerry.Text + ";" + despHerrz.Text + ";" + SeleccionExactitud.SelectedIndex.ToString() + ";" +
                SeleccionForma.SelectedIndex.ToString() + ";" + EscalaEfecx.Text + ";" + EscalaEfecy.Text + ";" + EscalaEfecz.Text + ";" + Comentarios.Text.Replace(";", ",") + ";" + fechaCreacion.Text.Replace(";", ",") + ";" + Duracion.Text.Replace(";", ",") + ";" +
                PosicionCamarax.Text + ";" + PosicionCamaray.Text + ";" + PosicionCamaraz.Text + ";" + OrientacionCamarax.Text + ";" + OrientacionCamaray.Text + ";" + OrientacionCamaraz.Text + ";"
                + SeleccionPrecisionPosicion.SelectedIndex.ToString() + ";"+SeleccionPrecisionOrientacion.SelectedIndex.ToString()+";";

            // Checked after the line is built, so with no loaded file the button does nothing on
            // disk.
            if (string.IsNullOrEmpty(nombreActividad))
                return;

            // The file is overwritten, not appended to: first the header, then the buffered lines
            // in their original order.
            using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(nombreActividad))
            {
                outputFile.WriteLine(Propiedades);
                // Starts at 1 because slot 0 never holds a line, and null slots are skipped.
                for(int i=1; i<=contarSR-1;i++)
                    if (SRActividad[i] != null)
                    {
                        outputFile.WriteLine(SRActividad[i]);
                    }
            }
        }

    }

}
