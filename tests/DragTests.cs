/*
 * Checks that the launcher window follows a left-button drag and ignores a right-button one, by
 * calling its protected mouse handlers from a subclass without showing it.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace GalleDex.Tests
{
    public class DragTests
    {
        /// <summary>
        /// The launcher window, dragged by its mouse events without being shown
        /// </summary>
        private class DraggedWindow : GalleDex
        {
            public void Drag(MouseButtons button)
            {
                OnMouseDown(new MouseEventArgs(button, 1, 10, 10, 0));
                OnMouseMove(new MouseEventArgs(button, 0, 40, 30, 0));
            }
        }

        [Fact]
        public void LeftButtonDragMovesWindowByMouseTravel()
        {
            using (DraggedWindow window = new DraggedWindow())
            {
                window.Location = new Point(100, 100);
                window.Drag(MouseButtons.Left);
                // Press at (10,10), then move to (40,30): the travel is (30,20), so the window
                // goes from (100,100) to (130,120).
                Assert.Equal(new Point(130, 120), window.Location);
                window.Drag(MouseButtons.Right);
                Assert.Equal(new Point(130, 120), window.Location);
            }
        }
    }
}
