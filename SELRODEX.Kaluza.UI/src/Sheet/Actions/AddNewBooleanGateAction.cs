using System;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
  /// <summary>
  /// Boolean gate creation definition.
  /// </summary>
  public class BooleanGateDefinition
  {
    /// <summary>
    /// Creates new boolean gate definition.
    /// </summary>
    /// <param name="dataSetIndex">
    /// Data set index.
    /// </param>
    /// <param name="name">
    /// Name.
    /// </param>
    /// <param name="expression">
    /// Expression.
    /// </param>
    public BooleanGateDefinition(int dataSetIndex, string name, string expression)
    {
      this.DataSetIndex = dataSetIndex;
      this.Expression = expression;
      this.Name = name;
    }

    /// <summary>
    /// Gets the data set index.
    /// </summary>
    /// <value>
    /// The data set index.
    /// </value>
    public int DataSetIndex
    {
      get;

      private set;
    }

    /// <summary>
    /// Gets the expression.
    /// </summary>
    /// <value>
    /// The expression.
    /// </value>
    public string Expression
    {
      get;

      private set;
    }

    /// <summary>
    /// Gets the gate name.
    /// </summary>
    /// <value>
    /// The gate name.
    /// </value>
    public string Name
    {
      get;

      private set;
    }
  }

  /// <summary>
  /// Action to add new boolean gate to the worklist.
  /// </summary>
  [Serializable]
  public class AddNewBooleanGateAction : BaseAction
  {
    /// <summary>
    /// Together these fields are what Execute needs to rebuild the gate on redo.
    /// </summary>
    private string GateName;
    private string GateLogic;
    private int DataSetIndex;

    /// <summary>
    /// Initializes a new instance of the AddNewBooleanGateAction class.
    /// </summary>
    /// <param name="selection">
    /// Action selection.
    /// </param>
    /// <param name="dataSetIndex">
    /// Index of the plot where gate has been created.
    /// </param>
    /// <param name="name">
    /// Boolean Gate Name.
    /// </param>
    /// <param name="logic">
    /// Boolean Gate Logic.
    /// </param>
    public AddNewBooleanGateAction(WorklistModelSelection selection, int dataSetIndex, string name, string logic)
      : base((ISelection)selection)
    {
      this.GateName = name;
      this.GateLogic = logic;
      this.DataSetIndex = dataSetIndex;
    }

    /// <summary>
    /// Gets the action description.
    /// </summary>
    /// <value>
    /// The description to display in the Undo/Redo list on the main application toolbar.
    /// </value>
    /// <remarks>
    /// In the Resources table, the translation should be formatted with one parameter, e.g.
    /// <code>Sheet Item "{0}" added</code>.
    /// </remarks>
    public override string Description
    {
      get
      {
        return string.Format(CultureInfo.CurrentCulture, Resources.Sheet_AddNewBooleanGateActionDescription, this.GateName);
      }
    }

    /// <summary>
    /// Gets the current selection.
    /// </summary>
    /// <value>
    /// The current selection.
    /// </value>
    public new WorklistModelSelection Selection
    {
      get
      {
        return (WorklistModelSelection)base.Selection;
      }
    }

    /// <summary>
    /// Main action body.
    /// </summary>
    /// <param name="model">
    /// Analysis model to act upon.
    /// </param>
    protected override void Execute(IModel model)
    {
      var entry = this.Selection.Entry;
      // The gate is created in the data set found by index, then added to the gate history.
      BooleanGate booleanGate = entry.Protocol.Gates.AddBooleanGate(entry.Protocol.DataSetRefs.Find(this.DataSetIndex), this.GateName);
      entry.Protocol.GateHistory.Add(booleanGate);
      // The expression is set after the gate is added. A null logic leaves the expression unset; a
      // reused gate passes null.
      booleanGate.ExpressionText = this.GateLogic;
    }

    /// <summary>
    /// Converts given event bar inside a tree plot to a boolean gate definition.
    /// </summary>
    /// <param name="item">
    /// Tree plot containing the event bar.
    /// </param>
    /// <param name="barIndex">
    /// Index of the event bar.
    /// </param>
    /// <returns>
    /// Boolean gate definition or null, in case of error.
    /// </returns>
    public static BooleanGateDefinition BooleanGateFromTreeBar(TreePlotSheetItem item, int barIndex)
    {
      // The definition stores the data set index, not the reference, so that the action can find
      // the data set again.
      var dataSetIndex = item.DataSetRef.Index;

      // Branch gates come before leaf gates. This order is what FormClassifierFormula and
      // FormClassifierLabel use to map barIndex.
      var gateNames = item.BranchGates.Concat(item.LeafGates).Select(a => a.Name);

      var expression = TreePlot.FormClassifierFormula(gateNames, barIndex);
      // An empty formula means the bar cannot be expressed as a gate, and callers receive null.
      if (string.IsNullOrEmpty(expression))
      {
        return null;
      }

      // need logic gate to combine with base gate, if base gate exists
      if (item.InputGate != null)
      {
        // The input gate name is quoted and the bar formula is put in brackets, so that AND
        // applies to the whole formula.
        expression = string.Format(
          CultureInfo.InvariantCulture, "\"{0}\" AND ({1})", item.InputGate.Name, expression);
      }

      // the gate logic will be assigned to the boolean gate created
      // search for existing gate with defined logic
      var gate = item.Protocol.Gates.GetGatesIn(item.DataSetRef).OfType<BooleanGate>().FirstOrDefault(a => string.Equals(a.ExpressionText, expression, StringComparison.Ordinal));
      if (gate != null)
      {
        // reuse existing gate
        return new BooleanGateDefinition(dataSetIndex, gate.Name, null);
      }

      // define new gate
      var gateName = TreePlot.FormClassifierLabel(gateNames, barIndex);
      var gateNameBase = gateName;
      var gateExists = item.Protocol.Gates.Find(item.DataSetRef, gateName) != null;
      int nameSuffix = 1;
      // Name clashes are resolved with the numbered format, starting at 1 and counting up until
      // the name is unused in the data set.
      while (gateExists)
      {
        gateName = string.Format(CultureInfo.CurrentCulture, Resources.Sheet_TreePlotBarNameWithNumber, gateNameBase, nameSuffix++);
        gateExists = item.Protocol.Gates.Find(item.DataSetRef, gateName) != null;
      }

      return new BooleanGateDefinition(dataSetIndex, gateName, expression);
    }
  }
}
