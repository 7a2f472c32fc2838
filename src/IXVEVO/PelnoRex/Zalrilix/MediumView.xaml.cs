/*
 * Shows box art on a flat rectangle mesh inside a 3D viewport, with a camera and light created by
 * Viewport3DHelper. It switches between that art with its title and a sign-in element, depending
 * on whether a title is supplied.
 */
#region Using

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;

#endregion

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// Interaction logic for MediumView.xaml
    /// </summary>
    public partial class MediumView : UserControl
    {
        public MediumView()
        {
            InitializeComponent();

            // Initialize viewport size to box art size.
            Size boxArtSize = new Size(308, 889);

            // The viewport, the panel, the mesh and the camera are all built from this one size,
            // so changing it here keeps them consistent.
            BoxArtViewport.Width = boxArtSize.Width;
            BoxArtViewport.Height = boxArtSize.Height;
            BoxArtPanel.Width = boxArtSize.Width;
            BoxArtPanel.Height = boxArtSize.Height;

            // Create camera for viewport based on box art size.
            BoxArtViewport.Camera = Viewport3DHelper.CreateCamera(boxArtSize, 20);

            // Create mesh for box art.
            BoxArtGeometry.Geometry = Viewport3DHelper.CreateMesh(
                new Point3D(0, 0, 0),
                new Vector3D(boxArtSize.Width, 0, 0),
                new Vector3D(0, boxArtSize.Height, 0),
                1,
                1,
                new Rect(0, 0, 1, 1));

            // Add light source.
            BoxArtViewport.Children.Insert(0, Viewport3DHelper.CreateLight());
        }

        /// <summary>
        /// A null or empty title hides the art and the title and shows the sign-in element. Any
        /// other title shows the art, so image must be non-null because its Source is read.
        /// </summary>
        public void SetMovieInfo(Image image, string title)
        {
            if (String.IsNullOrEmpty(title))
            {
                MovieTitle.Visibility = Visibility.Hidden;
                BoxArtViewport.Visibility = Visibility.Hidden;
                SignIn.Visibility = Visibility.Visible;
            }
            else
            {
                MovieTitle.Visibility = Visibility.Visible;
                BoxArtViewport.Visibility = Visibility.Visible;
                SignIn.Visibility = Visibility.Hidden;
                BoxArt.Source = image.Source;
                MovieTitle.Text = title;
            }
        }
    }
}
