/*
 * Runs the Manager's file jobs (move, zip extract, age-out of old logs, forced delete) on files
 * made in a fresh temp folder, then checks the results on disk. Each test instance gets its own
 * folder, made in the constructor and deleted recursively in Dispose, so tests never see each
 * other's files. The last test sets global Manager flags to make the background thread take its
 * driver-install branch, and restores the flags it can afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using Xunit;
using static Server.GlobalVariables;

namespace Server.Tests
{
    /// <summary>
    /// The local file jobs on folders made here, and the background thread's BLE driver state,
    /// which on this machine finds no com0com port and starts its install.
    /// </summary>
    [Collection("Manager")]
    public class WindowsHelpersTests : IDisposable
    {
        /// <summary>
        /// The background thread may take a while to reach the driver check, so it is given up to
        /// two minutes.
        /// </summary>
        private const int BACKGROUND_TIMEOUT_MS = 120000;

        /// <summary>
        /// A new GUID per instance, so each test starts with an empty folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "windows-helpers-" + Guid.NewGuid().ToString("N"));

        public WindowsHelpersTests(ConnectedRobot robot)
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Creates any missing parent folders first, so names with subfolders such as
        /// "logs/old.txt" can be written directly.
        /// </summary>
        private string File_in(string name, string text)
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Files_are_moved_extracted_aged_out_and_force_deleted()
        {
            string source = File_in("source.txt", "moved");
            string destination = File_in("destination.txt", "old");
            // With true, the existing destination is overwritten and the source is removed.
            Manager.Move_File(source, destination, true);
            Assert.Equal("moved", File.ReadAllText(destination));
            Assert.False(File.Exists(source));

            string zip = Path.Combine(folder, "templates.zip");
            // The archive is made from the "zipped/a" folder, so its entry sits at the root and
            // lands directly in "extracted".
            ZipFile.CreateFromDirectory(Path.GetDirectoryName(File_in("zipped/a/template.txt", "template")), zip);
            string extracted = Path.Combine(folder, "extracted");
            Manager.Extract_zip_file(zip, extracted);
            Assert.Equal("template", File.ReadAllText(Path.Combine(extracted, "template.txt")));

            string old_log = File_in("logs/old.txt", "old");
            string new_log = File_in("logs/new.txt", "new");
            // Both times are set 10 days back, so the file is past the 7-day limit whichever time
            // the age check reads.
            File.SetCreationTime(old_log, DateTime.Now.AddDays(-10));
            File.SetLastWriteTime(old_log, DateTime.Now.AddDays(-10));
            Manager.Delete_old_log_file(Path.GetDirectoryName(old_log), 7);
            Assert.False(File.Exists(old_log));
            Assert.True(File.Exists(new_log));

            string read_only = File_in("programmer/sub/image.bin", "image");
            // A read-only file two levels down must not stop the recursive delete.
            File.SetAttributes(read_only, FileAttributes.ReadOnly);
            Manager.ForceDeleteDirectory(Path.Combine(folder, "programmer"));
            Assert.False(Directory.Exists(Path.Combine(folder, "programmer")));
        }

        [Fact]
        public void Move_file_keeps_the_source_unless_asked_to_delete_it()
        {
            string source = File_in("source.txt", "kept");
            Manager.Move_File(source, Path.Combine(folder, "copy.txt"), false);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(folder, "copy.txt")));
            Assert.True(File.Exists(source));
        }

        [Fact]
        public void Extracting_over_existing_files_and_aging_a_missing_folder_do_not_throw()
        {
            string zip = Path.Combine(folder, "templates.zip");
            ZipFile.CreateFromDirectory(Path.GetDirectoryName(File_in("zipped/template.txt", "new")), zip);
            // The file already exists before the extract; it must keep "old" without an exception.
            File_in("extracted/template.txt", "old");

            Manager.Extract_zip_file(zip, Path.Combine(folder, "extracted"));
            // A folder that does not exist must not throw.
            Manager.Delete_old_log_file(Path.Combine(folder, "no such folder"), 7);

            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "extracted", "template.txt")));
        }

        [Fact]
        public void Dev_background_pass_finds_no_com0com_port_and_starts_its_install()
        {
            // Saved so the debug-file flag can be restored; the install flag is not restored.
            bool excel_file = Manager.Enable_excel_file;
            // Cleared so the wait below can pass only when the install sets it again.
            Manager.Ble_dongle_driver_install = false;
            Manager.Set_user_type(UserType.Dev);
            try
            {
                // A debug row wakes the background thread (none is queued): no robot traffic.
                Manager.Enable_excel_file = true;
                Manager.Add_new_debug_line_to_excel_file(null);
                // Install_com0com_driver marks its start; cmd.exe is missing, so it ends in its catch.
                ConnectedRobot.Wait_until(() => Manager.Ble_dongle_driver_install, "the com0com install", BACKGROUND_TIMEOUT_MS);
            }
            finally
            {
                // Ble_dongle_driver_install stays set: it keeps the state from installing again.
                Manager.Set_user_type(UserType.Dealer);
                // Restores the debug-file flag saved at the start.
                Manager.Enable_excel_file = excel_file;
            }
        }
    }
}
