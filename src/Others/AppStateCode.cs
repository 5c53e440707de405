namespace ElroNex.Others
{
    /// <summary>
    /// Result codes compared against ErrorObj.Code.
    /// </summary>
    public static class AppStateCode
    {
        public const ErrorObj.ErrorCode OK = ErrorObj.ErrorCode.Success;
    }
}
