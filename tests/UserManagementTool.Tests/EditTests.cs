/*
 * Drives a real MainForm against a fresh encrypted security file to check editing users in the
 * grid: typing into cells, validation prompts, deleting, saving, reopening and closing. Each test
 * opens the file with Open, changes cells with Type or Delete, then checks the grid, the dialog
 * texts captured by Answer, or rows read straight from the file through SecurityData. Any dialog a
 * step raises needs its Answer registered before that step, because the step blocks in the
 * dialog's modal loop until an idle handler answers it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace UserManagementTool.Tests
{
    public class EditTests : UiTest
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own form and its own file,
        /// holding users administrator, operator and viewer in groups 1 to 3.
        /// </summary>
        private readonly MainForm form = new MainForm();
        private readonly string path = SecurityData.Create("secret");

        public EditTests()
        {
            // Shown so the grid is a live control when tests move the current cell and open cell
            // editors.
            form.Show();
        }

        private DataGridView Grid
        {
            // Columns as the tests use them: 0 the delete X, 1 name, 2 password, 3 group, 4 last
            // update, 5 the stored password hash; after opening, row 3 is the new-user row.
            get { return Field<DataGridView>(form, "dataGridView1"); }
        }

        private void OpenFile()
        {
            Open(form, path, "secret");
        }

        /// <summary>
        /// Types text into a cell as a user does, then leaves it for the first row's name cell.
        /// </summary>
        private void Type(int column, int row, string text)
        {
            Grid.CurrentCell = Grid[column, row];
            Grid.BeginEdit(true);
            // A group cell edits through a ComboBox, picked by index in SecurityData.Groups, so
            // the combo is expected to list groups in that order; a name not in Groups gives index
            // -1.
            if (Grid.EditingControl is ComboBox)
            {
                ((ComboBox)Grid.EditingControl).SelectedIndex = Array.IndexOf(SecurityData.Groups, text);
            }
            else
            {
                Grid.EditingControl.Text = text;
            }
            // Marks the cell as changed so moving away commits the edit and runs the form's
            // validation, which may raise a ConfirmDialog.
            Grid.NotifyCurrentCellDirty(true);
            // Leaving for [1, 0] ends the edit; typing into cell [1, 0] itself would not leave it
            // and so would not commit.
            Grid.CurrentCell = Grid[1, 0];
        }

        /// <summary>
        /// Clicks a row's X and answers the confirmation; the returned function gives its message.
        /// </summary>
        private Func<string> Delete(int row, DialogResult answer)
        {
            // Registered before the click, because the confirmation is modal and the click returns
            // only once it is answered.
            Func<string> message = Answer<ConfirmDialog>(answer);
            Grid.CurrentCell = Grid[0, row];
            // Column 0 is the X; the handler is called directly with the event args a click there
            // raises.
            Call(form, "dataGridView1_CellContentClick", Grid, new DataGridViewCellEventArgs(0, row));
            return message;
        }

        private static string Hash(string password)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                // Lowercase hex SHA-256 of the UTF-8 bytes; the assertions require the form to
                // store hashes in exactly this format.
                return string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
            }
        }

        private List<object[]> Users()
        {
            // Read straight from the file, ordered by user_id so list indexes follow ids 1, 2, 3,
            // ...; integers come back as Int64, hence the long literals below.
            return SecurityData.Rows(path, "secret", "SELECT user_id, name, group_id, password, last_update FROM users ORDER BY user_id");
        }

        private string Save()
        {
            // The returned message is null when no MessageDialog appeared, as after the successful
            // saves here; otherwise it holds the failure text.
            Func<string> message = Answer<MessageDialog>(DialogResult.OK);
            Call(form, "saveBtn_Click", null, EventArgs.Empty);
            // Whether the save succeeds or fails, the saving notice must be closed by the time
            // saveBtn_Click returns.
            Assert.DoesNotContain(Application.OpenForms.OfType<SaveDataForm>(), f => f.Visible);
            return message();
        }

        [Fact]
        public void AddedUserKeepsThePasswordHashAndShowsItOnlyOnRequest()
        {
            OpenFile();
            Type(1, 3, "newuser");
            Type(2, 3, "Newpass1!");
            Type(3, 3, "Operator");

            // Typing a password stores its hash in column 5 at once; the password cell shows one *
            // per character, 9 for Newpass1!, until Show password is checked, while a loaded
            // user's cell shows a single * even then.
            Assert.Equal(Hash("Newpass1!"), Grid[5, 3].Value);
            Assert.Equal("*********", Grid[2, 3].FormattedValue);
            Field<CheckBox>(form, "showPasswordBtn").Checked = true;
            Assert.Equal("Newpass1!", Grid[2, 3].FormattedValue);
            Assert.Equal("*", Grid[2, 0].FormattedValue);
            Assert.Equal("Operator", Grid[3, 3].FormattedValue);
        }

        [Fact]
        public void EditsAreSavedOverTheFileAndReopen()
        {
            OpenFile();
            Type(1, 1, "renamed");
            Type(2, 0, "Changed1!");
            Type(3, 2, "Operator");
            Type(1, 3, "newuser");
            Type(2, 3, "Newpass1!");
            Type(3, 3, "Viewer");
            // Null means the save raised no MessageDialog.
            Assert.Null(Save());

            List<object[]> users = Users();
            // Only rows whose password changed or that are new get last_update -1; the rename of
            // operator and the group move of viewer keep 1700000000 and the stored hash.
            Assert.Equal(new object[] { 1L, "administrator", 1L, Hash("Changed1!"), -1L }, users[0]);
            Assert.Equal(new object[] { 2L, "renamed", 2L, "hash", 1700000000L }, users[1]);
            Assert.Equal(new object[] { 3L, "viewer", 2L, "hash", 1700000000L }, users[2]);
            Assert.Equal(new object[] { 4L, "newuser", 3L, Hash("Newpass1!"), -1L }, users[3]);
            // Saving rewrites users but leaves db_information and user_group as they were,
            // access_right included.
            Assert.Equal(new[] { "ComplexPassword=1", "DownloadLevel=1", "Version=1.0.3" },
                SecurityData.Rows(path, "secret", "SELECT KEY, value FROM db_information ORDER BY KEY").Select(r => r[0] + "=" + r[1]));
            Assert.Equal(3, SecurityData.Rows(path, "secret", "SELECT * FROM user_group WHERE access_right IS NOT NULL").Count);
            // The saved file still needs the key: reading it without the key throws.
            Assert.Throws<Microsoft.Data.Sqlite.SqliteException>(() => SecurityData.Rows(path, "", "SELECT * FROM users"));

            using (MainForm reopened = new MainForm())
            {
                reopened.Show();
                Open(reopened, path, "secret");
                DataGridView grid = Field<DataGridView>(reopened, "dataGridView1");
                Assert.Equal(new[] { "administrator", "renamed", "viewer", "newuser" }, Enumerable.Range(0, 4).Select(r => grid[1, r].Value));
                Assert.Equal("Viewer", grid[3, 3].FormattedValue);
            }
        }

        [Fact]
        public void BrokenRulesAskToKeepEditingOrDiscard()
        {
            OpenFile();
            // Answering No discards the typed value and restores the previous one; answering Yes,
            // as at the end, keeps the cell in edit mode on the same row.
            Func<string> message = Answer<ConfirmDialog>(DialogResult.No);
            Type(1, 1, "9lives");
            Assert.Equal(Field<string>(form, "UserNameInvalid"), message());
            Assert.Equal("operator", Grid[1, 1].Value);

            message = Answer<ConfirmDialog>(DialogResult.No);
            Type(1, 1, "viewer");
            // UserNameExisted is a format string taking the clashing name.
            Assert.Equal(string.Format(Field<string>(form, "UserNameExisted"), "viewer"), message());
            Assert.Equal("operator", Grid[1, 1].Value);

            message = Answer<ConfirmDialog>(DialogResult.No);
            Type(2, 1, "short");
            Assert.Equal(Field<string>(form, "PasswordRuleNotSatisfied"), message());
            // A rejected password leaves the loaded placeholder "-" in column 2 and the old hash
            // in column 5.
            Assert.Equal("-", Grid[2, 1].Value);
            Assert.Equal("hash", Grid[5, 1].Value);

            message = Answer<ConfirmDialog>(DialogResult.Yes);
            Type(1, 1, "int");
            Assert.Equal(Field<string>(form, "UserNameInvalid"), message());
            Assert.True(Grid.IsCurrentCellInEditMode);
            Assert.Equal(1, Grid.CurrentCell.RowIndex);
        }

        [Theory]
        [InlineData(DialogResult.No, 4)]
        [InlineData(DialogResult.Yes, 3)]
        public void DeleteAsksFirst(DialogResult answer, int rows)
        {
            OpenFile();
            // No keeps three users plus the new row; Yes removes operator, so viewer moves up to
            // row 1.
            Func<string> message = Delete(1, answer);
            Assert.Equal(Field<string>(form, "DeleteRowConfirmation"), message());
            Assert.Equal(rows, Grid.Rows.Count);
            Assert.Equal(rows == 3 ? "viewer" : "operator", Grid[1, 1].Value);
        }

        [Fact]
        public void LeavingAGroupCellWithoutChoosingKeepsTheGroup()
        {
            OpenFile();
            object group = Grid[3, 1].Value;
            // Opening the combo editor and leaving without a choice must leave the group
            // unchanged.
            Grid.CurrentCell = Grid[3, 1];
            Grid.BeginEdit(true);
            Grid.CurrentCell = Grid[1, 0];
            Assert.Equal(group, Grid[3, 1].Value);
        }

        [Fact]
        public void EnteringTheNewRowWithoutTypingAddsNoUser()
        {
            OpenFile();
            // Passing through the new row without typing must not leave an empty user to save.
            Grid.CurrentCell = Grid[1, 3];
            Grid.CurrentCell = Grid[1, 0];
            Assert.Null(Save());
            Assert.Equal(3, Users().Count);
        }

        [Fact]
        public void AReadOnlyFileIsNotSaved()
        {
            OpenFile();
            Type(1, 1, "renamed");
            // Set after opening, so only the save meets the read-only file; Cleanup clears the
            // attribute again.
            File.SetAttributes(path, FileAttributes.ReadOnly);
            byte[] before = File.ReadAllBytes(path);
            Assert.Equal(Field<string>(form, "SecurityFileIsReadOnly"), Save());
            Assert.Equal(before, File.ReadAllBytes(path));
        }

        [Fact]
        public void ARowWithoutPasswordIsMarkedAndNotSaved()
        {
            OpenFile();
            // No password is typed for the new row, so the save stops with InvalidRowData, marks
            // the password cell with the error text "error" and writes nothing.
            Type(1, 3, "newuser");
            Type(3, 3, "Viewer");
            Assert.Equal(Field<string>(form, "InvalidRowData"), Save());
            Assert.Equal("error", Grid[2, 3].ErrorText);
            Assert.Equal(3, Users().Count);
        }

        [Fact]
        public void AGroupHoldsAtMost200Users()
        {
            // 201 users in each group, named administrator, administratorx, administratorxx and so
            // on; the limit message names Administrator.
            string crowded = SecurityData.Create("secret", usersPerGroup: 201);
            Open(form, crowded, "secret");
            Assert.Equal(string.Format(Field<string>(form, "ReachedMaxGroupUsers"), "Administrator"), Save());
        }

        [Fact]
        public void ClosingWithChangesSavesOnYes()
        {
            OpenFile();
            // The delete makes the form dirty; closing asks CloseWithDirty, and Yes saves before
            // the form is disposed, leaving two users in the file.
            Delete(2, DialogResult.Yes);
            Func<string> closing = Answer<ConfirmDialog>(DialogResult.Yes);
            form.Close();
            Assert.Equal(Field<string>(form, "CloseWithDirty"), closing());
            Assert.True(form.IsDisposed);
            Assert.Equal(2, Users().Count);
        }

        [Fact]
        public void ClosingAfterSavingADeleteDoesNotAsk()
        {
            OpenFile();
            Delete(2, DialogResult.Yes);
            // Saving clears the dirty state, so closing asks nothing and the registered answer
            // goes unused.
            Save();
            Func<string> closing = Answer<ConfirmDialog>(DialogResult.Yes);
            form.Close();
            Assert.Null(closing());
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void OpeningAgainAfterDeletingTheLastUserAndUsingTheNewRowListsEveryUser()
        {
            OpenFile();
            Delete(2, DialogResult.Yes);
            Grid.CurrentCell = Grid[1, 2];
            Grid.CurrentCell = Grid[1, 0];
            Func<string> failure = Answer<MessageDialog>(DialogResult.OK);
            // Reopening reloads from the file, so the unsaved delete is gone, no failure message
            // appears and closing asks nothing.
            OpenFile();
            Assert.Null(failure());
            Assert.Equal(new[] { "administrator", "operator", "viewer" }, Grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[1].Value));
            Func<string> closing = Answer<ConfirmDialog>(DialogResult.Yes);
            form.Close();
            Assert.Null(closing());
        }

        [Fact]
        public void ClosingWithoutAHighLevelUserWarns()
        {
            // Removes every group 1 user before opening, leaving no Administrator user.
            SecurityData.Run(path, "secret", "DELETE FROM users WHERE group_id = 1");
            OpenFile();
            // With no high-level user, Yes keeps the form open and No lets it close.
            Func<string> message = Answer<ConfirmDialog>(DialogResult.Yes);
            form.Close();
            Assert.Equal(Field<string>(form, "CloseWithNoHiLevelUser"), message());
            Assert.False(form.IsDisposed);

            message = Answer<ConfirmDialog>(DialogResult.No);
            form.Close();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ClosingWithNoFileOpenJustCloses()
        {
            // With no file open, closing asks nothing.
            Func<string> message = Answer<ConfirmDialog>(DialogResult.Yes);
            form.Close();
            Assert.Null(message());
            Assert.True(form.IsDisposed);
        }

        [Theory]
        [InlineData("Renamed", 0)]
        [InlineData("名前", 0)]
        [InlineData("viewer", 2)]
        [InlineData("", 1)]
        [InlineData("1abc", 3)]
        [InlineData("ab c", 3)]
        [InlineData("ab1", 3)]
        [InlineData("NULL", 3)]
        public void UserNameRule(string name, int result)
        {
            OpenFile();
            Grid.CurrentCell = Grid[1, 1];
            Grid.BeginEdit(true);
            Grid.EditingControl.Text = name;
            // validateUserName gives 0 for an accepted name, 1 for empty, 2 for a name another row
            // holds (viewer is row 2) and 3 for a name breaking the rule, per the cases; it is
            // called while row 1's name cell is in edit mode holding the same text.
            Assert.Equal(result, (int)Call(form, "validateUserName", name, 1));
        }

        [Theory]
        [InlineData(1, "Abcdef1!", 0)]
        [InlineData(1, "abcdef1!", 3)]
        [InlineData(1, "ABCDEF1!", 3)]
        [InlineData(1, "Abcdefg!", 3)]
        [InlineData(1, "Abcdefg1", 3)]
        [InlineData(1, "Abcde1!", 3)]
        [InlineData(0, "abc", 0)]
        [InlineData(0, "ab", 3)]
        [InlineData(2, "ab", 3)]
        public void PasswordRule(short complexPassword, string password, int result)
        {
            OpenFile();
            // Replacing dbinfo sets the complexity level the form checks against; the other DbInfo
            // fields stay at their defaults.
            MainForm.DbInfo info = new MainForm.DbInfo { complexPassword = complexPassword };
            typeof(MainForm).GetField("dbinfo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, info);
            // At level 1 a password lacking upper case, lower case, a digit or a symbol fails, and
            // seven characters fail; at level 0 three characters pass and two fail; 101 characters
            // give 3 in every case.
            Assert.Equal(result, (int)Call(form, "validatePassword", password, 1));
            Assert.Equal(3, (int)Call(form, "validatePassword", new string('a', 101), 1));
        }

        [Fact]
        public void CreateUserQueryNamesTheMissingColumn()
        {
            OpenFile();
            Type(1, 3, "newuser");
            // The int is passed by reference, and reflection writes the method's final value back
            // into args[2], so a fresh array is built for each call.
            object[] args = { new StringBuilder(), Grid.Rows[3], 0 };
            Assert.False((bool)Call(form, "appendQueryForCreateUser", args));
            // 2 names the missing password column; below, 3 names the missing group column.
            Assert.Equal(2, args[2]);

            Type(2, 3, "Newpass1!");
            args = new object[] { new StringBuilder(), Grid.Rows[3], 0 };
            Assert.False((bool)Call(form, "appendQueryForCreateUser", args));
            Assert.Equal(3, args[2]);

            Type(3, 3, "Viewer");
            args = new object[] { new StringBuilder(), Grid.Rows[3], 0 };
            Assert.True((bool)Call(form, "appendQueryForCreateUser", args));
            // A complete row gives one INSERT with the next user_id 4, the hash, group 3 for
            // Viewer and last_update -1, ended by a semicolon and newline.
            Assert.Equal("INSERT INTO users (user_id, name, password, group_id, last_update) values(4,'newuser','" + Hash("Newpass1!") + "',3,-1);\n", args[0].ToString());
        }

        protected override void Cleanup()
        {
            // Also clears any read-only attribute AReadOnlyFileIsNotSaved left on the file.
            form.Dispose();
            File.SetAttributes(path, FileAttributes.Normal);
        }
    }
}
