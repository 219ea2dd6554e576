/*
 * Setup window that collects the folder and three options, then runs Installer.Run on a background
 * thread. All layout numbers are for 96 dpi and are multiplied by one factor from ScaleFactor. The
 * finished flag switches both buttons: before installation they install and cancel, afterwards
 * they finish and open the video folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

internal class SetupForm : Form {
    /// <summary>
    /// Set only by Finished. It is the switch MainClick and SecondClick test.
    /// </summary>
    private bool finished;
    private readonly float scale; // Skalierung relativ zu 96 dpi

    private readonly TextBox dirBox = new TextBox();
    private readonly Button browseBtn = new Button();
    private readonly CheckBox autostartBox = new CheckBox();
    private readonly CheckBox desktopBox = new CheckBox();
    private readonly CheckBox startBox = new CheckBox();
    private readonly ProgressBar bar = new ProgressBar();
    private readonly Label status = new Label();
    private readonly Button mainBtn = new Button();
    private readonly Button secondBtn = new Button();

    private static readonly Color Bg = Color.FromArgb(0x11, 0x11, 0x11);
    private static readonly Color Panel2 = Color.FromArgb(0x22, 0x22, 0x22);
    private static readonly Color Muted = Color.FromArgb(0xA0, 0xA0, 0xA0);
    private static readonly Color Accent = Color.FromArgb(0x8B, 0x5C, 0xF6);

    public SetupForm(string dir) {
        Text = "ObvoTro installieren";
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Bg;
        ForeColor = Color.White;
        // Must be computed before the ScaledFont calls below, which read scale.
        scale = ScaleFactor();

        // Keine automatische WinForms-Skalierung: Schriften und Groessen werden selbst mit scale skaliert.
        Font = ScaledFont("Segoe UI", 10f);
        // Turned off so the explicit Scale call at the end of the constructor is not applied
        // twice.
        AutoScaleMode = AutoScaleMode.None;
        // 620x500 is the 96-dpi size that ScaleFactor also uses in its fit check.
        ClientSize = new Size(620, 500);
        DoubleBuffered = true;
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

        AddLabel("ObvoTro", ScaledFont("Segoe UI Semibold", 20f), Color.White,
            0, 150, 620, 44, ContentAlignment.MiddleCenter);
        AddLabel("Videoplayer für Displaystelen  ·  www.vendor.example", Font, Muted,
            0, 194, 620, 24, ContentAlignment.MiddleCenter);

        AddLabel("Installationsordner", ScaledFont("Segoe UI", 9f), Muted,
            40, 240, 300, 20, ContentAlignment.MiddleLeft);
        dirBox.SetBounds(40, 262, 430, 28);
        dirBox.Text = dir;
        dirBox.BackColor = Panel2;
        dirBox.ForeColor = Color.White;
        dirBox.BorderStyle = BorderStyle.FixedSingle;
        Controls.Add(dirBox);

        StyleButton(browseBtn, "Ändern …", Panel2);
        browseBtn.SetBounds(480, 261, 100, 29);
        // The chosen folder gets "ObvoTro" appended, so D:\Apps becomes D:\Apps\ObvoTro.
        browseBtn.Click += delegate {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog()) {
                dlg.Description = "Ordner für den ObvoTro wählen";
                dlg.SelectedPath = dirBox.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    dirBox.Text = Path.Combine(dlg.SelectedPath, "ObvoTro");
            }
        };
        Controls.Add(browseBtn);

        AddCheck(autostartBox, "Automatisch mit Windows starten (Autostart)", 306);
        AddCheck(desktopBox, "Verknüpfung auf dem Desktop", 334);
        AddCheck(startBox, "ObvoTro nach der Installation starten", 362);

        // The bar and the status label share y = 402; MainClick moves the status down to 418 once
        // the bar is shown.
        bar.SetBounds(40, 402, 540, 8);
        bar.Visible = false;
        Controls.Add(bar);
        status.SetBounds(40, 402, 540, 40);
        status.ForeColor = Muted;
        status.Text = "Die Videos kommen später in den Ordner „obvotrovideo“ auf dem Desktop.";
        Controls.Add(status);

        StyleButton(mainBtn, "Installieren", Accent);
        mainBtn.SetBounds(420, 446, 160, 36);
        mainBtn.Font = ScaledFont("Segoe UI Semibold", 10.5f);
        mainBtn.Click += MainClick;
        Controls.Add(mainBtn);
        AcceptButton = mainBtn;
        ActiveControl = mainBtn; // Fokus explizit setzen, sonst bleibt er beim uebergebenen Ordner-Textfeld stehen.

        StyleButton(secondBtn, "Abbrechen", Panel2);
        secondBtn.SetBounds(290, 446, 120, 36);
        secondBtn.Click += SecondClick;
        Controls.Add(secondBtn);

        // Alle Groessen oben gelten fuer 96 dpi und werden hier mit scale skaliert.
        Scale(new SizeF(scale, scale));
    }

    /// <summary>
    /// At scale 1.5, 10 pt becomes 10*96/72 = 13.33 px, times 1.5 = 20 px.
    /// </summary>
    private Font ScaledFont(string name, float pt) {
        // Punkt in Pixel umrechnen, dann mit scale skalieren
        return new Font(name, pt * 96f / 72f * scale, GraphicsUnit.Pixel);
    }

    private float ScaleFactor() {
        float dpi = 1f;
        // If CreateGraphics fails, the dpi factor stays 1.
        try { using (Graphics g = CreateGraphics()) dpi = g.DpiX / 96f; } catch { }
        // Auch nach Bildschirmaufloesung hochskalieren, bezogen auf 1080 Pixel Hoehe
        Rectangle sb = Screen.PrimaryScreen.Bounds;
        // A 3840x2160 screen at 96 dpi gives byPixels = 2, so wanted = 2. fit = min(5.57, 3.89),
        // so 2 is returned. The outer Math.Max never lets the window shrink below its 96-dpi size.
        float byPixels = Math.Min(sb.Width, sb.Height) / 1080f;
        float wanted = Math.Max(dpi, byPixels);
        // Das Fenster muss auf den Bildschirm passen
        float fit = Math.Min(sb.Width * 0.9f / 620f, sb.Height * 0.9f / 500f);
        return Math.Max(1f, Math.Min(wanted, fit));
    }

    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        // Centred horizontally and 86 design pixels down, drawn at three times the window scale.
        Logo.Draw(e.Graphics, ClientSize.Width / 2f, 86f * scale, 3f * scale);
    }

    private void AddLabel(string text, Font font, Color color, int x, int y, int w, int h, ContentAlignment align) {
        Label l = new Label();
        l.Text = text;
        l.Font = font;
        l.ForeColor = color;
        l.TextAlign = align;
        l.BackColor = Color.Transparent;
        l.SetBounds(x, y, w, h);
        Controls.Add(l);
    }

    private void AddCheck(CheckBox c, string text, int y) {
        c.Text = text;
        // All three options start checked.
        c.Checked = true;
        c.FlatStyle = FlatStyle.Flat;
        c.ForeColor = Color.White;
        c.SetBounds(40, y, 540, 26);
        Controls.Add(c);
    }

    private static void StyleButton(Button b, string text, Color back) {
        b.Text = text;
        b.FlatStyle = FlatStyle.Flat;
        b.FlatAppearance.BorderSize = 0;
        b.BackColor = back;
        b.ForeColor = Color.White;
        b.Cursor = Cursors.Hand;
        b.UseVisualStyleBackColor = false;
    }

    /// <summary>
    /// After a successful install the same button starts the player if that is checked, then closes
    /// the window.
    /// </summary>
    private void MainClick(object sender, EventArgs e) {
        if (finished) {
            if (startBox.Checked) {
                try { Installer.StartPlayer(dirBox.Text.Trim()); } catch { }
            }
            Close();
            return;
        }

        string dir = dirBox.Text.Trim();
        bool autostart = autostartBox.Checked;
        bool desktop = desktopBox.Checked;
        // startBox stays enabled because it is read only when the install finishes.
        foreach (Control c in new Control[] { dirBox, browseBtn, autostartBox, desktopBox, mainBtn, secondBtn })
            c.Enabled = false;
        bar.Visible = true;
        // Scaled by hand because Scale already ran in the constructor.
        status.Top = (int)(418 * scale);
        // Progress callbacks come from the worker thread, so each UI update goes through
        // BeginInvoke. As a background thread, the worker does not keep the process alive after
        // the window closes.
        Thread worker = new Thread(delegate() {
            try {
                Installer.Run(dir, autostart, desktop, delegate(int pct, string text) {
                    // Run reports 0–100, which matches the ProgressBar's default range.
                    BeginInvoke((MethodInvoker)delegate { bar.Value = pct; status.Text = text; });
                });
                BeginInvoke((MethodInvoker)Finished);
            } catch (Exception ex) {
                BeginInvoke((MethodInvoker)delegate { Failed(ex); });
            }
        });
        worker.IsBackground = true;
        worker.Start();
    }

    private void Finished() {
        finished = true;
        bar.Value = 100;
        status.ForeColor = Color.White;
        status.Text = "Fertig! Jetzt die Videos in den Ordner „obvotrovideo“ auf dem Desktop kopieren.";
        // "&&" shows a literal ampersand, since a single & marks a mnemonic.
        mainBtn.Text = startBox.Checked ? "Fertig && starten" : "Fertig";
        mainBtn.Enabled = true;
        secondBtn.Text = "Videoordner öffnen";
        secondBtn.Enabled = true;
        // Widened for the longer text and scaled by hand because it is set after the constructor's
        // Scale call.
        secondBtn.SetBounds((int)(240 * scale), (int)(446 * scale), (int)(170 * scale), (int)(36 * scale));
        startBox.Enabled = true;
        mainBtn.Focus();
    }

    private void Failed(Exception ex) {
        bar.Visible = false;
        // Moves the status back into the place of the now hidden bar.
        status.Top = (int)(402 * scale);
        status.ForeColor = Color.FromArgb(0xFF, 0x78, 0x78);
        status.Text = "Installation fehlgeschlagen: " + ex.Message;
        // Everything is enabled again and finished stays false, so pressing the main button
        // retries the install.
        foreach (Control c in new Control[] { dirBox, browseBtn, autostartBox, desktopBox, mainBtn, secondBtn })
            c.Enabled = true;
    }

    private void SecondClick(object sender, EventArgs e) {
        if (!finished) { Close(); return; }
        string video = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "obvotrovideo");
        // The path is quoted so a desktop path with spaces reaches explorer as one argument;
        // failures are ignored.
        try { System.Diagnostics.Process.Start("explorer.exe", "\"" + video + "\""); } catch { }
    }
}
