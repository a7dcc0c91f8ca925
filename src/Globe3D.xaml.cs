using System;
using System.Windows;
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

            // a sphere of radius 1: u runs along the longitude, v from the north pole (0) to the south pole (1)
            MeshGeometry3D mesh = (MeshGeometry3D)myModel3D.Geometry;
            const int slices = 32, stacks = 16;
            for (int stack = 0; stack <= stacks; stack++)
            {
                double fromPole = Math.PI * stack / stacks;
                for (int slice = 0; slice <= slices; slice++)
                {
                    double longitude = 2 * Math.PI * slice / slices;
                    mesh.Positions.Add(new Point3D(Math.Sin(fromPole) * Math.Cos(longitude), Math.Cos(fromPole), -Math.Sin(fromPole) * Math.Sin(longitude)));
                    mesh.TextureCoordinates.Add(new Point((double)slice / slices, (double)stack / stacks));
                    if (stack < stacks && slice < slices)
                    {
                        // two triangles to the next stack and slice, wound so their fronts face outwards
                        int top = stack * (slices + 1) + slice, bottom = top + slices + 1;
                        foreach (int index in new[] { top, bottom, top + 1, top + 1, bottom, bottom + 1 })
                            mesh.TriangleIndices.Add(index);
                    }
                }
            }
        }

        public Geometry3D Mesh3DGeometry
        {
            // Positions stay unrotated, since the rotation is the model's transform.
            get { return myModel3D.Geometry; }
        }
    }
}
