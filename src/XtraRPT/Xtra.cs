/*
 * Prints DevExpress reports from stored designs, filling them from static state the caller sets up
 * first. The caller calls SetNew and SetPara to fill parameter values, SetNewFieldList and
 * SetFieldList to fill field mappings, and SetDataSource to supply data. Then it calls one of the
 * Print, PrintDia, PrintPreview or PrintWithDefault entry points. CreateXtrRpt loads the design by
 * name, copies matching parameters, binds the dataset and renders it; the result goes to a
 * printer, a preview form, a PDF file or the ChuKySo signing flow. Because this state is static,
 * each call uses whatever the most recent Set calls left behind.
 */
using System;
using System.Collections;
using System.Data;
using DevExpress.XtraReports.UI;
using System.Windows.Forms;
using PELBETOR.XForms.Common;
using System.IO;
using System.Drawing.Printing;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using PELBETOR.DocDataBase;
using DevExpress.XtraReports;
using DevExpress.Data.Filtering;
using DevExpress.XtraReports.Parameters;
using System.Collections.Generic;
using PELBETOR.TMXS;
using PELBETOR.Common;
using PELBETOR.CtrlDev.ClsXtraRPT;
using PELBETOR.Adapter.Datatypes;
using PELBETOR.Adapter.CommonHis;
using System.Linq;
using Janus.Windows.GridEX;
using PELBETOR.CtrlDev.Themes.ControlsEx.ThemesXKham;
using PELBETOR.Entity.EntityWS;
using PELBETOR.ClsPostgres;
using PELBETOR.Entity;
using DevExpress.XtraReports.UI.PivotGrid;
using LORDELIX.XML4750;

namespace XtraRPT
{
    /// <summary>
    /// Lớp thư viện in theo dạng report.
    /// </summary>
    public static class Xtra
    {
        /// <summary>
        /// Maps report parameter names to values. It stays null until SetNew runs, and
        /// CreateXtrRpt, SetParaRpt and SetPara read it without a null check.
        /// </summary>
        private static Hashtable htPara;
        /// <summary>
        /// Becomes the DataSource of every report built here and is handed to the preview forms.
        /// SetDataSource replaces it.
        /// </summary>
        private static DataSet ds;
        private static DataTable dt;
        /// <summary>
        /// Maps keys to data-source field names. It is only stored here and passed on to the
        /// preview forms.
        /// </summary>
        private static Hashtable htFieldList;
        //Mã vạch
        private static string mavach;
        /// <summary>
        /// Chèn ký số bệnh viện
        /// </summary>
        private static float x, y, width, height;


        #region Tham số.
        /// <summary>
        /// Khởi tạo hastable of Parameter truyền vào report
        /// </summary>
        public static void SetNew()
        {
            // Replacing the table discards every earlier entry. Without this call, values left
            // from a previous report would be applied to any parameter of the same name in the
            // next one.
            htPara = new Hashtable();
        }
        /// <summary>
        /// Khởi tạo hastable of fieldlist truyền vào report
        /// </summary>
        public static void SetNewFieldList()
        {
            // Same reset as SetNew, but for the field-list table. It must run before SetFieldList,
            // which reads the table without a null check.
            htFieldList = new Hashtable();
        }
        /// <summary>
        /// Parameter truyền vào Report.
        /// </summary>
        /// <param name="objKey">Tên parameter, tên này phải có trong report.</param>
        /// <param name="objValue">Value Parameter tương ứng truyền vào Report
        /// <para>Hashtable htPara </para>
        /// <para>htPara.Add(KeyValue, _ManhanVien); </para>
        /// </param>
        public static void SetPara(object objKey, object objValue)
        {
            // Hashtable.Add throws ArgumentException on a key that already exists, so an existing
            // key is overwritten instead. For example, SetPara("tungay", d1) followed by
            // SetPara("tungay", d2) leaves d2.
            if (htPara.ContainsKey(objKey))
            {
                htPara[objKey] = objValue;
            }
            else
            {
                htPara.Add(objKey, objValue);
            }
        }

        /// <summary>
        /// Parameter truyền vào Report.
        /// </summary>
        /// <param name="objKey">Key value để gán / gán lại parametter.</param>
        /// <param name="objValue">Tên field đang dùng trong Datasource tương ứng trong report.
        /// <para>Hashtable htParaFieldList </para>
        /// <para>htParaFieldList.Add(KeyValue, _ManhanVien); </para>
        /// </param>
        public static void SetFieldList(object objKey, object objValue)
        {
            // Same upsert rule as SetPara. A repeated key keeps the last value rather than
            // throwing.
            if (htFieldList.ContainsKey(objKey) == true)
            {
                htFieldList[objKey] = objValue;
            }
            else
            {
                htFieldList.Add(objKey, objValue);
            }
        }

        /// <summary>
        /// Datatable truyền vào Report.
        /// </summary>
        /// <param name="dtSource">datatable</param>
        public static void SetDataSource(DataTable dtSource)
        {

            // A DataTable can belong to only one DataSet, so adding the caller's table directly
            // would fail if it already had one. Copying avoids that, and later edits to the
            // caller's table do not reach the report.
            ds = new DataSet();
            ds.Tables.Add(dtSource.Copy());
        }

        /// <summary>
        /// Datat set truyền vào Report.
        /// </summary>
        /// <param name="dsSource">Số liệu in</param>
        public static void SetDataSource(DataSet dsSource)
        {

            // The caller's DataSet is stored by reference, so changes made to it before printing
            // are seen by the report.
            ds = dsSource;
        }
        #endregion
        #region Internal Properties.
        /// <summary>
        /// Parameter truyền vào Report.
        /// <para>Hashtable htPara </para>
        /// <para>htPara.Add(KeyValue, _ManhanVien); </para>
        /// </summary>
        public static Hashtable HtPara { get { return htPara; } }

