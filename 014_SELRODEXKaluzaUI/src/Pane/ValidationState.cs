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
    }
}
