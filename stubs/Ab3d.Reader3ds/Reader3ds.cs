// Stand-in for the commercial Ab3d.Reader3ds 3DS reader, which no package registry serves here.
// Written from what PTB3DWIN's Custom3DContent calls: it reads the meshes, materials and cameras
// of a .3ds file into WPF 3D models.
namespace Ab3d
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Reads a .3ds file into a Model3DGroup, its materials and its cameras
    /// </summary>
    public class Reader3ds
    {
        /// <summary>
        /// One mesh object of the file, kept until all materials are read
        /// </summary>
        private class MeshObject
        {
            public Point3DCollection Positions = new Point3DCollection();
            public PointCollection TextureCoordinates = new PointCollection();
            public List<int> Faces = new List<int>();
            public List<KeyValuePair<string, List<int>>> FaceMaterials = new List<KeyValuePair<string, List<int>>>();
        }

        private string folder;
        private List<MeshObject> meshes;
        private string materialName;
        private Color diffuseColor;
        private string mapFile;

        public Reader3ds()
        {
            ImportCameras = true;
            Materials = new Dictionary<string, Material>();
            Cameras = new List<PerspectiveCamera>();
        }

        /// <summary>
        /// Whether the cameras of the file are read; true unless set false
        /// </summary>
        public bool ImportCameras { get; set; }

        /// <summary>
        /// The file's materials by name
        /// </summary>
        public Dictionary<string, Material> Materials { get; private set; }

        /// <summary>
        /// The file's cameras in the order read
        /// </summary>
        public List<PerspectiveCamera> Cameras { get; private set; }

        /// <summary>
        /// All models of the last file read
        /// </summary>
        public Model3DGroup RootModel3DGroup { get; private set; }

        /// <summary>
        /// The viewport the last file was read into
        /// </summary>
        public Viewport3D TargetViewport { get; private set; }

        /// <summary>
        /// Reads the file, adds its models to the viewport and, when the file holds a camera, makes the
        /// first one the viewport's camera
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="viewport"></param>
        /// <returns>RootModel3DGroup</returns>
        public Model3DGroup ReadFile(string fileName, Viewport3D viewport)
        {
            folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            meshes = new List<MeshObject>();
            Materials = new Dictionary<string, Material>();
            Cameras = new List<PerspectiveCamera>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                ReadChunks(reader, reader.BaseStream.Length);
            }

            RootModel3DGroup = new Model3DGroup();
            Material grey = new DiffuseMaterial(new SolidColorBrush(Colors.LightGray));
            foreach (MeshObject mesh in meshes)
            {
                bool[] named = new bool[mesh.Faces.Count / 3];
                foreach (KeyValuePair<string, List<int>> faceMaterial in mesh.FaceMaterials)
                {
                    Material material;
                    if (!Materials.TryGetValue(faceMaterial.Key, out material))
                        material = grey;
                    AddModel(mesh, faceMaterial.Value, material);
                    foreach (int face in faceMaterial.Value)
                        named[face] = true;
                }

                List<int> rest = new List<int>();
                for (int face = 0; face < named.Length; face++)
                {
                    if (!named[face])
                        rest.Add(face);
                }
                if (rest.Count > 0)
                    AddModel(mesh, rest, grey);
            }

            ModelVisual3D visual = new ModelVisual3D();
            visual.Content = RootModel3DGroup;
            viewport.Children.Add(visual);
            TargetViewport = viewport;
            if (Cameras.Count > 0)
                viewport.Camera = Cameras[0];
            return RootModel3DGroup;
        }

        /// <summary>
        /// The mesh whose chunks are being read
        /// </summary>
        private MeshObject CurrentMesh
        {
            get { return meshes[meshes.Count - 1]; }
        }

        private void AddModel(MeshObject mesh, List<int> faces, Material material)
        {
            MeshGeometry3D geometry = new MeshGeometry3D();
            geometry.Positions = mesh.Positions;
            if (mesh.TextureCoordinates.Count == mesh.Positions.Count)
                geometry.TextureCoordinates = mesh.TextureCoordinates;
            foreach (int face in faces)
            {
                geometry.TriangleIndices.Add(mesh.Faces[face * 3]);
                geometry.TriangleIndices.Add(mesh.Faces[face * 3 + 1]);
                geometry.TriangleIndices.Add(mesh.Faces[face * 3 + 2]);
            }
            RootModel3DGroup.Children.Add(new GeometryModel3D(geometry, material));
        }

        /// <summary>
        /// Reads the chunks up to the end position; a chunk that is not read is skipped by its length
        /// </summary>
        private void ReadChunks(BinaryReader reader, long end)
        {
            while (reader.BaseStream.Position + 6 <= end)
            {
                long start = reader.BaseStream.Position;
                ushort id = reader.ReadUInt16();
                uint length = reader.ReadUInt32();
                if (length < 6)
                    throw new InvalidDataException("3DS chunk " + id.ToString("X4") + " is shorter than its header");
                long chunkEnd = start + length;
                switch (id)
                {
                    case 0x4D4D: // main
                    case 0x3D3D: // editor
                    case 0xA020: // diffuse colour
                    case 0xA200: // texture map
                        ReadChunks(reader, chunkEnd);
                        break;
                    case 0x4000: // named object
                        ReadString(reader);
                        ReadChunks(reader, chunkEnd);
                        break;
                    case 0x4100: // mesh
                        meshes.Add(new MeshObject());
                        ReadChunks(reader, chunkEnd);
                        break;
                    case 0x4110: // vertices
                        for (int count = reader.ReadUInt16(); count > 0; count--)
                            CurrentMesh.Positions.Add(ReadPoint(reader));
                        break;
                    case 0x4120: // faces, then their material lists
                        for (int count = reader.ReadUInt16(); count > 0; count--)
                        {
                            CurrentMesh.Faces.Add(reader.ReadUInt16());
                            CurrentMesh.Faces.Add(reader.ReadUInt16());
                            CurrentMesh.Faces.Add(reader.ReadUInt16());
                            reader.ReadUInt16(); // edge flags
                        }
                        ReadChunks(reader, chunkEnd);
                        break;
                    case 0x4130: // faces of one material
                        string name = ReadString(reader);
                        List<int> faces = new List<int>();
                        for (int count = reader.ReadUInt16(); count > 0; count--)
                            faces.Add(reader.ReadUInt16());
                        CurrentMesh.FaceMaterials.Add(new KeyValuePair<string, List<int>>(name, faces));
                        break;
                    case 0x4140: // texture coordinates; 3DS counts v upwards, WPF downwards
                        for (int count = reader.ReadUInt16(); count > 0; count--)
                            CurrentMesh.TextureCoordinates.Add(new Point(reader.ReadSingle(), 1 - reader.ReadSingle()));
                        break;
                    case 0xAFFF: // material
                        materialName = "";
                        diffuseColor = Colors.LightGray;
                        mapFile = null;
                        ReadChunks(reader, chunkEnd);
                        Materials[materialName] = CreateMaterial();
                        break;
                    case 0xA000: // material name
                        materialName = ReadString(reader);
                        break;
                    case 0x0011: // colour as bytes
                        diffuseColor = Color.FromRgb(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
                        break;
                    case 0x0010: // colour as floats
                        diffuseColor = Color.FromRgb(ToByte(reader.ReadSingle()), ToByte(reader.ReadSingle()), ToByte(reader.ReadSingle()));
                        break;
                    case 0xA300: // texture map file name
                        mapFile = ReadString(reader);
                        break;
                    case 0x4700: // camera
                        if (ImportCameras)
                            Cameras.Add(ReadCamera(reader));
                        break;
                }
                reader.BaseStream.Position = chunkEnd;
            }
        }

        private Material CreateMaterial()
        {
            string path = mapFile == null ? null : Path.Combine(folder, mapFile);
            if (path != null && File.Exists(path))
            {
                ImageBrush brush = new ImageBrush(new BitmapImage(new Uri(path)));
                // texture coordinates are absolute, and repeat the map outside 0..1
                brush.ViewportUnits = BrushMappingMode.Absolute;
                brush.TileMode = TileMode.Tile;
                return new DiffuseMaterial(brush);
            }
            return new DiffuseMaterial(new SolidColorBrush(diffuseColor));
        }

        private static PerspectiveCamera ReadCamera(BinaryReader reader)
        {
            Point3D position = ReadPoint(reader);
            Point3D target = ReadPoint(reader);
            reader.ReadSingle(); // bank angle
            float lens = reader.ReadSingle();

            PerspectiveCamera camera = new PerspectiveCamera();
            camera.Position = position;
            camera.LookDirection = target - position;
            camera.UpDirection = new Vector3D(0, 1, 0);
            // the lens is a focal length in millimetres on 36 mm wide film
            camera.FieldOfView = 2 * Math.Atan(18 / lens) * 180 / Math.PI;
            return camera;
        }

        /// <summary>
        /// Reads a point of the Z-up file as a point of WPF's Y-up space
        /// </summary>
        private static Point3D ReadPoint(BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            return new Point3D(x, z, -y);
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(255 * Math.Max(0, Math.Min(1, value)));
        }

        private static string ReadString(BinaryReader reader)
        {
            List<byte> bytes = new List<byte>();
            for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                bytes.Add(b);
            return Encoding.Default.GetString(bytes.ToArray());
        }
    }
}
