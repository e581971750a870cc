namespace SELRODEX.Kaluza
{
    /// <summary>
    /// Stands in for the close-concerns message box: it gets the message, the caption, the button
    /// texts and the index of the default button, and returns the index of the chosen button, or
    /// -1 when the prompt is dismissed.
    /// </summary>
    public delegate int ProcessCloseConcernsTest(string message, string caption, string[] buttons, int defaultButtonIndex);
}
