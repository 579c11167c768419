/*
 * Checks digital signing. The constructor, which xUnit runs before every test, registers two staff
 * accounts, the cks.url setting, a printer and fresh Xtra state. With an employee code, a marker
 * and the URL all present, the PDF captured by Shown should carry a stamp placed relative to the
 * marker, and otherwise the report prints.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using DevExpress.Pdf;
using DevExpress.XtraReports.UI;
using PELBETOR.Adapter.CommonHis;
using Xunit;
using XtraRPT;
using static Helpers;

public class SigningTests
{
    public SigningTests()
    {
        // The apostrophe checks that lookup by account copes with a quote.
        Staff("NV01", "bs.o'hara");
        Staff("NV02", "bacsi.ky");
        Setting("cks.url", "http://127.0.0.1:9/cks");
        Printer("MayKy");
        Xtra.SetNew();
        Xtra.SetDataSource(new System.Data.DataSet());
    }

    /// <summary>
    /// Puts the marker in a header label at x and y 100, so tests can move where the stamp lands.
    /// </summary>
    static XtraReport Signed(string marker, float x)
    {
        XtraReport report = Report("Phiếu phẫu thuật");
        report.Bands[BandKind.ReportHeader].Controls.Add(new XRLabel { Name = "lblKy", Text = marker, LocationF = new PointF(x, 100) });
        return report;
    }

    static PdfOrientedRectangle Find(byte[] pdf, string text)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, pdf);
        using (var processor = new PdfDocumentProcessor())
        {
            processor.LoadDocument(path);
            // Single throws unless the text occurs exactly once.
            return processor.FindText(text, new PdfTextSearchParameters()).Rectangles.Single();
        }
    }

    [Fact]
    public void GetManvByTaikhoanlv_FindsTheEmployeeCode_EvenWithAQuote()
    {
        Assert.Equal("NV01", Xtra.GetManvByTaikhoanlv("bs.o'hara"));
        // An unknown account should yield an empty string.
        Assert.Equal("", Xtra.GetManvByTaikhoanlv("khong.co"));
    }

    [Fact]
    public void PrintWithDefault_WithCksUrl_ShowsThePdfSignedAboveAndLeftOfTheMarker()
    {
        SaveDesign("PhieuPhauThuat", Signed("<<SIGN>>", 300));

        byte[] signed = Shown(() => Xtra.PrintWithDefault("PhieuPhauThuat", "Phiếu phẫu thuật", "bacsi.ky", null, Report("Mặc định"), 1, "MayKy"));

        PdfOrientedRectangle marker = Find(signed, "<<SIGN>>"), stamp = Find(signed, "signed by NV02");
        // The stamp should sit 50 units left of the marker, give or take 1, with its top 0 to 4
        // above marker Top plus Height minus 40.
        Assert.InRange(stamp.Left - (marker.Left - 50), -1, 1);
        Assert.InRange(stamp.Top - (marker.Top + marker.Height - 40), 0, 4);
        // When the signed PDF is shown, nothing should reach the printer.
        Assert.Empty(Printed("MayKy"));
    }

    [Fact]
    public void ChuKySo_ShortSignNearTheLeftEdge_SignsAtXOne_WithTheLoggedInAccount()
    {
        LoginHis.taikhoanlv = "bacsi.ky";

        byte[] signed = Shown(() => Xtra.ChuKySo(Signed("(sign)", 0), "MayKy"));

        // With the marker at x 0, 0 minus 50 would be -50, but the stamp is expected at x 1 to 2.
        Assert.InRange(Find(signed, "signed by NV02").Left, 1, 2);
    }

    [Fact]
    public void ChuKySo_WithoutMarkerOrEmployeeCode_Prints()
    {
        LoginHis.taikhoanlv = "khong.co";

        // Neither a missing employee code nor a missing marker should show a PDF, so both calls
        // print.
        Assert.Null(Shown(() => Xtra.ChuKySo(Signed("<<SIGN>>", 300), "MayKy")));
        Assert.Null(Shown(() => Xtra.ChuKySo(Report("Không có chỗ ký"), "MayKy", "NV02")));

        Assert.Equal(2, Printed("MayKy").Count);
    }

    [Fact]
    public void PrintWithDefault_WithoutCksUrl_PrintsTheCopies()
    {
        Setting("cks.url", null);
        SaveDesign("PhieuPhauThuat", Signed("<<SIGN>>", 300));

        Assert.Null(Shown(() => Xtra.PrintWithDefault("PhieuPhauThuat", "Phiếu phẫu thuật", "bacsi.ky", null, Report("Mặc định"), 2, "MayKy")));

        Assert.Equal(2, Printed("MayKy").Count);
    }
}
