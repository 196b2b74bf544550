/*
 * Hosts the borderless main window and waits until the message loop first goes idle before
 * creating the updater control at a fixed spot inside it. It also lets the user drag the window
 * with the left mouse button: MouseDown stores the grab offset and MouseMove applies it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalleDex.UC;

namespace GalleDex 
{
    public partial class GalleDex : Form
    {
        private NORVIDOR_UC_Updater NORVIDOR_UC_updater;
        
        /// <summary>
        /// The negated client coordinates of the left-button press; adding the current cursor
        /// position to them gives how far the window must move.
        /// </summary>
        private Point mCurrentPosition;

        public GalleDex()
        {
            InitializeComponent();
        }
        private void GalleDex_Load(object sender, EventArgs e)
        {
            Application.Idle += Application_Idle;
        }
        private void Application_Idle(object sender, EventArgs e)
        {
            // Idle fires again and again, so the handler removes itself first and the control is
            // created only once.
            Application.Idle -= Application_Idle;
            
            NORVIDOR_UC_updater = new NORVIDOR_UC_Updater(this);
            NORVIDOR_UC_updater.Parent = this;
            NORVIDOR_UC_updater.SetBounds(5, 40, 550, 330);            
        }
        private void GalleDex_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                mCurrentPosition = new Point(-e.X, -e.Y);
        }
        private void GalleDex_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Example: pressed at (10,20), cursor now at (15,22): (-10,-20)+(15,22) = (5,2),
                // so the form moves 5 right and 2 down.
                Location = new Point(
                    (Location.X + (mCurrentPosition.X + e.X)),
                    (Location.Y + (mCurrentPosition.Y + e.Y)));
            }
        }
    }
}
