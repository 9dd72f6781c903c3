/*
 * Plain data models for a client-facing salon app: loyalty points, retail orders, app settings,
 * specials, locations, clients, services, appointments, reviews, events and gallery photos, plus a
 * result wrapper and two enums. Most fields are strings, and several classes add read-only
 * properties that parse those strings and format them for display. When parsing fails, these
 * properties fall back to the raw text or to a default value rather than throwing.
 * AppointmentRecord can carry a LastMinuteAppointment, and the two classes expose matching
 * ServiceString, EmpString and DateTimeString properties so a view can show either kind the same
 * way.
 */
using System;
using System.ComponentModel;

namespace QuadaLix
{
    /// <summary>
    /// Points arrive and are stored as text; nothing here converts them to numbers or checks that
    /// used plus available equals earned.
    /// </summary>
    public class LoyaltyInfo
    {
        public string PointsEarned { get; set; }
        public string PointsUsed { get; set; }
        public string PointsAvailable { get; set; }
    }


    public class RetailRecord
    {
        private string _Description;
        private DateTime _OrderDate;

        /// <summary>
        /// Starts with a fixed placeholder date and an empty description, so a record that is never
        /// filled shows a readable date and never yields a null description.
        /// </summary>
        public RetailRecord()
        {
            OrderDate = System.DateTime.Parse("2000-01-01");
            Description = "";
        }

        public DateTime OrderDate
        {
            get { return _OrderDate; }
            set { _OrderDate = value; }
        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        /// <summary>
        /// "d" is the current culture's short date pattern, so the placeholder date shows as
        /// 1/1/2000 under en-US.
        /// </summary>
        public string OrderDateFormatted
        {
            get { return OrderDate.ToString("d"); }
        }

    }


    /// <summary>
    /// Pairs an untyped result with error text. The parameterless constructor leaves TaskObject
    /// null and ErrorMessage empty. The second constructor stores both arguments as given,
    /// including a null message.
    /// </summary>
    public class TaskReturn
    {
        public object TaskObject { get; set; }
        public string ErrorMessage { get; set; }

        public TaskReturn()
        {
            ErrorMessage = "";
        }

