// Stand-in for LANNOLOR.Generic.DfsSelection.GUI (the maker's dfs selection library, not to be had): a plain
// dialog to pick a dfs2 file and one of its items.
using System;
using System.Drawing;
using System.Windows.Forms;
using LANNOLOR.Generic.MikeZero.DFS;
using DfsConstraints = LANNOLOR.Generic.DfsSelection.Constraints.Constraints;

namespace LANNOLOR.Generic.DfsSelection.GUI
{
    /// <summary>
    /// Lets the user pick a file and one of its items that has the dimensions of the first item
    /// request (the stand-in serves one request; its files are dfs2, so their items have 2).
    /// FileName and ItemNumbers hold the choice after OK.
    /// </summary>
    public class SelectDfsFileDialog : Form
    {
        /// <summary>Spatial dimensions of every item of a dfs2 file.</summary>
        private const int c_dfs2Dimensions = 2;

        private readonly int _dimensions;
        private readonly TextBox _textBoxFile;
        private readonly ListBox _listBoxItems;
        private readonly Label _labelStatus;
        private readonly Button _buttonOk;
        private string _loadedFileName;

        public SelectDfsFileDialog(DfsConstraints constraints)
        {
            var request = constraints.ItemRequests.Count > 0 ? constraints.ItemRequests[0] : null;
            this._dimensions = request != null ? request.Dimensions : c_dfs2Dimensions;

            this.Text = "Select dfs file";
            this.ClientSize = new Size(480, 300);
            this.MinimumSize = new Size(360, 240);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;

            var labelFile = new Label { Text = "File:", AutoSize = true, Location = new System.Drawing.Point(10, 14) };
            this._textBoxFile = new TextBox { Location = new System.Drawing.Point(50, 10), Size = new Size(330, 22), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            this._textBoxFile.Leave += (sender, e) => this.LoadItems();
            var buttonBrowse = new Button { Text = "Browse...", Size = new Size(80, 24), Location = new System.Drawing.Point(390, 9), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            buttonBrowse.Click += this.ButtonBrowse_Click;

            string descr = request != null && !string.IsNullOrEmpty(request.SelectionDescr) ? request.SelectionDescr : "Item";
            var labelItem = new Label { Text = descr + ":", AutoSize = true, Location = new System.Drawing.Point(10, 44) };
            this._listBoxItems = new ListBox { Location = new System.Drawing.Point(10, 64), Size = new Size(460, 170), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, IntegralHeight = false };
            this._listBoxItems.SelectedIndexChanged += (sender, e) => this._buttonOk.Enabled = this._listBoxItems.SelectedIndex >= 0;
            this._labelStatus = new Label { AutoSize = true, Location = new System.Drawing.Point(10, 240), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };

            this._buttonOk = new Button { Text = "OK", Size = new Size(80, 26), Location = new System.Drawing.Point(300, 264), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Enabled = false };
            this._buttonOk.Click += this.ButtonOk_Click;
            var buttonCancel = new Button { Text = "Cancel", Size = new Size(80, 26), Location = new System.Drawing.Point(390, 264), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };

            this.Controls.AddRange(new Control[] { labelFile, this._textBoxFile, buttonBrowse, labelItem, this._listBoxItems, this._labelStatus, this._buttonOk, buttonCancel });
            this.CancelButton = buttonCancel;
        }

        /// <summary>The file filter of the Browse dialog ("Text|pattern|..."; a trailing '|' is ignored).</summary>
        public string Filter { get; set; }

        /// <summary>The chosen file, after OK.</summary>
        public string FileName { get; private set; }

        /// <summary>The 1-based number of the chosen item, after OK.</summary>
        public int[] ItemNumbers { get; private set; }

        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                if (!string.IsNullOrEmpty(this.Filter))
                {
                    dialog.Filter = this.Filter.TrimEnd('|');
                }

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this._textBoxFile.Text = dialog.FileName;
                    this.LoadItems();
                }
            }
        }

        /// <summary>Lists the items of the file in the text box that meet the request, unless already listed.</summary>
        private void LoadItems()
        {
            string fileName = this._textBoxFile.Text.Trim();
            if (fileName == this._loadedFileName)
            {
                return;
            }

            this._loadedFileName = fileName;
            this._listBoxItems.Items.Clear();
            this._buttonOk.Enabled = false;
            this._labelStatus.Text = "";
            if (fileName.Length == 0)
            {
                return;
            }

            try
            {
                var file = DfsFileFactory.Dfs2FileOpen(fileName);
                if (this._dimensions == c_dfs2Dimensions)
                {
                    for (int i = 0; i < file.ItemInfo.Count; i++)
                    {
                        this._listBoxItems.Items.Add(new ItemEntry(i + 1, file.ItemInfo[i].Name));
                    }
                }

                if (this._listBoxItems.Items.Count == 0)
                {
                    this._labelStatus.Text = "The file has no item with " + this._dimensions + " dimensions.";
                }
                else
                {
                    this._listBoxItems.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                this._labelStatus.Text = "Cannot read the file: " + ex.Message;
            }
        }

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            var entry = (ItemEntry)this._listBoxItems.SelectedItem;
            this.FileName = this._loadedFileName;
            this.ItemNumbers = new[] { entry.Number };
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>An item in the list: its 1-based number and name.</summary>
        private class ItemEntry
        {
            public ItemEntry(int number, string name)
            {
                this.Number = number;
                this.Name = name;
            }

            public int Number { get; }

            public string Name { get; }

            public override string ToString()
            {
                return this.Number + ": " + this.Name;
            }
        }
    }
}
