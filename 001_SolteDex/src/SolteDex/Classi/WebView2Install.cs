/*
 * Builds an InstallInfo from the WebView2 runtime version string; a failed lookup gives an empty
 * version, which InstallInfo reports as NotInstalled.
 */
using System;
using Microsoft.Web.WebView2.Core;

namespace SolteDex.Classi;

public static class WebView2Install
{
    public static InstallInfo GetInfo()
    {
        return new(
            version: GetWebView2Version());
    }

    private static string GetWebView2Version()
    {
        try
        {
            return CoreWebView2Environment.GetAvailableBrowserVersionString();
        }
        catch (Exception)
        {
            return "";
        }
    }
}
