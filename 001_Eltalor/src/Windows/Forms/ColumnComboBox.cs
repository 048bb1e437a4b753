using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;


namespace Eltalor.Windows.Forms
{
    public class ColumnComboBox : System.Windows.Forms.ComboBox
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants
        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // ColumnComboBox
            //
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        public ColumnComboBox() : base()
        {
            InitializeComponent();
        }
        public ColumnComboBox(System.ComponentModel.IContainer container) : base()
        {
            container.Add(this);
            InitializeComponent();
        }
        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
        }

        /// <summary>
        /// Items are drawn as semicolon-separated text, but only the first column is painted.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index > -1)
            {
                // Only the leading part before the first semicolon is shown; "A;B" displays as
                // "A".
                string [] itemStrings = this.Items[e.Index].ToString().Split(';');

                // T‰me des fonds
                // Every item paints its background, in the highlight colour when selected, so
                // no earlier highlight is left behind.
                e.DrawBackground();
                for (int i = 0; i < itemStrings.Length; i++)
                {
                    if (i == 0)
                    {
                        // Drawn at x = 0 inside the item bounds, with the row's top edge as y.
                        using (SolidBrush brush = new SolidBrush(e.ForeColor))
                            e.Graphics.DrawString(itemStrings[i], e.Font, brush, new PointF(0, e.Bounds.Y));
                    }
                }

                if (!e.State.Contains(DrawItemState.NoFocusRect))
                {
                    e.DrawFocusRectangle();
                }

            }
        }
    }
}
