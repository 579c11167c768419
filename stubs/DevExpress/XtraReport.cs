// Stand-in for DevExpress reporting (XtraReports), which no package registry serves: a plain
// report with bands, controls and parameters, rendered as text at each control's place on A4
// pages; PDF export through PdfPig; a printer that writes each printed copy as a PDF under
// <temp>/printed/<printer or default>/. Layouts are saved and loaded as XML.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Type Type { get; set; } = typeof(string);
        public object Value { get; set; }
    }
}

namespace DevExpress.XtraPrinting
{
    public class PdfExportOptions
    {
        public string NeverEmbeddedFonts { get; set; } = "";
    }

    public class ExportOptions
    {
        public PdfExportOptions Pdf { get; } = new PdfExportOptions();
    }

    /// <summary>One line of rendered text: its top-left corner in points from the page's top-left.</summary>
    public class TextItem
    {
        public string Text;
        public float X, Y;
    }

    public class PrintingSystem
    {
        internal DevExpress.XtraReports.UI.XtraReport Report;
        public bool ShowPrintStatusDialog { get; set; } = true;
        public bool ShowMarginsWarning { get; set; } = true;
        public event EventHandler EndPrint;

        /// <summary>Writes one PDF a copy into the printer's folder, then raises EndPrint.</summary>
        internal void Print(string printerName, int copies)
        {
            string dir = Path.Combine(Path.GetTempPath(), "printed", string.IsNullOrEmpty(printerName) ? "default" : printerName);
            Directory.CreateDirectory(dir);
            for (int i = 0; i < copies; i++)
                Report.ExportToPdf(Path.Combine(dir, DateTime.Now.Ticks + "_" + i + ".pdf"));
            EndPrint?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraReports.UI
{
    public enum BandKind { ReportHeader, Detail }

    public class XRControl
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public PointF LocationF { get; set; }
        public float WidthF { get; set; } = 100;
        public float HeightF { get; set; } = 20;
        public bool CanGrow { get; set; } = true;
        public bool Multiline { get; set; }
        public bool WordWrap { get; set; } = true;
        public StringTrimming TextTrimming { get; set; }
    }

    public class XRLabel : XRControl
    {
        public float Angle { get; set; }
    }

    public class XRTableCell : XRControl { }

    /// <summary>Shows its Text; no bars are drawn.</summary>
    public class XRBarCode : XRControl { }

    public class Band
    {
        public Band(BandKind kind) { Kind = kind; }
        public BandKind Kind { get; }
        public List<XRControl> Controls { get; } = new List<XRControl>();
        public float HeightF => Controls.Count == 0 ? 0 : Controls.Max(c => c.LocationF.Y + c.HeightF);
    }

    public class BandCollection : List<Band>
    {
        public Band this[BandKind kind] => Find(b => b.Kind == kind);
    }

    public class XtraReport
    {
        internal const float PageWidth = 595, PageHeight = 842;
        const float Margin = 30, FontSize = 10;
        internal const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        public XtraReport()
        {
            Bands.Add(new Band(BandKind.ReportHeader));
            Bands.Add(new Band(BandKind.Detail));
            PrintingSystem = new PrintingSystem { Report = this };
        }

        public List<Parameter> Parameters { get; } = new List<Parameter>();
        public BandCollection Bands { get; } = new BandCollection();
        public bool RequestParameters { get; set; } = true;
        public object DataSource { get; set; }
        public ExportOptions ExportOptions { get; } = new ExportOptions();
        public PrintingSystem PrintingSystem { get; }
        /// <summary>The rendered pages, set by CreateDocument.</summary>
        public List<List<TextItem>> Pages { get; private set; }

        public IEnumerable<T> AllControls<T>() where T : XRControl => Bands.SelectMany(b => b.Controls).OfType<T>().ToList();

        /// <summary>The report header once, then the Detail band once per row of the data's first table (once with no data).</summary>
        public void CreateDocument(bool buildPagesInBackground = false)
        {
            DataTable table = DataSource as DataTable ?? (DataSource as DataSet)?.Tables.Cast<DataTable>().FirstOrDefault();
            Pages = new List<List<TextItem>> { new List<TextItem>() };
            float top = Margin;
            Render(Bands[BandKind.ReportHeader], null, ref top);
            foreach (DataRow row in table == null ? new DataRow[] { null } : table.Rows.Cast<DataRow>().ToArray())
                Render(Bands[BandKind.Detail], row, ref top);
        }

        void Render(Band band, DataRow row, ref float top)
        {
            if (top + band.HeightF > PageHeight - Margin && top > Margin)
            {
                Pages.Add(new List<TextItem>());
                top = Margin;
            }
            foreach (XRControl c in band.Controls)
                Pages.Last().Add(new TextItem { Text = Fill(c.Text, row), X = Margin + c.LocationF.X, Y = top + c.LocationF.Y });
            top += band.HeightF;
        }

        /// <summary>[X] becomes parameter X's value, else column X of the row, else nothing.</summary>
        string Fill(string text, DataRow row) => Regex.Replace(text ?? "", @"\[([^\]]+)\]", m =>
        {
            string name = m.Groups[1].Value;
            Parameter p = Parameters.Find(x => x.Name == name);
            if (p != null) return p.Value?.ToString() ?? "";
            return row != null && row.Table.Columns.Contains(name) ? row[name].ToString() : "";
        });

        public void ExportToPdf(string path) => File.WriteAllBytes(path, ToPdf());

        public void ExportToPdf(Stream stream, PdfExportOptions options = null)
        {
            byte[] data = ToPdf();
            stream.Write(data, 0, data.Length);
        }

        byte[] ToPdf()
        {
            if (Pages == null) CreateDocument();
            using (var builder = new PdfDocumentBuilder())
            {
                var font = builder.AddTrueTypeFont(File.ReadAllBytes(FontFile));
                foreach (List<TextItem> items in Pages)
                {
                    PdfPageBuilder page = builder.AddPage(PageSize.A4);
                    foreach (TextItem item in items.Where(i => i.Text.Length > 0))
                        page.AddText(item.Text, FontSize, new PdfPoint(item.X, PageHeight - item.Y - FontSize), font);
                }
                return builder.Build();
            }
        }

        public void SaveLayoutToXml(string path)
        {
            new XElement("XtraReport",
                Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name ?? ""), new XAttribute("Description", p.Description ?? ""), new XAttribute("Type", p.Type.FullName))),
                Bands.Select(b => new XElement("Band", new XAttribute("Kind", b.Kind),
                    b.Controls.Select(c => new XElement("Control", new XAttribute("Type", c.GetType().Name), new XAttribute("Name", c.Name ?? ""), new XAttribute("Text", c.Text ?? ""),
                        new XAttribute("X", c.LocationF.X), new XAttribute("Y", c.LocationF.Y), new XAttribute("Width", c.WidthF), new XAttribute("Height", c.HeightF))))))
                .Save(path);
        }

