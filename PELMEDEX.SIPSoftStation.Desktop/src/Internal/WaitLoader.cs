/*
 * A spinner control that draws eight circles in a ring, one at full opacity and the rest faint. A
 * WinForms timer advances the highlighted circle and repaints the control. The timer runs only
 * while the control is visible and is disposed with the control.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>A ring of circles, one highlighted, that turns every AnimationInterval milliseconds.</summary>
    public class WaitLoader : Control
    {
        /// <summary>
        /// Eight circles, one every 45 degrees.
        /// </summary>
        private const int CIRCLES = 8;
        private readonly Timer _timer = new Timer();
        private int _position;

        public WaitLoader()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            CircleColor = Color.Blue;
            AnimationInterval = 100;
            // Steps the highlight one circle on, wrapping 7 back to 0, and asks for a repaint.
            _timer.Tick += (s, e) => { _position = (_position + 1) % CIRCLES; Invalidate(); };
        }

        public int AnimationInterval
        {
            get { return _timer.Interval; }
            // A WinForms Timer rejects intervals below 1, so 0 or a negative value becomes 1.
            set { _timer.Interval = Math.Max(1, value); }
        }

        public Color CircleColor { get; set; }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // The animation stops while the control is hidden and resumes when it is shown.
            _timer.Enabled = Visible;
            base.OnVisibleChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            float size = Math.Min(Width, Height);
            // In a 50x40 control: size 40, dot 8, radius 16. Circle centres lie 16 from the
            // middle, so their outer edges reach exactly 20, the half-height.
            float dot = size / 5f, radius = (size - dot) / 2f;
            for (int i = 0; i < CIRCLES; i++)
            {
                // Angle 0 is at the right. Because screen y grows downward, the highlight moves
                // clockwise.
                double angle = 2 * Math.PI * i / CIRCLES;
                int alpha = i == _position ? 255 : 70;
                using (var brush = new SolidBrush(Color.FromArgb(alpha, CircleColor)))
                    e.Graphics.FillEllipse(brush, Width / 2f + radius * (float)Math.Cos(angle) - dot / 2,
                                           Height / 2f + radius * (float)Math.Sin(angle) - dot / 2, dot, dot);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
