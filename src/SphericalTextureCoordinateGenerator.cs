namespace PF.ImageProcess
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Makes texture coordinates for a mesh that has none, so that a bitmap wraps once around it
    /// </summary>
    public class SphericalTextureCoordinateGenerator
    {
        /// <summary>
        /// One texture coordinate per position: seen from the centre of the mesh's bounds, the longitude
        /// about the direction gives u and the latitude against it gives v, both from 0 to 1
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="direction">the polar axis</param>
        /// <returns></returns>
        public PointCollection Convert(MeshGeometry3D mesh, Vector3D direction)
        {
            Rect3D bounds = mesh.Bounds;
            Point3D centre = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);

            Vector3D pole = direction;
            pole.Normalize();
            // two axes across the pole, from which the longitude is measured
            Vector3D across = Vector3D.CrossProduct(pole, Math.Abs(pole.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0));
            across.Normalize();
            Vector3D across2 = Vector3D.CrossProduct(pole, across);

            PointCollection coordinates = new PointCollection(mesh.Positions.Count);
            foreach (Point3D position in mesh.Positions)
            {
                Vector3D v = position - centre;
                double length = v.Length;
                double latitude = length == 0 ? Math.PI / 2 : Math.Acos(Math.Max(-1, Math.Min(1, Vector3D.DotProduct(v, pole) / length)));
                double longitude = Math.Atan2(Vector3D.DotProduct(v, across2), Vector3D.DotProduct(v, across));
                coordinates.Add(new Point((longitude + Math.PI) / (2 * Math.PI), latitude / Math.PI));
            }
            return coordinates;
        }
    }
}
