using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using Npgsql;
using PELBETOR.ClsPostgres;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Helpers
{
    /// <summary>A report as a host screen builds it: labels in the header, one label a row in Detail.</summary>
    public static XtraReport Report(string header, string detail = null, params Parameter[] parameters)
    {
        var report = new XtraReport();
        report.Parameters.AddRange(parameters);
        report.Bands[BandKind.ReportHeader].Controls.Add(new XRLabel { Name = "lblHeader", Text = header, WidthF = 400 });
        if (detail != null)
            report.Bands[BandKind.Detail].Controls.Add(new XRLabel { Name = "lblDetail", Text = detail, LocationF = new PointF(0, 0), WidthF = 400 });
        return report;
    }

    /// <summary>Saves the design under the name, as the designer does; null deletes it.</summary>
    public static void SaveDesign(string name, XtraReport report)
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports", name + ".repx");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        if (report == null) File.Delete(path);
        else report.SaveLayoutToXml(path);
    }

    /// <summary>An empty folder of the stand-in printer.</summary>
    public static string Printer(string name)
    {
        string dir = Path.Combine(Path.GetTempPath(), "printed", name);
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        return dir;
    }

    /// <summary>The text of each PDF the printer wrote.</summary>
    public static List<string> Printed(string name)
    {
        string dir = Path.Combine(Path.GetTempPath(), "printed", name);
        return Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f).Select(f => Text(File.ReadAllBytes(f))).ToList() : new List<string>();
    }

    public static string Text(byte[] pdf)
    {
        using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
            return string.Join("\n", doc.GetPages().Select(p => p.Text));
    }

    /// <summary>Runs the call while a timer hands each open form to answer, as a person would answer dialogs.</summary>
    public static T Answering<T>(Func<T> call, Action<Form> answer)
    {
        using (var timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    answer(form);
            };
            timer.Start();
            return call();
        }
    }

    public static void Answering(Action call, Action<Form> answer) => Answering(() => { call(); return 0; }, answer);

    /// <summary>Runs the call and gives the PDF the viewer showed, null when none was shown.</summary>
    public static byte[] Shown(Action call)
    {
        byte[] shown = null;
        Answering(call, f =>
        {
            if (!(f is PELBETOR.XForms.Common.XFrmPdfViewer)) return;
            var pdf = new System.IO.MemoryStream();
            All(f).OfType<DevExpress.XtraPdfViewer.PdfViewer>().Single().SaveDocument(pdf);
            shown = pdf.ToArray();
            f.Close();
        });
        return shown;
    }

    /// <summary>Clicks the button with that text, when the form has one.</summary>
    public static bool Click(Control root, string text)
    {
        Button button = All(root).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == text);
        button?.PerformClick();
        return button != null;
    }

    public static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>Points the library at the test database, as the calling program does at start.</summary>
    static void Connect() =>
        CmdPgSQL.ConnectionString = Environment.GetEnvironmentVariable("XTRARPT_DB") ?? "Host=127.0.0.1;Username=postgres;Password=postgres;Database=xtrarpt";

    /// <summary>Sets a row of current.thamso; null removes it.</summary>
    public static void Setting(string key, string value)
    {
        Connect();
        CmdPgSQL.GetString("DELETE FROM current.thamso WHERE ma = @ma;", new NpgsqlParameter("ma", key));
        if (value != null)
            CmdPgSQL.GetString("INSERT INTO current.thamso (ma, giatri) VALUES (@ma, @giatri);", new NpgsqlParameter("ma", key), new NpgsqlParameter("giatri", value));
    }

    public static void Staff(string manv, string taikhoan)
    {
        Connect();
        CmdPgSQL.GetString("INSERT INTO current.dmnhanvien (manv, taikhoan) VALUES (@manv, @taikhoan) ON CONFLICT (manv) DO UPDATE SET taikhoan = excluded.taikhoan;",
            new NpgsqlParameter("manv", manv), new NpgsqlParameter("taikhoan", taikhoan));
    }
}
