/*
 * Keeps the data-set identifier formula for the options dialog in step with the current cyto
 * object. The value is seeded from that object or from the user setting, and every change is
 * written straight through to it. Validity is judged by the model's display-formula syntax check.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Model.Utility;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    public class DataSetIdentifierPagePresenter : CytBaseOptionsPagePresenter
    {
        public DataSetIdentifierPagePresenter() : base()
        {
            if (this.CurrentCyto != null && !string.IsNullOrEmpty(this.CurrentCyto.DataSetIdentifier))
            {
                this.DataSetIdentifier = this.CurrentCyto.DataSetIdentifier;
            }
            else
            {
                this.DataSetIdentifier = Settings.Default.User_Options_DataSetFormula;
            }
        }

        public override string CategoryName
        {
            get
            {
                return Properties.Resources.Common_Options_DataSetIdentifier;
            }
        }

        private string _DataSetIdentifier = string.Empty;

        public string DataSetIdentifier
        {
            get
            {
                return this._DataSetIdentifier;
            }

            set
            {
                // The equality check keeps repeated writes of the same text from reaching
                // CurrentCyto or raising OnChanged.
                if (this._DataSetIdentifier != value)
                {
                    this._DataSetIdentifier = value;
                    if (this.CurrentCyto != null)
                    {
                        this.CurrentCyto.DataSetIdentifier = value;
                    }
                    this.OnChanged();
                }
            }
        }

        public override void RestoreDefaults()
        {
            if (this.CurrentCyto != null)
            {
                // Written directly as well, because the setter below skips the write-through when
                // the identifier already equals the default.
                this.CurrentCyto.DataSetIdentifier = Settings.Default.Default_Options_DataSetFormula;
            }
            this.DataSetIdentifier = Settings.Default.Default_Options_DataSetFormula;
        }

        public static InterpreterError CheckSyntax(string formula)
        {
            return Kaluza.Model.DataSet.CheckDisplayFormulaSyntax(formula);
        }

        public override bool HasErrors
        {
            get
            {
                // A non-null InterpreterError means the formula failed to parse.
                return CheckSyntax(this.DataSetIdentifier) != null;
            }
        }

        protected override void UpdateDisplay(CytInformation cytPara)
        {
            // A null argument leaves the current formula in place; otherwise the value goes
            // through the setter and so also reaches CurrentCyto.
            if (cytPara != null)
            {
                this.DataSetIdentifier = cytPara.DataSetIdentifier;
            }
        }
    }
}
