using System.Drawing.Printing;
using System.Windows.Forms;

namespace XtraRPT.Forms
{
    /// <summary>Chọn máy in và số bản in.</summary>
    public class FrmPrintDia : Form
    {
        public bool bDongY;
        public string sPrinter;
        public int iTrangIn;

        public FrmPrintDia() : this("Chọn máy in")
        {
        }

        public FrmPrintDia(string caption)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(340, 110);
            var cboMayIn = new ComboBox { Left = 80, Top = 12, Width = 245, Text = new PrinterSettings().PrinterName };
            foreach (string printer in PrinterSettings.InstalledPrinters)
                cboMayIn.Items.Add(printer);
            var nudSoBan = new NumericUpDown { Left = 80, Top = 42, Width = 80, Minimum = 1, Maximum = 999 };
            var btnDongY = new Button { Text = "Đồng ý", Left = 150, Top = 75 };
            var btnHuy = new Button { Text = "Hủy", Left = 245, Top = 75, DialogResult = DialogResult.Cancel };
            btnDongY.Click += (s, e) =>
            {
                bDongY = true;
                sPrinter = cboMayIn.Text;
                iTrangIn = (int)nudSoBan.Value;
                Close();
            };
            Controls.AddRange(new Control[] { new Label { Text = "Máy in:", Left = 12, Top = 15, Width = 65 }, cboMayIn, new Label { Text = "Số bản:", Left = 12, Top = 45, Width = 65 }, nudSoBan, btnDongY, btnHuy });
            AcceptButton = btnDongY;
            CancelButton = btnHuy;
        }
    }
}
