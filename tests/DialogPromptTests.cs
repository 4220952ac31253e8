/*
 * Drives the modal prompt from inside the test. A Windows Forms timer, whose ticks run in the
 * dialog's own message loop, polls every 200 ms for an open DialogPrompt that has buttons and
 * clicks one, so Show can return.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using JALVIRIO.Utilities;
using Xunit;

namespace Tests
{
    public class DialogPromptTests
    {
        /// <summary>Shows the prompt and clicks its button at index once it is on screen.</summary>
        private static T ShowAndClick<T>(int index, Func<T> show)
        {
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    DialogPrompt dialog = Application.OpenForms.OfType<DialogPrompt>().FirstOrDefault();
                    Button[] buttons = dialog == null ? new Button[0] : dialog.Controls.OfType<Button>().ToArray();
                    // Until the dialog is open and has buttons, the tick does nothing and the next
                    // tick tries again.
                    if (buttons.Length == 0) return;
                    // Stopped before the click, so the button is pressed only once.
                    timer.Stop();
                    buttons[index].PerformClick();
                };
                timer.Start();
                return show();
            }
        }

        [Fact]
        public void ShowReturnsTheClickedOptionAndItsDialogResult()
        {
            int chosen = ShowAndClick(1, () => DialogPrompt.Show(null, "Prompt", "Pick one", null, new[] { "First", "Second", "Third" }, null));
            Assert.Equal(1, chosen);

            // Index 1 of a Yes/No prompt is expected to give No.
            DialogResult result = ShowAndClick(1, () => DialogPrompt.Show(null, "Prompt", "Send it?", MessageBoxButtons.YesNo));
            Assert.Equal(DialogResult.No, result);
        }
    }
}
