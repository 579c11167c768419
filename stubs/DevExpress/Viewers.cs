// Stand-ins for DevExpress's document viewer, PDF viewer and report designer (not served): plain
// WinForms controls that paint each page's text at its place, and a designer form that lists the
// report's controls in a PropertyGrid and saves the layout.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraPrinting.Preview
{
    /// <summary>Paints pages of text, one below the other.</summary>
    public class PagesView : Panel
    {
        protected List<List<TextItem>> pages = new List<List<TextItem>>();

        public PagesView()
        {
            AutoScroll = true;
            DoubleBuffered = true;
            BackColor = Color.Gray;
        }

        protected void ShowPages(List<List<TextItem>> value)
        {
            pages = value ?? new List<List<TextItem>>();
            AutoScrollMinSize = new Size(615, pages.Count * 852 + 10);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int i = 0; i < pages.Count; i++)
            {
                float left = 10 + AutoScrollPosition.X, top = 10 + i * 852 + AutoScrollPosition.Y;
                e.Graphics.FillRectangle(Brushes.White, left, top, XtraReport.PageWidth, XtraReport.PageHeight);
                foreach (TextItem item in pages[i])
                    e.Graphics.DrawString(item.Text, Font, Brushes.Black, left + item.X, top + item.Y);
            }
        }
    }

    public class DocumentViewer : PagesView
    {
        XtraReport source;

        public object DocumentSource
        {
            get { return source; }
            set
            {
                source = value as XtraReport;
                if (source != null && source.Pages == null) source.CreateDocument();
                ShowPages(source?.Pages);
            }
        }

        public PrintingSystem PrintingSystem => source?.PrintingSystem;
    }
}

namespace DevExpress.XtraPdfViewer
{
    public class PdfViewer : DevExpress.XtraPrinting.Preview.PagesView
    {
        byte[] document;

        /// <summary>Reads each page's words, with their places, for painting.</summary>
        public void LoadDocument(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            document = copy.ToArray();
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(document))
                ShowPages(pdf.GetPages().Select(p => p.GetWords().Select(w => new TextItem
                {
                    Text = w.Text,
                    X = (float)w.BoundingBox.Left,
                    Y = (float)(p.Height - w.BoundingBox.Top)
                }).ToList()).ToList());
        }

        public void SaveDocument(Stream stream) => stream.Write(document, 0, document.Length);
    }
}

namespace DevExpress.XtraReports.UserDesigner
{
    public class XRDesignForm : Form
    {
        readonly ListBox list = new ListBox { Dock = DockStyle.Left, Width = 250 };
        readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill };
        readonly FlowLayoutPanel commands = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        XtraReport report;

        public XRDesignForm()
        {
            Size = new Size(800, 600);
            Controls.Add(grid);
            Controls.Add(list);
            Controls.Add(commands);
            list.SelectedIndexChanged += (s, e) => grid.SelectedObject = list.SelectedItem;
            list.Format += (s, e) => e.Value = ((XRControl)e.ListItem).Name + ": " + ((XRControl)e.ListItem).Text;
            AddCommand("Lưu", () => report.SaveLayoutToXml(FileName));
        }

        /// <summary>Where Save writes the layout.</summary>
        public string FileName { get; set; }

        public XtraReport Report => report;

        public void OpenReport(XtraReport value)
        {
            report = value;
            list.DataSource = report.AllControls<XRControl>().ToList();
        }

        public void AddCommand(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => action();
            commands.Controls.Add(button);
        }
    }
}
