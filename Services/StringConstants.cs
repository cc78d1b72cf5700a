/*
 * Holds shared string keys: five attribute names, keys for rejection markers and notes on
 * documents and pages, and the ASP.NET session cookie name.
 */
using System;

namespace Galtarix.GALNEREL.Services
{
    public static class StringConstants
    {
        public const String USER_NAME_ATTRIBUTE = "userName";
        public const String USER_LOGINTOKEN_ATTRIBUTE = "userLoginToken";
        public const String CURRENT_BATCHCLASS_ATTRIBUTE = "currentBatchClass";
        public const String PROJECT_MRU_LIST_ATTRIBUTE = "projectMruList";
        public const String BATCH_FILTER_ATTRIBUTE = "batchFilter";

        /// <summary>
        /// All four keys below begin with this prefix.
        /// </summary>
        public const String XVALUE_AC_REJECTED_PREFIX = "AC_REJECTED_";
        public const String XVALUEKEY_AC_REJECTED_DOCUMENT = "AC_REJECTED_DOCUMENT";
        public const String XVALUEKEY_AC_REJECTED_DOCUMENT_NOTE = "AC_REJECTED_DOCUMENT_NOTE";
        public const String XVALUEKEY_AC_REJECTED_PAGE = "AC_REJECTED_PAGE";
        public const String XVALUEKEY_AC_REJECTED_PAGE_NOTE = "AC_REJECTED_PAGE_NOTE";


        /// <summary>
        /// The default name of the ASP.NET session cookie.
        /// </summary>
        public const String ASPNET_SESSION_ID = "ASP.NET_SessionId";
    }
}
