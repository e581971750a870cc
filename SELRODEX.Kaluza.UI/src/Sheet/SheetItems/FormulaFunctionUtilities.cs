namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Reads the function call that encloses a position in a formula's text.
    /// </summary>
    internal static class FormulaFunctionUtilities
    {
        /// <summary>
        /// Returns how many parameters the innermost function call still open before the cursor has
        /// so far, counting the one being typed: "=MAX(1, 2," gives 3. indexOf receives the index of
        /// the last character before that call's "(", or -1 (and the count 0) when no call is open.
        /// Commas and brackets inside quoted text are not counted.
        /// </summary>
        public static int GetFunctionParameterCount(string formulaText, int cursorPosition, out int indexOf)
        {
            indexOf = -1;
            int end = System.Math.Min(cursorPosition, formulaText.Length);
            int depth = 0;
            int commas = 0;
            bool quoted = (CountQuotes(formulaText, end) % 2) == 1;
            for (int i = end - 1; i >= 0; i--)
            {
                char c = formulaText[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (quoted)
                {
                    continue;
                }
                else if (c == ')')
                {
                    depth++;
                }
                else if (c == '(')
                {
                    if (depth == 0)
                    {
                        indexOf = i - 1;
                        return commas + 1;
                    }
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    commas++;
                }
            }
            return 0;
        }

        private static int CountQuotes(string text, int end)
        {
            int count = 0;
            for (int i = 0; i < end; i++)
            {
                if (text[i] == '"')
                {
                    count++;
                }
            }
            return count;
        }
    }
}
