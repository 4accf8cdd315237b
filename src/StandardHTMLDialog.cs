/*
 * Builds a fixed-size modal box with an icon, the text and its buttons, shows it, and returns the
 * result of the chosen button, disposing the form afterwards. Only YesNo gives two buttons; any
 * other MessageBoxButtons value gives a single OK. Question shows the question icon, and every
 * other MessageBoxIcon shows the information one.
 */
namespace Quaretix.InShop.Designer.GUI.Dialogs
{
    using System.Drawing;
    using System.Windows.Forms;
    using Quaretix.InShop.LMWrapper;

    public class StandardHTMLDialog : Form
    {
        public static DialogResult Show(string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(caption, text, buttons, icon, null);
        }

        public static DialogResult Show(string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon, LanguageManager languageManager)
        {
            using (StandardHTMLDialog dialog = new StandardHTMLDialog())
            {
                dialog.Text = caption;
                dialog.ClientSize = new Size(380, 130);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.MinimizeBox = dialog.MaximizeBox = false;
                dialog.Controls.Add(new PictureBox { Image = (icon == MessageBoxIcon.Question ? SystemIcons.Question : SystemIcons.Information).ToBitmap(), Bounds = new Rectangle(12, 12, 32, 32) });
                dialog.Controls.Add(new Label { Text = text, Bounds = new Rectangle(56, 12, 312, 70) });
                FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 38 };
                // With right-to-left flow the first button added sits rightmost, so No is at the
                // right and Yes to its left.
                DialogResult[] results = buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.No, DialogResult.Yes } : new[] { DialogResult.OK };
                foreach (DialogResult result in results)
                {
                    string label = result == DialogResult.OK ? "OK" : result == DialogResult.Yes ? "Ano" : "Ne";
                    // Only Yes and No are looked up, as ids 681 and 682, and an id missing from
                    // the manager leaves a null label.
                    if (languageManager != null && result != DialogResult.OK) label = languageManager.GetString(result == DialogResult.Yes ? 681 : 682);
                    panel.Controls.Add(new Button { Text = label, DialogResult = result });
                }
                dialog.Controls.Add(panel);
                // No cancel button is set, so Escape does not close the box; closing it from the
                // title bar returns Cancel.
                return dialog.ShowDialog();
            }
        }
    }
}
