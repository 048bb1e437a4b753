/*
 * Checks that Settings writes Persistable objects to a file under a name and reads them back into
 * existing instances. Each case saves with one Settings, persists, then fills a second Settings
 * from the file and loads into a fresh object, so nothing passes between them except through the
 * file. The cases cover round trips in SOAP and Binary, stored objects holding types beyond plain
 * values, and a missing file.
 */
using System;
using System.Collections;
using System.IO;
using Eltalor;
using Xunit;

namespace Tests
{
    public enum Speed { Auto, Slow, Fast }

    [Serializable]
    [Persistable]
    public class RecentEntry
    {
        public string Path;
        public Speed Rate;
    }

    [Persistable]
    public class StoredSettings
    {
        public string Target;
        public bool FastLoad;
        public Speed Rate;
        public RecentEntry[] RecentList = new RecentEntry[0];
    }

    [Persistable]
    public class ListSettings
    {
        public string Target = "core";
        public ArrayList List = new ArrayList();
    }

    public class SettingsTests
    {
        public static StoredSettings RoundTrip(SettingsFormat format)
        {
            // GetTempFileName creates the file up front, and the finally block removes it even
            // when a save or load throws.
            string file = Path.GetTempFileName();
            try
            {
                Settings s = new Settings() { Format = format };
                // The nested RecentEntry array checks that arrays of persistable objects, and the
                // enum values inside them, survive along with the top-level fields.
                s.Save("Settings", new StoredSettings { Target = "core", FastLoad = true, Rate = Speed.Fast,
                    RecentList = new[] { new RecentEntry { Path = "/tmp/a.bin", Rate = Speed.Slow } } });
                s.Persist(file);

                StoredSettings back = new StoredSettings();
                Settings r = new Settings() { Format = format };
                r.Fill(file);
                r.Load("Settings", back);
                return back;
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SettingsReadBackAfterPersistAndFill()
        {
            foreach (SettingsFormat format in new[] { SettingsFormat.SOAP, SettingsFormat.Binary })
            {
                StoredSettings back = RoundTrip(format);
                Assert.Equal("core", back.Target);
                Assert.True(back.FastLoad);
                Assert.Equal(Speed.Fast, back.Rate);
                Assert.Equal("/tmp/a.bin", back.RecentList[0].Path);
                Assert.Equal(Speed.Slow, back.RecentList[0].Rate);
            }
        }

        [Fact]
        public void FillBindsNoTypeBeyondPlainValues()
        {
            string file = Path.GetTempFileName();
            try
            {
                foreach (SettingsFormat format in new[] { SettingsFormat.SOAP, SettingsFormat.Binary, SettingsFormat.Xml })
                {
                    Settings s = new Settings() { Format = format };
                    s.Save("Settings", new ListSettings());
                    s.Persist(file);
                    Settings r = new Settings() { Format = format };
                    r.Fill(file);
                    // Target is preset to kept and List to null so the load can be seen to change
                    // neither: the saved ArrayList makes the whole stored object be refused, in
                    // all three formats.
                    ListSettings back = new ListSettings { Target = "kept", List = null };
                    r.Load("Settings", back);
                    Assert.Equal("kept", back.Target);
                    Assert.Null(back.List);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FillOnMissingFileGivesEmptySettings()
        {
            // A fresh GUID name gives a path that no file holds, and File.Delete in the finally
            // block does not throw when the file is absent.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                Settings s = new Settings();
                s.Fill(file);
                StoredSettings back = new StoredSettings { Target = "kept" };
                // Loading a name that the empty settings lack leaves the target's fields as they
                // were.
                s.Load("Settings", back);
                Assert.Equal("kept", back.Target);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
