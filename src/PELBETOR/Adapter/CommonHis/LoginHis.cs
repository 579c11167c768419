namespace PELBETOR.Adapter.CommonHis
{
    public static class LoginHis
    {
        /// <summary>Tài khoản đang đăng nhập, set by the calling program.</summary>
        public static string taikhoanlv;
    }
}
