/*
 * A WPF window that hosts an interchangeable 3D content control in viewbox. It lets the user move
 * the camera, steer the directional light and recolour both lights, then snapshot the rendered
 * view as a Bitmap. Either InitializeBitmaps overload places the content and hands it the bitmaps;
 * SetupControllers then links the content back to this window and wires the sliders. Slider
 * changes flow through the Update methods into the content, while the Reset methods copy a camera
 * or light into the controls under ignoreControlChange, so those writes are not pushed back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using Color = System.Windows.Media.Color;
using Rectangle = System.Drawing.Rectangle;
using PerspectiveCamera = System.Windows.Media.Media3D.PerspectiveCamera;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.IO;
using Lanviro;

namespace Lanviro.BRANOVEL
{
  /// <summary>
  /// Interaction logic for 3dcontroller.xaml
  /// </summary>
  public partial class Controller3D : Window
  {
    /// <summary>
    /// Filled by cmdSaveAsNewLayer_click just before Output is raised, so Output listeners read the
    /// snapshot here.
    /// </summary>
    public Bitmap ResultBitmap;
    /// <summary>
    /// While true, the Update methods skip forwarding, so slider writes made by the Reset methods
    /// stay local.
    /// </summary>
    bool ignoreControlChange;

    /// <summary>
    /// Backing delegates for the Output and TextureRefresh events; raised only when non-null.
    /// </summary>
    private EventHandler outputListerns;
    private EventHandler textureRefreshListerns;

    public Controller3D()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Modal: returns the ShowDialog result.
    /// </summary>
    public bool? Show(List<Bitmap> bitmaps, Model3DTypes model3DType)
    {
      InitializeBitmaps(bitmaps, model3DType);

      return this.ShowDialog();
    }

    /// <summary>
    /// Modeless: the window opens and true is returned at once, whatever the user later does.
    /// </summary>
    public bool? Show(List<Bitmap> bitmaps, string xamlFile)
    {
      InitializeBitmaps(bitmaps, xamlFile);

      this.Show();

      return true;
    }

    #region Output event
    /// <summary>
    /// Occurs when user about to output its result
    /// </summary>    
    public event EventHandler Output
    {
      add
      {
        outputListerns += value;
      }

      remove
      {
        outputListerns -= value;
      }
    }
    #endregion

    #region TextureRefresh event
    /// <summary>
    /// Occurs when user about to ask for new textures
    /// </summary>    
    public event EventHandler TextureRefresh
    {
      add
      {
        textureRefreshListerns += value;
      }

      remove
      {
        textureRefreshListerns -= value;
      }
    }
    #endregion

    /// <summary>
    /// The content must be assigned before SetupControllers and the casts below, because they all
    /// act on viewbox.Child.
    /// </summary>
    public void InitializeBitmaps(List<Bitmap> bitmaps, string xamlFile)
    {
      TextureCheckbox.Visibility = Visibility.Visible;
      ReloadBt.Visibility = Visibility.Visible;
      // Only this overload shows the texture checkbox and reload button, since its content is
      // built from a XAML file.
      viewbox.Child = new Custom3DContent(xamlFile);


      SetupControllers();
      ((ControllableModel3D)viewbox.Child).Bitmaps = bitmaps;
      ((ControllableModel3D)viewbox.Child).SetupViews(viewbox);
    }

    public void InitializeBitmaps(List<Bitmap> bitmaps, Model3DTypes model3DType)
    {
      TextureCheckbox.Visibility = Visibility.Hidden;
      ReloadBt.Visibility = Visibility.Hidden;
      // Only MailBox and Globe choose new content; any other value leaves viewbox.Child unchanged.
      switch (model3DType)
      {
        case Model3DTypes.MailBox:
          viewbox.Child = new Other3DContent();
          break;
        case Model3DTypes.Globe:
          viewbox.Child = new GlobeContent();
          break;
      }

      SetupControllers();
      ((ControllableModel3D)viewbox.Child).Bitmaps = bitmaps;
      ((ControllableModel3D)viewbox.Child).SetupViews(viewbox);
    }

    /// <summary>
    /// Text is appended with +=, so each call adds another copy of the two instruction lines.
    /// </summary>
    public void SetupControllers()
    {
      ((ControllableModel3D)viewbox.Child).Ctrl3D = this;
      instructionTextBox.Text += "\n\n" + LanviroSetup.Translate("Click left button and Drag the mouse to rotate the 3D object.");
      instructionTextBox.Text += "\n\n" + LanviroSetup.Translate("Click right button and Drag the mouse to zoom  the 3D object.");
      ambientLightText.Text = LanviroSetup.Translate(ambientLightText.Text);
      directionLightText.Text = LanviroSetup.Translate(directionLightText.Text);
      cmdCreateNewLayer.Content = LanviroSetup.Translate(cmdCreateNewLayer.Content as string);
      cmdCancel.Content = LanviroSetup.Translate(cmdCancel.Content as string);
      TextureCheckbox.Content = LanviroSetup.Translate(TextureCheckbox.Content as string);
      ReloadBt.Content = LanviroSetup.Translate(ReloadBt.Content as string);
      lightGB.Header = LanviroSetup.Translate(lightGB.Header as string);
      cameraGB.Header = LanviroSetup.Translate(cameraGB.Header as string);

      // Defaults are written before the handlers are attached, so they do not trigger
      // UpdateCamera; the content only gets (-20, 20, 20) through its own setup or a later slider
      // move.
      camera_x.Value = -20;
      camera_y.Value = 20;
      camera_z.Value = 20;
      camera_x.ValueChanged += Camera_ValueChanged;
      camera_y.ValueChanged += Camera_ValueChanged;
      camera_z.ValueChanged += Camera_ValueChanged;
      TextureCheckbox.Click += TextureCheckbox_Click;

      light_x.ValueChanged += Light_DirectionValueChanged;
      light_y.ValueChanged += Light_DirectionValueChanged;
      light_z.ValueChanged += Light_DirectionValueChanged;
    }

    /// <summary>
    /// IsChecked is a nullable bool and is passed on unchanged.
    /// </summary>
    void TextureCheckbox_Click(object sender, RoutedEventArgs e)
    {

      ((ControllableModel3D)viewbox.Child).ApplyTexture(TextureCheckbox.IsChecked);
    }

    void Camera_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      UpdateCamera();
    }

    void Light_DirectionValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      UpdateDirectionLight();
    }

    /// <summary>
    /// Each slider write raises ValueChanged; the flag keeps UpdateCamera from sending the partly
    /// updated position back.
    /// </summary>
    public void ResetPerspectiveCamera(PerspectiveCamera camera)
    {
      ignoreControlChange = true;
      camera_x.Value = camera.Position.X;
      camera_y.Value = camera.Position.Y;
      camera_z.Value = camera.Position.Z;
      ignoreControlChange = false;
    }

    public void ResetDirectionLight(System.Windows.Media.Media3D.DirectionalLight dirLight)
    {
      ignoreControlChange = true;
      light_x.Value = dirLight.Direction.X;
      light_y.Value = dirLight.Direction.Y;
      light_z.Value = dirLight.Direction.Z;
      // Replacing the swatch brush raises no slider event; UpdateDirectionLight later reads this
      // brush's colour.
      directionLightColor.Fill = new System.Windows.Media.SolidColorBrush(dirLight.Color);
      ignoreControlChange = false;
    }

    public void ResetAmbientLight(System.Windows.Media.Media3D.AmbientLight ambLight)
    {
      // A null ambient light leaves the swatch as it is.
      if (ambLight != null)
      {
        ignoreControlChange = true;
        ambientLightColor.Fill = new System.Windows.Media.SolidColorBrush(ambLight.Color);
        ignoreControlChange = false;
      }
    }

    public void UpdateCamera()
    {
      if (!ignoreControlChange)
        ((ControllableModel3D)viewbox.Child).SetupCamera(camera_x.Value, camera_y.Value, camera_z.Value);
    }

    public void UpdateDirectionLight()
    {
      if (!ignoreControlChange)
        ((ControllableModel3D)viewbox.Child).SetupDirectionLight(light_x.Value, light_y.Value, light_z.Value, ((System.Windows.Media.SolidColorBrush)directionLightColor.Fill).Color);
    }

    public void UpdateAmbientLight()
    {
      if (!ignoreControlChange)
        ((ControllableModel3D)viewbox.Child).SetupAmbientLight(((System.Windows.Media.SolidColorBrush)ambientLightColor.Fill).Color);
    }

    /// <summary>
    /// Raised with null event arguments; new bitmaps arrive through RefreshTexture.
    /// </summary>
    public void cmdReload_click(object sender, RoutedEventArgs e)
    {
      if (textureRefreshListerns != null)
        textureRefreshListerns(this, null);
    }

    public void cmdCancel_click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    public void cmdSaveAsNewLayer_click(object sender, RoutedEventArgs e)
    {
      // Renders the content at its current ActualWidth by ActualHeight at 96 DPI, so a 400 by 300
      // view yields a 400 by 300 image. It is PNG-encoded into mm, then decoded into a GDI+
      // Bitmap.
      using (MemoryStream mm = new MemoryStream())
      {
        System.Windows.Media.Imaging.RenderTargetBitmap viewBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap((int)((System.Windows.Controls.UserControl)viewbox.Child).ActualWidth, (int)((System.Windows.Controls.UserControl)viewbox.Child).ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
        viewBitmap.Render(viewbox.Child);
        System.Windows.Media.Imaging.PngBitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(viewBitmap));
        encoder.Save(mm);

        // A Bitmap reads its stream for as long as it lives, so it gets a copy that outlives mm.
        ResultBitmap = new Bitmap(new MemoryStream(mm.ToArray()));

        // Listeners run inside the using block, before mm is disposed.
        if (outputListerns != null)
          outputListerns(this, null);
      }
    }

    private void AmbientLightColorChange(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // The WPF colour is converted channel by channel, alpha included, into the System.Drawing
      // colour the WinForms dialog uses, and converted back the same way on OK.
      ColorDialog d = new ColorDialog();
      Color color = ((System.Windows.Media.SolidColorBrush)ambientLightColor.Fill).Color;
      d.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
      if (LanviroSetup.CustomColors != null)
        d.CustomColors = LanviroSetup.CustomColors;
      if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        // Custom colours are kept in LanviroSetup so both colour pickers share them; Cancel
        // changes nothing.
        LanviroSetup.CustomColors = d.CustomColors;
        ambientLightColor.Fill = new System.Windows.Media.SolidColorBrush(Color.FromArgb(d.Color.A, d.Color.R, d.Color.G, d.Color.B));
        UpdateAmbientLight();
      }
    }

    private void DirectionLightColorChange(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      ColorDialog d = new ColorDialog();
      Color color = ((System.Windows.Media.SolidColorBrush)directionLightColor.Fill).Color;
      d.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
      if (LanviroSetup.CustomColors != null)
        d.CustomColors = LanviroSetup.CustomColors;

      // On OK the shared custom colours are stored, the swatch is replaced and the new colour is
      // forwarded.
      if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        LanviroSetup.CustomColors = d.CustomColors;
        directionLightColor.Fill = new System.Windows.Media.SolidColorBrush(Color.FromArgb(d.Color.A, d.Color.R, d.Color.G, d.Color.B));
        UpdateDirectionLight();
      }
    }

    /// <summary>
    /// Bitmaps are always replaced, but the texture is reapplied only when the checkbox is checked;
    /// a null or false state just stores them.
    /// </summary>
    public void RefreshTexture(List<Bitmap> bitmaps)
    {
      ((ControllableModel3D)viewbox.Child).Bitmaps = bitmaps;
      if (TextureCheckbox.IsChecked == true)
        ((ControllableModel3D)viewbox.Child).ApplyTexture(true);
    }

  }
}
