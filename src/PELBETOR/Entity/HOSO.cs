using System.IO;
using DevExpress.XtraReports.UI;
using LibraryApp;
using PELBETOR.XForms.Common;
using XtraRPT;

namespace PELBETOR.Entity
{
    /// <summary>Hồ sơ bệnh án của một lần vào viện.</summary>
    public class HOSO
    {
        public string MaBenhNhan { get; set; }
        public string MaVaoVien { get; set; }
        public string MaKhoa { get; set; }

        /// <summary>
        /// Sends the report as PDF to the EMR server for signing and shows the file it returns; false,
        /// so that the caller prints, when no EMR server is set (emr.url).
        /// </summary>
        public bool KySoEMR(XtraReport objRpt, string pModule, string pTaiKhoan)
        {
            string url = ClsThamSo.GetThamSo("emr.url");
            if (url == "")
                return false;
            byte[] data;
            using (var pdfStream = new MemoryStream())
            {
                objRpt.ExportToPdf(pdfStream);
                data = pdfStream.ToArray();
            }
            var service = new EmrFileProcessingService(url);
            string fileBase64 = service.ProcessEmrFile(new EmrFileProcessingService.FileProcessingRequest
            {
                Username = ClsThamSo.GetThamSo("emr.username"),
                Password = ClsThamSo.GetThamSo("emr.password"),
                HospitalCode = ClsThamSo.GetThamSo("emr.hospitalcode"),
                PatientCode = MaBenhNhan,
                AdmissionCode = MaVaoVien,
                DepartmentCode = MaKhoa,
                SignatoryCode = Xtra.GetManvByTaikhoanlv(pTaiKhoan),
                UserCode = pTaiKhoan,
                FileDocTypeCode = pModule,
                FileName = pModule + "_" + MaVaoVien + ".pdf",
                FileBytes = data
            });
            var frmPdf = new XFrmPdfViewer(service.ConvertBase64ToBytes(fileBase64));
            frmPdf.SetInvokeAction(() => frmPdf.ShowDialog());
            return true;
        }
    }
}
