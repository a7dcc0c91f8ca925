/*
 * Shows a textured mesh in a Viewport3D that the user turns through a TrackballDecorator, lit by
 * one white directional light and one gray ambient light. OnInitialized builds a first scene in
 * the field viewport. SetupViews later builds a fresh viewport from the current Bitmaps, swaps it
 * into the decorator and passes the shared camera and lights to Ctrl3D. Both paths wrap the first
 * bitmap around the mesh from Generate3DMesh and scale it by 8.
 */
namespace Lanviro.BRANOVEL {
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Lanviro;
using Bitmap = System.Drawing.Bitmap;
using Graphics = System.Drawing.Graphics;

public class GlobeContent : UserControl, ControllableModel3D {
	/// <summary>
	/// SetupViews replaces this viewport; the constructor puts the first instance into decor so the
	/// scene built in OnInitialized is shown.
	/// </summary>
	private Viewport3D topView = new Viewport3D();

	public Controller3D Ctrl3D {get;set;}
	public List<Bitmap> Bitmaps { get; set; }

	TrackballDecorator decor = new TrackballDecorator();

	DirectionalLight dirLight;
	AmbientLight ambLight;
	/// <summary>
	/// One camera is shared by every viewport this control builds, so SetupCamera and Ctrl3D act on
	/// whichever view is current.
	/// </summary>
	PerspectiveCamera camera = new PerspectiveCamera();

	public GlobeContent() {
		ClipToBounds = true;
		IsHitTestVisible = true;
	  decor.Content = topView;
		Background = Brushes.Transparent;
		BorderBrush = Brushes.Transparent;
		BorderThickness = new Thickness(1);

		Bitmaps = new List<Bitmap>();

		Content = decor;
	}

	protected override void OnInitialized(EventArgs e) {
		InitializeViews();
		base.OnInitialized(e);
	}

	public void SetupViews(Viewbox viewBox) {
		topView = new Viewport3D();
		InitializeCamera(topView);

		Model3DGroup topGroup = new Model3DGroup();
		dirLight = new DirectionalLight(Colors.White, new Vector3D(2, 3, 1));
		topGroup.Children.Add(dirLight);

		ambLight = new AmbientLight(Color.FromRgb(128, 128, 128));
		topGroup.Children.Add(ambLight);

		InitializeTopViewModel(topGroup);
		ModelVisual3D topModel = new ModelVisual3D();
		topModel.Content = topGroup;

		topView.Children.Add(topModel);
		decor.Content = topView;

		// Bitmaps has at least one entry here, since InitializeTopViewModel adds a 400 by 400
		// placeholder when it was empty.
		this.MinWidth = Bitmaps[0].Width;
		this.MinHeight = Bitmaps[0].Height;
		this.InvalidateVisual();

		if (Ctrl3D != null) {
			Ctrl3D.ResetPerspectiveCamera(camera);
			Ctrl3D.ResetDirectionLight(dirLight);
			Ctrl3D.ResetAmbientLight(ambLight);
		}
	}

	public void InitializeViews() {
		InitializeCamera(topView);

		Model3DGroup topGroup = new Model3DGroup();
		dirLight = new DirectionalLight(Colors.White, new Vector3D(2,3,1));
		ambLight = new AmbientLight(Color.FromRgb(128, 128, 128));
		topGroup.Children.Add(ambLight);
		topGroup.Children.Add(dirLight);

		InitializeTopViewModel(topGroup);
		ModelVisual3D topModel = new ModelVisual3D();
		topModel.Content = topGroup;

		topView.Children.Add(topModel);
	}

	private void InitializeTopViewModel(Model3DGroup topGroup) {

		int ct = 0;
		// The placeholder is added to Bitmaps itself, so later reads of Bitmaps[0] succeed.
		if (Bitmaps.Count == 0) {
			Bitmap b = new Bitmap(400, 400);
			using (Graphics g = Graphics.FromImage(b)) g.Clear(System.Drawing.Color.Beige);
			Bitmaps.Add(b);
		}
		// Only the first bitmap becomes a model: the counter reaches 2 on the second pass and the
		// loop stops.
		foreach (Bitmap bitmap in Bitmaps) {
			++ct;
			if (ct > 1)
				break;

			GeometryModel3D model = new GeometryModel3D();
			DiffuseMaterial material = new DiffuseMaterial();
			ImageBrush localImageBrush = new ImageBrush();
			localImageBrush.ImageSource = Util3D.UseBitmapForWPF(bitmap);
			material.Brush = localImageBrush;
			model.Material = material;
			// The same material on both sides keeps the texture visible on faces turned away from
			// the camera.
			model.BackMaterial = material;
			model.Geometry = Generate3DMesh();

			topGroup.Children.Add(model);
		}
		{
			// A uniform scale of 8 enlarges the mesh relative to the camera, which sits 30 units
			// from the origin.
			ScaleTransform3D scaleTransform = new ScaleTransform3D();
			double ratio = 8.0;
			scaleTransform.ScaleX = ratio;
			scaleTransform.ScaleY = ratio;
			scaleTransform.ScaleZ = ratio;
			topGroup.Transform = scaleTransform;
		}
	}

	/// <summary>
	/// Overridable, so a subclass can supply another mesh for the same texture and lighting.
	/// </summary>
	protected virtual Geometry3D Generate3DMesh() {
		Globe3D globe3d = new Globe3D();

		return globe3d.Mesh3DGeometry;
	}

	private void InitializeCamera(Viewport3D view) {
		// Position (-20,-10,20) plus this direction lands on the origin, so the camera aims at the
		// model's center.
		camera.LookDirection = new Vector3D(20, 10, -20);
		camera.UpDirection = new Vector3D(0, 1, 0);
		camera.NearPlaneDistance = 1;
		camera.Position = new System.Windows.Media.Media3D.Point3D(-20, -10, 20);
		camera.FieldOfView = 50;
		view.Camera = camera;
	}

	public void SetupCamera(double x, double y, double z) {
		camera.Position = new System.Windows.Media.Media3D.Point3D(x,y,z);
	}
	public void SetupDirectionLight(Double x, Double y, Double z, System.Windows.Media.Color color) {
		// dirLight is null until InitializeViews or SetupViews has run; calls before that change
		// nothing.
		if (dirLight != null) {
			dirLight.Direction = new Vector3D(x,y,z);
			dirLight.Color = color;
		}
	}
	public void SetupAmbientLight(System.Windows.Media.Color color) {
		if (ambLight != null) {
			ambLight.Color = color;
		}
	}

	public void ApplyTexture(bool? textureApp) {
	}
}
}
