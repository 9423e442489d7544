// Stand-in for LANNOLOR.Generic.MikeZero.MzFC (the maker's MIKE Zero projection controls, not to be had): a
// plain dialog to paste a WKT coordinate system or load it from a .prj file.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LANNOLOR.Generic.MikeZero.MzFC
{
    /// <summary>Lets the user give a coordinate system as WKT; MapProjection holds it after OK.</summary>
    public class MzMapProjectionsDlg : Form
    {
        private readonly TextBox _textBoxWkt;
        private readonly Button _buttonOk;

        public MzMapProjectionsDlg()
        {
            this.Text = "Map projection";
            this.ClientSize = new Size(520, 300);
            this.MinimumSize = new Size(360, 220);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;

            var label = new Label { Text = "Coordinate system (WKT), pasted or loaded from a .prj file:", AutoSize = true, Location = new System.Drawing.Point(10, 10) };

            this._textBoxWkt = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Location = new System.Drawing.Point(10, 32),
                Size = new Size(500, 216),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            this._textBoxWkt.TextChanged += (sender, e) => this._buttonOk.Enabled = this._textBoxWkt.Text.Trim().Length > 0;

            var buttonLoad = new Button { Text = "Load .prj...", Size = new Size(100, 26), Location = new System.Drawing.Point(10, 262), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            buttonLoad.Click += this.ButtonLoad_Click;

            this._buttonOk = new Button { Text = "OK", Size = new Size(80, 26), Location = new System.Drawing.Point(340, 262), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Enabled = false };
            this._buttonOk.Click += this.ButtonOk_Click;

            var buttonCancel = new Button { Text = "Cancel", Size = new Size(80, 26), Location = new System.Drawing.Point(430, 262), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };

            this.Controls.AddRange(new Control[] { label, this._textBoxWkt, buttonLoad, this._buttonOk, buttonCancel });
            this.CancelButton = buttonCancel;
        }

        /// <summary>The WKT the user confirmed with OK.</summary>
        public string MapProjection { get; private set; }

        private void ButtonLoad_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "Projection files (*.prj)|*.prj|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this._textBoxWkt.Text = File.ReadAllText(dialog.FileName).Trim();
                }
            }
        }

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            this.MapProjection = this._textBoxWkt.Text.Trim();
            this.DialogResult = DialogResult.OK;
        }
    }
}