        /// <summary>
        /// Parameter truyền vào Report.
        /// <para>Hashtable htParaFieldList </para>
        /// <para>htParaFieldList.Add(KeyValue, _ManhanVien); </para>
        /// </summary>
        public static Hashtable HtFieldList { get { return htFieldList; } }

        /// <summary>
        /// Datatable truyền vào Report.
        /// </summary>
        public static DataTable Dt { get { return dt; } }

        /// <summary>
        /// Datat set truyền vào Report.
        /// </summary>
        public static DataSet Ds { get { return ds; } }

        /// <summary>
        /// Mảng mã vạch truyền vào Report.
        /// </summary>
        public static string Mavach { get => mavach; set => mavach = value; }
        #endregion
        #region Private Method.
        /// <summary>
        /// Loads the stored design by name (null when none is stored), fills its parameters from
        /// htPara and binds ds, then renders it. SetNew must have been called first, since htPara
        /// is read without a null check.
        /// </summary>
        private static XtraReport CreateXtrRpt(string pReports, object pModule)
        {
            XtraReport objRpt = null;
            try
            {
                objRpt = XtraDesignV2.GetReports(pReports);
                if (objRpt.IsNull())
                    return null;

                // Only parameters whose name is a key in htPara are changed; the rest keep their
                // design-time values. A parameter with a null name is looked up under the key "".
                for (int i = 0; i < objRpt.Parameters.Count; i++)
                {
                    try
                    {
                        if (htPara.ContainsKey(objRpt.Parameters[i].Name ?? ""))
                        {
                            // For values that pass IsNumericType or IsDateTimeType, the
                            // parameter's Type is switched to the value's runtime type and the
                            // value is kept as is. Any other value is stored as its ToString()
                            // text, and a null value becomes "". For example, 5m gives a decimal
                            // parameter with value 5, while "abc" stays the string "abc".
                            if (htPara[objRpt.Parameters[i].Name ?? ""] != null && (htPara[objRpt.Parameters[i].Name ?? ""].GetType().IsNumericType() || htPara[objRpt.Parameters[i].Name ?? ""].GetType().IsDateTimeType()))
                            {
                                objRpt.Parameters[i].Type = htPara[objRpt.Parameters[i].Name ?? ""].GetType();
                                objRpt.Parameters[i].Value = htPara[objRpt.Parameters[i].Name ?? ""];
                            }
                            else
                                objRpt.Parameters[i].Value = htPara[objRpt.Parameters[i].Name ?? ""]?.ToString()??"";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The catch is per parameter, so a failed assignment shows an error naming
                        // that parameter and the loop continues with the rest.
                        XMsgBox.Error("Lỗi tạo reports." + "[" + objRpt.Parameters[i].Name + "]", ex);
                    }
                }
                //objRpt.RequestParameters = vẫn hỏi mật khẩu khi không khởi tạo DataSource
                objRpt.RequestParameters = false;
                // ds is bound as it stands, so it is whatever the last SetDataSource call left, or
                // null if none ran.
                objRpt.DataSource = ds;
                // Builds the pages now, so every caller receives a report that is ready to print
                // or preview.
                objRpt.CreateDocument();
                return objRpt;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Does the same as the overload above, with two differences. It writes pMaVach into the
        /// barcode control named "mavach". It also has no per-parameter catch, so any failure while
        /// setting a parameter propagates to the caller.
        /// </summary>
        private static XtraReport CreateXtrRpt(string pReports, object pModule,string pMaVach)
        {

            XtraReport objRpt = null;
            try
            {
                objRpt = XtraDesignV2.GetReports(pReports);
                if (objRpt.IsNull())
                    return null;

                for (int i = 0; i < objRpt.Parameters.Count; i++)
                {
                    // Uses the same parameter-copy rules as the overload above: numeric and date
                    // values keep their type, and anything else becomes text, with null becoming
                    // "".
                    if (htPara.ContainsKey(objRpt.Parameters[i].Name ?? ""))
                    {
                        if (htPara[objRpt.Parameters[i].Name ?? ""] != null && (htPara[objRpt.Parameters[i].Name ?? ""].GetType().IsNumericType() || htPara[objRpt.Parameters[i].Name ?? ""].GetType().IsDateTimeType()))
                        {
                            objRpt.Parameters[i].Type = htPara[objRpt.Parameters[i].Name ?? ""].GetType();
                            objRpt.Parameters[i].Value = htPara[objRpt.Parameters[i].Name ?? ""];
                        }
                        else
                            objRpt.Parameters[i].Value = htPara[objRpt.Parameters[i].Name ?? ""]?.ToString() ?? "";
                    }
                }
                //TH: Mã vạch == pMaVach
                foreach (XRControl ctr in objRpt.Bands[BandKind.Detail].Controls)
                {
                    // Only the direct controls of the Detail band are checked, so a barcode nested
                    // inside a panel or placed in another band is not reached. The text is set
                    // before CreateDocument so the rendered barcode uses it.
                    if (ctr is XRBarCode && ctr.Name == "mavach")
                        ctr.Text = pMaVach;
                }
                //objRpt.RequestParameters = vẫn hỏi mật khẩu khi không khởi tạo DataSource
                objRpt.RequestParameters = false;
                objRpt.DataSource = ds;
                objRpt.CreateDocument();
                return objRpt;
            }
            catch (Exception ex) { throw ex; }
        }
        #endregion
        #region In thông thường.

        /// <summary>
        /// Applies htPara to a report the caller already holds, using the same type rules and
        /// per-parameter catch as CreateXtrRpt. It neither binds data nor renders, so the caller
        /// must do both afterwards, as PrintDiaWithDefault does.
        /// </summary>
        public static void SetParaRpt(ref XtraReport rptIn)
        {
            try
            {
                for (int i = 0; i < rptIn.Parameters.Count; i++)
                {
                    try
                    {
                        if (htPara.ContainsKey(rptIn.Parameters[i].Name ?? ""))
                        {//TH: nếu value is number hoặc datetime or else
                            if (htPara[rptIn.Parameters[i].Name ?? ""] != null && (htPara[rptIn.Parameters[i].Name ?? ""].GetType().IsNumericType() || htPara[rptIn.Parameters[i].Name ?? ""].GetType().IsDateTimeType()))
                            {
                                rptIn.Parameters[i].Type = htPara[rptIn.Parameters[i].Name ?? ""].GetType();
                                rptIn.Parameters[i].Value = htPara[rptIn.Parameters[i].Name ?? ""];
                            }
                            else
                                rptIn.Parameters[i].Value = htPara[rptIn.Parameters[i].Name ?? ""]?.ToString() ?? "";
                        }
                    }
                    catch (Exception ex)
                    {
                        XMsgBox.Error("Lỗi tạo reports." + "[" + rptIn.Parameters[i].Name + "]", ex);
                    }
                }
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Message box in trực tiếp, không có preview.
        /// </summary>
        /// <param name="pReports">Tên trang in</param>
        /// <param name="pModule">Module</param>
        /// <param name="parentControl">Form gọi in</param>
        public static bool Print(string pReports, object pModule, Form parentControl = null)
        {
            try
            {
                // CreateXtrRpt returns null when no design is stored under pReports. In that case
                // a warning is shown and false is returned.
                XtraReport objRpt = CreateXtrRpt(pReports, pModule);
                if (objRpt != null)
                {
                    ReportPrintTool tool = new ReportPrintTool(objRpt);
                    // Turning off the status dialog and the margins warning lets Print() send the
                    // job to the default printer without prompting the user.
                    tool.PrintingSystem.ShowPrintStatusDialog = false;
                    tool.PrintingSystem.ShowMarginsWarning = false;
                    tool.Print();
                    return true;
                }
                else XMsgBox.Warn("Chưa thiết kế trang in.", parentControl);
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Report in bệnh án
        public static bool Print(string pReports, object pModule, string pMaVach, Form parentControl = null)
        {
            try
            {
                // Follows the same flow as the overload above, except the report is built with
                // pMaVach written into its "mavach" barcode.
                XtraReport objRpt = CreateXtrRpt(pReports, pModule, pMaVach);
                if (objRpt != null)
                {
                    ReportPrintTool tool = new ReportPrintTool(objRpt);
                    tool.PrintingSystem.ShowPrintStatusDialog = false;
                    tool.PrintingSystem.ShowMarginsWarning = false;
                    tool.Print();
                    return true;
                }
                else XMsgBox.Warn("Chưa thiết kế trang in.", parentControl);
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool Print(XtraReport objXtraReportDefault)
        {
            try
            {
                // Prints the caller's report exactly as passed; htPara and ds are not applied
                // here.
                ReportPrintTool tool = new ReportPrintTool(objXtraReportDefault);
                tool.PrintingSystem.ShowPrintStatusDialog = false;
                tool.PrintingSystem.ShowMarginsWarning = false;
                tool.Print();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool Print(string pReportName, object pModule, string pPrinterName, int iNCopies, Form parentControl = null)
        {
            try
            {

                XtraReport objRpt = CreateXtrRpt(pReportName, pModule);
                if (objRpt != null)
                {
                    ReportPrintTool tool = new ReportPrintTool(objRpt);
                    tool.PrintingSystem.ShowPrintStatusDialog = false;
                    tool.PrintingSystem.ShowMarginsWarning = false;
                    // bResult stays false when iNCopies is 0 or negative, because the loop body
                    // never runs. Each iteration sends a separate job to the named printer, so 3
                    // gives three jobs.
                    bool bResult = false;
                    for (int i = 0; i < iNCopies; i++)
                    {
                        tool.Print(pPrinterName);
                        bResult = true;
                    }
                    return bResult;
                }
                else XMsgBox.Warn("Chưa thiết kế trang in.", parentControl);
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool Print(XtraReport objXtraReportDefault, string pPrinterName, int iNCopies)
        {
            try
            {
                ReportPrintTool tool = new ReportPrintTool(objXtraReportDefault);
                tool.PrintingSystem.ShowPrintStatusDialog = false;
                tool.PrintingSystem.ShowMarginsWarning = false;
                bool bResult = false;
                // Uses the same per-copy loop as above, but on a report the caller built, so
                // htPara and ds are not applied.
                for (int i = 0; i < iNCopies; i++)
                {
                    tool.Print(pPrinterName);
                    bResult = true;
                }
                return bResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool PrintDia(string pReports, object pModule)
        {
            try
            {
                // The modal dialog collects a printer and copy count. The choice is read from its
                // bDongY, sPrinter and iTrangIn fields once it closes.
                Forms.FrmPrintDia ctrlPrintDia = new Forms.FrmPrintDia();
                ctrlPrintDia.ShowDialog();
                ctrlPrintDia.Dispose();
                if (ctrlPrintDia.bDongY)
                {
                    // Sends iTrangIn separate jobs to sPrinter through the named-printer overload.
                    Print(pReports, pModule, ctrlPrintDia.sPrinter, ctrlPrintDia.iTrangIn);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool PrintDia(XtraReport objXtraReportDefault)
        {
            try
            {
                // Same dialog flow as above, but it prints the caller's report instead of a stored
                // design.
                Forms.FrmPrintDia ctrlPrintDia = new Forms.FrmPrintDia();
                ctrlPrintDia.ShowDialog();
                ctrlPrintDia.Dispose();
                if (ctrlPrintDia.bDongY)
                {
                    Print(objXtraReportDefault, ctrlPrintDia.sPrinter, ctrlPrintDia.iTrangIn);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region In có Preview.
        /// <summary>
        /// In có form preview, trang in mặc định.
        /// </summary>
        /// <param name="pReports">Tên trang in</param>
        /// <param name="pDienGiai">Thông tin diễn giải trang in</param>
        /// <param name="pModule">Module</param>
        /// <param name="pTaiKhoan">Tài khoản</param>
        /// <param name="ctrlFrm">Form gọi in</param>
        public static bool PrintPreview(string pReports, string pDienGiai, object pModule, string pTaiKhoan, Form ctrlFrm)
        {
            try
            {
                // Show is non-modal and does not wait, so IsPrintConfirmed is read as soon as the
                // preview opens. The form also receives htPara, ds and htFieldList.
                XtraReport objRpt = CreateXtrRpt(pReports, pModule);
                if (objRpt == null) XMsgBox.Warn("Chưa thiết kế trang in.", ctrlFrm);
                // The caption takes the calling form's text; a caller titled "Phiếu khám" gives
                // "Trang in: Phiếu khám".
                string sCaption = "Trang in: " + ctrlFrm.Text;
                Forms.FrmPrintPreview ctrlFrmPreview = new Forms.FrmPrintPreview(objRpt, pReports, pDienGiai, pModule, pTaiKhoan, htPara, ds, sCaption, htFieldList);
                // Copying MdiParent opens the preview inside the caller's MDI container. If the
                // caller is not an MDI child this is null, and the preview opens as a top-level
                // form.
                ctrlFrmPreview.MdiParent = ctrlFrm.MdiParent;
                ctrlFrmPreview.Show();
                return ctrlFrmPreview.IsPrintConfirmed;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        //Report in bệnh án
        public static bool PrintPreview(string pReportName, string pDienGiai, object pModule, string pTaiKhoan, Form ctrlFrm, string pMaVach)
        {
            try
            {
                // Follows the same preview flow as above, except the report is built with pMaVach
                // placed in its "mavach" barcode.
                XtraReport objRpt = CreateXtrRpt(pReportName, pModule, pMaVach);
                if (objRpt == null) XMsgBox.Warn("Chưa thiết kế trang in.", ctrlFrm);
                string sCaption = "Trang in: " + ctrlFrm.Text;
                Forms.FrmPrintPreview ctrlFrmPreview = new Forms.FrmPrintPreview(objRpt, pReportName, pDienGiai, pModule, pTaiKhoan, htPara, ds, sCaption, htFieldList);
                ctrlFrmPreview.MdiParent = ctrlFrm.MdiParent;
                ctrlFrmPreview.Show();
                return ctrlFrmPreview.IsPrintConfirmed;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool PrintPreviewWithDefault(string pReports, string pDienGiai, object pModule, string pTaiKhoan, Form ctrlFrm, XtraReport objXtraReportDefault)
        {
            try
            {
                // Follows the same non-modal flow as PrintPreview, but the preview form also gets
                // the built-in default report.
                XtraReport objRpt = CreateXtrRpt(pReports, pModule);
                if (objRpt == null) XMsgBox.Warn("Chưa thiết kế trang in.", ctrlFrm);
                string sCaption = "Trang in: " + ctrlFrm.Text;
                Forms.FrmPrintPreviewWithDefault ctrlFrmPreview = new Forms.FrmPrintPreviewWithDefault(objRpt, pReports, pDienGiai, pModule, pTaiKhoan, htPara, ds, sCaption, htFieldList, objXtraReportDefault);
                ctrlFrmPreview.MdiParent = ctrlFrm.MdiParent;
                ctrlFrmPreview.Show();
                return ctrlFrmPreview.IsPrintConfirmed;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// In có form preview dạng dialog, kèm trang in mặc định.
        /// </summary>
        /// <param name="pReportName">Tên trang in</param>
        /// <param name="pDienGiai">Thông tin diễn giải trang in</param>
        /// <param name="pModule">Module</param>
        /// <param name="pTaiKhoan">Tài khoản</param>
        /// <param name="ctrlFrm">Form gọi in</param>
        /// <param name="objXtraReportDefault">Trang in Default</param>
        /// <returns></returns>
        public static bool PrintPreviewDialogWithDefault(string pReportName, string pDienGiai, object pModule, string pTaiKhoan, Form ctrlFrm, XtraReport objXtraReportDefault)
        {
            try
            {
                // Unlike PrintPreviewWithDefault, this version is modal: ShowDialog blocks until
                // the maximized preview closes. IsPrintConfirmed therefore reflects what the user
                // did in it.
                XtraReport objRpt = CreateXtrRpt(pReportName, pModule);
                if (objRpt == null) XMsgBox.Warn("Chưa thiết kế trang in.", ctrlFrm);
                string sCaption = "Trang in: " + ctrlFrm.Text;
                Forms.FrmPrintPreviewWithDefault ctrlFrmPreview = new Forms.FrmPrintPreviewWithDefault(objRpt, pReportName, pDienGiai, pModule, pTaiKhoan, htPara, ds, sCaption, htFieldList, objXtraReportDefault);
                ctrlFrmPreview.WindowState = FormWindowState.Maximized;
                ctrlFrmPreview.ShowDialog(ctrlFrm);
                ctrlFrmPreview.Activate();
                ctrlFrmPreview.Dispose();
                return ctrlFrmPreview.IsPrintConfirmed;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Prints a stored design, and for the "admin" account offers to redesign it. The fallback
        /// is objXtraReportDefault, which is opened in the designer when no design is stored.
        /// </summary>
        public static bool PrintWithDefault(string pReportName, string pDienGiai, string pTaiKhoan, object pModule, XtraReport objXtraReportDefault, Form parentControl = null, HOSO Hoso = null)
        {
            try
            {
                XtraReport objRpt = CreateXtrRpt(pReportName, pModule);
                if (objRpt != null)
                {
                    // pTaiKhoan is compared lowercased, so "Admin" also counts. The question is
                    // asked with QuesFocus.BtnHuy, and answering yes opens the designer on the
                    // default report instead of printing, returning false.
                    if (pTaiKhoan.ToLower() == "admin" && XMsgBox.Ques("Anh/Chị có muốn thiết kế lại trang in.?", QuesFocus.BtnHuy, parentControl))
                    {

                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault, "Trang in mặc định");
                        return false;
                    }

                    // When Hoso is given, KySoEMR handles the report first. Only when it returns
                    // false, or when Hoso is null, is the report printed to the default printer.
                    bool ksTatCa = false;
                    if (Hoso != null)
                    {
                        ksTatCa = Hoso.KySoEMR(objRpt, pModule.ToString(), pTaiKhoan);
                    }
                    if (!ksTatCa)
                    {
                        ReportPrintTool tool = new ReportPrintTool(objRpt);
                        tool.PrintingSystem.ShowPrintStatusDialog = false;
                        tool.PrintingSystem.ShowMarginsWarning = false;
                        tool.Print();
                        return true;
                    }
                }
                else
                {
                    // With no stored design, the admin account gets the default report with every
                    // htPara name declared as a parameter and ds bound, then opens the designer.
                    // Other accounts only see the warning.
                    XMsgBox.Warn("Chưa thiết kế trang in.", parentControl);
                    if (pTaiKhoan.ToLower() == "admin")
                    {
                        SetParaAndSourceToXtraReport(htPara, ds, objXtraReportDefault);
                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault, "Trang in mặc định");
                    }
                }
                // False is returned on every path that does not reach tool.Print, including when
                // KySoEMR returned true.
                return false;
            }
            catch (Exception ex)
            {
                // The error is shown to the user and then rethrown, so the caller sees both the
                // message and the exception.
                XMsgBox.Error(ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Handles two built-in default reports with their button texts, both passed to the
        /// designer. It has no signing step, and it returns nothing.
        /// </summary>
        public static void PrintWithDefault(string pReportName, string pDienGiai, string pTaiKhoan, object pModule, XtraReport objXtraReportDefault01, string pTextButtonDefault01, XtraReport objXtraReportDefault02, string pTextButtonDefault02, Form parentControl = null)
        {
            try
            {
                XtraReport objRpt = CreateXtrRpt(pReportName, pModule);
                if (objRpt != null)
                {
                    if (pTaiKhoan.ToLower() == "admin" && XMsgBox.Ques("Anh/Chị có muốn thiết kế lại trang in.?", QuesFocus.BtnHuy, parentControl))
                    {
                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault01, pTextButtonDefault01, objXtraReportDefault02, pTextButtonDefault02);
                        return;
                    }

                    ReportPrintTool tool = new ReportPrintTool(objRpt);
                    tool.PrintingSystem.ShowPrintStatusDialog = false;
                    tool.PrintingSystem.ShowMarginsWarning = false;
                    tool.Print();
                }
                else
                {
                    XMsgBox.Warn("Chưa thiết kế trang in.", parentControl);
                    if (pTaiKhoan.ToLower() == "admin")
                    {
                        // Both default reports get the parameter declarations and the data, so
                        // either can be opened in the designer with fields available.
                        SetParaAndSourceToXtraReport(htPara, ds, objXtraReportDefault01);
                        SetParaAndSourceToXtraReport(htPara, ds, objXtraReportDefault02);
                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault01, pTextButtonDefault01, objXtraReportDefault02, pTextButtonDefault02);
                    }
                }
            }
            catch (Exception ex)
            {
                XMsgBox.Error(ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// The Hoso argument selects signing instead of printing. Copies are set on the printer
        /// settings, so a single job goes to pPrinterName.
        /// </summary>
        public static bool PrintWithDefault(string pReportName, string pDienGiai, string pTaiKhoan, object pModule, XtraReport objXtraReportDefault, int iCopies, string pPrinterName, Form parentControl = null, HOSO Hoso = null)
        {
            try
            {
                XtraReport objRpt = CreateXtrRpt(pReportName, pModule);
                if (objRpt != null)
                {
                    if (pTaiKhoan.ToLower() == "admin" && XMsgBox.Ques("Anh/Chị có muốn thiết kế lại trang in.?", QuesFocus.BtnHuy, parentControl))
                    {
                        // On the redesign path only ds is attached to the default report, and only
                        // when it is not null. No parameters are declared here, unlike the
                        // no-design branch.
                        if (ds != null)
                        {
                            objXtraReportDefault.DataSource = ds;
                        }
                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault, "Trang in mặc định");
                        return false;
                    }

                    bool ksTatCa = false;

                    // Unlike the first PrintWithDefault, the KySoEMR result is not used: with Hoso
                    // present nothing is printed, and true is returned either way.
                    if (Hoso != null)
                    {
                        ksTatCa = Hoso.KySoEMR(objRpt, pModule.ToString(), pTaiKhoan);
                    }
                    else
                    {
                        ReportPrintTool tool = new ReportPrintTool(objRpt);
                        tool.PrintingSystem.ShowPrintStatusDialog = false;
                        tool.PrintingSystem.ShowMarginsWarning = false;
                        // The cast keeps only the low 16 bits, so an iCopies of 40000 becomes
                        // -25536.
                        tool.PrinterSettings.Copies = (short)iCopies;
                        tool.Print(pPrinterName);
                    }

                    return true;
                }
                else
                {
                    XMsgBox.Warn("Chưa thiết kế trang in.", parentControl);
                    if (pTaiKhoan.ToLower() == "admin")
                    {
                        SetParaAndSourceToXtraReport(htPara, ds, objXtraReportDefault);
                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault, "Trang in mặc định");
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                XMsgBox.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Instead of printing, exports the rendered report as a PDF in the current working
        /// directory. pMaToaThuoc "TT001" gives &lt;cwd&gt;\TT001.pdf.
        /// </summary>
        public static void PrintWithDefaultToPdf(string pReportName, string pDienGiai,string pTaiKhoan, object pModule, XtraReport objXtraReportDefault, string pMaToaThuoc, Form parentControl = null)
        {
            try
            {
                XtraReport objRpt = CreateXtrRpt(pReportName, pModule);
                if (objRpt != null)
                {
                    if (pTaiKhoan.ToLower() == "admin" && XMsgBox.Ques("Anh/Chị có muốn thiết kế lại trang in.?", QuesFocus.BtnHuy, parentControl))
                    {
                        if (ds != null)
                        {
                            objXtraReportDefault.DataSource = ds;
                        }
                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault, "Trang in mặc định");
                        return;
                    }

                    string strPath = Directory.GetCurrentDirectory() + @"\" + pMaToaThuoc + ".pdf";
                    objRpt.ExportToPdf(strPath);
                }
                else
                {
                    XMsgBox.Warn("Chưa thiết kế trang in.", parentControl);
                    if (pTaiKhoan.ToLower() == "admin")
                    {
                        SetParaAndSourceToXtraReport(htPara, ds, objXtraReportDefault);
                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault, "Trang in mặc định");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Takes no parent form, so its messages are shown without an owner. It chooses digital
        /// signing whenever the "cks.url" setting is anything other than an empty string.
        /// </summary>
        public static bool PrintWithDefault(string pReportName, string pDienGiai, string pTaiKhoan, object pModule, XtraReport objXtraReportDefault, int iCopies, string pPrinterName)
        {
            try
            {
                XtraReport objRpt = CreateXtrRpt(pReportName, pModule);
                if (objRpt != null)
                {
                    if (pTaiKhoan.ToLower() == "admin" && XMsgBox.Ques("Anh/Chị có muốn thiết kế lại trang in.?", QuesFocus.BtnHuy))
                    {
                        if (ds != null)
                        {
                            objXtraReportDefault.DataSource = ds;
                        }
                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault, "Trang in mặc định");
                        return false;
                    }
                    string pUrl = LibraryApp.ClsThamSo.GetThamSo("cks.url");
                    if (pUrl != "")
                    {
                        // An empty lookup result falls back to the account name itself. For
                        // example, "bs01" with no match is passed to ChuKySo as "bs01". On the
                        // signing path iCopies is not used.
                        string pManv = GetManvByTaikhoanlv(pTaiKhoan);
                        ChuKySo(objRpt, pPrinterName, (pManv == "" ? pTaiKhoan : pManv));
                    } else
                    {
                        ReportPrintTool tool = new ReportPrintTool(objRpt);
                        tool.PrintingSystem.ShowPrintStatusDialog = false;
                        tool.PrintingSystem.ShowMarginsWarning = false;
                        tool.PrinterSettings.Copies = (short)iCopies;
                        tool.Print(pPrinterName);
                    }
                    return true;
                }
                else
                {
                    XMsgBox.Warn("Chưa thiết kế trang in.");
                    if (pTaiKhoan.ToLower() == "admin")
                    {
                        SetParaAndSourceToXtraReport(htPara, ds, objXtraReportDefault);
                        XtraDesign.XRptDesignWithDefault(pReportName, pDienGiai, pModule, pTaiKhoan, objXtraReportDefault, "Trang in mặc định");
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                XMsgBox.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Single quotes are doubled so the account stays inside one SQL string literal, for
        /// example O'Ha becomes 'O''Ha'. A null account is queried as ''.
        /// </summary>
        public static string GetManvByTaikhoanlv(string taikhoan)
        {
            try
            {
                return CmdPgSQL.GetString(
                    "SELECT manv FROM current.dmnhanvien WHERE taikhoan='" + (taikhoan ?? "").Replace("'", "''") + "';"
                );
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Renders the report to PDF and finds the "&lt;&lt;SIGN&gt;&gt;" placeholder to work out
        /// signature coordinates. It then either shows the signed PDF returned by CallAPI.KySo, or
        /// prints the report to pPrinterName when signing is not possible.
        /// </summary>
        public static void ChuKySo(XtraReport rptIn, string pPrinterName, string pManv = "")
        {
            string manv = pManv;
            bool isSign = true;
            // Every label or table cell whose text is exactly "<<SIGN>>" is forced onto one
            // unwrapped, untrimmed line at least 120 wide. A label's angle is reset to 0. This
            // keeps the placeholder as one horizontal run of text for the PDF search to find.
            foreach (XRControl c in rptIn.AllControls<XRControl>())
            {
                XRLabel lb = c as XRLabel;
                if (lb != null && lb.Text == "<<SIGN>>")
                {
                    lb.CanGrow = false;
                    lb.Multiline = false;
                    lb.WordWrap = false;
                    lb.TextTrimming = System.Drawing.StringTrimming.None;

                    if (lb.WidthF < 120)
                        lb.WidthF = 120;
                    lb.Angle = 0;

                }
                else
                {
                    XRTableCell cell = c as XRTableCell;
                    if (cell != null && cell.Text == "<<SIGN>>")
                    {
                        cell.CanGrow = false;
                        cell.Multiline = false;
                        cell.WordWrap = false;
                        cell.TextTrimming = System.Drawing.StringTrimming.None;

                        if (cell.WidthF < 120)
                            cell.WidthF = 120;
                    }
                }
            }
            // An empty NeverEmbeddedFonts list leaves no font excluded from embedding in the
            // exported PDF.
            rptIn.ExportOptions.Pdf.NeverEmbeddedFonts = string.Empty;
            // Passing false builds the pages synchronously, so the placeholder changes above are
            // rendered before the export.
            rptIn.CreateDocument(false);
            byte[] data;
            using (var pdfStream = new MemoryStream())
            {
                PdfExportOptions basicPdfExportOptions = new PdfExportOptions();
                rptIn.ExportToPdf(pdfStream, basicPdfExportOptions);
                data = pdfStream.ToArray();
            }
            // Fewer than 5 bytes cannot even hold the "%PDF-" header, so the export is treated as
            // failed.
            if (data == null || data.Length < 5)
                throw new InvalidOperationException("ExportToPdf tạo ra dữ liệu rỗng.");

            // The first 8 bytes are checked for the "%PDF-" signature. If it is missing, the
            // exception carries those bytes as text and as hex so the bad output can be inspected.
            string first8 = System.Text.Encoding.ASCII.GetString(data.Take(8).ToArray());
            if (!first8.StartsWith("%PDF-"))
            {
                string hex8 = BitConverter.ToString(data.Take(8).ToArray());
                throw new InvalidOperationException(
                    $"Không phải header PDF. First8='{first8}', Hex8={hex8}");
            }
            // PdfDocumentProcessor loads the export from this temp file, and the file is deleted
            // after the search. The name changes each second.
            string tmpInFile = Path.Combine(Path.GetTempPath(),
                $"debug_sign_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
            File.WriteAllBytes(tmpInFile, data);

            // Resets the shared coordinate fields so values from a previous call are not reused.
            x = y = width = height = 0;
            using (DevExpress.Pdf.PdfDocumentProcessor processor = new DevExpress.Pdf.PdfDocumentProcessor())
            {
                processor.LoadDocument(tmpInFile);
                DevExpress.Pdf.PdfTextSearchParameters searchParams = new DevExpress.Pdf.PdfTextSearchParameters()
                {
                    CaseSensitive = false,
                    WholeWords = false // Không bắt buộc tìm đúng từ, có thể tìm thấy từ bên trong từ khác
                };
                // The search is case-insensitive and does not require whole words. If the full
                // placeholder is not found, it falls back to plain "SIGN", which can also match
                // inside longer words such as "design".
                DevExpress.Pdf.PdfTextSearchResults res = processor.FindText("<<SIGN>>", searchParams);
                //Tìm SIGN nếu không tìm thấy
                if (res == null || res.Status != DevExpress.Pdf.PdfTextSearchStatus.Found || res.Rectangles == null || res.Rectangles.Count == 0)
                {
                    res = processor.FindText("SIGN", searchParams);
                }
                // With no match, isSign stays false, and the report is printed instead of signed
                // further down.
                if (res == null || res.Status != DevExpress.Pdf.PdfTextSearchStatus.Found || res.Rectangles == null || res.Rectangles.Count == 0)
                {
                    isSign = false;
                }
                if (isSign)
                {
                    double minLeft = double.MaxValue;
                    double minTop = double.MaxValue;
                    double maxRight = double.MinValue;
                    double maxBottom = double.MinValue;
                    foreach (var rect in res.Rectangles)
                    {
                        double left = rect.Left;
                        double top = rect.Top;
                        double right = rect.Left + rect.Width;
                        double bottom = rect.Top + rect.Height;
                        if (left < minLeft) minLeft = left;
                        if (top < minTop) minTop = top;
                        if (right > maxRight) maxRight = right;
                        if (bottom > maxBottom) maxBottom = bottom;
                    }
                    // Picks the match furthest left. Among matches whose Left values lie within
                    // 0.1 of each other, it keeps the one with the smaller Top. For example,
                    // starting from Left 100/Top 500, the rectangle Left 80/Top 300 replaces it
                    // because it is more than 0.1 further left. Then Left 80.05/Top 200 replaces
                    // that one, since it is within 0.1 and has a smaller Top.
                    var pos = res.Rectangles[0];
                    foreach (var rect in res.Rectangles)
                    {
                        bool isLeft = rect.Left + 0.1 < pos.Left;
                        bool sameColumn = Math.Abs(rect.Left - pos.Left) <= 0.1 && rect.Top < pos.Top;

                        if (isLeft || sameColumn)
                            pos = rect;
                    }
                    // PageNumber is treated as 1-based, hence the -1 when indexing Pages. Only the
                    // match page's crop-box height is used.
                    int pageNumber = res.PageNumber;
                    var page = processor.Document.Pages[pageNumber - 1];
                    double pageHeight = page.CropBox.Height;
                    // The signature starts 50 to the left of the match, so Left 230 gives x 180.
                    // Any Left below 50 is clamped to 1.
                    x = (float)pos.Left;
                    if (x < 50)
                    {
                        x = 1;
                    }
                    else
                    {
                        x = x - 50;
                    }
                    // The expression reduces to Top + Height - 40. For example, Top 300 with
                    // Height 12 gives 272, and any negative result is clamped to 1.
                    y = (float)(pageHeight - (pageHeight - (pos.Top + pos.Height)) - 40);
                    if (y < 0)
                    {
                        y = 1;
                    }
                    width = 0;
                    height = 0;
                }
            }
            File.Delete(tmpInFile);
            // With no staff code passed in, the code is looked up from LoginHis.taikhoanlv using
            // the same quote doubling.
            if (manv == "")
            {
                manv = CmdPgSQL.GetString("SELECT manv FROM current.dmnhanvien WHERE taikhoan='" + (LoginHis.taikhoanlv ?? "").Replace("'", "''") + "';");
            }
            var call = new LORDELIX.ChuKySo.CallAPI();
            // Signing happens only when CallAPI.CTS accepts the code and a placeholder was found;
            // otherwise the report is printed without any dialogs.
            if (call.CTS(manv) && isSign)
            {
                using (var pdfStream = new MemoryStream())
                {
                    // The report is exported again with default options, and the base64 PDF is
                    // sent to KySo with the computed x, y, width and height. An exception from
                    // KySo itself propagates, since it sits outside the try.
                    rptIn.ExportToPdf(pdfStream);
                    data = pdfStream.ToArray();
                    string inBase64 = Convert.ToBase64String(data);
                    string signedBase64 = call.KySo(manv, inBase64, x, y, width, height);
                    // A signed result that fails to decode, or a viewer that fails, shows an error
                    // naming manv, and the exception is not rethrown.
                    try
                    {
                        var ObjFormPdf = new XFrmPdfViewer(Convert.FromBase64String(signedBase64));
                        ObjFormPdf.SetInvokeAction(() =>
                        {
                            XWait.nowait();
                            ObjFormPdf.ShowDialog();
                        });
                    }
                    catch (Exception exp)
                    {
                        XMsgBox.Error("Ký số không thành công! tài khoản ký số (" + manv + ") không hợp lệ : " + exp.ToString());
                    }
                }
            }
            else
            {
                ReportPrintTool tool = new ReportPrintTool(rptIn);
                tool.PrintingSystem.ShowPrintStatusDialog = false;
                tool.PrintingSystem.ShowMarginsWarning = false;
                tool.Print(pPrinterName);
            }
        }

        /// <summary>
        /// The printer dialog is titled with pDienGiai and is owned by parentControl when one is
        /// given. Once confirmed, printing goes through the copies-and-printer PrintWithDefault
        /// overload with Hoso left null, so no signing happens.
        /// </summary>
        public static bool PrintDiaWithDefault(string pReports, string pDienGiai, string pTaiKhoan, object pModule, XtraReport objXtraReportDefault, Form parentControl = null)
        {
            try
            {
                Forms.FrmPrintDia ctrlPrintDia = new Forms.FrmPrintDia("Chọn máy in - " + pDienGiai);
                if (parentControl.IsNotNull())
                    ctrlPrintDia.ShowDialog(parentControl);
                else
                    ctrlPrintDia.ShowDialog();
                ctrlPrintDia.Dispose();
                if (ctrlPrintDia.bDongY)
                {
                    return PrintWithDefault(pReports, pDienGiai, pTaiKhoan, pModule, objXtraReportDefault, ctrlPrintDia.iTrangIn, ctrlPrintDia.sPrinter, parentControl);
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Each default report is mapped to its button text. Dictionary.Add throws
        /// ArgumentException if both arguments are the same report object.
        /// </summary>
        public static bool PrintDiaWithDefault(string pReports, string pDienGiai, string pTaiKhoan, PELBETOR.Common.Module pModule, XtraReport objXtraReportDefault01, string pTextButtonDefault01, XtraReport objXtraReportDefault02, string pTextButtonDefault02, Form parentControl = null)
        {
            try
            {
                Dictionary<XtraReport, string> dicxtra = new Dictionary<XtraReport, string>();
                dicxtra.Add(objXtraReportDefault01, pTextButtonDefault01);
                dicxtra.Add(objXtraReportDefault02, pTextButtonDefault02);

                // A null result from LoadReport returns false. Otherwise htPara is applied, Ds is
                // bound and the report is rendered before PrintDiaCustom decides whether to print.
                XtraReport objRpt = XtraV2.LoadReport(pReports, pDienGiai, pTaiKhoan, pModule, dicxtra);
                if (objRpt.IsNotNull())
                {
                    SetParaRpt(ref objRpt);
                    objRpt.DataSource = Ds;
                    objRpt.CreateDocument();
                    return PELBETOR.CtrlDev.ClsXtraReport.PrintDiaCustom(objRpt, parentControl);
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Declares one report parameter per htPara key that the report does not already have, so
        /// the designer can see them. Each parameter takes the value's runtime type, or keeps its
        /// default type when the value is null, and its value is not assigned.
        /// </summary>
        private static void SetParaAndSourceToXtraReport(Hashtable phtPara, DataSet pdsSource, XtraReport objXtraReport)
        {
            if (phtPara != null && phtPara.Count > 0)
            {
                foreach (DictionaryEntry de in phtPara)
                {
                    Parameter par = new Parameter();
                    if (de.Value != null)
                        par.Type = de.Value.GetType();
                    par.Description = de.Key?.ToString() ?? "";
                    par.Name = de.Key?.ToString() ?? "";
                    //Add đủ tham số, ko xét giá trị tham số
                    bool isExist = false;
                    // Names are matched exactly against the existing parameters, so a design that
                    // already has "tungay" keeps its own definition.
                    for (int i = 0; i < objXtraReport.Parameters.Count; i++)
                    {
                        if (par.Name == objXtraReport.Parameters[i].Name)
                        {
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                    {
                        objXtraReport.Parameters.Add(par);
                    }
                }
                // The data source is bound only inside this branch, so a null or empty parameter
                // table leaves the report's DataSource untouched.
                objXtraReport.DataSource = ds;
            }
        }

        #endregion
        #region Theo dõi in.
        /// <summary>
        /// Each call adds an EndPrint handler that reports true when printing ends. Calling it
        /// twice on the same viewer therefore invokes the callback twice, and a null viewer or
        /// printing system adds nothing.
        /// </summary>
        public static void ConfigureDocumentViewerPrintTracking(
   DevExpress.XtraPrinting.Preview.DocumentViewer documentViewer,
   Action<bool> setPrintConfirmed
)
        {
            if (documentViewer?.PrintingSystem != null)
            {
                documentViewer.PrintingSystem.EndPrint += (s, e) =>
                    setPrintConfirmed(true);
            }
        }

        #endregion
    }
}
