/*
 * Lets tests answer dialogs that the code under test opens modally: UiTest queues handlers on
 * Application.Idle that wait for a dialog to become visible, fill it in and set its result, and it
 * detaches every handler after the test. While a dialog is up the test thread is blocked inside
 * ShowDialog, so these handlers, run by the dialog's modal loop, are what answers it. Field and
 * Call reach private members by reflection. SecurityData creates encrypted SQLite files shaped
 * like the device export and reads or changes them directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;

namespace UserManagementTool.Tests
{
    /// <summary>
    /// Answers the program's dialogs from Application.Idle, which the modal loops raise. Any
    /// dialog still open after 10 seconds that no test claimed is closed, so a failing test does
    /// not hang the run.
    /// </summary>
    public abstract class UiTest : IDisposable
    {
        /// <summary>
        /// Every idle handler this test added, so Dispose can detach those still attached; removing
        /// one already detached has no effect.
        /// </summary>
        private readonly List<EventHandler> handlers = new List<EventHandler>();
        /// <summary>
        /// When each visible modal form was first seen; entries are never removed.
        /// </summary>
        private readonly Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();

        protected UiTest()
        {
            // This watchdog never returns true, so it runs on every idle until Dispose.
            OnIdle(() =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                {
                    if (!seen.ContainsKey(open))
                    {
                        seen[open] = DateTime.Now;
                    }
                    else if (DateTime.Now - seen[open] > TimeSpan.FromSeconds(10))
                    {
                        // Setting DialogResult on a modal form closes it and makes ShowDialog
                        // return that result.
                        open.DialogResult = DialogResult.Cancel;
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// Runs action on each idle until it returns true.
        /// </summary>
        protected void OnIdle(Func<bool> action)
        {
            // Declared before assignment so the lambda can unsubscribe itself.
            EventHandler handler = null;
            handler = (s, e) =>
            {
                if (action())
                {
                    Application.Idle -= handler;
                }
            };
            handlers.Add(handler);
            Application.Idle += handler;
        }

        /// <summary>
        /// Answers the next visible T with result; the returned function gives its message.
        /// </summary>
        protected Func<string> Answer<T>(DialogResult result) where T : Form
        {
            string message = null;
            OnIdle(() =>
            {
                // Only the first visible T is answered; a handler whose dialog never appears stays
                // attached until Dispose and would answer a later T.
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                {
                    return false;
                }
                FieldInfo label = typeof(T).GetField("messageLbl", BindingFlags.Instance | BindingFlags.NonPublic);
                // A dialog without a messageLbl field gives "", so null from the returned function
                // means no dialog was answered.
                message = label == null ? "" : ((Label)label.GetValue(dialog)).Text;
                dialog.DialogResult = result;
                return true;
            });
            // Read it after the step that shows the dialog; until the dialog is answered it gives
            // null.
            return () => message;
        }

        /// <summary>
        /// Picks path in the next file dialog (the one whose name box holds "data.db"); null cancels it.
        /// </summary>
        protected void AnswerFileDialog(string path)
        {
            OnIdle(() =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Visible))
                {
                    // The name box is recognized by the text "data.db", so a file dialog showing
                    // another name is not answered.
                    Control nameBox = Descendants(dialog).FirstOrDefault(c => c is ComboBox && c.Text == "data.db");
                    if (nameBox != null)
                    {
                        if (path == null)
                        {
                            // The dialog's CancelButton and AcceptButton are clicked directly, so
                            // both need to be set.
                            dialog.CancelButton.PerformClick();
                        }
                        else
                        {
                            nameBox.Text = path;
                            dialog.AcceptButton.PerformClick();
                        }
                        return true;
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// Types key into the next key dialog and clicks OK; null clicks Cancel.
        /// </summary>
        protected void AnswerKey(string key)
        {
            OnIdle(() =>
            {
                EnterEncKeyForm dialog = Application.OpenForms.OfType<EnterEncKeyForm>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                {
                    return false;
                }
                // A null key leaves the box empty and clicks CancelBtn.
                Field<TextBox>(dialog, "keyTbx").Text = key ?? "";
                Field<Button>(dialog, key == null ? "CancelBtn" : "OkBtn").PerformClick();
                return true;
            });
        }

        /// <summary>
        /// Opens path with key as the Open button does, answering both dialogs.
        /// </summary>
        protected void Open(MainForm form, string path, string key)
        {
            // Both answers are queued before openBtn_Click, which blocks in the file dialog and
            // then the key dialog until each is answered.
            AnswerFileDialog(path);
            AnswerKey(key);
            Call(form, "openBtn_Click", null, EventArgs.Empty);
        }

        private static IEnumerable<Control> Descendants(Control parent)
        {
            // Depth-first over all levels, each parent before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        internal static T Field<T>(object owner, string name)
        {
            // Finds only non-public instance fields declared on the runtime type; GetField gives
            // null for an unknown name, so a wrong name fails with NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        internal static object Call(object owner, string name, params object[] args)
        {
            try
            {
                // The name must match exactly one non-public instance method, else GetMethod
                // throws AmbiguousMatchException; ref and out arguments are written back into
                // args.
                return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the method's own exception so tests see its type rather than
                // TargetInvocationException.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Runs after each test, before its idle handlers are removed.
        /// </summary>
        protected virtual void Cleanup()
        {
        }

        public void Dispose()
        {
            // Cleanup runs while the idle handlers are still attached.
            Cleanup();
            foreach (EventHandler handler in handlers)
            {
                Application.Idle -= handler;
            }
        }
    }

    /// <summary>
    /// Writes security data files as the device does, values bound as parameters.
    /// </summary>
    internal static class SecurityData
    {
        /// <summary>
        /// Group names in group_id order, 1 to 3.
        /// </summary>
        internal static readonly string[] Groups = { "Administrator", "Operator", "Viewer" };

        internal static string Create(string key, string version = "1.0.3", string complexPassword = "1", bool groups = true, bool accessRight = true, int usersPerGroup = 1)
        {
            // A new file in the temp folder, named by a GUID without dashes.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            using (SqliteConnection connection = Connect(path, key))
            {
                // All statements run in one transaction, committed at the end.
                Run(connection, "BEGIN; CREATE TABLE db_information (KEY TEXT PRIMARY KEY, value TEXT);"
                    + "CREATE TABLE user_group (group_id INTEGER PRIMARY KEY, name TEXT NOT NULL, security_level INTEGER" + (accessRight ? ", access_right INTEGER DEFAULT 0" : "") + ");"
                    + "CREATE TABLE users (user_id INTEGER PRIMARY KEY, name TEXT NOT NULL, group_id INTEGER NOT NULL, password TEXT, last_update INTEGER)");
                Run(connection, "INSERT INTO db_information VALUES ('Version', @p0), ('DownloadLevel', '1'), ('ComplexPassword', @p1)", version, complexPassword);
                // With groups false, user_group and users stay empty; with accessRight false, the
                // access_right column is left out.
                for (int g = 0; groups && g < Groups.Length; g++)
                {
                    // security_level 3, 2, 1 and access_right 2, 1, 0 for Administrator, Operator
                    // and Viewer.
                    Run(connection, accessRight ? "INSERT INTO user_group VALUES (@p0, @p1, @p2, @p3)" : "INSERT INTO user_group VALUES (@p0, @p1, @p2)", g + 1, Groups[g], 3 - g, 2 - g);
                    for (int u = 0; u < usersPerGroup; u++)
                    {
                        // Names are the lowercase group name plus u x's, so two per group give
                        // administrator and administratorx; user_id comes from the INTEGER PRIMARY
                        // KEY, 1 to 3 with one user per group.
                        Run(connection, "INSERT INTO users (name, group_id, password, last_update) VALUES (@p0, @p1, @p2, @p3)", Groups[g].ToLower() + new string('x', u), g + 1, "hash", 1700000000);
                    }
                }
                Run(connection, "COMMIT");
            }
            return path;
        }

        internal static List<object[]> Rows(string path, string key, string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection connection = Connect(path, key))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    // Integers come back as long and NULL as DBNull.
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        internal static void Run(string path, string key, string sql, params object[] values)
        {
            using (SqliteConnection connection = Connect(path, key))
            {
                // Opens a new connection per call, closed when it returns.
                Run(connection, sql, values);
            }
        }

        private static void Run(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        private static SqliteConnection Connect(string path, string key)
        {
            // With pooling off, disposing the connection releases the file, so tests can change
            // its attributes and reread its bytes.
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Password = key, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }
    }
}
