using System.Collections;
using System.Collections.Generic;
using System.Data;
using DevExpress.XtraReports.UI;

namespace XtraRPT.Forms
{
    /// <summary>Xem trước trang in, kèm nút xem trang in mặc định.</summary>
    public class FrmPrintPreviewWithDefault : FrmPrintPreview
    {
        readonly XtraReport objXtraReportDefault;

        public FrmPrintPreviewWithDefault(XtraReport objRpt, string pReports, string pDienGiai, object pModule, string pTaiKhoan, Hashtable htPara, DataSet ds, string sCaption, Hashtable htFieldList, XtraReport objXtraReportDefault)
            : base(objRpt, pReports, pDienGiai, pModule, pTaiKhoan, htPara, ds, sCaption, htFieldList)
        {
            this.objXtraReportDefault = objXtraReportDefault;
            AddButton("Trang in mặc định", () => ShowReport(objXtraReportDefault));
        }

        protected override Dictionary<XtraReport, string> Defaults =>
            new Dictionary<XtraReport, string> { { objXtraReportDefault, "Trang in mặc định" } };
    }
}
