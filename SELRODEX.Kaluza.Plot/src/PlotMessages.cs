namespace SELRODEX.Kaluza.Plot
{
    using System.Globalization;

    using SELRODEX.Kaluza.Core;

    /// <summary>
    /// Plot messages.
    /// </summary>
    public static class PlotMessages
    {
        /// <summary>
        /// The message base.
        /// </summary>
        private const int MessageBase = 18000;

        /// <summary>
        /// The plot layout failure identifier.
        /// </summary>
        private const int PlotLayoutFailureId = MessageBase;

        /// <summary>
        /// The plot memory failure identifier.
        /// </summary>
        private const int PlotMemoryFailureId = 18001;

        /// <summary>
        /// The plot internal formula error.
        /// </summary>
        private const int PlotInternalFormulaErrorId = 18002;

        /// <summary>
        /// The plot invalid input gate error message.
        /// </summary>
        private const int InvalidInputGateErrorId = 18003;

        /// <summary>
        /// The plot invalid parameter error message.
        /// </summary>
        private const int InvalidParameterErrorId = 18004;

        /// <summary>
        /// The plot undefined formula parameter message.
        /// </summary>
        private const int UndefinedFormulaParameterId = 18005;

        /// <summary>
        /// Gets the plot layout failure.
        /// </summary>
        public static KaluzaMessage PlotLayoutFailure
        {
            get
            {
                // Each get builds a new message object. The ids go up from MessageBase (18000) to
                // 18005, one per message, and must stay unique.
                return new KaluzaMessage(KaluzaMessageType.ErrorList, PlotLayoutFailureId, PlotConstants.LayoutFailure);
            }
        }

        /// <summary>
        /// Gets the plot memory failure.
        /// </summary>
        public static KaluzaMessage PlotMemoryFailure
        {
            get
            {
                // Built fresh on each access, with id 18001.
                return new KaluzaMessage(KaluzaMessageType.ErrorList, PlotMemoryFailureId, PlotConstants.MemoryFailure);
            }
        }

        /// <summary>
        /// Gets the plot internal formula error.
        /// </summary>
        public static KaluzaMessage PlotInternalFormulaError
        {
            get
            {
                // Built fresh on each access, with id 18002.
                return new KaluzaMessage(KaluzaMessageType.ErrorList, PlotInternalFormulaErrorId, PlotConstants.InternalErrorInFormula);
            }
        }

        /// <summary>
        /// Gets the invalid gate error.
        /// </summary>
        /// <param name="dataSetName">
        /// The data set name.
        /// </param>
        /// <param name="gateName">
        /// The gate Name.
        /// </param>
        /// <returns>
        /// The <see cref="KaluzaMessage"/>.
        /// </returns>
        public static KaluzaMessage GetInvalidInputGateError(string dataSetName, string gateName)
        {
            // Argument order must match the placeholders in PlotConstants.InvalidInputGateError:
            // {0} is the data set name and {1} is the gate name.
            var message = string.Format(CultureInfo.CurrentCulture, PlotConstants.InvalidInputGateError, dataSetName, gateName);

            return new KaluzaMessage(KaluzaMessageType.ErrorList, InvalidInputGateErrorId, message);
        }

        /// <summary>
        /// Gets the invalid parameter error.
        /// </summary>
        /// <param name="dataSetName">
        /// The data set name.
        /// </param>
        /// <param name="parameterName">
        /// The parameter name.
        /// </param>
        /// <returns>
        /// The <see cref="KaluzaMessage"/>.
        /// </returns>
        public static KaluzaMessage GetInvalidParameterError(string dataSetName, string parameterName)
        {
            // {0} is the data set name and {1} is the parameter name in
            // PlotConstants.InvalidParameterError.
            var message = string.Format(CultureInfo.CurrentCulture, PlotConstants.InvalidParameterError, dataSetName, parameterName);

            return new KaluzaMessage(KaluzaMessageType.ErrorList, InvalidParameterErrorId, message);
        }

        /// <summary>
        /// Gets the undefined formula parameter error.
        /// </summary>
        /// <param name="parameterName">
        /// The parameter name.
        /// </param>
        /// <param name="dataSetIndex">
        /// The data set index.
        /// </param>
        /// <returns>
        /// The <see cref="KaluzaMessage"/>.
        /// </returns>
        public static KaluzaMessage GetUndefinedFormulaParameterError(string parameterName, int dataSetIndex)
        {
            // Here the order is reversed compared with the other messages: {0} is the parameter
            // name and {1} is the data set index.
            var message = string.Format(CultureInfo.CurrentCulture, PlotConstants.UndefinedFormulaParameter, parameterName, dataSetIndex);

            return new KaluzaMessage(KaluzaMessageType.ErrorList, UndefinedFormulaParameterId, message);
        }
    }
}
