/*
 * Holds app-wide static state for the current business and the signed-in client, and turns server
 * XML replies into that state. Each reply first passes through GetError and WasError, which look
 * for an error element under a root element and map known codes to user messages; only replies
 * without an error are parsed further. StoreAllCompanySettings reads the settings, special and
 * social sections into fresh records and sets CompanyName, SVWebFolder and IsCloud. It then calls
 * StoreLocations, which depends on that IsCloud value, and only after that publishes the records.
 * AttemptGetSiteDetails and AttemptLogin drive this path from network calls, and AttemptLogin also
 * fills loggedInClient and saves the credentials.
 */
using System; 
using System.Collections.Generic;
using System.Net; 
using System.Threading.Tasks;
using System.Linq; 
using Microsoft.Maui.Controls;
using System.Xml.Linq;

namespace QuadaLix
{
    public class Settings
    {
        /// <summary>
        /// These static fields are process-wide state shared by every caller. CompanyName,
        /// SVWebFolder and IsCloud are replaced whenever StoreAllCompanySettings reads a settings
        /// section, and CompanyName also feeds the offline message built in WasError.
        /// </summary>
        public static string SVSiteId = "";
        public static string SVWebFolder = "";
        public static string CompanyName = "";
        /// <summary>
        /// Stays false until a settings reply is stored. It chooses how StoreLocations parses
        /// location elements, so it must be set before that call.
        /// </summary>
        public static bool IsCloud = false;

        public static bool ReviewAddedThisSession = false;
        public static bool SpecialsAlreadyShown = false;
        public static bool CreditCardAddedThisSession = false;

        // settings global variable
        public static SettingRecord SVSettings = null;
        /// <summary>
        /// Replaced together with SVSettings at the end of StoreAllCompanySettings; salonLocations
        /// is set just before them, by StoreLocations.
        /// </summary>
        public static SpecialRecord salonSpecials = null;
        public static List<LocationRecord> salonLocations = null;
        /// <summary>
        /// AttemptLogin sets this as soon as a login reply has no error, even if the login is then
        /// rejected. GetCurrentLocationGid prefers this client's LocationGid over the location
        /// list.
        /// </summary>
        public static ClientRecord? loggedInClient = null;

        /// <summary>
        /// Wrapper over WasError. True means sResponse held a non-blank error, and errorMessage
        /// then holds the text to show or the raw code "mobiledisabled".
        /// </summary>
        public static bool IsResponseError(string sResponse, out string errorMessage)
        {
            errorMessage = "";
            return WasError(sResponse, out errorMessage);
        }

        /// <summary>
        /// Shows a one-button alert on the given page. The Task from DisplayAlert is not awaited,
        /// so this returns before the user dismisses the alert.
        /// </summary>
        public static void PopupErrorMessage(string sTitle, string sDescription, ContentPage page)
        {
            page.DisplayAlert(sTitle, sDescription, "OK");
        }

