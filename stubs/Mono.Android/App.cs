// Stand-in for Android.App: the activity the device starts and the application's context.
using System;
using Android.OS;

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public Android.Content.Context ApplicationContext => Application.Context;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>What the device calls to start the activity.</summary>
        public void Create(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }

    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// SdkInt is fixed at Q (API 29) here, while on a phone it is the device's own API
            /// level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        /// <summary>The phone's shared storage is the user's home.</summary>
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile));
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        public override string ToString() => AbsolutePath;
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Every permission the manifest asks for is granted on this device.</summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return Android.Content.PM.Permission.Granted;
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Nothing is asked and no result comes back to the activity here, while Android shows the
        /// permission dialog and then calls OnRequestPermissionsResult.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
        }
    }
}
