using SQLite;

namespace QuadaLix
{
    /// <summary>
    /// This holds the "login", in other words some of the info that was needed during calls to GetBarChartInfo in the site's web server.  This is not
    /// really a login and doesn't really authenticate the person to the website, as one needs to have the login card (e.g. Barcode) to take advantage.
    /// Also, this isn't even really one-to-one.  firstValue, for example, is based on the user's login card, and if there are multiple login cards then
    /// this wouldn't even hold correct data -- that is why this mechanism is on the way out in favor a better scheme.
    /// One day if Id but not SiteId (which is essentially the username) were unique then I would think we could show multiple sites simultaneously.  
    /// (Though maybe they still need to share the same IsCloud and IsCustomSysanix, which seems to be the intention of the current data structures.)
    /// </summary>
    public class SVLogin
    {
        /// <summary>  "Login" table stuff.  Use Id=1 for "Login" table _id for now until we get to supporting multiple buildings.  </summary>
        [PrimaryKey, Column("_id")] public int Id { get; set; }
        public string SiteId { get; set; }  // the particular site of the particular customer's account, which is just the username
        public string Username { get; set; }  // same as SiteId
        public string Password { get; set; } // just the 3 or 6 digits
        public string WebFolder { get; set; }
        public string Company { get; set; }
        public string LastUpdateCheck { get; set; }  // in "file:" format
        public string LastSpecialId { get; set; }
        public bool IsCloud { get; set; }  // this determines whether to use "Cloud" or "Kiosk_Mobile" type services
        public bool IsCustomSysanix { get; set; }
        /// <summary>
        /// Defaults describe a blank, single-building login until real values are assigned.
        /// </summary>
        public SVLogin()
        {
            // Every new instance keys to row 1, matching the Id=1 rule above, so all address one
            // Login row.
            Id = 1;
            // Text fields start empty rather than null, so a fresh row stores empty strings.
            SiteId = "";
            Username = "";
            Password = "";
            WebFolder = "";
            Company = "";
            LastUpdateCheck = "";
            LastSpecialId = "";
            // With IsCloud false by default, a fresh login selects the Kiosk_Mobile type services.
            IsCloud = false;
            IsCustomSysanix = false;
        }
    }  // class SVLogin
}
