/*
 * Sends every request to one back-end endpoint and turns the replies into app records. A public
 * method builds a string array of parameters, and DoWebRequest wraps it with PackageXML into an
 * XML envelope carrying site, folder, client and command, POSTs it, and returns the reply text.
 * The caller then parses that text with LINQ to XML into record lists or a TaskReturn. State is
 * shared through Settings: the logged-in client, the site id and web folder, and the SVSettings
 * booking rules. Many methods read Settings.loggedInClient, so a client must be logged in first.
 * Failures reach callers as an error envelope rather than an exception, and callers test for them
 * with Settings.IsResponseError or by searching the text for a success marker.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaLix
{
    /// <summary>
    /// Only static members and no fields, so all state lives in Settings and in the server's
    /// replies.
    /// </summary>
    public class WebRequests
    {
        /// <summary>
        /// Always returns true. PackageXML calls it for every command except the four listed there,
        /// and does nothing with the result.
        /// </summary>
        private static bool ValidateSiteIsActive()
        {
            return true;
        }

        /// <summary>
        /// Builds the request body, e.g. command "cancelappointment" with parameters ["42"] gives a
        /// root element holding siteid, webfolder, clientgid, iscloud, command, then param1 holding
        /// 42. A null or empty parameter array adds no param elements; GetSpecials relies on this
        /// by passing null.
        /// </summary>
        public static string PackageXML(string sCommand, string[] sParams)
        {
            // findsalon, forgotpassword, validatelogin and validatesite skip the site check; every
            // other command goes through it.
            if ((sCommand != "findsalon") && (sCommand != "forgotpassword") && (sCommand != "validatelogin") && (sCommand != "validatesite"))
            {
                ValidateSiteIsActive();
            }

            // Stays empty when nobody is logged in, so pre-login commands send an empty clientgid
            // value.
            var cGid = "";
            if (Settings.loggedInClient != null)
            {
                cGid = Settings.loggedInClient.Gid;
            }

            // Site id, web folder and command go in as plain text. Only the client gid and the
            // parameters are URL-encoded. IsCloud is lowercased to "true" or "false".
            var sXml = @"<root><siteid>" + Settings.SVSiteId + " </siteid>" +
                   "<webfolder>" + Settings.SVWebFolder + " </webfolder>" +
                   "<clientgid>" + System.Net.WebUtility.UrlEncode(cGid) + " </clientgid>" +
                   "<iscloud>" + Settings.IsCloud.ToString().ToLower() + " </iscloud>" +
                   "<command>" + sCommand + "</command>";

            if (sParams != null)
            {
                for (var i = 0; i < sParams.Length; i++)
                {
                    // Parameters are numbered from 1 in array order and URL-encoded, not
                    // XML-escaped, e.g. "Jane Doe" at index 0 becomes param1 holding "Jane+Doe".
                    // The server must decode each value.
                    sXml += "<param" + (i + 1) + ">" + System.Net.WebUtility.UrlEncode(sParams[i]) + "</param" + (i + 1) + ">";
                }
            }

            sXml += "</root>";
            return sXml;
        }

        /// <summary>
        /// Unlike most readers here, it expects a "root" element with "salon" children rather than
        /// result/record. It returns a TaskReturn with the list on success, or a null payload with
        /// the error text.
        /// </summary>
        public static async Task<TaskReturn> GetSalonList(string searchTerm)
        {
            var error = "";
            var sParams = new string[] {
                searchTerm
            };
            string responseString = await DoWebRequest("findsalon", sParams);

            if (!Settings.IsResponseError(responseString, out error))
            {
                // Company and address fields are URL-decoded, while clientid, webfolder and
                // mobiledisabled are kept as sent. A missing child element makes .Value throw, and
                // Convert.ToBoolean throws unless iscloud reads "true" or "false" in any case.
                var results = XDocument.Parse(responseString).Elements("root").Elements("salon")
                .Select(xml =>
                    new SalonRecord
                    {
                        ClientId = xml.Element("clientid").Value,
                        Company = System.Net.WebUtility.UrlDecode(xml.Element("company").Value),
                        WebFolder = xml.Element("webfolder").Value,
                        MobileDisabled = xml.Element("mobiledisabled").Value,
                        Address = System.Net.WebUtility.UrlDecode(xml.Element("address").Value),
                        City = System.Net.WebUtility.UrlDecode(xml.Element("city").Value),
                        State = System.Net.WebUtility.UrlDecode(xml.Element("state").Value),
                        Zipcode = System.Net.WebUtility.UrlDecode(xml.Element("zipcode").Value),
                        SetImage = System.Net.WebUtility.UrlDecode(xml.Element("image").Value),
                        IsCloud = Convert.ToBoolean(xml.Element("iscloud").Value)
                    }).ToList();
                return new TaskReturn(results, error);
            }

            return new TaskReturn(null, error);
        }

        public static async Task<string> GetSiteData()
        {
            // Sends one empty parameter, so the envelope holds an empty param1. The raw reply goes
            // back for the caller to read.
            return await DoWebRequest("validatesite", new string[] {
                ""
            });
        }

        /// <summary>
        /// There is no error check here. An error envelope parses but has no result/record
        /// elements, so it yields an empty list and then the placeholder below. For example, a
        /// dropped connection returns one employee named NONE QUALIFIED with an empty Gid.
        /// </summary>
        public static async Task<List<EmployeeRecord>> GetAppointmentEmployees(string srvSchedule, string locationGid, string serviceGid)
        {
            string[] sParams = { srvSchedule, locationGid, serviceGid };
            string responseString = await DoWebRequest("appointmentemployees", sParams);
            var results = XDocument.Parse(responseString).Elements("result").Elements("record")
                .Select(xml =>
                    new EmployeeRecord
                    {
                        FullName = xml.Element("fullname").Value,
                        Gid = xml.Element("gid").Value
                    }).ToList();

            //An empty list means there are no employees. Add one dummy item that says "NONE QUALIFIED"
            if (results.Count == 0)
            {
                var emp = new EmployeeRecord();
                emp.Gid = "";
                emp.FullName = "NONE QUALIFIED";
                results.Add(emp);
            }

            return results;
        }

        /// <summary>
        /// Sends the current location's gid, the literal "true", and the search text. It also skips
        /// error checks, so an error reply gives an empty list.
        /// </summary>
        public static async Task<List<ServiceRecord>> GetServiceList(string searchBoxText)
        {
            string[] sParams = { Settings.GetCurrentLocationGid(), "true", searchBoxText };
            string responseString = await DoWebRequest("servicelist", sParams);

            XDocument xResult = XDocument.Parse(responseString);
            List<ServiceRecord> results = new List<ServiceRecord>();
            var root = xResult.Elements("result").Elements("record");
            foreach (XElement element in root)
            {
                var record = new ServiceRecord();
                record.Gid = element.Element("gid").Value;
                record.Department = element.Element("department").Value.Trim();
                record.Description = element.Element("description").Value.Trim();
                // A missing price element makes Element return null, and .Value then throws; the
                // catch turns that into "0". Gid, department, description and pd have no such
                // guard.
                try
                {
                    record.PriceVal = element.Element("price").Value;
                }
                catch
                {
                    record.PriceVal = "0";
                }
                record.PriceDesc = element.Element("pd").Value;
                results.Add(record);
            }

            return results;
        }

        /// <summary>
        /// DoWebRequest already converts its own failures into an error envelope. This catch puts
        /// any other exception into the same root/error shape, so callers always get XML text.
        /// </summary>
        public static async Task<string> ValidateLogin(string[] parameters)
        {
            var result = "";

            try
            {
                result = await DoWebRequest("validatelogin", parameters);
            }
            catch (Exception ex)
            {
                result = "<root><error>" + ex.Message + "</error></root>";
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the reply contains the exact text of a success element equal to
        /// 1. A null email throws inside the try, the exception is swallowed, and the empty reply
        /// gives false.
        /// </summary>
        public static async Task<bool> SendForgotPasswordEmail(string email)
        {
            var responseString = "";
            try
            {
                string[] sParams = {
                    email.Trim().ToLower()
                };
                responseString = await DoWebRequest("forgotpassword", sParams);
            }
            catch { }

            if (responseString.IndexOf("<success>1</success>") > -1)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Sends the client gid and the device's current time, then chooses the history or the
        /// future command by the flag. Each start time is reformatted, and each service name is cut
        /// to 28 characters.
        /// </summary>
        public static async Task<List<AppointmentRecord>> GetAppointments(bool getPastAppointments)
        {
            string[] sParams = {
                Settings.loggedInClient.Gid,
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };

            string responseString = "";
            if (getPastAppointments)
            {
                responseString = await DoWebRequest("appointmenthistory", sParams);
            }
            else
            {
                responseString = await DoWebRequest("futureappointments", sParams);
            }
            var results = XDocument.Parse(responseString).Elements("result").Elements("record")
                .Select(xml =>
                    new AppointmentRecord
                    {
                        StartDate = xml.Element("sd").Value,
                        StartTime = FormattedTime(xml.Element("st").Value),
                        Employee = xml.Element("first").Value,
                        Service = MaxString(xml.Element("service").Value, 28),
                        EmpGid = xml.Element("empgid").Value,
                        ServiceGid = xml.Element("itemgid").Value,
                        FullName = xml.Element("fullname").Value,
                        LocationGid = xml.Element("locationgid").Value,
                        Gid = xml.Element("gid").Value
                    }).ToList();
            return results;
        }

        public static async Task<bool> CancelAppointment(string apptId)
        {
            string[] sParams = { apptId };
            string check = await DoWebRequest("cancelappointment", sParams);
            if (check.IndexOf("<success>1</success>") > -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prefixes a fixed date so a bare time string can parse. It returns the current culture's
        /// short time pattern, e.g. "14:30" gives "2:30 PM" under en-US, and returns "" when
        /// parsing fails.
        /// </summary>
        public static string FormattedTime(string time)
        {
            DateTime myTime;
            if (DateTime.TryParse("2000-01-01 " + time, out myTime))
            {
                return myTime.ToString("t");
            }

            return "";
        }

        /// <summary>
        /// Keeps at most maxLength characters, e.g. a 30-character service name with limit 28 keeps
        /// its first 28. A null text throws.
        /// </summary>
        private static string MaxString(string text, int maxLength)
        {
            if (text.Length > maxLength)
            {
                return text.Substring(0, maxLength);
            }
            return text;
        }

        /// <summary>
        /// The length check of at least 2 means a lone "," is returned unchanged, while ",Ann"
        /// becomes "Ann".
        /// </summary>
        private static string CleanEmpName(string emp)
        {
            var empResult = emp;
            //Sometimes the employee name comes back as ',xyz'. Just remove the leading comma.
            if ((empResult.Length >= 2) && (empResult[0] == ','))
            {
                empResult = empResult.Substring(1);
            }
            return empResult;
        }


        /// <summary>
        /// Finds bookable slots by scanning forward from dateIn, one request per day, and stops at
        /// the first day that returns any slot. It then applies the on-the-hour or half-hour rule
        /// and the booking lead time, measured against the server's local clock. Finally it
        /// renumbers each slot's Gid.
        /// </summary>
        public static async Task<List<AppointmentRecord>> GetAvailableTimes(string dateIn, string locationId, string empId, string serviceId, string locationName)
        {
            DateTime dLocalDate = DateTime.Now;
            string localDate = "";
            // An empty parameter array adds no param elements. The server's own local time is used
            // for the lead-hour cutoff instead of the device clock.
            XDocument dateData = XDocument.Parse(await DoWebRequest("getlocaltimestamp", new string[] {  }));
            // Each level is checked for null so a reply without the expected shape leaves
            // localDate empty instead of throwing.
            if (dateData.Element("result") != null && dateData.Element("result").Element("record") != null && dateData.Element("result").Element("record").Element("localdate") != null)
            {
                localDate = dateData.Element("result").Element("record").Element("localdate").Value;
            }
            // When localDate does not parse, TryParse sets dLocalDate to DateTime.MinValue,
            // replacing the DateTime.Now it was given. The cutoff later is then measured from that
            // value.
            DateTime.TryParse(localDate, out dLocalDate);

            var appts = new List<AppointmentRecord>();
            // dateIn must parse, or DateTime.Parse throws before any request is sent.
            DateTime dScan = DateTime.Parse(dateIn);
            int daysToScan = 1;
            // A failed parse sets daysToScan to 0, not the initial 1, so no day is scanned and an
            // empty list is returned. With "7", days dateIn through dateIn plus 6 are tried.
            int.TryParse(Settings.SVSettings.MaxDaysToScan, out daysToScan);
            for (int i = 0; i < daysToScan; i++)
            {
                dScan = DateTime.Parse(dateIn).AddDays(i);
                // Sends the day as a date and as that date at midnight, then location, client,
                // employee and service gids.
                string[] requestParameters =
                {
                    dScan.ToString("yyyy-MM-dd"),
                    dScan.ToString("yyyy-MM-dd") + " 00:00:00" ,
                    locationId,
                    Settings.loggedInClient.Gid,
                    empId,
                    serviceId
                };
                string responseString = await DoWebRequest("showavailable", requestParameters);
                XDocument xResult = XDocument.Parse(responseString);

                // When the reply carries init data, the richer mapping also reads init, delay,
                // complete and resourcecatid. AttemptBookAppointment later sends those back as
                // parameters 9 to 12.
                if (responseString.Contains("<init>"))
                {
                    appts = xResult.Elements("result").Elements("record")
                    .Select(xml =>
                        new AppointmentRecord
                        {
                            LocationGid = xml.Element("LOCATIONGID").Value,
                            StartDate = xml.Element("START_DATE").Value,
                            StartTime = xml.Element("START_TIME").Value,
                            EmpGid = xml.Element("EMPGID").Value,
                            ServiceGid = xml.Element("ITEMGID").Value,
                            Employee = CleanEmpName(xml.Element("FULL_NAME").Value),
                            InitMin = xml.Element("init").Value,
                            DelayMin = xml.Element("delay").Value,
                            CompleteMin = xml.Element("complete").Value,
                            ResourceCatId = xml.Element("resourcecatid").Value,
                            Service = xml.Element("DESCRIPTION").Value,
                            Location = locationName
                        }).ToList();
                }
                else
                {
                    appts = xResult.Elements("result").Elements("record")
                   .Select(xml =>
                       new AppointmentRecord
                       {
                           LocationGid = xml.Element("LOCATIONGID").Value,
                           StartDate = xml.Element("START_DATE").Value,
                           StartTime = xml.Element("START_TIME").Value,
                           EmpGid = xml.Element("EMPGID").Value,
                           ServiceGid = xml.Element("ITEMGID").Value,
                           Employee = CleanEmpName(xml.Element("FULL_NAME").Value),
                           Service = xml.Element("DESCRIPTION").Value,
                           Location = locationName
                       }).ToList();
                }

                // Stopping at the first day with slots means the list never mixes days, which the
                // date handling below relies on.
                if (appts.Count > 0)
                {
                    break;
                }
            }

            //Remove times < # of hours set
            if (appts.Count > 0)
            {
                if (Settings.SVSettings != null)
                {
                    //Remove all times that violate Mobile App On The Hour - Half Hour setting   

                    int mod = 0;
                    // On-the-hour takes precedence when both settings are on. With mod 60 a 9:30
                    // slot is dropped and 10:00 kept; with mod 30 a 9:15 slot is dropped.
                    if (Settings.SVSettings.OnlyBookOnTheHour)
                    {
                        mod = 60;
                    }
                    else if (Settings.SVSettings.OnlyBookOnHalfHour)
                    {
                        mod = 30;
                    }

                    if (mod > 0)
                    {
                        // Walks backwards so RemoveAt does not shift unvisited items. A StartTime
                        // that fails to parse leaves minute 0, so that slot is kept.
                        for (int i = appts.Count - 1; i >= 0; i--)
                        {
                            DateTime start;
                            DateTime.TryParse(appts[i].StartTime, out start);
                            if (start.Minute % mod != 0)
                            {
                                appts.RemoveAt(i);
                            }
                        }
                    }

                    DateTime startDateTime;
                    // If the minute filter emptied the list, FirstOrDefault is null, TryParse gets
                    // null and startDateTime becomes DateTime.MinValue. The loops below then run
                    // over an empty list.
                    DateTime.TryParse(appts.FirstOrDefault()?.StartDate.ToString(), out startDateTime);//Get Date of first hour of service

                    //If same day as current day...
                    if (startDateTime <= dLocalDate.AddHours(Settings.SVSettings.BookingLeadHours))
                    {
                        for (int i = 0; i < appts.Count; i++)
                        {
                            try
                            {
                                //Find locations before time limit and remove
                                for (int j = appts.Count - 1; j >= 0; j--)
                                {
                                    // Each slot's time is joined to the first slot's date before
                                    // comparing, which is valid because every slot comes from the
                                    // same scanned day. A time DateTime.Parse rejects throws, and
                                    // the catch ends that pass without an error.
                                    if (appts[j].StartTime != null)
                                    {
                                        if (DateTime.Parse(startDateTime.ToString("yyyy-MM-dd") + " " + appts[j].StartTime) < dLocalDate.AddHours(Settings.SVSettings.BookingLeadHours))
                                        {
                                            appts.RemoveAt(j);
                                        }
                                    }
                                }

                            }
                            catch { }
                        }
                    }
                }

                //Reset gid to make unique in list
                for (int i = 0; i < appts.Count; i++)
                {
                    // Overwrites whatever the server sent with the list index, giving "0", "1",
                    // "2" and so on.
                    appts[i].Gid = i.ToString();
                }
            }

            return appts;
        }

        /// <summary>
        /// Sends nine parameters: the client's gid and location, the friend's details and message,
        /// then the client's own first and last name. On success it returns true with the error
        /// text plus any points note.
        /// </summary>
        public static async Task<TaskReturn> StoreReferralData(string firstName, string lastName, string phone, string email, string customMessage)
        {
            var error = "";
            string[] sParams = { Settings.loggedInClient.Gid, Settings.loggedInClient.LocationGid, firstName, lastName, phone, email, customMessage, Settings.loggedInClient.FirstName, Settings.loggedInClient.LastName };
            string responseString = await DoWebRequest("sendreferral", sParams);

            if (!Settings.IsResponseError(responseString, out error))
            {
                try
                {
                    int points = 0;
                    // ElementAt(0) throws when there is no result element, and a points value that
                    // doesn't parse stays 0. Either way the catch leaves the message unchanged.
                    int.TryParse(Settings.ValidateNodeString(XDocument.Parse(responseString).Elements("result").ElementAt(0).Element("points")), out points);
                    if (points > 0)
                    {
                        error = error + "\n\nYou have earned " + points.ToString() + " loyalty points.";
                    }

                }
                catch { }
                return new TaskReturn(true, error);
            }
            else
            {
                return new TaskReturn(false, error);
            }
        }

        /// <summary>
        /// A null parameter array produces no param elements; the raw reply is returned.
        /// </summary>
        public static async Task<string> GetSpecials()
        {
            return await DoWebRequest("specials", null);
        }

        /// <summary>
        /// Sends the chosen slot as thirteen parameters in the fixed order the server reads them;
        /// the last is the last-minute discount, or "0" when there is none. It returns a TaskReturn
        /// pairing the booking outcome with the text to show the user.
        /// </summary>
        public static async Task<TaskReturn> AttemptBookAppointment(AppointmentRecord selectedAppointment)
        {
            Boolean result = false;
            string bookingResultText = "Your appointment has been booked successfully.";
            string[] sParams = {
                        selectedAppointment.DateValue.ToString("yyyy-MM-dd"),
                        selectedAppointment.TimeValue.ToString("yyyy-MM-dd HH:mm:ss"),
                        selectedAppointment.LocationGid,
                        Settings.loggedInClient.Gid,
                        selectedAppointment.EmpGid,
                        selectedAppointment.ServiceGid,
                        selectedAppointment.Employee,
                        selectedAppointment.Service,
                        selectedAppointment.InitMin,
                        selectedAppointment.DelayMin,
                        selectedAppointment.CompleteMin,
                        selectedAppointment.ResourceCatId,
                        selectedAppointment.LastMinuteRecord != null ? selectedAppointment.LastMinuteRecord.DiscountPct.ToString() : "0" };
            string responseString = await DoWebRequest("bookappointment", sParams);

            // An empty body or any error that Settings.GetError finds gets the generic message,
            // and result stays false.
            if (responseString == "" || Settings.GetError(responseString) != "")
            {
                bookingResultText = "Could not process request. ";
            }
            else
            {
                var error = "";
                if (!Settings.IsResponseError(responseString, out error))
                {
                    try
                    {
                        // The reply is lowercased before the search, so the success marker matches
                        // in any case here, unlike the other success checks in this class.
                        if (responseString.ToLower().IndexOf("<success>1</success>") > -1)
                        {
                            // result is set before parsing. If parsing then throws, the booking is
                            // still reported as made, with the loyalty-points error text.
                            result = true;
                            int points = 0;
                            XDocument xDoc = XDocument.Parse(responseString);
                            // A non-blank server message replaces the default success sentence;
                            // the points note is then appended to whichever sentence remains.
                            string message = Settings.ValidateNodeString(xDoc.Elements("result").ElementAt(0).Element("bookingresultmessage")).Trim();
                            if (message != "")
                            {
                                bookingResultText = message;
                            }
                            int.TryParse(Settings.ValidateNodeString(xDoc.Elements("result").ElementAt(0).Element("points")), out points);
                            if (points > 0)
                            {
                                bookingResultText = bookingResultText + " You have earned " + points.ToString() + " loyalty points.";
                            }

                        }
                        else
                        {
                            bookingResultText = "Could not book appointment. The time slot you have chosen may have just become unavailable. Please try another.";
                        }
                    }
                    catch (Exception ex)
                    {
                        bookingResultText = "There was an error reading loyalty points.";
                    }
                }
                else
                {
                    bookingResultText = error;
                }
            }
            return new TaskReturn(result, bookingResultText);
        }

        /// <summary>
        /// Sends the client gid followed by eight contact and address fields from loggedInClient.
        /// It returns true only when the reply contains the success marker.
        /// </summary>
        public static async Task<Boolean> SaveClientInfo()
        {
            string[] sParams = {
                Settings.loggedInClient.Gid,
                Settings.loggedInClient.Home,
                Settings.loggedInClient.Mobile,
                Settings.loggedInClient.Email,
                Settings.loggedInClient.Addr1,
                Settings.loggedInClient.Addr2,
                Settings.loggedInClient.City,
                Settings.loggedInClient.State,
                Settings.loggedInClient.Postal
            };
            string result = await DoWebRequest("updateclientinfo", sParams);
            return (result.Contains("<success>1</success>"));
        }

        /// <summary>
        /// Check-in uses the device clock, not the server's local time that GetAvailableTimes
        /// fetches.
        /// </summary>
        public static async Task<Boolean> UpdateCheckInStatus()
        {
            string[] sParams = {
                Settings.loggedInClient.Gid,
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            string result = await DoWebRequest("checkin", sParams);
            return (result.Contains("<success>1</success>"));
        }

        public static async Task<Boolean> DeleteClientAccount()
        {
            string[] sParams = {
                Settings.loggedInClient.Gid
            };
            string result = await DoWebRequest("deleteclientaccount", sParams);
            return (result.Contains("<success>1</success>"));
        }


        /// <summary>
        /// Reviews are scoped to the logged-in client's location, and every text field except
        /// rating is URL-decoded.
        /// </summary>
        public static async Task<List<ReviewRecord>> GetReviews()
        {
            string[] sParams = { Settings.loggedInClient.LocationGid };
            string responseString = await DoWebRequest("reviews", sParams);
            var results = XDocument.Parse(responseString).Elements("result").Elements("record")
                .Select(xml =>
                    new ReviewRecord
                    {
                        Name = System.Net.WebUtility.UrlDecode(xml.Element("name").Value),
                        Date = System.Net.WebUtility.UrlDecode(xml.Element("date").Value),
                        Text = System.Net.WebUtility.UrlDecode(xml.Element("text").Value),
                        Title = System.Net.WebUtility.UrlDecode(xml.Element("title").Value),
                        Rating = xml.Element("rating").Value
                    }).ToList();
            return results;
        }

        /// <summary>
        /// OrderDate uses DateTime.Parse, so one bad orddate makes the whole call throw.
        /// </summary>
        public static async Task<List<RetailRecord>> GetRetailList(string searchText)
        {
            string[] sParams = {
                Settings.loggedInClient.Gid,
                searchText
            };
            string responseString = await DoWebRequest("retailhistory", sParams);
            var results = XDocument.Parse(responseString).Elements("result").Elements("record")
                .Select(xml =>
                    new RetailRecord
                    {
                        Description = xml.Element("description_text").Value,
                        OrderDate = DateTime.Parse(xml.Element("orddate").Value)
                    }).ToList();
            return results;
        }

        /// <summary>
        /// Unlike GetAppointments, start times and service names are kept as sent, and Gid is not
        /// set.
        /// </summary>
        public static async Task<List<AppointmentRecord>> GetTodaysAppointments()
        {
            string[] sParams = {
                Settings.loggedInClient.Gid,
                DateTime.Now.ToString("yyyy-MM-dd") };

            string responseString = await DoWebRequest("todaysappointments", sParams);
            var results = XDocument.Parse(responseString).Elements("result").Elements("record")
                .Select(xml =>
                    new AppointmentRecord
                    {
                        StartDate = xml.Element("sd").Value,
                        StartTime = xml.Element("st").Value,
                        Employee = xml.Element("first").Value,
                        Service = xml.Element("service").Value,
                        EmpGid = xml.Element("empgid").Value,
                        ServiceGid = xml.Element("itemgid").Value,
                        FullName = xml.Element("fullname").Value,
                        LocationGid = xml.Element("locationgid").Value
                    }).ToList();
            return results;
        }


        /// <summary>
        /// Only the first record is used. With no records it returns null rather than a TaskReturn,
        /// so callers must check for null.
        /// </summary>
        public static async Task<TaskReturn> GetLoyaltyInfo()
        {
            string[] sParams = {
                Settings.loggedInClient.Gid
            };

            string responseString = await DoWebRequest("loyalty", sParams);
            var results = XDocument.Parse(responseString).Elements("result").Elements("record")
                .Select(xml =>
                    new LoyaltyInfo
                    {
                        PointsEarned = xml.Element("pointsearned").Value,
                        PointsUsed = xml.Element("pointsused").Value,
                        PointsAvailable = xml.Element("pointsavailable").Value
                    }).ToList();

            if (results.Count > 0)
            {
                return new TaskReturn(results[0], "");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Title, review and name are URL-encoded here and again in PackageXML. For example, "a b"
        /// is sent as "a%2Bb". Success is a result element equal to 1, not a success element.
        /// </summary>
        public static async Task<TaskReturn> SaveReview(string title, string review, string rating)
        {
            var successMessage = "";
            string[] sParams = {
                Settings.loggedInClient.LocationGid,
                Settings.loggedInClient.Gid,
                System.Net.WebUtility.UrlEncode(title),
                System.Net.WebUtility.UrlEncode(review),
                rating,
                System.Net.WebUtility.UrlEncode(Settings.loggedInClient.FirstName + " " + Settings.loggedInClient.LastName) };

            string responseString = await DoWebRequest("savereview", sParams);

            if (responseString.IndexOf("<result>1</result>") > -1)
            {

                try
                {
                    int points = 0;
                    int.TryParse(Settings.ValidateNodeString(XDocument.Parse(responseString).Elements("result").ElementAt(0).Element("points")), out points);
                    if (points > 0)
                    {
                        // successMessage starts empty, so on success it holds only this points
                        // note, or nothing.
                        successMessage = successMessage + "\n\nYou have earned " + points.ToString() + " loyalty points for this review.";
                    }

                }
                catch { }
                return new TaskReturn(true, successMessage);
            }
            else
            {
                return new TaskReturn(false, successMessage);
            }
        }


        /// <summary>
        /// Sends client and location gids, then the billing gid and card fields in that order. It
        /// succeeds only when no error is reported and the reply holds the success marker.
        /// </summary>
        public static async Task<TaskReturn> AddOrUpdateCCOnFile(string memBillGid, string cardNum, string ccMonth, string ccYear, string ccPostal, string nameOnCard)
        {
            var error = "";
            string[] sParams = {
                Settings.loggedInClient.Gid,
                Settings.loggedInClient.LocationGid,
                memBillGid,
                cardNum,
                ccMonth,
                ccYear,
                ccPostal,
                nameOnCard
            };
            string responseString = await DoWebRequest("addorupdatecconfile", sParams);

            if (!Settings.IsResponseError(responseString, out error))
            {
                return new TaskReturn(responseString.IndexOf("<success>1</success>") > -1, error);
            }
            else
            {
                return new TaskReturn(false, error);
            }
        }

        public static async Task<TaskReturn> GetEmployeeBios()
        {
            var error = "";
            string[] sParams = new string[] { };
            string responseString = await DoWebRequest("employeebios", sParams);
            // Parsing happens before the error check, so a body that isn't XML throws here. A
            // parsed error envelope leaves results null.
            var responseData = XDocument.Parse(responseString);
            List<EmployeeBio> results = null;

            if (!Settings.IsResponseError(responseString, out error))
            {
                results = responseData.Elements("result").Elements("record")
                    .Select(xml =>
                        new EmployeeBio
                        {
                            Department = xml.Element("description").Value,
                            FirstName = xml.Element("FirstName").Value,
                            LastName = xml.Element("LastName").Value,
                            Bio = xml.Element("Bio").Value,
                            Id = xml.Element("Gid").Value
                        }).ToList();

                if (results != null && results.Count > 0)
                {
                    foreach (EmployeeBio item in results)
                    {
                        // A new random number per bio makes each image address differ on every
                        // load, so a cached copy is not reused.
                        var random = new Random().Next().ToString();
                        item.ImageUrl = "https://www.bookingportal.example/GetImage.aspx?imagetype=employee&empgid=" + item.Id + "&random=" + random + "&clientid=" + Settings.SVSiteId;
                    }
                }
            }

            return new TaskReturn(results, error);
        }

        /// <summary>
        /// The address is URL-encoded here and again in PackageXML. It returns only the first
        /// coordinate pair, or null on error or when there are no records.
        /// </summary>
        public static async Task<TaskReturn> GetLatLong(string address)
        {
            var error = "";
            string[] sParams = new string[] { System.Net.WebUtility.UrlEncode(address) };
            string responseString = await DoWebRequest("latlong", sParams);
            var responseData = XDocument.Parse(responseString);
            List<LatLong> results = null;

            if (!Settings.IsResponseError(responseString, out error))
            {
                results = responseData.Elements("result").Elements("record")
                    .Select(xml =>
                        new LatLong
                        {
                            Lat = xml.Element("lat").Value,
                            Longi = xml.Element("longi").Value
                        }).ToList();

                if (results != null && results.Count > 0)
                {
                    return new TaskReturn(results[0], error);
                }
            }
            return null;
        }


        public static async Task<TaskReturn> GetEvents()
        {
            var error = "";
            string[] sParams = new string[] { };
            string responseString = await DoWebRequest("getevents", sParams);

            if (!Settings.IsResponseError(responseString, out error))
            {
                var results = XDocument.Parse(responseString).Elements("result").Elements("record")
                    .Select(xml =>
                        new EventRecord
                        {
                            EventDate = System.Net.WebUtility.UrlDecode(xml.Element("eventdate").Value),
                            EventSubject = System.Net.WebUtility.UrlDecode(xml.Element("eventsubject").Value),
                            EventText = System.Net.WebUtility.UrlDecode(xml.Element("eventtext").Value)
                        }).ToList();
                return new TaskReturn(results, error);
            }

            // An error reply returns null, so the text in error is not passed to the caller.
            return null;
        }

        public static async Task<TaskReturn> GetPhotoGallery()
        {
            var error = "";
            string[] sParams = new string[] { };
            string responseString = await DoWebRequest("getimagegallery", sParams);

            if (!Settings.IsResponseError(responseString, out error))
            {
                var results = XDocument.Parse(responseString).Elements("result").Elements("record")
                    .Select(xml =>
                        new PhotoGalleryItem
                        {
                            Caption = System.Net.WebUtility.UrlDecode(xml.Element("caption").Value),
                            ImageUrl = System.Net.WebUtility.UrlDecode(xml.Element("url").Value),
                            PhotoGalleryId = xml.Element("photogalleryid").Value
                        }).ToList();

                return new TaskReturn(results, error);
            }
            // As with GetEvents, an error reply yields null rather than a TaskReturn carrying the
            // error.
            return null;
        }

        /// <summary>
        /// Returns 0 for any text int.TryParse rejects, e.g. "12" gives 12, while "", "abc" and
        /// out-of-range numbers give 0.
        /// </summary>
        public static int ConvertIntSafe(string number)
        {
            var retVal = 0;
            int.TryParse(number, out retVal);
            return retVal;
        }

        public static async Task<TaskReturn> GetLastMinuteAppointments(string locationId)
        {
            var error = "";
            string[] sParams = new string[] { locationId };
            string responseString = await DoWebRequest("getlastminuteappointments", sParams);

            if (!Settings.IsResponseError(responseString, out error))
            {
                var results = XDocument.Parse(responseString).Elements("result").Elements("record")
                    .Select(xml =>
                        new LastMinuteAppointment
                        {
                            LastMinuteId = Convert.ToInt32(System.Net.WebUtility.UrlDecode(xml.Element("lastminuteid").Value)),
                            ApptTime = DateTime.Parse(System.Net.WebUtility.UrlDecode(xml.Element("appttime").Value)),
                            LocationId = System.Net.WebUtility.UrlDecode(xml.Element("locationid").Value),
                            LocationDesc = System.Net.WebUtility.UrlDecode(xml.Element("locationdesc").Value),
                            ServiceId = System.Net.WebUtility.UrlDecode(xml.Element("serviceid").Value),
                            ServiceDesc = System.Net.WebUtility.UrlDecode(xml.Element("servicedesc").Value),
                            EmployeeId = System.Net.WebUtility.UrlDecode(xml.Element("employeeid").Value),
                            EmployeeDesc = System.Net.WebUtility.UrlDecode(xml.Element("employeedesc").Value),
                            DiscountPct = ConvertIntSafe(System.Net.WebUtility.UrlDecode(xml.Element("discountpct").Value))
                        }).ToList();
                return new TaskReturn(results, error);
            }

            return null;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its outcome, and the reply is not
        /// examined.
        /// </summary>
        public static async void UpdateLastMinuteAppointment(int lastMinuteId, int type)
        {
            string[] sParams = new string[] { lastMinuteId.ToString(), type.ToString() };
            string responseString = await DoWebRequest("updatelastminuteappointment", sParams);
        }

        public static async Task<SpinToWinResult> PlaySpinToWin()
        {
            // Only the first name is trimmed before the two names are joined with a space.
            string[] sParams = new string[] {
                Settings.loggedInClient.Gid,
                Settings.loggedInClient.FirstName.Trim() + " " + Settings.loggedInClient.LastName,
                Settings.loggedInClient.Email
            };

            string responseString = await DoWebRequest("playspintowin", sParams);
            // Parsing sits outside the try, so non-XML text throws. A missing iswinner or message
            // element is caught inside and gives null.
            var responseData = XDocument.Parse(responseString);
            try
            {
                var results = responseData.Elements("result").Elements("record")
                    .Select(xml =>
                        new SpinToWinResult
                        {
                            IsWinner = xml.Element("iswinner").Value,
                            Message = xml.Element("message").Value
                        }).ToList();

                if (results.Count > 0)
                {
                    return results[0];
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }


        public static async Task<TaskReturn> StoreClient(string firstName, string lastName, string phone, string email, string password, string locationId)
        {
            string error = "";
            string responseString = "";
            try
            {
                // Positions 3 to 7 are sent empty. The email is lowercased and trimmed and the
                // password trimmed, so a null email or password throws and is caught below.
                string[] sParams = { firstName, lastName, "", "", "", "", "", phone, email.ToLower().Trim(), password.Trim(), locationId };
                responseString = await DoWebRequest("registeraccount", sParams);
            }
            catch (Exception ex)
            {
                // The exception text becomes an error envelope so IsResponseError handles it on
                // the same path as a server error.
                responseString = "<root><error>" + ex.Message + "</error></root>";
            }

            if (!Settings.IsResponseError(responseString, out error))
            {
                return new TaskReturn(true, error);
            }
            else
            {
                return new TaskReturn(false, error);
            }
        }


        //The back end's address: the SYSANIX_SERVER setting when it is set, else the original host
        private static string ServerUrl(string originalBase, string path)
        {
            string server = Environment.GetEnvironmentVariable("SYSANIX_SERVER");
            // TrimEnd removes trailing slashes so the path, which starts with "/", is not joined
            // with a double slash, e.g. a setting ending in "/" plus "/x" gives one slash.
            return (string.IsNullOrEmpty(server) ? originalBase : server.TrimEnd('/')) + path;
        }

        //Command is command name to be sent in xml
        //parameters is all post parameters in an array as string.
        private static async Task<string> DoWebRequest(string command, string[] parameters)
        {
            // Any exception, whether building, sending or reading, is replaced by the same
            // connection-problem envelope, so callers never see an exception from here. HttpClient
            // does not throw for non-success status codes, so such bodies are returned as they
            // are.
            try
            {
                String requestUrl = ServerUrl("https://secure.dataportal.example", "/iPhoneSysaNixAccess/GetDataV8.aspx");
                var httpContent = new System.Net.Http.StringContent(PackageXML(command, parameters), Encoding.UTF8, "text/xml");
                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                // .Result waits for the POST itself; a failure there surfaces as an
                // AggregateException, which the catch below also absorbs.
                var responseString = await client.PostAsync(requestUrl, httpContent).Result.Content.ReadAsStringAsync();
                return responseString;
            }
            catch (Exception ex)
            {
                return "<root><error>Connection Problem" + "<br><br>Your internet connection may have timed out while retrieving the information.</error></root>";
            }
        }

        /// <summary>
        /// Fetches fifteen placement images one after another, since each SetupCustomImage call
        /// waits for its download. It stores the whole list through Database and returns it. An
        /// image that fails to download keeps null bytes.
        /// </summary>
        public static async Task<List<CustomImage>> DownloadAllCustomImages()
        {
            var imageList = new List<CustomImage>();

            imageList.Add(SetupCustomImage(ImagePlacement.menuAppts, "menuappts.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menuloyalty, "menuloyalty.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menubios, "menubios.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menuevents, "menuevents.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menugallery, "menugallery.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menugift, "menugift.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menureferfriend, "menureferafriend.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menureviews, "menureviews.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menuservices, "menuservices.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menuspecial, "menuspecials.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.menuspin, "menuspin.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.logo, "menulogo.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.bgcheckin, "checkingbg.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.bgloyalty, "loyaltypointsbg.png"));
            imageList.Add(SetupCustomImage(ImagePlacement.bgreviews, "reviewsbg.png"));
            await new Database().UpdateAllCustomImages(imageList);
            return imageList;
        }



        /// <summary>
        /// The placement enum value is stored as its integer id, and .Result makes this call wait
        /// until GetImage finishes.
        /// </summary>
        private static CustomImage SetupCustomImage(ImagePlacement placement, string fileName)
        {


            var customImage = new CustomImage
            {
                ImagePlacementId = (int)placement,
                SiteId = Settings.SVSiteId,
                ImageBytes = GetImage(fileName).Result
            };

            return customImage;

        }

        /// <summary>
        /// The file name is appended under a folder named by the site id. Any failure, including
        /// the 30-second timeout, returns null instead of throwing.
        /// </summary>
        private static async Task<byte[]> GetImage(string fileName)
        {
            byte[] imageBytes = null;
            try
            {
                //set timeout
                var httpClient = new System.Net.Http.HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

                //get images from server - image name convention is set
                string imageurl = ServerUrl("https://www.bookingportal.example", "/sysanix/" + Settings.SVSiteId + "/" + fileName);
                // ConfigureAwait(false) lets the continuation run without the caller's context,
                // which SetupCustomImage is blocking on through .Result.
                imageBytes = await httpClient.GetByteArrayAsync(imageurl).ConfigureAwait(false);
            }
            catch { }
            return imageBytes;
        }

    }


}
