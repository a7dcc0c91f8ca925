/*
 * A user control whose only addition is read-only access to the geometry of its myModel3D element.
 */
using System.Windows.Markup;
using System.Windows.Media.Media3D;

namespace Lanviro.BRANOVEL
{
  /// <summary>
  /// Interaction logic for Other3D.xaml
  /// </summary>
  public partial class Other3D : System.Windows.Controls.UserControl
  {
    public Other3D()
    {
      InitializeComponent();
    }

    public Geometry3D Mesh3DGeometry
    {
      get
      {
        return myModel3D.Geometry;
      }
    }
  }
}
