namespace Eltalor.IO.Forms 
{ 
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;

  /// <summary>
  /// <para>PortSelectorControl</para>
  /// <para>Provides a control for selecting an IO Port.</para>
  /// </summary>
  public class PortSelectorControl : UserControl 
  {
    #region Members

    private IContainer components;

    private Button bOpenClose;
    private ComboBox cbPort;
    private Label label1;

    protected override void Dispose(bool disposing) {
      if (disposing && (this.components != null))
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.bOpenClose = new System.Windows.Forms.Button();
      this.cbPort = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // bOpenClose
      // 
      this.bOpenClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.bOpenClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.bOpenClose.Location = new System.Drawing.Point(113, 2);
      this.bOpenClose.Name = "bOpenClose";
      this.bOpenClose.Size = new System.Drawing.Size(46, 23);
      this.bOpenClose.TabIndex = 26;
      this.bOpenClose.Text = OPEN_STR;
      this.bOpenClose.UseVisualStyleBackColor = true;
      this.bOpenClose.Click += new System.EventHandler(this.bOpenClose_Click);
      // 
      // cbPort
      // 
      this.cbPort.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.cbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbPort.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.cbPort.FormattingEnabled = true;
      this.cbPort.Location = new System.Drawing.Point(38, 3);
      this.cbPort.Name = "cbPort";
      this.cbPort.Size = new System.Drawing.Size(73, 21);
      this.cbPort.TabIndex = 24;
      this.cbPort.SelectedIndexChanged += new System.EventHandler(this.cbPort_SelectedIndexChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(3, 7);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(29, 13);
      this.label1.TabIndex = 27;
      this.label1.Text = "Port:";
      // 
      // PortSelectorControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.label1);
      this.Controls.Add(this.bOpenClose);
      this.Controls.Add(this.cbPort);
      this.MaximumSize = new System.Drawing.Size(300, 27);
      this.MinimumSize = new System.Drawing.Size(100, 27);
      this.Name = "PortSelectorControl";
      this.Size = new System.Drawing.Size(159, 27);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// The button text doubles as state. Click and selection handlers compare against OPEN_STR to
    /// decide what the button does.
    /// </summary>
    private const string OPEN_STR = "Open", CLOSE_STR = "Close";

    PortSelectorOpenEvent beforePortOpen;
    EventHandler eventPortOpened, eventPortClosed;

    /// <summary>
    /// This method is triggered when the port open button is clicked, allowing you to configure
    /// and open the port manually.
    /// </summary>
    public event PortSelectorOpenEvent BeforePortOpen {
      add {
        lock (this) {
          beforePortOpen += value;
        }
      }
      remove {
        lock (this) {
          beforePortOpen -= value;
        }
      }
    }

    /// <summary>
    /// This event is triggered when a port is opened using the control.
    /// </summary>
    public event EventHandler PortOpened {
      add {
        lock (this) {
          eventPortOpened += value;
        }
      }
      remove {
        lock (this) {
          eventPortOpened -= value;
        }
      }
    }

    /// <summary>
    /// This event is triggered when a port is closed using the control.
    /// </summary>
    public event EventHandler PortClosed {
      add {
        lock (this) {
          eventPortClosed += value;
        }
      }
      remove {
        lock (this) {
          eventPortClosed -= value;
        }
      }
    }

    PortManager manager;
    #endregion

    #region Default Constructor
    /// <summary>
    /// Defualt constructor for the PortSelectorControl
    /// </summary>
    public PortSelectorControl() {
      this.InitializeComponent();
      this.bOpenClose.Text = OPEN_STR;
      this.bOpenClose.Enabled = false;
      this.cbPort.Enabled = false;
    }

    #endregion

    #region Methods
    /// <summary>
    /// Manages the items for this port selector control.
    /// </summary>
    public PortManager Manager {
      get {
        return this.manager;
      }
      set {
        // Handlers move from the old manager to the new one so that only one manager drives the
        // list.
        if (value != this.manager) {
          if (this.manager != null) {
            this.manager.PortsChanged -= manager_PortsChanged;
            this.manager.IsOpenChanged -= manager_AfterIsOpen;
          }
          if (value != null) {
            value.PortsChanged += manager_PortsChanged;
            value.IsOpenChanged += manager_AfterIsOpen;
            SetPorts(value.Items);
            this.cbPort.Enabled = true;
          } else {
            this.bOpenClose.Enabled = false;
            this.cbPort.Enabled = false;
          }
          this.manager = value;
        }
      }
    }

    /// <summary>
    /// Gets a value indicating if the port has been opened.
    /// </summary>
    public bool IsOpen {
      get {
        if (SelectedPort == null) return false;
        return SelectedPort.IsOpen;
      }
    }

    /// <summary>
    /// Gets/Sets a value indicating whether the open/close button should be visible or not.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    public bool OpenCloseVisible {
      get {
        return this.bOpenClose.Visible;
      }
      set {
        if (value && !this.bOpenClose.Visible) {
          //Show it:
          this.cbPort.Size = new System.Drawing.Size(this.cbPort.Width - this.bOpenClose.Width, this.cbPort.Height);
          this.bOpenClose.Visible = true;
        } else if (!value && this.bOpenClose.Visible) {
          //Hide it:
          this.cbPort.Size = new System.Drawing.Size(this.cbPort.Width + this.bOpenClose.Width, this.cbPort.Height);
          this.bOpenClose.Visible = false;
        }
        Invalidate();
      }
    }

    /// <summary>
    /// Manages internally when a port is open or closed.
    /// </summary>
    private void manager_AfterIsOpen(object sender, bool state) {
      if (IsHandleCreated) {
        // Manager events may come from a non-UI thread. Changes are marshalled with Invoke and
        // skipped until the handle exists.
        InvokeMethod imethod = delegate {

          this.SetPorts(this.manager.Items);

          if (sender == this.SelectedPort) {
            // Tag equal to this marks a change started from this control's button. Only those
            // update the button text and raise PortOpened or PortClosed.
            if (this.SelectedPort.Tag == this)//An event triggered by clicking this control's button.
            {
              if (this.SelectedPort.IsOpen) {
                this.bOpenClose.Text = CLOSE_STR;
                this.cbPort.Enabled = false;
                if (this.eventPortOpened != null) {
                  this.eventPortOpened(this, EventArgs.Empty);
                }
              } else {
                this.bOpenClose.Text = OPEN_STR;
                this.cbPort.Enabled = true;
                if (this.eventPortClosed != null) {
                  this.eventPortClosed(this, EventArgs.Empty);
                }
              }
            }
            // Re-runs the enable logic for the button after the open state has changed.
            this.cbPort_SelectedIndexChanged(null, EventArgs.Empty);
          }

          return;
        };
        this.Invoke(imethod);
      }
    }

    /// <summary>
    /// Events that arrived before the handle existed were dropped, so the list is rebuilt here.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e) {
      base.OnHandleCreated(e);
      if (this.manager != null) {
        SetPorts(this.manager.Items);
      }
    }

