// Stand-in for the separate Identification sign-in service, which is not part of this project:
// the signed-in user is read from the ESUser cookie (sub-keys UserID, UserCode, UserName).
using System.Web;

namespace VALRELIO.Services.Identification
{
    public class SessionContext
    {
        public string UserID { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }

        // null while nobody is signed in
        public static SessionContext Current
        {
            get
            {
                HttpCookie cookie = HttpContext.Current == null ? null : HttpContext.Current.Request.Cookies["ESUser"];
                if (cookie == null)
                {
                    return null;
                }
                return new SessionContext { UserID = cookie["UserID"], UserCode = cookie["UserCode"], UserName = cookie["UserName"] };
            }
        }
    }
}
