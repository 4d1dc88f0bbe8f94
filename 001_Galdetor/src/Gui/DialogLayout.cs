using System;
using System.Windows.Forms;

namespace Galdetor.Gui
{
    /// <summary>
    /// The buttons of the program's dialogs and small views, and the row at their bottom that
    /// holds them.
    /// </summary>
    public static class DialogLayout
    {
        /// <summary>
        /// A button sized to its text. Without a click handler it acts through its DialogResult
        /// or as the form's CancelButton.
        /// </summary>
        public static Button CreateButton(string text, EventHandler click)
        {
            Button button = new Button();
            button.AutoSize = true;
            button.Text = text;
            if (click != null)
            {
                button.Click += click;
            }
            return button;
        }

        /// <summary>
        /// The row at the bottom of a form, with the buttons aligned right: the first one given
        /// stands at the far right.
        /// </summary>
        public static FlowLayoutPanel CreateButtonPanel(params Button[] buttons)
        {
            FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Height = 36;
            buttonPanel.Padding = new Padding(4);
            buttonPanel.Controls.AddRange(buttons);
            return buttonPanel;
        }
    }
}
