/*
 * Builds dialogs in code instead of relying on the plain MessageBox. CustomMessageBox lays out an
 * icon, wrapped text, an optional check box and a row of caller-defined buttons in a three-row
 * table. TopMostMessageBox hangs a standard MessageBox off an invisible topmost owner. For
 * CustomMessageBox the constructor runs first, then the optional SetCheckbox and then SetButtons,
 * all before the form is shown. The caller reads DialogResult and CheckboxChecked after the form
 * closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MiteNia
{
    /// <summary>
    /// Message box with an icon, an optional check box and buttons whose texts and results the
    /// caller chooses (SCSUtilities.AskTrustForSSL).
    /// </summary>
    public class CustomMessageBox : Form
    {
        private PictureBox pictureBoxIcon = new PictureBox();
        private Label labelText = new Label();
        private CheckBox checkBox = new CheckBox();
        private FlowLayoutPanel panelButtons = new FlowLayoutPanel();

        /// <summary>
        /// Read after the box closes; it stays false when SetCheckbox was never called, since the
        /// hidden check box starts unchecked.
        /// </summary>
        public bool CheckboxChecked
        {
            get { return checkBox.Checked; }
        }

        public CustomMessageBox(string text, string caption, MessageBoxIcon icon)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            // With GrowAndShrink the form sizes itself to the table, so no fixed ClientSize is
            // needed.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            TableLayoutPanel table = new TableLayoutPanel();
            table.AutoSize = true;
            table.ColumnCount = 2;
            table.RowCount = 3;
            table.Dock = DockStyle.Fill;

            pictureBoxIcon.Size = new Size(32, 32);
            pictureBoxIcon.Image = GetIcon(icon);
            pictureBoxIcon.Margin = new Padding(0, 0, 12, 0);

            labelText.Text = text;
            labelText.AutoSize = true;
            // A height of 0 means no height limit, so long text wraps at 400 pixels and grows
            // downward.
            labelText.MaximumSize = new Size(400, 0);

            checkBox.AutoSize = true;
            // Hidden so that row 1 takes no space until SetCheckbox shows it.
            checkBox.Visible = false;
            checkBox.Margin = new Padding(0, 12, 0, 0);

            panelButtons.AutoSize = true;
            panelButtons.Anchor = AnchorStyles.Right;
            panelButtons.FlowDirection = FlowDirection.LeftToRight;
            panelButtons.Margin = new Padding(0, 12, 0, 0);

            table.Controls.Add(pictureBoxIcon, 0, 0);
            table.Controls.Add(labelText, 1, 0);
            table.Controls.Add(checkBox, 1, 1);
            // Row 2 spans both columns and the panel is anchored right, so the buttons line up at
            // the right edge under the icon and text.
            table.Controls.Add(panelButtons, 0, 2);
            table.SetColumnSpan(panelButtons, 2);
            Controls.Add(table);
        }

        /// <summary>
        /// Each call makes a new bitmap from the system icon; any other value, such as
        /// MessageBoxIcon.None, leaves the picture box empty.
        /// </summary>
        private static Image GetIcon(MessageBoxIcon icon)
        {
            switch (icon) {
                case MessageBoxIcon.Question: return SystemIcons.Question.ToBitmap();
                case MessageBoxIcon.Error: return SystemIcons.Error.ToBitmap();
                case MessageBoxIcon.Warning: return SystemIcons.Warning.ToBitmap();
                case MessageBoxIcon.Information: return SystemIcons.Information.ToBitmap();
                default: return null;
            }
        }

        public void SetCheckbox(string text, bool isChecked)
        {
            checkBox.Text = text;
            checkBox.Checked = isChecked;
            checkBox.Visible = true;
        }

        /// <summary>
        /// Adds the first n buttons; a click closes the box with that button's result. The first
        /// button answers Enter, the last one Esc.
        /// </summary>
        public void SetButtons(string[] texts, DialogResult[] results, int n)
        {
            // Clearing first lets a second call replace the buttons rather than add to them; texts
            // and results must each hold at least n entries.
            panelButtons.Controls.Clear();
            for (int i = 0; i < n; i++) {
                Button button = new Button();
                button.Text = texts[i];
                // On a form shown with ShowDialog, a click on a button that has a DialogResult
                // sets the form's DialogResult and closes the form.
                button.DialogResult = results[i];
                button.AutoSize = true;
                button.MinimumSize = new Size(75, 23);
                panelButtons.Controls.Add(button);
            }
            AcceptButton = (IButtonControl)panelButtons.Controls[(int)DialogBoxResult.Button1];
            CancelButton = (IButtonControl)panelButtons.Controls[n - 1];
        }
    }

    /// <summary>
    /// MessageBox that stays above every other window, also when shown from a worker thread that
    /// owns no window (SCSFormLogin's login worker).
    /// </summary>
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The owner sits far off-screen at 1 by 1 pixel, so only its TopMost flag matters: the
            // MessageBox it owns opens above other windows, and the using block disposes the owner
            // once the box is closed.
            using (Form owner = new Form()) {
                owner.ShowInTaskbar = false;
                owner.FormBorderStyle = FormBorderStyle.None;
                owner.StartPosition = FormStartPosition.Manual;
                owner.Location = new Point(-32000, -32000);
                owner.Size = new Size(1, 1);
                owner.TopMost = true;
                owner.Show();
                return MessageBox.Show(owner, text, caption, buttons, icon);
            }
        }
    }
}
