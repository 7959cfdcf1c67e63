/*
 * Draws a progress bar by hand: a gradient fill for the used part, an optional second-colour
 * segment at the right end of that fill, a glossy white overlay, an optional centred percentage
 * label and a moving white highlight. The highlight relies on a timer that only invalidates the
 * control every 10 ms. OnPaint itself moves the highlight forward, so every repaint advances it
 * one step, whatever caused the repaint. Value hides the base property and stores a float in
 * Percentage, while Maximum still comes from the base ProgressBar. CustomToolTip is a separate
 * balloon tooltip with short fixed delays.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MiteNia
{
    public class CustomProgressBar : ProgressBar
    {
        private const int BAR_PADDING_SIZE = 2;
        /// <summary>
        /// Total padding taken from both width and height, one BAR_PADDING_SIZE on each side.
        /// </summary>
        private const int BAR_PADDING_SIZE_DOUBLE = 2 * BAR_PADDING_SIZE;
        /// <summary>
        /// Milliseconds between marquee repaints.
        /// </summary>
        private const int TIMER_INTERVAL = 10;

        public float Percentage { get; set; }
        
        public bool ShowText { get; set; }

        /// <summary>
        /// Nominal width in pixels of the moving highlight; OnPaint narrows the drawn width when
        /// the filled part is shorter or when the highlight runs past the end of the fill.
        /// </summary>
        public float OverlayWidth
        {
            get { return _rWidth; }
            set { _rWidth = value; }
        }

        /// <summary>
        /// Pixels the highlight moves on each paint.
        /// </summary>
        public float OverlayAddAmount
        {
            get { return _posAdd; }
            set { _posAdd = value; }
        }
        
        /// <summary>
        /// Serves both as the number of paints the highlight waits at the right end and as an extra
        /// offset to the left of its restart position.
        /// </summary>
        public float OverlayReshowDelay
        {
            get { return _posDelay; }
            set { _posDelay = value; }
        }

        public Color UsageColor { get; set; }

        public Color RecBinColor { get; set; }

        public float RecBinPercent { get; set; }

        private bool _doMarqueeOverlay = false;
        private Timer _timer = new Timer();
        /// <summary>
        /// Left edge of the highlight relative to the filled area; it goes negative when the
        /// highlight restarts.
        /// </summary>
        private float _pos = 0.0f;
        private float _rWidth = 71.0f;
        /// <summary>
        /// Counts the paints spent waiting at the right end; it resets to zero when the highlight
        /// restarts.
        /// </summary>
        private int _delayCount = 0;
        private float _posAdd = 1.5f;
        private float _posDelay = 50.0f;



        /// <summary>
        /// Hides the base Value, so values are floats and this setter does not clamp them to
        /// Minimum or Maximum. While the marquee runs, the timer already repaints every 10 ms, so
        /// the setter invalidates only when the marquee is off.
        /// </summary>
        public new float Value
        {
            get
            {
                return this.Percentage;
            }
            set
            {
                this.Percentage = value;
                if (!_doMarqueeOverlay) this.Invalidate();
            }
        }


        public CustomProgressBar()
        {
            // UserPaint sends all drawing to OnPaint; double buffering reduces flicker from the
            // frequent repaints.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.DoubleBuffered = true;
            _timer.Tick += new EventHandler(timer_Tick);

            UsageColor = ColorTranslator.FromHtml("#0089A9");
            RecBinColor = Color.LightGray;
            RecBinPercent = 0.5f;
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle bounds = this.ClientRectangle;
            // This width comes from the full client width, not the filled width. Example: client
            // width 200, RecBinPercent 0.25, Value 80 and Maximum 100 give 50 here, and a filled
            // width of 160 - 4 = 156 below.
            int recBinBarWidth = RecBinPercent > 0? (int)(bounds.Width * RecBinPercent) : 0;

            //bound
            bounds.Width = (int)(bounds.Width * ((double)Value / Maximum)) - BAR_PADDING_SIZE_DOUBLE;
            bounds.Height -= BAR_PADDING_SIZE_DOUBLE;

            //draw
            if (ProgressBarRenderer.IsSupported) ProgressBarRenderer.DrawHorizontalBar(e.Graphics, this.ClientRectangle);            
            else e.Graphics.DrawRectangle(Pens.Gray, 0, 0, this.Width, this.Height);

            using (LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, Color.Green, Color.Red, 0f))
            {
                ColorBlend cb = new ColorBlend();
                cb.Colors = new Color[3] { UsageColor, ControlPaint.Dark(UsageColor), UsageColor };
                cb.Positions = new float[3] { 0, 0.5F, 1 };
                brush.InterpolationColors = cb;
                // The usage fill stops where the second segment begins; in the example it is 156 -
                // 50 = 106 wide, starting at x = 2.
                e.Graphics.FillRectangle(brush, BAR_PADDING_SIZE, BAR_PADDING_SIZE, bounds.Width - recBinBarWidth, bounds.Height);
            }
            if (RecBinPercent > 0)
            {
                using (LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, Color.Green, Color.Red, 0f))
                {
                    ColorBlend cb = new ColorBlend();
                    cb.Colors = new Color[3] { RecBinColor, ControlPaint.Dark(RecBinColor), RecBinColor };
                    cb.Positions = new float[3] { 0, 0.5F, 1 };
                    brush.InterpolationColors = cb;
                    // The second segment sits at the right end of the filled part; in the example
                    // it starts at 156 - 50 + 2 = 108 and is 50 wide.
                    e.Graphics.FillRectangle(brush, bounds.Width - recBinBarWidth + BAR_PADDING_SIZE, BAR_PADDING_SIZE, recBinBarWidth, bounds.Height);
                }
            }

            // A vertical white gradient with varying alpha covers the whole filled width, over
            // both segments, to give a glossy look.
            using (LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, Color.FromArgb(147, 255, 255, 255), Color.FromArgb(0, 255, 255, 255), LinearGradientMode.Vertical))
            {
                ColorBlend cb = new ColorBlend();
                cb.Colors = new Color[4] { Color.FromArgb(40, 255, 255, 255), Color.FromArgb(147, 255, 255, 255), Color.FromArgb(40, 255, 255, 255), Color.FromArgb(0, 255, 255, 255) };
                cb.Positions = new float[4] { 0, 0.12f, 0.39f, 1 };
                brush.InterpolationColors = cb;
                brush.WrapMode = WrapMode.Tile;
                e.Graphics.FillRectangle(brush, BAR_PADDING_SIZE, BAR_PADDING_SIZE, bounds.Width, bounds.Height);
            }

            //Text
            if(ShowText)
            { 
                using (SolidBrush brush = new SolidBrush(this.ForeColor))
                {
                    // The text is measured first so it can be centred in the whole control rather
                    // than in the filled part.
                    SizeF len = e.Graphics.MeasureString(Percentage.ToString("N0") + " %", this.Font);
                    e.Graphics.DrawString(Percentage.ToString("N0") + " %", this.Font, brush, new PointF((this.Width - len.Width) / 2, (this.Height - len.Height) / 2));
                }                
            }

            // Any positive value turns the marquee on. Only a value of exactly Maximum - 1 turns
            // it off, so at Maximum itself it stays on.
            if (Value > 0 && !_doMarqueeOverlay) StartMarquee();
            if (Value == Maximum-1) StopMarquee();
            
            if (_doMarqueeOverlay)
            {
                // The highlight width is clipped first to the filled width, then so it ends at the
                // end of the fill. Example: filled width 156 and _pos 120 give 71 + 120 > 156, so
                // lw = 36.
                float lw = _rWidth;
                if (bounds.Width < lw) lw = bounds.Width;
                if (lw + _pos > bounds.Width) lw = bounds.Width - _pos;

                // The brush always spans the full nominal width at _pos, so the gradient does not
                // shift while lw is clipped. Factors 1, 0, 1 put the transparent second colour at
                // both edges and the half-white first colour in the middle.
                using (LinearGradientBrush brush = new LinearGradientBrush(new RectangleF(_pos + BAR_PADDING_SIZE, BAR_PADDING_SIZE, _rWidth, bounds.Height), Color.FromArgb(127, 255, 255, 255), Color.FromArgb(0, 255, 255, 255), LinearGradientMode.Horizontal))
                {
                    Blend blend = new Blend();
                    blend.Factors = new float[] { 1, 0, 1};
                    blend.Positions = new float[] { 0, 0.5f, 1f};
                    brush.Blend = blend;
                    brush.WrapMode = WrapMode.TileFlipXY;
                    e.Graphics.FillRectangle(brush, (_pos + BAR_PADDING_SIZE), BAR_PADDING_SIZE, lw, bounds.Height);
                    // Once the step reaches the end of the fill, each later step is undone for
                    // _posDelay paints, which holds the highlight there. It then restarts off the
                    // left edge; with the defaults 71 and 50 it restarts at -121.
                    _pos += _posAdd;
                    if (_pos >= bounds.Width)
                    {
                        if (_delayCount < _posDelay)
                        {
                            _pos -= _posAdd;
                            _delayCount++;
                        }
                        else
                        {
                            _pos = -_rWidth - _posDelay;
                            _delayCount = 0;
                        }
                    }
                }
            }
        }
        private void StopMarquee()
        {
            _timer.Stop();
            _doMarqueeOverlay = false;
        }

        private void StartMarquee()
        {
            _doMarqueeOverlay = true;
            _timer.Interval = TIMER_INTERVAL;
            _timer.Start();            
        }
        
        private void timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            // Invalidate only queues a repaint; OnPaint does the drawing and moves the highlight.
            this.Invalidate();
            _timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is stopped and disposed on every call, whatever the value of disposing.
            if (_timer.Enabled) _timer.Stop();
            _timer.Dispose();
            base.Dispose(disposing);
        }
    }


    public class CustomToolTip : ToolTip
    {
        public CustomToolTip()
        {
            // Delays are in milliseconds; ShowAlways shows tips even when the owning form is not
            // active.
            AutoPopDelay = 500;
            InitialDelay = 100;
            ReshowDelay = 100;
            ShowAlways = true;
            IsBalloon = true;
        }
    }
}
