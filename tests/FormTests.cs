/*
 * Tests the screenshot helper and the save-data picker dialog on real WinForms objects. Each test
 * works in a folder with a GUID name and deletes that folder in a finally block, even when an
 * assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valvanix.BasecampBugReporter;
using Xunit;

namespace Valvanix.Tests
{
    public class FormTests
    {
        [Fact]
        public void TakeScreenshotSavesAPngOfTheForm()
        {
            // The GUID suffix gives a unique folder under Saved Games, so the recursive delete
            // removes only what this test created.
            string appName = "ScreenshotTest" + Guid.NewGuid().ToString("N");
            string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Saved Games", appName);
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(10, 20), Size = new Size(300, 200) })
            {
                form.Show();
                // Showing the form and pumping messages gives it real on-screen bounds and paints
                // it before the capture.
                Application.DoEvents();
                try
                {
                    string path = Basecamp.TakeScreenshot(form, "bug", appName);

                    Assert.Equal(Path.Combine(appFolder, "Screenshots"), Path.GetDirectoryName(path));
                    Assert.StartsWith("bug_", Path.GetFileName(path));
                    using (var image = Image.FromFile(path))
                    {
                        // The image must match Bounds rather than ClientSize, so the capture
                        // includes the window frame.
                        Assert.Equal(form.Bounds.Size, image.Size);
                    }
                }
                finally
                {
                    if (Directory.Exists(appFolder))
                        Directory.Delete(appFolder, true);
                }
            }
            // A null form gives an empty path instead of an exception.
            Assert.Equal("", Basecamp.TakeScreenshot(null, "bug", appName));
        }

        [Fact]
        public void SwitchChooseSaveDataListsTheChosenAccountsSaves()
        {
            string backup = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The first account maps to the folder "0001", under Saved Games and then the
            // AppTitle.
            string saves = Path.Combine(backup, "0001", "Saved Games", "Game");
            Directory.CreateDirectory(saves);
            foreach (var name in new[] { "slot1.sav", "slot2.sav", "cloud.cache", "settings.ini" })
                File.WriteAllText(Path.Combine(saves, name), name);
            try
            {
                using (var dialog = new SwitchChooseSaveData(new List<string> { "Ann", "Bob" }, backup, new NativeBugReportInfo { AppTitle = "Game" }))
                {
                    Assert.Equal(saves, dialog.SelectedSaveFolder);
                    // settings.ini must be left out while the other three files are attached. The
                    // list is sorted ordinally because file enumeration order is not fixed.
                    Assert.Equal(new[] { "cloud.cache", "slot1.sav", "slot2.sav" }.Select(name => Path.Combine(saves, name)), dialog.FilesToAttach.OrderBy(f => f, StringComparer.Ordinal));

                    ((ComboBox) dialog.Controls["comboBoxSelectUserAccount"]).SelectedIndex = 1;
                    // Choosing the second account switches to "0002". That folder was never
                    // created, so no files are attached.
                    Assert.Equal(Path.Combine(backup, "0002", "Saved Games", "Game"), dialog.SelectedSaveFolder);
                    Assert.Empty(dialog.FilesToAttach);
                }
            }
            finally
            {
                Directory.Delete(backup, true);
            }
        }
    }
}
