/*
 * Reads the installed Android package's version name and version code and formats them as "name
 * (Build code)".
 */
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace CyvaTra.Helpers;

public static class VersionHelper
{
    public static string GetAppVersion()
    {
        var context = Android.App.Application.Context;
        var packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        return $"{packageInfo.VersionName} (Build {packageInfo.VersionCode})";
    }
}
