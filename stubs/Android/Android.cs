// Stands in for Mono.Android: Activity with its attribute, Bundle and ResourceIdManager.
using System;

namespace Android.OS
{
    /// <summary>Saved instance state; the stand-in never saves any, so OnCreate gets null.</summary>
    public class Bundle { }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Resource ids keep the values compiled into Resource.designer.cs.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    /// <summary>An activity's lifecycle; the launcher calls the Perform* methods in Android's order.</summary>
    public class Activity
    {
        public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        public virtual void OnBackPressed() { }
    }
}
