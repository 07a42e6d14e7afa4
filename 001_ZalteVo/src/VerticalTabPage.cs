/*
 * TabPage that carries optional appearance and behavior objects for VerticalTabControl and turns
 * the behavior's error events into a blinking error icon. ErrorDetected starts a 250 ms Windows
 * Forms timer, and each tick flips BlinkErrorProvider. After the seventh tick the timer stops with
 * the flag true, leaving the icon visible, while ErrorResolved stops it with the flag false. Each
 * of these changes raises RefreshTabPage, and the owning control handles it by redrawing the icon.
 * BehaviorEventArgs is the empty argument type of that event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// Carries no data; handlers identify the page from the sender.
    /// </summary>
    public class BehaviorEventArgs : EventArgs
    {

        #region Public_Constructors

        public BehaviorEventArgs()
        {
        }

        #endregion Public_Constructors
    }
    public class VerticalTabPage : TabPage
    {
        #region Private_Fields

        private bool _bBlink;
        private Timer _errorProviderBlinkTimer;
        private int _iBlinkCount;
        private IVerticalTabPageAppearance _verticalTabPageAppearance;
        private IVerticalTabPageBehavior _verticalTabPageBehavior;
        private System.ComponentModel.IContainer components;

        #endregion Private_Fields

        #region Public_Constructors

        public VerticalTabPage()
        {
            InitializeComponent();

            // Blink timer
            _errorProviderBlinkTimer = new Timer();
            // A Windows Forms timer ticks on the UI thread, so the tick handler can raise
            // RefreshTabPage, whose handler draws on the control directly.
            _errorProviderBlinkTimer.Interval = 250;
            _errorProviderBlinkTimer.Tick += new EventHandler(this.errorProviderBlinkTimer_Tick);
            _iBlinkCount = 0;
        }

        #endregion Public_Constructors

        #region Public_Events

        /// <summary>
        /// Raised on error detection, on every blink tick and on resolution. VerticalTabControl
        /// subscribes when the page is added with a behavior already set.
        /// </summary>
        public event BehaviorEventHandler RefreshTabPage;

        #endregion Public_Events

        #region Public_Constructors

        /// <summary>
        /// Constructor for the VerticalTabPage class.
        /// </summary>
        /// <param name="verticalTabPage">Used to define a page text and ImageList index.</param>
        public VerticalTabPage(IVerticalTabPageAppearance verticalTabPage)
            : this()
        {
            // Chains to the parameterless constructor first, so the blink timer exists before the
            // appearance is stored.
            VerticalTabPageAppearance = verticalTabPage;
        }

        #endregion Public_Constructors

        #region Protected_Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Protected_Methods

        #region Private_Methods

        private void ErrorDetected(Object sender, ErrorEventArgs e)
        {
            _errorProviderBlinkTimer.Start();
            // The flag starts true, so the refresh raised next shows the icon.
            _bBlink = true;

            if (RefreshTabPage != null)
            {
                RefreshTabPage(this, new BehaviorEventArgs());
            }
        }

        private void errorProviderBlinkTimer_Tick(object sender, EventArgs e)
        {
            _bBlink = !_bBlink;

            _iBlinkCount++;
            // Trace: detection sets the flag true, ticks 1 to 6 alternate false, true, false,
            // true, false, true, and tick 7 stops the timer and forces true, about 1.75 s after
            // detection. The counter is reset for the next run.
            if (_iBlinkCount > 6)
            {
                _errorProviderBlinkTimer.Stop();
                _iBlinkCount = 0;
                _bBlink = true;
            }

            if (RefreshTabPage != null)
            {
                RefreshTabPage(this, new BehaviorEventArgs());
            }
        }

        private void ErrorResolved(Object sender, ErrorEventArgs e)
        {
            _errorProviderBlinkTimer.Stop();
            // Stopping with the flag false makes the control paint over the icon on the following
            // refresh.
            _bBlink = false;

            if (RefreshTabPage != null)
            {
                RefreshTabPage(this, new BehaviorEventArgs());
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private void SubscribeEvents()
        {
            if (_verticalTabPageBehavior != null)
            {
                _verticalTabPageBehavior.ErrorDetected += new ErrorEventHandler(ErrorDetected);
                _verticalTabPageBehavior.ErrorResolved += new ErrorEventHandler(ErrorResolved);
            }
        }

        private void UnsubscribeEvents()
        {
            if (_verticalTabPageBehavior != null)
            {
                _verticalTabPageBehavior.ErrorDetected -= new ErrorEventHandler(ErrorDetected);
                _verticalTabPageBehavior.ErrorResolved -= new ErrorEventHandler(ErrorResolved);
            }
        }

        #endregion Private_Methods

        #region Public_Properties

        /// <summary>
        /// Read by VerticalTabControl.DrawErrorProvider to choose between drawing the icon and
        /// painting over its area.
        /// </summary>
        public bool BlinkErrorProvider
        {
            get { return _bBlink; }
            set { _bBlink = value; }
        }

        /// <summary>
        /// The object from the interface IVerticalTabPageAppearance used to set the tab
        /// text and ImageList index.
        /// </summary>
        public IVerticalTabPageAppearance VerticalTabPageAppearance
        {
            // Only stored here. A later change affects colors at the next paint, but not the
            // BackColor the control applied when the page was added.
            get { return _verticalTabPageAppearance; }
            set { _verticalTabPageAppearance = value; }
        }

        public IVerticalTabPageBehavior VerticalTabPageBehavior
        {
            get { return _verticalTabPageBehavior; }
            set
            {
                // Handlers are detached from the old behavior before it is replaced and attached
                // to the new one, so the page never listens to a behavior it no longer holds. Null
                // is accepted on either side.
                UnsubscribeEvents();
                _verticalTabPageBehavior = value;
                SubscribeEvents();
            }
        }

        #endregion Public_Properties
    }
}
