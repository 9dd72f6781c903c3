/*
 * Keeps one SQLite connection for the whole process, opened by the first Database constructed, and
 * stores three kinds of data in it: a single login row, a single theme row, and a table of custom
 * images. Login and theme are read and written as the row with key 1, and the images are filtered
 * by the current site id. Every method does its work at once on the caller's thread and returns an
 * already finished task. A Database must be constructed before any method runs, because only the
 * constructor opens the connection.
 */
using SQLite;

namespace QuadaLix
{
    /// <summary>The app's local store: the login, the last special shown, the theme and the custom menu art.</summary>
    public class Database
    {
        static readonly object sync = new object();
        static SQLiteConnection connection;

        public Database()
        {
            lock (sync)
            {
                // The check sits inside the lock, so only the first constructor opens the file and
                // creates the tables; every later instance shares that connection.
                if (connection == null)
                {
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "QuadaLix.db3");
                    connection = new SQLiteConnection(path);
                    connection.CreateTable<SVLogin>();
                    connection.CreateTable<ThemeSetting>();
                    connection.CreateTable<CustomImage>();
                }
            }
        }

        public Task<SVLogin> GetLoginInfo()
        {
            // When no row with key 1 exists yet, the caller gets a new blank SVLogin and nothing
            // is stored.
            return Task.FromResult(connection.Find<SVLogin>(1) ?? new SVLogin());
        }

        public Task UpdateLoginInfo(SVLogin login)
        {
            connection.InsertOrReplace(login);
            return Task.CompletedTask;
        }

        public void ClearLoginDetails()
        {
            // The existing row is read first, so its other fields, such as LastSpecialId, are kept
            // while only the username and password are blanked.
            SVLogin login = connection.Find<SVLogin>(1) ?? new SVLogin();
            login.Username = "";
            login.Password = "";
            connection.InsertOrReplace(login);
        }

        public Task UpdateLastSpecialId(string specialId)
        {
            SVLogin login = connection.Find<SVLogin>(1) ?? new SVLogin();
            login.LastSpecialId = specialId;
            connection.InsertOrReplace(login);
            return Task.CompletedTask;
        }

        public Task<ThemeSetting> GetThemeSettings()
        {
            return Task.FromResult(connection.Find<ThemeSetting>(1) ?? new ThemeSetting());
        }

        public Task UpdateThemeInfo(ThemeSetting theme)
        {
            connection.InsertOrReplace(theme);
            return Task.CompletedTask;
        }

        public Task<List<CustomImage>> GetAllCustomImages()
        {
            // Only images whose SiteId matches Settings.SVSiteId at the moment of the call are
            // returned.
            return Task.FromResult(connection.Table<CustomImage>().Where(i => i.SiteId == Settings.SVSiteId).ToList());
        }

        public Task UpdateAllCustomImages(List<CustomImage> images)
        {
            // DeleteAll empties the table for every site, not only the current one, before the
            // given list is inserted.
            connection.DeleteAll<CustomImage>();
            connection.InsertAll(images);
            return Task.CompletedTask;
        }
    }
}
