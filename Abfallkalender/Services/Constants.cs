using System;
using System.IO;
 using SQLite;
namespace Abfallkalender.Services
{


public static class Constants
{
    public const string DatabaseFilename = "addresses.db3";

    /// <summary>
    /// ReadWrite plus Create opens the file and creates it on first run. SharedCache lets
    /// connections in the process share one cache.
    /// </summary>
    public const SQLiteOpenFlags Flags =
        // open the database in read/write mode
        SQLiteOpenFlags.ReadWrite |
        // create the database if it doesn't exist
        SQLiteOpenFlags.Create |
        // enable multi-threaded database access
        SQLiteOpenFlags.SharedCache;

    public static string DatabasePath
    {
        get
        {
            // The database file lives in the app's local data folder. Every read of this property
            // builds the same path.
            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(basePath, DatabaseFilename);
        }
    }
}
}
