using System;
using System.IO;
using DevExpress.XtraReports.UI;

namespace XtraRPT
{
    public static class XtraDesignV2
    {
        /// <summary>The layout file of a report: Reports/&lt;name&gt;.repx beside the program.</summary>
        internal static string ReportPath(string pReportName) =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports", pReportName + ".repx");

        /// <summary>The design saved under the name, null when none.</summary>
        public static XtraReport GetReports(string pReportName)
        {
            string path = ReportPath(pReportName);
            return File.Exists(path) ? XtraReport.FromFile(path) : null;
        }
    }
}
