/*
 * Shows the sorted serial port names in a drop-down list and reloads them only when the set of
 * names has changed. A reload is tried on mouse down, on entering the control, or on a pump
 * callback once EventPump is set. While reloading, it suppresses SelectedIndexChanged and tries to
 * keep the selected position.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace Eltalor.Windows.Forms
{
    public class SerialComboBox : ComboBox
    {
        /// <summary>
        /// True while Populate rebuilds the items, so the clear and the reselect raise no
        /// SelectedIndexChanged.
        /// </summary>
        public bool mdlock = false;
        public bool useOnClick = true;
        public String[] ports = new String[0];
        public TimerEventPump eventPump;

        public SerialComboBox()
        {
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.useOnClick = true;

            this.Items.Clear();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Reloads before the base handler runs, so the list already holds the current ports.
            if (useOnClick)
                Populate();

            base.OnMouseDown(e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if(!mdlock)
                base.OnSelectedIndexChanged(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            this.Populate();
        }

        public void Populate()
        {
            if (HasPortsChanged())
            {
                int selected = this.SelectedIndex;

                this.ports = SerialPort.GetPortNames();
                Array.Sort(ports);

                mdlock = true;

                Items.Clear();
                Items.AddRange(ports);

                // Keeps the position, not the name: with index 2 selected and three ports dropping
                // to two, index 1 is chosen, and no ports gives -1, which means no selection.
                this.SelectedIndex = (selected < Items.Count ? selected : Items.Count - 1);

                mdlock = false;
            }
        }

        private void OnPopulate(object sender, EventArgs args)
        {
            Populate();
        }

        public Boolean HasPortsChanged()
        {
            String[] temp = SerialPort.GetPortNames();

            Array.Sort(temp);

            if (ports.Length != temp.Length)
                return true;

            for (int i = 0; i < temp.Length; ++i)
            {
                // Names are compared after trimming, so names that differ only in surrounding
                // whitespace count as unchanged.
                if (ports[i].Trim() != temp[i].Trim())
                    return true;
            }

            return false;
        }

        public TimerEventPump EventPump
        {
            get { return this.eventPump; }
            set
            {
                // Removes the handler from the old pump first, so switching pumps does not leave
                // OnPopulate registered on the old one.
                if (this.eventPump != null)
                    this.eventPump.Remove(OnPopulate);

                this.eventPump = value;

                if (value != null)
                {
                    this.eventPump.Add(400, OnPopulate, this, EventArgs.Empty);
                    // With a pump set, mouse-down reloads stop, and setting null turns them back
                    // on; OnEnter reloads in either case.
                    this.useOnClick = false;
                }
                else
                    this.useOnClick = true;
            }
        }

    }
}