        /// <summary>
        /// Maps the server's error code to a user message and returns true whenever the code is
        /// non-blank. Codes are matched after ToLower, so "SiteError" gives the offline text: the
        /// trimmed CompanyName leads that sentence, or "The business you selected" when CompanyName
        /// is blank.
        /// </summary>
        public static bool WasError(string sResponse, out string sErrorMsg)
        {
            sErrorMsg = "";

            string sError = GetError(sResponse);

            if (sError.Trim() != "")
            {
                string companyName = "The business you selected";
                if(CompanyName.Trim() != "")
                {
                    companyName = CompanyName.Trim();
                }
                if (sError.ToLower() == "nosite" || sError.ToLower() == "invalidcommand")
                {
                    sErrorMsg = "There was a problem displaying data from this location";
                }
                else if (sError.ToLower() == "mobiledisabled")
                {
                    // The code itself is passed on instead of a message, so AttemptGetSiteDetails
                    // can recognise it and show the disabled screen.
                    sErrorMsg = "mobiledisabled";
                }
                else if (sError.ToLower() == "cardvalidationfailed")
                {
                    sErrorMsg = "Could not validate credit card. Please verify your info is valid.";
                }
                else if (sError.ToLower() == "dataerror")
                {
                    sErrorMsg = "There was a problem loading the data.";
                }
                else if (sError.ToLower() == "siteerror" || sError.ToLower() == "nolocaldb" || sError.ToLower() == "connectionerror")
                {
                    sErrorMsg = companyName + " is currently offline. Please contact them to let them know, or try again later.";
                }
                else if (sError.ToLower() == "passworderror")
                {
                    sErrorMsg = "Could not retrieve your password. Please contact us to enable your account.";
                }
                else if (sError.ToLower() == "missingemail")
                {
                    sErrorMsg = "Could not locate your email address in our system. Please try a different email, or register a new account.";
                }
                else if (sError.ToLower().Trim() == "operation aborted")
                {
                    sErrorMsg = "There was a problem booking this service. Please contact us to book this service instead.";
                }
                else if (sError.ToLower().Trim() == "norows")
                {
                    sErrorMsg = "Could not find any companies matching your search terms.";
                }
                else
                {
                    // Unknown errors are shown as sent, minus a case-sensitive "operation aborted
                    // " prefix: "operation aborted Slot taken" becomes "Slot taken". The
                    // parse-failure text from GetError also lands here and is shown unchanged.
                    sErrorMsg = sError.Replace("operation aborted ","");
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the text of the first error child of a document element named root, or "" when
        /// there is none.
        /// </summary>
        public static string GetError(string sResponse)
        {
            string sErrorStr = "<error>";
            // A cheap substring test lets replies without an error tag skip XML parsing. A reply
            // whose error sits under a document element other than root falls through to the final
            // "".
            int iError = sResponse.IndexOf(sErrorStr);

            if ( iError < 0 )
            {
                return "";
            }
            else
            {
                try
                {
                    // <br> tags are unclosed and would make the XML invalid, so they become
                    // newlines before parsing.
                    XDocument xRoot = XDocument.Parse(sResponse.Replace("<br>", "\n"));
                    foreach (var aDoc in xRoot.Elements("root").Elements())
                    {
                        if (aDoc.Name.LocalName == "error")
                        {
                            return aDoc.Value;
                        }
                    }
                }
                catch
                {
                    // Any parse failure becomes this fixed text, so a malformed reply still counts
                    // as an error in WasError.
                    return "Could not communicate with the server. Please try again.";
                }
                return "";
            }

        }

        /// <summary>
        /// Null-tolerant read of an element's text: a missing element gives "".
        /// </summary>
        public static string ValidateNodeString(XElement? val)
        {
            if ( val == null )
            {
                return "";
            }
            else
            {
                return val.Value;
            }
        }

        /// <summary>
        /// defaultVal only applies when the element is missing. "0" and "1" are checked first. Any
        /// other text goes to bool.TryParse, which accepts "true" or "false" in any letter case.
        /// TryParse writes false on failure, so "yes" yields false even when defaultVal is true.
        /// </summary>
        public static bool ValidateNodeBool(XElement? val, bool defaultVal)
        {
            if (val == null)
            {
                return defaultVal;
            }
            else
            {
                bool mybool = defaultVal;
                if (val.Value == "0")
                {
                    return false;
                }
                else if (val.Value == "1")
                {
                    return true;
                }
                bool.TryParse(val.Value, out mybool);
                return mybool;
            }
        }

        /// <summary>
        /// Parses a full reply into new SettingRecord and SpecialRecord objects and publishes them
        /// only at the end, so the previous objects are replaced rather than changed. If a section
        /// appears more than once, the later one's values win. If a section is missing, its record
        /// keeps the constructor defaults. Invalid XML throws before any shared state changes.
        /// </summary>
        public static void StoreAllCompanySettings(string xmlResponse)
        {
            SpecialRecord mySpecial = new SpecialRecord();
            SettingRecord mySettings = new SettingRecord();

            XDocument xRoot = XDocument.Parse(xmlResponse);
            foreach (var aDoc in xRoot.Elements("result").Elements("settings"))
            {
                mySettings.MobileAppEnabled = ValidateNodeBool(aDoc.Element("mobileappenabled"), true);
                mySettings.IsCustomSysaNix = ValidateNodeBool(aDoc.Element("iscustommydash"), false);
                mySettings.IsSysanixUltimate = ValidateNodeBool(aDoc.Element("ismydashultimate"), false);
                mySettings.EnableLastMinuteAppointments = ValidateNodeBool(aDoc.Element("enablelastminuteappts"), false);
                mySettings.HideLoyalty = ValidateNodeBool(aDoc.Element("mdhideloyalty"), false); 
                mySettings.HideServices = ValidateNodeBool(aDoc.Element("mdhideservices"), false); 
                mySettings.HideSpecials= ValidateNodeBool(aDoc.Element("mdhidespecials"), false); 
                mySettings.HideReferrals = ValidateNodeBool(aDoc.Element("mdhiderefer"), false); 
                mySettings.HideReviews = ValidateNodeBool(aDoc.Element("mdhidereviews"), false); 
                mySettings.HideCheckin = ValidateNodeBool(aDoc.Element("mdhidecheckin"), false); 
                mySettings.HideBios = ValidateNodeBool(aDoc.Element("mdhidebios"), false); 
                mySettings.HideEvents = ValidateNodeBool(aDoc.Element("mdhideevents"), false); 
                mySettings.HideGift = ValidateNodeBool(aDoc.Element("mdhidegift"), false); 
                mySettings.HideImages = ValidateNodeBool(aDoc.Element("mdhideimages"), false); 
                mySettings.HideProfile = ValidateNodeBool(aDoc.Element("mdhideprofile"), false); 
                mySettings.HideRetail = ValidateNodeBool(aDoc.Element("mdhideretail"), false); 
                mySettings.HideSpin = ValidateNodeBool(aDoc.Element("mdhidespin"), false);
                mySettings.HideAppointments = ValidateNodeBool(aDoc.Element("bookingdisabled"), false); 
                mySettings.HideServicePrices = ValidateNodeBool(aDoc.Element("hideserviceprices"), false); 
                mySettings.RegistrationRequirePhone = ValidateNodeBool(aDoc.Element("registrationrequirephone"), false);
                mySettings.ServiceLabel = ValidateNodeString(aDoc.Element("servicelabel")); 
                mySettings.EmployeeLabel = ValidateNodeString(aDoc.Element("employeelabel")); 
                mySettings.AlternateEmail = ValidateNodeString(aDoc.Element("alternateemail")); 
                mySettings.AlternateCompany = ValidateNodeString(aDoc.Element("alternatecompany")); 
                mySettings.OnlyBookOnTheHour = ValidateNodeBool(aDoc.Element("onlybookonthehour"), false);
                mySettings.OnlyBookOnHalfHour = ValidateNodeBool(aDoc.Element("onlybookonhalfhour"), false);
                mySettings.RemoveAndUp = ValidateNodeBool(aDoc.Element("removeandup"), false);
                mySettings.ForcedCulture = ValidateNodeString(aDoc.Element("forcedculture"));
                mySettings.MaxDaysToScan = ValidateNodeString(aDoc.Element("maxdaystoscan"));
                mySettings.UseLongAddress = ValidateNodeBool(aDoc.Element("uselongaddress"), false);
                mySettings.IsSpinToWinActive = ValidateNodeBool(aDoc.Element("ismdspintowinactive"), false); 
                mySettings.CustomImagePackId = 0;

                // The company name arrives URL-encoded: "Hair%20%26%20Nails" decodes to "Hair &
                // Nails", and a plus sign also decodes to a space.
                Settings.CompanyName = System.Net.WebUtility.UrlDecode(Settings.ValidateNodeString(aDoc.Element("company")));
                Settings.SVWebFolder = Settings.ValidateNodeString(aDoc.Element("webfolder"));
                // Defaults to true when the element is absent, unlike the field's initial false.
                // StoreLocations reads this value later in the same call.
                Settings.IsCloud = Settings.ValidateNodeBool(aDoc.Element("iscloud"), true);

                mySettings.Color1 = ValidateNodeString(aDoc.Element("color1")); 
                mySettings.Color2 = ValidateNodeString(aDoc.Element("color2")); 
                mySettings.ColorHeaderBG = ValidateNodeString(aDoc.Element("colorheaderbg")); 
                mySettings.ColorHeaderText = ValidateNodeString(aDoc.Element("colorheadertext")); 
                mySettings.ColorButtonText = ValidateNodeString(aDoc.Element("colorbuttontext")); 
                mySettings.ColorMenuBG = ValidateNodeString(aDoc.Element("colormenubg")); 
                mySettings.ColorMenuButtonBG = ValidateNodeString(aDoc.Element("colormenubuttonbg")); 
                mySettings.ColorMenuButtonText = ValidateNodeString(aDoc.Element("colormenubuttontext"));

                // The image pack id changes only for a non-negative integer. "3" sets 3, while
                // "-2", "abc" or a missing element leave the record's existing value.
                int imagePackId = -1; 
                if ( ValidateNodeString(aDoc.Element("imagepackid")) != "" )
                {
                    if (Int32.TryParse(ValidateNodeString(aDoc.Element("imagepackid")), out imagePackId))
                    {
                        if ( imagePackId >= 0 ) 
                        {
                            mySettings.ImagePackId = imagePackId;
                        }
                    }
                }

                double buttonOpacity = 0;
                if (ValidateNodeString(aDoc.Element("buttonopacity")) != "" )
                {
                    // The value is parsed with the current culture's number format, and only
                    // values above zero are kept. Under a culture with a dot decimal separator,
                    // "0.5" sets 0.5, while "0" leaves ButtonOpacity unchanged.
                    if (Double.TryParse(ValidateNodeString(aDoc.Element("buttonopacity")), out buttonOpacity))
                    {
                        if (buttonOpacity > 0)
                        {
                            mySettings.ButtonOpacity = buttonOpacity;
                        }
                    }
                }
                int buttonRadius = -1;
                if (ValidateNodeString(aDoc.Element("buttonradius")) != "")
                {
                    if (Int32.TryParse(ValidateNodeString(aDoc.Element("buttonradius")), out buttonRadius))
                    {
                        // Zero is accepted, so a radius of 0 can be configured; negatives and
                        // non-numeric text are ignored.
                        if (buttonRadius > -1)
                        {
                            mySettings.ButtonRadius = buttonRadius;
                        }
                    }
                }

                int leadHours = 0;
                // A missing or non-numeric value gives 0 lead hours, because TryParse writes 0 on
                // failure.
                int.TryParse(ValidateNodeString(aDoc.Element("leadhours")), out leadHours);
                mySettings.BookingLeadHours = leadHours;
                mySettings.BookingDisabled = ValidateNodeBool(aDoc.Element("bookingdisabled"), false);

                //Cancellations
                mySettings.AllowCancellations = ValidateNodeBool(aDoc.Element("allowcancel"), false);
                mySettings.DisableCheckin = ValidateNodeBool(aDoc.Element("disablecheckin"), false);
                //Credit Card
                mySettings.RequireCCOnFile = ValidateNodeBool(aDoc.Element("requirecconfile"), false);
                mySettings.RequireCCText = ValidateNodeString(aDoc.Element("ccrequiredtext"));
                
            }

            // The special and social sections are read the same way, and only the last occurrence
            // of each survives.
            foreach (var aDoc in xRoot.Elements("result").Elements("special"))
            {
                mySpecial.Enabled = ValidateNodeBool(aDoc.Element("enabled"), false);
                mySpecial.AlwaysPop = ValidateNodeBool(aDoc.Element("alwayspop"), false);
                mySpecial.Id = ValidateNodeString(aDoc.Element("id")); 
                mySpecial.Start = ValidateNodeString(aDoc.Element("start"));
                mySpecial.End = ValidateNodeString(aDoc.Element("end"));
                mySpecial.Text = ValidateNodeString(aDoc.Element("text"));
            }

            foreach (var aDoc in xRoot.Elements("result").Elements("social"))
            {
                mySettings.SocialFacebook = ValidateNodeString(aDoc.Element("facebooklink"));
                mySettings.SocialTwitter = ValidateNodeString(aDoc.Element("twitterlink"));
                mySettings.SocialPinterest = ValidateNodeString(aDoc.Element("pinterestlink"));
                mySettings.SocialInstagram = ValidateNodeString(aDoc.Element("instagramlink"));
                mySettings.SocialWebsite = ValidateNodeString(aDoc.Element("homelink"));
            }

            // Runs after the settings loop, so IsCloud already reflects this reply. The XML is
            // parsed again inside StoreLocations.
            StoreLocations(xmlResponse);

            Settings.SVSettings = mySettings;
            Settings.salonSpecials = mySpecial;
        }

        /// <summary>
        /// Fetches site data and returns true only when it was stored. A network exception is
        /// wrapped in a synthetic root/error document so it takes the same error path. If the
        /// exception message contains characters such as "&lt;" or "&amp;", that document fails to
        /// parse, and the user gets the generic communication message instead.
        /// </summary>
        public static async Task<bool> AttemptGetSiteDetails(ContentPage page)
        {
            string sResponse = "";
            try
            {
                sResponse = await WebRequests.GetSiteData();
            }
            catch (Exception ex)
            {
                sResponse = "<root><error>" + ex.Message + "</error></root>";
            }

            string sErrorString = "";
            if ( IsResponseError(sResponse, out sErrorString ) )
            {
                
                // A disabled app clears the saved login and opens the disabled screen before
                // returning false. Every other error returns false without showing anything.
                if (sErrorString == "mobiledisabled")
                {
                    Database db = new Database();
                    db.ClearLoginDetails();
                    await page.Navigation.PushAsync(new AppDisabled());
                }
                return false;
            }
            else
            {
                StoreAllCompanySettings(sResponse);
                return true;
            }
        }

        /// <summary>
        /// Rebuilds salonLocations from the result/locations/location elements and replaces the
        /// list even when it ends up empty. The cloud branch tolerates missing child elements and
        /// leaves UseWorkSchedule unset.
        /// </summary>
        static void StoreLocations(string sXml)
        {
            XDocument xRoot = XDocument.Parse(sXml);

            List<LocationRecord> salonLocs = new List<LocationRecord>();

            if ( IsCloud )
            {
                salonLocs = (from x in xRoot.Elements("result").Elements("locations").Elements("location") select new LocationRecord { Gid = Settings.GetNullString(x.Element("gid")), Company = Settings.GetNullString(x.Element("company")), Address = Settings.GetNullString(x.Element("address")), City = Settings.GetNullString(x.Element("city")), State = Settings.GetNullString(x.Element("state")), Zipcode = Settings.GetNullString(x.Element("zipcode")), Phone1 = Settings.GetNullString(x.Element("phone1")), Phone2 = Settings.GetNullString(x.Element("phone2")), Email = Settings.GetNullString(x.Element("email")), SrvSchedule = Settings.GetNullString(x.Element("srvschedule")) }).ToList();
            }
            else
            {
                // The non-cloud branch needs every child element, including empschedule; a missing
                // one throws NullReferenceException. UseWorkSchedule is the inverse of empschedule
                // as lowercase text: "true" gives "false", and "False" or unparsable text gives
                // "true".
                salonLocs = (from x in xRoot.Elements("result").Elements("locations").Elements("location") select new LocationRecord { Gid = x.Element("gid").Value, Company = x.Element("company").Value, Address = x.Element("address").Value, City = x.Element("city").Value, State = x.Element("state").Value, Zipcode = x.Element("zipcode").Value, Phone1 = x.Element("phone1").Value, Phone2 = x.Element("phone2").Value, Email = x.Element("email").Value, SrvSchedule = x.Element("srvschedule").Value, UseWorkSchedule=(!GetBoolSafe(x.Element("empschedule").Value)).ToString().ToLower() }).ToList();
            }

            Settings.salonLocations = salonLocs;
        }

        /// <summary>
        /// Gives the same result as ValidateNodeString: a missing element gives "".
        /// </summary>
        public static string GetNullString(XElement? val)
        {
            if (val != null)
            {
                try
                {
                    return val.Value;
                }
                catch { }
            }

            return "";
        }

        /// <summary>
        /// Null or unparsable input yields false.
        /// </summary>
        public static bool GetBoolSafe(String val)
        {
            bool result = false;
            bool.TryParse(val, out result);
            return result;
        }

        /// <summary>
        /// Prefers the client's own location, then the first loaded location, and otherwise returns
        /// "". A client whose LocationGid is "" falls through to the list.
        /// </summary>
        public static string GetCurrentLocationGid()
        {
            if (Settings.loggedInClient != null && Settings.loggedInClient.LocationGid != "" )
            {
                return Settings.loggedInClient.LocationGid;
            }
            else if (Settings.salonLocations != null && Settings.salonLocations.Count > 0)
            {
                return Settings.salonLocations[0].Gid;
            }

            return "";
        }

        /// <summary>
        /// Returns "" on success, or otherwise the message to show. The username is trimmed and
        /// lowercased and the password is trimmed, both in the request and in what is saved.
        /// </summary>
        public static async Task<string> AttemptLogin(ContentPage page, string username, string password)
        {
            string errorMessage = "";
            string sOptionalData = "";

            string sResponse = await WebRequests.ValidateLogin(new string[] { username.Trim().ToLower(), password.Trim(), "False", sOptionalData });

            if (!IsResponseError(sResponse, out errorMessage))
            {
                // The client record is replaced before the Gid and EnableOnline checks, so a
                // rejected login still leaves this new record in loggedInClient.
                Settings.loggedInClient = new ClientRecord();
                XDocument xRoot = XDocument.Parse(sResponse);
                // When there are several record elements, each one overwrites the last; when there
                // are none, the fields keep ClientRecord's defaults.
                foreach (var aDoc in xRoot.Elements("result").Elements("record"))
                {
                    Settings.loggedInClient.LocationGid = Settings.ValidateNodeString(aDoc.Element("locationgid"));
                    Settings.loggedInClient.Gid = Settings.ValidateNodeString(aDoc.Element("gid"));
                    Settings.loggedInClient.EnableOnline = Settings.ValidateNodeString(aDoc.Element("eo"));
                    Settings.loggedInClient.FirstName = Settings.ValidateNodeString(aDoc.Element("first"));
                    Settings.loggedInClient.LastName = Settings.ValidateNodeString(aDoc.Element("last"));
                    Settings.loggedInClient.Locs = Settings.ValidateNodeString(aDoc.Element("locs"));
                    Settings.loggedInClient.Addr1 = Settings.ValidateNodeString(aDoc.Element("addr1"));
                    Settings.loggedInClient.Addr2 = Settings.ValidateNodeString(aDoc.Element("addr2"));
                    Settings.loggedInClient.City = Settings.ValidateNodeString(aDoc.Element("city"));
                    Settings.loggedInClient.State = Settings.ValidateNodeString(aDoc.Element("state"));
                    Settings.loggedInClient.Postal = Settings.ValidateNodeString(aDoc.Element("zipcode"));
                    Settings.loggedInClient.Home = Settings.ValidateNodeString(aDoc.Element("phone1"));
                    Settings.loggedInClient.Mobile = Settings.ValidateNodeString(aDoc.Element("phone2"));
                    Settings.loggedInClient.Email = Settings.ValidateNodeString(aDoc.Element("email"));
                    Settings.loggedInClient.CCRequired = Settings.ValidateNodeBool(aDoc.Element("ccrequired"), false);
                    Settings.loggedInClient.CCRecordGid = Settings.ValidateNodeString(aDoc.Element("ccrecordgid"));
                }

                // An empty gid and an eo value of "false" in any letter case both give the same
                // message, so the caller cannot tell them apart.
                if ( Settings.loggedInClient.Gid == "")
                {
                    errorMessage = "Invalid username or password";
                }
                else if (Settings.loggedInClient.EnableOnline.ToLower() == "false")
                {
                    errorMessage = "Invalid username or password";
                }
                else
                {
                    // The login reply also carries the company settings, so they are stored from
                    // it before the credentials are saved through Database.
                    StoreAllCompanySettings(sResponse);

                    Database database = new Database();
                    SVLogin login = await database.GetLoginInfo();
                    login.Username = username.Trim().ToLower();
                    login.Password = password.Trim();
                    await database.UpdateLoginInfo(login);

                    return errorMessage;
                }
            }
            return errorMessage;
        }
    }
}
