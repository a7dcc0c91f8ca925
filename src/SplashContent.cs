/*
 * Builds a non-interactive splash panel: a round coin image spins about its vertical axis in an
 * upper viewport, above a flat two-line text banner in a lower viewport. Both viewports get the
 * same camera setup and share one directional light pointing into the screen. Each picture becomes
 * a quad built by CreateModel at z = -5 and sized from the image's height-to-width ratio. The
 * camera is placed by BestFitDistanceFromObject so the quad fills the view. The coin's front shows
 * customsplash.png beside the assembly when present, else the embedded coin picture, and its back
 * shows that embedded picture flipped.
 */
namespace Lanviro.BRANOVEL {
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Reflection;
using System.IO;
using Lanviro;
using System.Windows.Media.Imaging;
using Bitmap = System.Drawing.Bitmap;

public class SplashContent : UserControl
{
    /// <summary>
    /// Upper area, placed in the middle grid column; holds the spinning coin.
    /// </summary>
    private Viewport3D topView = new Viewport3D();
    /// <summary>
    /// Lower area, spanning every column; holds the text banner.
    /// </summary>
    private Viewport3D bottomView = new Viewport3D();
    /// <summary>
    /// Depth of every quad; the camera distance and the rotation center both account for it.
    /// </summary>
    private const Double z_offset = -5;
			private const Double x_offset_left = -5;
			private const Double x_offset_right = 5;
			private const Double y_offset_top_factor = 5; // multiplied by height-to-width ratio of front-side image
			private const Double y_offset_bottom_factor = -5;
			/// <summary>
			/// Used both as the fixed width of the middle column and as the ellipse size the coin
			/// images are drawn into.
			/// </summary>
			private const Int32 min_splash_width = 267;
			private const Int32 min_splash_height = 267;
			/// <summary>
			/// Caps on the outer border, so the panel never grows past 447 pixels either way.
			/// </summary>
			private const Int32 max_splash_width = 447;
			private const Int32 max_splash_height = 447;

		public SplashContent() {
        ClipToBounds = false;
        IsHitTestVisible = false;

        Grid viewGrid = new Grid();

        viewGrid.RowDefinitions.Clear();
        viewGrid.RowDefinitions.Add(new RowDefinition());
        viewGrid.RowDefinitions.Add(new RowDefinition());
        // Star sizing of 1 to 0.3 gives the banner row 0.3/1.3, about 23%, of the height.
        viewGrid.RowDefinitions[1].Height = new GridLength(0.3, GridUnitType.Star);

				viewGrid.ColumnDefinitions.Clear();
				viewGrid.ColumnDefinitions.Add(new ColumnDefinition());
				viewGrid.ColumnDefinitions.Add(new ColumnDefinition());
				viewGrid.ColumnDefinitions.Add(new ColumnDefinition());
				// Only the middle column has a fixed width; the two outer columns split what is
				// left equally, centering the coin.
				viewGrid.ColumnDefinitions[1].Width = new GridLength(min_splash_width);
				Grid.SetColumn(topView, 1);

				Grid.SetRow(bottomView, 1);
        // Spanning all three columns lets the banner use the full width.
        Grid.SetColumnSpan(bottomView, viewGrid.ColumnDefinitions.Count);

        viewGrid.Children.Add(topView);
        viewGrid.Children.Add(bottomView);

				Border viewBorder = new Border();
				viewBorder.MaxWidth = max_splash_width;
				viewBorder.MaxHeight = max_splash_height;
				viewBorder.Background = Brushes.White;
				viewBorder.BorderBrush = Brushes.Black;
				viewBorder.BorderThickness = new Thickness(1);
				viewBorder.Child = viewGrid;

				Content = viewBorder;
    }

		protected override void OnInitialized(EventArgs e) {
			InitializeViews();
			base.OnInitialized(e);
		}

