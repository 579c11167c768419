// Stand-in for the digital signing service's client (a remote signer holding the staff's
// certificates): any non-empty employee code has a certificate, and signing stamps
// "signed by <code>" on the PDF's last page.
using System;
using System.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace LORDELIX.ChuKySo
{
    public class CallAPI
    {
        /// <summary>Whether the employee has a signing certificate.</summary>
        public bool CTS(string manv) => !string.IsNullOrEmpty(manv);

        /// <summary>Returns, as base64, the PDF with the stamp at (x, y), in points from the last page's top-left.</summary>
        public string KySo(string manv, string pdfBase64, float x, float y, float width, float height)
        {
            using (PdfDocument source = PdfDocument.Open(Convert.FromBase64String(pdfBase64)))
            using (var builder = new PdfDocumentBuilder())
            {
                var font = builder.AddTrueTypeFont(File.ReadAllBytes(DevExpress.XtraReports.UI.XtraReport.FontFile));
                PdfPageBuilder page = null;
                for (int i = 1; i <= source.NumberOfPages; i++)
                    page = builder.AddPage(source, i);
                page.AddText("signed by " + manv, 10, new PdfPoint(x, source.GetPage(source.NumberOfPages).Height - y - 10), font);
                return Convert.ToBase64String(builder.Build());
            }
        }
    }
}