    private void manager_PortsChanged(object sender, EventArgs e) {
      if (IsHandleCreated) {
        InvokeMethod imethod = delegate {
          this.SetPorts(this.manager.Items);

          return;
        };
        this.Invoke(imethod);
      }
    }

    /// <summary>
    /// Sets the ports to display in the Combo Box.
    /// </summary>
    /// <param name="ports">The ports to put in the list.</param>
    private void SetPorts(PortManager.PortItem[] ports) {
      int oldSelectedIndex = this.cbPort.SelectedIndex;
      this.cbPort.Items.Clear();
      if (ports != null) {
        /* Populate the selection box with the ports: */
        foreach (PortManager.PortItem port in ports) {
          this.cbPort.Items.Add(port);
        }

        /* Select the first port in the box and enable the control if there
         * were items put in the box. Otherwise disable the control: */
        if (ports.Length > 0) {
          // Tries to keep the previous index position, not the same port. Falls back to the first
          // item when the list has shrunk or nothing was selected.
          this.cbPort.SelectedIndex = (oldSelectedIndex >= 0 && oldSelectedIndex < ports.Length) ? oldSelectedIndex : 0;
        } else {
          this.cbPort.SelectedIndex = -1;
        }
      } else {
        this.bOpenClose.Enabled = false;
        this.cbPort.Enabled = false;
      }

      if (this.cbPort.SelectedIndex == -1) {
        this.bOpenClose.Enabled = false;
      }
    }