    private void InitializeViews() {
        InitializeCamera(topView);
        InitializeCamera(bottomView);

        Model3DGroup topGroup = new Model3DGroup();
        Model3DGroup bottomGroup = new Model3DGroup();

        DirectionalLight light = new DirectionalLight(Colors.White, new Vector3D(0, 0, -1));
        topGroup.Children.Add(light);
        // The same light instance lights both groups and points along the cameras' look direction.
        bottomGroup.Children.Add(light);

        InitializeTopViewModel(topGroup);
        InitializeBottomViewModel(bottomGroup);

        ModelVisual3D topModel = new ModelVisual3D();
        ModelVisual3D bottomModel = new ModelVisual3D();
        topModel.Content = topGroup;
        bottomModel.Content = bottomGroup;

        topView.Children.Add(topModel);
        bottomView.Children.Add(bottomModel);
    }

    private void InitializeTopViewModel(Model3DGroup topGroup) {
        // A null result means no custom file was found, and the embedded coin front is used
        // instead.
        ImageSource customSplashImageSource = GetCustomSplashScreen();
        if (customSplashImageSource == null) {
            customSplashImageSource = new BitmapImage(new Uri("pack://application:,,,/PTB3DWIN;component/Resources/splash_coin_front.png"));
        }

				// The embedded picture is loaded again for the back face and mirrored
				// horizontally, which cancels the mirroring of a texture seen from behind, so it
				// reads correctly once the coin has turned halfway.
				BitmapImage bitmapImage = new BitmapImage(new Uri("pack://application:,,,/PTB3DWIN;component/Resources/splash_coin_front.png"));
				Transform flipTransform = new ScaleTransform(-1, 1);
        ImageSource topImageSource = new TransformedBitmap(bitmapImage, flipTransform); // flip image horizontally

        // Both sides pass through the ellipse conversion, so each becomes a red-rimmed disc before
        // texturing.
        GeometryModel3D topModel = CreateModel(ConvertToSplashCoinImageSource(customSplashImageSource), ConvertToSplashCoinImageSource(topImageSource));
        AnimateModel(topModel);

        topGroup.Children.Add(topModel);
    }

