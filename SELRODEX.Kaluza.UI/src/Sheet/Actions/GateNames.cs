/*
 * Builds names for new gates in a data set's protocol. A proposed name is kept where no gate in
 * that data set already uses it. Otherwise a name comes from the protocol's gate list generator.
 * The quadrant-like overloads choose the quadrant generator or the plain one from the protocol's
 * cytometry info, and then keep each seed corner name that is still free. The last method appends
 * or increases a " (n)" suffix until the name is unused.
 */
namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
  using System;
  using System.Text.RegularExpressions;
  using System.Globalization;
  using SELRODEX.Kaluza.Model;

  internal static class GateNames
  {
    /// <summary>
    /// Returns the seed unchanged only when Gate.IsValidName gives null for it and no gate of that
    /// name exists for this data set. Otherwise it returns the base of the next generated name.
    /// </summary>
    public static String GetNewGateName(DataSetRef dataSet, String seedName)
    {
      Protocol protocol = dataSet.Owner.Owner;
      if (Gate.IsValidName(seedName) == null && (protocol.Gates.Find(dataSet, seedName) == null))
      {
        return seedName;
      }

      // Only the Base part of the generated name is used for a single gate.
      return protocol.Gates.GenerateNextName().Base;
    }

    /// <summary>
    /// The seed's four corner gates each offer a name. Any corner whose name is free keeps it, and
    /// the rest keep the generated value.
    /// </summary>
    public static GateName GetNewGateName(DataSetRef dataSet, HingedGateConstraint seed)
    {
        Protocol protocol = dataSet.Owner.Owner;
        GateName genRoot = new GateName();

        // Cytometry info is loaded before it is read, so the quadrant naming choice uses current
        // settings.
        protocol.LoadCytInfo(false);

        // The quadrant generator is used only when the protocol's cytometry info has a quadrant
        // gate name that is not the default.
        if (protocol != null && protocol.CytInfoInstance != null 
            && protocol.CytInfoInstance.QuadrantGateName != null && !protocol.CytInfoInstance.QuadrantGateName.IsDefault)
        {
            genRoot = protocol.Gates.GenerateNextQuadrantName();
        }
        else
        {
            genRoot = protocol.Gates.GenerateNextName();
        }

        // Each corner is checked against this data set alone, so the same name can exist on other
        // data sets.
        if (protocol.Gates.Find(dataSet, ((Gate)seed.LowerLeft).Name) == null)
            genRoot.LowerLeft = ((Gate)seed.LowerLeft).Name;

        if (protocol.Gates.Find(dataSet, ((Gate)seed.LowerRight).Name) == null)
            genRoot.LowerRight = ((Gate)seed.LowerRight).Name;

        if (protocol.Gates.Find(dataSet, ((Gate)seed.UpperLeft).Name) == null)
            genRoot.UpperLeft = ((Gate)seed.UpperLeft).Name;

        if (protocol.Gates.Find(dataSet, ((Gate)seed.UpperRight).Name) == null)
            genRoot.UpperRight = ((Gate)seed.UpperRight).Name;

        return genRoot;
    }

    /// <summary>
    /// Follows the same steps as the hinged overload, applied to a staggered constraint's four
    /// corners.
    /// </summary>
    public static GateName GetNewGateName(DataSetRef dataSet, StaggeredGateConstraint seed)
    {
      Protocol protocol = dataSet.Owner.Owner;      
      GateName genRoot = new GateName();

      protocol.LoadCytInfo(false);

      if (protocol != null && protocol.CytInfoInstance != null && protocol.CytInfoInstance.QuadrantGateName != null
          && !protocol.CytInfoInstance.QuadrantGateName.IsDefault)
      {
          genRoot = protocol.Gates.GenerateNextQuadrantName();
      }
      else
      {
          genRoot = protocol.Gates.GenerateNextName();
      }

      if (protocol.Gates.Find(dataSet, ((Gate)seed.LowerLeft).Name) == null)
        genRoot.LowerLeft = ((Gate)seed.LowerLeft).Name;

      if (protocol.Gates.Find(dataSet, ((Gate)seed.LowerRight).Name) == null)
        genRoot.LowerRight = ((Gate)seed.LowerRight).Name;

      if (protocol.Gates.Find(dataSet, ((Gate)seed.UpperLeft).Name) == null)
        genRoot.UpperLeft = ((Gate)seed.UpperLeft).Name;

      if (protocol.Gates.Find(dataSet, ((Gate)seed.UpperRight).Name) == null)
        genRoot.UpperRight = ((Gate)seed.UpperRight).Name;

      return genRoot;
    }

    /// <summary>
    /// Follows the same steps as the hinged overload, applied to a quadrant constraint's four
    /// corners.
    /// </summary>
    public static GateName GetNewGateName(DataSetRef dataSet, QuadrantGateConstraint seed)
    {
      Protocol protocol = dataSet.Owner.Owner;

      GateName genRoot = new GateName();
      
      protocol.LoadCytInfo(false);

      if (protocol != null && protocol.CytInfoInstance != null && protocol.CytInfoInstance.QuadrantGateName != null 
          && !protocol.CytInfoInstance.QuadrantGateName.IsDefault)
      {
          genRoot = protocol.Gates.GenerateNextQuadrantName();
      }
      else
      {
          genRoot = protocol.Gates.GenerateNextName();
      }

      if (protocol.Gates.Find(dataSet, ((Gate)seed.LowerLeft).Name) == null)
        genRoot.LowerLeft = ((Gate)seed.LowerLeft).Name;

      if (protocol.Gates.Find(dataSet, ((Gate)seed.LowerRight).Name) == null)
        genRoot.LowerRight = ((Gate)seed.LowerRight).Name;

      if (protocol.Gates.Find(dataSet, ((Gate)seed.UpperLeft).Name) == null)
        genRoot.UpperLeft = ((Gate)seed.UpperLeft).Name;

      if (protocol.Gates.Find(dataSet, ((Gate)seed.UpperRight).Name) == null)
        genRoot.UpperRight = ((Gate)seed.UpperRight).Name;

      return genRoot;
    }

    /// <summary>
    /// A vertical constraint has only left and right gates. It always uses the plain generator,
    /// with no cytometry check.
    /// </summary>
    public static GateName GetNewGateName(DataSetRef dataSet, VerticalGateConstraint seed)
    {
      Protocol protocol = dataSet.Owner.Owner;

      GateName genRoot = protocol.Gates.GenerateNextName();

      if (protocol.Gates.Find(dataSet, ((Gate)seed.Left).Name) == null)
        genRoot.Left = ((Gate)seed.Left).Name;

      if (protocol.Gates.Find(dataSet, ((Gate)seed.Right).Name) == null)
        genRoot.Right = ((Gate)seed.Right).Name;

      return genRoot;
    }

    /// <summary>
    /// Generates a disambiguated gate name, that is, a gate that is not repeated in the list of gates.
    /// </summary>
    /// <param name="targetDataSet">The current dataset.</param>
    /// <param name="gate">The gate from which to base the name of the generated gate name on.</param>
    /// <returns>A string value that represents the disambiguated gate name.</returns>
    public static String GenerateDisambiguatedGateName(DataSetRef targetDataSet, Gate gate)
    {
      // The greedy first group takes everything up to the last " (digits)". For example, "A (1)
      // (2)" splits into "A (1)" and 2.
      Regex regEx = new Regex(@"(.+)\s\((\d+)\)", RegexOptions.Singleline);
      Match m = regEx.Match(gate.Name);

      String gateName;
      Int32 counter;

      // A name that already ends in " (n)" continues counting from n. The first candidate is
      // therefore the name itself, and each taken candidate moves to n+1.
      if (m.Success)
      {
        // The base gate name
        gateName = m.Groups[1].Value;

        // The number
        counter = Convert.ToInt32(m.Groups[2].Value, CultureInfo.CurrentCulture);
      }
      else
      {
        gateName = gate.Name;
        // A name without a suffix starts at " (1)". For example, "CD4" tries "CD4 (1)", then "CD4
        // (2)", and so on.
        counter = 1;
      }

      GateList gateList = targetDataSet.Owner.Owner.Gates;
      String originalName = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", gateName, counter++);
      String name = originalName;

      // The loop stops at the first candidate that no gate of this data set uses.
      while (gateList.Find(targetDataSet, name) != null)
      {
        name = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", gateName, counter++);
      }

      return name;
    }
  }
}
