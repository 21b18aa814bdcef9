/*
 * Lets the user pick one account and lists the .sav files and cloud.cache found in that account's
 * backed-up save folder, leaving FilesToAttach, SelectedSaveFolder and LastFolderIndex for the
 * caller to read after the dialog closes. Selecting index 0 in the constructor raises the change
 * handler, so the lists are filled before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Valvanix.BasecampBugReporter
{
    public partial class SwitchChooseSaveData : Form
    {
        public List<string> Accounts = new List<string>();
        public List<string> FilesToAttach = new List<string>();
        private string _backupPath;
        private string _appTitle;
        
        public string LastFolderIndex { get; private set; }
        public string SelectedSaveFolder { get; private set; }

        public SwitchChooseSaveData(List<string> accounts, string backupPath, NativeBugReportInfo bugInfo)
        {
            InitializeComponent();
            _backupPath = backupPath;
            _appTitle = bugInfo.AppTitle;
            Accounts = accounts;
            comboBoxSelectUserAccount.Items.AddRange(accounts.ToArray());
            // Requires at least one account; an empty list makes this index out of range.
            comboBoxSelectUserAccount.SelectedIndex = 0;
        }

        private void comboBoxSelectUserAccount_SelectedIndexChanged(object sender, EventArgs e)
        {
            // One-based position padded to four digits: index 0 gives "0001", index 11 gives
            // "0012".
            LastFolderIndex = (comboBoxSelectUserAccount.SelectedIndex + 1).ToString("D4");
            SelectedSaveFolder = Path.Combine(_backupPath, LastFolderIndex, "Saved Games", _appTitle);

            comboBoxShowSaves.Items.Clear();
            // Cleared together so the shown names and FilesToAttach stay in step for the current
            // account.
            FilesToAttach.Clear();

            // A missing folder leaves both lists empty.
            if (Directory.Exists(SelectedSaveFolder))
            {
                foreach (var file in Directory.GetFiles(SelectedSaveFolder, "*.sav"))
                {
                    comboBoxShowSaves.Items.Add(Path.GetFileName(file));
                    FilesToAttach.Add(file);
                }

                foreach (var file in Directory.GetFiles(SelectedSaveFolder, "cloud.cache"))
                {
                    comboBoxShowSaves.Items.Add(Path.GetFileName(file));
                    FilesToAttach.Add(file);
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Same derivation as the change handler, so the caller reads values for the confirmed
            // selection.
            LastFolderIndex = (comboBoxSelectUserAccount.SelectedIndex + 1).ToString("D4");
            SelectedSaveFolder = Path.Combine(_backupPath, LastFolderIndex, "Saved Games", _appTitle);
            Close();
        }
    }
}
