/*
 * Checks Xtra's printing. Each test saves a named design, registers a printer and calls SetNew. It
 * then sets parameters and a data source, calls Print and inspects what that printer received.
 * SetNew comes before any setter so each test starts from fresh values, and SetParaRpt is checked
 * on its own against a report built in memory.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using Xunit;
using XtraRPT;
using static Helpers;

public class PrintTests
{
    /// <summary>
    /// These rows should print through "[thuoc] x [soluong]" as, for example, Paracetamol x 10.
    /// </summary>
    static DataTable Drugs()
    {
        var table = new DataTable();
        table.Columns.Add("thuoc");
        table.Columns.Add("soluong", typeof(int));
        table.Rows.Add("Paracetamol", 10);
        table.Rows.Add("Amoxicillin", 20);
        return table;
    }

    [Fact]
    public void Print_SavedDesign_WritesParametersAndEveryRow_OncePerCopy()
    {
        SaveDesign("ToaThuoc", Report("Bệnh nhân: [hoten], [tuoi] tuổi", "[thuoc] x [soluong]", new Parameter { Name = "hoten" }, new Parameter { Name = "tuoi" }));
        string printer = Printer("MayIn1");
        Xtra.SetNew();
        Xtra.SetPara("hoten", "Nguyễn Văn A");
        // hoten is set twice, and the assertion below expects the later value to win.
        Xtra.SetPara("hoten", "Trần Thị B");
        Xtra.SetPara("tuoi", 42);
        DataTable drugs = Drugs();
        Xtra.SetDataSource(drugs);
        // The table is edited after being handed over, and the "Paracetamol x 10" assertion
        // expects the printout not to show this edit.
        drugs.Rows[0]["thuoc"] = "changed after SetDataSource";

        // Two copies should give two entries for MayIn1, and printed[1] is the second copy.
        Assert.True(Xtra.Print("ToaThuoc", null, "MayIn1", 2));

        var printed = Printed("MayIn1");
        Assert.Equal(2, printed.Count);
        Assert.Contains("Bệnh nhân: Trần Thị B, 42 tuổi", printed[1]);
        Assert.Contains("Paracetamol x 10", printed[1]);
        Assert.Contains("Amoxicillin x 20", printed[1]);
        // Zero copies should return false and print nothing more, so the count stays at two.
        Assert.False(Xtra.Print("ToaThuoc", null, "MayIn1", 0));
        Assert.Equal(2, Printed("MayIn1").Count);
    }

    [Fact]
    public void Print_WithBarcode_PutsItIntoTheMavachBarcode()
    {
        XtraReport design = Report("Bệnh án");
        design.Bands[BandKind.Detail].Controls.Add(new XRBarCode { Name = "mavach", LocationF = new PointF(0, 0) });
        SaveDesign("BenhAn", design);
        Printer("default");
        Xtra.SetNew();
        Xtra.SetDataSource(new DataSet());

        // This overload takes no printer argument, so the job is expected on the printer
        // registered as default, with BA0001 in the mavach barcode.
        Assert.True(Xtra.Print("BenhAn", null, "BA0001"));

        Assert.Contains("BA0001", Assert.Single(Printed("default")));
    }

    [Fact]
    public void Print_NoSavedDesign_WarnsAndPrintsNothing()
    {
        SaveDesign("ChuaThietKe", null);
        Printer("default");
        Xtra.SetNew();
        int warned = 0;
        // Counts dialogs with this caption that close through OK, so warned reaches 2 only if each
        // failed Print raises exactly one.
        Action<Form> closeWarning = f => warned += f.Text == "Cảnh báo" && Click(f, "OK") ? 1 : 0;

        Assert.False(Answering(() => Xtra.Print("ChuaThietKe", null, "default", 1), closeWarning));
        Assert.False(Answering(() => Xtra.Print("ChuaThietKe", null, "BA0001"), closeWarning));

        Assert.Equal(2, warned);
        Assert.Empty(Printed("default"));
    }

    [Fact]
    public void SetParaRpt_NumbersAndDatesKeepTheirType_OthersBecomeText()
    {
        var date = new DateTime(2026, 12, 1);
        XtraReport report = Report("", null, new Parameter { Name = "tuoi" }, new Parameter { Name = "ngay" }, new Parameter { Name = "ma" }, new Parameter { Name = "ghichu" });
        Xtra.SetNew();
        Xtra.SetPara("tuoi", 42m);
        Xtra.SetPara("ngay", date);
        Xtra.SetPara("ma", DayOfWeek.Monday);
        Xtra.SetPara("ghichu", null);

        // The decimal should keep its type, the enum should become its name, Monday, and null
        // should become an empty string.
        Xtra.SetParaRpt(ref report);

        Assert.Equal(typeof(decimal), report.Parameters[0].Type);
        Assert.Equal(42m, report.Parameters[0].Value);
        Assert.Equal(date, report.Parameters[1].Value);
        Assert.Equal("Monday", report.Parameters[2].Value);
        Assert.Equal("", report.Parameters[3].Value);
    }
}
