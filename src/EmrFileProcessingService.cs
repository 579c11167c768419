/*
 * Runs a sign-and-fetch round trip against a signing web API, using one RestClient bound to the
 * base URL. ProcessEmrFile logs in for a bearer token and uploads the document through
 * SendFileSign. It then downloads the signed file as base64, either by the server path the upload
 * returned or, when the record was already submitted, by document type code and file name.
 * SendFileSign may call SendCancelFileSignCode, which logs in again on its own, and then retries
 * the upload once. ConvertBase64ToBytes and SaveFileFromBase64 turn that base64 result into bytes
 * or a file on disk.
 */
using System;
using OTH.Common;
using System.IO;
using System.Windows.Forms;
using RestSharp;
using System.Net;
using Newtonsoft.Json;
using System.Security.Cryptography;

public class EmrFileProcessingService
{
    private readonly string _baseUrl;
    private readonly RestClient _client;

    /// <summary>
    /// The RestClient is built once from baseUrl. Every relative request path below resolves
    /// against it, and all calls on this instance share it.
    /// </summary>
    public EmrFileProcessingService(string baseUrl = "https://emr.hospital.example/server/his-server")
    {
        _baseUrl = baseUrl;
        _client = new RestClient(_baseUrl);
    }

    /// <summary>
    /// Xử lý file EMR từ đầu đến cuối
    /// </summary>
    /// <param name="request">Thông tin request để xử lý file</param>
    /// <returns>Nội dung file dưới dạng base64</returns>
    public string ProcessEmrFile(FileProcessingRequest request)
    {
        // Every failure inside, including those thrown here, is rewrapped with a common prefix and
        // kept as InnerException. Callers therefore catch one exception whose message chain still
        // carries the step-specific text.
        try
        {
            // Bước 1: Đăng nhập để lấy token
            string token = Login(request.Username, request.Password);
            // Login throws on transport failure but returns null when the body parses without a
            // Data value; this check turns that case into an error.
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("Đăng nhập thất bại hoặc không lấy được token");
            }

            // Bước 2: Upload file ký số
            var fileSignResponse = SendFileSign(token, request, false);
            if (fileSignResponse == null || string.IsNullOrEmpty(fileSignResponse.FilePath))
            {
                throw new Exception("Upload file thất bại fileSignResponse: " + fileSignResponse.ToJsonNewtonSerialize());
            }

            // Bước 3: Lấy nội dung file dưới dạng base64
            string fileBase64 = "";
            // This value is not a real server path but the marker SendFileSign returns for an
            // already-submitted record, so the file is looked up by doc type code and file name
            // instead.
            if (fileSignResponse.FilePath == "Hồ sơ đã được trình ký")
                fileBase64 = GetFileBase64(token, request);
            else
                fileBase64 = GetFileBase64(token, fileSignResponse.FilePath);

            // Either download overload returns null when the response has no Data, and that case
            // ends here as an error.
            if (string.IsNullOrEmpty(fileBase64))
            {
                throw new Exception("Không thể lấy nội dung file fileContent: " + fileBase64.ToJsonNewtonSerialize());
            }

            return fileBase64;
        }
        catch (Exception ex)
        {
            throw new Exception($"Lỗi xử lý file EMR: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Đăng nhập để lấy token
    /// </summary>
    private string Login(string username, string password)
    {
        // These ServicePointManager settings are process-wide, so they also apply to every other
        // HTTP call in the application. They are set again on each login, before its request goes
        // out.
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.SecurityProtocol =
            SecurityProtocolType.Tls |
            SecurityProtocolType.Tls11 |
            SecurityProtocolType.Tls12;

        // The callback accepts a server certificate only when there are no policy errors. Because
        // it is a process-wide setting, it replaces any callback set elsewhere in the process.
        ServicePointManager.ServerCertificateValidationCallback =
            new System.Net.Security.RemoteCertificateValidationCallback(
                (sender, certificate, chain, sslPolicyErrors) =>
                {
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                });

        var request = new RestRequest("/api/auth/login", Method.POST);
        request.AddHeader("Content-Type", "application/json");

        var loginData = new { username = username, password = password };
        request.AddJsonBody(loginData);

        // Only a completed transport with a non-empty body is parsed. An HTTP error status that
        // still has a body also reaches deserialization, where a body without Data yields null.
        var response = _client.Execute(request);

        if (response.ResponseStatus == ResponseStatus.Completed && !string.IsNullOrEmpty(response.Content))
        {
            var loginResponse = JsonConvert.DeserializeObject<ApiResponse<string>>(response.Content);
            return loginResponse?.Data;
        }
        else
        {
            throw new Exception($"Đăng nhập thất bại: {response.ErrorMessage ?? "Unknown error"}");
        }
    }

    /// <summary>
    /// Gửi file lên để ký số
    /// </summary>
    private FileSignResponse SendFileSign(string token, FileProcessingRequest fileRequest, bool reTry)
    {
        // The scalar fields go as form parameters and the document bytes as the File part, so the
        // request is sent as multipart form data.
        var request = new RestRequest("/api/Sign/SendFilesSign", Method.POST);
        request.AddHeader("Authorization", $"Bearer {token}");

        request.AddParameter("HospitalCode", fileRequest.HospitalCode);
        request.AddParameter("PatientCode", fileRequest.PatientCode);
        request.AddParameter("AdmissionCode", fileRequest.AdmissionCode);
        request.AddParameter("DepartmentCode", fileRequest.DepartmentCode);
        request.AddParameter("SignatoryCode", fileRequest.SignatoryCode);
        request.AddParameter("UserCode", fileRequest.UserCode);
        request.AddParameter("FileDocTypeCode", fileRequest.FileDocTypeCode);
        request.AddParameter("JsonFileXML", fileRequest.JsonFileXML);
        request.AddParameter("JsonCustom", fileRequest.JsonCustom);
        request.AddParameter("FileName", fileRequest.FileName);

        // This check runs after the parameters are added but before any network call, so an empty
        // file fails without contacting the server.
        if (fileRequest.FileBytes != null && fileRequest.FileBytes.Length > 0)
        {
            request.AddFile("File", fileRequest.FileBytes, fileRequest.FileName, null);
        }
        else
        {
            throw new ArgumentException("FileBytes không được để trống");
        }

        var response = _client.Execute(request);
        var content = "";
        if (response.ResponseStatus == ResponseStatus.Completed && !string.IsNullOrEmpty(response.Content))
        {
            content = response.Content;
            var fileResponse = JsonConvert.DeserializeObject<ApiResponse<FileSignResponse>>(response.Content);
            // ErrorCode is read as a string from the raw JSON, not from the typed object, and any
            // value other than the string "0" is treated as a failure.
            var Result = content.JSON_GetStringValueOrEmpty("ErrorCode");

            if (Result != "0")
            {
                // When the server reports the record was already submitted, a marker response is
                // returned instead of throwing, so ProcessEmrFile can still fetch the existing
                // file; the "submitted earlier, cancel first" message is left to the check below.
                if (fileResponse.Message.forceContains("Hồ sơ đã được trình ký") && !fileResponse.Message.forceContains("Hồ sơ đã được trình ký trước đó"))
                {
                    return new FileSignResponse { FilePath = "Hồ sơ đã được trình ký" };
                }

                // On the first call with reTry false, the submitted-earlier message leads to a
                // cancel, then a recursive call with reTry true. If the second upload gets the
                // same message, it falls through to the throw below, so at most one cancel and
                // retry happens.
                if (!reTry && fileResponse.Message.Contains("Hồ sơ đã được trình ký trước đó, vui lòng huỷ ký trước khi trình ký lại."))
                {
                    // The cancel call logs in again with the request credentials instead of
                    // reusing the token already held.
                    content = SendCancelFileSignCode(fileRequest);
                    Result = content.JSON_GetStringValueOrEmpty("ErrorCode");
                    if (Result != "0")
                    {
                        throw new Exception($"Cố gắng Hủy ký số thất bại. Lý do: {content}");
                    }
                    return SendFileSign(token, fileRequest, true);
                }

                throw new Exception($"Ký số thất bại. Lý do: {content}");
            }

            // Data can be null for a success code with no payload, and ProcessEmrFile rejects
            // that.
            return fileResponse?.Data;
        }
        else
        {
            throw new Exception($"Upload file thất bại: {response.ErrorMessage ?? "Unknown error"}, {content}");
        }
    }

    /// <summary>
    /// Lấy nội dung file dưới dạng base64
    /// </summary>
    private string GetFileBase64(string token, string filePath)
    {
        // The path is escaped so separators, spaces and ampersands stay inside one query value.
        var encodedFilePath = Uri.EscapeDataString(filePath);
        var request = new RestRequest($"/api/Sign/ViewFileBase64?filePath={encodedFilePath}", Method.GET);
        request.AddHeader("Authorization", $"Bearer {token}");

        var response = _client.Execute(request);

        if (response.ResponseStatus == ResponseStatus.Completed && !string.IsNullOrEmpty(response.Content))
        {
            var base64Response = JsonConvert.DeserializeObject<ApiResponse<string>>(response.Content);
            return base64Response?.Data;
        }
        else
        {
            throw new Exception($"Lấy file base64 thất bại: {response.ErrorMessage ?? "Unknown error"}");
        }
    }

    /// <summary>
    /// This overload serves the already-submitted case, where no server path is known. A null doc
    /// type code or file name is sent as an empty query value.
    /// </summary>
    private string GetFileBase64(string token, FileProcessingRequest fileProcessingRequest)
    {
        var encodedDocTypeCode = Uri.EscapeDataString(fileProcessingRequest.FileDocTypeCode ?? "");
        var encodedFileName = Uri.EscapeDataString(fileProcessingRequest.FileName ?? "");
        var request = new RestRequest($"/api/Sign/ViewFileBase64ByCode?FileDocTypeCode={encodedDocTypeCode}&FileName={encodedFileName}", Method.GET);
        request.AddHeader("Authorization", $"Bearer {token}");

        var response = _client.Execute(request);

        if (response.ResponseStatus == ResponseStatus.Completed && !string.IsNullOrEmpty(response.Content))
        {
            var base64Response = JsonConvert.DeserializeObject<ApiResponse<string>>(response.Content);
            return base64Response?.Data;
        }
        else
        {
            throw new Exception($"Lấy file base64 thất bại: {response.ErrorMessage ?? "Unknown error"}");
        }
    }

    /// <summary>
    /// Chuyển đổi base64 thành byte array
    /// </summary>
    public byte[] ConvertBase64ToBytes(string base64Content)
    {
        // Null or empty input returns null rather than an empty array, which tells
        // SaveFileFromBase64 to skip writing.
        if (string.IsNullOrEmpty(base64Content))
            return null;

        try
        {
            return Convert.FromBase64String(base64Content);
        }
        catch (FormatException)
        {
            // The FormatException is replaced without being kept as InnerException, so its detail
            // is lost to callers.
            throw new ArgumentException("Nội dung base64 không hợp lệ");
        }
    }

    /// <summary>
    /// Lưu file từ base64 vào đường dẫn chỉ định
    /// </summary>
    public void SaveFileFromBase64(string base64Content, string outputPath)
    {
        var fileBytes = ConvertBase64ToBytes(base64Content);
        if (fileBytes != null)
        {
            // WriteAllBytes creates the file or overwrites an existing one at outputPath.
            File.WriteAllBytes(outputPath, fileBytes);
        }
    }

    /// <summary>
    /// Xoá ký số
    /// </summary>
    public string SendCancelFileSignCode(FileProcessingRequest fileRequest)
    {
        var token = Login(fileRequest.Username, fileRequest.Password);
        if (string.IsNullOrEmpty(token))
        {
            throw new Exception("Đăng nhập thất bại hoặc không lấy được token");
        }

        var request = new RestRequest($"/api/Sign/SendCancelFileSignCode", Method.POST);
        request.AddHeader("Authorization", $"Bearer {token}");

        // The signed record is identified by signatory, doc type code and file name, the same
        // values the upload sent, so the cancel targets that submission.
        var data = new
        {
            SignatoryCode = fileRequest.SignatoryCode,
            FileDocTypeCode = fileRequest.FileDocTypeCode,
            FileName = fileRequest.FileName,
            Note = "Hủy ký số"
        };
        request.AddJsonBody(data);

        var response = _client.Execute(request);

        var content = "";
        if (response.ResponseStatus == ResponseStatus.Completed && !string.IsNullOrEmpty(response.Content))
        {
            content = response.Content;
            // The raw body is returned unparsed. SendFileSign reads its ErrorCode to decide
            // success, since an HTTP error that still has a body also lands here.
            return response.Content;
        }
        else
        {
            throw new Exception($"Hủy ký số thất bại: {response.ErrorMessage ?? "Unknown error"}, {content}");
        }
    }

    public void Dispose()
    {
        // RestClient doesn't need to be disposed like HttpClient
    }

    // Class Entity cho API Response
    public class ApiResponse<T>
    {
        /// <summary>
        /// Data holds the payload for each JSON body deserialized here. Only Data and Message are
        /// read from this type; the error code is read from the raw JSON.
        /// </summary>
        public T Data { get; set; }
        public string Message { get; set; }
        public int Result { get; set; }
        public int ErrorCode { get; set; }
        public string MessageCode { get; set; }
    }

    // Class Entity cho File Sign Response
    public class FileSignResponse
    {
        public int SWTID { get; set; }
        public string FileDocID { get; set; }
        public int FileDocNo { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// This holds either the server path used for the download or the marker set by
        /// SendFileSign for an already-submitted record.
        /// </summary>
        public string FilePath { get; set; }
        public DateTime SignDate { get; set; }
        public int CurrentStep { get; set; }
        public int SignStatus { get; set; }
    }

    // Class Request cho file processing
    public class FileProcessingRequest
    {
        /// <summary>
        /// Username and Password are sent on every login, including the separate login made during
        /// a cancel.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
        public string HospitalCode { get; set; }
        public string PatientCode { get; set; }
        public string AdmissionCode { get; set; }
        public string DepartmentCode { get; set; }
        public string SignatoryCode { get; set; }
        public string UserCode { get; set; }
        public string FileDocTypeCode { get; set; }
        public string JsonFileXML { get; set; }
        public string JsonCustom { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// FileBytes must be non-empty, or SendFileSign throws ArgumentException before any upload.
        /// </summary>
        public byte[] FileBytes { get; set; }
    }
}
