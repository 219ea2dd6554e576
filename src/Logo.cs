/*
 * Draws the vector logo: white stroked letters and two gradient strokes in design units, placed by
 * a translate and scale transform. A faint "Labs" caption follows in device pixels once that
 * transform is undone.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

internal static class Logo {
    public static void Draw(Graphics g, float cx, float cy, float scale) {
        GraphicsState st = g.Save();
        g.SmoothingMode = SmoothingMode.AntiAlias;

        // With offsets of 54 and 19 design units, (cx, cy) lands inside the logo; at scale 3 the
        // origin sits 162 px left of and 57 px above that point.
        float x0 = cx - 54f * scale;
        float y0 = cy - 19f * scale;
        // Translating before scaling keeps the offset in device pixels, while all later
        // coordinates are multiplied by scale.
        g.TranslateTransform(x0, y0);
        g.ScaleTransform(scale, scale);

        using (Pen white = RoundPen(Brushes.White, 3.5f)) {
            // 'C' aus vier Bezier-Segmenten
            using (GraphicsPath p = new GraphicsPath()) {
                // The curve starts at (24,16), swings left to x = 3 and ends at (24,28), so the
                // letter opens to the right.
                p.AddBezier(24f, 16f, 22f, 12f, 18f, 9f, 13.5f, 9f);
                p.AddBezier(13.5f, 9f, 7f, 9f, 3f, 14f, 3f, 22f);
                p.AddBezier(3f, 22f, 3f, 30f, 7f, 35f, 13.5f, 35f);
                p.AddBezier(13.5f, 35f, 18f, 35f, 22f, 32f, 24f, 28f);
                g.DrawPath(white, p);
            }

            g.DrawLines(white, new PointF[] {
                new PointF(32f, 35f), new PointF(42f, 9f), new PointF(52f, 35f) });  // 'A'
            g.DrawLine(white, 35.5f, 27f, 48.5f, 27f);                               // A-Querstrich
            g.DrawLines(white, new PointF[] {                                        // 'Z'
                new PointF(58f, 9f), new PointF(74f, 9f),
                new PointF(58f, 35f), new PointF(74f, 35f) });
        }

        // zwei Striche mit Violett-Verlauf
        using (LinearGradientBrush lg = new LinearGradientBrush(
                new PointF(6f, 12f), new PointF(22f, 3f),
                Color.FromArgb(139, 92, 246), Color.FromArgb(236, 72, 153)))
        using (Pen gp = RoundPen(lg, 2.5f)) {
            // The gradient runs from (6,12) to (22,3), so the left stroke takes the first colour
            // and the right stroke the second.
            g.DrawLine(gp, 6f, 12f, 11f, 3f);
            g.DrawLine(gp, 22f, 12f, 17f, 3f);
        }

        // 'Labs' - licht, halbtransparent
        g.Restore(st);
        // After Restore no transform applies, so the font size is scaled by hand.
        using (Font f = new Font("Segoe UI Light", 13f * scale, GraphicsUnit.Pixel))
        using (SolidBrush b = new SolidBrush(Color.FromArgb(0x66, 255, 255, 255))) {
            // Cell ascent over em height, times the pixel size, gives the ascent in pixels.
            // Subtracting it puts the text baseline at design y = 30.
            float em = f.Size * f.FontFamily.GetCellAscent(FontStyle.Regular)
                     / f.FontFamily.GetEmHeight(FontStyle.Regular);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // GenericTypographic drops the extra padding so the computed position holds. x is
            // moved left by a tenth of the font size.
            g.DrawString("Labs", f, b, x0 + 80f * scale - f.Size * 0.1f, y0 + 30f * scale - em, StringFormat.GenericTypographic);
        }
    }

    /// <summary>
    /// The caller owns the pen and disposes it.
    /// </summary>
    private static Pen RoundPen(Brush b, float w) {
        Pen p = new Pen(b, w);
        p.StartCap = LineCap.Round;
        p.EndCap = LineCap.Round;
        p.LineJoin = LineJoin.Round;
        return p;
    }
}
