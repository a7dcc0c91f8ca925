/*
 * Renders a textured cube, or a single flat square, inside a trackball-wrapped WPF viewport, and
 * exposes camera and light setters for an external controller. The scene is built once when WPF
 * initializes the control and can be rebuilt through SetupViews. A rebuild swaps in a fresh
 * viewport but reuses the same camera object, so the controller always receives the instance that
 * is on screen. Each build creates new light objects, and the light setters act on whichever pair
 * was created last. Faces come from the Bitmaps list in order, up to six, and an empty list is
 * first filled with four solid-colour bitmaps.
 */
namespace Lanviro.BRANOVEL
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using Bitmap = System.Drawing.Bitmap;
    using Graphics = System.Drawing.Graphics;

    /// <summary>
    /// A cube model built from MeshGeometry3D faces, each face is textured with one of the bitmaps.
    /// With a single bitmap, a flat square is generated instead of a cube.
    /// </summary>
    public class CubeContent : UserControl, ControllableModel3D
    {
        /// <summary>
        /// Replaced by SetupViews on every rebuild; the decorator is pointed at the new instance
        /// each time.
        /// </summary>
        private Viewport3D topView = new Viewport3D();
        private TrackballDecorator decor = new TrackballDecorator();
        private List<Bitmap> bitmaps = new List<Bitmap>();
        /// <summary>
        /// One camera shared by every viewport this control builds; InitializeCamera resets its
        /// settings rather than creating a new one.
        /// </summary>
        private PerspectiveCamera camera = new PerspectiveCamera();

        /// <summary>
        /// Reassigned on each build, so the setters and the controller reset always target the
        /// lights in the latest viewport; null until OnInitialized runs.
        /// </summary>
        private DirectionalLight dirLight;
        private AmbientLight ambLight;

        /// <summary>
        /// To control camera and light rotation
        /// </summary>
        private Controller3D ctrl3d;
        public Controller3D Ctrl3D
        {
            get { return ctrl3d; }
            set { ctrl3d = value; }
        }

        /// <summary>
        /// Bitmaps list is the "mapping" texture for 3D 
        /// </summary>
        public List<Bitmap> Bitmaps
        {
            get { return bitmaps; }
            set { bitmaps = value; }
        }

        public CubeContent()
        {
            this.ClipToBounds = true;
            this.IsHitTestVisible = true;
            decor.Content = topView;
            this.Background = Brushes.Transparent;
            this.BorderBrush = Brushes.Transparent;
            this.BorderThickness = new Thickness(1);
            this.Content = decor;
        }

        protected override void OnInitialized(EventArgs e)
        {
            //initialize 3d content as wpf content
            InitializeViews();
            base.OnInitialized(e);
        }

        /// <summary>
        /// Because our 3D images are asynchronized images with dynamic size, so we need to re-generate 3d content as Image size changes
        /// </summary>
        /// <param name="viewBox"></param>
        public void SetupViews(Viewbox viewBox)
        {
            // A new viewport is needed because the old one already holds a ModelVisual3D, and
            // building into it would add a second model beside the first.
            topView = new Viewport3D();

            InitializeCamera(topView);
            Model3DGroup topGroup = new Model3DGroup();
            dirLight = new DirectionalLight(Colors.White, new Vector3D(2, 3, 1));
            // Unlike InitializeViews, which uses a mid-grey ambient of 128, the rebuilt scene uses
            // full white ambient light.
            ambLight = new AmbientLight(Color.FromRgb(255, 255, 255));
            topGroup.Children.Add(ambLight);
            topGroup.Children.Add(dirLight);
            InitializeTopViewModel(topGroup);

            ModelVisual3D topModel = new ModelVisual3D();
            topModel.Content = topGroup;
            topView.Children.Add(topModel);

            decor.Content = topView;

            // Bitmaps cannot be empty here, because InitializeTopViewModel fills an empty list
            // with four bitmaps; with those defaults the minimum size becomes 400 by 400.
            this.MinWidth = Bitmaps[0].Width;
            this.MinHeight = Bitmaps[0].Height;
            this.InvalidateVisual();

            // Hands the shared camera and the freshly created lights to the controller so its
            // controls act on this viewport.
            if (Ctrl3D != null)
            {
                Ctrl3D.ResetPerspectiveCamera(camera);
                Ctrl3D.ResetDirectionLight(dirLight);
                Ctrl3D.ResetAmbientLight(ambLight);
            }
        }

        ///<summary>
        /// initialize 3D perspective camear, light, and model's 
        /// </summary>
        public void InitializeViews()
        {
            // Builds into the viewport created by the field initializer; unlike SetupViews it
            // leaves the decorator content alone, since the constructor already set it.
            InitializeCamera(topView);
            Model3DGroup topGroup = new Model3DGroup();
            dirLight = new DirectionalLight(Colors.White, new Vector3D(2, 3, 1));
            ambLight = new AmbientLight(Color.FromRgb(128, 128, 128));
            topGroup.Children.Add(ambLight);
            topGroup.Children.Add(dirLight);
            InitializeTopViewModel(topGroup);

            ModelVisual3D topModel = new ModelVisual3D();
            topModel.Content = topGroup;
            topView.Children.Add(topModel);
        }

        /// <summary>
        /// initialize 3d model group, create 6 sides of a cube
        /// </summary>
        /// <param name="topGroup"></param>
        private void InitializeTopViewModel(Model3DGroup topGroup)
        {
            // 1-based face index passed to Generate3DMesh; it selects which side of the cube each
            // bitmap covers.
            int count = 0;
            // The defaults are added to the list itself, so they persist and later rebuilds see a
            // non-empty list. With these four bitmaps only faces 1 to 4 are built: z = -6, bottom,
            // top and the x = -6 side.
            if (Bitmaps.Count == 0)
            {
                Bitmap bmp = new Bitmap(400, 400);
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(System.Drawing.Color.Beige);
                Bitmaps.Add(bmp);

                bmp = new Bitmap(400, 400);
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(System.Drawing.Color.Red);
                Bitmaps.Add(bmp);

                bmp = new Bitmap(400, 400);
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(System.Drawing.Color.Blue);
                Bitmaps.Add(bmp);

                bmp = new Bitmap(400, 400);
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(System.Drawing.Color.Orange);
                Bitmaps.Add(bmp);
            }
            foreach (Bitmap bmp in Bitmaps)   // create 6 sides, each side is a piece of image
            {
                count++;
                // Bitmaps beyond the sixth are ignored, since a cube has only six faces.
                if (count > 6) break;
                GeometryModel3D gmd = new GeometryModel3D();
                DiffuseMaterial mtl = new DiffuseMaterial();
                ImageBrush ib = new ImageBrush();
                ib.ImageSource = Util3D.UseBitmapForWPF(bmp);
                mtl.Brush = ib;
                gmd.Material = mtl;
                // Using the same material on the back keeps a face visible when it is seen from
                // inside or behind.
                gmd.BackMaterial = mtl;
                // A list of exactly one bitmap makes a flat square; two to six bitmaps build that
                // many cube faces.
                gmd.Geometry = Generate3DMesh(count, Bitmaps.Count == 1 ? false : true);
                topGroup.Children.Add(gmd);
            }
        }

        /// <summary>
        /// initialize 3d mesh
        /// </summary>
        /// <param name="count"></param>
        /// <param name="cube"></param>
        /// <returns></returns>
        private Geometry3D Generate3DMesh(int count, bool cube)
        {
            // Multiplies the base half-size of 10, so every coordinate is 6 or -6 and the cube
            // spans 12 units centred on the origin.
            double scale = 0.6f;
            MeshGeometry3D mgm = new MeshGeometry3D();
            Point3DCollection p3dc = new Point3DCollection();
            // Each case lists the four corners of one face in order around its edge; a count
            // outside 1 to 6 would leave the positions empty, though the caller stops at 6.
            switch (count)
            {
                case 1:
                    // The flat square lies on z = 0 through the origin, while the cube's first
                    // face sits at z = -6.
                    if (cube)  // if not set as a cube, we generate a flat square instead
                    {
                        p3dc.Add(new Point3D(10 * scale, -10 * scale, -10 * scale));
                        p3dc.Add(new Point3D(-10 * scale, -10 * scale, -10 * scale));
                        p3dc.Add(new Point3D(-10 * scale, 10 * scale, -10 * scale));
                        p3dc.Add(new Point3D(10 * scale, 10 * scale, -10 * scale));
                    }
                    else
                    {
                        p3dc.Add(new Point3D(10 * scale, -10 * scale, 0));
                        p3dc.Add(new Point3D(-10 * scale, -10 * scale, 0));
                        p3dc.Add(new Point3D(-10 * scale, 10 * scale, 0));
                        p3dc.Add(new Point3D(10 * scale, 10 * scale, 0));
                    }
                    break;
                case 2:
                    p3dc.Add(new Point3D(10 * scale, -10 * scale, -10 * scale));
                    p3dc.Add(new Point3D(-10 * scale, -10 * scale, -10 * scale));
                    p3dc.Add(new Point3D(-10 * scale, -10 * scale, 10 * scale));
                    p3dc.Add(new Point3D(10 * scale, -10 * scale, 10 * scale));
                    break;
                case 3:
                    p3dc.Add(new Point3D(10 * scale, 10 * scale, -10 * scale));
                    p3dc.Add(new Point3D(-10 * scale, 10 * scale, -10 * scale));
                    p3dc.Add(new Point3D(-10 * scale, 10 * scale, 10 * scale));
                    p3dc.Add(new Point3D(10 * scale, 10 * scale, 10 * scale));
                    break;
                case 4:
                    p3dc.Add(new Point3D(-10 * scale, -10 * scale, 10 * scale));
                    p3dc.Add(new Point3D(-10 * scale, -10 * scale, -10 * scale));
                    p3dc.Add(new Point3D(-10 * scale, 10 * scale, -10 * scale));
                    p3dc.Add(new Point3D(-10 * scale, 10 * scale, 10 * scale));
                    break;
                case 5:
                    p3dc.Add(new Point3D(10 * scale, -10 * scale, 10 * scale));
                    p3dc.Add(new Point3D(-10 * scale, -10 * scale, 10 * scale));
                    p3dc.Add(new Point3D(-10 * scale, 10 * scale, 10 * scale));
                    p3dc.Add(new Point3D(10 * scale, 10 * scale, 10 * scale));
                    break;
                case 6:
                    p3dc.Add(new Point3D(10 * scale, -10 * scale, 10 * scale));
                    p3dc.Add(new Point3D(10 * scale, -10 * scale, -10 * scale));
                    p3dc.Add(new Point3D(10 * scale, 10 * scale, -10 * scale));
                    p3dc.Add(new Point3D(10 * scale, 10 * scale, 10 * scale));
                    break;
            }
            mgm.Positions = p3dc;
            // Triangles (1,0,2) and (0,3,2) split the quad along the diagonal from corner 0 to
            // corner 2; the same indices serve every face because each case lists its corners in
            // perimeter order.
            mgm.TriangleIndices.Add(1);
            mgm.TriangleIndices.Add(0);
            mgm.TriangleIndices.Add(2);
            mgm.TriangleIndices.Add(0);
            mgm.TriangleIndices.Add(3);
            mgm.TriangleIndices.Add(2);
            // Corner 0 gets texture point (0,0), the image's top-left, corner 1 (0,1), corner 2
            // (1,1) and corner 3 (1,0); for face 1 the image's top-left lands on (6, -6, -6).
            PointCollection colletion = new PointCollection();
            colletion.Add(new Point(0, 0));
            colletion.Add(new Point(0, 1));
            colletion.Add(new Point(1, 1));
            colletion.Add(new Point(1, 0));
            mgm.TextureCoordinates = colletion;
            return mgm;
        }

        /// <summary>
        /// initialize perspective camera
        /// </summary>
        /// <param name="view"></param>
        private void InitializeCamera(Viewport3D view)
        {
            // Position (-20,-10,20) plus LookDirection (20,10,-20) lands on the origin, so the
            // camera aims at the cube centre from 30 units away, well inside the near 1 and far
            // 485 range.
            camera.FarPlaneDistance = 485;
            camera.LookDirection = new Vector3D(20, 10, -20);
            camera.UpDirection = new Vector3D(0, 1, 0);
            camera.NearPlaneDistance = 1;
            camera.Position = new Point3D(-20, -10, 20);
            camera.FieldOfView = 50;
            view.Camera = camera;
        }
        public void SetupCamera(double x, double y, double z)
        {
            // Only the position changes; LookDirection stays as InitializeCamera set it, so a
            // moved camera no longer necessarily points at the origin.
            camera.Position = new Point3D(x, y, z);
        }

        /// <summary>
        /// setupt direction light source direction and color
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="color"></param>
        public void SetupDirectionLight(double x, double y, double z, Color color)
        {
            // Before OnInitialized the lights are null and the call is ignored.
            if (dirLight != null)
            {
                dirLight.Direction = new Vector3D(x, y, z);
                dirLight.Color = color;
            }
        }

        /// <summary>
        /// setup ambient light source color
        /// </summary>
        /// <param name="color"></param>
        public void SetupAmbientLight(Color color)
        {
            if (ambLight != null) ambLight.Color = color;
        }

        /// <summary>
        /// texture switching is not supported by the cube model
        /// </summary>
        /// <param name="textureApp"></param>
        public void ApplyTexture(bool? textureApp) { }
    }
}
