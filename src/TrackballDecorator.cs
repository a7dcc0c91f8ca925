namespace Lanviro.BRANOVEL
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Holds a Viewport3D and turns its camera about the scene's origin with the mouse:
    /// drag with the left button held to rotate, with the right button held to zoom
    /// </summary>
    public class TrackballDecorator : Border
    {
        private ScaleTransform3D scale = new ScaleTransform3D();
        private QuaternionRotation3D rotation = new QuaternionRotation3D();
        private Transform3DGroup transform = new Transform3DGroup();
        private Point previous;

        public TrackballDecorator()
        {
            // a transparent background lets the empty parts catch the mouse too
            this.Background = Brushes.Transparent;
            transform.Children.Add(scale);
            transform.Children.Add(new RotateTransform3D(rotation));
        }

        /// <summary>
        /// The viewport whose camera is turned and zoomed
        /// </summary>
        public UIElement Content
        {
            get { return Child; }
            set
            {
                Child = value;
                AttachTransform();
            }
        }

        /// <summary>
        /// Sets the kept transform on the current viewport's camera, so the camera's own Position stays
        /// what the sliders say and the turn and zoom apply to a new viewport too
        /// </summary>
        private void AttachTransform()
        {
            Viewport3D viewport = Child as Viewport3D;
            if (viewport != null && viewport.Camera != null && !viewport.Camera.IsFrozen)
                viewport.Camera.Transform = transform;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            AttachTransform();
            previous = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released)
                ReleaseMouseCapture();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured)
                return;

            Point current = e.GetPosition(this);
            Vector delta = current - previous;
            previous = current;
            if (e.LeftButton == MouseButtonState.Pressed)
                Rotate(delta);
            else if (e.RightButton == MouseButtonState.Pressed)
                Zoom(delta.Y);
        }

        /// <summary>
        /// A drag across the whole control turns the view by half a turn; the camera turns the other way
        /// so the model follows the mouse
        /// </summary>
        /// <param name="delta"></param>
        private void Rotate(Vector delta)
        {
            Vector3D look = new Vector3D(0, 0, -1);
            Vector3D up = new Vector3D(0, 1, 0);
            Viewport3D viewport = Child as Viewport3D;
            ProjectionCamera camera = viewport == null ? null : viewport.Camera as ProjectionCamera;
            if (camera != null)
            {
                look = camera.LookDirection;
                up = camera.UpDirection;
            }

            Matrix3D turned = Matrix3D.Identity;
            turned.Rotate(rotation.Quaternion);
            Vector3D screenUp = turned.Transform(up);
            Vector3D screenRight = Vector3D.CrossProduct(turned.Transform(look), screenUp);
            double size = Math.Max(Math.Max(ActualWidth, ActualHeight), 1);

            Quaternion turn = new Quaternion(screenUp, -180 * delta.X / size) * new Quaternion(screenRight, -180 * delta.Y / size);
            rotation.Quaternion = turn * rotation.Quaternion;
        }

        /// <summary>
        /// Dragging up brings the camera nearer to the origin, dragging down takes it farther
        /// </summary>
        /// <param name="deltaY"></param>
        private void Zoom(double deltaY)
        {
            double factor = Math.Exp(deltaY / Math.Max(ActualHeight, 1));
            scale.ScaleX *= factor;
            scale.ScaleY *= factor;
            scale.ScaleZ *= factor;
        }
    }
}
