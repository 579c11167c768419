using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using PELBETOR.Common;

namespace XtraRPT.Forms
{
    /// <summary>Xem trước trang in: in, và cho tài khoản admin thiết kế lại.</summary>
    public class FrmPrintPreview : Form
    {
        readonly DocumentViewer documentViewer = new DocumentViewer { Dock = DockStyle.Fill };
        readonly FlowLayoutPanel pnlLenh = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        readonly string pReports, pDienGiai;
        readonly Hashtable htPara;
        readonly DataSet ds;

        public bool IsPrintConfirmed { get; private set; }

        public FrmPrintPreview(XtraReport objRpt, string pReports, string pDienGiai, object pModule, string pTaiKhoan, Hashtable htPara, DataSet ds, string sCaption, Hashtable htFieldList)
        {
            this.pReports = pReports;
            this.pDienGiai = pDienGiai;
            this.htPara = htPara;
            this.ds = ds;
            Text = sCaption;
            Width = 660;
            Height = 800;
            Controls.Add(documentViewer);
            Controls.Add(pnlLenh);
            AddButton("In", () => { if (documentViewer.DocumentSource != null) Xtra.Print((XtraReport)documentViewer.DocumentSource); });
            if (pTaiKhoan.ToLower() == "admin")
                AddButton("Thiết kế", Design);
            // With no saved design the preview opens empty; admin can design it from here.
            if (objRpt != null)
                ShowReport(objRpt);
        }

        protected void AddButton(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => action();
            pnlLenh.Controls.Add(button);
        }

        /// <summary>The defaults the designer offers.</summary>
        protected virtual Dictionary<XtraReport, string> Defaults => new Dictionary<XtraReport, string>();

        /// <summary>Shows the report with this preview's parameters and data.</summary>
        protected void ShowReport(XtraReport rpt)
        {
            foreach (Parameter par in rpt.Parameters)
            {
                if (!htPara.ContainsKey(par.Name ?? ""))
                    continue;
                object value = htPara[par.Name];
                if (value != null && (value.GetType().IsNumericType() || value.GetType().IsDateTimeType()))
                {
                    par.Type = value.GetType();
                    par.Value = value;
                }
                else
                    par.Value = value?.ToString() ?? "";
            }
            rpt.RequestParameters = false;
            rpt.DataSource = ds;
            rpt.CreateDocument();
            documentViewer.DocumentSource = rpt;
            Xtra.ConfigureDocumentViewerPrintTracking(documentViewer, confirmed => IsPrintConfirmed = confirmed);
        }

        void Design()
        {
            XtraDesign.Design(pReports, pDienGiai, Defaults);
            XtraReport objRpt = XtraDesignV2.GetReports(pReports);
            if (objRpt != null)
                ShowReport(objRpt);
        }
    }
}