        public TaskReturn(object taskObject, string errorMessage)
        {
            TaskObject = taskObject;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Every flag defaults to false except MobileAppEnabled, which is true. ButtonOpacity starts at
    /// 1, the int fields start at 0, and all strings start empty rather than null.
    /// </summary>
    public class SettingRecord
    {
        public bool MobileAppEnabled { get; set; } = true;
        public bool IsCustomSysaNix { get; set; }
        public bool IsSysanixUltimate { get; set; }
        public bool EnableLastMinuteAppointments { get; set; }
        public bool HideLoyalty { get; set; }
        public bool HideServices { get; set; }
        public bool HideSpecials { get; set; }
        public bool HideReferrals { get; set; }
        public bool HideReviews { get; set; }
        public bool HideCheckin { get; set; }
        public bool HideBios { get; set; }
        public bool HideEvents { get; set; }
        public bool HideGift { get; set; }
        public bool HideImages { get; set; }
        public bool HideProfile { get; set; }
        public bool HideRetail { get; set; }
        public bool HideSpin { get; set; }
        public bool HideAppointments { get; set; }
        public bool HideServicePrices { get; set; }
        public bool RegistrationRequirePhone { get; set; }
        public string ServiceLabel { get; set; } = "";
        public string EmployeeLabel { get; set; } = "";
        public string AlternateEmail { get; set; } = "";
        public string AlternateCompany { get; set; } = "";
        public bool OnlyBookOnTheHour { get; set; }
        public bool OnlyBookOnHalfHour { get; set; }
        public bool RemoveAndUp { get; set; }
        public string ForcedCulture { get; set; } = "";
        /// <summary>
        /// Kept as text, although the name suggests a day count; callers must parse it themselves.
        /// </summary>
        public string MaxDaysToScan { get; set; } = "";
        public bool UseLongAddress { get; set; }
        public bool IsSpinToWinActive { get; set; }
        public int CustomImagePackId { get; set; }
        public int ImagePackId { get; set; }
        public string Color1 { get; set; } = "";
        public string Color2 { get; set; } = "";
        public string ColorHeaderBG { get; set; } = "";
        public string ColorHeaderText { get; set; } = "";
        public string ColorButtonText { get; set; } = "";
        public string ColorMenuBG { get; set; } = "";
        public string ColorMenuHeaderBG { get; set; } = "";
        public string ColorMenuButtonBG { get; set; } = "";
        public string ColorMenuButtonText { get; set; } = "";
        public double ButtonOpacity { get; set; } = 1;
        public int ButtonRadius { get; set; }
        public int BookingLeadHours { get; set; }
        public bool BookingDisabled { get; set; }
        public bool AllowCancellations { get; set; }
        public bool DisableCheckin { get; set; }
        public bool RequireCCOnFile { get; set; }
        public string RequireCCText { get; set; } = "";
        public bool UseInternalGiftWindow { get; set; }
        public string SocialFacebook { get; set; } = "";
        public string SocialTwitter { get; set; } = "";
        public string SocialPinterest { get; set; } = "";
        public string SocialInstagram { get; set; } = "";
        public string SocialWebsite { get; set; } = "";
    }

    public class SpecialRecord
    {
        public bool Enabled { get; set; }
        public bool AlwaysPop { get; set; }
        public string Id { get; set; } = "";
        public string Start { get; set; } = "";
        public string End { get; set; } = "";
        public string Text { get; set; } = "";
    }

    public class LocationRecord
    {
        public string Gid { get; set; } = "";
        public string Company { get; set; } = "";
        public string Address { get; set; } = "";
        public string City { get; set; } = "";
        public string State { get; set; } = "";
        public string Zipcode { get; set; } = "";
        public string Phone1 { get; set; } = "";
        public string Phone2 { get; set; } = "";
        public string Email { get; set; } = "";
        public string SrvSchedule { get; set; } = "";
        public string UseWorkSchedule { get; set; } = "";
    }

    public class ClientRecord
    {
        public string LocationGid { get; set; } = "";
        public string Gid { get; set; } = "";
        public string EnableOnline { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Locs { get; set; } = "";
        public string Addr1 { get; set; } = "";
        public string Addr2 { get; set; } = "";
        public string City { get; set; } = "";
        public string State { get; set; } = "";
        public string Postal { get; set; } = "";
        public string Home { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string Email { get; set; } = "";
        public bool CCRequired { get; set; }
        public string CCRecordGid { get; set; } = "";
    }

    /// <summary>
    /// Unlike the location and client records, these strings have no initializer and stay null
    /// until set.
    /// </summary>
    public class SalonRecord
    {
        public string ClientId { get; set; }
        public string Company { get; set; }
        public string WebFolder { get; set; }
        public string MobileDisabled { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zipcode { get; set; }
        public string SetImage { get; set; }
        public bool IsCloud { get; set; }
    }

    public class EmployeeRecord
    {
        public string FullName { get; set; }
        public string Gid { get; set; }
    }

    public class ServiceRecord
    {
        public string Gid { get; set; }
        public string Department { get; set; }
        public string Description { get; set; }
        public string PriceVal { get; set; }
        public string PriceDesc { get; set; }
        public bool PriceHidden { get; set; }
        /// <summary>
        /// Always the inverse of PriceHidden, so a view can bind visibility directly without a
        /// converter.
        /// </summary>
        public bool PriceVisible
        {
            get { return !PriceHidden; }
        }
        /// <summary>
        /// Parses PriceVal with the invariant culture and NumberStyles.Any, then formats it as
        /// currency in the current culture. Unparseable text is used as is. For example, PriceVal
        /// "25.5" with PriceDesc "and up" gives "$25.50 and up" under en-US. If PriceDesc is null
        /// or empty, Trim removes the trailing space, and a null PriceVal and PriceDesc together
        /// give "".
        /// </summary>
        public string Price
        {
            get
            {
                decimal price;
                string priceText = decimal.TryParse(PriceVal, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out price) ? price.ToString("C") : PriceVal;
                return (priceText + " " + PriceDesc).Trim();
            }
        }
    }

    public class AppointmentRecord
    {
        public string Gid { get; set; }
        public string StartDate { get; set; }
        public string StartTime { get; set; }
        public string Employee { get; set; }
        public string Service { get; set; }
        public string EmpGid { get; set; }
        public string ServiceGid { get; set; }
        public string FullName { get; set; }
        public string LocationGid { get; set; }
        public string Location { get; set; }
        public string InitMin { get; set; } = "";
        public string DelayMin { get; set; } = "";
        public string CompleteMin { get; set; } = "";
        public string ResourceCatId { get; set; } = "";
        public Guid SelectionGuid { get; set; }
        public LastMinuteAppointment LastMinuteRecord { get; set; }

        /// <summary>
        /// Uses the current culture to parse. If parsing fails, TryParse leaves DateTime.MinValue
        /// (0001-01-01), and .Date drops any time of day that StartDate contained.
        /// </summary>
        public DateTime DateValue
        {
            get
            {
                DateTime date;
                DateTime.TryParse(StartDate, out date);
                return date.Date;
            }
        }
        /// <summary>
        /// Takes only the time of day from StartTime and adds it to DateValue. For example, "2:30
        /// PM" adds 14:30 to the appointment date, and the date TryParse fills in for that time is
        /// discarded. An unparseable StartTime adds nothing, which yields midnight.
        /// </summary>
        public DateTime TimeValue
        {
            get
            {
                DateTime time;
                DateTime.TryParse(StartTime, out time);
                return DateValue + time.TimeOfDay;
            }
        }
        public string DateTimeString
        {
            // Shows the current culture's short date, a space, then the short time, both from
            // TimeValue.
            get { return TimeValue.ToString("d") + " " + TimeValue.ToString("t"); }
        }
        public string ServiceString
        {
            get { return Service; }
        }
        /// <summary>
        /// A null Employee still yields "with ", because string concatenation treats null as empty.
        /// </summary>
        public string EmpString
        {
            get { return "with " + Employee; }
        }
    }

    /// <summary>
    /// A discounted open slot, with ids and descriptions held separately and the time already
    /// parsed as a DateTime.
    /// </summary>
    public class LastMinuteAppointment
    {
        public int LastMinuteId { get; set; }
        public DateTime ApptTime { get; set; }
        public string LocationId { get; set; }
        public string LocationDesc { get; set; }
        public string ServiceId { get; set; }
        public string ServiceDesc { get; set; }
        public string EmployeeId { get; set; }
        public string EmployeeDesc { get; set; }
        public int DiscountPct { get; set; }
        public string ServiceString
        {
            // ServiceDesc "Haircut" with DiscountPct 20 gives "Haircut (20% off)".
            get { return ServiceDesc + " (" + DiscountPct + "% off)"; }
        }
        public string EmpString
        {
            get { return "with " + EmployeeDesc; }
        }
        public string DateTimeString
        {
            get { return ApptTime.ToString("d") + " " + ApptTime.ToString("t"); }
        }
    }

    /// <summary>
    /// The two constants are the image file names the star properties return.
    /// </summary>
    public class ReviewRecord
    {
        public const string GoldStarImage = "reviewsgoldstar.png";
        public const string EmptyStarImage = "reviewsgraystar.png";

        public string Name { get; set; }
        public string Date { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        public string Rating { get; set; }

        /// <summary>
        /// Reformats Date as the current culture's short date when it parses. Otherwise it returns
        /// Date unchanged, including null.
        /// </summary>
        public string DateString
        {
            get
            {
                DateTime date;
                return DateTime.TryParse(Date, out date) ? date.ToString("d") : Date;
            }
        }
        /// <summary>
        /// Each of the five positions is exposed as its own property so a view can bind each star
        /// image separately.
        /// </summary>
        public string Review1StarImage { get { return StarImage(1); } }
        public string Review2StarImage { get { return StarImage(2); } }
        public string Review3StarImage { get { return StarImage(3); } }
        public string Review4StarImage { get { return StarImage(4); } }
        public string Review5StarImage { get { return StarImage(5); } }

        /// <summary>
        /// A star is gold when its position is at or below the rating. With rating 3, stars 1 to 3
        /// are gold and stars 4 and 5 are gray. A rating of 0 or less makes all stars gray, and a
        /// rating of 5 or more makes all gold.
        /// </summary>
        public static string StarImage(int star, int rating)
        {
            return star <= rating ? GoldStarImage : EmptyStarImage;
        }

        /// <summary>
        /// Rating must be a whole number. Text such as "4.5", empty text or null fails
        /// int.TryParse, which leaves 0, so every star shows gray.
        /// </summary>
        private string StarImage(int star)
        {
            int rating = 0;
            int.TryParse(Rating, out rating);
            return StarImage(star, rating);
        }
    }

    public class LatLong
    {
        public string Lat { get; set; }
        public string Longi { get; set; }
    }

    public class EventRecord
    {
        public string EventDate { get; set; }
        public string EventSubject { get; set; }
        public string EventText { get; set; }
        /// <summary>
        /// "D" is the current culture's long date pattern, such as the weekday and month names
        /// under en-US. Unparseable text is returned as stored.
        /// </summary>
        public string EventDateFormatted
        {
            get
            {
                DateTime date;
                return DateTime.TryParse(EventDate, out date) ? date.ToString("D") : EventDate;
            }
        }
    }

    public class PhotoGalleryItem
    {
        public string Caption { get; set; }
        public string ImageUrl { get; set; }
        public string PhotoGalleryId { get; set; }
        /// <summary>
        /// The suffix begins with "&amp;", so it forms an extra query parameter only when ImageUrl
        /// already has a "?" query part.
        /// </summary>
        public string ImageUrlThumbNail
        {
            get { return ImageUrl + "&tn=60"; }
        }
    }

    public enum PageType
    {
        MainMenu,
        SignupPage,
        AppointmentBook,
        AddAppointmentPage,
        Other
    }

    /// <summary>
    /// No member is 0, so default(ImagePlacement) matches no named placement.
    /// </summary>
    public enum ImagePlacement
    {
        menuAppts = 1,
        menubios = 2,
        menuevents = 3,
        menugallery = 4,
        menugift = 5,
        menuloyalty = 6,
        menureferfriend = 7,
        logo = 8,
        menureviews = 9,
        menuservices = 10,
        menuspecial = 11,
        menuspin = 12,
        /// <summary>
        /// This and the three members below have no explicit value, so they continue from menuspin:
        /// menuprofile is 13, bgcheckin 14, bgloyalty 15 and bgreviews 16. Inserting a member above
        /// them shifts all four.
        /// </summary>
        menuprofile,
        bgcheckin,
        bgloyalty,
        bgreviews
    }

}
