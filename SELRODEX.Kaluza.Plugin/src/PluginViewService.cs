/*
 * Builds plugin entries in a WPF ribbon: named groups as RibbonBars inside one RibbonBarPanel,
 * drop-down buttons placed in a group or straight on the panel, and sub-items inside a button.
 * Each button, sub-items included, is stored under a fresh GUID string that the Add methods return
 * and that later calls take as its handle. A caller first adds a button, then may pass its id to
 * RegisterBtnCommand, which binds a new routed command on the single view control. Removing a
 * button by id closes its image file stream, drops its command binding and forgets the id.
 */
#region

using DevComponents.WpfRibbon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

#endregion

namespace SELRODEX.Kaluza.Plugin
{
    public class PluginViewService
    {
        /// <summary>
        /// Creates routed commands on demand and keeps every binding it has created in one static
        /// list shared by all PluginViewService instances; AddBindings copies that whole list into
        /// a window's CommandBindings.
        /// </summary>
        private static class ExtraCommandManager
        {
            private static List<CommandBinding> _RegisterCommands = new List<CommandBinding>();

            public static readonly RoutedCommand QuickAutoSizeCommand = new RoutedCommand("QuickAutoSize", typeof(ExtraCommandManager));

            public static CommandBinding CreateCommandBinding(string name, CanExecuteRoutedEventHandler canExecuteRoutedEventHandler, 
                ExecutedRoutedEventHandler executedRoutedEventHandler)
            {
                CommandBinding commandBinding = new CommandBinding();
                // A new RoutedCommand is made on each call, so two calls with the same name still
                // give distinct commands that route separately.
                RoutedCommand command = new RoutedCommand(name, typeof(ExtraCommandManager));
                commandBinding.Command = command;
                commandBinding.CanExecute += canExecuteRoutedEventHandler;
                commandBinding.Executed += executedRoutedEventHandler;
                _RegisterCommands.Add(commandBinding);

                return commandBinding;
            }

            public static void AddBindings(Window bv)
            {
                bv.CommandBindings.AddRange(_RegisterCommands);
            }
        }

        /// <summary>
        /// Display sizes for button images: 32 by 32 by default, 16 by 16 when the small image is
        /// requested.
        /// </summary>
        private static Size _FixedImageSize = new Size(32, 32);
        private static Size _FixedSmallImageSize = new Size(16, 16);

        private RibbonBarPanel _RibbonPanel;
        private UserControl _SingleViewInstance;
        /// <summary>
        /// Group bars keyed by the group name passed in; each name appears at most once.
        /// </summary>
        private Dictionary<string, RibbonBar> _GroupList = new Dictionary<string, RibbonBar>();
        /// <summary>
        /// Every created button, top-level or sub-item, keyed by its GUID id.
        /// </summary>
        private Dictionary<string, ButtonDropDown> _ButtonList = new Dictionary<string, ButtonDropDown>();
        /// <summary>
        /// At most one command binding per button id, the latest one registered.
        /// </summary>
        private Dictionary<string, CommandBinding> _CommandBindingList = new Dictionary<string, CommandBinding>();

        public PluginViewService(UserControl singleViewInstance, RibbonBarPanel ribbonBarPanel)
        {
            _SingleViewInstance = singleViewInstance;
            _RibbonPanel = ribbonBarPanel;
        }

        public void AddNewGroup(string groupName)
        {
            // A name already present is ignored, so the existing bar and its buttons stay; a new
            // bar is appended after the panel's current children.
            if (!_GroupList.ContainsKey(groupName))
            {
                RibbonBar ribbonBar = new RibbonBar();
                ribbonBar.Header = groupName;
                _GroupList.Add(groupName, ribbonBar);

                _RibbonPanel.Children.Add(ribbonBar);
            }
        }

        private void DisposeBtnImageSource(ButtonDropDown button)
        {
            // Expects the Image built by CreateImage, whose BitmapImage holds the FileStream
            // opened there as its StreamSource, so this cast chain reaches that stream and closes
            // it.
            Image image = button.Image as Image;
            System.IO.FileStream stream = (image.Source as BitmapImage).StreamSource as System.IO.FileStream;     //release imageSource, unlock filepath
            stream.Dispose();
            stream.Close();
            button.Image = null;
        }

