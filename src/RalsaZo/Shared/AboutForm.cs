/*
 * Builds a fixed-size About dialog entirely in code. InitializeComponent runs first to create the
 * component container and default size and title. BuildUI then overrides the title and size and
 * stacks labels, links and a Close button from top to bottom. Each link opens its web page through
 * the shell, and the button closes the dialog.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace RalsaZo.Shared
{
    public class AboutForm : Form
    {
        private System.ComponentModel.IContainer components;

        public AboutForm()
        {
            // Must run before BuildUI, because BuildUI replaces the 800x450 client size and the
            // title set here, and the Close button's position is read from the resulting
            // ClientSize.
            InitializeComponent();
            BuildUI();
        }

        private void BuildUI()
        {
            this.Icon = Properties.Resources.logowhitde;
            this.Text = "About";
            // Sets the outer size, borders included, so ClientSize becomes smaller than 400x410
            // and the Close button is placed from that smaller area.
            this.Size = new System.Drawing.Size(400, 410);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            var lblTitle = new Label
            {
                Text = "RalsaZo – 3D Wallpapers Editor",
                AutoSize = true,
                Font = new System.Drawing.Font("Segoe UI", 10, System.Drawing.FontStyle.Bold),
                Top = 20,
                Left = 20
            };

            // Each control's Top is the Bottom of the control before it plus a gap, so the
            // declaration order fixes the vertical layout.
            var lblVersion = new Label
            {
                Text = "Version: 1.0.2   Author: dev.sample",
                AutoSize = true,
                Top = lblTitle.Bottom + 10,
                Left = 20
            };

            var lblDesc = new Label
            {
                Text = "A powerful tool for creating and exporting\nparallax wallpapers in .es format for Android.",
                AutoSize = true,
                Top = lblVersion.Bottom + 10,
                Left = 20
            };

            var linkSite = new LinkLabel
            {
                Text = "Website: wallpaper-studio.example",
                AutoSize = true,
                Top = lblDesc.Bottom + 15,
                Left = 20
            };
            // UseShellExecute is set so the address is handed to the shell's default browser
            // rather than started as an executable, since .NET Core defaults it to false.
            linkSite.LinkClicked += (s, e) => Process.Start(new ProcessStartInfo("https://wallpaper-studio.example") { UseShellExecute = true });

            var linkTutorial = new LinkLabel
            {
                Text = "Quickstart guide",
                AutoSize = true,
                Top = linkSite.Bottom + 5,
                Left = 20
            };
            linkTutorial.LinkClicked += (s, e) => Process.Start(new ProcessStartInfo("https://wallpaper-studio.example/tutorials/create-your-first-android-3d-live-wallpaper") { UseShellExecute = true });

            var linkDiscord = new LinkLabel
            {
                Text = "Join Discord Community",
                AutoSize = true,
                Top = linkTutorial.Bottom + 5,
                Left = 20
            };
            linkDiscord.LinkClicked += (s, e) => Process.Start(new ProcessStartInfo("https://discord.com/invite/EXAMPLE") { UseShellExecute = true });

            var usage = new Label
            {
                Text = "Tips:\n • Use squared png's webp's of 2500*2500 \n • Use the 'Extras' tab to set your author info\n • Remember to save before exporting\n • Preview animations with the Play button",
                AutoSize = true,
                Top = linkDiscord.Bottom + 15,
                Left = 20
            };

            // Centered horizontally and placed 50 pixels above the client bottom. For example, a
            // client width of 384 gives Left = (384 - 80) / 2 = 152.
            var btnClose = new Button
            {
                Text = "Close",
                Width = 80,
                Height = 30,
                Top = ClientSize.Height - 50,
                Left = (ClientSize.Width - 80) / 2,
                Anchor = AnchorStyles.Bottom
            };
            btnClose.Click += (s, e) => Close();

            Controls.AddRange(new Control[]
            {
                lblTitle, lblVersion, lblDesc,
                linkSite, linkTutorial, linkDiscord,
                usage, btnClose
            });
        }

        protected override void Dispose(bool disposing)
        {
            // Only the container made in InitializeComponent is disposed here. The controls added
            // in BuildUI are disposed by the base Form through its Controls collection.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "AboutForm";
        }
    }
}
