/*
 * Holds one user-defined parameter: its name, description, formula text, the names of the
 * parameters that formula refers to, a settable status string and an enabled flag. The first
 * constructor starts it enabled with an empty status.
 */
using System.Collections.Generic;


namespace SELRODEX.Kaluza.Model
{
    [System.Serializable]
    public class CustomizedParameter
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public List<string> ReferencedParams = new List<string>();
        public string PlainFormula { get; private set; }
        public string Status { get; set; }
        public bool IsEnabled { get; set; }

        public CustomizedParameter(string name, string description, string plainFormula, List<string> referedParams)
        {
            Name = name;
            Description = description;
            ReferencedParams = referedParams;
            PlainFormula = plainFormula;
            Status = string.Empty;
            IsEnabled = true;
        }

        /// <summary>
        /// Copies every field except Status, which stays null here. ReferencedParams is assigned by
        /// reference, so both objects share one list and edits through either are seen by both.
        /// </summary>
        public CustomizedParameter(CustomizedParameter other)
        {
            Name = other.Name;
            Description = other.Description;
            ReferencedParams = other.ReferencedParams;
            PlainFormula = other.PlainFormula;
            IsEnabled = other.IsEnabled;
        }
    }
}
