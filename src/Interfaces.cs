namespace Lanviro.BRANOVEL
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using Bitmap = System.Drawing.Bitmap;

    /// <summary>
    /// Generic interface for ControllableModel3D, the Template of 3D to adapt to our 3D camera control panel
    /// </summary>
    public interface ControllableModel3D
    {
        /// <summary>
        /// Texture image mapping list
        /// One or more bitmap files is mapped to a specific instance of 3d model object's surface
        /// </summary>
        List<Bitmap> Bitmaps { get; set; }

        /// <summary>
        /// Controller for 3D perspective camera and Diffusing Light for 3d mode,
        /// by use camera controller, we can amplify, shrink, up rotate 3d mode, as well as rotate camera and light source to differnet orientations
        /// </summary>
        Controller3D Ctrl3D { get; set; }

        /// <summary>
        /// Apply new texture and re-building 3D model to viewport
        /// </summary>
        /// <param name="textureApp">new texture value</param>
        void ApplyTexture(bool? textureApp);

        /// <summary>
        /// Setup 3d viewport
        /// </summary>
        /// <param name="viewBox">Viewport3D controller box</param>
        void SetupViews(Viewbox viewBox);

        /// <summary>
        /// Set up camera position, rotation orientation
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        void SetupCamera(double x, double y, double z);

        /// <summary>
        /// Set up light source strength, direction, rotation degree
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="color"></param>
        void SetupDirectionLight(double x, double y, double z, Color color);


        /// <summary>
        /// Set up ambient light
        /// </summary>
        /// <param name="color"></param>
        void SetupAmbientLight(Color color);
    }

    /// <summary>
    /// Display mode enum value
    /// </summary>
    public enum ViewMode
    {
        /// <summary>
        /// Solid is member 0, so a ViewMode that is never assigned reads as Solid.
        /// </summary>
        Solid,
        Wireframe
    }

    /// <summary>
    /// Built-in 3D model shown by Controller3D
    /// </summary>
    public enum Model3DTypes
    {
        /// <summary>
        /// Cube is member 0, so an unassigned Model3DTypes value means Cube. Adding or reordering
        /// members changes the stored numeric values.
        /// </summary>
        Cube,
        MailBox,
        Globe
    }
}
