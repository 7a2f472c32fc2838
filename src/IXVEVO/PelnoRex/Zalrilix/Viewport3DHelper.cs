using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// Builds the camera, mesh and light through which the box art is drawn in 3D.
    /// </summary>
    public static class Viewport3DHelper
    {
        /// <summary>
        /// A perspective camera looking down the Z axis that frames a plane of the given size
        /// lying at the origin, from (0,0,0) to (width,height,0), across its horizontal field of
        /// view in degrees.
        /// </summary>
        public static PerspectiveCamera CreateCamera(Size size, double fieldOfView)
        {
            double distance = (size.Width / 2) / System.Math.Tan(fieldOfView * System.Math.PI / 360);

            PerspectiveCamera camera = new PerspectiveCamera();
            camera.Position = new Point3D(size.Width / 2, size.Height / 2, distance);
            camera.LookDirection = new Vector3D(0, 0, -1);
            camera.UpDirection = new Vector3D(0, 1, 0);
            camera.FieldOfView = fieldOfView;
            return camera;
        }

        /// <summary>
        /// A grid of columns by rows quads spanning widthVector and heightVector from origin,
        /// facing +Z. The texture is laid across textureBounds with its top at the end of
        /// heightVector.
        /// </summary>
        public static MeshGeometry3D CreateMesh(Point3D origin, Vector3D widthVector, Vector3D heightVector, int columns, int rows, Rect textureBounds)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();

            for (int row = 0; row <= rows; row++)
            {
                for (int column = 0; column <= columns; column++)
                {
                    double u = (double)column / columns;
                    double v = (double)row / rows;
                    mesh.Positions.Add(origin + widthVector * u + heightVector * v);
                    mesh.TextureCoordinates.Add(new Point(textureBounds.Left + textureBounds.Width * u, textureBounds.Bottom - textureBounds.Height * v));
                }
            }

            // Two counter-clockwise triangles a quad, so the front face points at the camera.
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    int bottomLeft = row * (columns + 1) + column;
                    int topLeft = bottomLeft + columns + 1;

                    mesh.TriangleIndices.Add(bottomLeft);
                    mesh.TriangleIndices.Add(bottomLeft + 1);
                    mesh.TriangleIndices.Add(topLeft + 1);

                    mesh.TriangleIndices.Add(bottomLeft);
                    mesh.TriangleIndices.Add(topLeft + 1);
                    mesh.TriangleIndices.Add(topLeft);
                }
            }

            return mesh;
        }

        /// <summary>
        /// A white ambient light, so the box art shows in its own colours.
        /// </summary>
        public static ModelVisual3D CreateLight()
        {
            ModelVisual3D light = new ModelVisual3D();
            light.Content = new AmbientLight(Colors.White);
            return light;
        }
    }
}
