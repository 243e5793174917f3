/*
 * Hosts three bottom-navigation tabs: birth defects, syndromes and examination videos. Each tab
 * swaps its fragment into frameLayoutContainer. The starting tab comes from the TABRESOURCE extra,
 * which is mapped onto one of the three navigation ids. Setting SelectedItemId raises
 * ItemSelected, which is what loads the first fragment. Each tab fragment is created once and
 * reused, and tab switches after the first go on the back stack. OnBackPressed brings the selected
 * navigation item back in line with the fragment actually shown. The GOTOZIKAANOMALIES extra opens
 * a detail fragment on top of the first tab.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Google.Android.Material.BottomNavigation;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Tabs;
using Android.Provider;
using LanleLio.Droid;

namespace LanleLio.Droid
{
    [Activity(Label = "MainTabActivity", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainTabActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Intent extra keys that callers such as MainMenuFragment use to choose the opening tab or
        /// request the anomalies detail.
        /// </summary>
        public static readonly string TABRESOURCE = "tabresourceid";
        public static readonly string GOTOZIKAANOMALIES = "gotozikaanomoalies";

        BottomNavigationView bottomNavigation;
        public AndroidX.Fragment.App.Fragment birthDefectInstance;
        public AndroidX.Fragment.App.Fragment syndromeInstance;
        public AndroidX.Fragment.App.Fragment videoInstance;

        private BirthDefectBabyView birthDefectBabyFragment;
        private SyndromesView congenitalZikaSyndromeFragment;
        private VideoListFragment newbornExaminationVideoFragment;

        /// <summary>
        /// Stays 0 until the first tab loads. LoadFragment uses 0 to keep that first fragment off
        /// the back stack.
        /// </summary>
        public int currentTabResourceId;

        bool gotoZikaAnomalies = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.MainTabLayout);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                SupportActionBar.SetHomeButtonEnabled(false);
            }
           
            bottomNavigation = FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation_jz);
            bottomNavigation.ItemSelected += BottomNavigation_ItemSelected;
            var tabFragmentId = this.Intent.GetIntExtra(TABRESOURCE, Resource.Id.navigation_babies);
            // Accepts ids of inner screens as well as tab ids. For example, syndromesFragment maps
            // to navigation_biology, videosFragment to navigation_activity, and
            // menu_zika_anomalies to navigation_babies. Any other id passes through unchanged, and
            // LoadFragment ignores ids that are not tabs.
            tabFragmentId = tabFragmentId switch { Resource.Id.syndromesTab or Resource.Id.syndromesFragment => Resource.Id.navigation_biology, Resource.Id.videosFragment => Resource.Id.navigation_activity, Resource.Id.menu_observation or Resource.Id.menu_zika_anomalies => Resource.Id.navigation_babies, _ => tabFragmentId };
            gotoZikaAnomalies = this.Intent.GetBooleanExtra(GOTOZIKAANOMALIES, false);


            bottomNavigation.SelectedItemId = tabFragmentId;
            if (gotoZikaAnomalies)
            {
                ICDImage icdImage = new ICDImage();
                icdImage.AnatomyId = 0;
                icdImage.Caption = "";
                icdImage.ICDCode = "";
                icdImage.IDCode = "EVIDENCEOFZIKAINFECTION";
                icdImage.ICDImageName = "";
                icdImage.Reference = "";

                // Runs after SelectedItemId has already committed the tab fragment, so the
                // anomalies detail replaces it on top. It is tagged "SYNDROME" and receives the id
                // of the current top back-stack entry, or 0 when the stack is empty.
                AndroidX.Fragment.App.FragmentTransaction fragmentTransaction = SupportFragmentManager.BeginTransaction();
                fragmentTransaction.AddToBackStack(null);
                var topBackStackEntryId = 0;
                if (SupportFragmentManager.BackStackEntryCount > 0)
                {
                    topBackStackEntryId = SupportFragmentManager.GetBackStackEntryAt(SupportFragmentManager.BackStackEntryCount - 1).Id;
                }

                var syndromeFragment = ZikaAnomaliesAssociatedWithFetalDetailFragment.newInstance(topBackStackEntryId);
                fragmentTransaction.Replace(Resource.Id.frameLayoutContainer, syndromeFragment, "SYNDROME");
                fragmentTransaction.AddToBackStack(null);
                fragmentTransaction.Commit();
            }
        }

        void BottomNavigation_ItemSelected(object sender, Google.Android.Material.Navigation.NavigationBarView.ItemSelectedEventArgs e)
        {
            LoadFragment(e.Item.ItemId);

        }

        /// <summary>
        /// Returns at once when the requested tab is already current, so selecting a tab again
        /// neither rebuilds it nor stacks another transaction.
        /// </summary>
        private void LoadFragment(int id)
        {
            if (currentTabResourceId != id)
            {
                AndroidX.Fragment.App.Fragment fragment = null;
                String tag = "";

                switch (id)
                {
                    case Resource.Id.navigation_babies:
                        // The babies fragment receives the id of the top back-stack entry, or 0
                        // when the stack is empty, but only when it is first created.
                        var topBackStackEntryId = 0;
                        if (SupportFragmentManager.BackStackEntryCount > 0)
                        {
                            topBackStackEntryId = SupportFragmentManager.GetBackStackEntryAt(SupportFragmentManager.BackStackEntryCount - 1).Id;
                        }
                        // Keeping the fragment in a field lets a tab switch reuse the same
                        // instance, so the tab keeps its state; birthDefectInstance points to the
                        // same object.
                        if (birthDefectBabyFragment == null)
                        {
                            birthDefectBabyFragment = BirthDefectBabyView.NewInstance(topBackStackEntryId);
                            birthDefectInstance = birthDefectBabyFragment;
                        }
                        if (birthDefectInstance == null)
                        {
                            birthDefectInstance = BirthDefectBabyView.NewInstance(topBackStackEntryId);
                        }
                        fragment = birthDefectBabyFragment;
                        tag = "BIRTHDEFECT";
                        break;

                    case Resource.Id.navigation_biology:
                        if (SupportFragmentManager.BackStackEntryCount > 0)
                        {
                            topBackStackEntryId = SupportFragmentManager.GetBackStackEntryAt(SupportFragmentManager.BackStackEntryCount - 1).Id;
                        }
                        if (congenitalZikaSyndromeFragment == null)
                        {
                            congenitalZikaSyndromeFragment = SyndromesView.NewInstance();
                            syndromeInstance = congenitalZikaSyndromeFragment;
                        }
                        if (syndromeInstance == null)
                        {
                            syndromeInstance = SyndromesView.NewInstance();
                        }
                        tag = "SYNDROME";
                        fragment = congenitalZikaSyndromeFragment;
                        break;

                    case Resource.Id.navigation_activity:
                        if (newbornExaminationVideoFragment == null)
                        {
                            newbornExaminationVideoFragment = VideoListFragment.NewInstance();
                            videoInstance = newbornExaminationVideoFragment;
                        }
                        if (videoInstance == null)
                        {
                            videoInstance = VideoListFragment.NewInstance();
                        }
                        fragment = newbornExaminationVideoFragment;
                        tag = "EXAMINATIONVIDEO";
                        break;

                }
                // A non-tab id lands here and returns without changing currentTabResourceId.
                if (fragment == null)
                    return;

                // Only switches after the first load go on the back stack, so Back from the
                // opening tab leaves the activity instead of showing an empty container.
                if (this.currentTabResourceId != 0)
                {
                    this.SupportFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.frameLayoutContainer, fragment, tag)
                        .AddToBackStack(null)
                        .Commit();
                }
                else
                {
                    this.SupportFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.frameLayoutContainer, fragment, tag)
                        .Commit();
                }

                this.currentTabResourceId = id;
            }
        }

        /// <summary>
        /// After the base pops the back stack, this maps the fragment now shown to its tab;
        /// anything other than the babies or video fragment counts as biology. currentTabResourceId
        /// is updated before SelectedItemId is set. ItemSelected then reaches LoadFragment with the
        /// same id and does nothing, so no new transaction is pushed.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            var shownTab = SupportFragmentManager.FindFragmentById(Resource.Id.frameLayoutContainer);
            var shownTabId = shownTab == birthDefectBabyFragment ? Resource.Id.navigation_babies : shownTab == newbornExaminationVideoFragment ? Resource.Id.navigation_activity : Resource.Id.navigation_biology;
            if (shownTab != null && shownTabId != bottomNavigation.SelectedItemId)
            {
                this.currentTabResourceId = shownTabId;
            }
            if (this.currentTabResourceId != 0)
            {
                bottomNavigation.SelectedItemId = this.currentTabResourceId;
            }
        }
    }

}
