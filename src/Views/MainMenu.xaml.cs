/*
 * Builds and runs the app's main menu page: a grid of tappable icons for the business's features,
 * a top bar with check-in, contact and profile shortcuts, and the popups behind them. SetupForm
 * runs from both constructors and must go in order: CreateButtons builds every icon and the
 * ordered list of visible ones, SetupCustomButtonImages swaps in stored artwork, and
 * SetupButtonGrid sizes and fills the grid from that list. Feature taps either push a page
 * directly or go through LoginAndOpenPage, which tries a saved login first and falls back to
 * LoginPage. Most settings are read from the shared static Settings and CustomSysaNix values, so
 * the menu follows whatever site data is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Layouts;
using FFImageLoading.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;

namespace QuadaLix
{
    public partial class MainMenu : ContentPage
	{
        /// <summary>
        /// When true, OnAppearing hands control back to the parent loader instead of refreshing the
        /// menu; nothing in this class sets it.
        /// </summary>
        private bool shouldPopToLoader = false;
        /// <summary>
        /// The page that opened this menu, or null from the parameterless constructor;
        /// ShowAppDisabledPage and PopToLoader cast it to LoaderPage.
        /// </summary>
        private ContentPage ParentPage;
        /// <summary>
        /// Loaded in SetupForm only for custom apps that have site locations, and passed to the
        /// loader by PopToLoader; otherwise it stays null.
        /// </summary>
        private ThemeSetting themeSetting;
        /// <summary>
        /// Set while a feature tap is being handled; a tap that finds it set is ignored, and each
        /// handler clears it in a finally block.
        /// </summary>
        bool IsLoading = false;
        private Image btnAppointments;
        private Image btnLoyalty;
        private Image btnEmployeeBios;
        private Image btnEvents;
        private Image btnImageGallery;
        private Image btnGiftSales;
        private Image btnReferral;
        private Image btnReviews;
        private Image btnServices;
        private Image btnSpecials;
        private Image btnSpinAndWin;
        private Image btnProfile;
        /// <summary>
        /// Visible menu entries in display order; SetupButtonGrid places them left to right, top to
        /// bottom.
        /// </summary>
        List<MenuButton> menuButtons;
        /// <summary>
        /// Replaced with a new Database in several handlers, so it holds no state between calls.
        /// </summary>
        private Database database;

        /// <summary>
        /// Returning true consumes the hardware back press, so the user cannot back out of the main
        /// menu with it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Return true if you want to override the back button press behaviour.
            return true;
        }

        /// <summary>
        /// Builds the menu with no parent page; the loader-related paths in OnAppearing expect a
        /// LoaderPage parent.
        /// </summary>
        public MainMenu()
		{
			InitializeComponent();
            SetupForm(null);
		}

        /// <summary>
        /// Builds the menu with the loader page that opened it, so OnAppearing can return to it
        /// later.
        /// </summary>
        public MainMenu(ContentPage parent)
        {
            InitializeComponent();
            SetupForm(parent);
        }

        /// <summary>
        /// Holds one visible menu entry; its Placement is matched in SetupButtonGrid to choose
        /// which prebuilt icon and caption go in that grid cell.
        /// </summary>
        private class MenuButton
        {
            public ImagePlacement Placement { get; set; }

            public MenuButton(ImagePlacement placement)
            {
                Placement = placement;
            }
        }

        /// <summary>
        /// Applies colors and platform padding, makes sure site settings exist, then builds the
        /// icons and grid. Any exception from the three build steps is caught and shown as a
        /// connection alert instead of crashing the page.
        /// </summary>
        private async void SetupForm(ContentPage parent)
        {
            BackgroundColor = Color.FromArgb(CustomSysaNix.MainMenuBackgroundColor);
            NavigationPage.SetHasNavigationBar(this, false);
            ParentPage = parent;
            // On iOS the page gets a 20-unit top pad and uses the safe area so the header sits
            // below the status bar.
            if (Device.RuntimePlatform == "iOS")
            {
                Padding = new Thickness(0, 20, 0, 0);
                Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            }
            // The company name row is shown only for the generic app (id 0); custom apps show
            // their own branding.
            layoutCompanyName.IsVisible = (CustomSysaNix.CustomSysaNixId == 0);
            lblCompanyName.IsVisible = (CustomSysaNix.CustomSysaNixId == 0);
            imgBackground.IsVisible = CustomSysaNix.UseMenuBackgroundImage;

            // Site details are fetched only if no locations are loaded yet; a blank SettingRecord
            // then keeps the later reads of SVSettings from hitting null.
            if (Settings.salonLocations == null) Settings.AttemptGetSiteDetails(this);
            if (Settings.SVSettings == null) Settings.SVSettings = new SettingRecord();

            database = new Database();
            // only custom apps can adjust the header color
            if (Settings.salonLocations != null && CustomSysaNix.CustomSysaNixId > 0)
            {
                // Only custom apps with loaded locations reach this branch, so only they get the
                // header color and the theme settings.
                this.layoutHeader.BackgroundColor = Color.FromArgb(Settings.SVSettings.ColorMenuHeaderBG);
                themeSetting = await database.GetThemeSettings();
            }
            // Order matters: CreateButtons fills the btn fields and menuButtons, which both later
            // steps read.
            try
            {
                lblCompanyName.Text = Settings.CompanyName;
                CreateButtons();
                SetupCustomButtonImages();
                SetupButtonGrid();
            }
            catch (Exception)
            {
                await DisplayAlert(
                    "Alert",
                    "Could not connect to the business. Please try again later.",
                    "OK"
                    );
            }
        }

        /// <summary>
        /// Creates all twelve icon images with their tap handlers, then adds entries to menuButtons
        /// in a fixed order, skipping any feature the settings hide. The icons exist even when
        /// hidden, because SetupCustomButtonImages and WrapIcon refer to them by field.
        /// </summary>
        private void CreateButtons()
        {
            // Custom image buttons use plain file names; otherwise the image pack id is appended,
            // so pack 3 loads "menuappts3.png" and a custom app loads "menuappts.png".
            string fileSuffix = CustomSysaNix.UseCustomImageButtons ? "" : Settings.SVSettings.ImagePackId.ToString();
            menuButtons = new List<MenuButton>();
            // appt
            btnAppointments = new Image() { Source = ImageSource.FromFile("menuappts" + fileSuffix + ".png") };
            var newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += AppointmentsGestureRecognizer_Tapped;
            btnAppointments.GestureRecognizers.Add(newGestureRecognizer);
            // service
            btnServices = new Image() { Source = ImageSource.FromFile("menuservices" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += ServiceGestureRecognizer_Tapped;
            btnServices.GestureRecognizers.Add(newGestureRecognizer);
            // loyalty
            btnLoyalty = new Image() { Source = ImageSource.FromFile("menuloyalty" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += LoyaltyGestureRecognizer_Tapped;
            btnLoyalty.GestureRecognizers.Add(newGestureRecognizer);
            // referral
            btnReferral = new Image() { Source = ImageSource.FromFile("menureferafriend" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += ReferralGestureRecognizer_Tapped;
            btnReferral.GestureRecognizers.Add(newGestureRecognizer);
            // specials
            btnSpecials = new Image() { Source = ImageSource.FromFile("menuspecials" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += SpecialGestureRecognizer_Tapped;
            btnSpecials.GestureRecognizers.Add(newGestureRecognizer);
            // Gifts
            btnGiftSales = new Image() { Source = ImageSource.FromFile("menugifts" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += GiftGestureRecognizer_Tapped;
            btnGiftSales.GestureRecognizers.Add(newGestureRecognizer);
            // spin
            btnSpinAndWin = new Image() { Source = ImageSource.FromFile("menuspintowin" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += SpinGestureRecognizer_Tapped;
            btnSpinAndWin.GestureRecognizers.Add(newGestureRecognizer);
            // profile
            btnProfile = new Image() { Source = ImageSource.FromFile("menuprofile" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += ProfileGestureRecognizer_Tapped;
            btnProfile.GestureRecognizers.Add(newGestureRecognizer);
            // bios
            btnEmployeeBios = new Image() { Source = ImageSource.FromFile("menubios" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += EmployeeBioGestureRecognizer_Tapped;
            btnEmployeeBios.GestureRecognizers.Add(newGestureRecognizer);
            // events
            btnEvents = new Image() { Source = ImageSource.FromFile("menuevents" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += EventsGestureRecognizer_Tapped;
            btnEvents.GestureRecognizers.Add(newGestureRecognizer);
            // gallery
            btnImageGallery = new Image() { Source = ImageSource.FromFile("menugallery" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += GalleryGestureRecognizer_Tapped;
            btnImageGallery.GestureRecognizers.Add(newGestureRecognizer);
            // review
            btnReviews = new Image() { Source = ImageSource.FromFile("menureview" + fileSuffix + ".png") };
            newGestureRecognizer = new TapGestureRecognizer();
            newGestureRecognizer.Tapped += ReviewsGestureRecognizer_Tapped;
            btnReviews.GestureRecognizers.Add(newGestureRecognizer);

            // add in proper order
            if (!Settings.SVSettings.HideAppointments) { menuButtons.Add(new MenuButton(ImagePlacement.menuAppts)); }
            if (!Settings.SVSettings.HideServices) { menuButtons.Add(new MenuButton(ImagePlacement.menuservices)); }
            if (!Settings.SVSettings.HideSpecials) { menuButtons.Add(new MenuButton(ImagePlacement.menuspecial)); }
            if (!Settings.SVSettings.HideEvents) { menuButtons.Add(new MenuButton(ImagePlacement.menuevents)); }
            if (!Settings.SVSettings.HideLoyalty) { menuButtons.Add(new MenuButton(ImagePlacement.menuloyalty)); }
            if (!Settings.SVSettings.HideBios) { menuButtons.Add(new MenuButton(ImagePlacement.menubios)); }
            if (!Settings.SVSettings.HideImages) { menuButtons.Add(new MenuButton(ImagePlacement.menugallery)); }
            if (!Settings.SVSettings.HideGift) { menuButtons.Add(new MenuButton(ImagePlacement.menugift)); }
            if (!Settings.SVSettings.HideReferrals) { menuButtons.Add(new MenuButton(ImagePlacement.menureferfriend)); }
            if (!Settings.SVSettings.HideReviews) { menuButtons.Add(new MenuButton(ImagePlacement.menureviews)); }
            if (!Settings.SVSettings.HideSpin) { menuButtons.Add(new MenuButton(ImagePlacement.menuspin)); }
            // The profile entry is added only when the other visible entries number 5, 7, 8, 10 or
            // 11, giving 6, 8, 9, 11 or 12 entries. With 5 entries, for example, it brings the
            // list to 6, which fills three rows of two.
            if (menuButtons.Count == 5 || menuButtons.Count == 7|| menuButtons.Count == 8 || menuButtons.Count == 10 || menuButtons.Count == 11)
                { if (!Settings.SVSettings.HideProfile) { menuButtons.Add(new MenuButton(ImagePlacement.menuprofile)); } }
        }

        /// <summary>
        /// Chooses two or three columns from the entry count, sizes square cells from the screen
        /// width, shrinks them if the rows would not fit the screen height, and then places each
        /// entry's wrapped icon.
        /// </summary>
        private void SetupButtonGrid()
        {
            absLayout.BackgroundColor = Color.FromArgb(Settings.SVSettings.ColorMenuBG);
            grid.BackgroundColor = Colors.Transparent;
            
            // columns holds the last column index, not the column count: 1 means two columns and 2
            // means three. Nine or more entries get three columns.
            int columns = 2;
            if (menuButtons.Count <= 8) { columns = 1; }
            // Each column gets an equal share of the screen width, and cells start out square.
            int width = App.ScreenWidth / (columns + 1);
            int height = App.ScreenWidth / (columns + 1);
            // check if we'll have to fit a fewer amount of rows per page
            if ((height * (menuButtons.Count > 6 ? 4 : 3)) > App.ScreenHeight - 116)
            {
                height = ((App.ScreenHeight - 116) / (menuButtons.Count > 6 ? 4 : 3)) - 14;
            }
            // Three rows and two columns are always defined; a fourth row and a third column are
            // added below only when needed.
            grid.RowDefinitions.Add(new RowDefinition { Height = height });
            grid.RowDefinitions.Add(new RowDefinition { Height = height });
            grid.RowDefinitions.Add(new RowDefinition { Height = height });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            if (menuButtons.Count > 6)
                grid.RowDefinitions.Add(new RowDefinition { Height = height });
            if (columns == 2)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            // Cells are filled from the top left, moving across a row before going down to the
            // next one.
            int rowCount = 0, columnCount = 0;
            foreach (var thisButton in menuButtons)
            {
                if (thisButton.Placement == ImagePlacement.menuAppts) { grid.Add(WrapIcon(btnAppointments, "Appointments", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menubios) { grid.Add(WrapIcon(btnEmployeeBios, "Staff Bios", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menuevents) { grid.Add(WrapIcon(btnEvents, "Events", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menugallery) { grid.Add(WrapIcon(btnImageGallery, "Gallery", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menugift) { grid.Add(WrapIcon(btnGiftSales, "Gift Certs", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menuloyalty) { grid.Add(WrapIcon(btnLoyalty, "Loyalty", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menureferfriend) { grid.Add(WrapIcon(btnReferral, "Refer Friends", height), columnCount, rowCount); }
                else if(thisButton.Placement == ImagePlacement.menureviews) { grid.Add(WrapIcon(btnReviews, "Reviews", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menuservices) { grid.Add(WrapIcon(btnServices, "Services", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menuspecial) { grid.Add(WrapIcon(btnSpecials, "Specials", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menuspin) { grid.Add(WrapIcon(btnSpinAndWin, "Spin & Win", height), columnCount, rowCount); }
                else if (thisButton.Placement == ImagePlacement.menuprofile) { grid.Add(WrapIcon(btnProfile, "My Profile", height), columnCount, rowCount); }
                // With two columns (columns = 1), for example, entries go to (0,0), (1,0), then
                // wrap to (0,1), and so on.
                if (columnCount == columns) { columnCount = 0; rowCount++; }
                else { columnCount++; }
            }
        }

        /// <summary>
        /// Returns the bare image when custom image buttons are on. Otherwise it builds a square
        /// AbsoluteLayout of side buttonHeight holding a background, the icon and an uppercase
        /// caption, added in that order so each later child draws on top.
        /// </summary>
        private View WrapIcon(Image imageToWrap, string buttonTitle, int buttonHeight)
        {
            if (CustomSysaNix.UseCustomImageButtons) { return imageToWrap; }
            var wrapper = new Microsoft.Maui.Controls.AbsoluteLayout()
            {
                HeightRequest = buttonHeight,
                WidthRequest = buttonHeight,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var newLabel = new Label { Text = buttonTitle.ToUpper(), TextColor = Color.FromArgb(Settings.SVSettings.ColorMenuButtonText) };
            // The icon is centered horizontally a third of the way down, and its absolute size is
            // half the cell; a 168 cell gives an 84 by 84 icon.
            AbsoluteLayout.SetLayoutBounds(imageToWrap, new Rect(.5, .33, buttonHeight * .5, buttonHeight *.5));
            AbsoluteLayout.SetLayoutFlags(imageToWrap, AbsoluteLayoutFlags.PositionProportional);
            newLabel.VerticalOptions = LayoutOptions.End;
            newLabel.HorizontalOptions = LayoutOptions.Center;
            newLabel.Margin = new Thickness(0, 8, 0, 0);
            // Every value in the label bounds is proportional: full width, 62% of the height,
            // centered, with the text placed at the bottom of that box.
            AbsoluteLayout.SetLayoutBounds(newLabel, new Rect(.5, .5, 1, .62));
            AbsoluteLayout.SetLayoutFlags(newLabel, AbsoluteLayoutFlags.All);
            // Without the circle option the background is a rounded BoxView in the settings color;
            // with it, a circle image is used instead.
            if (!CustomSysaNix.UseCircleMenuButtonBackground)
            {
                var boxLayoutBG = new BoxView();
                boxLayoutBG.Color = Color.FromHex(Settings.SVSettings.ColorMenuButtonBG);
                boxLayoutBG.CornerRadius = Settings.SVSettings.ButtonRadius;
                // The configured radius is capped at 60 on Android and 40 on iOS, judged by the
                // top-right corner; a setting of 80 becomes 60 on Android and 40 on iOS.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    if (boxLayoutBG.CornerRadius.TopRight > 60)
                        boxLayoutBG.CornerRadius = 60;
                }
                else if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    if (boxLayoutBG.CornerRadius.TopRight > 40)
                        boxLayoutBG.CornerRadius = 40;
                }
                boxLayoutBG.HorizontalOptions = LayoutOptions.Fill;
                boxLayoutBG.VerticalOptions = LayoutOptions.Fill;
                boxLayoutBG.Margin = 5;
                boxLayoutBG.Opacity = Settings.SVSettings.ButtonOpacity;
                // The background fills the whole cell, less its 5-unit margin, and stays centered.
                AbsoluteLayout.SetLayoutBounds(boxLayoutBG, new Rect(.5, .5, buttonHeight, buttonHeight));
                AbsoluteLayout.SetLayoutFlags(boxLayoutBG, AbsoluteLayoutFlags.PositionProportional);
                // Every branch here sets the caption to size 12 bold.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    if (boxLayoutBG.CornerRadius.TopRight > 30)
                    {
                        newLabel.FontSize = 12;
                        newLabel.FontAttributes = FontAttributes.Bold;
                    }
                    else
                    {
                        newLabel.FontSize = 12;
                        newLabel.FontAttributes = FontAttributes.Bold;
                    }
                }
                else
                {
                    newLabel.FontSize = 12;
                    newLabel.FontAttributes = FontAttributes.Bold;
                }
                wrapper.Children.Add(boxLayoutBG);
            }
            else
            {
                var boxLayoutBG = new Image()
                {
                    Source = "circleback.png",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Margin = 5,
                    Opacity = Settings.SVSettings.ButtonOpacity
                };
                AbsoluteLayout.SetLayoutBounds(boxLayoutBG, new Rect(.5, .5, buttonHeight, buttonHeight));
                AbsoluteLayout.SetLayoutFlags(boxLayoutBG, AbsoluteLayoutFlags.PositionProportional);
                if (Device.RuntimePlatform == "iOS")
                {
                       newLabel.FontSize = 12;
                        newLabel.FontAttributes = FontAttributes.Bold;
                }
                else
                {
                    newLabel.FontSize = 12;
                    newLabel.FontAttributes = FontAttributes.Bold;
                }
                wrapper.Children.Add(boxLayoutBG);
            }
            wrapper.Children.Add(imageToWrap);
            wrapper.Children.Add(newLabel);
            return wrapper;
        }

        /// <summary>
        /// Runs each time the page shows. It either returns to the loader, hands over to the
        /// disabled-app page, or reapplies header icons and colors and then checks for a specials
        /// popup, in that order of priority.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (shouldPopToLoader) { PopToLoader(); }
            else if (Settings.salonLocations != null && !Settings.SVSettings.MobileAppEnabled) { ShowAppDisabledPage(); }
            else
            {
                // The light icon set is chosen for themes that need white top-bar icons.
                if (CustomSysaNix.UseWhiteIcons)
                {
                    btnCheckin.Source = "menutopcheckinlight.png";
                    btnContactUs.Source = "menutopcontactuslight.png";
                    btnTopProfile.Source = "menutopprofilelight.png";
                }
                else
                {
                    btnCheckin.Source = "menutopcheckin.png";
                    btnContactUs.Source = "menutopcontactus.png";
                    btnTopProfile.Source = "menutopprofile.png";
                }
                // Only custom apps apply the header and menu colors here; blank color settings
                // leave the current colors unchanged.
                if (CustomSysaNix.CustomSysaNixId > 0 && Settings.SVSettings != null)
                {
                    if (Settings.SVSettings.ColorMenuBG.Trim() != "")
                    {
                        absLayout.BackgroundColor = Color.FromArgb(Settings.SVSettings.ColorMenuBG);
                    }
                    if (Settings.SVSettings.ColorHeaderBG.Trim() != "")
                    {
                        // A header color of "ffffff", after trimming and in any case, is swapped
                        // for the fixed color "4c4d4d" on the navigation bar; any other value is
                        // used as given.
                        if (Settings.SVSettings.ColorHeaderBG.Trim().ToLower() == "ffffff") { App.NavModal.BarBackgroundColor = Color.FromArgb("4c4d4d"); }
                        else { App.NavModal.BarBackgroundColor = Color.FromArgb(Settings.SVSettings.ColorHeaderBG); }
                    }
                    if (Settings.SVSettings.ColorHeaderText.Trim() != "")
                    {
                        App.NavModal.BarTextColor = Color.FromArgb(Settings.SVSettings.ColorHeaderText);
                    }
                }
                PopupSpecialMessage();
            }
        }

        /// <summary>
        /// Relies on ParentPage being a LoaderPage. The loader is told what to show before this
        /// modal is popped.
        /// </summary>
        private async void ShowAppDisabledPage()
        {
            var thisLoader = (this.ParentPage as LoaderPage);
            thisLoader.ShowAppDisabledPage();
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Passes the loaded theme settings to the loader's download task, then pops this modal.
        /// </summary>
        private async void PopToLoader()
        {
            var thisLoader = (this.ParentPage as LoaderPage);
            thisLoader.RunDownloadTask(themeSetting);
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Replaces the logo and icon sources with images saved in the local database, matched by
        /// placement id. It then hides check-in if configured and moves the remaining top-bar items
        /// to the end.
        /// </summary>
        private async void SetupCustomButtonImages()
        {
            var customImages = await database.GetAllCustomImages();
            if (customImages != null && customImages.Count() > 0)
            {
                foreach (var image in customImages)
                {
                    // Images of 10 bytes or fewer are skipped and keep their file-based source.
                    if (image.ImageBytes != null && image.ImageBytes.Length > 10)
                    {
                        // Each source opens a new MemoryStream over the bytes whenever it loads,
                        // so the image can be reloaded without reusing a spent stream.
                        if (image.ImagePlacementId == (int)ImagePlacement.logo) { imgLogo.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menuAppts) { btnAppointments.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menuloyalty) { btnLoyalty.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menubios) { btnEmployeeBios.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menuevents) { btnEvents.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menugallery) { btnImageGallery.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menugift) { btnGiftSales.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menureferfriend) { btnReferral.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menureviews) { btnReviews.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menuservices) { btnServices.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menuspecial) { btnSpecials.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                        else if (image.ImagePlacementId == (int)ImagePlacement.menuspin) { btnSpinAndWin.Source = ImageSource.FromStream(() => new MemoryStream(image.ImageBytes)); }
                    }
                }
            }
            btnCheckin.IsVisible = !Settings.SVSettings.HideCheckin;
            if(!btnCheckin.IsVisible && !btnContactUs.IsVisible) { btnProfile.HorizontalOptions = LayoutOptions.EndAndExpand; }
            else if(!btnCheckin.IsVisible) { btnContactUs.HorizontalOptions = LayoutOptions.EndAndExpand; }
        }

        /// <summary>
        /// If no client is logged in, tries a silent login with the credentials saved in the local
        /// database, sending the username trimmed and lowercased and the password only trimmed.
        /// </summary>
        private async void SetupIsLoggedInUser()
        {
            if (Settings.loggedInClient == null || Settings.loggedInClient.Gid == "")
            {
                // go attempt a login attempt from sqlite
                database = new Database();
                //  grab the login info for attempting a login
                SVLogin thisLogin = await database.GetLoginInfo();
                if (thisLogin != null && thisLogin.Username != "" && thisLogin.Password != "")
                {
                    await Settings.AttemptLogin(this, thisLogin.Username.Trim().ToLower(), thisLogin.Password.Trim());
                }
            }
        }

        async void btnAppointments_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens pageType for a logged-in client. Without one, it first tries the saved credentials
        /// and opens the page directly only when AttemptLogin returns an empty string; any other
        /// result, or missing credentials, pushes LoginPage with the target type. pageType must be
        /// a ContentPage with a public parameterless constructor, because Activator creates it.
        /// </summary>
        private async void LoginAndOpenPage(Type pageType)
        {
            if (Settings.loggedInClient == null || Settings.loggedInClient.Gid == "")
            {
                // go attempt a login attempt from sqlite
                database = new Database();
                //  grab the login info for attempting a login
                SVLogin thisLogin = await database.GetLoginInfo();
                var requireLogin = true;
                if (thisLogin != null && thisLogin.Username != "" && thisLogin.Password != "")
                {
                    if (await Settings.AttemptLogin(this, thisLogin.Username.Trim().ToLower(), thisLogin.Password.Trim()) == "")
                    {
                        requireLogin = false;
                        var toPage = Activator.CreateInstance(pageType);
                        PushTo((ContentPage)toPage);
                    }
                }
                if (requireLogin)
                {
                    await Navigation.PushAsync(new LoginPage(this, pageType));
                }
            }
            else
            {
                var toPage = Activator.CreateInstance(pageType);
                PushTo((ContentPage)toPage);
            }
        }

        /// <summary>
        /// Pushes a page onto the navigation stack; public so other pages can call it.
        /// </summary>
        public async void PushTo(ContentPage page)
        {
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// With one location it asks for confirmation and opens an email to that location. With
        /// several, it lists them and emails the one whose label matches the choice. With no
        /// locations it does nothing.
        /// </summary>
        private async void EmailButtonPressed()
        {
            if (Settings.salonLocations.Count == 1)
            {
                var confirmEmail = await DisplayAlert("Confirm", "Email Now?", "OK", "Cancel");
                if (confirmEmail == true)
                {
                    var message = new EmailMessage
                    {
                        BodyFormat = EmailBodyFormat.PlainText,
                        To = new List<string> { Settings.salonLocations[0].Email }
                    };
                    if (Email.Default.IsComposeSupported)
                    {
                        await Email.Default.ComposeAsync(message);
                    }
                    else
                    {
                        await DisplayAlert("Warning", "This action is not allowed on this device type", "OK");
                    }
                }
            }
            else if (Settings.salonLocations.Count > 1)
            {
                List<string> locationList = new List<string>();
                foreach (var thisLocation in Settings.salonLocations)
                {
                    // Each label is "Address, City, State", each part trimmed; the same text is
                    // rebuilt below to find the chosen location.
                    locationList.Add(thisLocation.Address.Trim() + ", " + thisLocation.City.Trim() + ", " + thisLocation.State.Trim());
                }
                var whichLocation = await DisplayActionSheet("Which location do you want to email?", "Close", null, locationList.ToArray());
                // Close or any text that matches no label finds no location, so nothing opens.
                if (whichLocation != "")
                {
                    foreach (var thisLocation in Settings.salonLocations)
                    {
                        // If two locations share a label, the first match is used. The method
                        // returns only after a successful compose; on unsupported devices the
                        // warning shows and the loop goes on.
                        if (whichLocation == thisLocation.Address.Trim() + ", " + thisLocation.City.Trim() + ", " + thisLocation.State.Trim())
                        {
                            var message = new EmailMessage
                            {
                                BodyFormat = EmailBodyFormat.PlainText,
                                To = new List<string> { thisLocation.Email }
                            };
                            if (Email.Default.IsComposeSupported)
                            {
                                await Email.Default.ComposeAsync(message);
                                return;
                            }
                            else
                            {
                                await DisplayAlert("Warning", "This action is not allowed on this device type", "OK");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like EmailButtonPressed but dials Phone1 of the chosen location; here the loop
        /// stops after the first matching label whether or not dialing is supported.
        /// </summary>
        private async void CallButtonPressed()
        {
            if (Settings.salonLocations.Count == 1)
            {
                var confirmCall = await DisplayAlert("Confirm", "Call Now?", "OK", "Cancel");
                if (confirmCall == true)
                {
                    if (PhoneDialer.Default.IsSupported)
                        PhoneDialer.Default.Open(Settings.salonLocations[0].Phone1);
                    else
                    {
                        await DisplayAlert("Warning", "This action is not allowed on this device type", "OK");
                    }
                }
            }
            else if (Settings.salonLocations.Count > 1)
            {
                List<string> locationList = new List<string>();
                foreach (var thisLocation in Settings.salonLocations)
                {
                    locationList.Add(thisLocation.Address.Trim() + ", " + thisLocation.City.Trim() + ", " + thisLocation.State.Trim());
                }
                var whichLocation = await DisplayActionSheet("Which location do you want to call?", "Close", null, locationList.ToArray());
                if (whichLocation != "")
                {
                    foreach (var thisLocation in Settings.salonLocations)
                    {
                        if (whichLocation == thisLocation.Address.Trim() + ", " + thisLocation.City.Trim() + ", " + thisLocation.State.Trim())
                        {
                            if (PhoneDialer.Default.IsSupported)
                                PhoneDialer.Default.Open(thisLocation.Phone1);
                            else
                            {
                                await DisplayAlert("Warning", "This action is not allowed on this device type", "OK");
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same location choice as the call and email handlers; the chosen location's
        /// address, city, state and zip are joined into one string.
        /// </summary>
        private async void MapButtonPressed()
        {
            if (Settings.salonLocations.Count == 1)
            {
                var mapAddress = Settings.salonLocations[0].Address + ", " + Settings.salonLocations[0].City + ", " + Settings.salonLocations[0].State + " " + Settings.salonLocations[0].Zipcode;
            }
            else if (Settings.salonLocations.Count > 1)
            {
                List<string> locationList = new List<string>();
                foreach (var thisLocation in Settings.salonLocations)
                {
                    locationList.Add(thisLocation.Address.Trim() + ", " + thisLocation.City.Trim() + ", " + thisLocation.State.Trim());
                }
                var whichLocation = await DisplayActionSheet("Which location would you like to map?", "Close", null, locationList.ToArray());
                if (whichLocation != "")
                {
                    foreach (var thisLocation in Settings.salonLocations)
                    {
                        if (whichLocation == thisLocation.Address.Trim() + ", " + thisLocation.City.Trim() + ", " + thisLocation.State.Trim())
                        {
                            var mapAddress = thisLocation.Address + ", " + thisLocation.City + ", " + thisLocation.State + " " + thisLocation.Zipcode;
                            return;
                        }
                    }
                }
            }
        }

        private string CleanURL(string url)
        {
            var cleanedUp = url;
            if (url != "" && !url.ToLower().Contains("http")) { cleanedUp = "http://" + url; }
            return cleanedUp;
        }

        /// <summary>
        /// A link counts only if it is not null, not empty and not exactly "index.aspx".
        /// </summary>
        private bool IsValidLink(string url)
        {
            return (url != null && url != "" && url != "index.aspx");
        }

        /// <summary>
        /// Builds the profile action sheet from the settings and login state, then opens the chosen
        /// page or logs off.
        /// </summary>
        private async void ProfileGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            List<string> optionList = new List<string>();
            if (!Settings.SVSettings.HideProfile) { optionList.Add("Update Contact Info"); }
            if (!Settings.SVSettings.HideRetail) { optionList.Add("View Retail History"); }
            // Log Off is offered only if a client is logged in when the list is built.
            SetupIsLoggedInUser();
            if (Settings.loggedInClient != null) { optionList.Add("Log Off"); }
            var whatToDo = await DisplayActionSheet("Profile Options", "Close", null, optionList.ToArray());
            if (whatToDo == "Update Contact Info")
            {
                LoginAndOpenPage(typeof(ProfileDetails));
            }
            else if (whatToDo == "View Retail History")
            {
                LoginAndOpenPage(typeof(RetailHistoryPage));
            }
            else if (whatToDo == "Log Off")
            {
                // Log off deletes the saved credentials and the client. For the generic app (id 0)
                // it also clears the site settings, resets the site id to "0" and pops this modal.
                // The notice shows in the finally block even if a step throws.
                database = new Database();
                try
                {
                    database.ClearLoginDetails();
                    Settings.loggedInClient = null;
                    if (CustomSysaNix.CustomSysaNixId == 0)
                    {
                        Settings.SVSettings = null;
                        Settings.salonLocations = null;
                        Settings.SVSiteId = "0";
                        await Navigation.PopModalAsync();
                    }
                }
                finally
                {
                    await DisplayAlert("Info", "You have been logged off.", "OK");
                }
            }
        }
        /// <summary>
        /// Call and Email are always offered; each social link appears only if IsValidLink accepts
        /// it, and links open through CleanURL in the system browser.
        /// </summary>
        private async void ContactGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            List<string> optionList = new List<string>();
            optionList.Add("Call Us");
            optionList.Add("Email Us");
            if (IsValidLink(Settings.SVSettings.SocialWebsite)) { optionList.Add("Visit our Website"); }
            if (IsValidLink(Settings.SVSettings.SocialFacebook)) { optionList.Add("Like us on Facebook"); }
            if (IsValidLink(Settings.SVSettings.SocialTwitter)) { optionList.Add("Follow us on Twitter"); }
            if (IsValidLink(Settings.SVSettings.SocialPinterest)) { optionList.Add("Visit our Pinterest"); }
            if (IsValidLink(Settings.SVSettings.SocialInstagram)) { optionList.Add("Visit our Instagram Page"); }
            var whatToDo = await DisplayActionSheet("Contact Options", "Cancel", null, optionList.ToArray());
            if (whatToDo == "Call Us")
            {
                CallButtonPressed();
            }
            else if (whatToDo == "Email Us")
            {
                EmailButtonPressed();
            }
            else if (whatToDo == "Visit our Website")
            {
                await Browser.OpenAsync(CleanURL(Settings.SVSettings.SocialWebsite), BrowserLaunchMode.SystemPreferred);
            }
            else if (whatToDo == "Like us on Facebook")
            {
                await Browser.OpenAsync(CleanURL(Settings.SVSettings.SocialFacebook), BrowserLaunchMode.SystemPreferred);
            }
            else if (whatToDo == "Follow us on Twitter")
            {
                await Browser.OpenAsync(CleanURL(Settings.SVSettings.SocialTwitter), BrowserLaunchMode.SystemPreferred);
            }
            else if (whatToDo == "Visit our Pinterest")
            {
                await Browser.OpenAsync(CleanURL(Settings.SVSettings.SocialPinterest), BrowserLaunchMode.SystemPreferred);
            }
            else if (whatToDo == "Visit our Instagram Page")
            {
                await Browser.OpenAsync(CleanURL(Settings.SVSettings.SocialInstagram), BrowserLaunchMode.SystemPreferred);
            }
        }
        /// <summary>
        /// Check-in needs a logged-in client, so it goes through LoginAndOpenPage.
        /// </summary>
        private void CheckinGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            LoginAndOpenPage(typeof(CheckInStartPage));
        }
        /// <summary>
        /// IsLoading stays set while the push is awaited, so a second tap during the push is
        /// ignored.
        /// </summary>
        private async void ServiceGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    await Navigation.PushAsync(new ServiceList(this, PageType.Other));
                }
            }
            finally
            {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Appointments, like loyalty, referrals, spin and reviews, need a logged-in client and go
        /// through LoginAndOpenPage.
        /// </summary>
        private void AppointmentsGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    LoginAndOpenPage(typeof(AppointmentBook));
                }
            }
            finally
            {
                IsLoading = false;
            }
        }
        private void LoyaltyGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    LoginAndOpenPage(typeof(LoyaltyPage));
                }
            }
            finally
            {
                IsLoading = false;
            }
        }
        private void ReferralGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    LoginAndOpenPage(typeof(ReferralPage));
                }
            }
            finally
            {
                IsLoading = false;
            }
        }
        private async void SpecialGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    await Navigation.PushAsync(new SpecialsPage());
                }
            }
            finally
            {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Uses the in-app gift store, which needs a login, when UseInternalGiftWindow is set;
        /// otherwise it opens the gift certificate page for Settings.SVWebFolder in the system
        /// browser.
        /// </summary>
        private async void GiftGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // use the native gift store or fall back to the web gift store
            if (Settings.SVSettings.UseInternalGiftWindow)
            {
                LoginAndOpenPage(typeof(GiftSalesPage));
            } else
            {
                await Browser.OpenAsync(CleanURL("https://www.lorravio.com/" + Settings.SVWebFolder + "/GiftCertificatePop.aspx?id=app"), BrowserLaunchMode.SystemPreferred);
            }
        }
        private void SpinGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    LoginAndOpenPage(typeof(SpinAndWin));
                }
            }
            finally
            {
                IsLoading = false;
            }
        }
        private async void EmployeeBioGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    await Navigation.PushAsync(new EmployeeBiosPage());
                }
            }
            finally
            {
                IsLoading = false;
            }
        }
        private async void EventsGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    await Navigation.PushAsync(new EventsPage());
                }
            }
            finally
            {
                IsLoading = false;
            }
        }
        private async void GalleryGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    await Navigation.PushAsync(new PhotoGalleryPage());
                }
            }
            finally
            {
                IsLoading = false;
            }
        }
        private void ReviewsGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoading)
                {
                    IsLoading = true;
                    LoginAndOpenPage(typeof(ReviewPage));
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Shows the current special once per session when it is enabled, has text, and now falls
        /// between its start and end dates. It shows only if the special id is newer than the last
        /// id saved for this user, unless AlwaysPop is set.
        /// </summary>
        private async void PopupSpecialMessage()
        {
            database = new Database();
            if (!Settings.SpecialsAlreadyShown && Settings.salonSpecials != null && Settings.salonSpecials.Enabled && Settings.salonSpecials.Text != "")
            {
                SVLogin thisLogin = await database.GetLoginInfo();
                int lastSpecialInt = 0;
                // An unreadable or missing last id counts as 0, and with no saved login a blank
                // SVLogin is used, so any special with a positive id counts as new.
                if (thisLogin != null) { int.TryParse(thisLogin.LastSpecialId, out lastSpecialInt); }
                else { thisLogin = new SVLogin(); }

                int newSpecialInt = 0;
                int.TryParse(Settings.salonSpecials.Id, out newSpecialInt);

                DateTime startDate;
                // Start or end dates that do not parse become DateTime.MinValue; a bad end date
                // therefore puts now outside the window and the special is never shown.
                DateTime.TryParse(Settings.salonSpecials.Start, out startDate);
                DateTime endDate;
                DateTime.TryParse(Settings.salonSpecials.End, out endDate);

                // Example: saved id 4 and new id 5 pass; after showing, 5 is saved, so the same
                // special does not pop again unless AlwaysPop is set.
                if ((Settings.salonSpecials.AlwaysPop == true) || (lastSpecialInt < newSpecialInt))
                {
                    if (DateTime.Now >= startDate && DateTime.Now <= endDate)
                    {
                        // The alert is not awaited, so the id is saved and the session flag set
                        // while it is still open.
                        DisplayAlert("Special", Settings.salonSpecials.Text, "OK");
                        database.UpdateLastSpecialId(newSpecialInt.ToString());
                        Settings.SpecialsAlreadyShown = true;
                    }
                }
            }
        }
    }
}
