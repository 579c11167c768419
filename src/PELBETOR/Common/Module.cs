namespace PELBETOR.Common
{
    /// <summary>
    /// Phân hệ (module) của chương trình mà trang in thuộc về.
    /// </summary>
    public class Module
    {
    }
}
