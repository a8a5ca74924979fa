namespace SupportLib
{
    /// <summary>
    /// Texts that WebServiceFunctions returns or logs. A text returned as an error has the form
    /// "error:&lt;text&gt;", which UserAreaFunctions splits and ToErrCode maps.
    /// </summary>
    internal static class StringResources
    {
        public const string LocalizationParseError = "Не удалось определить локализацию";
        public const string UnknownServerError = "error:unknown server error";
        public const string AuthenticationError = "Ошибка аутентификации на сервере";
        public const string AuthenticationServerError = "error:authentication error";
        public const string UnknownError = "error:unknown error";
        public const string InvalidLogin = "error:" + Globals_Static.PC.InvalidLoginOrPassword;
        public const string GetSaleForUserErrorServer = "error:sale list error";
        public const string ServerKeyError = "Ответ сервера не подписан ключом сервера";
        /// <summary>
        /// The success reply, so a sale that needs no activation counts as activated.
        /// </summary>
        public const string NotNeedActivateHardwareId = "user";
    }
}
