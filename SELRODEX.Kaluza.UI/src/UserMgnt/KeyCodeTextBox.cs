using System;
using System.Windows.Forms;

using SELRODEX.Kaluza.CFR.UserMgnt.Encryption;

using KeyCodeInputChecker = SELRODEX.Kaluza.CFR.UserMgnt.Encryption.KeyCodeInputChecker;

namespace SELRODEX.Kaluza.UI.UserMgnt
{
	/// <summary> 
	/// Extend TextBox to implement the functions of inserting hyphens to certain positions. 
	/// </summary>
	public sealed class KeyCodeTextBox : TextBox
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyCodeTextBox"/> class.
		/// </summary>
		public KeyCodeTextBox()
		{
			ImeMode = ImeMode.Disable;

			LastText = string.Empty;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets or sets the last text that has been inputed.
		/// </summary>
		private string LastText { get; set; }

		/// <summary>
		/// Gets the maximum key code length.
		/// </summary>
		public int MaxKeyLength
		{
			get
			{
				return KeyCodeEncoder.MaxKeyLength;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Inserts the hyphens into the indicated places of the key code.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			// Setting Text below raises this handler again; because LastText already holds that
			// same text, the repeated call returns here without reformatting it a second time.
			if (string.Equals(LastText, Text, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			string keyCodeWithoutHyphen;
			string keyCodeWithHyphen;
			
			// The caret position is read before Text is reassigned, which would move it.
			int startIndex = SelectionStart;

			bool illegalChar = KeyCodeEncoder.ContainsIllegalChar(Text);
			// If the input string contains invalid characters, do not insert the hyphens and remove invalid characters.
			if (illegalChar)
			{
				// When illegal characters are present, the hyphens are rebuilt from the cleaned
				// characters and the caret moves to the end.
				keyCodeWithHyphen = KeyCodeEncoder.RemoveIllegalChar(Text);

				keyCodeWithoutHyphen = KeyCodeEncoder.RemoveHyphens(keyCodeWithHyphen);

				keyCodeWithHyphen = KeyCodeEncoder.AddHyphens(keyCodeWithoutHyphen);

				// After removing illegal char and inserting hyphens, the new input string may be too long.
				if (keyCodeWithHyphen.Length > MaxKeyLength)
				{
					keyCodeWithHyphen = keyCodeWithHyphen.Substring(0, MaxKeyLength);
				}

				LastText = keyCodeWithHyphen.ToUpper();

				Text = keyCodeWithHyphen.ToUpper();

				Select(keyCodeWithHyphen.Length, 0);
			}
			else
			{
				keyCodeWithHyphen = Text;

				bool ifRemove = LastText.Length > keyCodeWithHyphen.Length;
                // If the last operation is to delete the single char, then remove this char and reformat the text.
				if (ifRemove)
				{
					// When the character just deleted was a hyphen, the character before it is
					// removed too, so Backspace over a hyphen removes a key character.
					if (string.Equals(LastText.Substring(startIndex, 1), KeyCodeEncoder.KeyHyphen))
					{
						keyCodeWithHyphen = keyCodeWithHyphen.Remove(startIndex - 1, 1);

						startIndex--;
					}

					keyCodeWithoutHyphen = KeyCodeEncoder.RemoveHyphens(keyCodeWithHyphen);

					keyCodeWithHyphen = KeyCodeEncoder.AddHyphens(keyCodeWithoutHyphen);
				}
				else
				{
					keyCodeWithoutHyphen = KeyCodeEncoder.RemoveHyphens(keyCodeWithHyphen);

					keyCodeWithHyphen = KeyCodeEncoder.AddHyphens(keyCodeWithoutHyphen);

					// When a hyphen is inserted where the caret stands, the caret moves past it so
					// the next character typed lands after the hyphen.
					if (keyCodeWithHyphen.Length > startIndex &&
						string.Equals(keyCodeWithHyphen.Substring(startIndex, 1), KeyCodeEncoder.KeyHyphen))
					{
						startIndex++;
					}
				}

				// The text is cut to MaxKeyLength after hyphenation, because added hyphens can
				// push it past the limit.
				if (keyCodeWithHyphen.Length > MaxKeyLength)
				{
					keyCodeWithHyphen = keyCodeWithHyphen.Substring(0, MaxKeyLength);
				}

				LastText = keyCodeWithHyphen.ToUpper();

				Text = keyCodeWithHyphen.ToUpper();

				Select(startIndex, 0);
			}

			base.OnTextChanged(e);

			return;
		}

		/// <summary>
		/// Intercepts the events when users press on the keyboard.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// If current position of cursor has already reached the maximum key code length, users can only use 
			// control keys.
			if (SelectionStart >= MaxKeyLength)
			{
				// If current key is a control key, then continue.
				if (KeyCodeInputChecker.IsControlKey(e))
				{
					return;
				}

				// If the other keys (non-control ones) are pressed, then suppress it.
				e.SuppressKeyPress = true;
			}
			// If current position of cursor has not been in the end of key code. 
			// Check whether current keyboard input is valid.
			else if (!KeyCodeInputChecker.IsLegalInput(e))
			{
				e.SuppressKeyPress = true;
			}
		}

		/// <summary>
		/// Intercepts the events when users press on the keyboard.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);

			// The text before the change is stored so that OnTextChanged can tell a deletion from
			// an insertion by comparing lengths.
			LastText = Text;
		}

		#endregion Methods
	}
}
