using System.Windows.Media.Media3D;

namespace Lanviro.BRANOVEL
{
    /// <summary>
    /// Globe3D User Control
    /// </summary>
    public partial class Globe3D
    {
        public Globe3D()
        {
            InitializeComponent();
        }

        public Geometry3D Mesh3DGeometry
        {
            // Positions stay unrotated, since the rotation is the model's transform.
            get { return myModel3D.Geometry; }
        }
    }
}
