using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Devart.Shell.Utils;
using DevExpress.XtraEditors;


namespace Devart.Shell.Controls
{
    /// <summary>
    /// Panel with a header button and label; its group box holds the content and is hidden while
    /// collapsed.
    /// </summary>
    public class ExpandableControl : DevExpress.XtraEditors.PanelControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private DevExpress.XtraEditors.GroupControl gbGroupBox;
        private DevExpress.XtraEditors.SimpleButton btButton;
        private DevExpress.XtraEditors.LabelControl lbLabel;

        ///<summary>
        /// Width of the button in pixels.
        ///</summary>
        public const int ButtonWidth = 16;

        ///<summary>
        /// Height of the button in pixels.
        ///</summary>
        public const int ButtonHeight = 16;

        private const int HeaderLabelLeft = 20;

        private Control parentControl;
        private bool loading;
        private int expandedHeight;
        private bool isExpanded = true;
        private int collapsedHeight = 20;

        ///<summary>
        /// Create a new instance of ExpandableControl class.
        ///</summary>
        public ExpandableControl()
        {
            loading = true;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            WinUtils.FixFPU();
            this.btButton.Font = new System.Drawing.Font("Courier New", 12f);
            this.btButton.Text = "-";

            loading = false;
            lbLabel.Left = HeaderLabelLeft;
            lbLabel.Height = 16;
            btButton.Size = new System.Drawing.Size(16, 16);
        }

        ///<summary>
        /// Create a new instance of ExpandableControl class.
        ///</summary>
        ///<param name="parentControl">Parent control</param>
        public ExpandableControl(System.Windows.Forms.Control parentControl)
            : this()
        {
            // With this constructor the control has no anchoring.
            this.Anchor = AnchorStyles.None;
            this.parentControl = parentControl;
        }

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Gets or sets the collapsed height.
        /// </summary>
        /// <value>The collapsed height.</value>
        public int CollapsedHeight
        {
            get { return collapsedHeight; }
            set { collapsedHeight = value; }
        }

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        public new System.Windows.Forms.Control Parent
        {
            // Only stores a reference; this does not move the control to another parent.
            get { return parentControl; }
            set { parentControl = value; }
        }

        ///<summary>
        /// Returns full height of the expanded control.
        ///</summary>
        public int ExpandedHeight
        {
            get { return expandedHeight; }
        }

