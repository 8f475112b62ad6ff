/*
 * Wraps one SQLite file holding profiles, the selected culture and received notifications, with
 * async reads and writes for each. Most methods catch failures and return 0 or null instead of
 * throwing, so callers learn of errors only through those values. Notifications are matched by
 * RefCode: inserts skip a code that is already stored, and deletes remove every row with that
 * code.
 */
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorriRix.Models
{
    public class ProfileDatabase
    {
        private readonly SQLiteAsyncConnection _database;
        public ProfileDatabase(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
            // Waiting makes all three tables exist before the constructor returns, so no later
            // query runs against a missing table.
            _database.CreateTableAsync<Profile>().Wait();
            _database.CreateTableAsync<SelectedCulture>().Wait();
            _database.CreateTableAsync<Notification>().Wait();
        }

        /// <summary>
        /// Returns 1 for an inserted row, and 0 either when the RefCode is already stored or when
        /// the operation fails; a 0 does not tell those cases apart.
        /// </summary>
        public async Task<int> SaveNotificationAsync(Notification model)
        {
            try
            {
                if (await _database.Table<Notification>().Where(x => x.RefCode == model.RefCode).FirstOrDefaultAsync() == null)
                {
                    return await _database.InsertAsync(model);
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }

        public async Task<int> DeleteNotificationByRefCodeAsync(string refCode)
        {
            try
            {
                // Deletes every row with this RefCode and returns how many were removed, or 0 on
                // failure.
                return await _database.Table<Notification>().DeleteAsync(x => x.RefCode == refCode);
            }
            catch
            {
                return 0;
            }
        }

        public async Task<List<Notification>> GetNotificationsAsync()
        {
            try
            {
                return await _database.Table<Notification>().ToListAsync();
            }
            catch
            {
                return null;

            }
        }

        public async Task<Notification> GetNotificationAsync(string refCode)
        {
            try
            {
                // FirstAsync throws when no row matches, and the catch turns that into null.
                return await _database.Table<Notification>().Where(x=>x.RefCode == refCode).FirstAsync();
            }
            catch
            {
                return null;

            }
        }

        public int GetNotificationCount()
        {
            try
            {
                // Blocks the calling thread until the count is read; SetNotificationCount calls it
                // on the main thread.
                return _database.Table<Notification>().CountAsync().Result;
            }
            catch
            {
                return 0;
            }
        }

        //SelectedCulture
        public Task<SelectedCulture> GetCultureAsync()
        {
            try
            {
                // The task is returned without await, so this catch, like the ones in the other
                // methods that return a Task directly, only sees errors raised while building the
                // query. Errors while the query runs reach the awaiting caller.
                return _database.Table<SelectedCulture>().FirstOrDefaultAsync();
            }
            catch
            {
                return null;
            }
        }
        public async Task<int> SetCultureAsync(SelectedCulture culture)
        {
            SelectedCulture resp = await _database.Table<SelectedCulture>().FirstOrDefaultAsync();
            try
            {
                // Treats the culture table as a single-row setting: the first save inserts, and
                // later saves update instead of adding rows.
                if (resp == null)
                {
                    return await _database.InsertAsync(culture);
                }
                else
                {
                    return await _database.UpdateAsync(culture);
                }
            }
            catch
            {
                return 0;
            }
        }

        //Profile
        public Task<List<Profile>> GetProfileAsync()
        {
            try
            {
                return _database.Table<Profile>().ToListAsync();
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Collects every stored ProfileId. An empty table gives an empty list, and a failure gives
        /// null.
        /// </summary>
        public async Task<List<string>> GetProfileIDListAsync()
        {
            try
            {
                List<string> profileIDList = new List<string>();
                List<Profile> resp = await _database.Table<Profile>().ToListAsync();
                foreach (Profile p in resp)
                {
                    profileIDList.Add(p.ProfileId);
                }
                return profileIDList;
            }
            catch
            {
                return null;
            }
        }
        public Task<Profile> GetProfileByNameAsync(string ProfileName)
        {
            try
            {
                return _database.Table<Profile>().Where(i => i.ProfileName == ProfileName).FirstOrDefaultAsync();
            }
            catch
            {
                return null;
            }
        }
        public Task<Profile> GetProfileByProfileIDAsync(string ProfileID)
        {
            try
            {
                return _database.Table<Profile>().Where(i => i.ProfileId == ProfileID).FirstOrDefaultAsync();
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Upserts by ProfileId, updating an existing row or inserting a new one, and returns the
        /// affected row count, or 0 on failure.
        /// </summary>
        public async Task<int> SaveProfileAsync(Profile profile)
        {
            try
            {
                    var existingPerson = await _database.Table<Profile>().Where(x => x.ProfileId == profile.ProfileId).FirstOrDefaultAsync();

                    if (existingPerson != null)
                    {
                        return await _database.UpdateAsync(profile);
                    }
                    else
                    {
                        return await _database.InsertAsync(profile);
                    }
            }
            catch
            {
                return 0;
            }
        }

        public Task<int> DeleteProfileAsync(Profile profile)
        {
            try
            {
                // Deletes the row whose primary key equals this profile's ProfileId.
                return _database.DeleteAsync(profile);
            }
            catch
            {
                return null;
            }
        }
    }
}
