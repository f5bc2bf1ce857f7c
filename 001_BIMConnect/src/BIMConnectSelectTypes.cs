using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BIMConnect
{
    /// <summary>
    /// Lets the user tick the types of a family file to load. Types named as one of the unknown sections start
    /// ticked; SelectedSymbols gives the ticked ones in the file's order.
    /// </summary>
    public class BIMConnectSelectTypes : Form
    {
        private readonly CheckedListBox TypesList;

        public BIMConnectSelectTypes(string filePath, IReadOnlyList<string> symbols, List<string> sectionNames)
        {
            Text = Path.GetFileNameWithoutExtension(filePath);
            ClientSize = new Size(300, 320);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;

            TypesList = new CheckedListBox { Location = new Point(10, 10), Size = new Size(280, 260), CheckOnClick = true };
            foreach (string symbol in symbols)
                TypesList.Items.Add(symbol, sectionNames.Contains(symbol));
            Button OKButton = new Button { Text = BIMConnectResManager.GetString("R131"), DialogResult = DialogResult.OK, Location = new Point(130, 285), Size = new Size(75, 25) };
            Button CancelDlgButton = new Button { Text = BIMConnectResManager.GetString("R130"), DialogResult = DialogResult.Cancel, Location = new Point(215, 285), Size = new Size(75, 25) };
            Controls.AddRange(new Control[] { TypesList, OKButton, CancelDlgButton });
            AcceptButton = OKButton;
            CancelButton = CancelDlgButton;
        }

        public IReadOnlyList<string> SelectedSymbols => TypesList.CheckedItems.Cast<string>().ToList();
    }
}
