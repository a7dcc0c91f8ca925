namespace Lanviro.BRANOVEL
{
    using System.Windows.Media.Media3D;

    /// <summary>
    /// The mailbox card: the globe view with the flat mesh of Other3D in place of the sphere
    /// </summary>
    public class Other3DContent : GlobeContent
    {
        /// <summary>
        /// mesh declared in other3d.xaml
        /// </summary>
        /// <returns></returns>
        protected override Geometry3D Generate3DMesh()
        {
            return new Other3D().Mesh3DGeometry;
        }
    }
}
