using System;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.Plot
{
   /// <summary>
   /// Represents a text editor over an <see cref="InformationPlot">information plot</see> formula.
   /// </summary>
   internal class InformationEditorContext : FormulaEditorContext
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="InformationEditorContext"/> class
      /// from the specified values.
      /// </summary>
      /// <param name="plot">A <see cref="InformationPlot">information plot</see>
      /// which is using the <see cref="FormulaEditorContext"/>.</param>
      /// <param name="parameterIndex">The index of the parameter containing the formula being edited.</param>
      /// <param name="columnIndex">The index of the column within the parameter containing the formula
      /// being edited.</param>
      public InformationEditorContext(InformationPlot plot, int parameterIndex, int columnIndex)
         : base(plot)
      {
         ParameterIndex = parameterIndex;
         ColumnIndex = columnIndex;
      }

      /// <summary>
      /// Gets the <see cref="InformationPlot">information plot</see> which owns the editor context.
      /// </summary>
      /// <value>A <see cref="InformationPlot"/> value.</value>
      public new InformationPlot Host
      {
         get { return base.Host as InformationPlot; }
      }

      /// <summary>
      /// Gets the value indicating the index of the data parameter being
      /// edited.
      /// </summary>
      /// <value>An <see cref="Int32"/> value.</value>
      public int ParameterIndex
      {
         get;
         private set;
      }

      public int ColumnIndex
      {
         get;
         private set;
      }

      /// <summary>
      /// Gets the value indicating the information parameter being edited.
      /// </summary>
      /// <value>A <see cref="InformationParameter"/> value -or-
      /// <b>null</b> if the parameter index is past the last existing parameter.</value>
      public InformationParameter Parameter
      {
         get
         {
            if (ParameterIndex >= Host.Parameters.Count)
               return null;
            return Host.Parameters[ParameterIndex];
         }
      }

      public override ContextMenu ContextMenu
      {
         get
         {
            ContextMenu result = base.ContextMenu;
            result.Items.Add(new Separator());
            MenuItem menu = new MenuItem();
            menu.Header = PlotConstants.EditDeleteRowCommand;
            menu.Click += EditorDeleteRow;
            menu.Focusable = false;
            result.Items.Add(menu);
            return result;
         }
      }

      public override string Value
      {
         get
         {
            InformationParameter parameter = Parameter;
            if (parameter == null)
               return null;
            return parameter.Formulas[ColumnIndex].Text;
         }
         set
         {
            InformationParameter parameter = Parameter;
            if (parameter == null)
            {
               if (String.IsNullOrEmpty(value))
                  return;
               parameter = Host.AddParameter();
               parameter.UpdateFormulaText(ColumnIndex, value);
            }
            else if(!parameter.UpdateFormulaText(ColumnIndex, value))
               return;
            parameter.UpdateComputeEngineDefinitions();
            Host.OnFormulaTextChanged(ParameterIndex, ColumnIndex, value);
         }
      }

      public override bool OnNavigate(bool forwards)
      {
         base.OnNavigate(forwards);
         if (forwards)
         {
            int lastColumnIndex = Parameter == null ? 1 : Parameter.Formulas.Count - 1;
            if (ColumnIndex < lastColumnIndex)
               ColumnIndex++;
            else if (ParameterIndex < Host.Parameters.Count && Host.CanEditContent(ParameterIndex + 1, 0))
            {
               ParameterIndex++;
               ColumnIndex = 0;
            }
         }
         else
         {
            if (ColumnIndex > 0)
               ColumnIndex--;
            else if (ParameterIndex > 0)
            {
               ParameterIndex--;
               ColumnIndex = Parameter.Formulas.Count - 1;
            }
         }
         Host.HighlightRow = ParameterIndex;
         CreateEditor();
         return true;
      }

      public override Rect Position
      {
         get
         {
            Rect rect = Host.GetContentRectangle(ParameterIndex, ColumnIndex);
            double left = rect.X - Editor.Padding.Left - Editor.BorderThickness.Left - 2;
            double top = rect.Y - Editor.Padding.Top - Editor.BorderThickness.Top + 2;
            double width = Editor.BorderThickness.Left + Editor.Padding.Left +
               rect.Width + 4 + Editor.Padding.Right + Editor.BorderThickness.Right;
            double height = Editor.BorderThickness.Top + rect.Height + Editor.BorderThickness.Bottom + 1;
            return new Rect(left, top, width, height);
         }
      }

      public override void OnTextChanged()
      {
         Editor.CheckSyntax(formulaText => Host.Context.CheckSyntax(formulaText));
      }

      public override string GetFormulaHelpArguments(string path)
      {
         return String.Format(System.Globalization.CultureInfo.CurrentCulture,
             PlotConstants.InformationPlotFormulaHelpFormat, path);
      }

      internal void DeleteRow()
      {
         AbortEditor();
         int rowIndex = ParameterIndex;
         Host.HighlightRow = -1;
         if (rowIndex >= Host.Parameters.Count)
            return;
         Host.RemoveParameter(rowIndex);
         Host.OnRowDeleted(rowIndex);
      }

      void EditorDeleteRow(object sender, RoutedEventArgs e)
      {
         DeleteRow();
      }
   }
}
