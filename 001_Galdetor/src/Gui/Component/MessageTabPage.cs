namespace Galdetor.Gui.Component
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Windows.Forms;
	using System.Text;

	using Galdetor.Model;
	using Galdetor.Framework;
	using Galdetor.Data;
	/// <summary>
	/// Represents a tab component for editing and viewing messages posted by the connected boiler.
	/// </summary>
	public class MessageTabPage : TabPage
	{
		private TextBox memoTextBox;
		private EventHandler memoTextChanged;
		/// <summary>
		/// The string message.
		/// </summary>
		public string Message
		{
			get
			{
				return memoTextBox.Text;
			}
			set
			{
				memoTextBox.Text = value;
			}
		}
		/// <summary>
		/// Creates an isntance of the <code>MessageTabPage</code> class.
		/// </summary>
		/// <param name="title">The title of the tab.</param>
		public MessageTabPage(string title)
			:base(title)
		{
			Initialize();
			// The type name is used as the tab name, so the tab can be found by the value GetName
			// returns.
			this.Name = this.GetType().ToString();
		}
		/// <summary>
		/// Returns the name of the type.
		/// </summary>
		/// <returns>The type name.</returns>
		public static string GetName()
		{
			return typeof(MessageTabPage).ToString();
		}
		private void Initialize()
		{
			memoTextBox = new TextBox();
			memoTextBox.Multiline = true;
			memoTextBox.Dock = DockStyle.Fill;
			memoTextBox.ScrollBars = ScrollBars.Vertical;
			memoTextChanged = new EventHandler(MemoTextChanged);
			memoTextBox.TextChanged += memoTextChanged;
			this.Controls.Add(memoTextBox);
		}
		/// <summary>
		/// Sets the message to the control.
		/// </summary>
		/// <param name="messageModel">The messagemodel containing the message.</param>
		public void SetMessageModel(MessageModel messageModel)
		{
			if (messageModel != null)
			{
				this.memoTextBox.Text = messageModel.Message;
			}
			else
			{
				this.memoTextBox.Text = string.Empty;
			}
		}
		/// <summary>
		/// Returns the message model containing the memo text.
		/// </summary>
		/// <returns>The message model.</returns>
		public MessageModel GetMessageModel()
		{
			return new MessageModel(memoTextBox.Text);
		}

		private void MemoTextChanged(object sender, EventArgs eventArgs)
		{
			// No rewrite while the page is being disposed.
			if (!this.Disposing)
			{
				// The handler is detached while the text is rewritten, since assigning Text raises
				// TextChanged again.
				memoTextBox.TextChanged -= memoTextChanged;
				// Assigning Text resets the caret, so it is put back before the character it stood
				// before, behind the line breaks inserted ahead of it.
				memoTextBox.Select(ValidateMemoText(memoTextBox.SelectionStart), 0);
				memoTextBox.TextChanged += memoTextChanged;
			}
		}

		/// <summary>
		/// Inserts a line break once a line reaches about 100 characters and more follow; existing
		/// line breaks restart the count. Returns where the given caret position lies in the new text.
		/// </summary>
		private int ValidateMemoText(int caret)
		{
			StringBuilder validatedText = new StringBuilder();
			int newCaret = -1;
			int max = 100;
			int count = 1;
			bool byline = false;
			foreach (char c in memoTextBox.Text.ToCharArray())
			{
				if (c == '\n' || c == '\r')
				{
					byline = false;
					count = 0;
				}
				else if (byline)
				{
					// AppendLine adds Environment.NewLine, which the next pass counts as a line
					// break.
					validatedText.AppendLine();
					byline = false;
					count = 0;
				}
				if (caret-- == 0)
				{
					newCaret = validatedText.Length;
				}
				validatedText.Append(c);
				count++;
				if (count > max)
				{
					byline = true;
				}
			}
			memoTextBox.Text = validatedText.ToString();
			return newCaret < 0 ? validatedText.Length : newCaret;
		}
	}
}
