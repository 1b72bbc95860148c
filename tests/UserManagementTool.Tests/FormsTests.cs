/*
 * Checks the main form's fixed texts and columns, that each dialog closes with the answer given
 * from the idle loop, and the undo and redo order of DataGridHistory.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using UserManagementTool;
using Xunit;

namespace UserManagementTool.Tests
{
    public class FormsTests : UiTest
    {
        [Fact]
        public void MainWindowHasItsButtonsAndGridColumns()
        {
            using (MainForm form = new MainForm())
            {
                // Texts of the five controls, found by field name, in this order.
                Assert.Equal(new[] { "Open", "Information", "Save", "Close", "Show password" },
                    new[] { "openBtn", "informationBtn", "saveBtn", "closeBtn", "showPasswordBtn" }.Select(n => Field<Control>(form, n).Text));
                DataGridView grid = Field<DataGridView>(form, "dataGridView1");
                // The first column, the delete X, has an empty header.
                Assert.Equal(new[] { "", "User name", "Password", "Group", "Last update" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                Assert.NotNull(form.Icon);
            }
        }

        [Fact]
        public void DialogsOpenAndAnswer()
        {
            // Each Answer is registered before ShowDialog, which blocks until the idle handler
            // sets the result.
            Answer<MessageDialog>(DialogResult.OK);
            using (MessageDialog dialog = new MessageDialog("message"))
            {
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            }
            Answer<ConfirmDialog>(DialogResult.No);
            using (ConfirmDialog dialog = new ConfirmDialog("question"))
            {
                Assert.Equal(DialogResult.No, dialog.ShowDialog());
            }
            Answer<EnterEncKeyForm>(DialogResult.Cancel);
            using (EnterEncKeyForm dialog = new EnterEncKeyForm())
            {
                Assert.Equal(DialogResult.Cancel, dialog.ShowDialog());
                // Cancelling leaves key null.
                Assert.Null(dialog.key);
            }
            using (SaveDataForm saving = new SaveDataForm())
            {
                saving.Show();
                Assert.True(saving.Visible);
                // notifyClose hides the notice; the using block then disposes it.
                saving.notifyClose();
                Assert.False(saving.Visible);
            }
        }

        [Fact]
        public void HistoryUndoesRedoesAndANewCommitDropsTheRedo()
        {
            // Note records a cell's old value and Commit its new one; Undo returns the last
            // change's old value and Redo its new one. Trace: after two changes, two undos reach
            // "old", a third gives null, redo gives "new", and committing x to y empties the redo,
            // so the a to b change is lost and undo walks x, then old.
            DataGridHistory history = new DataGridHistory();
            Assert.Null(history.Undo());
            history.Note(0, 1, "old", 0);
            history.Commit(0, 1, "new", 1);
            history.Note(1, 1, "a", 0);
            history.Commit(1, 1, "b", 1);
            Assert.Equal("a", history.Undo()["Value"]);
            Assert.Equal("old", history.Undo()["Value"]);
            Assert.Null(history.Undo());
            Assert.Equal("new", history.Redo()["Value"]);
            history.Note(2, 1, "x", 0);
            history.Commit(2, 1, "y", 1);
            Assert.Null(history.Redo());
            Assert.Equal("x", history.Undo()["Value"]);
            Assert.Equal("old", history.Undo()["Value"]);
        }
    }
}
