/*
 * Drives one leaf icon of the radial menu and the page it opens. Hovering without the left button
 * pressed highlights the ellipse and starts a 100 ms timer whose tick asks the menu to show this
 * leaf's page; a left press shows the page at once. The menu sets PageShowing, which keeps the
 * highlight on and keeps the timer from restarting, while leaving the leaf clears the highlight
 * and stops the timer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages;
using SELRODEX.Kaluza.UI.Common.Resources;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
    public partial class RadialMenuLeaf
    {
        private readonly DispatcherTimer _Timer;
        private bool _PageShowing;
        private RadialMenuPage _Page;
        private readonly RadialMenuBase _Menu;

        public RadialMenuLeaf(RadialMenuBase menu, IRadialPage page)
        {
            this.InitializeComponent();

            // A property descriptor watches IsMouseOver and reruns UpdateEllipse on each change.
            var descriptor = DependencyPropertyDescriptor.FromProperty(IsMouseOverProperty, typeof(RadialMenuLeaf));
            descriptor.AddValueChanged(this, (sender, args) => this.UpdateEllipse());
            this._Menu = menu;
            this._Page = new RadialMenuPage(page);

            // IconPath must be an absolute URI, because the single-argument Uri constructor throws
            // otherwise.
            this._LeafIcon.Source = new BitmapImage(new Uri(page.IconPath));

            this._Timer = new DispatcherTimer();
            this._Timer.Interval = TimeSpan.FromMilliseconds(100);
            this._Timer.Tick += this.TimerElapsed;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A press on a leaf whose page is already showing does nothing more. Otherwise the
            // pending hover timer is cancelled, so the page is not requested twice.
            if (!this._PageShowing)
            {
                if (this._Timer.IsEnabled)
                {
                    this._Timer.Stop();
                }

                this._Menu.ShowPage(this);
            }

            base.OnMouseLeftButtonDown(e);
        }

        public RadialMenuPage Page
        {
            get { return this._Page; }
        }

        public bool PageShowing
        {
            get { return this._PageShowing; }
            set
            {
                this._PageShowing = value;
                this.UpdateEllipse();
            }
        }

        private void TimerElapsed(object sender, EventArgs e)
        {
            if (this._Timer.IsEnabled)
            {
                this._Timer.Stop();
            }

            this._Menu.ShowPage(this);
        }

        private void UpdateEllipse()
        {
            // Hovering with the left button held counts as not hovered, so it neither highlights
            // the leaf nor starts the timer.
            if ((this.IsMouseOver && Mouse.LeftButton != MouseButtonState.Pressed) || this._PageShowing)
            {
                this._LeafEllipse.Fill = AllStyles.FindGlobalResource<Brush>("brButtonHoverBackground");
                this._LeafEllipse.Stroke = AllStyles.FindGlobalResource<Brush>("brButtonHoverBorder");

                // While the page is showing, the highlight stays on but the timer is not started
                // again.
                if (!this._PageShowing && !this._Timer.IsEnabled)
                {
                    this._Timer.Start();
                }
            }
            else
            {
                if (this._Timer.IsEnabled)
                {
                    this._Timer.Stop();
                }

                this._LeafEllipse.Fill = null;
                this._LeafEllipse.Stroke = null;
            }
        }
    }
}
