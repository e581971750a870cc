/*
 * Shows modal, themed dialogs in three forms: free text with caller-named buttons that returns the
 * clicked index, free text with standard WPF button sets that returns a MessageBoxResult, and
 * lists of KaluzaMessage entries formatted into bulleted rows under a caption built from their
 * error codes. Each themed path builds a private MessageBoxInfo, applies it through SetupImage,
 * SetupText and the button setup, flashes the owner when there is one, then blocks in ShowDialog.
 * ButtonClick records the clicked button's Tag in one of two fields and closes the window, and the
 * caller reads back the field that matches how its buttons were tagged. Message lists with a null
 * owner go to a native Win32 message box instead.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using DevComponents.WpfRibbon;
using System.Windows.Input;
using System.Windows.Interop;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for ThemedMessageBox.xaml
    /// </summary>
    public partial class ThemedMessageBox : AdvWindow
    {
        #region Members

        /// <summary>
        /// Set by ButtonClick for buttons tagged with an int index; stays -1 when the dialog closes
        /// without one of those buttons being pressed, for example through the title bar.
        /// </summary>
        private int ClickedButtonIndex = -1;

        /// <summary>
        /// Set by ButtonClick for buttons tagged with a MessageBoxResult; stays at its default,
        /// MessageBoxResult.None, if the window closes any other way.
        /// </summary>
        private MessageBoxResult MessageBoxResult;

        #endregion

        #region Constructor
   
        /// <summary>
        /// With hasOwner false, a null owner is accepted and Owner is left unset; with hasOwner
        /// true, a null owner throws before any UI is created.
        /// </summary>
        private ThemedMessageBox(Window owner, bool hasOwner = true)
        {
            if (hasOwner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }
            }

            InitializeComponent();

            if (hasOwner)
            {
                this.Owner = owner;
            }
        }

        #endregion

        #region Overridden Methods
        /// <summary>
        /// When Right Clicked on the title or icon, instead of showing the Menu, make it do Nothing.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // Only right clicks on the elements named WindowTitleText or WinIcon are swallowed;
            // every other right click, and any click while the caption menu is disabled, reaches
            // the base handler.
            if (this.EnableSystemCaptionMenu == true && e.OriginalSource is FrameworkElement)
            {
                if (((FrameworkElement)e.OriginalSource).Name == "WindowTitleText" || ((FrameworkElement)e.OriginalSource).Name == "WinIcon")
                {
                    e.Handled = true;
                    return;
                }
            }
            base.OnMouseRightButtonUp(e);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Show a generic message box.
        /// </summary>
        public static int Show(Window owner, bool showInTaskbar, string headerText, string detailText, string caption, IList<string> buttonText, MessageBoxImage image, int defaultButtonIndex)
        {
            // An empty list is rejected with the same ArgumentNullException as a null one.
            if (buttonText == null || buttonText.Count == 0)
            {
                throw new ArgumentNullException("buttonText");
            }

            // A null owner is allowed here: no Owner is set and the flash step is skipped.
            bool hasOwner = !(owner == null);
            var messageBox = new ThemedMessageBox(owner, hasOwner);

            messageBox.ShowInTaskbar = showInTaskbar;

            var info = new MessageBoxInfo()
            {
                Image = image,
                Header = headerText,
                Detail = detailText,
                Caption = caption,
                ButtonText = buttonText,
                DefaultButtonIndex = defaultButtonIndex
            };

            messageBox.SetupImage(info);
            messageBox.SetupText(info);
            // Each button is tagged with its position in buttonText, so the return value is that
            // index; a defaultButtonIndex outside the list marks no button as default.
            messageBox.SetupButtons(info);

            if (hasOwner)
            {
                FlashWindow(owner);
            }

            // Blocks until ButtonClick or the window frame closes the dialog.
            messageBox.ShowDialog();

            // Detaches the ButtonClick handler that BuildButton attached to each button in the
            // panel.
            foreach (Button button in messageBox.spButtons.Children)
            {
                button.Click -= messageBox.ButtonClick;
            }

            // Returns -1 when no button was clicked.
            return messageBox.ClickedButtonIndex;
        }

        /// <summary>
        /// Show a generic message box.
        /// Buttons are standard WPF MessageBoxButton.
        /// </summary>
        public static MessageBoxResult Show(Window owner, bool showInTaskbar, string headerText, string detailText, string caption, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            bool hasOwner = !(owner == null);
            var messageBox = new ThemedMessageBox(owner, hasOwner);

            messageBox.ShowInTaskbar = showInTaskbar;

            var info = new MessageBoxInfo()
            {
                Image = image,
                Header = headerText,
                Detail = detailText,
                Caption = caption
            };

            messageBox.SetupImage(info);
            messageBox.SetupText(info);
                        
            // Buttons are added in the order OK, Cancel or Yes, No, Cancel. Each is tagged with
            // its MessageBoxResult and marked as default when it equals defaultResult, so a
            // defaultResult outside the set leaves no default button.
            if (buttons == MessageBoxButton.OK)
            {
                messageBox.spButtons.Children.Add(messageBox.BuildButton(MessageBoxResult.OK, defaultResult));
            }
            else if (buttons == MessageBoxButton.OKCancel)
            {
                messageBox.spButtons.Children.Add(messageBox.BuildButton(MessageBoxResult.OK, defaultResult));
                messageBox.spButtons.Children.Add(messageBox.BuildButton(MessageBoxResult.Cancel, defaultResult));
            }
            else if (buttons == MessageBoxButton.YesNo)
            {
                messageBox.spButtons.Children.Add(messageBox.BuildButton(MessageBoxResult.Yes, defaultResult));
                messageBox.spButtons.Children.Add(messageBox.BuildButton(MessageBoxResult.No, defaultResult));
            }
            else if (buttons == MessageBoxButton.YesNoCancel)
            {
                messageBox.spButtons.Children.Add(messageBox.BuildButton(MessageBoxResult.Yes, defaultResult));
                messageBox.spButtons.Children.Add(messageBox.BuildButton(MessageBoxResult.No, defaultResult));
                messageBox.spButtons.Children.Add(messageBox.BuildButton(MessageBoxResult.Cancel, defaultResult));
            }
            else
            {
                // Any MessageBoxButton value outside these four throws before the dialog is shown.
                throw new InvalidOperationException();
            }

            if (hasOwner)
            {
                FlashWindow(owner);
            }

            messageBox.ShowDialog();

            foreach (Button button in messageBox.spButtons.Children)
            {
                button.Click -= messageBox.ButtonClick;
            }

            // Returns MessageBoxResult.None when the dialog closed without a button click.
            return messageBox.MessageBoxResult;
        }

        /// <summary>
        /// Instructs this class to show a themed message box that contains information
        /// from the message collection contained in the supplied exception.
        /// The message box contains a single OK button.
        /// </summary>
        public static MessageBoxResult Show(Window owner, KaluzaException ex)
        {
            // Passes null button text, so ShowThemedMessageBox returns the int value of the
            // clicked MessageBoxResult, which this cast turns back into the enum; with a null
            // owner, the value comes from the native message box instead.
            return (MessageBoxResult)Show(owner, ex, null);
        }

        /// <summary>
        /// Instructs this class to show a themed message box that contains information
        /// from the message collection contained in the supplied exception.
        /// The message box contains buttons that match the supplied button text, if any.
        /// </summary>
        public static int Show(Window owner, KaluzaException ex, string[] buttonText)
        {
            // ex itself must not be null here; the null check on its message list happens in the
            // overload that is called.
            return Show(owner, ex.Messages, buttonText);
        }

        /// <summary>
        /// Instructs this class to show a themed message box that contains the
        /// supplied message collection.
        /// The message box contains a single OK button.
        /// </summary>
        public static int Show(Window owner, IList<KaluzaMessage> messages)
        {
            return Show(owner, messages, null);
        }
        
        /// <summary>
        /// Instructs this class to show a themed message box that contains the
        /// supplied message collection.
        /// The message box contains buttons that match the supplied button text, if any.
        /// </summary>
        public static int Show(Window owner, IList<KaluzaMessage> messages, string[] buttonText)
        {
            if (messages == null)
            {
                throw new ArgumentNullException("messages");
            }

            // The caller's list is copied inside HarvestExceptionInformation, so the sorting there
            // does not reorder it.
            var info = HarvestExceptionInformation(messages);

            info.ButtonText = buttonText;

            // Without an owner, the messages are shown by the native message box, which ignores
            // ButtonText and returns the native result code.
            if (owner == null)
            {
                return ShowStandardMessageBox(info);    
            }

            return ShowThemedMessageBox(owner, info);
        }

        /// <summary>
        /// Instructs this class to show a themed message box that contains information
        /// from the message collection contained in the supplied exception.
        /// The message box contains buttons that match the supplied button text, if any.
        /// Acts as an entry when owner is null
        /// </summary>
        /// <param name="showInTaskbar">Whether the message box is shown in the taskbar.</param>
        public static int Show(KaluzaException ex, string[] buttonText, bool showInTaskbar)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            if (ex.Messages == null)
            {
                // The exception is passed as the inner exception so its details travel with the
                // error.
                throw new ArgumentNullException("ex.Messages", ex);
            }

            var info = HarvestExceptionInformation(ex.Messages);

            info.ButtonText = buttonText;

            // Always themed, even without an owner: hasOwner false skips the Owner assignment and
            // the flash, and showInTaskbar decides whether the ownerless dialog appears on the
            // taskbar.
            return ShowThemedMessageBox(null, info, false, showInTaskbar);
            
        }

        private static void FlashWindow(Window owner)
        {
            // FlashWindowEx needs the owner's native window handle; both the caption and the
            // taskbar button are flashed.
            WindowInteropHelper wndheplper = new WindowInteropHelper(owner);
            NativeMethods.FLASHWINFO fInfo = new NativeMethods.FLASHWINFO(wndheplper.Handle, NativeMethods.FLASHW_CAPTION | NativeMethods.FLASHW_TRAY);
            NativeMethods.FlashWindowEx(ref fInfo);
        }

        /// <summary>
        /// Creates the message box text contents for the supplied collection of strings.
        /// Provides proper formatting.
        /// </summary>
        private static MessageBoxInfo HarvestExceptionInformation(IList<KaluzaMessage> messages)
        {
            // Copying leaves the caller's list untouched and makes room for the placeholder to be
            // added.
            var kaluzaMessages = new List<KaluzaMessage>(messages);

            if (kaluzaMessages.Count == 0)
            {
                // Guarantees that kaluzaMessages[0] exists for the caption and image lookups
                // below.
                kaluzaMessages.Add(CommonMessages.NoMessageAvailableError());
            }

            // Sorted by MessageType, so the message whose type sorts first decides the caption and
            // the image; OrderBy is stable, so messages of the same type keep their order.
            kaluzaMessages = kaluzaMessages.OrderBy(m => m.MessageType).ToList();

            var info = new MessageBoxInfo();
            info.Messages = new List<string>();

            var errorCodes = new List<int>();
            var errorCodesBuilder = new StringBuilder();

            foreach (var em in kaluzaMessages)
            {
                // Each error code is collected once, in first-seen order; codes 102, 101, 102
                // produce the caption text "102 101".
                if (!errorCodes.Contains(em.ErrorCode))
                {
                    errorCodes.Add(em.ErrorCode);

                    if (errorCodesBuilder.Length != 0)
                    {
                        errorCodesBuilder.Append(" ");
                    }

                    errorCodesBuilder.Append(em.ErrorCode);
                }

                var model = em as ModelMessage;

                // Messages that are not a ModelMessage, or that have an empty Path, use the format
                // without a path.
                if (model == null || String.IsNullOrEmpty(model.Path))
                {                
                    info.Messages.Add(
                        String.Format(CultureInfo.CurrentCulture, Properties.Resources.Common_ErrorCode, em.Message, em.ErrorCode));
                }
                else
                {                    
                    info.Messages.Add(
                        String.Format(CultureInfo.CurrentCulture, Properties.Resources.Common_ErrorCode_Path, model.Message, model.ErrorCode, model.Path));
                }
            }

            info.Caption = String.Format(CultureInfo.CurrentCulture, 
                Properties.Resources.Common_ErrorDialog_Caption, 
                kaluzaMessages[0].MessageType.Description(), 
                errorCodesBuilder.ToString());

            // Error maps to Hand, Warning to Exclamation, and every other type to Information;
            // SetupImage later turns these into bitmaps.
            if (kaluzaMessages[0].MessageType == KaluzaMessageType.Error)
            {
                info.Image = MessageBoxImage.Hand;
            }
            else if (kaluzaMessages[0].MessageType == KaluzaMessageType.Warning)
            {
                info.Image = MessageBoxImage.Exclamation;
            }
            else
            {
                info.Image = MessageBoxImage.Information;
            }
            
            return info;
        }

        /// <summary>
        /// Show message box without using Styles
        /// </summary>
        private static int ShowStandardMessageBox(MessageBoxInfo info)
        {
            var messages = new StringBuilder();
            
            // Each message ends with a line break, and Trim removes the last one before the text
            // is shown.
            foreach (string message in info.Messages)
            {
                messages.Append(message);
                messages.AppendLine();
            }

            // The first argument is a null window handle, so the native box has no owner window.
            return NativeMethods.MessageBox(IntPtr.Zero, messages.ToString().Trim(), info.Caption, (uint)(0x00000010L)); /* MB_ICONERROR */            
        }

        /// <summary>
        /// Shows one message with a single OK button. A non-null owner gets the themed dialog and a
        /// null owner the native message box; the return value is the int form of the result.
        /// </summary>
        public static int ShowInfoMessage(Window owner, string message)
        {
            var info = new MessageBoxInfo();
            info.Messages = new List<string>();
            info.Messages.Add(message);
            info.Caption = string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.Common_InfomationDialog_Caption,
                KaluzaMessageType.Information.Description());
            info.Image = MessageBoxImage.Information;
            info.ButtonText = null;

            if (owner == null)
            {
                return ShowStandardMessageBox(info);
            }

            return ShowThemedMessageBox(owner, info);
        }

        /// <summary>
        /// Show Window Styled message box.
        /// </summary>
        private static int ShowThemedMessageBox(Window owner, MessageBoxInfo info, bool hasOwner = true, bool showInTaskbar = false)
        {            
            ThemedMessageBox messageBox = new ThemedMessageBox(owner, hasOwner) { ShowInTaskbar = showInTaskbar };

            // Reconfigure message box to display the error messages...

            messageBox.tbDetail.Visibility = Visibility.Collapsed;
            messageBox.tbHeader.Visibility = Visibility.Collapsed;
            messageBox.gridDetail.Visibility = Visibility.Visible;

            // The Auto column holds the bullets, and the Star column gives the message text the
            // remaining width.
            messageBox.gridDetail.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            messageBox.gridDetail.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            foreach (var message in info.Messages)
            {
                // The current row count is the index of the row about to be added; with three
                // messages, the rows are 0, 1 and 2.
                int nextRow = messageBox.gridDetail.RowDefinitions.Count();
                messageBox.gridDetail.RowDefinitions.Add(new RowDefinition());

                // Bullets appear only when there is more than one message, so a single message is
                // shown without one.
                if (info.Messages.Count > 1)
                {
                    var bullet = new TextBlock();
                    bullet.Text = Properties.Resources.Common_Bullet;
                    bullet.VerticalAlignment = VerticalAlignment.Top;
                    messageBox.gridDetail.Children.Add(bullet);
                    Grid.SetColumn(bullet, 0);
                    Grid.SetRow(bullet, nextRow);
                }

                var messageText = new TextBlock();
                messageText.Text = message;
                messageText.VerticalAlignment = VerticalAlignment.Top;
                messageBox.gridDetail.Children.Add(messageText);
                Grid.SetColumn(messageText, 1);
                Grid.SetRow(messageText, nextRow);
            }

            // Setup the rest of the dialog...
            messageBox.SetupImage(info);
            messageBox.SetupText(info);

            // Null button text gives one OK button, tagged with MessageBoxResult.OK and also set
            // as the default.
            if (info.ButtonText == null)
            {
                messageBox.spButtons.Children.Add(messageBox.BuildButton(MessageBoxResult.OK, MessageBoxResult.OK));
            }
            else
            {
                messageBox.SetupButtons(info);
            }

            if (hasOwner)
            {
                FlashWindow(owner);
            }

            messageBox.ShowDialog();

            foreach (Button button in messageBox.spButtons.Children)
            {
                button.Click -= messageBox.ButtonClick;
            }

            // The returned value follows the tag type used: an index for custom buttons, otherwise
            // the int value of the MessageBoxResult, such as 1 for OK or 0 when the window closed
            // without a click.
            if (info.ButtonText != null)
            {
                return messageBox.ClickedButtonIndex;
            }            
            return (int)messageBox.MessageBoxResult;
        }

        private void SetupImage(MessageBoxInfo info)
        {
            BitmapImage img;

            switch (info.Image)
            {
                case MessageBoxImage.Information:
                    img = new BitmapImage(new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/about.png"));
                    break;
                // Hand, Stop and Error share one underlying value, so OR-ing them yields that same
                // value and the case matches any of the three; the same holds for Exclamation and
                // Warning below.
                case MessageBoxImage.Hand | MessageBoxImage.Stop | MessageBoxImage.Error:
                    img = new BitmapImage(new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/error.png"));
                    break;
                case MessageBoxImage.Question:
                    img = new BitmapImage(new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/information.png"));
                    break;
                case MessageBoxImage.Exclamation | MessageBoxImage.Warning:
                    img = new BitmapImage(new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/warning.png"));
                    break;
                // MessageBoxImage.None and any other unmatched value load no image, so the image
                // element keeps the source set in markup.
                default:
                    img = null;
                    break;
            }

            if (img != null)
            {
                image.Source = img;
            }

        }

        private void SetupText(MessageBoxInfo info)
        {
            this.Title = info.Caption;

            // An empty header or detail collapses its text block; otherwise only the text is set
            // and the current visibility is kept.
            if (String.IsNullOrEmpty(info.Header))
            {
                tbHeader.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbHeader.Text = info.Header;
            }

            if (String.IsNullOrEmpty(info.Detail))
            {
                tbDetail.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbDetail.Text = info.Detail;
            }
        }
        
        private void SetupButtons(MessageBoxInfo info)
        {
            int index = 0;

            foreach (var text in info.ButtonText)
            {
                Button button = BuildButton(text);

                button.Tag = index;

                // A button becomes the default only when DefaultButtonIndex falls within the list;
                // a new MessageBoxInfo leaves the index at 0, which is the first button.
                if (index == info.DefaultButtonIndex)
                {
                    button.IsDefault = true;
                }

                spButtons.Children.Add(button);

                index++;
            }
        }

        private Button BuildButton(string caption)
        {
            var textBlock = new TextBlock();
            textBlock.Text = caption;
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.Margin = new Thickness(2, 0, 2, 0);

            var button = new Button();
            button.Content = textBlock;
            button.MinWidth = 72;
            button.Click += ButtonClick;

            // Cancel is recognised by comparing the caption with the localized Cancel resource, so
            // any custom button with exactly that text also responds to Esc.
            if (caption == Properties.Resources.Common_Cancel)
            {
                button.IsCancel = true;
            }

            return button;
        }

        /// <summary>
        /// Maps a result to its localized caption and tags the button with that result, so
        /// ButtonClick stores it in MessageBoxResult rather than in ClickedButtonIndex.
        /// </summary>
        private Button BuildButton(MessageBoxResult result, MessageBoxResult defaultResult)
        {
            string caption = "";
            if (result == MessageBoxResult.Cancel)
            {
                caption = Properties.Resources.Common_Cancel;
            }
            else if (result == MessageBoxResult.No)
            {
                caption = Properties.Resources.Common_No;
            }
            else if (result == MessageBoxResult.OK)
            {
                caption = Properties.Resources.Common_OK;
            }
            else if (result == MessageBoxResult.Yes)
            {
                caption = Properties.Resources.Common_Yes;
            }
            else
            {
                // Only OK, Cancel, Yes and No have captions; any other result throws.
                throw new InvalidOperationException();
            }

            Button button = BuildButton(caption);
            button.Tag = result;
            button.IsDefault = defaultResult == result;

            return button;
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            var sendingButton = sender as Button;
            // The window is found from the button, so the handler closes whichever dialog contains
            // it.
            var sendingWindow = VisualTreeUtilities.FindVisualParent<Window>(sendingButton);
            
            // An int tag comes from SetupButtons and a MessageBoxResult tag from the result-based
            // BuildButton; any other tag throws before the window closes.
            if (sendingButton.Tag is int)
            {
                ClickedButtonIndex = (int)sendingButton.Tag;
            }
            else if (sendingButton.Tag is MessageBoxResult)
            {
                MessageBoxResult = (MessageBoxResult)sendingButton.Tag;
            }
            else
            {
                throw new InvalidOperationException();
            }

            sendingWindow.Close();
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Carries everything one dialog needs between the public Show methods and the setup
        /// helpers. Messages is used only by the message-list paths, and ButtonText only by the
        /// index-returning ones.
        /// </summary>
        private class MessageBoxInfo
        {
            public string Header { get; set; }
            public string Detail { get; set; }
            public string Caption { get; set; }
            public IList<string> Messages { get; set; }
            public MessageBoxImage Image { get; set; }
            public int DefaultButtonIndex { get; set; }
            public IList<string> ButtonText { get; set; }
        }

        #endregion
    }
}
