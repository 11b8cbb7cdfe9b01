/*
 * Runs AppDB against a fresh temporary folder holding a three-link Start Menu and an empty db
 * folder. The constructor builds that folder, points the registry value AppDBPath at db and
 * STARTMENU at the fake menu. Each test gets a new catalogue by clearing AppDB's private static
 * instance before calling GetInstance, as a restarted program would. Dispose clears the instance
 * again, restores STARTMENU, disposes the KeptKey and deletes the folder. Because xUnit builds a
 * new class instance for every test, each test runs in its own folder.
 */
using System;
using System.IO;
using System.Reflection;
using ThrottleLibrary.Componentes.AppDB;
using Xunit;

namespace Tests
{
    /// <summary>The app catalogue over an empty AppDBPath folder and a Start Menu of .lnk files.</summary>
    public class AppDBTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes. That makes a folder name unique to
        /// this test instance, so tests never share files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "appdb" + Guid.NewGuid().ToString("N"));
        readonly string startMenu;
        /// <summary>
        /// Read before the constructor overwrites it, so Dispose can put it back. If it was unset,
        /// this is null, and setting null removes the variable again.
        /// </summary>
        readonly string oldStartMenu = Environment.GetEnvironmentVariable("STARTMENU");
        readonly KeptKey kept = new KeptKey(@"Software\ThrottleLauncher");

        public AppDBTests()
        {
            startMenu = Path.Combine(dir, "Start Menu");
            // This one call also creates Games, so the three links sit at depths 0, 1 and 2 below
            // the menu.
            Directory.CreateDirectory(Path.Combine(startMenu, "Games", "Cards"));
            // The links are empty files. The tests only check the apps and categories derived from
            // where the files lie.
            File.WriteAllText(Path.Combine(startMenu, "Notes.lnk"), "");
            File.WriteAllText(Path.Combine(startMenu, "Games", "Mines.lnk"), "");
            File.WriteAllText(Path.Combine(startMenu, "Games", "Cards", "Solitaire.lnk"), "");
            Directory.CreateDirectory(Path.Combine(dir, "db"));
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher", "AppDBPath", Path.Combine(dir, "db"));
            Environment.SetEnvironmentVariable("STARTMENU", startMenu);
        }

        public void Dispose()
        {
            // Clears the static instance so a later test in the same process does not reuse a
            // catalogue whose folder is about to be deleted.
            Start(false);
            Environment.SetEnvironmentVariable("STARTMENU", oldStartMenu);
            kept.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>A new start of the catalogue, as a new process of a program gets.</summary>
        static AppDB Start(bool create = true)
        {
            // Sets the private static field to null by reflection. If that field is renamed,
            // GetField returns null and this line throws NullReferenceException.
            typeof(AppDB).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return create ? AppDB.GetInstance() : null;
        }

        [Fact]
        public void FirstStartImportsTheStartMenuIntoItsCategories()
        {
            AppDB db = Start();
            Assert.True(File.Exists(Path.Combine(dir, "db", "Apps.xml")));
            Assert.True(Directory.Exists(Path.Combine(dir, "db", "Links")));
            Assert.True(Directory.Exists(Path.Combine(dir, "db", "Pngs")));
            // One app per .lnk file. The lookups below show that link apps are keyed by the link's
            // full path.
            Assert.Equal(3, db.apps.Count);
            foreach (App app in db.apps.Values)
            {
                Assert.True(app.Imported);
                Assert.True(app.Used);
            }
            // The category is the link's folder below the menu, joined with "/". Notes.lnk lies at
            // the top, so its category is "" and Solitaire's is "Games/Cards".
            Assert.Equal("", db.apps[Path.Combine(startMenu, "Notes.lnk")].GetPlainCategories());
            Assert.Equal("Games/Cards", db.apps[Path.Combine(startMenu, "Games", "Cards", "Solitaire.lnk")].GetPlainCategories());
            // "all" holds every app. Inside a category, apps are keyed by name ("Mines"), not by
            // path.
            Assert.Equal(3, db.GetCategory("all").apps.Count);
            Assert.True(db.GetCategory("Games").apps["Mines"] is App);
            Assert.True(db.GetCategory("Games/Cards").apps["Solitaire"] is App);
        }

        [Fact]
        public void NextStartDropsTheAppOfADeletedLink()
        {
            Start();
            File.Delete(Path.Combine(startMenu, "Games", "Mines.lnk"));
            // The second start reads the menu again after the deletion, so Mines is gone from both
            // the apps and the categories.
            AppDB db = Start();
            Assert.Equal(2, db.apps.Count);
            Assert.False(db.apps.ContainsKey(Path.Combine(startMenu, "Games", "Mines.lnk")));
            Assert.False(db.GetCategory("all").apps.ContainsKey("Mines"));
            Assert.True(db.GetCategory("Games/Cards").apps["Solitaire"] is App);
        }

        [Fact]
        public void AddedAppIsThereAfterTheNextStartAndAnotherWithItsExecIsRefused()
        {
            AppDB db = Start();
            App app = new App();
            app.Name = "Browser";
            app.Exec = "/usr/bin/browser";
            app.Categories = "Internet";
            Assert.True(db.addApp(app));
            // Without save, the next Start would not see the added app.
            db.save();

            db = Start();
            App copy = new App();
            copy.Name = "Other";
            copy.Exec = "/usr/bin/browser";
            // Refused because of the same Exec, even under another name. The first app, keyed by
            // its Exec, is kept.
            Assert.False(db.addApp(copy));
            Assert.Equal("Browser", db.apps["/usr/bin/browser"].GetName());
            Assert.True(db.GetCategory("Internet").apps["Browser"] is App);

            // A file that cannot be read is kept beside the one the start writes over it.
            string file = Path.Combine(dir, "db", "Apps.xml");
            // Appending "<app" after the root element makes Apps.xml malformed.
            File.AppendAllText(file, "<app");
            Start();
            Assert.Contains("/usr/bin/browser", File.ReadAllText(file + ".bak"));
        }

        [Fact]
        public void UpdateChangesRaisesChangedOnlyAfterTheFileWasWritten()
        {
            AppDB db = Start();
            int changes = 0;
            db.Changed += () => changes++;
            db.UpdateChanges();
            Assert.Equal(0, changes);
            // Moves the app folder's write time a minute past now, so it differs from any time
            // taken at start. The first call after it raises Changed and the second finds nothing
            // new: the count goes 0, then 1, and stays at 1.
            File.SetLastWriteTime(db.GetAppDir(), DateTime.Now.AddMinutes(1));
            db.UpdateChanges();
            db.UpdateChanges();
            Assert.Equal(1, changes);
        }
    }
}
