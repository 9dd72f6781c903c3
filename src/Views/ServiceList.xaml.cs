/*
 * Shows a list of services grouped into department sections, filtered by the search bar, and hands
 * a picked service back to the page that opened it. SetupServices is the one rebuild path: the
 * constructor and both search handlers call it, and after the first fetch it reuses
 * fullServiceList, so later calls only filter and regroup. The header and row handlers colour the
 * list from Settings.SVSettings and give rows alternating backgrounds.
 */
using OBRERIX;
using System.Collections.Generic;
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace QuadaLix
{
    public partial class ServiceList : ContentPage
    {
        /// <summary>
        /// Cache of every fetched service. While it stays empty, each SetupServices call fetches
        /// again, including after a fetch that returned nothing.
        /// </summary>
        List<ServiceRecord> fullServiceList = new List<ServiceRecord>();
        ContentPage CallingPage;
        PageType PageType;
        public ServiceList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts at FFFFFF, so the first row bound gets eaeeef, the next FFFFFF, and so on.
        /// </summary>
        string lastColor = "FFFFFF";
        public ServiceList(ContentPage callingPage, PageType pageType)
        {
            InitializeComponent();
            Title = "Service List";
            CallingPage = callingPage;
            PageType = pageType;
            SetupServices();
        }
        /// <summary>
        /// Filters and groups from the cache on every call, so the search text is reapplied even
        /// when nothing is fetched.
        /// </summary>
        async void SetupServices()
        {
            try
            {
                if (fullServiceList.Count == 0)
                {
                    loadingPanel.IsRunning = true;
                    var serviceList = await WebRequests.GetServiceList("");
                    serviceList = serviceList.OrderBy(service => service.Department).ThenBy(service => service.Description).ToList();
                    fullServiceList = serviceList;
                }
                List<ServiceDepartment> departments = new List<ServiceDepartment>();

                // Case-insensitive substring match on Description. A null search text becomes "",
                // which matches every record.
                var filteredServiceList = fullServiceList.Where(x => x.Description.ToLower().Contains(searchBar.Text != null ? searchBar.Text.ToLower() : "")).ToList();
                filteredServiceList = filteredServiceList.OrderBy(service => service.Department).ThenBy(service => service.Description).ToList();

                foreach (var service in filteredServiceList)
                {
                    service.PriceHidden = Settings.SVSettings.HideServicePrices;
                    // Department names are upper-cased here and at grouping, so "Hair" and "HAIR"
                    // land in the same section.
                    if (departments.Find(x => x.Department.Equals(service.Department.ToUpper())) == null)
                    {
                        var serviceDepartment = new ServiceDepartment(service.Department.ToUpper());

                        serviceDepartment.PriceHidden = Settings.SVSettings.HideServicePrices;
                        departments.Add(serviceDepartment);
                    }
                }

                List<ServiceGroup> services = new List<ServiceGroup>();

                foreach (var dept in departments)
                {
                    // The last argument is the inverse of HideServicePrices.
                    var department = new ServiceGroup(dept.Gid, dept.Department, dept.DepartmentShort, !Settings.SVSettings.HideServicePrices);
                    foreach (var s in filteredServiceList.Where(p => p.Department.ToUpper() == dept.Department.ToUpper()))
                    {
                        department.Add(s);
                    }
                    services.Add(department);
                }


                // Also assigns when the filter matched nothing but the cache is loaded, so a
                // search with no hits empties the list. ItemsSource is left unchanged only when
                // nothing has been loaded.
                if (services.Count > 0 || fullServiceList.Count > 0)
                {
                    ListView.ItemsSource = services;
                }
            }
            finally
            {
                // Stops the spinner even if the fetch throws.
                loadingPanel.IsRunning = false;
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null && CallingPage != null)
            {
                // Only an AppointmentBook caller gets the chosen service's Gid and Description
                // before the page is popped. Other callers get nothing.
                if (PageType == PageType.AppointmentBook)
                {
                    ((AppointmentBook)CallingPage).SetService(((ServiceRecord)e.SelectedItem).Gid, ((ServiceRecord)e.SelectedItem).Description);
                    Navigation.PopAsync(true);
                }
            }
            // Clearing the selection raises this event again with null, which the check above
            // ignores, and lets the same row be tapped again.
            ListView.SelectedItem = null;
        }

        private void HeaderView_ChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element.GetType() == typeof(AbsoluteLayout))
            {
                // A blank colour setting keeps the default background.
                if (Settings.SVSettings.Color1.Trim() != "")
                    (e.Element as AbsoluteLayout).BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
            }
        }

        private void headerCellLayout_ChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element.GetType() == typeof(Label))
            {
                if (Settings.SVSettings.ColorButtonText.Trim() != "")
                    (e.Element as Label).TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
            }
        }

        private void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            SetupServices();
        }

        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilds whenever the text differs, so the filter updates as the user types.
            if (e.OldTextValue != e.NewTextValue || (e.OldTextValue != "" && e.NewTextValue.Trim() == ""))
            {
                SetupServices();
            }
        }

        private void AbsoluteLayout_BindingContextChanged(object sender, EventArgs e)
        {
            (sender as AbsoluteLayout).BackgroundColor = Color.FromHex(lastColor == "eaeeef" ? "FFFFFF" : "eaeeef");
            lastColor = lastColor == "eaeeef" ? "FFFFFF" : "eaeeef";
        }
    }
}
