// Stand-in for the DevComponents WPF ribbon library's AdvWindow and RibbonWindow: a WPF Window
// whose caption buttons can be switched off, as the dialogs and the main window set them.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DevComponents.WpfRibbon
{
    public class AdvWindow : Window
    {
        public static readonly DependencyProperty CloseButtonVisibleProperty = DependencyProperty.Register(
            "CloseButtonVisible", typeof(bool), typeof(AdvWindow), new PropertyMetadata(true, OnCaptionButtonsChanged));

        public static readonly DependencyProperty IsMinimizeButtonEnabledProperty = DependencyProperty.Register(
            "IsMinimizeButtonEnabled", typeof(bool), typeof(AdvWindow), new PropertyMetadata(true, OnCaptionButtonsChanged));

        public static readonly DependencyProperty IsMaximizeButtonEnabledProperty = DependencyProperty.Register(
            "IsMaximizeButtonEnabled", typeof(bool), typeof(AdvWindow), new PropertyMetadata(true, OnCaptionButtonsChanged));

        public static readonly DependencyProperty TitleCaptionVisibilityProperty = DependencyProperty.Register(
            "TitleCaptionVisibility", typeof(Visibility), typeof(AdvWindow), new PropertyMetadata(Visibility.Visible));

        public AdvWindow()
        {
            SourceInitialized += (sender, e) => ApplyCaptionButtons();
        }

        public bool CloseButtonVisible
        {
            get { return (bool)GetValue(CloseButtonVisibleProperty); }
            set { SetValue(CloseButtonVisibleProperty, value); }
        }

        public bool IsMinimizeButtonEnabled
        {
            get { return (bool)GetValue(IsMinimizeButtonEnabledProperty); }
            set { SetValue(IsMinimizeButtonEnabledProperty, value); }
        }

        public bool IsMaximizeButtonEnabled
        {
            get { return (bool)GetValue(IsMaximizeButtonEnabledProperty); }
            set { SetValue(IsMaximizeButtonEnabledProperty, value); }
        }

        public Visibility TitleCaptionVisibility
        {
            get { return (Visibility)GetValue(TitleCaptionVisibilityProperty); }
            set { SetValue(TitleCaptionVisibilityProperty, value); }
        }

        /// <summary>
        /// Whether the window's system menu opens from its caption; a plain window's does.
        /// </summary>
        public bool EnableSystemCaptionMenu { get; set; } = true;

        private static void OnCaptionButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AdvWindow)d).ApplyCaptionButtons();
        }

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_MAXIMIZEBOX = 0x10000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Clears the window style bits of the caption buttons switched off, once the window has a
        /// handle; the close button goes with the system menu. Buttons that WPF leaves out (for
        /// a ResizeMode) are not added back.
        /// </summary>
        private void ApplyCaptionButtons()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero)
                return;
            int style = GetWindowLong(handle, GWL_STYLE);
            if (!CloseButtonVisible)
                style &= ~WS_SYSMENU;
            if (!IsMinimizeButtonEnabled)
                style &= ~WS_MINIMIZEBOX;
            if (!IsMaximizeButtonEnabled)
                style &= ~WS_MAXIMIZEBOX;
            SetWindowLong(handle, GWL_STYLE, style);
        }
    }

    /// <summary>
    /// The window that hosts a ribbon: the main window's base.
    /// </summary>
    public class RibbonWindow : AdvWindow
    {
    }
}
