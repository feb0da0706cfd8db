/*
 * Defines two owner-drawn Windows Forms controls with a dark palette: Casilla paints a CheckBox
 * itself, and Barra is a plain Control that draws a filled progress bar. Both constructors turn on
 * UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer, so OnPaint alone draws the whole
 * control into a buffer. ResizeRedraw makes them repaint whenever their size changes.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DallaRo
{
    /// <summary>
    /// Casilla de verificación dibujada a mano (estilo oscuro, igual que la barra).
    /// </summary>
    internal class Casilla : CheckBox
    {
        public Casilla()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            ForeColor = Color.FromArgb(216, 231, 248);
            Font = new Font("Segoe UI", 9f);
            Cursor = Cursors.Hand;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Clears to the parent's background so the control blends in, or to a fixed dark color
            // when it has no parent.
            g.Clear(Parent != null ? Parent.BackColor : Color.FromArgb(5, 8, 14));

            int box = 14;
            // Centers the 14-pixel box vertically; for example, Height 24 gives y = 5.
            int y = (Height - box) / 2;
            Rectangle r = new Rectangle(1, y, box, box);
            using (SolidBrush b = new SolidBrush(Checked ? Color.FromArgb(34, 115, 198) : Color.FromArgb(9, 16, 26)))
                g.FillRectangle(b, r);
            using (Pen p = new Pen(Color.FromArgb(78, 108, 140)))
                g.DrawRectangle(p, r);
            if (Checked)
            {
                using (Pen p = new Pen(Color.White, 2f))
                {
                    p.StartCap = LineCap.Round;
                    p.EndCap = LineCap.Round;
                    // The tick is two strokes through three points measured from the box's
                    // top-left corner, sized for the fixed 14-pixel box.
                    g.DrawLines(p, new[]
                    {
                        new Point(r.Left + 3, r.Top + 7),
                        new Point(r.Left + 6, r.Top + 10),
                        new Point(r.Left + 11, r.Top + 4)
                    });
                }
            }
            // The label starts 9 pixels right of the box and is cut with an ellipsis when it is
            // wider than the space left.
            TextRenderer.DrawText(g, Text, Font, new Rectangle(box + 9, 0, Width - box - 9, Height),
                ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// Barra de progreso dibujada a mano (estilo oscuro).
    /// </summary>
    internal class Barra : Control
    {
        private int valor;
        public int Valor
        {
            get { return valor; }
            set
            {
                // Clamps to 0..100 and repaints only when the stored value changes; setting 150
                // stores 100.
                int v = value;
                if (v < 0) v = 0;
                if (v > 100) v = 100;
                if (v != valor)
                {
                    valor = v;
                    Invalidate();
                }
            }
        }

        public Barra()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.FromArgb(9, 16, 26);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.FromArgb(9, 16, 26));
            // The fill uses the inner width inside the 1-pixel border; Width 202 and valor 37 give
            // ancho = (int)(200 × 0.37) = 74.
            int w = Width - 2;
            int ancho = (int)(w * (valor / 100.0));
            if (ancho > 0)
            {
                using (SolidBrush b = new SolidBrush(Color.FromArgb(34, 115, 198)))
                    g.FillRectangle(b, 1, 1, ancho, Height - 2);
            }
            // The border is drawn after the fill so the fill never covers it; Width - 1 and Height
            // - 1 keep its right and bottom edges inside the control.
            using (Pen p = new Pen(Color.FromArgb(24, 40, 60)))
                g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }
    }
}
