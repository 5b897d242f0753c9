/*
 * Reports the current server user ID, fetched anew on each property read.
 */
namespace Bentley.Services.Core.PW
{
    public class PWDataParm
    {
        public int CurrentUserID
        {
            get
            {
                return (PWWrapper.aaApi_GetCurrentUserId());

            }
        }
    }
}
