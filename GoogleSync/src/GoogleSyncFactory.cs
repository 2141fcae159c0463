/*
 * Hands out one shared GoogleSync instance, creating it on the first request.
 */
using Google.GData.Client;
using Google.GData.Calendar;
using Google.GData.Extensions;
using seltaRenInterface;

namespace GoogleSync
{
    public static class GoogleSyncFactory
    {
        /// <summary>
        /// Null until the first GetGoogleSync call; after that, both overloads return this same
        /// object.
        /// </summary>
        private static GoogleSync googleSync;

        public static GoogleSync GetGoogleSync()
        {
            if (googleSync == null)
            {
                googleSync = new GoogleSync();                
            }
            
            return googleSync;
        }
        public static GoogleSync GetGoogleSync(string user, string pass)
        {
            if (googleSync == null)
            {
                googleSync = new GoogleSync(user,pass);
            }
            else
            {
                // When the instance already exists, the credentials are overwritten in place, so
                // every holder of the shared object sees the new account.
                googleSync.userAccount = user;
                googleSync.userPassword = pass;
            }
            return googleSync;
        }



    }
}