		private ImageSource GetCustomSplashScreen() {
            // Looks for customsplash.png in the directory of the running assembly's CodeBase; a
            // missing file gives null.
            Uri customSplashUri = new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "customsplash.png"));
						if (File.Exists(customSplashUri.LocalPath)) {
								return new BitmapImage(customSplashUri);
						}
						else {
								return null;
						}
		}

    private void InitializeBottomViewModel(Model3DGroup bottomGroup) {
        DrawingImage textImageSource = new DrawingImage();
        DrawingVisual drawingVisual = new DrawingVisual();

        using (DrawingContext drawingContext = drawingVisual.RenderOpen()) {
            FormattedText licenseeText = new FormattedText(string.Format("Fabrikam {0}", "League"), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Copperplate Gothic Bold"), 26, Brushes.Black);
            FormattedText yearText = new FormattedText(string.Format(" {0}", "2008"), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Copperplate Gothic Bold"), 26, Brushes.Red);
            FormattedText featureText1 = new FormattedText("are you ready for", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Copperplate Gothic Bold"), 16, Brushes.Black);
            FormattedText featureText2 = new FormattedText(" the next level?", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Copperplate Gothic Bold"), 16, Brushes.Red);

            // The wider text row plus 10% sets the banner width, and both rows are centered on its
            // midpoint. For example, rows 300 and 250 wide give a width of 330, a middle of 165
            // and starting x values of 15 and 40.
            Double bottomWidth = Math.Max(licenseeText.Width + yearText.Width, featureText1.Width + featureText2.Width) * 1.1;
            // With a first-row height of 30, the bar is 4 high at y 37.5, and the second row
            // starts at 41.5 plus a quarter of its own height.
            Double blockHeight = licenseeText.Height / 7.5;
            Double textRow2FromTop = licenseeText.Height * 1.25;

            Double middle = bottomWidth / 2;

            Double combinedWidthOfLicenseeWithYear = licenseeText.Width + yearText.Width;
            Double combinedWidthOfFeature1WithFeature2 = featureText1.Width + featureText2.Width;

            Double licenseeAndYearLeftStart = middle - (combinedWidthOfLicenseeWithYear / 2);
            Double feature1AndFeature2LeftStart = middle - (combinedWidthOfFeature1WithFeature2 / 2);

            Double featureTextOffset = textRow2FromTop + blockHeight + featureText1.Height / 4;

            drawingContext.DrawText(licenseeText, new Point(licenseeAndYearLeftStart, 0));
            drawingContext.DrawText(yearText, new Point(licenseeAndYearLeftStart + licenseeText.Width, 0));
            drawingContext.DrawRectangle(Brushes.Black, null, new Rect(0, textRow2FromTop, bottomWidth, blockHeight));
            drawingContext.DrawText(featureText1, new Point(feature1AndFeature2LeftStart, featureTextOffset));
            drawingContext.DrawText(featureText2, new Point(feature1AndFeature2LeftStart + featureText1.Width, featureTextOffset));
        }
        textImageSource.Drawing = drawingVisual.Drawing;
        // The banner gets no back image and is not animated; with the camera on the +z side, only
        // its front is seen.
        GeometryModel3D bottomModel = CreateModel(textImageSource, null);
        bottomGroup.Children.Add(bottomModel);
    }

    private static Double DegreesToRadians(Double degrees) {
        return degrees * (Math.PI / 180);
    }

    /// <summary>
    /// Finds the camera z that fits a quad spanning x from -5 to 5. tan(90 - fov/2) times sqrt(5² +
    /// 5²) gives the distance from the quad, and 5 is subtracted because the quad sits at z = -5.
    /// With WPF's default 45-degree field of view, tan(67.5°) ≈ 2.414, times 7.071 gives ≈ 17.07,
    /// so the camera goes to z ≈ 12.07.
    /// </summary>
    private static Double BestFitDistanceFromObject(Double fieldOfView) {
        Double z_offset_absolute = Math.Abs(z_offset);
        Double viewHeight = Math.Sqrt(Math.Pow(x_offset_right, 2) + Math.Pow(x_offset_left, 2));
        Double fovInRadians = DegreesToRadians(90 - fieldOfView / 2);
        Double oppositeSide = Math.Tan(fovInRadians) * viewHeight;
        return (oppositeSide - z_offset_absolute); // allows for z_offset of models
    }

    private void InitializeCamera(Viewport3D view) {
        PerspectiveCamera camera = new PerspectiveCamera();
        camera.LookDirection = new Vector3D(0, 0, -1);
        // The camera keeps its default field of view, which also feeds the distance calculation.
        camera.Position = new Point3D(0, 0, BestFitDistanceFromObject(camera.FieldOfView));
        view.Camera = camera;
    }

    /// <summary>
    /// Encodes each bitmap into a BitmapImage and defers to the ImageSource overload; only the
    /// front is required.
    /// </summary>
    private GeometryModel3D CreateModel(Bitmap frontSideBitmap, Bitmap backSideBitmap) {
				if (frontSideBitmap == null) {
						throw new ArgumentNullException("frontSideBitmap");
				}

        ImageSource frontSideImage = BitmapImageFromBitmap(frontSideBitmap);
        ImageSource backSideImage = backSideBitmap != null? BitmapImageFromBitmap(backSideBitmap) : null;

        return CreateModel(frontSideImage, backSideImage);
    }

    private GeometryModel3D CreateModel(ImageSource frontSideImage, ImageSource backSideImage) {
				if (frontSideImage == null) {
						throw new ArgumentNullException("frontSideImage");
				}
      GeometryModel3D model = new GeometryModel3D();

        DiffuseMaterial sideOneMaterial = new DiffuseMaterial();
        ImageBrush frontImageBrush = new ImageBrush();
        frontImageBrush.ImageSource = frontSideImage;
        sideOneMaterial.Brush = frontImageBrush;
        model.Material = sideOneMaterial;

        // Without a back image the quad has no back material and disappears when turned away.
        if (backSideImage != null) {
            DiffuseMaterial sideTwoMaterial = new DiffuseMaterial();
            ImageBrush backImageBrush = new ImageBrush();
            backImageBrush.ImageSource = backSideImage;
            sideTwoMaterial.Brush = backImageBrush;
            model.BackMaterial = sideTwoMaterial;
        }

        // The quad is 10 units wide and 10 times this ratio tall: a 200 by 100 image gives a ratio
        // of 0.5 and corners at y = ±2.5, so the picture keeps its shape.
        Double imageHeightToWidthRatio = frontImageBrush.ImageSource.Height / frontImageBrush.ImageSource.Width;

        MeshGeometry3D mesh = new MeshGeometry3D();
        Point3DCollection positions = new Point3DCollection();
        positions.Add(new Point3D(x_offset_left, y_offset_top_factor * imageHeightToWidthRatio, z_offset));
        positions.Add(new Point3D(x_offset_right, y_offset_top_factor * imageHeightToWidthRatio, z_offset));
        positions.Add(new Point3D(x_offset_right, y_offset_bottom_factor * imageHeightToWidthRatio, z_offset));
        positions.Add(new Point3D(x_offset_left, y_offset_bottom_factor * imageHeightToWidthRatio, z_offset));

        mesh.Positions = positions;

        // Indices 3,2,0 and 2,1,0 wind counterclockwise as seen from +z, where the camera sits, so
        // Material is the side facing it.
        mesh.TriangleIndices.Add(3);
        mesh.TriangleIndices.Add(2);
        mesh.TriangleIndices.Add(0);

        mesh.TriangleIndices.Add(2);
        mesh.TriangleIndices.Add(1);
        mesh.TriangleIndices.Add(0);

        PointCollection texturesPoint = new PointCollection();
        // Texture point (0,0), the image's top-left, pairs with position 0, the top-left corner,
        // and so on around the quad, so the image stands upright.
        texturesPoint.Add(new Point(0, 0));
        texturesPoint.Add(new Point(1, 0));
        texturesPoint.Add(new Point(1, 1));
        texturesPoint.Add(new Point(0, 1));

        mesh.TextureCoordinates = texturesPoint;
        model.Geometry = mesh;

        return model;
    }

    private void AnimateModel(GeometryModel3D model) {
        AxisAngleRotation3D axisAngleRotation3D = new AxisAngleRotation3D();
        axisAngleRotation3D.Angle = 0;
        // The axis runs vertically through (0,0,-5), the quad's center, so the coin spins in place
        // rather than orbiting the origin.
        axisAngleRotation3D.Axis = new Vector3D(0, -1, 0);

        RotateTransform3D rotateTransform = new RotateTransform3D();
        rotateTransform.Rotation = axisAngleRotation3D ;
        rotateTransform.CenterX = 0.0;
        rotateTransform.CenterY = 0.0;
        rotateTransform.CenterZ = z_offset;
        model.Transform = rotateTransform;

        // The angle runs from 0 to 359 degrees over 5 seconds and restarts forever.
        DoubleAnimation doubleAnimation = new DoubleAnimation();
        doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
        doubleAnimation.From = 0;
        doubleAnimation.To = 359;
        doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(5));

        axisAngleRotation3D.BeginAnimation(AxisAngleRotation3D.AngleProperty, doubleAnimation);
    }

    private BitmapImage BitmapImageFromBitmap(Bitmap bitmap) {
        BitmapImage bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        MemoryStream memoryStream = new MemoryStream();
        // The bitmap is saved in its own format into a memory stream, which becomes the
        // BitmapImage's source.
        bitmap.Save(memoryStream, bitmap.RawFormat);
        bitmapImage.StreamSource = memoryStream;
        bitmapImage.EndInit();
        return bitmapImage;
    }

    private ImageSource ConvertToSplashCoinImageSource(ImageSource rawImage) {
        DrawingImage coinImageSource = new DrawingImage();
        coinImageSource.Drawing = ConvertToEllipseDrawing(rawImage);

        return coinImageSource;
    }

    private Drawing ConvertToEllipseDrawing(ImageSource innerImage) {
			// The image brush fills a 267 by 267 ellipse and a red pen 20 wide rims it, giving the
			// coin its round edge; image corners outside the ellipse are not drawn.
			return new GeometryDrawing(ConvertToBrush(innerImage), new System.Windows.Media.Pen(Brushes.Red, 20), new EllipseGeometry(new Rect(new Size(min_splash_width, min_splash_height))));
    }

    private Brush ConvertToBrush(ImageSource imageSource) {
        return new ImageBrush(imageSource);
    }
}
}
