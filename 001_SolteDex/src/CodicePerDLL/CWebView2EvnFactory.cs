/*
 * Creates one CoreWebView2Environment lazily and hands that same instance to every caller. It
 * passes CUtility.GetPercorsoRuntimeWebView2() as the user-data folder and uses the default
 * browser runtime and options.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CodicePerDLL
{

    public static class CWebView2EvnFactory
    {
        static CoreWebView2Environment _sharedEnvironment;
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public async static Task<CoreWebView2Environment> GetSharedEnvironmentAsync()
        {
            if (_sharedEnvironment != null)
                return _sharedEnvironment;

            await _semaphore.WaitAsync();
            try
            {
                // Checked again under the semaphore because a second caller may have waited at
                // WaitAsync while the first was creating the environment. Without this check both
                // would call CreateAsync.
                if (_sharedEnvironment == null)
                {
                    _sharedEnvironment = await CoreWebView2Environment.CreateAsync
                     (null,
                     SolteDex.Classi.CUtility.GetPercorsoRuntimeWebView2(),
                     null);
                }
                return _sharedEnvironment;

            }
            finally
            {
                _semaphore.Release();
            }

        }
    }


}
