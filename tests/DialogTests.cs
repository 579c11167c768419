using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using PELBETOR.Common;
using Xunit;
using XtraRPT;
using XtraRPT.Forms;
using static Helpers;

public class DialogTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from reset Xtra state where
    /// the hoten parameter fills "[hoten]" as "Trần Thị B".
    /// </summary>
    public DialogTests()
    {
        Xtra.SetNew();
        Xtra.SetPara("hoten", "Trần Thị B");
    }

    /// <summary>
    /// The name matches the SetPara key, so reports built with this parameter show the patient name
    /// in place of "[hoten]".
    /// </summary>
    static Parameter HoTen() => new Parameter { Name = "hoten" };

    /// <summary>Answers the print dialog with the printer and copies.</summary>
    static void Choose(Form form, string printer, int copies)
    {
        // Answering passes every visible form, so forms other than the print dialog are left
        // alone.
        if (!(form is FrmPrintDia)) return;
        All(form).OfType<ComboBox>().Single().Text = printer;
        All(form).OfType<NumericUpDown>().Single().Value = copies;
        Click(form, "Đồng ý");
    }

    [Fact]
    public void PrintDia_PrintsToTheChosenPrinterAndCopies_CancelPrintsNothing()
    {
        SaveDesign("PhieuKham", Report("Phiếu khám [hoten]", null, HoTen()));
        Printer("MayIn2");

        Assert.True(Answering(() => Xtra.PrintDia("PhieuKham", null), f => Choose(f, "MayIn2", 3)));
        // The report is passed directly rather than by saved name; Cancel must make the call
        // return false.
        Assert.False(Answering(() => Xtra.PrintDia(Report("Phiếu khác")), f => Click(f, "Hủy")));

        var printed = Printed("MayIn2");
        // Three copies were chosen, so three files are expected, and none come from the cancelled
        // call.
        Assert.Equal(3, printed.Count);
        Assert.All(printed, text => Assert.Contains("Phiếu khám Trần Thị B", text));
    }

    [Fact]
    public void PrintDiaWithDefault_PrintsTheSavedDesignElseTheFirstDefault_ThroughTheDialog()
    {
        // With no saved design, the first call is expected to fall back to the first default, "Mẫu
        // 1".
        SaveDesign("GiayRaVien", null);
        Printer("MayIn3");

        Assert.True(Answering(() => Xtra.PrintDiaWithDefault("GiayRaVien", "Giấy ra viện", "bacsi", new Module(), Report("Mẫu 1 [hoten]", null, HoTen()), "Mẫu 1", Report("Mẫu 2"), "Mẫu 2"), f => Choose(f, "MayIn3", 1)));
        SaveDesign("GiayRaVien", Report("Giấy ra viện [hoten]", null, HoTen()));
        // Now a saved design exists, so it is expected to win over the passed "Mẫu A".
        Assert.True(Answering(() => Xtra.PrintDiaWithDefault("GiayRaVien", "Giấy ra viện", "bacsi", null, Report("Mẫu A")), f => Choose(f, "MayIn3", 2)));

        var printed = Printed("MayIn3");
        // One copy from the first call plus two from the second gives 3 files, which Printed
        // orders by file name.
        Assert.Equal(3, printed.Count);
        Assert.Contains("Mẫu 1 Trần Thị B", printed[0]);
        Assert.Contains("Giấy ra viện Trần Thị B", printed[2]);
    }

    [Fact]
    public void PrintWithDefault_AdminSavesTheSecondDefault_AndTheNextPrintUsesIt()
    {
        SaveDesign("PhieuXetNghiem", null);
        Printer("default");
        XtraReport mau1 = Report("Mẫu 1 [hoten]", null, HoTen()), mau2 = Report("Mẫu 2 [hoten]", null, HoTen());

        Answering(() => Xtra.PrintWithDefault("PhieuXetNghiem", "Phiếu xét nghiệm", "Admin", null, mau1, "Mẫu 1", mau2, "Mẫu 2"), f =>
        {
            Click(f, "OK");
            // An Admin caller gets the designer: pick the second default, save it and close, so
            // nothing is printed.
            if (f is XRDesignForm designer && Click(f, "Mẫu 2") && Click(f, "Lưu"))
                designer.Close();
        });
        Assert.Empty(Printed("default"));

        // It is called without Answering, so a non-admin call must finish without waiting on a
        // dialog and print the design Admin saved.
        Assert.True(Xtra.PrintWithDefault("PhieuXetNghiem", "Phiếu xét nghiệm", "bacsi", null, mau1));

        Assert.Contains("Mẫu 2 Trần Thị B", Assert.Single(Printed("default")));
    }

    [Fact]
    public void PrintWithDefaultToPdf_WritesTheReportToTheCurrentFolder()
    {
        SaveDesign("DonThuoc", Report("Đơn thuốc [hoten]", null, HoTen()));
        string path = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "TT0001.pdf");
        // The file is deleted first so that a stale file from an earlier run cannot pass the
        // assertion.
        System.IO.File.Delete(path);

        // The last argument names the output file, TT0001.pdf, in the current folder; the saved
        // design is expected over the "Mặc định" default.
        Xtra.PrintWithDefaultToPdf("DonThuoc", "Đơn thuốc", "bacsi", null, Report("Mặc định"), "TT0001");

        Assert.Contains("Đơn thuốc Trần Thị B", Text(System.IO.File.ReadAllBytes(path)));
    }
}
