/*
 * Keeps a width and height per web address in the shared settings' browser size collection, keyed
 * by the address without query or fragment so variants of one page share an entry. Only UpdateSize
 * marks a change, and CompleteTracking saves the settings only after one.
 */
using System;

using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients
{
    public class WebBrowserSizeTracker : IWebBrowserSizeTracker
    {
        private readonly ISharedSettingsClient settingsClient;
        private readonly WebBrowserSizeCollection sizes;

        private bool sizesChanged;

        public WebBrowserSizeTracker(ISharedSettingsClient settingsClient)
        {
            this.settingsClient = settingsClient ?? throw new ArgumentNullException("settingsClient");
            this.sizes = this.settingsClient.BrowserSizes;
        }

        public void UpdateSize(Uri url, double width, double height)
        {
            url = GetReducedUrl(url);

            // Removing any existing entry first lets the new size replace it.
            RemoveSize(url);

            this.sizes.Add(new WebBrowserSize(url, width, height));

            this.sizesChanged = true;
        }

        public (double Width, double Height) GetSize(Uri url)
        {
            url = GetReducedUrl(url);

            if (this.sizes.Contains(url))
            {
                var size = this.sizes[url];

                return (size.Width, size.Height);
            }
            else
            {
                // (0, 0) means no stored size; there is no separate found flag.
                return (0, 0);
            }
        }

        public void ClearSize(Uri url)
        {
            url = GetReducedUrl(url);

            RemoveSize(url);
        }

        public void CompleteTracking()
        {
            // The flag is never reset, so every later call saves again.
            if (this.sizesChanged)
            {
                this.settingsClient.Save();
            }
        }

        private void RemoveSize(Uri url)
        {
            if (this.sizes.Contains(url))
            {
                this.sizes.Remove(url);
            }
        }

        private static Uri GetReducedUrl(Uri url)
        {
            var builder = new UriBuilder(url)
            {
                Query = string.Empty,
                Fragment = string.Empty
            };

            return builder.Uri;
        }
    }
}