        public static XtraReport FromFile(string path)
        {
            var report = new XtraReport();
            XElement root = XElement.Load(path);
            foreach (XElement p in root.Elements("Parameter"))
                report.Parameters.Add(new Parameter { Name = (string)p.Attribute("Name"), Description = (string)p.Attribute("Description"), Type = Type.GetType((string)p.Attribute("Type")) });
            foreach (XElement b in root.Elements("Band"))
                foreach (XElement c in b.Elements("Control"))
                {
                    var control = (XRControl)Activator.CreateInstance(typeof(XRControl).Assembly.GetType(typeof(XRControl).Namespace + "." + (string)c.Attribute("Type")));
                    control.Name = (string)c.Attribute("Name");
                    control.Text = (string)c.Attribute("Text");
                    control.LocationF = new PointF((float)c.Attribute("X"), (float)c.Attribute("Y"));
                    control.WidthF = (float)c.Attribute("Width");
                    control.HeightF = (float)c.Attribute("Height");
                    report.Bands[(BandKind)Enum.Parse(typeof(BandKind), (string)b.Attribute("Kind"))].Controls.Add(control);
                }
            return report;
        }
    }

    public class ReportPrintTool
    {
        readonly XtraReport report;
        public ReportPrintTool(XtraReport report) { this.report = report; }
        public PrintingSystem PrintingSystem => report.PrintingSystem;
        public Settings PrinterSettings { get; } = new Settings();
        public void Print() => Print(null);
        public void Print(string printerName) => report.PrintingSystem.Print(printerName, PrinterSettings.Copies);

        public class Settings
        {
            public short Copies { get; set; } = 1;
        }
    }
}
