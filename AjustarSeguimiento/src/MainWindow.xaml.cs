/*
 * Tracks coloured markers with a Kinect and turns their image positions into 3D points. Each
 * colour frame is shrunk from 1280x960 to 640x480 into ImageFrame, and each depth frame rebuilds
 * mappedColorLocations, a table that gives a depth point for every 640x480 colour pixel. WinForms
 * timers threshold the current frame in HSV using a ValMar row, find the blobs, and map each
 * blob's centre through that table into skeleton space. In calibration mode one timer works on
 * ImageFrame with the shared xROI..hROI window. In tracking mode, started by IniciarSeguimiento,
 * three timers each work on a cloned frame with their own Rectangulo, and a fourth timer sends the
 * stored points over TCP. Buttons and sliders edit the thresholds and the window sizes, and some
 * of them save or load those values as semicolon-separated text files.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Kinect;
using System.IO;
using Emgu.CV;
using Emgu.CV.Util;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System.Net.Sockets;

namespace AjustarSeguimiento
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //VARIABLES GLOBALES
        #region VARIABLES
        private const int NUM_MARCADORES = 4;
        /// <summary>
        /// Column count of a ValMar row: hue low, hue high, saturation low and saturation high, in
        /// the order cvAndHsvImage takes them. NUM_MARCADORES is the row count: row 0 is used while
        /// MaAct is 0, and rows 1 to 3 belong to the three tracked markers.
        /// </summary>
        private const int NUM_PARAM = 4;
        /// <summary>
        /// envio_Tick allocates this many bytes first; the array actually written is the one
        /// Encoding.ASCII.GetBytes returns, whose length follows the message.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 150;

        //KINECT

        private KinectSensor sensor;
        /// <summary>
        /// Sized at load from the depth stream's frame length, refilled on each depth frame, and
        /// passed to the coordinate mapper.
        /// </summary>
        private DepthImagePixel[] depthPixels;
        private byte[] colorPixels;
        /// <summary>
        /// Written by every detection method in turn, so it holds whichever marker was mapped last.
        /// </summary>
        private SkeletonPoint PuntoEnSkeleto;
        //OPENCV

        System.Windows.Forms.Timer marcador = new System.Windows.Forms.Timer();
        /// <summary>
        /// marcador1 to marcador3 each track one marker in tracking mode; their Interval is never
        /// set, so they run at the WinForms default of 100 ms.
        /// </summary>
        System.Windows.Forms.Timer marcador1 = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer marcador2 = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer marcador3 = new System.Windows.Forms.Timer();
        /// <summary>
        /// Started only after ConectarCliente has connected; it then sends the stored positions
        /// every 30 ms.
        /// </summary>
        System.Windows.Forms.Timer envio = new System.Windows.Forms.Timer();

        /// <summary>
        /// Indexed row-major as y * 640 + x in 640x480 frame coordinates, so a blob centre found in
        /// ImageFrame can be looked up directly.
        /// </summary>
        DepthImagePoint[] mappedColorLocations = new DepthImagePoint[640 * 480]; // creamos un array con el mismo numero de elementos que el frame
        /// <summary>
        /// One entry per pixel of the 1280x960 colour frame, as the mapping needs.
        /// </summary>
        DepthImagePoint[] mapeoColor1280 = new DepthImagePoint[1280 * 960];
        /// <summary>
        /// Overwritten by each colour frame. Its ROI is the crop that the calibration timer
        /// thresholds, so the detection only sees what the colour handler last cropped.
        /// </summary>
        Image<Bgr, byte> ImageFrame = new Image<Bgr, byte>(640, 480);
        /// <summary>
        /// In tracking mode ImageFrame1 to ImageFrame3 are replaced by fresh clones on every colour
        /// frame, each cropped to its Rectangulo, and read by the matching timer.
        /// </summary>
        Image<Bgr, byte> ImageFrame1 = new Image<Bgr, byte>(640, 480);
        Image<Bgr, byte> ImageFrame2 = new Image<Bgr, byte>(640, 480);
        Image<Bgr, byte> ImageFrame3 = new Image<Bgr, byte>(640, 480);
        /// <summary>
        /// Search windows in 640x480 coordinates, starting as 80x60 boxes side by side at y 200.
        /// RecDetection1 to RecDetection3 move and resize them, and the change takes effect when
        /// the next colour frame is cropped.
        /// </summary>
        System.Drawing.Rectangle Rectangulo1 = new System.Drawing.Rectangle(100, 200, 80, 60);
        System.Drawing.Rectangle Rectangulo2 = new System.Drawing.Rectangle(200, 200, 80, 60);
        System.Drawing.Rectangle Rectangulo3 = new System.Drawing.Rectangle(300, 200, 80, 60);
        /// <summary>
        /// Set by IniciarGrabacion_Click; RecDetection appends one line per mapped blob to it while
        /// grabar is true.
        /// </summary>
        private string rutaTrayectoria;
        /// <summary>
        /// False is calibration mode, with one marker on ImageFrame and the xROI window; true is
        /// tracking mode, with three markers on cloned frames and their Rectangulo windows.
        /// </summary>
        private bool seguimiento = false;
        /// <summary>
        /// The calibration window starts as the whole 640x480 frame. RecDetection recentres it on
        /// each blob, shrinks it while blobs are found, and grows it when none are.
        /// </summary>
        private int xROI = 0;
        private int yROI = 0;
        private int wROI = 640;
        private int hROI = 480;
        /// <summary>
        /// Shrinking stops once the width is no longer above minwROI. The height is only changed in
        /// step with the width, so with the defaults it ends at minhROI: 640 to 100 takes 27 steps
        /// of 20, and 480 - 27*15 = 75.
        /// </summary>
        private int minwROI = 100;
        private int minhROI = 75;
        /// <summary>
        /// Growth per tick when nothing is found. Half of it is taken from x or y, so the window
        /// widens around its centre: with 20, x moves 10 left and the width grows by 20.
        /// </summary>
        private int bwROI = 20;
        private int bhROI = 15;
        /// <summary>
        /// Shrink applied per found blob, subtracted from the width and height.
        /// </summary>
        private int fwROI = 20;
        private int fhROI = 15;
        private System.Windows.Media.Color ColorMarcadorActivado = System.Windows.Media.Color.FromRgb(0, 255, 0);
        private System.Windows.Media.Color ColorMarcadorDesactivado = System.Windows.Media.Color.FromRgb(255, 0, 0);
        /// <summary>
        /// Guards ValMar and escribirValMar between the slider handlers, marker selection, loading,
        /// and marcador_Tick's copy of the selected row.
        /// </summary>
        private object MarcLock = new object();
        /// <summary>
        /// Selected ValMar row, 0 to 3; New and Load put it back to 0.
        /// </summary>
        private int MaAct = 0;
        private int[,] ValMar = new int[NUM_MARCADORES, NUM_PARAM];
        /// <summary>
        /// Cleared while a marker's stored values are pushed into the sliders, so the slider
        /// handlers do not write back into ValMar mid-load.
        /// </summary>
        private bool escribirValMar = true;
        /// <summary>
        /// Display targets for the calibration images: 0 is ImagenPrincipal, 1 is ImagenSecundaria1
        /// and 2 is ImagenSecundaria2. The swap buttons exchange these values.
        /// </summary>
        private int imagenColor = 0; //la que esta en posición normal y reconoce colores
        private int imagenBinaria = 1; //binarias
        private int imagenErosionada = 2; //erosionadas
        /// <summary>
        /// Display targets for the three tracked crops, with the same 0/1/2 meaning as imagenColor.
        /// </summary>
        private int imagenColor1 = 0;
        private int imagenColor2 = 1;
        private int imagenColor3 = 2;
        /// <summary>
        /// Offset in pixels added to a blob centre before the depth table is indexed. The defaults
        /// shift the lookup 3 rows down.
        /// </summary>
        private int despX = 0;
        private int despY = 3;

        //SERVIDOR
        private NetworkStream stream;
        /// <summary>
        /// Replaced on each connect click; the window closes it when it closes.
        /// </summary>
        private TcpClient cliente;

        //GRABADOR
        private bool grabar = false;
        //GRABAR POSICION

        private bool cerrar = false;

        /// <summary>
        /// Decide whether guardarConfiguracion writes the current thresholds and options, or fixed
        /// default strings.
        /// </summary>
        private bool permisoColor = true;
        private bool permisoOpcion = false;

        #endregion
        /// <summary>
        /// Only wires the handlers. marcador is started when the sensor is found on load, the
        /// tracking timers are started by IniciarSeguimiento, and envio is started after a
        /// connection is made.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            marcador.Tick += new EventHandler(marcador_Tick);
            marcador.Interval = 34; // igual que el de kinect 1 / 0,034 = 30

            marcador1.Tick += new EventHandler(marcador1_Tick);
            marcador2.Tick += new EventHandler(marcador2_Tick);
            marcador3.Tick += new EventHandler(marcador3_Tick);
            envio.Tick += new EventHandler(envio_Tick);
            // Slightly faster than the detection timer, so each send usually carries the latest
            // stored points.
            envio.Interval = 30;
            
            // Sensor start-up waits for Loaded, and teardown happens on Closed.
            this.Loaded += AjustarSeguimiento_Loaded;
            this.Closed += AjustarSeguimiento_Closed;
        }

        /// <summary>
        /// Starts the first connected sensor with colour at 1280x960 and depth at 640x480 in near
        /// range, then starts the calibration timer.
        /// </summary>
        void AjustarSeguimiento_Loaded(object sender, RoutedEventArgs e)
        {
            // Look through all sensors and start the first connected one.
            // This requires that a Kinect is connected at the time of app startup.
            // To make your app robust against plug/unplug, 
            // it is recommended to use KinectSensorChooser provided in Microsoft.Kinect.Toolkit
            foreach (var potentialSensor in KinectSensor.KinectSensors)
            {
                if (potentialSensor.Status == KinectStatus.Connected)
                {
                    this.sensor = potentialSensor;
                    break;
                }
            }

            // With no connected sensor no stream is enabled and marcador is never started, so no
            // detection runs.
            if (null != this.sensor)
            {
                // Turn on the color stream to receive color frames
                this.sensor.ColorStream.Enable(ColorImageFormat.RgbResolution1280x960Fps12);
                // Turn on the depth stream to receive depth frames
                this.sensor.DepthStream.Enable(DepthImageFormat.Resolution640x480Fps30);

                //CAMBIAr RANGO A CERCANO
                this.sensor.DepthStream.Range = DepthRange.Near;

                // Allocate space to put the pixels we'll receive
                this.depthPixels = new DepthImagePixel[this.sensor.DepthStream.FramePixelDataLength];
                // Allocated once here, sized from the colour stream.
                this.colorPixels = new byte[this.sensor.ColorStream.FramePixelDataLength];

                // Add an event handler to be called whenever there is new color frame data
                this.sensor.ColorFrameReady += this.sensor_ColorFrameReady;
                // Add an event handler to be called whenever there is new depth frame data
                this.sensor.DepthFrameReady += this.sensor_DepthFrameReady;

                // Start the sensor!
                try
                {
                    this.sensor.Start();
                }
                catch (InvalidOperationException)
                {
                    // The sensor field is cleared if Start throws, but marcador is still started
                    // below.
                    this.sensor = null;
                }
                // marcador starts here whether or not Start succeeded.
                marcador.Enabled = true;
                marcador.Start();

            }
        }
        /// <summary>
        /// Stops and disposes all five timers before closing the TCP client and stopping the
        /// sensor, so no tick runs against a closed stream or sensor.
        /// </summary>
        void AjustarSeguimiento_Closed(object sender, EventArgs e)
        {
            marcador.Stop();
            marcador.Dispose();
            marcador1.Stop();
            marcador1.Dispose();
            marcador2.Stop();
            marcador2.Dispose();
            marcador3.Stop();
            marcador3.Dispose();
            envio.Stop();
            envio.Dispose();
            if (cliente != null)
                cliente.Close();

            if (null != this.sensor)
            {
                this.sensor.Stop();
            }
        }
        /// <summary>
        /// Converts each colour frame to an Emgu image, shrinks it into ImageFrame, then crops and
        /// displays it according to the mode.
        /// </summary>
        void sensor_ColorFrameReady(object sender, ColorImageFrameReadyEventArgs e)
        {
            using (ColorImageFrame colorFrame = e.OpenColorImageFrame())
            {
                if (colorFrame != null)
                {
                    // The Kinect bytes go into a 32-bit bitmap, and that bitmap is then wrapped as
                    // a BGR Emgu image.
                    System.Drawing.Bitmap imagenbitmap = ColorImageFrameToBitmap(colorFrame);

                    Image<Bgr, byte> img = new Image<Bgr, byte>(imagenbitmap);

                    // Convertir de 1280x960 a 640x480. The ROI left from the last frame is dropped
                    // first, so the whole frame is resized into the whole image.
                    ImageFrame.ROI = System.Drawing.Rectangle.Empty;
                    CvInvoke.cvResize(img, ImageFrame, Emgu.CV.CvEnum.INTER.CV_INTER_LINEAR);

                            // Each marker gets its own clone, so setting one clone's ROI leaves
                            // the other clones and ImageFrame untouched. The timers read these
                            // fields between colour frames.
                            if (seguimiento)
                            {
                                ImageFrame1 = ImageFrame.Clone();
                                ImageFrame2 = ImageFrame.Clone();
                                ImageFrame3 = ImageFrame.Clone();

                                ImageFrame1.ROI = Rectangulo1;
                                // With the defaults 0, 1 and 2 each crop has its own display. If
                                // two targets are equal, the assignment made later in this method
                                // is the one left showing.
                                switch (imagenColor1){
                                    case 0:
                                        ImagenPrincipal.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame1);
                                        break;
                                    case 1:
                                        ImagenSecundaria1.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame1);
                                        break;
                                    case 2:
                                        ImagenSecundaria2.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame1);
                                        break;
                                }


                                ImageFrame2.ROI = Rectangulo2;
                                switch (imagenColor2)
                                {
                                    case 0:
                                        ImagenPrincipal.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame2);
                                        break;
                                    case 1:
                                        ImagenSecundaria1.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame2);
                                        break;
                                    case 2:
                                        ImagenSecundaria2.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame2);
                                        break;
                                }


                                ImageFrame3.ROI = Rectangulo3;
                                switch (imagenColor3){
                                    case 0:
                                        ImagenPrincipal.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame3);
                                        break;
                                    case 1 :
                                        ImagenSecundaria1.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame3);
                                        break;
                                    case 2 :
                                        ImagenSecundaria2.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame3);
                                        break;
                                }

                            }

                            else
                            {
                                // Unless permisoROI is checked, the crop is the adaptive window.
                                // When it is checked, a fixed 140x105 box centred at (320, 242) is
                                // used.
                                if (permisoROI.IsChecked == false)
                                    ImageFrame.ROI = new System.Drawing.Rectangle(xROI, yROI, wROI, hROI); 
                                else
                                    ImageFrame.ROI = new System.Drawing.Rectangle(250, 190, 140, 105);
                                
                                // The crop itself is shown; the mask images are shown by
                                // cvAndHsvImage.
                                switch (imagenColor){
                                    case 0:
                                        ImagenPrincipal.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame);
                                        break;
                                    case 1 :
                                        ImagenSecundaria1.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame);
                                        break;
                                    case 2:
                                        ImagenSecundaria2.Source = BitmapSourceConvert.ToBitmapSource(ImageFrame);
                                        break;
                                }
                            }
                }
            }
        }
        /// <summary>
        /// Keeps mappedColorLocations in step with the newest depth frame for the detection methods
        /// to read.
        /// </summary>
        void sensor_DepthFrameReady(object sender, DepthImageFrameReadyEventArgs e)
        {
            using (DepthImageFrame depthFrame = e.OpenDepthImageFrame())
            {
                if (depthFrame != null)
                {
                    // Copy the pixel data from the image to a temporary array
                    depthFrame.CopyDepthImagePixelDataTo(this.depthPixels);

                    // This is rebuilt on every depth frame. The mapping therefore follows the
                    // latest depth data, not the latest colour frame. The 640x480 table takes every
                    // other row and column of the 1280x960 one.
                    sensor.CoordinateMapper.MapColorFrameToDepthFrame(sensor.ColorStream.Format, sensor.DepthStream.Format, this.depthPixels, this.mapeoColor1280);
                    // Sampling example: i = 641 is row 1, column 1, so it reads (1 * 2) * 1280 + 1
                    // * 2 = 2562, the 1280x960 entry at row 2, column 2.
                    for (int i = 0; i < 640 * 480; i++)
                        mappedColorLocations[i] = mapeoColor1280[(i / 640) * 2 * 1280 + (i % 640) * 2];
                }
            }
        }
        /// <summary>
        /// Copies the selected threshold row under the lock, so sliders moving at the same time
        /// cannot give a mix of old and new values. It then thresholds the current crop of
        /// ImageFrame and runs the adaptive search on it.
        /// </summary>
        void marcador_Tick(object sender, EventArgs e)
        {
            int[] valores = new int[NUM_PARAM];
            lock (MarcLock)
            {
                for (int i = 0; i < NUM_PARAM; i++)
                    valores[i] = ValMar[MaAct, i];
            }


            Image<Gray, Byte> temp = cvAndHsvImage(ImageFrame, valores[0], valores[1], valores[2], valores[3]);

            RecDetection(temp);

        }
        /// <summary>
        /// Reads ValMar row 1 directly, with no lock, and works on whatever ImageFrame1 the last
        /// colour frame left.
        /// </summary>
        void marcador1_Tick(object sender, EventArgs e)
        {
            Image<Gray, Byte> temp = cvAndHsvImage(ImageFrame1, ValMar[1, 0], ValMar[1, 1], ValMar[1, 2], ValMar[1, 3]);

            RecDetection1(temp);
        }
        /// <summary>
        /// The same as marcador1_Tick for marker 2: ValMar row 2, ImageFrame2 and RecDetection2.
        /// </summary>
        void marcador2_Tick(object sender, EventArgs e)
        {
            Image<Gray, Byte> temp = cvAndHsvImage(ImageFrame2, ValMar[2, 0], ValMar[2, 1], ValMar[2, 2], ValMar[2, 3]);


            RecDetection2(temp);
        }
        /// <summary>
        /// The same again for marker 3: ValMar row 3, ImageFrame3 and RecDetection3.
        /// </summary>
        void marcador3_Tick(object sender, EventArgs e)
        {
            Image<Gray, Byte> temp = cvAndHsvImage(ImageFrame3, ValMar[3, 0], ValMar[3, 1], ValMar[3, 2], ValMar[3, 3]);

            RecDetection3(temp);
        }

        /// <summary>
        /// Returns a mask that is 255 where hue lies in [L1, H1] and saturation lies in [L2, H2].
        /// The mask is opened by one erosion and one dilation, each with OpenCV's default 3x3
        /// kernel, which removes specks and keeps larger blobs.
        /// </summary>
        private Image<Gray, Byte> cvAndHsvImage(Image<Bgr, Byte> imgFrame, int L1, int H1, int L2, int H2)
        {
            //Convertir el frame del espacio Bgr a Hsv
            Image<Hsv, Byte> imgHSV = imgFrame.Convert<Hsv, Byte>();
            // The sizes come from imgHSV, so when the input has a ROI set the masks have the ROI's
            // size. Their pixel coordinates are therefore relative to the ROI corner.
            Image<Gray, Byte> mascara = new Image<Gray, Byte>(imgHSV.Width, imgHSV.Height);
            Image<Gray, Byte> erosionada = new Image<Gray, Byte>(imgHSV.Width, imgHSV.Height);
            Image<Gray, Byte> dilatada = new Image<Gray, Byte>(imgHSV.Width, imgHSV.Height);

            //Umbralizamos la imagen de hsv por hh y hl
            Image<Gray, Byte> inRange = inRangeImage(imgHSV, L1, H1, 0);
            Image<Gray, Byte> inRange2 = inRangeImage(imgHSV, L2, H2, 1);

            //Hacemos el and de los umbrales de tono y saturacion
            CvInvoke.cvAnd(inRange, inRange2, mascara, IntPtr.Zero);

            //Relleanamos los huecos
            CvInvoke.cvErode(mascara, erosionada, IntPtr.Zero, 1);
            CvInvoke.cvDilate(erosionada, dilatada, IntPtr.Zero, 1);

            // Only the calibration mode shows the masks. In tracking mode three timers would
            // otherwise keep overwriting the same displays.
            if (!seguimiento)
            {
                switch (imagenBinaria){
                    case 0:
                        ImagenPrincipal.Source = BitmapSourceConvert.ToBitmapSource(mascara);
                        break;
                    case 1:
                        ImagenSecundaria1.Source = BitmapSourceConvert.ToBitmapSource(mascara);
                        break;
                    case 2:
                        ImagenSecundaria2.Source = BitmapSourceConvert.ToBitmapSource(mascara);
                        break;
                }

                switch (imagenErosionada)
                {
                    case 0:
                        ImagenPrincipal.Source = BitmapSourceConvert.ToBitmapSource(dilatada);
                        break;
                    case 1:
                        ImagenSecundaria1.Source = BitmapSourceConvert.ToBitmapSource(dilatada);
                        break;
                    case 2:
                        ImagenSecundaria2.Source = BitmapSourceConvert.ToBitmapSource(dilatada);
                        break;
                }

            }
            // The opened mask is what the detection methods search for contours; the raw mask is
            // only displayed.
            return dilatada;

        }

        /// <summary>
        /// Builds two constant images holding Lo and Hi and lets cvInRange compare channel con of
        /// the HSV image against them, which gives 255 inside the range and 0 outside.
        /// </summary>
        private Image<Gray, Byte> inRangeImage(Image<Hsv, Byte> hsvImage, int Lo, int Hi, int con)
        {
            Image<Gray, Byte> img = new Image<Gray, Byte>(hsvImage.Width, hsvImage.Height);
            Image<Gray, Byte> imgmin = new Image<Gray, Byte>(hsvImage.Width, hsvImage.Height, new Gray(Lo));
            Image<Gray, Byte> imgmax = new Image<Gray, Byte>(hsvImage.Width, hsvImage.Height, new Gray(Hi));


            CvInvoke.cvInRange(hsvImage[con], imgmin, imgmax, img);
            return img;
        }

        /// <summary>
        /// Calibration search on one marker. Every external blob updates the coordinate readouts
        /// and recentres and shrinks the shared window; a tick with no contour widens the window
        /// instead.
        /// </summary>
        private void RecDetection(Image<Gray, Byte> img)
        {
            Image<Gray, Byte> img1 = new Image<Gray, Byte>(img.Width, img.Height);
            // The mask is copied because the legacy cvFindContours writes into the image it scans.
            CvInvoke.cvCopy(img, img1, IntPtr.Zero);

            // The contour sequences live in this storage until it is released at the end of the
            // method, so seqPoint must not be used after that.
            IntPtr storage = CvInvoke.cvCreateMemStorage(0);
            IntPtr contours = new IntPtr();

            // The mask covers only the ROI. The offset, the corner of the ROI that the mask was cut
            // from, moves the contour points back into full 640x480 frame coordinates, so recuadro
            // and the depth index are frame-based. xROI and yROI may have moved since that frame.
            CvInvoke.cvFindContours(img1, storage, ref contours, System.Runtime.InteropServices.Marshal.SizeOf(typeof(MCvContour)), RETR_TYPE.CV_RETR_EXTERNAL, CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, new System.Drawing.Point(ImageFrame.ROI.X, ImageFrame.ROI.Y));
                
            // Shows the window size that this search has been working with.
            numwroi.Text = wROI.ToString();
            numhroi.Text = hROI.ToString();

            

            Seq<System.Drawing.Point> seqPoint = new Seq<System.Drawing.Point>(contours, null);
            // With CV_RETR_EXTERNAL, the top-level contours are chained through HNext, so the loop
            // visits each outer blob once.
            while (seqPoint != null && seqPoint.Ptr.ToInt64() != 0)
            {
                // The bounding box comes from seqPoint, so each pass reads its own blob's box.
                System.Drawing.Rectangle recuadro = CvInvoke.cvBoundingRect(seqPoint.Ptr, 1);

                // The blob centre in frame pixels, using integer halves: a box at (300, 200) sized
                // 20x10 gives (310, 205).
                pixelX.Text = (recuadro.X + (recuadro.Width / 2)).ToString();
                pixelY.Text = (recuadro.Y + (recuadro.Height / 2)).ToString();

                /* Obtengo los puntos del marcador y hallo el punto central */

                //para calcular la x --> (x+despX) proporcional a ((y+despY)*ancho de la imagen kinect)
                int punto = ((recuadro.Y + despY + (recuadro.Height / 2)) * 640) + (recuadro.X + despX + (recuadro.Width / 2));



                // Indices at or past 640 * 480, such as a centre pushed below the last row by
                // despY, skip the lookup, the recording and the window update for that blob.
                if (punto < 640 * 480)
                {
                    // Turns the stored depth point for that colour pixel into skeleton-space
                    // metres. A point the sensor does not know leaves the text fields holding
                    // their previous values.
                    PuntoEnSkeleto = sensor.CoordinateMapper.MapDepthPointToSkeletonPoint(sensor.DepthStream.Format, mappedColorLocations[punto]);
                    if (KinectSensor.IsKnownPoint(PuntoEnSkeleto))
                    {
                        puntoX.Text = PuntoEnSkeleto.X.ToString();
                        puntoY.Text = PuntoEnSkeleto.Y.ToString();
                        puntoZ.Text = PuntoEnSkeleto.Z.ToString();
                    }
                    if (grabar)
                    {
                        // Each line holds the pixel centre followed by whatever the X/Y/Z text
                        // fields hold, so a blob with no known depth repeats the last known
                        // coordinates. The fields follow the header written by IniciarGrabacion.
                        string cadena = (recuadro.X+(recuadro.Width/2)).ToString() + ";" + (recuadro.Y+(recuadro.Height/2)).ToString() + ";" + puntoX.Text + ";" + puntoY.Text + ";" + puntoZ.Text;
                        using (StreamWriter archivoW = new StreamWriter(rutaTrayectoria,true))
                        {
                            archivoW.WriteLine(cadena);
                        }

                    }

                    // Centres the window on the blob, clamping the corner at 0. For example, a
                    // centre x of 310 with wROI 640 gives 310 - 320 = -10, so xROI becomes 0.
                    if (recuadro.X + (recuadro.Width / 2) - (wROI / 2) >= 0)
                        xROI = recuadro.X + (recuadro.Width / 2) - (wROI / 2);
                    else
                        xROI = 0;

                    if (recuadro.Y + (recuadro.Height / 2) - (hROI / 2) >= 0)
                        yROI = recuadro.Y + (recuadro.Height / 2) - (hROI / 2);
                    else
                        yROI = 0;

                    // Each found blob narrows the window by one focus step until the width reaches
                    // minwROI. The labels show whether the window is still shrinking or has
                    // reached its minimum.
                    if (wROI > minwROI)
                    {
                        wROI -= fwROI;
                        hROI -= fhROI;
                        ancho.Text = "incor";
                    }
                    else
                    {
                        ancho.Text = "Corr";
                    }
                }

                seqPoint = seqPoint.HNext;
            }
            // This branch runs when seqPoint ends wrapping a null pointer, which is the case when
            // cvFindContours found no contour at all. The window then widens by one search step
            // around its current centre.
            if (seqPoint != null && seqPoint.Ptr.ToInt64() == 0)
            {
                if (wROI < 640)
                {
                    if (xROI - bwROI / 2 >= 0)
                        xROI -= bwROI / 2;
                    else
                        xROI = 0;
                    wROI += bwROI;
                }
                if (hROI < 480)
                {
                    if (yROI - bhROI / 2 >= 0)
                        yROI -= bhROI / 2;
                    else
                        yROI = 0;
                    hROI += bhROI;
                }
            }
            // Frees every contour found in this call.
            CvInvoke.cvReleaseMemStorage(ref storage);
        }

        /// <summary>
        /// Tracking search for marker 1 on Rectangulo1. It stores known points in slot 2 through
        /// guardarposicion, shows them, and paints correcto1: green once the window has shrunk to
        /// its minimum while seeing a blob, red on a tick that found nothing.
        /// </summary>
        private void RecDetection1(Image<Gray, Byte> img)
        {
            Image<Gray, Byte> img1 = new Image<Gray, Byte>(img.Width, img.Height);
            CvInvoke.cvCopy(img, img1, IntPtr.Zero);

            IntPtr storage = CvInvoke.cvCreateMemStorage(0);
            IntPtr contours = new IntPtr();


            // The offset is the corner of ImageFrame1's ROI, because the mask was built from
            // ImageFrame1 cropped to it. Rectangulo1 may have moved since that frame.
            CvInvoke.cvFindContours(img1, storage, ref contours, System.Runtime.InteropServices.Marshal.SizeOf(typeof(MCvContour)), RETR_TYPE.CV_RETR_EXTERNAL, CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, new System.Drawing.Point(ImageFrame1.ROI.X, ImageFrame1.ROI.Y));




            // In tracking mode these labels show Rectangulo1's size, not the calibration window's.
            numwroi.Text = Rectangulo1.Width.ToString();
            numhroi.Text = Rectangulo1.Height.ToString();


            Seq<System.Drawing.Point> seqPoint = new Seq<System.Drawing.Point>(contours, null);
            while (seqPoint != null && seqPoint.Ptr.ToInt64() != 0)
            {
                System.Drawing.Rectangle recuadro = CvInvoke.cvBoundingRect(seqPoint.Ptr, 1);

                // The same index formula as in RecDetection, so despX and despY shift every
                // marker's lookup alike.
                int punto = ((recuadro.Y + despY + (recuadro.Height / 2)) * 640) + (recuadro.X + despX + (recuadro.Width / 2));
                if (punto < 640 * 480)
                {
                    PuntoEnSkeleto =
                       sensor.CoordinateMapper.MapDepthPointToSkeletonPoint(sensor.DepthStream.Format, mappedColorLocations[punto]);
                    if (KinectSensor.IsKnownPoint(PuntoEnSkeleto))
                    {

                        // Stored only when the point is known, so envio_Tick keeps sending the
                        // last good position while depth is missing.
                        guardarposicion(2, PuntoEnSkeleto);
                        m1x.Text = PuntoEnSkeleto.X.ToString();
                        m1y.Text = PuntoEnSkeleto.Y.ToString();
                        m1z.Text = PuntoEnSkeleto.Z.ToString();


                    }

                    // Recentres Rectangulo1 on the blob with the corner clamped at 0; the next
                    // colour frame crops ImageFrame1 to the new box.
                    if (recuadro.X + (recuadro.Width / 2) - (Rectangulo1.Width / 2) >= 0)
                        Rectangulo1.X = recuadro.X + (recuadro.Width / 2) - (Rectangulo1.Width / 2);
                    else
                        Rectangulo1.X = 0;

                    if (recuadro.Y + (recuadro.Height / 2) - (Rectangulo1.Height / 2) >= 0)
                        Rectangulo1.Y = recuadro.Y + (recuadro.Height / 2) - (Rectangulo1.Height / 2);
                    else
                        Rectangulo1.Y = 0;

                    // Shrinks by the shared focus step down to the shared minwROI, so
                    // CambiarValores affects all three windows.
                    if (Rectangulo1.Width > minwROI)
                    {
                        Rectangulo1.Width = Rectangulo1.Width - fwROI;
                        Rectangulo1.Height = Rectangulo1.Height - fhROI;
                    }
                    else
                    {
                        // Green means a blob was seen while the window was already at its minimum
                        // size.
                        correcto1.Fill = new SolidColorBrush(ColorMarcadorActivado);
                    }

                }
                seqPoint = seqPoint.HNext;

            }
            // With no contour the indicator turns red and the box widens by the shared search
            // step, half of it to the left and half upward.
            if (seqPoint != null && seqPoint.Ptr.ToInt64() == 0)
            {
                correcto1.Fill = new SolidColorBrush(ColorMarcadorDesactivado);
                if (Rectangulo1.Width < 640)
                {
                    if (Rectangulo1.X - bwROI / 2 >= 0)
                        Rectangulo1.X = Rectangulo1.X - (bwROI / 2);
                    else
                        Rectangulo1.X = 0;
                    Rectangulo1.Width = Rectangulo1.Width + bwROI;
                }
                if (Rectangulo1.Height < 480)
                {
                    if (Rectangulo1.Y - bhROI / 2 >= 0)
                        Rectangulo1.Y = Rectangulo1.Y - (bhROI / 2);
                    else
                        Rectangulo1.Y = 0;
                    Rectangulo1.Height = Rectangulo1.Height + bhROI;
                }
            }
            CvInvoke.cvReleaseMemStorage(ref storage);

        }
        /// <summary>
        /// Tracking of marker 2 with Rectangulo2. It stores the point in slot 3 of AlmacenaPuntos
        /// and uses the correcto2 indicator.
        /// </summary>
        private void RecDetection2(Image<Gray, Byte> img)
        {
            Image<Gray, Byte> img1 = new Image<Gray, Byte>(img.Width, img.Height);
            CvInvoke.cvCopy(img, img1, IntPtr.Zero);

            IntPtr storage = CvInvoke.cvCreateMemStorage(0);
            IntPtr contours = new IntPtr();


            // The offset is ImageFrame2's ROI corner, so the contours come back in frame
            // coordinates and Rectangulo2 can be moved directly.
            CvInvoke.cvFindContours(img1, storage, ref contours, System.Runtime.InteropServices.Marshal.SizeOf(typeof(MCvContour)), RETR_TYPE.CV_RETR_EXTERNAL, CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, new System.Drawing.Point(ImageFrame2.ROI.X, ImageFrame2.ROI.Y));



            Seq<System.Drawing.Point> seqPoint = new Seq<System.Drawing.Point>(contours, null);
            while (seqPoint != null && seqPoint.Ptr.ToInt64() != 0)
            {
                System.Drawing.Rectangle recuadro = CvInvoke.cvBoundingRect(seqPoint.Ptr, 1);

                // The same centre-to-index formula as for the other markers.
                int punto = ((recuadro.Y + despY + (recuadro.Height / 2)) * 640) + (recuadro.X + despX + (recuadro.Width / 2));
                if (punto < 640 * 480)
                {
                    PuntoEnSkeleto =
                       sensor.CoordinateMapper.MapDepthPointToSkeletonPoint(sensor.DepthStream.Format, mappedColorLocations[punto]);
                    if (KinectSensor.IsKnownPoint(PuntoEnSkeleto))
                    {

                        // Slot 3 holds marker 2's last known position for sending.
                        guardarposicion(3, PuntoEnSkeleto);
                        m2x.Text = PuntoEnSkeleto.X.ToString();
                        m2y.Text = PuntoEnSkeleto.Y.ToString();
                        m2z.Text = PuntoEnSkeleto.Z.ToString();


                    }

                    // Recentring, shrinking and growing follow the same steps as RecDetection1,
                    // applied to Rectangulo2 and correcto2.
                    if (recuadro.X + (recuadro.Width / 2) - (Rectangulo2.Width / 2) >= 0)
                        Rectangulo2.X = recuadro.X + (recuadro.Width / 2) - (Rectangulo2.Width / 2);
                    else
                        Rectangulo2.X = 0;

                    if (recuadro.Y + (recuadro.Height / 2) - (Rectangulo2.Height / 2) >= 0)
                        Rectangulo2.Y = recuadro.Y + (recuadro.Height / 2) - (Rectangulo2.Height / 2);
                    else
                        Rectangulo2.Y = 0;

                    if (Rectangulo2.Width > minwROI)
                    {
                        Rectangulo2.Width = Rectangulo2.Width - fwROI;
                        Rectangulo2.Height = Rectangulo2.Height - fhROI;
                    }
                    else
                    {
                        correcto2.Fill = new SolidColorBrush(ColorMarcadorActivado);

                    }
                }
                seqPoint = seqPoint.HNext;

            }
            if (seqPoint != null && seqPoint.Ptr.ToInt64() == 0)
            {
                correcto2.Fill = new SolidColorBrush(ColorMarcadorDesactivado);
                if (Rectangulo2.Width < 640)
                {
                    if (Rectangulo2.X - bwROI / 2 >= 0)
                        Rectangulo2.X = Rectangulo2.X - (bwROI / 2);
                    else
                        Rectangulo2.X = 0;
                    Rectangulo2.Width = Rectangulo2.Width + bwROI;
                }
                if (Rectangulo2.Height < 480)
                {
                    if (Rectangulo2.Y - bhROI / 2 >= 0)
                        Rectangulo2.Y = Rectangulo2.Y - (bhROI / 2);
                    else
                        Rectangulo2.Y = 0;
                    Rectangulo2.Height = Rectangulo2.Height + bhROI;
                }
            }
            CvInvoke.cvReleaseMemStorage(ref storage);

        }
        /// <summary>
        /// Tracking search for marker 3: Rectangulo3, ImageFrame3's ROI offset, slot 4 in
        /// AlmacenaPuntos, the m3 text fields and the correcto3 indicator. Otherwise the steps
        /// match RecDetection1.
        /// </summary>
        private void RecDetection3(Image<Gray, Byte> img)
        {
            Image<Gray, Byte> img1 = new Image<Gray, Byte>(img.Width, img.Height);
            CvInvoke.cvCopy(img, img1, IntPtr.Zero);

            IntPtr storage = CvInvoke.cvCreateMemStorage(0);
            IntPtr contours = new IntPtr();


            CvInvoke.cvFindContours(img1, storage, ref contours, System.Runtime.InteropServices.Marshal.SizeOf(typeof(MCvContour)), RETR_TYPE.CV_RETR_EXTERNAL, CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, new System.Drawing.Point(ImageFrame3.ROI.X, ImageFrame3.ROI.Y));



            Seq<System.Drawing.Point> seqPoint = new Seq<System.Drawing.Point>(contours, null);
            while (seqPoint != null && seqPoint.Ptr.ToInt64() != 0)
            {
                System.Drawing.Rectangle recuadro = CvInvoke.cvBoundingRect(seqPoint.Ptr, 1);

                int punto = ((recuadro.Y + despY + (recuadro.Height / 2)) * 640) + (recuadro.X + despX + (recuadro.Width / 2));
                if (punto < 640 * 480)
                {
                    PuntoEnSkeleto =
                       sensor.CoordinateMapper.MapDepthPointToSkeletonPoint(sensor.DepthStream.Format, mappedColorLocations[punto]);
                    if (KinectSensor.IsKnownPoint(PuntoEnSkeleto))
                    {

                        // Slot 4 is the highest index that envio_Tick reads.
                        guardarposicion(4, PuntoEnSkeleto);
                        m3x.Text = PuntoEnSkeleto.X.ToString();
                        m3y.Text = PuntoEnSkeleto.Y.ToString();
                        m3z.Text = PuntoEnSkeleto.Z.ToString();


                    }

                    // Recentring, shrinking and growing follow the same steps as RecDetection1,
                    // applied to Rectangulo3.
                    if (recuadro.X + (recuadro.Width / 2) - (Rectangulo3.Width / 2) >= 0)
                        Rectangulo3.X = recuadro.X + (recuadro.Width / 2) - (Rectangulo3.Width / 2);
                    else
                        Rectangulo3.X = 0;

                    if (recuadro.Y + (recuadro.Height / 2) - (Rectangulo3.Height / 2) >= 0)
                        Rectangulo3.Y = recuadro.Y + (recuadro.Height / 2) - (Rectangulo3.Height / 2);
                    else
                        Rectangulo3.Y = 0;

                    if (Rectangulo3.Width > minwROI)
                    {
                        Rectangulo3.Width = Rectangulo3.Width - fwROI;
                        Rectangulo3.Height = Rectangulo3.Height - fhROI;
                    }
                    else
                    {
                        correcto3.Fill = new SolidColorBrush(ColorMarcadorActivado);

                    }
                }
                seqPoint = seqPoint.HNext;

            }
            if (seqPoint != null && seqPoint.Ptr.ToInt64() == 0)
            {
                correcto3.Fill = new SolidColorBrush(ColorMarcadorDesactivado);
                if (Rectangulo3.Width < 640)
                {
                    if (Rectangulo3.X - bwROI / 2 >= 0)
                        Rectangulo3.X = Rectangulo3.X - (bwROI / 2);
                    else
                        Rectangulo3.X = 0;
                    Rectangulo3.Width = Rectangulo3.Width + bwROI;
                }
                if (Rectangulo3.Height < 480)
                {
                    if (Rectangulo3.Y - bhROI / 2 >= 0)
                        Rectangulo3.Y = Rectangulo3.Y - (bhROI / 2);
                    else
                        Rectangulo3.Y = 0;
                    Rectangulo3.Height = Rectangulo3.Height + bhROI;
                }
            }
            CvInvoke.cvReleaseMemStorage(ref storage);

        }
        /// <summary>
        /// Writes X, Y and Z into columns 0, 1 and 2 of slot elemento, the same layout that
        /// envio_Tick reads back with GetPosicion.
        /// </summary>
        private void guardarposicion(int elemento, SkeletonPoint posicion)
        {
            AlmacenaPuntos.SetPosicion(elemento, 0, posicion.X);
            AlmacenaPuntos.SetPosicion(elemento, 1, posicion.Y);
            AlmacenaPuntos.SetPosicion(elemento, 2, posicion.Z);
        }
        /// <summary>
        /// Connects a TCP client to a server on this machine and starts the send timer.
        /// </summary>
        private void ConectarCliente(object sender, RoutedEventArgs e)
        {
            Int32 port = 13000;
            string ip = "localhost";

            // Connects to a TCP server on the same machine, port 13000. The send timer only starts
            // after the connection succeeds. A connection from an earlier click is closed first.
            if (cliente != null)
                cliente.Close();
            // This constructor connects at once and throws if no server is listening, in which
            // case the send timer below is never started.
            cliente = new TcpClient(ip, port);
            stream = cliente.GetStream();

            envio.Enabled = true;
            envio.Start();
        }
        /// <summary>
        /// Builds one message from slots 0 to 4 of AlmacenaPuntos, with three values each and every
        /// value followed by ';', which makes 15 fields. It writes that message in ASCII to the
        /// stream.
        /// </summary>
        private void envio_Tick(object sender, EventArgs e)
        {
            String mandatodos = null;
            Byte[] data = new Byte[MAX_BUFFER_SIZE];

            if (stream.CanWrite && !cerrar)
            {
                // The bound is <= NUM_MARCADORES, so the loop covers 5 slots: 0 and 1 plus the
                // markers' slots 2, 3 and 4.
                for (int i = 0; i <= NUM_MARCADORES; i++)
                {
                    for (int j = 0; j <= 2; j++)
                    {
                        mandatodos += AlmacenaPuntos.GetPosicion(i, j);
                        mandatodos += ";";
                    }

                }
                // Messages are not otherwise delimited, so consecutive sends run together on the
                // stream. A reader has to split on ';' and take the fields in groups of 15.
                data = System.Text.Encoding.ASCII.GetBytes(mandatodos);
                stream.Write(data, 0, data.Length);
            }

        }

        /// <summary>
        /// Switches to tracking mode: the calibration timer is stopped before seguimiento is set,
        /// and the three marker timers then start on the cloned frames.
        /// </summary>
        private void IniciarSeguimiento_Click(object sender, RoutedEventArgs e)
        {
            marcador.Stop();
            marcador.Enabled = false;
            seguimiento = true;


            marcador1.Enabled = true;
            marcador1.Start();
            marcador2.Enabled = true;
            marcador2.Start();
            marcador3.Enabled = true;
            marcador3.Start();
        }
        /// <summary>
        /// Returns to calibration mode: the marker timers stop, and marcador resumes on ImageFrame
        /// and the xROI window.
        /// </summary>
        private void PararSeguimiento_Click(object sender, RoutedEventArgs e)
        {
            marcador1.Stop();
            marcador1.Enabled = false;
            marcador2.Stop();
            marcador2.Enabled = false;
            marcador3.Stop();
            marcador3.Enabled = false;
            seguimiento = false;
            marcador.Enabled = true;
            marcador.Start();
        }

        /// <summary>
        /// Reads the depth-lookup offsets, moves the calibration window to (300, 220), and applies
        /// the size, search-step and focus-step presets chosen by number.
        /// </summary>
        private void CambiarValores_Click(object sender, RoutedEventArgs e)
        {

            // Convert.ToInt32 throws on text that is not a number, and in that case none of the
            // settings below are applied.
            despX = Convert.ToInt32(desplazarX.Text);
            despY = Convert.ToInt32(desplazarY.Text);


            xROI = 300;
            yROI = 220;
            // Size presets keep a 4:3 ratio, and the window starts at its own minimum. Option 3
            // gives 100x75 with minimum 100x75. Only option 5 also resizes the three tracking
            // windows, to 140x105.
            switch (int.TryParse(rt.Text, out int tamano) ? tamano : 0)
            {
                case 1:
                    wROI = 60;
                    minwROI = 60;
                    hROI = 45;
                    minhROI = 45;
                    break;
                case 2:
                    wROI = 80;
                    minwROI = 80;
                    hROI = 60;
                    minhROI = 60;
                    break;
                case 3:
                    wROI = 100;
                    minwROI = 100;
                    hROI = 75;
                    minhROI = 75;
                    break;
                case 4:
                    wROI = 120;
                    minwROI = 120;
                    hROI = 90;
                    minhROI = 90;
                    break;
                case 5:
                    wROI = 140;
                    Rectangulo1.Width = 140;
                    Rectangulo2.Width = 140;
                    Rectangulo3.Width = 140;
                    minwROI = 140;
                    hROI = 105;
                    Rectangulo1.Height = 105;
                    Rectangulo2.Height = 105;
                    Rectangulo3.Height = 105;
                    minhROI = 105;
                    break;
                // Any other value writes "mal" into the box and keeps the previous sizes, although
                // x and y have already been reset.
                default:
                    rt.Text = "mal";
                    break;
            }
            // Search-step presets: for example, option 4 widens a lost window by 40x30 per tick,
            // 20 to the left and 15 upward.
            switch (int.TryParse(rb.Text, out int busqueda) ? busqueda : 0)
            {
                case 1:
                    bwROI = 8;
                    bhROI = 6;
                    break;
                case 2:
                    bwROI = 16;
                    bhROI = 12;
                    break;
                case 3:
                    bwROI = 24;
                    bhROI = 18;
                    break;
                case 4:
                    bwROI = 40;
                    bhROI = 30;
                    break;
                case 5:
                    bwROI = 80;
                    bhROI = 60;
                    break;
                case 6:
                    bwROI = 120;
                    bhROI = 90;
                    break;
                case 7:
                    bwROI = 160;
                    bhROI = 120;
                    break;
                default:
                    rb.Text = "mal";
                    break;
            }
            // Focus-step presets use the same table and set how much the window shrinks for each
            // found blob.
            switch (int.TryParse(rf.Text, out int foco) ? foco : 0)
            {
                case 1:
                    fwROI = 8;
                    fhROI = 6;
                    break;
                case 2:
                    fwROI = 16;
                    fhROI = 12;
                    break;
                case 3:
                    fwROI = 24;
                    fhROI = 18;
                    break;
                case 4:
                    fwROI = 40;
                    fhROI = 30;
                    break;
                case 5:
                    fwROI = 80;
                    fhROI = 60;
                    break;
                case 6:
                    fwROI = 120;
                    fhROI = 90;
                    break;
                case 7:
                    fwROI = 160;
                    fhROI = 120;
                    break;
                default:
                    rf.Text = "mal";
                    break;
            }

        }

        /// <summary>
        /// Keeps each high bound above its low bound before storing the selected row. For example,
        /// raising HL to 50 while HH is 40 moves HH to 51.
        /// </summary>
        private void trackBar_Lo_ValueChanged(object sender, EventArgs e)
        {
            if (escribirValMar)
            {
                if (slHL.Value >= slHH.Value) slHH.Value = slHL.Value + 1;
                if (slSL.Value >= slSH.Value) slSH.Value = slSL.Value + 1;
                ValMar[MaAct, 0] = Convert.ToInt32(slHL.Value);
                ValMar[MaAct, 1] = Convert.ToInt32(slHH.Value);
                ValMar[MaAct, 2] = Convert.ToInt32(slSL.Value);
                ValMar[MaAct, 3] = Convert.ToInt32(slSH.Value);
            }
        }
        
        /// <summary>
        /// Pulls a low bound down to match a high bound that was dragged below it. For example, HH
        /// 30 with HL 40 sets HL to 30, and then stores the row under the lock.
        /// </summary>
        private void trackBar_Hi_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            lock (MarcLock)
            {
                if (escribirValMar)
                {
                    if (slHH.Value <= slHL.Value) slHL.Value = slHH.Value;
                    if (slSH.Value <= slSL.Value) slSL.Value = slSH.Value;
                    ValMar[MaAct, 0] = Convert.ToInt32(slHL.Value);
                    ValMar[MaAct, 1] = Convert.ToInt32(slHH.Value);
                    ValMar[MaAct, 2] = Convert.ToInt32(slSL.Value);
                    ValMar[MaAct, 3] = Convert.ToInt32(slSH.Value);
                }
                
            }
        }

        /// <summary>
        /// Selects marker 1, highlights its button, and loads row 1 into the sliders so later
        /// slider moves edit that row.
        /// </summary>
        private void SeleccionarMarcador1_Click(object sender, RoutedEventArgs e)
        {
            SeleccionarMarcador1.Background = new SolidColorBrush(ColorMarcadorActivado);
            SeleccionarMarcador2.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            SeleccionarMarcador3.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            // MaAct is set before the sliders are loaded, so the values come from row 1.
            MaAct   = 1;
            lock (MarcLock)
            { 
            // The slider changes here fire the ValueChanged handlers. escribirValMar stops them
            // from overwriting rows with partly loaded values.
            escribirValMar = false;
            slHL.Value = ValMar[MaAct, 0];
            slHH.Value = ValMar[MaAct, 1];
            slSL.Value = ValMar[MaAct, 2];
            slSH.Value = ValMar[MaAct, 3];
            escribirValMar = true;
            }
        }
        /// <summary>
        /// The same as marker 1 selection, for ValMar row 2.
        /// </summary>
        private void SeleccionarMarcador2_Click(object sender, RoutedEventArgs e)
        {
            SeleccionarMarcador1.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            SeleccionarMarcador2.Background = new SolidColorBrush(ColorMarcadorActivado);
            SeleccionarMarcador3.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            MaAct = 2;
            lock (MarcLock)
            {
                escribirValMar = false;
                slHL.Value = ValMar[MaAct, 0];
                slHH.Value = ValMar[MaAct, 1];
                slSL.Value = ValMar[MaAct, 2];
                slSH.Value = ValMar[MaAct, 3];
                escribirValMar = true;
            }
        }
        /// <summary>
        /// The same as marker 1 selection, for ValMar row 3.
        /// </summary>
        private void SeleccionarMarcador3_Click(object sender, RoutedEventArgs e)
        {
            SeleccionarMarcador1.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            SeleccionarMarcador2.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            SeleccionarMarcador3.Background = new SolidColorBrush(ColorMarcadorActivado);
            MaAct = 3;
             lock (MarcLock)
            {
                escribirValMar = false;
                slHL.Value = ValMar[MaAct, 0];
                slHH.Value = ValMar[MaAct, 1];
                slSL.Value = ValMar[MaAct, 2];
                slSH.Value = ValMar[MaAct, 3];
                escribirValMar = true;
            }
        }

        /// <summary>
        /// Clears the selection and resets rows 1 to 3 to hue 0 to 1 and saturation 0 to 1. Row 0
        /// and the slider positions are left as they are.
        /// </summary>
        private void NuevosMarcadores_Click(object sender, RoutedEventArgs e)
        {
            MaAct = 0;
            //Coloracion de los botones de los marcadores como desactivados
            SeleccionarMarcador1.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            SeleccionarMarcador2.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            SeleccionarMarcador3.Background = new SolidColorBrush(ColorMarcadorDesactivado);


            //Asignar todos los valores a el default

            lock (MarcLock)
            {
                for (int i = 1; i < NUM_MARCADORES; i++)
                {
                    ValMar[i, 0] = 0;
                    ValMar[i, 1] = 1;
                    ValMar[i, 2] = 0;
                    ValMar[i, 3] = 1;
                }
            }

 
        }

        /// <summary>
        /// Loads the first line of the named colour file, split on ';', into rows 1 to 3 in row
        /// order, four values per row.
        /// </summary>
        private void CargarMarcadores_Click(object sender, RoutedEventArgs e)
        {

            MaAct = 0;
            //Coloracion de los botones de los marcadores como desactivados
            SeleccionarMarcador1.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            SeleccionarMarcador2.Background = new SolidColorBrush(ColorMarcadorDesactivado);
            SeleccionarMarcador3.Background = new SolidColorBrush(ColorMarcadorDesactivado);

            //Asignamos los parametros a cada marcador
            string rutaColores = "C:\\Proyecto\\Record\\colores\\" + NombreCargarColores.Text + ".txt";

            //El streamreader, lee de los colores a introducir en cada marcador
            StreamReader parametro = new StreamReader(rutaColores);

            //La linea la cojemos entera para que la introduzca seguida
            string linea = parametro.ReadLine();
            parametro.Close();

            //los separadores de cada uno de los colores (puntos y comas)
            char[] separador = new char[] { ';' };

            //comenzamos por el marcador 1 --> int j=1
            int numMarcador = 0;
            // The line needs at least 12 integer fields. A saved file ends with ';', so there is a
            // 13th empty field, and the loops never read it.
            string[] colorYnum = linea.Split(separador);
            lock (MarcLock)
            {
                for (int j = 1; j < NUM_MARCADORES; j++)
                {
                    for (int i = 0; i < NUM_PARAM; i++)
                    {
                        // int.Parse throws on a field that is not a number, and the values
                        // assigned before that point stay in place.
                        ValMar[j, i] = int.Parse(colorYnum[numMarcador]);
                        numMarcador++;
                    }

                }
            }

        }

        /// <summary>
        /// Writes rows 1 to 3 as 12 values, each followed by ';'. A row of 10, 20, 100, 255 becomes
        /// "10;20;100;255;". This is the format that CargarMarcadores reads back.
        /// </summary>
        private void GuardarMarcadores_Click(object sender, RoutedEventArgs e)
        {
            string rutaColores = "C:\\Proyecto\\Record\\colores\\" + NombreGuardarColores.Text + ".txt";
            string cadena = null;
            for (int j = 1; j < NUM_MARCADORES; j++)
            {
                for (int i = 0; i < NUM_PARAM; i++)
                {
                    cadena += ValMar[j, i];
                    cadena += ";";
                }

            }

            // The file is overwritten, because the loader reads only its first line.
            using (StreamWriter archivoW = new StreamWriter(rutaColores, false))
            {
                archivoW.WriteLine(cadena);
            }

            // Copies the name to the load box, so the file just saved can be loaded without
            // retyping it.
            NombreCargarColores.Text = NombreGuardarColores.Text;

        }

        /// <summary>
        /// Swaps the main display with secondary 1 for the current mode's images; anything shown in
        /// secondary 2 stays where it is. With the calibration defaults 0, 1, 2 this gives 1, 0, 2,
        /// so the binary mask moves to the main display and the colour crop moves to secondary 1.
        /// </summary>
        private void ImgSec1toPrincipal_Click(object sender, RoutedEventArgs e)
        {
            if (seguimiento)
            {
                if (imagenColor1 == 0) imagenColor1 = 1;
                else if (imagenColor1 == 1) imagenColor1 = 0;

                if (imagenColor2 == 0) imagenColor2 = 1;
                else if (imagenColor2 == 1) imagenColor2 = 0;

                if (imagenColor3 == 0) imagenColor3 = 1;
                else if (imagenColor3 == 1) imagenColor3 = 0;
            
            }
            else
            {
                if (imagenColor == 0) imagenColor = 1;
                else if (imagenColor == 1) imagenColor = 0;

                if (imagenBinaria == 0) imagenBinaria = 1;
                else if (imagenBinaria == 1) imagenBinaria = 0;

                if (imagenErosionada == 0) imagenErosionada = 1;
                else if (imagenErosionada == 1) imagenErosionada = 0;

            }

        }
        /// <summary>
        /// The same swap between the main display and secondary 2. For example, 0, 1, 2 becomes 2,
        /// 1, 0.
        /// </summary>
        private void ImgSec2toPrincipal_Click(object sender, RoutedEventArgs e)
        {
            if (seguimiento)
            {
                if (imagenColor1 == 0) imagenColor1 = 2;
                else if (imagenColor1 == 2) imagenColor1 = 0;

                if (imagenColor2 == 0) imagenColor2 = 2;
                else if (imagenColor2 == 2) imagenColor2 = 0;

                if (imagenColor3 == 0) imagenColor3 = 2;
                else if (imagenColor3 == 2) imagenColor3 = 0;
              
            }
            else
            {
                if (imagenColor == 0) imagenColor = 2;
                else if (imagenColor == 2) imagenColor = 0;

                if (imagenBinaria == 0) imagenBinaria = 2;
                else if (imagenBinaria == 2) imagenBinaria = 0;

                if (imagenErosionada == 0) imagenErosionada = 2;
                else if (imagenErosionada == 2) imagenErosionada = 0;

            }

        }

        /// <summary>
        /// Sets the trajectory file and appends a header line, even to an existing file, so each
        /// session's rows follow their own header. Recording starts only after the header is
        /// written.
        /// </summary>
        private void IniciarGrabacion_Click(object sender, RoutedEventArgs e)
        {
            rutaTrayectoria = "C:\\Proyecto\\Record\\trayectorias\\" + nombreArchivo.Text + ".txt";
            string cabecera = "MX;MY;MSkX;MSkY;MSkZ";
            using (StreamWriter archivoW = new StreamWriter(rutaTrayectoria, true))
            {
                archivoW.WriteLine(cabecera);
            }
            lock (this)
            {
                grabar = true;
            }
        }

        /// <summary>
        /// RecDetection checks grabar per blob, so lines stop at the next tick.
        /// </summary>
        private void PararGrabacion_Click(object sender, RoutedEventArgs e)
        {
            lock (this)
            {
                grabar = false;
            }

        }

        /// <summary>
        /// Accepts an angle only strictly inside the sensor's limits. Values equal to either limit
        /// are rejected, and int.Parse throws on text that is not a number.
        /// </summary>
        private void cambiarAngulo_Click(object sender, RoutedEventArgs e)
        {
            int valor = int.Parse(nuevoAngulo.Text);
            if (valor >= sensor.MaxElevationAngle || valor <= sensor.MinElevationAngle)
            {
                anguloActual.Text = "No valido, entre -27 y 27";
            }
            else
            {
                sensor.ElevationAngle = valor;
                anguloActual.Text = "Ángulo actual: " + sensor.ElevationAngle;
            }
        }

        /// <summary>
        /// Reads the tilt back from the sensor, not from the text box.
        /// </summary>
        private void gradosActuales_Click(object sender, RoutedEventArgs e)
        {
            anguloActual.Text = "Ángulo actual: " + sensor.ElevationAngle;
        }

        /// <summary>
        /// Appends one line to the named configuration file: 12 threshold fields from rows 1 to 3
        /// or a fixed string, then the five option texts or a fixed string. Unlike the colour file,
        /// existing lines are kept.
        /// </summary>
        private void guardarConfiguracion_Click(object sender, RoutedEventArgs e)
        {
            string rutaConfiguracion = "C:\\Proyecto\\Record\\configuracion\\" + NombreGuardarConfiguracion.Text + ".txt";
            string cadena = null;
            if (permisoColor)
            {
                for (int j = 1; j < NUM_MARCADORES; j++)
                {
                    for (int i = 0; i < NUM_PARAM; i++)
                    {
                        cadena += ValMar[j, i];
                        cadena += ";";
                    }

                }
            }
            else
                cadena += "0;10;137;255;124;149;67;255;21;30;134;255;";

            if (permisoOpcion)
            {
                // The option texts are written as typed, so a box showing "mal" is saved as that
                // text.
                cadena +=
                desplazarX.Text + ";" + desplazarY.Text + ";" +
                rt.Text + ";" + rb.Text + ";" + rf.Text + ";";

            }
            else
            {
                cadena += "0;3;140;105;120;90;80;60;";
            }
            using (StreamWriter archivoW = new StreamWriter(rutaConfiguracion, true))
            {
                archivoW.WriteLine(cadena);
            }

        }
        /// <summary>
        /// These four handlers only store the checkbox states that guardarConfiguracion reads.
        /// </summary>
        private void permisoColores_Checked(object sender, RoutedEventArgs e)
        {
            permisoColor = true;
        }

        private void permisoColores_Unchecked(object sender, RoutedEventArgs e)
        {
            permisoColor = false;
        }

        private void permisoOpciones_Unchecked(object sender, RoutedEventArgs e)
        {
            permisoOpcion = false;
        }

        private void permisoOpciones_Checked(object sender, RoutedEventArgs e)
        {
            permisoOpcion = true;
        }






        //USO DE EMGUCV

        /// <summary>
        /// Converts a Kinect Color Image frame to a System.Drawing Bitmap
        /// </summary>
        /// <param name="colorFr">The ImageFrame that needs to be converted</param>
        /// <returns>A System.Drawing Bitmap</returns>
        private static System.Drawing.Bitmap ColorImageFrameToBitmap(ColorImageFrame colorFr)
        {
            // The bitmap takes the frame's size with the default 32-bit pixel format. That format
            // uses 4 bytes per pixel, the same as the Kinect colour bytes.
            int width = colorFr.Width;
            int height = colorFr.Height;
            System.Drawing.Bitmap bmap = new System.Drawing.Bitmap(width, height);

            // The frame's bytes are copied out first, then written into the locked bitmap memory.
            byte[] pixels = new byte[colorFr.PixelDataLength];
            colorFr.CopyPixelDataTo(pixels);

            System.Drawing.Imaging.BitmapData bmapdata = bmap.LockBits(
                new System.Drawing.Rectangle(0, 0, colorFr.Width, colorFr.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                bmap.PixelFormat);

            IntPtr ptr = bmapdata.Scan0;

            // With 4 bytes per pixel the bitmap's stride is exactly width times 4, so a single
            // copy of PixelDataLength bytes fills every row in order.
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, ptr, colorFr.PixelDataLength);

            // The pixels must be unlocked before the bitmap is handed to Emgu.
            bmap.UnlockBits(bmapdata);

            return bmap;

        }

    }
}
