/*
 * Text box for entering plain text or formulas, with its own Cut, Copy and Paste context menu.
 * Setting TextHandlingMode to Formula appends a separator and an Edit Expression item bound to a
 * lazily created RelayCommand. Pressing F2 or choosing that item raises the bubbling
 * EditExpression routed event with the current text, and only while the mode is Formula.
 * CheckSyntax runs a caller-supplied checker on the text and returns its messages as tooltip text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.Model;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot {
    public class InfoExFormulaEditor : TextBox {
        private RelayCommand _EditExpressionCmd;
        /// <summary>
        /// The menu is kept here as well as in ContextMenu so that AddEditExpressionMenuItem can
        /// append to the same instance later.
        /// </summary>
        private ContextMenu CustomizedContextMenu { get; set; }

        public InfoExFormulaEditor() {
            InitializeContextMenu();
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            Focus();
        }

        /// <summary>
        /// 檢查運算式語法是否正確
        /// </summary>
        public string CheckSyntax(Func<string, InterpreterError> formulaSyntaxChecker) {
            // A null checker and a null checker result both give an empty string, which means no
            // errors.
            InterpreterError errors = formulaSyntaxChecker != null ? formulaSyntaxChecker(Text) : null;
            return errors != null ? errors.Messages.ToolTip() : String.Empty;
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
            // Opens the menu directly and marks the event handled, so the default opening path
            // does not run as well.
            if (ContextMenu != null)
                ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        private void InitializeContextMenu() {
            CustomizedContextMenu = new ContextMenu();
            // The menu and every item are non-focusable, so clicking them leaves keyboard focus,
            // and with it the text selection, in the text box that each command targets.
            CustomizedContextMenu.Focusable = false;
            
            MenuItem item = new MenuItem { Header = PlotConstants.EditCutCommand, 
                                           Command = ApplicationCommands.Cut, 
                                           CommandTarget = this, 
                                           Focusable = false};
            CustomizedContextMenu.Items.Add(item);
            item = new MenuItem{ Header = PlotConstants.EditCopyCommand, 
                                 Command = ApplicationCommands.Copy, 
                                 CommandTarget = this, 
                                 Focusable = false };
            CustomizedContextMenu.Items.Add(item);
            item = new MenuItem{ Header = PlotConstants.EditPasteCommand, 
                                 Command = ApplicationCommands.Paste, 
                                 CommandTarget = this, 
                                 Focusable = false };
            CustomizedContextMenu.Items.Add(item);
            ContextMenu = CustomizedContextMenu;
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            switch (e.Key) {
                case Key.F2:
                    // F2 is acted on before the base TextBox sees the key, and the base handler
                    // still runs afterwards.
                    if (CanEditExpression())
                        OnEditExpression();
                    break;
            }
            base.OnKeyDown(e);
        }

        public RelayCommand EditExpressionCmd {
            // Created on first use and then cached; CanEditExpression is its can-execute check, so
            // the menu item is enabled only in Formula mode.
            get { return _EditExpressionCmd ?? (_EditExpressionCmd = new RelayCommand(OnEditExpression, CanEditExpression)); }
        }

        private bool CanEditExpression() {
            return TextHandlingMode == TextHandlingModes.Formula;
        }

        private void OnEditExpression() {
            RaiseEditExpressionEvent();
        }

        /// <summary>
        /// Bubbles from the editor up through its ancestors, so any containing element can handle
        /// the request.
        /// </summary>
        public static readonly RoutedEvent EditExpressionEvent = 
        EventManager.RegisterRoutedEvent("EditExpression",
                                             RoutingStrategy.Bubble,
                                             typeof(EditExpressionRoutedEventHandler),
                                             typeof(InfoExFormulaEditor));
        public event EditExpressionRoutedEventHandler EditExpression {
            add { AddHandler(EditExpressionEvent, value); }
            remove { RemoveHandler(EditExpressionEvent, value); }
        }

        private void RaiseEditExpressionEvent() {
            // The editor itself is the source, and its text is taken at the moment of raising.
            EditExpressionRoutedEventArgs args = new EditExpressionRoutedEventArgs(EditExpressionEvent, this, Text);
            RaiseEvent(args);
        }

        public static readonly DependencyProperty TextHandlingModeProperty =
            DependencyProperty.Register("TextHandlingMode",
                                        typeof(TextHandlingModes),
                                        typeof(InfoExFormulaEditor),
                                        new FrameworkPropertyMetadata(TextHandlingModes.PlainText, OnTextHandlingModeChanged));
        public TextHandlingModes TextHandlingMode {
            get { return (TextHandlingModes)GetValue(TextHandlingModeProperty); }
            set { SetValue(TextHandlingModeProperty, value); }
        }

        private static void OnTextHandlingModeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            InfoExFormulaEditor formulaEditorEx = source as InfoExFormulaEditor;
            if (formulaEditorEx == null)
                return;

            TextHandlingModes mode = (TextHandlingModes)e.NewValue;
            // Only a change into Formula adds the item; the callback runs only when the value
            // actually changes.
            if(mode == TextHandlingModes.Formula)
                formulaEditorEx.AddEditExpressionMenuItem();
        }

        private void AddEditExpressionMenuItem() {
            CustomizedContextMenu.Items.Add(new Separator());
            MenuItem item = new MenuItem { Header = PlotConstants.EditExpressionCommand,
                                           Command = EditExpressionCmd, 
                                           CommandTarget = this, 
                                           Focusable = false, 
                                           InputGestureText="F2" };
            CustomizedContextMenu.Items.Add(item);
        }
    }
}
