/*
 * Holds one ProjectWise Documents collection in a public static field that the whole add-in
 * shares.
 */
using Bentley.MstnPlatformNET;
using Bentley.Services.Core.PW;

namespace PW_ZALLERA
{
    public static class PWQuery
    {
        public static Documents documents;
    }
}
