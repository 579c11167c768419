using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraReports.UI;
using PELBETOR.Common;
using PELBETOR.XForms.Common;

namespace XtraRPT
{
    public static class XtraV2
    {
        /// <summary>
        /// The saved design, else the first default; "admin" may choose to redesign instead, and then
        /// gets null.
        /// </summary>
        public static XtraReport LoadReport(string pReportName, string pDienGiai, string pTaiKhoan, Module pModule, Dictionary<XtraReport, string> dicDefault)
        {
            if (pTaiKhoan.ToLower() == "admin" && XMsgBox.Ques("Anh/Chị có muốn thiết kế lại trang in.?", QuesFocus.BtnHuy))
            {
                XtraDesign.Design(pReportName, pDienGiai, dicDefault);
                return null;
            }
            return XtraDesignV2.GetReports(pReportName) ?? dicDefault.Keys.FirstOrDefault();
        }
    }
}
