/*
 * Loads a 3D model from a .3ds file through the Ab3d reader or from a XAML file through
 * XamlReader, and shows it in a trackball-wrapped viewport with its own lights and camera. While
 * loading, it records the diffuse materials it finds in three lists, which ApplyTexture later uses
 * to put Bitmaps or a plain brush onto the model. Textures can therefore only be applied after a
 * load has filled those lists. The model loads once when WPF initializes the control; SetupViews
 * clears the lists, reloads into a fresh viewport and hands the resulting camera and lights to the
 * controller. The setters act on the camera and lights from the most recent load.
 */
namespace Lanviro.BRANOVEL
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using PF.ImageProcess;
    using Bitmap = System.Drawing.Bitmap;

    /// <summary>
    /// Custom3DContent is a specific 3D model data provider.
    /// it loads the 3D model from a .3ds file or from a Xaml file,
    /// and maps the bitmaps onto the model materials as textures.
    /// </summary>
    public class Custom3DContent : UserControl, ControllableModel3D
    {
        private Viewport3D topView = new Viewport3D();
        private TrackballDecorator decor = new TrackballDecorator();
        private List<Bitmap> bitmaps = new List<Bitmap>();
        private PerspectiveCamera camera = new PerspectiveCamera();

        /// <summary>
        /// Path of the model file; its extension picks the loader, and a null path leaves the
        /// viewport empty.
        /// </summary>
        private string xaml3dModelFile;

        private DirectionalLight dirLight;
        private AmbientLight ambLight;

        /// <summary>
        /// Recreated on each .3ds load; its RootModel3DGroup receives the added lights and the
        /// texture-coordinate fixes.
        /// </summary>
        private Ab3d.Reader3ds myReader3ds;

        /// <summary>
        /// Controller object to control camera and light rotation
        /// it will be set when assigned to a 3D view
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

        /// <summary>
        /// Creates the 3D content for the given model file
        /// </summary>
        /// <param name="xaml3dModelFile"></param>
        public Custom3DContent(string xaml3dModelFile)
        {
            this.ClipToBounds = true;
            this.IsHitTestVisible = true;
            decor.Content = topView;
            this.Background = Brushes.Transparent;
            this.BorderBrush = Brushes.Transparent;
            this.BorderThickness = new Thickness(1);
            this.Content = decor;
            this.xaml3dModelFile = xaml3dModelFile;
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
            topView = new Viewport3D();
            // Cleared before reloading; otherwise materials of the discarded model would stay
            // listed and ApplyTexture would keep editing them alongside the new ones.
            allMaterials.Clear();
            imageBrushMaterials.Clear();
            imageBrushes.Clear();

            Generate3DModelGroup(xaml3dModelFile, viewBox);
            decor.Content = topView;

            // Without bitmaps the minimum size falls back to 1000 by 800.
            if (Bitmaps.Count > 0)
            {
                this.MinWidth = Bitmaps[0].Width;
                this.MinHeight = Bitmaps[0].Height;
            }
            else
            {
                this.MinWidth = 1000;
                this.MinHeight = 800;
            }
            this.InvalidateVisual();

            // Gives the controller the camera and lights chosen by this load so its controls act
            // on the new viewport.
            if (Ctrl3D != null)
            {
                Ctrl3D.ResetPerspectiveCamera(camera);
                Ctrl3D.ResetDirectionLight(dirLight);
                Ctrl3D.ResetAmbientLight(ambLight);
            }
        }

        /// <summary>
        /// initialize the camera and load the 3D model
        /// </summary>
        public void InitializeViews()
        {
            // Uses the viewport from the field initializer; the XAML path calls InitializeCamera
            // again at its end, and the .3ds path may replace this camera with an imported or
            // cloned one.
            InitializeCamera(topView);
            Generate3DModelGroup(xaml3dModelFile, null);
        }

        /// <summary>
        /// Every DiffuseMaterial found during loading; the XAML path can also add null when a
        /// model's material is not diffuse.
        /// </summary>
        List<Material> allMaterials = new List<Material>();
        /// <summary>
        /// The diffuse materials whose brush was an ImageBrush at load time.
        /// </summary>
        List<Material> imageBrushMaterials = new List<Material>();
        /// <summary>
        /// The original ImageBrush of each entry in imageBrushMaterials, at the same index, since
        /// both lists are appended together.
        /// </summary>
        List<ImageBrush> imageBrushes = new List<ImageBrush>();

        /// <summary>
        /// Apply the bitmaps as textures to the model materials, or a plain silver brush when texture is disabled
        /// </summary>
        /// <param name="textureApp"></param>
        public void ApplyTexture(bool? textureApp)
        {
            // Only true applies bitmaps; false and null both take the silver branch.
            if (textureApp == true && textureApp != null)
            {
                // With no bitmaps the materials are left as they are.
                if (bitmaps.Count > 0)
                {
                    int count = 0;
                    foreach (DiffuseMaterial mtl in imageBrushMaterials)
                    {
                        Bitmap bmp;
                        // When there are fewer bitmaps than textured materials, the extra
                        // materials reuse the first bitmap: with three materials and two bitmaps,
                        // materials 0, 1 and 2 get bitmaps 0, 1 and 0.
                        if (bitmaps.Count <= count) bmp = bitmaps[0];
                        else bmp = bitmaps[count];
                        // Cloning the brush recorded at load time keeps its mapping settings, such
                        // as tiling, while only the image changes; the stored brush itself is not
                        // edited, so every call starts from the loaded settings.
                        mtl.Brush = imageBrushes[count].Clone();
                        ((ImageBrush)mtl.Brush).ImageSource = Util3D.UseBitmapForWPF(bmp);
                        count++;
                    }

                    // A model with no textured materials gets the first bitmap as a new ImageBrush
                    // on every diffuse material instead.
                    if (imageBrushMaterials.Count == 0)
                    {
                        foreach (DiffuseMaterial mtl in allMaterials)
                        {
                            if (mtl != null)
                                mtl.Brush = new ImageBrush(Util3D.UseBitmapForWPF(bitmaps[0]));
                        }
                    }
                }
            }
            else // disable texture and change material
            {
                // Every diffuse material turns silver; a later call with true puts images back
                // only on the materials in imageBrushMaterials when that list is not empty.
                foreach (DiffuseMaterial mtl in allMaterials)
                {
                    if (mtl != null)
                        mtl.Brush = Brushes.Silver;
                }
            }
        }

        /// <summary>
        /// load 3D model file and decode it into WPF 3D models
        /// </summary>
        /// <param name="modelXaml"></param>
        /// <returns></returns>
        private Model3DGroup Generate3DModelGroup(string modelXaml, Viewbox viewBox)
        {
            // A null path builds nothing and returns null.
            if (modelXaml != null)
            {
                FileInfo fo = new FileInfo(modelXaml);
                // The comparison ignores case, so .3ds and .3DS both use the 3DS reader; any other
                // extension is read as XAML.
                if (fo.Extension.ToUpper() == ".3DS") // use 3DS decoder
                {
                    myReader3ds = new Ab3d.Reader3ds();
                    
                    myReader3ds.ReadFile(modelXaml, topView);

                    // Diffuse materials are collected directly or from one level of a
                    // MaterialGroup; other material types are not recorded.
                    foreach (Material material in myReader3ds.Materials.Values)
                    {
                        
                        if (material is DiffuseMaterial)
                        {
                            allMaterials.Add(material);
                            DiffuseMaterial diElement = material as DiffuseMaterial;
                            if (diElement != null && diElement.Brush is ImageBrush)
                            {
                                imageBrushMaterials.Add(diElement);
                                imageBrushes.Add(diElement.Brush as ImageBrush);
                            }
                        }
                        else if (material is MaterialGroup)
                        {
                            MaterialGroup mtlGroup = material as MaterialGroup;
                            foreach (Material mtl in mtlGroup.Children)
                            {
                                if (mtl is DiffuseMaterial)
                                {
                                    allMaterials.Add(mtl);
                                    DiffuseMaterial diElement = mtl as DiffuseMaterial;
                                    if (diElement != null && diElement.Brush is ImageBrush)
                                    {
                                        imageBrushMaterials.Add(diElement);
                                        imageBrushes.Add(diElement.Brush as ImageBrush);
                                    }
                                }
                            }
                        }
                    }



                    // The lights join the reader's root group so they share the model's scene;
                    // this directional light shines straight along -z.
                    dirLight = new DirectionalLight(Colors.White, new Vector3D(0, 0, -1));
                    myReader3ds.RootModel3DGroup.Children.Add(dirLight);

                    ambLight = new AmbientLight(Color.FromRgb(128, 128, 128));
                    myReader3ds.RootModel3DGroup.Children.Add(ambLight);


                    // The first imported camera is cloned and becomes the viewport's camera. With
                    // none imported, the viewport's current camera is cloned and then overwritten
                    // by InitializeCamera's defaults. If the chosen camera is not a
                    // PerspectiveCamera, neither the field nor the viewport camera changes.
                    if (myReader3ds.ImportCameras)
                    {
                        PerspectiveCamera per;
                        if (myReader3ds.Cameras.Count > 0)
                        {
                            per = myReader3ds.Cameras[0] as PerspectiveCamera;
                            if (per != null) camera = per.Clone();
                        }
                        else
                        {
                            per = myReader3ds.TargetViewport.Camera as PerspectiveCamera;
                            if (per != null) camera = per.Clone();
                        }

                        if (per != null && myReader3ds.Cameras.Count > 0)
                            myReader3ds.TargetViewport.Camera = camera;
                        else if (per != null)
                            InitializeCamera(myReader3ds.TargetViewport);
                    }

                    // Runs after the camera is chosen because missing coordinates are generated
                    // from the camera's look direction; lights in the root group are skipped,
                    // being neither meshes nor groups.
                    foreach (Model3D mdl in myReader3ds.RootModel3DGroup.Children)
                    {
                        ResolveMissingTextureCoordinator(mdl);
                    }

                    // Both callers ignore the returned group; what matters are the side effects on
                    // topView and the material lists.
                    return myReader3ds.RootModel3DGroup;
                }
                else // use Xaml decoder
                {

                    Model3DGroup topGroup = new Model3DGroup();
                    using (System.IO.FileStream xamlStream = System.IO.File.OpenRead(modelXaml))
                    {
                        try
                        {
                            // A root that is not a Model3D throws an InvalidCastException, caught
                            // below like a XAML parse error.
                            Model3D object3D = (Model3D)System.Windows.Markup.XamlReader.Load(xamlStream);
                            if (object3D is GeometryModel3D)
                            {


                                GeometryModel3D gmd = ((GeometryModel3D)object3D);

                                // A non-diffuse material yields null here, and that null is still
                                // added to allMaterials; ApplyTexture skips nulls.
                                DiffuseMaterial diElement = gmd.Material as DiffuseMaterial;
                                allMaterials.Add(diElement);
                                if (diElement != null && diElement.Brush is ImageBrush)
                                {
                                    imageBrushMaterials.Add(diElement);
                                    imageBrushes.Add(diElement.Brush as ImageBrush);
                                }
                            }
                            else if (object3D is Model3DGroup)
                            {
                                // Only direct GeometryModel3D children are examined, so materials
                                // in nested groups are not recorded and ApplyTexture does not
                                // reach them.
                                foreach (GeometryModel3D gmd in ((Model3DGroup)object3D).Children.OfType<GeometryModel3D>())
                                {
                                    if (gmd != null)
                                    {
                                        DiffuseMaterial diElement = gmd.Material as DiffuseMaterial;
                                        allMaterials.Add(diElement);
                                        if (diElement != null && diElement.Brush is ImageBrush)
                                        {
                                            imageBrushMaterials.Add(diElement);
                                            imageBrushes.Add(diElement.Brush as ImageBrush);
                                        }
                                    }

                                }
                            }
                            topGroup.Children.Add(object3D);
                        }
                        catch (Exception e)
                        {
                            // After the message, the lights and viewport are still built, leaving
                            // a scene with lights but no model.
                            MessageBox.Show(e.Message, "Xaml 3D import", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                        dirLight = new DirectionalLight(Colors.White, new Vector3D(0, 0, -1));
                        topGroup.Children.Add(dirLight);

                        ambLight = new AmbientLight(Color.FromRgb(128, 128, 128));
                        topGroup.Children.Add(ambLight);

                        ModelVisual3D topModel = new ModelVisual3D();
                        topModel.Content = topGroup;
                        topView.Children.Add(topModel);

                        // Called last so the default camera is set on the viewport that now holds
                        // the model.
                        InitializeCamera(topView);

                        return topGroup;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// resolve 3D model missing TextureCoordinator problem for some 3D loaders
        /// </summary>
        /// <param name="model3D"></param>
        public void ResolveMissingTextureCoordinator(Model3D model3D)
        {
            // Recurses through groups so every mesh at any depth is checked; meshes that already
            // have coordinates are left unchanged.
            if (model3D is GeometryModel3D)
            {
                GeometryModel3D geom = model3D as GeometryModel3D;
                if (geom != null && geom.Geometry is MeshGeometry3D)
                {
                    MeshGeometry3D theGeometry = geom.Geometry as MeshGeometry3D;
                    if (theGeometry != null && (theGeometry.TextureCoordinates == null || theGeometry.TextureCoordinates.Count == 0))
                    {
                        
                        // Coordinates come from the spherical generator, given the mesh and the
                        // current camera's look direction, so the camera chosen earlier affects
                        // the mapping.
                        theGeometry.TextureCoordinates = new SphericalTextureCoordinateGenerator().Convert(theGeometry, this.camera.LookDirection);
                    }
                }
            }
            else if (model3D is Model3DGroup)
            {
                Model3DGroup mod = model3D as Model3DGroup;
                foreach (Model3D mdl in mod.Children)
                {
                    ResolveMissingTextureCoordinator(mdl);
                }
            }
        }

        /// <summary>
        /// Initialize wpf camera
        /// </summary>
        /// <param name="view"></param>
        private void InitializeCamera(Viewport3D view)
        {
            // Position (-90,20,80) plus LookDirection (90,10,-80) gives (0,30,0); the camera sits
            // about 122 units from the origin, and the far plane at 448 bounds how deep the
            // visible scene extends.
            camera.LookDirection = new Vector3D(90, 10, -80);
            camera.UpDirection = new Vector3D(0, 1, 0);
            camera.NearPlaneDistance = 1;
            camera.FarPlaneDistance = 448;
            camera.Position = new Point3D(-90, 20, 80);
            camera.FieldOfView = 50;
            view.Camera = camera;
        }

        /// <summary>
        /// Setup wpf camera
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void SetupCamera(double x, double y, double z)
        {
            // Only the position changes; the look direction stays as last set, whether by defaults
            // or by an imported camera.
            if (camera != null)
                camera.Position = new Point3D(x, y, z);
        }

        /// <summary>
        /// set up Direction light direction and color
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="color"></param>
        public void SetupDirectionLight(double x, double y, double z, Color color)
        {
            // Before a model has loaded, the lights are null and the call is ignored.
            if (dirLight != null)
            {
                dirLight.Direction = new Vector3D(x, y, z);
                dirLight.Color = color;
            }
        }

        /// <summary>
        /// set up ambient light color
        /// </summary>
        /// <param name="color"></param>
        public void SetupAmbientLight(Color color)
        {
            if (ambLight != null) ambLight.Color = color;
        }
    }
}
