/*
 * Draws an animated spinner of spokes that run between an inner and an outer radius. A
 * System.Threading.Timer redraws it on a pool thread into an off-screen GDI buffer, which is
 * copied straight to the window DC. Appearance setters, BackColor changes and resizes all go
 * through Reinitialize, which stops the timer, takes syncRoot, applies the change, rebuilds the
 * buffer and restarts the timer when Active. Each tick shifts which precomputed angle each palette
 * color is drawn at, so the opaque spoke travels around the circle. A Transparent BackColor is
 * imitated by snapshotting the parent in OnPaint and copying the area under Bounds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;

namespace Devart.Shell.Controls
{
    public class LoadingCircle : Control
    {
        #region Fields

        private IContainer components;

        private const double NumberOfDegreesInCircle = 360;
        /// <summary>
        /// Angles are kept in degrees; this value converts them to radians in GetCoordinate.
        /// </summary>
        private const double NumberOfDegreesInHalfCircle = NumberOfDegreesInCircle / 2;
        private const int DefaultInnerCircleRadius = 8;
        private const int DefaultOuterCircleRadius = 10;
        private const int DefaultNumberOfSpoke = 10;
        private const int DefaultSpokeThickness = 4;

        /// <summary>
        /// Preset geometries, applied as a group by StylePreset through SetCircleAppearance.
        /// </summary>
        private const int MacOSXInnerCircleRadius = 5;
        private const int MacOSXOuterCircleRadius = 11;
        private const int MacOSXNumberOfSpoke = 12;
        private const int MacOSXSpokeThickness = 2;

        private const int FireFoxInnerCircleRadius = 6;
        private const int FireFoxOuterCircleRadius = 7;
        private const int FireFoxNumberOfSpoke = 9;
        private const int FireFoxSpokeThickness = 4;

        private const int IE7InnerCircleRadius = 8;
        private const int IE7OuterCircleRadius = 9;
        private const int IE7NumberOfSpoke = 24;
        private const int IE7SpokeThickness = 4;

        private readonly Color DefaultColor = Color.DarkGray;

        /// <summary>
        /// These defaults match the Custom preset; the spoke count sizes both m_Colors and
        /// m_Angles.
        /// </summary>
        private int m_NumberOfSpoke = DefaultNumberOfSpoke;
        private int m_SpokeThickness = DefaultSpokeThickness;
        private int m_OuterCircleRadius = DefaultOuterCircleRadius;
        private int m_InnerCircleRadius = DefaultInnerCircleRadius;
        /// <summary>
        /// Timer period in milliseconds, so larger values slow the rotation.
        /// </summary>
        private int m_RotationSpeed = 100;
        /// <summary>
        /// Backing flag for Active; the constructor leaves it false, so no timer runs until Active
        /// is set.
        /// </summary>
        private bool m_IsTimerActive = false;
        /// <summary>
        /// Offset into m_Angles where the first palette color is drawn; the timer advances it
        /// modulo the spoke count.
        /// </summary>
        private int m_ProgressValue;
        /// <summary>
        /// Fills the buffer each tick unless the parent snapshot is used; it is recreated whenever
        /// BackColor changes.
        /// </summary>
        private Brush backBrush;

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();

                    if (backBrush != null)
                    {
                        backBrush.Dispose();
                        backBrush = null;
                    }
                }
            }

            base.Dispose(disposing);
        }

        public LoadingCircle()
        {
            // UserPaint and AllPaintingInWmPaint keep Windows from painting the control itself.
            // SupportsTransparentBackColor allows Color.Transparent, which PrepareBack checks so
            // it can copy the parent's image instead of filling.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // Setting UseSkin assigns Color, which already builds a palette; the explicit calls
            // then build the palette, the angle table and the center from the current defaults.
            this.UseSkin = true;
            this.GenerateColorsPallet();
            this.GetSpokesAngles();
            this.GetControlCenterPoint();

            // Creates the first backBrush, which PrepareBack needs before the first tick.
            OnBackColorChanged(EventArgs.Empty);

            // Does nothing here because Active is still false.
            ActiveTimer();

            this.Resize += new EventHandler(LoadingCircle_Resize);
        }

        /// <summary>
        /// Recomputes the center for the new size. Reinitialize with no change then rebuilds the
        /// off-screen bitmap at the new client size if a buffer exists.
        /// </summary>
        void LoadingCircle_Resize(object sender, EventArgs e)
        {
            this.GetControlCenterPoint();
            Reinitialize(null);
        }

        #region Properties

        /// <summary>
        /// Spoke origin shared by every tick, set from the control size by GetControlCenterPoint.
        /// </summary>
        private PointF m_CenterPoint;
        private Color m_Color;
        /// <summary>
        /// One color per spoke, indexed by draw order within a tick rather than by angle.
        /// </summary>
        private Color[] m_Colors;
        /// <summary>
        /// Spoke directions in degrees, indexed by position; rebuilt together with m_Colors when
        /// the spoke count changes.
        /// </summary>
        private double[] m_Angles;
        private StylePresets m_StylePreset;

        /// <summary>
        /// Stops OnPaint from re-entering itself while it renders the parent.
        /// </summary>
        private bool inPaint = false;

        bool useSkin = false;
        /// <summary>
        /// Setting true picks the spoke color from the current ServiceManager.VisualStyle; setting
        /// false leaves the existing Color in place.
        /// </summary>
        public bool UseSkin
        {
            get { return useSkin; }
            set
            {
                useSkin = value;
                if (useSkin)
                {
                    if (ServiceManager.VisualStyle.Style == VisualStyle.Red)
                        this.Color = Color.FromArgb(255, 61, 72, 255);
                    else if (ServiceManager.VisualStyle.Style == VisualStyle.Fluentui)
                        this.Color = Color.LightGray;
                    else
                        this.Color = Color.FromArgb(255, 0, 234, 0);
                }
            }
        }
        /// <summary>
        /// Gets or sets the color of spoke.
        /// </summary>
        [TypeConverter(typeof(ColorConverter))]
        [Category("LoadingCircle")]
        [Description("Sets the color of spoke.")]
        public Color Color
        {
            get { return m_Color; }
            set
            {
                // The palette is rebuilt inside Reinitialize so the timer thread never draws with
                // a half-updated color array.
                this.Reinitialize(delegate { 
                    m_Color = value;
                    GenerateColorsPallet();
                });
            }
        }

        /// <summary>
        /// Gets or sets the radius of outer circle.
        /// </summary>
        [Description("Gets or sets the radius of outer circle.")]
        [Category("LoadingCircle")]
        public int OuterCircleRadius
        {
            get
            {
                // A zero radius reads back as the default and is stored, so this getter can change
                // the field.
                if (m_OuterCircleRadius == 0)
                {
                    m_OuterCircleRadius = DefaultOuterCircleRadius;
                }

                return m_OuterCircleRadius;
            }
            set
            {
                this.Reinitialize(delegate { m_OuterCircleRadius = value; });
            }
        }

        /// <summary>
        /// Gets or sets the radius of inner circle.
        /// </summary>
        [Description("Gets or sets the radius of inner circle.")]
        [Category("LoadingCircle")]
        public int InnerCircleRadius
        {
            get
            {
                if (m_InnerCircleRadius == 0)
                {
                    m_InnerCircleRadius = DefaultInnerCircleRadius;
                }

                return m_InnerCircleRadius;
            }
            set
            {
                this.Reinitialize(delegate { m_InnerCircleRadius = value; });
            }
        }

        /// <summary>
        /// Gets or sets the number of spoke.
        /// </summary>
        [Description("Gets or sets the number of spoke.")]
        [Category("LoadingCircle")]
        public int NumberSpoke
        {
            get
            {
                if (m_NumberOfSpoke == 0)
                {
                    m_NumberOfSpoke = DefaultNumberOfSpoke;
                }

                return m_NumberOfSpoke;
            }
            set
            {
                // Unchanged or non-positive counts are ignored, which keeps the modulo in
                // TimerCallback from dividing by zero.
                if (m_NumberOfSpoke != value && value > 0)
                {
                    // The palette and angle arrays are both sized by the spoke count and indexed
                    // up to it in TimerCallback, so they are rebuilt under the same lock as the
                    // count.
                    this.Reinitialize(delegate { 
                        m_NumberOfSpoke = value;
                        GenerateColorsPallet();
                        GetSpokesAngles();
                    });
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of spoke.
        /// </summary>
        [Description("Gets or sets the number of spoke.")]
        [Category("LoadingCircle")]
        public bool Active
        {
            get
            {
                return m_IsTimerActive;
            }
            // Setting true regenerates the shaded palette and starts the timer once a handle
            // exists; false disposes the timer.
            set
            {
                m_IsTimerActive = value;
                ActiveTimer();
            }
        }

        /// <summary>
        /// Gets or sets the thickness of a spoke.
        /// </summary>
        [Description("Gets or sets the thickness of a spoke.")]
        [Category("LoadingCircle")]
        public int SpokeThickness
        {
            get
            {
                // A zero or negative thickness reads back as the default.
                if (m_SpokeThickness <= 0)
                {
                    m_SpokeThickness = DefaultSpokeThickness;
                }

                return m_SpokeThickness;
            }
            set
            {
                this.Reinitialize(delegate { m_SpokeThickness = value; });
            }
        }

        /// <summary>
        /// Gets or sets the rotation speed. Higher the slower.
        /// </summary>
        [Description("Gets or sets the rotation speed. Higher the slower.")]
        [Category("LoadingCircle")]
        public int RotationSpeed
        {
            get { return m_RotationSpeed; }
            set
            {
                // Non-positive periods are ignored. Reinitialize disposes the running timer, and
                // ActiveTimer creates a new one with the new period.
                if (value > 0)
                {
                    this.Reinitialize(delegate { m_RotationSpeed = value; });
                }
            }
        }

        /// <summary>
        /// Quickly sets the style to one of these presets, or a custom
        /// style if desired
        /// </summary>
        [Category("LoadingCircle")]
        [Description("Quickly sets the style to one of these presets, or a custom style if desired")]
        [DefaultValue(typeof(StylePresets), "Custom")]
        public StylePresets StylePreset
        {
            get { return m_StylePreset; }
            set
            {
                // The preset only seeds the four geometry values; later changes to those values do
                // not reset StylePreset.
                m_StylePreset = value;

                switch (m_StylePreset)
                {
                    case StylePresets.MacOSX:
                        SetCircleAppearance(MacOSXNumberOfSpoke, MacOSXSpokeThickness,
                            MacOSXInnerCircleRadius, MacOSXOuterCircleRadius);
                        break;

                    case StylePresets.Firefox:
                        SetCircleAppearance(FireFoxNumberOfSpoke, FireFoxSpokeThickness,
                            FireFoxInnerCircleRadius, FireFoxOuterCircleRadius);
                        break;

                    case StylePresets.IE7:
                        SetCircleAppearance(IE7NumberOfSpoke, IE7SpokeThickness,
                            IE7InnerCircleRadius, IE7OuterCircleRadius);
                        break;

                    // Custom restores the Default constants.
                    case StylePresets.Custom:
                        SetCircleAppearance(DefaultNumberOfSpoke, DefaultSpokeThickness,
                            DefaultInnerCircleRadius, DefaultOuterCircleRadius);
                        break;
                }
            }
        }

        public enum StylePresets
        {
            MacOSX,
            Firefox,
            IE7,
            Custom,
        }

        #endregion

        #region Methods
        /// <summary>
        /// The width fits the outer radius plus one spoke thickness on each side, e.g. (10 + 4) * 2
        /// = 28 for the defaults; the proposed height is returned unchanged.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            proposedSize.Width = (m_OuterCircleRadius + m_SpokeThickness) * 2;
            return proposedSize;
        }

        /// <summary>
        /// Returns the same RGB with alpha set to _intPercent, so only the transparency changes.
        /// </summary>
        private Color Darken(Color _objColor, int _intPercent)
        {
            int r = _objColor.R;
            int b = _objColor.G;
            int g = _objColor.B;

            return Color.FromArgb(_intPercent, Math.Min(r, 0xff), Math.Min(b, 0xff), Math.Min(g, 0xff));
        }

        private void GenerateColorsPallet()
        {
            this.m_Colors = this.GenerateColorsPallet(this.m_Color, this.Active, this.m_NumberOfSpoke);
        }

        /// <summary>
        /// With shading on, index 0 keeps the full color and each later index gets an alpha rising
        /// by 255 / spoke count: for 10 spokes the step is 25, giving alphas 25, 50 … 225 for
        /// indexes 1 to 9. The first test's NumberSpoke - _intNbSpoke is zero when the count is
        /// passed in, as the wrapper does, so only index 0 takes that branch. Counts above 255 give
        /// a step of 0, leaving those spokes fully transparent. With shading off, every spoke gets
        /// the full color.
        /// </summary>
        private Color[] GenerateColorsPallet(Color _objColor, bool _blnShadeColor, int _intNbSpoke)
        {
            Color[] arrClr = new Color[this.NumberSpoke];

            byte bytShadingStep = (byte)(0xff / this.NumberSpoke);
            byte bytShaging = 0;

            for (int intSpokeNumber = 0; intSpokeNumber < this.NumberSpoke; intSpokeNumber++)
            {
                if (_blnShadeColor)
                {
                    if (intSpokeNumber == 0 || intSpokeNumber < this.NumberSpoke - _intNbSpoke)
                    {
                        arrClr[intSpokeNumber] = _objColor;
                    }
                    else
                    {
                        bytShaging = (byte)(bytShaging + bytShadingStep);

                        if (bytShaging > 0xFF)
                        {
                            bytShaging = 0xFF;
                        }

                        arrClr[intSpokeNumber] = Darken(_objColor, bytShaging);
                    }
                }
                else
                {
                    arrClr[intSpokeNumber] = _objColor;
                }
            }

            return arrClr;
        }

        private void GetControlCenterPoint()
        {
            m_CenterPoint = GetControlCenterPoint(this);
        }

        private PointF GetControlCenterPoint(Control _objControl)
        {
            // Uses integer division, with Y raised one pixel: a 28 x 28 control gives (14, 13).
            return new PointF(_objControl.Width / 2, _objControl.Height / 2 - 1);
        }

        /// <summary>
        /// Round caps give each spoke rounded ends; the pen width is the spoke thickness in pixels.
        /// </summary>
        private void DrawLine(Graphics _objGraphics, PointF _objPointOne, PointF _objPointTwo, Color _objColor, int _intLineThickness)
        {
            using (Pen objPen = new Pen(new SolidBrush(_objColor), _intLineThickness))
            {
                objPen.StartCap = LineCap.Round;
                objPen.EndCap = LineCap.Round;

                _objGraphics.DrawLine(objPen, _objPointOne, _objPointTwo);
            }
        }

        private PointF GetCoordinate(PointF _objCircleCenter, int _intRadius, double _dblAngle)
        {
            // Converts degrees to radians. Screen Y grows downward, so larger angles turn
            // clockwise: center (14, 13), radius 10 and angle 90 give about (14, 23).
            double dblAngle = Math.PI * _dblAngle / NumberOfDegreesInHalfCircle;

            return new PointF(_objCircleCenter.X + _intRadius * (float)Math.Cos(dblAngle),
              _objCircleCenter.Y + _intRadius * (float)Math.Sin(dblAngle));
        }

        private void GetSpokesAngles()
        {
            m_Angles = GetSpokesAngles(this.NumberSpoke);
        }

        /// <summary>
        /// Angles start one step past zero and end at a full turn: 10 spokes give 36, 72 … 360
        /// degrees.
        /// </summary>
        private double[] GetSpokesAngles(int _intNumberSpoke)
        {
            double[] dblAngles = new double[_intNumberSpoke];
            double dblDegresOfArcBetweenTwoSpoke = NumberOfDegreesInCircle / _intNumberSpoke;

            for (int intLoopIndex = 0; intLoopIndex < _intNumberSpoke; intLoopIndex++)
            {
                dblAngles[intLoopIndex] = intLoopIndex == 0 ? dblDegresOfArcBetweenTwoSpoke : dblAngles[intLoopIndex - 1] + dblDegresOfArcBetweenTwoSpoke;
            }

            return dblAngles;
        }

        /// <summary>
        /// Each property setter runs its own nested Reinitialize. The Monitor lock is reentrant on
        /// the same thread, so nesting inside this outer call does not deadlock.
        /// </summary>
        public void SetCircleAppearance(int numberSpoke, int spokeThickness,
            int innerCircleRadius, int outerCircleRadius)
        {
            this.Reinitialize(delegate {
                this.NumberSpoke = numberSpoke;
                this.SpokeThickness = spokeThickness;
                this.InnerCircleRadius = innerCircleRadius;
                this.OuterCircleRadius = outerCircleRadius;
            });
        }
        #region Layers-Timer
        /// <summary>
        /// Window DC from GetDC, released in FreeBuffer.
        /// </summary>
        private IntPtr hdc = IntPtr.Zero;
        /// <summary>
        /// Managed frame bitmap; it is also the image OnPaint shows when no memory DC exists.
        /// </summary>
        private Bitmap bm;
        /// <summary>
        /// GDI copy of bm, selected into newDc, the memory DC that BitBlt copies from.
        /// </summary>
        private IntPtr hbm;
        private IntPtr newDc;
        /// <summary>
        /// Drawing surface for the timer; null means there is no buffer, which TimerCallback checks
        /// before drawing.
        /// </summary>
        private Graphics g;
        /// <summary>
        /// Guards g, the GDI handles, and the palette and angle arrays between the UI thread and
        /// the timer thread.
        /// </summary>
        private object syncRoot = new object();

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // The GDI handles belong to this window, so they are released before it goes away.
                case 0x2://WM_DESTROY
                    this.FreeBuffer();
                    break;
                // Returning nonzero tells Windows the background is already erased, so it is not
                // cleared between timer frames.
                case 0x14://WM_ERASEBKGND
                    m.Result = new IntPtr(-1);
                    return;
            }
            base.WndProc(ref m);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {

            // The brush is replaced inside Reinitialize so the timer thread does not draw with
            // a brush while it is being replaced.
            this.Reinitialize(new MethodInvoker(() =>
                {
                    if (backBrush != null)
                    {
                        backBrush.Dispose();

                    }
                    backBrush = new SolidBrush(this.BackColor);
                }));
            base.OnBackColorChanged(e);
        }

        /// <summary>
        /// Requires a window handle; it is called from OnHandleCreated, ActiveTimer and
        /// Reinitialize. The bitmap matches the client size, so it is rebuilt after every resize.
        /// </summary>
        private void InitBuffer()
        {
            hdc = Devart.Common.UnsafeNativeMethods.GetDC(this.Handle);
            bm = new Bitmap(ClientSize.Width, ClientSize.Height);
            // GetHbitmap flattens bm onto the given background color.
            hbm = bm.GetHbitmap(Color.AliceBlue);
            newDc = Devart.Common.UnsafeNativeMethods.CreateCompatibleDC(hdc);
            Devart.Common.UnsafeNativeMethods.SelectObject(newDc, hbm);

            // Without gdi32 there is no memory DC: g draws into bm, which OnPaint shows.
            g = newDc == IntPtr.Zero ? System.Drawing.Graphics.FromImage(bm) : System.Drawing.Graphics.FromHdc(newDc);
            g.SmoothingMode = SmoothingMode.HighQuality;
        }
        /// <summary>
        /// The timer is disposed first so no new tick starts. Dispose does not wait for a callback
        /// already running, so the lock waits for it before the handles are released. The bitmap is
        /// deselected before its DC is deleted, and the window DC is released last.
        /// </summary>
        private void FreeBuffer()
        {
            if (this.threadTimer != null)
            {
                this.threadTimer.Dispose();
                this.threadTimer = null;
            }
            lock (this.syncRoot)
            {
                g.Dispose();
                g = null;
                Devart.Common.UnsafeNativeMethods.SelectObject(newDc, IntPtr.Zero);
                Devart.Common.UnsafeNativeMethods.DeleteDC(newDc);
                newDc = System.IntPtr.Zero;
                Devart.Common.UnsafeNativeMethods.DeleteObject(hbm);
                hbm = System.IntPtr.Zero;
                Devart.Common.UnsafeNativeMethods.ReleaseDC(this.Handle, hdc);
                hdc = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Thread-pool timer that drives TimerCallback; null when stopped.
        /// </summary>
        System.Threading.Timer threadTimer;
        /// <summary>
        /// Runs change with the timer stopped and syncRoot held, so no tick sees partly updated
        /// state. It then rebuilds the buffer and restarts the timer if Active. A null change only
        /// rebuilds the buffer, as on resize.
        /// </summary>
        private void Reinitialize(MethodInvoker change)
        {
            if (this.threadTimer != null)
            {
                this.threadTimer.Dispose();
                this.threadTimer = null;
                // A running timer was started by ActiveTimer after it built a buffer, so the
                // buffer is freed before the change and rebuilt after it.
                lock (syncRoot)
                {
                    FreeBuffer();
                    if (change != null)
                        change.Invoke();
                    if (this.g == null)
                        this.InitBuffer();
                }
            }
            else
            {
                // Without a timer, the buffer is rebuilt only if one exists, so calls made before
                // a handle exists, as in the constructor, just apply the change.
                lock (syncRoot)
                {
                    if (change != null)
                        change.Invoke();
                    if (this.g != null)
                    {
                        FreeBuffer();
                        this.InitBuffer();
                    }
                }
            }
            // The timer was disposed above, and ActiveTimer creates one only when none exists, so
            // this restarts it with the current RotationSpeed.
            if (this.Active)
                this.ActiveTimer();
        }

        /// <summary>
        /// Snapshot of the whole parent, used to imitate transparency; it only grows, and access
        /// goes through the backBm lock.
        /// </summary>
        Bitmap parentBitmap = null;

        protected override void OnPaint(PaintEventArgs e)
        {
            // DrawToBitmap below makes the parent render its children, which can paint this
            // control again; the flag ends that recursion.
            if (inPaint)
                return;

            inPaint = true;
            lock (backBm)
            {
                // Reallocated only when the parent grows beyond it.
                if (parentBitmap == null || Parent.Width > parentBitmap.Width || Parent.Height > parentBitmap.Height)
                {
                    if (parentBitmap != null)
                        parentBitmap.Dispose();
                    parentBitmap = new Bitmap(Parent.Width, Parent.Height);
                }
                Parent.DrawToBitmap(parentBitmap, new Rectangle(0, 0, Parent.Width, Parent.Height));
            }
            inPaint = false;
            // When a memory DC exists, BitBlt puts frames on screen directly and nothing is drawn
            // here.
            if (newDc == IntPtr.Zero && bm != null)
                lock (syncRoot)
                    e.Graphics.DrawImage(bm, 0, 0);
        }

        /// <summary>
        /// Runs on the timer thread under syncRoot. It fills with the solid brush when there is no
        /// parent snapshot or BackColor is not Transparent. Otherwise it copies the part of the
        /// snapshot under this control's Bounds, which are in parent coordinates.
        /// </summary>
        private void PrepareBack()
        {
            if (this.Parent == null || parentBitmap == null || BackColor != Color.Transparent)
            {
                g.FillRectangle(backBrush, 0, 0, ClientSize.Width, ClientSize.Height);
            }
            else
            {
                lock (backBm)
                {
                    g.DrawImage(parentBitmap, new Rectangle(0, 0, Width, Height), Bounds, GraphicsUnit.Pixel);
                }
            }
        }

        object backBm = new object();
        private void TimerCallback(object state)
        {
            // Advances one position per tick and wraps: with 10 spokes it cycles 1 to 9, then 0.
            // m_NumberOfSpoke is never zero because NumberSpoke rejects zero.
            this.m_ProgressValue = ++this.m_ProgressValue % this.m_NumberOfSpoke;

            lock (this.syncRoot)
            {
                // The buffer may have been freed between the timer firing and the lock being
                // taken.
                if (this.g == null)
                    return;

                if (this.m_NumberOfSpoke > 0)
                {
                    this.PrepareBack();

                    // Palette index i is drawn at angle index (progress + i) mod count, so opaque
                    // color 0 moves one spoke clockwise each tick. With progress 3 of 10, color 0
                    // lands on angle index 3 and color 9 on index 2.
                    int intColorCounter = this.m_ProgressValue;
                    
                    for (int intSpokeCounter = 0; intSpokeCounter < this.m_NumberOfSpoke; intSpokeCounter++)
                    {
                        intColorCounter = intColorCounter % this.m_NumberOfSpoke;

                        this.DrawLine(g, GetCoordinate(m_CenterPoint, m_InnerCircleRadius, m_Angles[intColorCounter]),
                            GetCoordinate(m_CenterPoint, m_OuterCircleRadius, m_Angles[intColorCounter]), m_Colors[intSpokeCounter], m_SpokeThickness);

                        intColorCounter++;
                    }
                }

                // Copies the memory DC to the window DC outside of WM_PAINT; without one, the frame
                // in bm is painted on the UI thread.
                if (!Devart.Common.UnsafeNativeMethods.BitBlt(hdc, 0, 0, ClientSize.Width, ClientSize.Height, newDc, 0, 0, 0xCC0020))//SRCCOPY
                    BeginInvoke(new MethodInvoker(Invalidate));
            }
        }

        /// <summary>
        /// The buffer needs the handle for GetDC, so it is built here; a timer requested before the
        /// handle existed starts now.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            InitBuffer();

            base.OnHandleCreated(e);

            if (this.Active)
                ActiveTimer();
        }

        // When the visibility is changed (We got back to the tabpage)
        protected override void OnVisibleChanged(EventArgs e)
        {
            // Hiding stops the timer; otherwise ActiveTimer restarts it if Active.
            if (!Visible && threadTimer != null)
            {
                threadTimer.Dispose();
                threadTimer = null;
            }
            else
            {
                ActiveTimer();
            }
            base.OnVisibleChanged(e);
        }
        #endregion
        /// <summary>
        /// Disposes the timer when inactive. When active, it regenerates the shaded palette and,
        /// once a handle exists, builds the buffer. It then starts a timer that fires at once and
        /// every RotationSpeed milliseconds after that.
        /// </summary>
        private void ActiveTimer()
        {
            // Disabling
            if (!m_IsTimerActive)
            {
                if (this.threadTimer != null)
                {
                    this.threadTimer.Dispose();
                    this.threadTimer = null;
                }
            }
            else
            {
                // Enabling or changing
                this.GenerateColorsPallet();

                if (this.IsHandleCreated)
                {
                    if (this.g == null)
                        this.InitBuffer();

                    // An existing timer is kept, so a new period needs Reinitialize to dispose it
                    // first.
                    if (this.threadTimer == null)
                        this.threadTimer = new System.Threading.Timer(this.TimerCallback, null, 0, this.RotationSpeed);
                }
            }
        }

        #endregion
    }
}