        /// <summary>
        /// Returns true if control is expanded, false - otherwise
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                    ExpandCollapse();
            }
        }

        ///<summary>
        /// Gets or sets the text of the control.
        ///</summary>
        public override string Text
        {
            get { return lbLabel.Text; }
            set { lbLabel.Text = value; }
        }


        /// <summary>
        /// Gets or sets control size.
        /// </summary>
        public new Size Size
        {
            get { return base.Size; }
            set
            {
                // The height set here also becomes the height restored on the next expand, even
                // while collapsed.
                base.Size = value;
                gbGroupBox.Size = value;
                lbLabel.Width = value.Width - 10;
                expandedHeight = value.Height;
            }
        }

        /// <summary>
        /// Gets controls collection.
        /// </summary>
        public new Control.ControlCollection Controls
        {
            // While InitializeComponent runs, the panel's own collection is returned, so the
            // header and group box go there. Afterwards, controls added through this property land
            // in the group box. loading must be cleared only after InitializeComponent.
            get { return (!loading) ? gbGroupBox.Controls : base.Controls; }
        }

        ///<summary>
        /// Gets or sets whether node expansion is enabled.
        ///</summary>
        public bool ExpandEnabled
        {
            get { return btButton.Visible; }
            set
            {
                btButton.Visible = value;
                if (btButton.Visible)
                {
                    lbLabel.Left = HeaderLabelLeft;
                    lbLabel.Height = 16;
                    lbLabel.LineVisible = !isExpanded;
                    lbLabel.LineLocation = DevExpress.XtraEditors.LineLocation.Center;
                }
                else
                {
                    // Without the button, the label moves to 10, becomes 20 high and shows its
                    // line on top.
                    lbLabel.Left = 10;
                    lbLabel.Height = HeaderLabelLeft;
                    lbLabel.LineVisible = true;
                    lbLabel.LineLocation = DevExpress.XtraEditors.LineLocation.Top;
                }
                // Centres the label with equal margins. With a group box width of 150 and Left 20,
                // the width is 110.
                lbLabel.Width = gbGroupBox.Width - lbLabel.Left * 2;
            }
        }

        /// <summary>
        /// Expands the control.
        /// </summary>
        public void DoExpand()
        {
            if (!IsExpanded) ExpandCollapse();
        }

        /// <summary>
        /// Collapses the control.
        /// </summary>
        public void DoCollapse()
        {
            if (IsExpanded) ExpandCollapse();
        }

        /// <summary>
        /// Raises resize events, sets controls widths to new values.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Keeps the group box as wide as the panel.
            this.gbGroupBox.Width = base.Width;

            this.lbLabel.Width = gbGroupBox.Width - lbLabel.Left * 2;
        }

        /// <summary>
        /// Processes mnemonic.
        /// </summary>
        /// <param name="charCode">Char code.</param>
        protected override bool ProcessMnemonic(char charCode)
        {
            // A mnemonic in the caption toggles the panel like a click.
            if (Control.IsMnemonic(charCode, lbLabel.Text))
            {
                ExpandCollapse();
                return true;
            }
            return base.ProcessMnemonic(charCode);
        }

        /// <summary>
        /// Expands or collapses control.
        /// </summary>
        private void ExpandCollapse()
        {
            // Does nothing when the button is hidden. This also covers the IsExpanded setter,
            // DoExpand, DoCollapse and mnemonics.
            if (!ExpandEnabled) return;

            if (isExpanded)
                expandedHeight = base.Height;

            // isExpanded still holds the old state here: when collapsing, the group box is hidden
            // and the header line is shown.
            gbGroupBox.Visible = !isExpanded;
            lbLabel.LineVisible = isExpanded;

            WinUtils.FixFPU();
            if (isExpanded)
            {
                this.btButton.Text = "+";
                this.btButton.Font = new System.Drawing.Font("Courier New", 9.4f);
            }
            else
            {
                this.btButton.Text = "-";
                this.btButton.Font = new System.Drawing.Font("Courier New", 12f);
            }

            // The flag flips before the events fire, so handlers see the new state. The height
            // changes afterwards, so handlers still see the old height.
            isExpanded = !isExpanded;
            if (isExpanded) OnExpand();
            else OnCollapse();

            if (!isExpanded)
            {
                // The current height is saved so a later expand restores it. Collapsing to
                // CollapsedHeight (default 20) would otherwise lose it.
                expandedHeight = base.Height;
                base.Height = collapsedHeight;
            }
            else
                base.Height = expandedHeight;
        }

        /// <summary>
        /// Raises Expand event.
        /// </summary>
        private void OnExpand()
        {
            if (Expand != null) Expand.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises Collapse event.
        /// </summary>
        private void OnCollapse()
        {
            if (Collapse != null) Collapse.Invoke(this, EventArgs.Empty);
        }

        ///<summary>
        /// Occurs when the control has been expanded.
        ///</summary>
        public event EventHandler Expand;

        ///<summary>
        /// Occurs when the control has been collapsed.
        ///</summary>
        public event EventHandler Collapse;

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbGroupBox = new DevExpress.XtraEditors.GroupControl();
            this.btButton = new DevExpress.XtraEditors.SimpleButton();
            this.lbLabel = new DevExpress.XtraEditors.LabelControl();
            this.SuspendLayout();
            // 
            // gbGroupBox
            // 
            this.gbGroupBox.Location = new System.Drawing.Point(0, 0);
            this.gbGroupBox.Name = "gbGroupBox";
            this.gbGroupBox.Size = new System.Drawing.Size(150, 150);
            this.gbGroupBox.TabIndex = 2;
            this.gbGroupBox.TabStop = false;
            this.gbGroupBox.ShowCaption = false;
            // 
            // btButton
            // 
            this.btButton.Location = new System.Drawing.Point(2, 2);
            this.btButton.Name = "btButton";
            this.btButton.TabIndex = 1;
            this.btButton.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.btButton.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.btButton.Click += new System.EventHandler(this.btButton_Click);
            // 
            // lbLabel
            // 
            this.lbLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lbLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.lbLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.lbLabel.LineVisible = false;
            this.lbLabel.LineLocation = DevExpress.XtraEditors.LineLocation.Default;
            this.lbLabel.LineOrientation = DevExpress.XtraEditors.LabelLineOrientation.Default;
            this.lbLabel.Location = new System.Drawing.Point(22, 1);
            this.lbLabel.Name = "lbLabel";
            this.lbLabel.Size = new System.Drawing.Size(106, 16);
            this.lbLabel.TabIndex = 0;
            this.lbLabel.Click += new System.EventHandler(this.lbLabel_Click);
            this.lbLabel.DoubleClick += new System.EventHandler(this.lbLabel_Click);
            // 
            // ExpandableControl
            // 
            this.Controls.Add(this.lbLabel);
            this.Controls.Add(this.btButton);
            this.Controls.Add(this.gbGroupBox);
            this.Size = new System.Drawing.Size(150, 150);
            this.ResumeLayout(false);

        }
        #endregion

        private void btButton_Click(object sender, System.EventArgs e)
        {
            ExpandCollapse();
        }

        private void lbLabel_Click(object sender, System.EventArgs e)
        {
            ExpandCollapse();
            // Focus moves to the button so the keyboard can toggle the panel afterwards.
            this.btButton.Focus();
        }

    }

}