        public void RemoveButtonFromGroup(string groupName, string btnId)
        {
            // Nothing happens unless both the group name and the button id are known.
            if (_GroupList.ContainsKey(groupName))
            {
                RibbonBar ribbonBar = _GroupList[groupName];
                if (_ButtonList.ContainsKey(btnId))
                {
                    ButtonDropDown button = _ButtonList[btnId];
                    if (null != button.Image)
                    {
                        DisposeBtnImageSource(button);
                    }

                    if (ribbonBar.Items.Contains(button))
                    {
                        ribbonBar.Items.Remove(button);
                    }

                    // Once the last item leaves the bar, the bar is taken off the panel and its
                    // name is forgotten, so a later AddButtonToGroup with that name builds a fresh
                    // bar.
                    if (0 == ribbonBar.Items.Count)
                    {
                        //ribbon bar is empty
                        _RibbonPanel.Children.Remove(ribbonBar);
                        _GroupList.Remove(groupName);
                    }


                    // The command binding and the id are dropped even when the button was not an
                    // item of this bar.
                    UnRegistBtnCommand(btnId);
                    _ButtonList.Remove(btnId);
                    button = null;
                }
            }
        }

        private void UnRegistBtnCommand(string btnId)
        {
            // Only the binding recorded for this id is removed from the view; an unknown id does
            // nothing.
            if (_CommandBindingList.ContainsKey(btnId))
            {
                CommandBinding commandBinding = _CommandBindingList[btnId];
                _SingleViewInstance.CommandBindings.Remove(commandBinding);
                _CommandBindingList.Remove(btnId);
            }
        }

        public void RemoveButtonFromPanel(string btnId)
        {
            if (_ButtonList.ContainsKey(btnId))
            {
                ButtonDropDown button = _ButtonList[btnId];
                // The button is removed only if it is a direct child of the panel; the image
                // stream, command binding and id are released in either case.
                if (_RibbonPanel.Children.Contains(button))
                {
                    _RibbonPanel.Children.Remove(button);
                }

                if (null != button.Image)
                {
                    DisposeBtnImageSource(button);
                }

                UnRegistBtnCommand(btnId);
                _ButtonList.Remove(btnId);
            }
        }

