namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// The result of checking a typed value: how it passed and, if not, why.
    /// </summary>
    public class ValidationState
    {
        public ValidationState(InputState inputState, ErrorCase errorCase)
        {
            InputState = inputState;
            ErrorCase = errorCase;
        }

        public InputState InputState { get; private set; }

        public ErrorCase ErrorCase { get; private set; }

        /// <summary>
        /// Gets whether another state has the same input state and error case.
        /// </summary>
        public bool IsEqualTo(ValidationState other)
        {
            return other != null && InputState == other.InputState && ErrorCase == other.ErrorCase;
        }
    }
}
