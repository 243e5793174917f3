/*
 * Switches the shifting animation of a Material bottom navigation bar on or off through its first
 * child, the menu view. A private flag is set by Java reflection, each item gets its own shifting
 * flag and its checked state reapplied, and the menu view is then refreshed. Any exception is
 * caught and ignored, so a different view tree leaves the bar unchanged.
 */
using System;

using Android.App;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;

using Google.Android.Material.BottomNavigation;
using Java.Lang.Reflect;


namespace LanleLio.Droid
{
    public static class BottomNavigationViewUtils
    {
        public static void SetShiftMode(this BottomNavigationView bottomNavigationView, bool enableShiftMode, bool enableItemShiftMode)
        {
            try
            {
                var menuView = bottomNavigationView.GetChildAt(0) as BottomNavigationMenuView;
                if (menuView == null)
                {
                    return;
                }
                try
                {
                    // If this field lookup fails, the inner catch skips only this step and the
                    // loop over the items still runs.
                    var shiftMode = menuView.Class.GetDeclaredField("mShiftingMode");
                    shiftMode.Accessible = true;
                    shiftMode.SetBoolean(menuView, enableShiftMode);
                    shiftMode.Accessible = false;
                    shiftMode.Dispose();
                }
                catch (Exception) { }

                for (int i = 0; i < menuView.ChildCount; i++)
                {
                    var itemView = menuView.GetChildAt(i) as BottomNavigationItemView;
                    if (itemView != null)
                    {
                        itemView.SetShifting(enableItemShiftMode);
                        itemView.SetChecked(itemView.ItemData.IsChecked);
                    }
                }
                menuView.UpdateMenuView();
            }
            catch (Exception) { }
        }
    }
}