        private Image CreateImage(string imagePath, bool bUsingMenuStyle, bool bUsingSmallImage)
        {
            try
            {
                // The file is opened read-only and handed to the bitmap without being closed, so
                // it stays open until DisposeBtnImageSource runs. A relative path is resolved
                // against the process's current directory.
                System.IO.FileStream stream = new System.IO.FileStream(imagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();

                Image image = new Image()
                {
                    Source = bitmapImage,
                    Width = bUsingSmallImage ? _FixedSmallImageSize.Width : _FixedImageSize.Width,
                    Height = bUsingSmallImage ? _FixedSmallImageSize.Height : _FixedImageSize.Height,
                };

                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private ButtonDropDown CreateNewButton(string btnName, string imagePath, string toolTip, bool bUsingMenuStyle, bool bUsingSmallImage)
        {
            ButtonDropDown button = new ButtonDropDown();
            // A null name or tooltip becomes an empty string.
            button.Header = btnName ?? string.Empty;
            button.ToolTip = toolTip ?? string.Empty;

            // Menu style shows the expand part at the bottom and opens a menu that can hold the
            // sub-items added through AddSumItemToButton; otherwise the popup is a ribbon gallery.
            if (bUsingMenuStyle)
            {
                button.PopupType = eDropDownType.Menu;
                button.ExpandVisibility = eExpandVisibility.Visible;
                button.ExpandPosition = eExpandPosition.Bottom;
                button.ContentExpands = true;
            }
            else
            {
                button.PopupType = eDropDownType.RibbonGallery;
            }

            try
            {
                // A null or empty path leaves the button without an image; a path that fails to
                // load sets Image to null, while UseSmallImage is still set.
                if (!string.IsNullOrEmpty(imagePath))
                {
                    Image image = CreateImage(imagePath, bUsingMenuStyle, bUsingSmallImage);
                    button.Image = image;
                    button.UseSmallImage = bUsingSmallImage;
                }
            }
            catch (Exception)
            {
            }

            return button;
        }

        private string SaveToBtnDictionary(ButtonDropDown dropDownButton)
        {
            // A new GUID on each call keeps ids unique, and the returned string is the only handle
            // callers get for later calls.
            string btnId = Guid.NewGuid().ToString();
            _ButtonList.Add(btnId, dropDownButton);

            return btnId;
        }

        /// <summary>
        /// call it , check return vaue is null or not? and do something
        /// </summary>
        /// <param name="btnName"></param>
        /// <param name="imagePath"></param>
        /// <param name="toolTip"></param>
        /// <param name="bUsingMenuStyle"> if true, popup menu style, in this style button can add sum item</param>
        /// <param name="bUsingSmallImage"></param>
        /// <returns>returned buttonId</returns>
        public string AddButtonToPanel(string btnName, string imagePath, string toolTip, bool bUsingMenuStyle, bool bUsingSmallImage)
        {
            ButtonDropDown dropDownButton = CreateNewButton(btnName, imagePath, toolTip, bUsingMenuStyle, bUsingSmallImage);
            // The button becomes a direct panel child outside any group, which is the case
            // RemoveButtonFromPanel removes.
            _RibbonPanel.Children.Add(dropDownButton);

            return SaveToBtnDictionary(dropDownButton);
        }

        /// <summary>
        /// call it , check return vaue is null or not? and do something
        /// </summary>
        /// <param name="groupName">if groupName is null or empty, add button into Ribbon Panel</param>
        /// <param name="btnName"></param>
        /// <param name="imagePath">ICO or Image filepath,relative or absolute filepath is Ok</param>
        /// <param name="toolTip"></param>
        /// <param name="bUsingMenuStyle"> if true, popup menu style, in this style button can add sum item</param>
        /// <param name="bUsingSmallImage"></param>
        /// <returns>returned buttonId </returns>
        public string AddButtonToGroup(string groupName, string btnName, string imagePath, string toolTip, bool bUsingMenuStyle, bool bUsingSmallImage)
        {
            // A null or empty group name falls back to a button placed straight on the panel.
            if (string.IsNullOrEmpty(groupName))
            {
                return AddButtonToPanel(btnName, imagePath, toolTip, bUsingMenuStyle, bUsingSmallImage);
            }

            // A missing group is created on demand, so callers need not call AddNewGroup first.
            if (!_GroupList.ContainsKey(groupName))
            {
                AddNewGroup(groupName);
            }

            ButtonDropDown button = CreateNewButton(btnName, imagePath, toolTip, bUsingMenuStyle, bUsingSmallImage);
            RibbonBar ribbonBar = _GroupList[groupName];
            ribbonBar.Items.Add(button);

            return SaveToBtnDictionary(button);
        }

        /// <summary>
        /// call it , check return vaue is null or not? and do something
        /// </summary>
        /// <param name="parentBtnId">if invalid parentBtnId , do nothing</param>
        /// <param name="subBtnName"></param>
        /// <param name="imagePath"></param>
        /// <param name="toolTip"></param>
        /// <param name="bUsingMenuStyle"> if true, popup menu style, in this style button can add sum item</param>
        /// <param name="bUsingSmallImage"></param>
        /// <returns>returned buttonId</returns>
        public string AddSumItemToButton(string parentBtnId, string subBtnName, string imagePath, string toolTip, bool bUsingMenuStyle, bool bUsingSmallImage)
        {
            // An unknown parent id adds nothing and returns null; the parent may itself be a
            // sub-item, since both share one id dictionary.
            if (_ButtonList.ContainsKey(parentBtnId))
            {
                ButtonDropDown button = CreateNewButton(subBtnName, imagePath, toolTip, bUsingMenuStyle, bUsingSmallImage);
                button.Role = eButtonRole.Drop;

                ButtonDropDown parentButton = _ButtonList[parentBtnId];
                parentButton.Items.Add(button);

                return SaveToBtnDictionary(button);
            }

            return null;
        }

        /// <summary>
        /// call it, check return, and do something
        /// </summary>
        /// <param name="btnID"></param>
        /// <param name="commandName"></param>
        /// <param name="canExecuteRoutedEventHandler"></param>
        /// <param name="executedRoutedEventHandler"></param>
        /// <returns>return value is 0, it is safe</returns>
        public int RegisterBtnCommand(string btnID, string commandName, CanExecuteRoutedEventHandler canExecuteRoutedEventHandler, 
            ExecutedRoutedEventHandler executedRoutedEventHandler)
        {
            //invalid buttonId, return directly
            if (!_ButtonList.ContainsKey(btnID))
            {
                // An unknown id returns -1 and registers nothing; success returns 0.
                return -1;
            }

            // Each call makes a new command and binding. Registering an id again replaces the
            // tracked binding, so UnRegistBtnCommand later removes only the newest one from the
            // view, and every binding also stays in ExtraCommandManager's static list.
            CommandBinding commandBinding = ExtraCommandManager.CreateCommandBinding(commandName, canExecuteRoutedEventHandler, executedRoutedEventHandler);
            _ButtonList[btnID].Command = commandBinding.Command;
            _SingleViewInstance.CommandBindings.Add(commandBinding);

            if (!_CommandBindingList.ContainsKey(btnID))
            {
                _CommandBindingList.Add(btnID, commandBinding);
            }
            else
            {
                _CommandBindingList[btnID] = commandBinding;
            }

            return 0;
        }
    }     
}
