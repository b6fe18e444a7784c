/*
 * Asks a server for the latest version number once every 25 to 35 days and runs a callback when
 * that version is newer than the running one.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ViSTATIONServerEdition
{
    class SoftwareUpdate
    {
        public SoftwareUpdate() 
        {
        }

        public delegate void cbSoftwareUpdateAvalaible();

        public void Initialize(string appVersion, cbSoftwareUpdateAvalaible onSoftwareUpdateAvailable)
        {
            var random = new Random(Guid.NewGuid().GetHashCode());

            int secondsOfDay = 24 * 60 * 60;

            // The interval is in seconds, from 2,160,000 (25 days) up to just under 3,024,000 (35
            // days), and is redrawn on each call.
            int randomCheckIntervall = random.Next(25 * secondsOfDay, 35 * secondsOfDay);

            DateTime timeNow = DateTime.Now;
            DateTime timeLastCheck = DateTime.Parse(Preferences.SWUpdateLastCheck);
            DateTime timeNextCheck = timeLastCheck.AddSeconds(randomCheckIntervall);

            if (timeNow > timeNextCheck)
            {
                // The check time is saved before the request, so a failed fetch still waits a full
                // interval before the next attempt.
                Preferences.SWUpdateLastCheck = timeNow.ToString("o");
                CheckForSWUpdate(appVersion, onSoftwareUpdateAvailable);
            }
        }

        private async Task<string> GetAsync(string uri)
        {
            try
            {
                var httpClient = new HttpClient();
                // try to fetch version-info
                return await httpClient.GetStringAsync(uri);
            }
            catch (Exception)
            {
                // Any failure, including a non-success status from GetStringAsync, yields null,
                // which CheckForSWUpdate treats as no update.
                return null;
            }
        }

        private async void CheckForSWUpdate(string appVersion, cbSoftwareUpdateAvalaible onSoftwareUpdateAvailable)
        {
            string vistationVersion = await GetAsync("http://vendor.example/vistation/windows_vistation.info");
            if (vistationVersion != null)
            {
                // Versions are compared as numbers, not strings: a server answer of 1.10.0 beats
                // an app version of 1.9.0.0. Text that cannot be parsed is ignored.
                if (Version.TryParse(vistationVersion.Trim(), out Version serverVersion) && serverVersion > new Version(appVersion))
                {
                    onSoftwareUpdateAvailable();
                }
            }
        }
    }
}
