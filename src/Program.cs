/*
 * Installs a set of web apps as desktop programs: it picks an installed Chrome or Edge, writes
 * each app's icon under a per-user folder, and creates a desktop and a start-menu shortcut per app
 * that opens its URL in app mode with its own profile directory. Main runs these steps in order
 * (find browser, compute one shared window rectangle, extract icons, create profiles and
 * shortcuts), then either launches the fifth app at once (--silent) or shows CinemaFinishForm. The
 * form gets the launch action as a delegate, so the launch command line is built in one place.
 * --check only reports whether a browser was found.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;

namespace ZenlaRel
{
    /// <summary>
    /// Borderless, custom-painted finish dialog; layout uses fixed pixel coordinates that assume
    /// the 490x408 size set in the constructor.
    /// </summary>
    internal class CinemaFinishForm : Form
    {
        /// <summary>
        /// Optional image painted at the top-left in OnPaint; null skips it.
        /// </summary>
        private readonly Image _logo;
        /// <summary>
        /// Run only by the primary button, never by the close or later controls.
        /// </summary>
        private readonly Action _onLaunch;

        /// <summary>
        /// Used with SendMessage in DragMouseDown so a borderless window can still be dragged.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wp, int lp);

        /// <summary>
        /// Called only from the HandleCreated handler, because it needs a real window handle.
        /// </summary>
        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int val, int sz);

        /// <summary>
        /// Items are placed two per row; the layout leaves room for three rows (six items) before
        /// the footer at y=266.
        /// </summary>
        public CinemaFinishForm(Image logo, string title, string subtitle, string[] items, string primaryText, Action onLaunch)
        {
            _logo = logo;
            _onLaunch = onLaunch;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(9, 13, 26);
            ForeColor = Color.FromArgb(241, 245, 249);
            DoubleBuffered = true;
            Width = 490;
            Height = 408;
            Font = new Font("Microsoft YaHei UI", 9.5f);
            ShowInTaskbar = true;
            Text = title;

            // The handler runs once the handle exists; any exception is swallowed and the returned
            // status is ignored, so a failed call leaves the window as it was.
            HandleCreated += (s, e) =>
            {
                try
                {
                    int pref = 2;
                    DwmSetWindowAttribute(Handle, 33, ref pref, sizeof(int));
                }
                catch { }
            };

            // Dragging
            MouseDown += DragMouseDown;

            // Close button
            Label closeBtn = new Label
            {
                Text = "×",
                ForeColor = Color.FromArgb(148, 163, 184),
                BackColor = Color.Transparent,
                Font = new Font("Segoe UI", 15f, FontStyle.Regular),
                Size = new Size(34, 34),
                Location = new Point(Width - 46, 14),
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.Hand
            };
            closeBtn.MouseEnter += (s, e) => { closeBtn.ForeColor = Color.White; };
            closeBtn.MouseLeave += (s, e) => { closeBtn.ForeColor = Color.FromArgb(148, 163, 184); };
            closeBtn.Click += (s, e) => Close();
            Controls.Add(closeBtn);

            // Title
            Label lblTitle = new Label
            {
                Text = title,
                ForeColor = Color.FromArgb(248, 250, 252),
                BackColor = Color.Transparent,
                Font = new Font("Microsoft YaHei UI", 13.5f, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(78, 28)
            };
            // Labels cover most of the form, so each one forwards left-button presses to
            // DragMouseDown; otherwise the window could only be dragged from the bare background.
            lblTitle.MouseDown += DragMouseDown;
            Controls.Add(lblTitle);

            // Subtitle
            Label lblSub = new Label
            {
                Text = subtitle,
                ForeColor = Color.FromArgb(148, 163, 184),
                BackColor = Color.Transparent,
                Font = new Font("Microsoft YaHei UI", 8.8f),
                AutoSize = true,
                Location = new Point(79, 56)
            };
            lblSub.MouseDown += DragMouseDown;
            Controls.Add(lblSub);

            // Features list
            int checkTop = 104;
            for (int i = 0; i < items.Length; i++)
            {
                // Worked example: i=3 gives col 1 and row 1, so x = 30 + 218 = 248 and y = 104 +
                // 46 = 150; the last of six items sits at y=196.
                int col = i % 2;
                int row = i / 2;
                int x = 30 + col * 218;
                int y = checkTop + row * 46;

                Label lblCheck = new Label
                {
                    Text = "✓",
                    ForeColor = Color.FromArgb(228, 194, 122),
                    BackColor = Color.Transparent,
                    Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                    Size = new Size(20, 24),
                    Location = new Point(x, y),
                    TextAlign = ContentAlignment.MiddleLeft
                };
                lblCheck.MouseDown += DragMouseDown;
                Controls.Add(lblCheck);

                // Starts 20 px right of the check mark and is 192 px wide, so a second-column
                // label ends at 460, inside the 490 px form.
                Label lblFeat = new Label
                {
                    Text = items[i],
                    ForeColor = Color.FromArgb(226, 232, 240),
                    BackColor = Color.Transparent,
                    Font = new Font("Microsoft YaHei UI", 9.2f),
                    Size = new Size(192, 24),
                    Location = new Point(x + 20, y),
                    TextAlign = ContentAlignment.MiddleLeft
                };
                lblFeat.MouseDown += DragMouseDown;
                Controls.Add(lblFeat);
            }

            // Footer messaging between features and buttons
            Label lblFooter = new Label
            {
                Text = "全部 V12.1 专属星宇图标已同步至桌面与开始菜单 · 独立窗口可自由拖动与钉任务栏",
                ForeColor = Color.FromArgb(120, 140, 170),
                BackColor = Color.Transparent,
                Font = new Font("Microsoft YaHei UI", 8.5f),
                Size = new Size(Width - 60, 36),
                Location = new Point(30, 266)
            };
            lblFooter.MouseDown += DragMouseDown;
            Controls.Add(lblFooter);

            // Later button
            Button btnLater = new Button
            {
                Text = "稍后打开",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(18, 26, 46),
                ForeColor = Color.FromArgb(203, 213, 225),
                Font = new Font("Microsoft YaHei UI", 9.5f),
                Size = new Size(124, 42),
                Location = new Point(30, 336),
                Cursor = Cursors.Hand
            };
            btnLater.FlatAppearance.BorderColor = Color.FromArgb(46, 62, 96);
            btnLater.FlatAppearance.BorderSize = 1;
            // Closing without running _onLaunch; Application.Run in Main then returns.
            btnLater.Click += (s, e) => Close();
            Controls.Add(btnLater);

            // Launch button (primary, gold)
            Button btnGo = new Button
            {
                Text = primaryText,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(230, 196, 128),
                ForeColor = Color.FromArgb(10, 15, 30),
                Font = new Font("Microsoft YaHei UI", 10f, FontStyle.Bold),
                Size = new Size(292, 42),
                Location = new Point(168, 336),
                Cursor = Cursors.Hand
            };
            btnGo.FlatAppearance.BorderSize = 0;
            btnGo.MouseEnter += (s, e) => { btnGo.BackColor = Color.FromArgb(242, 212, 148); };
            btnGo.MouseLeave += (s, e) => { btnGo.BackColor = Color.FromArgb(230, 196, 128); };
            // Exceptions from the launch delegate are swallowed, so the dialog always closes even
            // if the browser cannot start.
            btnGo.Click += (s, e) => 
            {
                try
                {
                    if (_onLaunch != null) _onLaunch();
                }
                catch { }
                Close();
            };
            Controls.Add(btnGo);

            // Makes Enter trigger the launch, the same as clicking it. A focused button takes Enter
            // for itself, and btnLater comes first in tab order, so btnGo also gets the focus.
            AcceptButton = btnGo;
            ActiveControl = btnGo;
        }

        /// <summary>
        /// Only the left button starts a drag; releasing mouse capture first and then sending the
        /// standard non-client left-button-down on the caption area makes Windows run its own
        /// window move loop.
        /// </summary>
        private void DragMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(Handle, 0xA1, 0x02, 0);
            }
        }

        /// <summary>
        /// Draws decoration under the child controls: two corner glows, a one-pixel frame, two
        /// dividers and the logo.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            // Background: draw subtle glowing radial halos in background corners
            using (GraphicsPath path = new GraphicsPath())
            {
                // Ellipse partly off the top-right edge, so only its lower-left part shows as a
                // glow.
                path.AddEllipse(Width - 260, -120, 380, 320);
                using (PathGradientBrush brush = new PathGradientBrush(path))
                {
                    brush.CenterColor = Color.FromArgb(38, 72, 130, 220);
                    // The edge color has zero alpha and the form's background RGB, so the gradient
                    // fades into the background with no visible rim.
                    brush.SurroundColors = new Color[] { Color.FromArgb(0, BackColor) };
                    g.FillPath(brush, path);
                }
            }

            using (GraphicsPath path2 = new GraphicsPath())
            {
                path2.AddEllipse(-90, -80, 260, 220);
                using (PathGradientBrush brush2 = new PathGradientBrush(path2))
                {
                    brush2.CenterColor = Color.FromArgb(24, 232, 198, 126);
                    brush2.SurroundColors = new Color[] { Color.FromArgb(0, BackColor) };
                    g.FillPath(brush2, path2);
                }
            }

            // Thin border frame
            using (Pen borderPen = new Pen(Color.FromArgb(44, 255, 255, 255), 1))
            {
                // Width-1 and Height-1 keep the right and bottom edges inside the client area.
                g.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
            }

            // 2 horizontal divider lines in body
            using (Pen dividerPen = new Pen(Color.FromArgb(24, 255, 255, 255), 1))
            {
                // Dividers sit between the header (y 26 to 66) and the item grid at 104, and
                // between the footer (266 to 302) and the buttons at 336.
                g.DrawLine(dividerPen, 30, 88, Width - 30, 88);
                g.DrawLine(dividerPen, 30, 316, Width - 30, 316);
            }

            // Logo at top-left
            if (_logo != null)
            {
                // Scaled to 40x40, so the 48x48 bitmap from Main is drawn slightly smaller, left
                // of the title that starts at x=78.
                g.DrawImage(_logo, new Rectangle(28, 26, 40, 40));
            }
        }
    }

    static class Program
    {
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        /// <summary>
        /// Checks fixed paths in order, so Chrome wins over Edge and machine-wide installs win over
        /// per-user ones; returns the first existing file or null if none exists.
        /// </summary>
        private static string FindBrowser()
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string[] candidates = new string[]
            {
                @"C:\Program Files\Google\Chrome\Application\chrome.exe",
                @"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe",
                Path.Combine(local, @"Google\Chrome\Application\chrome.exe"),
                @"C:\Program Files (x86)\Microsoft\Edge\Application\msedge.exe",
                @"C:\Program Files\Microsoft\Edge\Application\msedge.exe",
                Path.Combine(local, @"Microsoft\Edge\Application\msedge.exe")
            };
            foreach (string c in candidates)
            {
                if (File.Exists(c)) return c;
            }
            return null;
        }

        /// <summary>
        /// If no manifest resource has exactly this name, nothing is written and no error is
        /// raised; an existing file at outPath is overwritten.
        /// </summary>
        private static void ExtractResource(string resName, string outPath)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            using (Stream s = asm.GetManifestResourceStream(resName))
            {
                if (s == null) return;
                using (FileStream fs = new FileStream(outPath, FileMode.Create, FileAccess.Write))
                {
                    s.CopyTo(fs);
                }
            }
        }

        /// <summary>
        /// Late-bound COM through dynamic; Save creates or overwrites the .lnk file. CreateObject
        /// activates WScript.Shell through COM on Windows, and under Mono creates the class whose
        /// ProgId is WScript.Shell from an assembly in the program's folder.
        /// </summary>
        private static void CreateShortcut(string lnkPath, string target, string arguments, string iconPath, string desc)
        {
            dynamic shell = Microsoft.VisualBasic.Interaction.CreateObject("WScript.Shell");
            dynamic shortcut = shell.CreateShortcut(lnkPath);
            shortcut.TargetPath = target;
            shortcut.Arguments = arguments;
            shortcut.Description = desc;
            // Without the icon file the shortcut keeps the target executable's own icon.
            if (File.Exists(iconPath)) shortcut.IconLocation = iconPath + ",0";
            shortcut.Save();
        }

        /// <summary>
        /// WinForms and the WScript.Shell COM object both need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Exceptions from the call are swallowed so setup still runs if it fails.
            try { SetProcessDPIAware(); } catch { }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool checkMode = false;
            bool silent = false;
            // Flags are matched case-insensitively anywhere in the arguments; unknown arguments
            // are ignored.
            foreach (string a in args)
            {
                if (a.Equals("--check", StringComparison.OrdinalIgnoreCase)) checkMode = true;
                if (a.Equals("--silent", StringComparison.OrdinalIgnoreCase)) silent = true;
            }

            string browser = FindBrowser();
            // Reports and exits before anything is written: exit code 2 when no browser is found,
            // 0 otherwise.
            if (checkMode)
            {
                Console.WriteLine("SETUP_CINEMA_V5_OK browser=" + (browser ?? "none"));
                return browser == null ? 2 : 0;
            }

            // With no usable browser, nothing is installed; the main site is opened with the
            // shell's default handler instead and the exit code is still 0.
            if (browser == null)
            {
                Process.Start(new ProcessStartInfo("https://portal.example/") { UseShellExecute = true });
                return 0;
            }

            string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoldaRen");
            string iconsDir = Path.Combine(baseDir, "icons");
            Directory.CreateDirectory(iconsDir);

            Rectangle work = Screen.PrimaryScreen.WorkingArea;
            // Each side is 84 or 86 percent of the work area, clamped to 920..1280 by 640..820.
            // Worked example for a 1920x1040 work area: w = 1280, h = 820, x = 320, y = 110. For
            // 1366x728: w = 1147, h = 640 (626 raised), x = 109, y = 44.
            int w = Math.Min(1280, Math.Max(920, (int)(work.Width * 0.84)));
            int h = Math.Min(820, Math.Max(640, (int)(work.Height * 0.86)));
            // The 24 px floor keeps the window's top-left off the screen edge when the clamped
            // size is wider or taller than the work area.
            int x = work.Left + Math.Max(24, (work.Width - w) / 2);
            int y = work.Top + Math.Max(24, (work.Height - h) / 2);

            // Embedded apps
            AppDef[] apps = new AppDef[]
            {
                new AppDef("星灵 · SoldaRen", "https://portal.example/", "master"),
                new AppDef("星策 · Wolong Oracle", "https://portal.example/wolong/", "wolong"),
                new AppDef("星客 · SoldaRen Reply", "https://portal.example/soldaren/", "reply"),
                new AppDef("星影 · SoldaRen Video", "https://portal.example/studio/", "video"),
                new AppDef("星翼 · SoldaRen Air", "https://portal.example/air/", "air"),
                new AppDef("星月 · SoldaRen Venia", "https://portal.example/venia/", "venia")
            };

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string startMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "SoldaRen");
            Directory.CreateDirectory(startMenu);

            // Key names the icon resource, icon file and profile folder; Title names both .lnk
            // files, so two apps sharing a Title would overwrite each other's shortcuts.
            foreach (AppDef app in apps)
            {
                string icoName = app.Key + ".ico";
                string icoPath = Path.Combine(iconsDir, icoName);
                // The manifest resource name and file name are the same string, for example
                // "air.ico".
                ExtractResource(icoName, icoPath);

                // A separate user-data-dir per app gives each one its own profile, so the windows
                // don't share cookies or sessions and each opens as its own app window.
                string profileDir = Path.Combine(baseDir, "Profiles", app.Key);
                Directory.CreateDirectory(profileDir);

                // Paths and URL are quoted so spaces in the profile path survive; every shortcut
                // gets the same window rectangle computed above.
                string shortcutArgs = "--app=\"" + app.Url + "\" --user-data-dir=\"" + profileDir + "\" --window-position=" + x + "," + y + " --window-size=" + w + "," + h + " --no-first-run --no-default-browser-check";

                CreateShortcut(Path.Combine(desktop, app.Title + ".lnk"), browser, shortcutArgs, icoPath, app.Title);
                CreateShortcut(Path.Combine(startMenu, app.Title + ".lnk"), browser, shortcutArgs, icoPath, app.Title);
            }

            // Launches the primary application
            Action launchPrimary = () =>
            {
                // Picked by array position, so reordering apps changes which app is launched; the
                // arguments below repeat the shortcut format and must stay in step with it.
                AppDef primary = apps[4]; // "air"
                string primaryProfile = Path.Combine(baseDir, "Profiles", primary.Key);
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = browser,
                    Arguments = string.Format("--app=\"{0}\" --user-data-dir=\"{1}\" --window-position={2},{3} --window-size={4},{5} --no-first-run --no-default-browser-check", primary.Url, primaryProfile, x, y, w, h),
                    UseShellExecute = false
                };
                Process.Start(psi);
            };

            // Silent mode skips the dialog and icon loading and launches straight away.
            if (silent)
            {
                launchPrimary();
                return 0;
            }

            // Extract logo from master.ico
            Image logo = null;
            try
            {
                string masterIco = Path.Combine(iconsDir, "master.ico");
                // The logo is optional: a missing or unreadable icon leaves logo null, and the
                // form then simply doesn't draw it.
                if (File.Exists(masterIco))
                {
                    // Asks for the 48x48 image from the icon; ToBitmap makes a bitmap that is
                    // still usable after the Icon is disposed.
                    using (Icon ic = new Icon(masterIco, 48, 48))
                    {
                        logo = ic.ToBitmap();
                    }
                }
            }
            catch { }

            string[] items = new string[]
            {
                "星灵 · SoldaRen 总站",
                "星策 · Wolong Oracle",
                "星客 · SoldaRen Reply",
                "星影 · SoldaRen Video",
                "星翼 · SoldaRen Air",
                "星月 · SoldaRen Venia"
            };

            // The dialog gets the same launchPrimary delegate used in silent mode; the using block
            // disposes the form after its message loop ends.
            using (CinemaFinishForm finishForm = new CinemaFinishForm(logo, "SoldaRen 桌面全系已就绪", "Cinema V5 · 6 款独立星宇桌面应用安装完成", items, "立即启动 星翼 · SoldaRen Air →", launchPrimary))
            {
                Application.Run(finishForm);
            }
            // Returns 0 whether the user launched the app or just closed the dialog.
            return 0;
        }

        /// <summary>
        /// Value type holding one app's display title, start URL and key; the key names the icon
        /// resource, icon file and profile folder.
        /// </summary>
        private struct AppDef
        {
            public string Title;
            public string Url;
            public string Key;
            public AppDef(string title, string url, string key) { Title = title; Url = url; Key = key; }
        }
    }
}