    /// <summary>
    /// Gets the port currently selected in the control.
    /// </summary>
    public Port SelectedPort {
      get {
        if (this.cbPort.SelectedItem == null) {
          return null;
        }
        return ((PortManager.PortItem)this.cbPort.SelectedItem).Port;
      }
    }

    /// <summary>
    /// Gets the port item currently selected in the control.
    /// </summary>
    public PortManager.PortItem SelectedItem {
      get {
        return (PortManager.PortItem)this.cbPort.SelectedItem;
      }
    }

    /// <summary>
    /// Gets the name of the port selected in the control.
    /// </summary>
    public string SelectedName {
      get {
        if (SelectedItem == null) return "";
        return SelectedItem.ToString();
      }
    }

    /// <summary>
    /// Selects the port with the given name in the list.
    /// </summary>
    /// <param name="port">Name of the port to select.</param>
    public void SelectPort(string port) {
      for (int i = 0; i < this.cbPort.Items.Count; i++) {
        PortManager.PortItem pi = this.cbPort.Items[i] as PortManager.PortItem;
        // Every match is selected in turn, so the last port with that name wins. No match leaves
        // the selection unchanged.
        if (pi.Name == port) {
          this.cbPort.SelectedIndex = i;
        }
      }
    }

    /// <summary>
    /// Open/Close button for ports control. This Uses IsOpen to determine what this button does.
    /// </summary>
    private void bOpenClose_Click(object sender, EventArgs e) {

      if (SelectedPort == null) {
        return;
      }
      //Set the Tag, this is how manager_AfterIsOpen knows this is a button press event.
      this.SelectedPort.Tag = this;

      // The button reads Open but the port is open elsewhere. It is closed first so that the
      // branch below reopens it under this control.
      if (this.bOpenClose.Text == OPEN_STR && this.SelectedPort.IsOpen) { this.SelectedPort.Close(); }


      if (!this.SelectedPort.IsOpen) {
        string configString = "";
        bool okayToOpen = true;
        /* BeforePortOpen lets the programmer configure the port via this event: */
        if (this.beforePortOpen != null) {
          // A handler returning false cancels the open. It may configure the port before Open
          // runs.
          okayToOpen = this.beforePortOpen(this, this.SelectedPort);
        }
        if (okayToOpen) {
          // configString is empty, so Open parses no parameters and keeps the current address.
          SelectedPort.Open(configString);
        }
      } else {
        this.SelectedPort.Close();
      }
    }

    /// <summary>
    /// Changes the enable value of the open port button.
    /// </summary>
    private void cbPort_SelectedIndexChanged(object sender, EventArgs e) {
      //If the port is already open, don't allow the open button to be active:
      if (this.SelectedPort == null || this.cbPort.SelectedIndex == -1) {
        this.bOpenClose.Enabled = false;
        return;
      }

      // A port opened by something other than this control cannot be toggled from here.
      if (this.SelectedPort.IsOpen && this.bOpenClose.Text == OPEN_STR) {
        this.bOpenClose.Enabled = false;
        return;
      }

      this.bOpenClose.Enabled = true;
    }

    #endregion

    delegate void InvokeMethod();

  }
}
