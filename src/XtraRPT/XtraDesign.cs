using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;

namespace XtraRPT
{
    public static class XtraDesign
    {
        public static void XRptDesignWithDefault(string pReportName, string pDienGiai, object pModule, string pTaiKhoan, XtraReport objXtraReportDefault, string pTextButtonDefault)
        {
            Design(pReportName, pDienGiai, new Dictionary<XtraReport, string> { { objXtraReportDefault, pTextButtonDefault } });
        }

        public static void XRptDesignWithDefault(string pReportName, string pDienGiai, object pModule, string pTaiKhoan, XtraReport objXtraReportDefault01, string pTextButtonDefault01, XtraReport objXtraReportDefault02, string pTextButtonDefault02)
        {
            Design(pReportName, pDienGiai, new Dictionary<XtraReport, string> { { objXtraReportDefault01, pTextButtonDefault01 }, { objXtraReportDefault02, pTextButtonDefault02 } });
        }

        /// <summary>
        /// Opens the designer on the saved design, else the first default; each default has a button
        /// that loads it, and saving writes the layout under the report's name.
        /// </summary>
        internal static void Design(string pReportName, string pDienGiai, Dictionary<XtraReport, string> dicDefault)
        {
            using (var frm = new XRDesignForm { Text = "Thiết kế trang in: " + pDienGiai, FileName = XtraDesignV2.ReportPath(pReportName) })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(frm.FileName));
                frm.OpenReport(XtraDesignV2.GetReports(pReportName) ?? dicDefault.Keys.FirstOrDefault() ?? new XtraReport());
                foreach (KeyValuePair<XtraReport, string> item in dicDefault)
                    frm.AddCommand(item.Value, () => frm.OpenReport(item.Key));
                frm.ShowDialog();
            }
        }
    }
}
