/*
 * Tests the print preview windows of Xtra. Before each test, the constructor resets Xtra, sets
 * hoten, gives an empty data source, saves the PhieuChiDinh design and empties the default printer
 * folder. Each test checks what the preview renders by joining the text of every item on its
 * DocumentViewer's pages.
 */
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using Xunit;
using XtraRPT;
using XtraRPT.Forms;
using static Helpers;

public class PreviewTests
{
    public PreviewTests()
    {
        Xtra.SetNew();
        Xtra.SetPara("hoten", "Trần Thị B");
        Xtra.SetDataSource(new System.Data.DataTable());
        SaveDesign("PhieuChiDinh", Report("Chỉ định [hoten]", null, new Parameter { Name = "hoten" }));
        Printer("default");
    }

    /// <summary>
    /// Items are joined with "|", so a report with one label gives just that label's text.
    /// </summary>
    static string Shown(Form preview) =>
        string.Join("|", ((XtraReport)All(preview).OfType<DocumentViewer>().Single().DocumentSource).Pages.SelectMany(p => p).Select(i => i.Text));

    [Fact]
    public void PrintPreview_ShowsTheReport_AndPrintingFromItIsConfirmed()
    {
        using (var host = new Form { Text = "Khám bệnh" })
        {
            // The call returns false while the preview is still open, and the preview is then
            // found among the open forms.
            Assert.False(Xtra.PrintPreview("PhieuChiDinh", "Phiếu chỉ định", null, "bacsi", host));
            var preview = Application.OpenForms.OfType<FrmPrintPreview>().Single();
            Assert.Equal("Trang in: Khám bệnh", preview.Text);
            Assert.Equal("Chỉ định Trần Thị B", Shown(preview));
            // A non-admin caller such as "bacsi" gets no design button, so Click returns false.
            Assert.False(Click(preview, "Thiết kế"));

            Click(preview, "In");

            // Printing from the preview sets IsPrintConfirmed and writes one PDF to the default
            // printer.
            Assert.True(preview.IsPrintConfirmed);
            Assert.Contains("Chỉ định Trần Thị B", Assert.Single(Printed("default")));
            preview.Close();
        }
    }

    [Fact]
    public void PrintPreviewDialogWithDefault_ShowsTheDefaultWithTheSameParameters_AndReturnsPrinted()
    {
        string shown = null;
        using (var host = new Form())
        {
            // The call returns only after the answer closes the preview, and returns true because
            // "In" was clicked.
            Assert.True(Answering(() => Xtra.PrintPreviewDialogWithDefault("PhieuChiDinh", "Phiếu chỉ định", null, "bacsi", host, Report("Mặc định [hoten]", null, new Parameter { Name = "hoten" })), f =>
            {
                if (!(f is FrmPrintPreviewWithDefault)) return;
                // Switching to the default design must keep the hoten value, hence "Mặc định Trần
                // Thị B".
                Click(f, "Trang in mặc định");
                shown = Shown(f);
                Click(f, "In");
                f.Close();
            }));
        }
        Assert.Equal("Mặc định Trần Thị B", shown);
        Assert.Contains("Mặc định Trần Thị B", Assert.Single(Printed("default")));
    }

    [Fact]
    public void PrintPreview_AdminRedesigns_AndTheNewDesignIsShownWithTheSameParameters()
    {
        using (var host = new Form())
        {
            Xtra.PrintPreview("PhieuChiDinh", "Phiếu chỉ định", null, "admin", host);
            var preview = Application.OpenForms.OfType<FrmPrintPreview>().Single();

            // The click runs under Answering so that the designer form it opens can be edited,
            // saved and closed from the timer.
            Answering(() => Click(preview, "Thiết kế"), f =>
            {
                if (!(f is XRDesignForm designer)) return;
                // The design has one label, the header, so Single finds it.
                designer.Report.AllControls<XRLabel>().Single().Text = "Chỉ định mới [hoten]";
                Click(f, "Lưu");
                f.Close();
            });

            // The preview is expected to show the saved design, filled with the same parameter
            // value.
            Assert.Equal("Chỉ định mới Trần Thị B", Shown(preview));
            preview.Close();
        }
    }
}
