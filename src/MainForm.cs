/*
 * Lets a user open a key-protected SQLite security data file, edit its users in a grid, and write
 * the result back to the same file. Opening copies the chosen file to a working copy, reads its
 * settings, checks its version, loads the group list into the group column and binds a users
 * DataTable to the grid. Cell events validate names and passwords, hash new passwords into a
 * hidden column and set per-row dirty flags. Saving rebuilds a fresh staging database from the
 * grid, copies it over the chosen file and then over the working copy. The history field stays
 * null until a load succeeds, and while it is null the editing, saving and closing checks all
 * return early.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using UserManagementTool.Properties;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UserManagementTool
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Sort-state strings used by sortOrderToString, stringToSortOrder and the header branch of
        /// updateCell; "None" means the grid sort is cleared.
        /// </summary>
        private const string SortOrderNone = "None";
        private const string SortOrderAscending = "Ascending";
        private const string SortOrderDescending = "Descending";

        /// <summary>
        /// Grid column indices. Columns 0 to 4 are the designer columns re-added by
        /// initDataGridView. Columns 5 to 8 are generated when fillDataGridView binds its
        /// DataTable: they are the table columns the designer columns do not bind (password,
        /// is_dirty, last_update_int, user_id), appended in table order and then hidden.
        /// </summary>
        private const int DeleteButtonColumn = 0;
        private const int NameColumn = 1;
        private const int PasswordDisplayColumn = 2;
        private const int GroupColumn = 3;
        private const int LastUpdateColumn = 4;
        private const int ActPasswordColumn = 5;
        private const int IsDirtyFlagColumn = 6;
        private const int ActLastUpdateColumn = 7;
        private const int UserIdColumn = 8;

        /// <summary>
        /// DataGridView reports header cells with a row index of -1.
        /// </summary>
        private const int HeaderRow = -1;

        /// <summary>
        /// Written into every saved file and compared against the loaded file's version by
        /// hasCompatibility. With 1.0.3, files at 1.0.2 or 1.0.3 open, while 1.0.1, 1.0.4 and 1.1.0
        /// are refused.
        /// </summary>
        private const string SupportedDbVersion = "1.0.3";
        /// <summary>
        /// insertUsers counts the rows per group before saving, so a group holding 201 rows stops
        /// the whole save.
        /// </summary>
        private const int MaxGroupUsers = 200;
        /// <summary>
        /// Placeholder shown in the password column for users loaded from the file, in place of the
        /// stored hash. CellBeginEdit clears it and CellFormatting masks it.
        /// </summary>
        private const string HashValueString = "-";
        /// <summary>
        /// Minimum length for simple-mode passwords in validatePassword. appendQueryForCreateUser
        /// applies it to the hidden password column, which holds the hex hash.
        /// </summary>
        private const int PasswordMinLength = 3;
        /// <summary>
        /// Decided once per process by looking up the Mono.Runtime type; every IsMono branch below
        /// works around grid behaviour on that runtime.
        /// </summary>
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Per-user application data folder. tmp.db is the working copy that queries read, and
        /// save.db is the staging file that save builds; the constructor deletes both if they are
        /// left over.
        /// </summary>
        private static readonly string TmpDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\UserManagementTool";
        private readonly string TmpDBPath = TmpDir + "\\tmp.db";
        private readonly string TmpSaveDBPath = TmpDir + "\\save.db";

        /// <summary>
        /// Messages loaded from resources. UserNameExisted and ReachedMaxGroupUsers are passed
        /// through string.Format with the name, so they carry a placeholder.
        /// </summary>
        private readonly string InvalidRowData = Resources.ERR_InvalidRowData;
        private readonly string PasswordRuleNotSatisfied = Resources.ERR_PasswordRuleNotSatisfied;
        private readonly string UserNameExisted = Resources.ERR_UserNameExisted;
        private readonly string UserNameInvalid = Resources.ERR_UserNameInvalid;
        private readonly string InvalidKey = Resources.ERR_InvalidKey;
        private readonly string InvalidFileType = Resources.ERR_InvalidFileType;
        private readonly string FileOpenFailed = Resources.ERR_FileOpenFailed;
        private readonly string DataCreationFailed = Resources.ERR_DataCreationFailed;
        private readonly string DeleteRowConfirmation = Resources.CNF_DeleteRowConfirmation;
        private readonly string SecurityFileIsReadOnly = Resources.ERR_SecurityFileIsReadOnly;
        private readonly string CloseWithDirty = Resources.WRN_CloseWithDirty;
        private readonly string CloseWithNoHiLevelUser = Resources.WRN_CloseWithNoHiLevelUser;
        private readonly string VersionNotSupport = Resources.ERR_VersionNotSupport;
        private readonly string ReachedMaxGroupUsers = Resources.ERR_ReachedMaxGroupUsers;

        /// <summary>
        /// Path of the file picked in selectFile. Save overwrites this file, and its attributes
        /// decide whether saving is allowed.
        /// </summary>
        private string securityFile = "";
        /// <summary>
        /// Key from the key entry dialog. execQuery passes it with every query, including queries
        /// on the staging file.
        /// </summary>
        private string key = "";
        private string dataVersion = "";
        /// <summary>
        /// Set by CellValidating when a cell really changed and reached validation, then read and
        /// cleared by CellEndEdit to choose between keeping the value and restoring orgData.
        /// </summary>
        private bool isCurrentCellDirty;
        /// <summary>
        /// Created only after openBtn_Click finishes every load step; initDataGridView sets it back
        /// to null, which blocks editing until the next load succeeds.
        /// </summary>
        private DataGridHistory history;
        /// <summary>
        /// Deleted rows leave the grid and take their dirty flags with them, so this flag records a
        /// deletion for the close check. Save and initDataGridView clear it.
        /// </summary>
        bool someColumnDeleted;
        /// <summary>
        /// Values of the hidden is_dirty column. CellEndEdit ORs in _IsDirty_ and keeps the other
        /// bits, so a row flagged 2 becomes 3. Loaded rows start at 0, and rows added in the grid
        /// start empty.
        /// </summary>
        private const int _IsNotDirty_ = 0;
        private const int _IsDirty_ = 1;
        private const int _IsNew_ = 2;
            
        /// <summary>
        /// Settings read from db_information by initDbInformation, written back by
        /// insertDbInformation and handed by value to InformationForm. A complexPassword of 1 turns
        /// on the strict password rule.
        /// </summary>
        public struct DbInfo
        {
            public int downloadLevel;
            public short complexPassword;
        }
        DbInfo dbinfo;

        #region エラー定数 (DataGridView1_CellvalidatingでKeepEditOrDiscard()の引数)
        /// <summary>
        /// Name codes and password codes share the values 1 to 3, so a code only means something
        /// together with the validator that returned it.
        /// </summary>
        private const int _VALID = 0;                  //妥当
        private const int _NAME_CANCEL_NEW_NAME = 1;   //新規ユーザの名前は[Esc]入力可能
        private const int _NAME_ALREADY_EXIST = 2;     //既存ユーザにした既存ユーザ名は変更出来ない
        private const int _NAME_INVALID = 3;           //ユーザ名が不正
        private const int _PWD_CANCEL_NEW_PWD = 1;     //新規ユーザのパスワードは[Esc]入力可能
        private const int _PWD_NULL = 2;               //どのユーザでも新規に作ったパスワードは[Esc]入力不可
        private const int _PWD_NOT_SATISFIED_RULE = 3;  //どのユーザでもルールを満たさないパスワードを[Esc]で出力不可
        private const int _PWD_NOT_CHANGED = 4;        //編集前と編集後の値が変わってない正規の値はみなさない
        #endregion
        /// <summary>
        /// Cell value captured in CellBeginEdit, before the password placeholder is cleared.
        /// CellEndEdit writes it back when an edit is discarded, so an abandoned password edit
        /// shows "-" again.
        /// </summary>
        object orgData;

        public MainForm()
        {
            InitializeComponent();
            Icon = Resources.Peltetro_pictogram_disktop32;

            //起動時のみtmpファイルが存在する場合削除
            if (File.Exists(TmpDBPath))
            {
                File.Delete(TmpDBPath);
            }

            if (File.Exists(TmpSaveDBPath))
            {
                File.Delete(TmpSaveDBPath);
            }
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as lowercase hex, two digits per byte (0x0A
        /// becomes "0a"), so every result is 64 characters. The hash goes into the hidden password
        /// column and is saved as it stands.
        /// </summary>
        private string getHashPassword(string password)
        {
            SHA256 sha256 = new SHA256CryptoServiceProvider();
            byte[] hashvalue = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));

            StringBuilder strHash = new StringBuilder();
            for (int i = 0; i < hashvalue.Length; i++)
            {
                strHash.Append(hashvalue[i].ToString("x2"));
            }

            return strHash.ToString();
        }

        /// <summary>
        /// Doubles single quotes so the text fits inside a '...' SQL literal; it's becomes it''s.
        /// Null stays null, and StringBuilder.Append adds nothing for it.
        /// </summary>
        private static string escapeSqlText(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Resets the grid before each open attempt. Clearing the columns also drops the hidden
        /// columns generated for the previous file, and re-adding the designer columns keeps
        /// indices 0 to 4 fixed. Display order is reset because AllowUserToOrderColumns lets the
        /// user drag columns.
        /// </summary>
        private void initDataGridView()
        {
            history = null;
            someColumnDeleted = false;
            //Monoは追加行に入った状態を次に開いたデータにも残し、最後のユーザーを追加行として隠すため、解除する
            if (IsMono)
            {
                typeof(DataGridView).GetField("new_row_editing", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(dataGridView1, false);
            }
            dataGridView1.Columns.Clear();
            dataGridView1.DataSource = null;

            //group_nameはコンボボックスのためデータが残っているとエラー
            group_name.DataSource = null;

            this.dataGridView1.Columns.AddRange(
                new System.Windows.Forms.DataGridViewColumn[] {
                        this.delRow,
                        this.user_name,
                        this.password_disp,
                        this.group_name,
                        this.last_update });

            dataGridView1.Columns[DeleteButtonColumn].DisplayIndex = 0;
            dataGridView1.Columns[NameColumn].DisplayIndex = 1;
            dataGridView1.Columns[PasswordDisplayColumn].DisplayIndex = 2;
            dataGridView1.Columns[GroupColumn].DisplayIndex = 3;
            dataGridView1.Columns[LastUpdateColumn].DisplayIndex = 4;
        }

        // ファイル取得
        private byte[] getFileData(string fname)
        {
            // Reads the whole file with a single Read into an array of the file's length. Any
            // exception while opening or reading returns null.
            byte[] buffer;

            try
            {
                // ファイルストリームの取得
                FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read);

                // ファイルサイズ分のデータを一時格納する配列を生成
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();
            }
            catch (Exception)
            {
                return null;
            }

            return buffer;
        }

        /// <summary>
        /// Treats null, DBNull and an out-of-range row or column as empty. Callers can therefore
        /// probe the hidden columns 5 to 8 without first checking that they exist.
        /// </summary>
        private bool isNullCell(int rowIndex, int columnIndex)
        {
            try
            {
                if (dataGridView1[columnIndex, rowIndex].Value == null || dataGridView1[columnIndex, rowIndex].Value.Equals(DBNull.Value))
                {
                    return true;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each call builds a new SQLiteQuery with the given path and the current key. It returns
        /// null on failure, which callers keep apart from an empty table; save also passes several
        /// semicolon-separated statements in one string.
        /// </summary>
        private DataTable execQuery(string dbPath, string queryString)
        {
            SQLiteQuery accessor = new SQLiteQuery(dbPath, key)
            {
                Query = queryString
            };

            if (!accessor.Execute())
            {
                return null;
            }

            return accessor.QueryResult;
        }

        /// <summary>
        /// Requires exactly one row each for Version, DownloadLevel and ComplexPassword, and the
        /// last two must parse as int and short; for example, a DownloadLevel of "abc" fails.
        /// Values are stored as they are read, so a later failure can leave earlier fields updated.
        /// On false, the open handler deletes the working copy.
        /// </summary>
        private bool initDbInformation(string dbPath)
        {
            DataTable dbInfoTable = execQuery(dbPath, "SELECT * FROM db_information");
            if (dbInfoTable == null || dbInfoTable.Rows.Count == 0)
            {
                //取得失敗またはデータなし（エラー）
                return false;
            }

            DataRow[] versionRows = dbInfoTable.Select("KEY = 'Version'");
            if (versionRows.Length == 1)
            {
                dataVersion = versionRows[0]["value"].ToString();
            }
            else
            {
                return false;
            }

            DataRow[] downloadLevelRows = dbInfoTable.Select("KEY = 'DownloadLevel'");
            
            if (downloadLevelRows.Length == 1)
            {
                int dl = 0;
                if (!int.TryParse(downloadLevelRows[0]["value"].ToString(), out dl))
                {
                    return false;
                }
                dbinfo.downloadLevel = dl;
            }
            else
            {
                return false;
            }

            DataRow[] complexPasswordRows = dbInfoTable.Select("KEY = 'ComplexPassword'");
            if (complexPasswordRows.Length == 1)
            {
                short cp = 0;
                if (!short.TryParse(complexPasswordRows[0]["value"].ToString(), out cp))
                {
                    return false;
                }
                dbinfo.complexPassword = cp;
            }
            else
            {
                return false;
            }

            return true;
        }

        private bool columnExists(string tableName, string columnName)
        {
            DataTable accessorResult = execQuery(TmpDBPath, "SELECT COUNT(*) FROM pragma_table_info('" + tableName + "') WHERE name = '" + columnName + "'");

            if (Convert.ToInt32(accessorResult.Rows[0][0]) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the combo column's list. value is the load position as a string and index is the
        /// group_id, so the grid stores positions rather than ids. Example: groups loaded as id 5
        /// then id 2 get values "0" and "1", and a user stored as "1" is saved with group_id 2.
        /// access_right falls back to 0 when the table lacks that column.
        /// </summary>
        private bool initGroupListView(string dbPath)
        {
            DataTable accessorResult = execQuery(dbPath, "SELECT * FROM user_group");

            if (accessorResult == null || accessorResult.Rows.Count == 0)
            {
                return false;
            }

            // indexがgroup_id、valueが読み込んだ順となっている
            DataTable groupListTable = new DataTable("group_list");
            groupListTable.Columns.Add("display", typeof(string));
            groupListTable.Columns.Add("value", typeof(string));
            groupListTable.Columns.Add("index", typeof(int));
            groupListTable.Columns.Add("security_level", typeof(int));
            groupListTable.Columns.Add("access_right", typeof(int));

            //access_right列が無いデータ用
            bool accessRightColumnExists = columnExists("user_group", "access_right");

            // i is stored in the string-typed value column, so positions become "0", "1" and so
            // on, matching how getGroupIndex and insertUsers compare values.
            for (int i = 0; i < accessorResult.Rows.Count; i++)
            {
                var accessRight = accessRightColumnExists ? Convert.ToInt32(accessorResult.Rows[i]["access_right"]) : 0;
                groupListTable.Rows.Add(
                    accessorResult.Rows[i]["name"],
                    i,
                    accessorResult.Rows[i]["group_id"],
                    Convert.ToInt32(accessorResult.Rows[i]["security_level"]),
                    accessRight
                    );
            }

            group_name.DataSource = groupListTable;
            group_name.DisplayMember = "display";
            group_name.ValueMember = "value";
            return true;
        }

        /// <summary>
        /// Linear search by group name that returns the list position string, or null if no group
        /// has that name. With duplicate names, the first match wins.
        /// </summary>
        private object getGroupIndex(string groupName)
        {
            DataTable groupList = (DataTable)group_name.DataSource;
            foreach (DataRow row in groupList.Rows)
            {
                if (row["display"].Equals(groupName))
                {
                    return row["value"];
                }
            }

            return null;
        }

        /// <summary>
        /// Works because each row's value equals its position in the list, so row listOrder holds
        /// that group's id. A position outside the list throws, and appendQueryForCreateUser turns
        /// that into a row error.
        /// </summary>
        private string groupIndexByListOrder(int listOrder)
        {
            DataTable groupList = (DataTable)group_name.DataSource;
            return groupList.Rows[listOrder]["index"].ToString();
        }

        /// <summary>
        /// securityFile changes only when the dialog returns OK; on cancel, the previously opened
        /// file stays the save target.
        /// </summary>
        private bool selectFile()
        {
            OpenFileDialog ofd = new OpenFileDialog
            {
                FileName = "data.db",
                InitialDirectory = "C:\\USBStorage\\UserManagement",
                Filter = "Security Data(*.db)|*.db|All Files(*.*)|*.*",
                FilterIndex = 1,
                Title = "Select security data file.",
                RestoreDirectory = true
            };

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                ofd.Dispose();
                securityFile = ofd.FileName;
                return true;
            }

            ofd.Dispose();
            return false;
        }

        /// <summary>
        /// Reads the text as Unix seconds, fractions allowed, and converts them to local time; for
        /// example, 86400 is one day after the epoch. Negative values return default(DateTime),
        /// which fillDataGridView shows as "--". Non-numeric text makes double.Parse throw.
        /// </summary>
        private DateTime stringToDateTime(string dt)
        {
            double d = double.Parse(dt);

            if (d < 0)
            {
                return new DateTime();
            }

            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            dateTime = dateTime.AddSeconds(d);
            dateTime = dateTime.ToLocalTime();

            return dateTime;
        }

        /// <summary>
        /// Ignores dbPath and reads TmpDBPath. Because of the INNER JOIN, users whose group_id
        /// matches no group are not loaded, and a later save writes only the users that were
        /// loaded.
        /// </summary>
        private bool fillDataGridView(string dbPath)
        {
            DataTable users = new DataTable();
            users.Columns.AddRange(new DataColumn[] {
                new DataColumn("name"),
                new DataColumn("password_disp"),
                new DataColumn("group_name"),
                new DataColumn("last_update"),
                new DataColumn("password"),
                new DataColumn("is_dirty", typeof(int)),
                new DataColumn("last_update_int"),
                new DataColumn("user_id", typeof(int))
            });

            // Makes the display date read-only in the grid; the raw seconds are kept separately in
            // last_update_int, and that column is what gets saved.
            users.Columns["last_update"].ReadOnly = true;

            DataTable accessorResult = execQuery(TmpDBPath, "SELECT users.name, users.password, user_group.name as group_name, users.last_update, users.user_id "
                                                + "FROM users INNER JOIN user_group ON user_group.group_id = users.group_id");

            foreach (DataRow row in accessorResult.Rows)
            {
                DataRow userRow = users.NewRow();
                userRow["name"] = row[0].ToString();
                userRow["password_disp"] = HashValueString;
                // Stores the group's list position, not its name or id; CellFormatting turns it
                // back into the name for display.
                userRow["group_name"] = getGroupIndex(row[2].ToString());
                DateTime lastUpdate = stringToDateTime(row[3].ToString());
                // A user whose password was changed is saved with last_update -1, and on the next
                // load -1 comes back as default(DateTime) and shows as "--".
                if (lastUpdate.Equals(new DateTime()))
                {
                    userRow["last_update"] = "--";
                }
                else
                {
                    userRow["last_update"] = lastUpdate.ToString();
                }
                userRow["password"] = row[1].ToString();
                userRow["is_dirty"] = _IsNotDirty_;
                userRow["last_update_int"] = double.Parse(row[3].ToString());
                userRow["user_id"] = int.Parse(row[4].ToString());
                users.Rows.Add(userRow);
            }

            // Binding here adds the generated columns 5 to 8 after the designer columns, which is
            // why they can be hidden by index right after.
            dataGridView1.DataSource = users;

            dataGridView1.Columns[IsDirtyFlagColumn].Visible = false;
            dataGridView1.Columns[ActPasswordColumn].Visible = false;
            dataGridView1.Columns[ActLastUpdateColumn].Visible=false;
            dataGridView1.Columns[UserIdColumn].Visible = false;
            return true;
        }

        private void ShowMessage(string str)
        {
            MessageDialog md = new MessageDialog(str);
            md.ShowDialog(this);
            md.Close();
            md.Dispose();
        }

        /**
         * 機種からのデータフォーマットバージョンと本ツールが保持している
         * データフォーマットバージョンで互換性があるか
         **/
        private bool hasCompatibility(string versionFrom, string versionTo)
        {
            // versionFrom is the file's version and versionTo is the tool's. Malformed text makes
            // Version throw, which openBtn_Click's catch turns into DataCreationFailed. A two-part
            // string such as "1.0" has Build -1, so it sorts below 1.0.2 and is refused.
            Version vFrom = new Version(versionFrom);
            Version vTo = new Version(versionTo);


            // 1.0.2以前は互換性なし 
            if (vFrom.CompareTo(new Version("1.0.2")) < 0)
            {
                return false;
            }

            // メジャーバージョンが異なる場合やバージョンが上位の場合は互換性なし
            if (vFrom.Major != vTo.Major)
            {
                return false;
            }
            else
            {
                // Within one major version, an older minor version is accepted whatever its build,
                // a newer one is refused, and an equal one is compared by build. Against 1.0.3:
                // 1.0.3 is accepted and 1.0.4 is refused.
                if (vFrom.Minor < vTo.Minor)
                {
                    return true;
                }
                else if (vFrom.Minor > vTo.Minor)
                {
                    return false;
                }
                else
                {
                    return vFrom.Build <= vTo.Build;
                }
            }

        }

        /// <summary>
        /// Steps must run in this order: pick the file, enter the key, clear the grid, copy to the
        /// working copy, read the settings, check the version, load the groups, load the users. If
        /// the key dialog is cancelled, the previous data stays loaded. After initDataGridView, any
        /// failure leaves history null, so the grid is locked until a later open succeeds.
        /// </summary>
        private void openBtn_Click(object sender, EventArgs e)
        {
            if(!selectFile())
            {
                return;
            }

            if (!Directory.Exists(TmpDir))
            {
                Directory.CreateDirectory(TmpDir);
            }

            EnterEncKeyForm enterEncKeyForm = new EnterEncKeyForm();
            if (enterEncKeyForm.ShowDialog(this) == DialogResult.OK)
            {
                key = enterEncKeyForm.key;

                try
                {
                    initDataGridView();
                    // Overwrites any earlier working copy. Every later read, including the
                    // close-time check, runs on this copy and never on the picked file.
                    File.Copy(securityFile, TmpDBPath, true);
                    //念のため読み込み専用などの属性を解除しておく
                    File.SetAttributes(TmpDBPath, FileAttributes.Normal);

                    if (!initDbInformation(TmpDBPath))
                    {
                        //DB取得時に`復号`させている。復号時にkeyが合わない場合の情報抜き取りを避ける
                        enterEncKeyForm.Dispose();
                        File.Delete(TmpDBPath);

                        ShowMessage(FileOpenFailed);
                        return;
                    }

                    if (!hasCompatibility(dataVersion, SupportedDbVersion))
                    {
                        enterEncKeyForm.Dispose();
                        File.Delete(TmpDBPath);
                        ShowMessage(VersionNotSupport);
                        return;
                    }

                    if (!initGroupListView(TmpDBPath))
                    {
                        //DB取得時に`復号`させている。復号時にkeyが合わない場合の情報抜き取りを避ける
                        enterEncKeyForm.Dispose();
                        File.Delete(TmpDBPath);

                        ShowMessage(DataCreationFailed);
                        return;
                    }

                    // Its return value is not checked; exceptions from parsing user rows reach the
                    // catch below.
                    fillDataGridView(TmpDBPath);
                }
                catch (Exception)
                {
                    enterEncKeyForm.Dispose();

                    ShowMessage(DataCreationFailed);
                    return;
                }

                // Set only here, after every load step succeeded, which enables the edit, save and
                // close handlers.
                history = new DataGridHistory();
            }
            enterEncKeyForm.Dispose();
        }

        /// <summary>
        /// Does nothing until a file is loaded. The dialog gets a copy of dbinfo and the group
        /// column, whose DataSource holds the group list.
        /// </summary>
        private void InformationBtn_Click(object sender, EventArgs e)
        {
            if (history == null)
            {
                return;
            }

            Form informationForm = new InformationForm(dbinfo, group_name);
            informationForm.ShowDialog(this);
            informationForm.Dispose();
        }

        /// <summary>
        /// Appends one INSERT for a row. columnIdx follows the visible column being handled (1
        /// name, 2 password, 3 group) so that a cast or parse exception marks the right cell; a
        /// null user_id or name fails at column 1. Example output: values(3,'it''s','&lt;64
        /// hex&gt;',2,-1);. Text appended before a failure stays in query, and the caller then
        /// stops the save.
        /// </summary>
        private bool appendQueryForCreateUser(ref StringBuilder query, DataGridViewRow row, out int errorColumn)
        {
            int columnIdx = NameColumn;
            try
            {
                query.Append("INSERT INTO users (user_id, name, password, group_id, last_update) values(");
                //user_id (非表示列)
                query.Append(row.Cells[UserIdColumn].Value.ToString());
                query.Append(",'");

                //name as DataPropertyName="name"; offset +1
                query.Append(escapeSqlText((string)row.Cells[NameColumn].Value));
                query.Append("','");
                columnIdx++;

                // Checks the hidden column (5), which holds the hash. A new row whose password was
                // never entered still has DBNull there, so the cast throws and the error lands on
                // column 2.
                if (((string)row.Cells[ActPasswordColumn].Value).Length < PasswordMinLength)
                {
                    errorColumn = columnIdx;
                    return false;
                }

                query.Append((string)row.Cells[ActPasswordColumn].Value);
                columnIdx++;
                
                query.Append("',");

                // group_name
                query.Append(groupIndexByListOrder(int.Parse(row.Cells[GroupColumn].Value.ToString())));
           
                
                query.Append(",");
                columnIdx++;


                // A last update of DBNull marks the password cell, because a password edit sets
                // the hidden last update to -1.
                if (DBNull.Value.Equals(row.Cells[ActLastUpdateColumn].Value))
                {
                    errorColumn = PasswordDisplayColumn;
                    return false;
                }

                query.Append((string)row.Cells[ActLastUpdateColumn].Value);
                query.Append(");\n");
            }
            catch (Exception)
            {
                errorColumn = columnIdx;
                return false;
            }
            errorColumn = 0;
            return true;
        }
       

        /// <summary>
        /// Always writes SupportedDbVersion, not the version read from the file, so a saved 1.0.2
        /// file comes out tagged 1.0.3. The two settings are written as quoted text, and
        /// initDbInformation parses them again on the next load.
        /// </summary>
        private bool insertDbInformation()
        {
            string query = "INSERT INTO db_information values('Version', '" + SupportedDbVersion + "');"
                  + "INSERT INTO db_information values('DownloadLevel', '" + dbinfo.downloadLevel + "');"
                    + "INSERT INTO db_information values('ComplexPassword', '" + dbinfo.complexPassword + "');";

            return execQuery(TmpSaveDBPath, query) != null;
        }

        /// <summary>
        /// こちらはグループ編集不可
        /// </summary>
        private bool insertGroups()
        {
            // Writes groups back unchanged, in load order, with their original ids, names,
            // security levels and access rights. Loading refuses an empty group list, so in
            // practice at least one INSERT is sent.
            StringBuilder query = new StringBuilder(1000);
            DataTable groupList = (DataTable)group_name.DataSource;
            foreach (DataRow groupRow in groupList.Rows)
            {
                query.Append("INSERT INTO user_group values(");
                query.Append(groupRow["index"].ToString());
                query.Append(",'");
                query.Append(escapeSqlText(groupRow["display"].ToString()));
                query.Append("',");
                query.Append(groupRow["security_level"].ToString());
                query.Append(",");
                query.Append(groupRow["access_right"].ToString());
                query.Append(");\n");
            }

            return query.Length > 0 ? execQuery(TmpSaveDBPath, query.ToString()) != null : true;
        }

        /// <summary>
        /// Runs in two passes. First, every group's row count is checked against MaxGroupUsers,
        /// comparing each cell with the group's position string. Then one INSERT per row is
        /// collected and all of them are sent in a single execQuery. The first bad row gets an
        /// error marker and stops the save before anything is written.
        /// </summary>
        private bool insertUsers()
        {
          
            DataTable groupList = (DataTable)group_name.DataSource;

            //グループリストのindexを参照してグループ内ユーザ数が上限よりも多い場合はエラー
            foreach (DataRow groupItem in groupList.Rows)
            {
                // The new-row placeholder's group cell matches no group, so only real rows are
                // counted.
                var users = dataGridView1.Rows.Cast<DataGridViewRow>().Where(x => Equals(x.Cells[GroupColumn].Value, groupItem["value"])).ToArray();
             
                 if (users.Length > MaxGroupUsers)
                {
                    ShowMessage(string.Format(ReachedMaxGroupUsers, groupItem["display"]));
                    return false;
                }
                
            }

            StringBuilder query = new StringBuilder(16000);
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                //Monoが追加行に入っただけで作る空の行は保存しない
                if (!row.IsNewRow && !(IsMono && isNullCell(row.Index, IsDirtyFlagColumn)))
                {
                    int errorColumn = 0;
                    if (!appendQueryForCreateUser(ref query, row, out errorColumn))
                    {
                        dataGridView1[errorColumn, row.Index].ErrorText = "error";
                        ShowMessage(InvalidRowData);
                        return false;
                    }
                }
            }

            return query.Length > 0 ? execQuery(TmpSaveDBPath, query.ToString()) != null : true;
        }

        /// <summary>
        /// Order matters: check the attributes, clear the staging file, create the schema, insert
        /// the data, copy over the picked file, clear the dirty flags, then refresh the working
        /// copy. Any failure before the copy leaves the picked file untouched. The progress form is
        /// shown without blocking and closed on both outcomes.
        /// </summary>
        private bool save()
        {
            //初回起動時に読み込み専用でファイルをダウンロードするケースがある
            FileAttributes fa = File.GetAttributes(securityFile);
            // A hidden file is refused in the same way as a read-only one, with the same message.
            if ((fa & FileAttributes.ReadOnly) == FileAttributes.ReadOnly || (fa & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                ShowMessage(SecurityFileIsReadOnly);
                return false;
            }

            if (File.Exists(TmpSaveDBPath))
            {
                //例外で保存ファイルが中途半端に作成されている可能性もあるため消しておく
                File.Delete(TmpSaveDBPath);
            }

            SaveDataForm saveDataForm = new SaveDataForm();
            // Creates the handle and graphics before Show, and centres the form on the main form
            // from current sizes.
            saveDataForm.CreateControl();
            saveDataForm.CreateGraphics();
            saveDataForm.Left = Location.X + Width / 2 - saveDataForm.Width / 2;
            saveDataForm.Top = Location.Y + Height / 2 - saveDataForm.Height / 2;
            saveDataForm.Show(this);

            // Its result is not checked; if the schema is missing, the inserts below fail and the
            // save stops there.
            execQuery(TmpSaveDBPath,
                  "PRAGMA encoding = 'UTF-8';"
                + "CREATE TABLE db_information (KEY TEXT PRIMARY KEY, value TEXT);"
                + "CREATE TABLE user_group (group_id INTEGER PRIMARY KEY, name TEXT NOT NULL, security_level INTEGER, access_right INTEGER DEFAULT 0);"
                + "CREATE TABLE users (user_id INTEGER PRIMARY KEY, name TEXT NOT NULL, group_id INTEGER NOT NULL, password TEXT, last_update INTEGER, FOREIGN KEY(group_id) REFERENCES user_group);");
            // Short-circuits, so users are only written when the settings and groups were written.
            if (!insertDbInformation() || !insertGroups() || !insertUsers())
            {
                saveDataForm.Dispose();
                return false;
            }

            //保存データをセキュリティファイルに上書きする
            try
            {
                File.Copy(TmpSaveDBPath, securityFile, true);
            }
            catch (Exception)
            {
                saveDataForm.Dispose();
                return false;
            }

            //保存後は編集フラグを解除する
            someColumnDeleted = false;
            // Rows added since the load also drop to 0, so the close check sees no pending change
            // after a successful save.
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                if (!isNullValue(row.Cells[IsDirtyFlagColumn].Value) && (int)row.Cells[IsDirtyFlagColumn].Value != _IsNotDirty_)
                {
                    row.Cells[IsDirtyFlagColumn].Value = _IsNotDirty_;
                }
            }

            //保存したデータを作業用ファイルに反映する
            if (File.Exists(TmpDBPath))
            {
                File.Delete(TmpDBPath);
            }

            File.Copy(TmpSaveDBPath, TmpDBPath);

            saveDataForm.notifyClose();


            return true;
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            // Closing goes through MainForm_FormClosing, which may ask to save or cancel the
            // close.
            this.Close();
        }

        private void saveBtn_Click(object sender, EventArgs e)
        {
            if (history == null)
            {
                return;
            }

            // The result is ignored; save has already shown a message for every failure path
            // except a failed copy.
            save();
        }

        private string sortOrderToString(SortOrder o)
        {
            if (o == SortOrder.Descending)
            {
                return SortOrderDescending;
            }
            else if (o == SortOrder.Ascending)
            {
                return SortOrderAscending;
            }
            else
            {
                return SortOrderNone;
            }
        }

        /// <summary>
        /// Reverses sortOrderToString; "None" and any unknown text give Ascending, and updateCell
        /// deals with "None" before calling this.
        /// </summary>
        private ListSortDirection stringToSortOrder(string o)
        {
            if (o == SortOrderDescending)
            {
                return ListSortDirection.Descending;
            }
            else if (o == SortOrderAscending)
            {
                return ListSortDirection.Ascending;
            }
            else
            {
                return ListSortDirection.Ascending;
            }
        }

        /// <summary>
        /// The grid has the delete-button column at 0 with no table counterpart, so grid column n
        /// is table column n-1: name 1 maps to 0, and hidden password 5 maps to table password 4.
        /// </summary>
        private int toDataSourceCell(int i)
        {
            return i - 1;
        }

        /// <summary>
        /// Applies a change described by a dictionary with Row, Column and Value keys, plus IsDirty
        /// for ordinary cells. A header row with "None" sorts by name and then clears the view's
        /// sort. A delete-column entry removes the row if Value is null or otherwise re-inserts the
        /// stored fields at that index. A row flagged _IsNew_ is removed; any other cell value is
        /// written to both the table and the grid, along with its dirty flag.
        /// </summary>
        private void updateCell(Dictionary<string, object> data)
        {
            if (data != null)
            {
                if ((int)data["Row"] == HeaderRow && (int)data["Column"] != DeleteButtonColumn)    // ヘッダ行のソート
                {
                    if ((string)data["Value"] == SortOrderNone)
                    {
                        if (dataGridView1.SortedColumn != null)
                        {
                            dataGridView1.Sort(dataGridView1.Columns[NameColumn], ListSortDirection.Ascending);
                            ((DataTable)dataGridView1.DataSource).DefaultView.Sort = null;
                        }
                    }
                    else
                    {
                        ListSortDirection order = stringToSortOrder((string)data["Value"]);
                        dataGridView1.Sort(dataGridView1.Columns[(int)data["Column"]], order);
                    }
                }
                else
                {
                    if ((int)data["Column"] == DeleteButtonColumn)     // 行の削除・復元
                    {
                        DataTable sourceTable = (DataTable)dataGridView1.DataSource;
                        Dictionary<string, object> value = (Dictionary<string, object>)data["Value"];

                        if (value == null)
                        {
                            dataGridView1.Rows.RemoveAt((int)data["Row"]);
                        }
                        else
                        {
                            DataRow row = sourceTable.NewRow();
                            row["name"] = value["name"];
                            row["password_disp"] = value["password_disp"];
                            row["group_name"] = value["group_name"];
                            row["last_update"] = value["last_update"];
                            row["password"] = value["password"];
                            row["is_dirty"] = value["is_dirty"];

                            sourceTable.Rows.InsertAt(row, (int)data["Row"]);
                        }
                    }
                    else
                    {
                        if ((int)data["IsDirty"] == _IsNew_)
                        {
                            DataTable sourceTable = (DataTable)dataGridView1.DataSource;
                            sourceTable.Rows.RemoveAt((int)data["Row"]);

                            // Removing the table row already removes the bound grid row, so the
                            // index may now point at the placeholder, which cannot be removed.
                            if (!dataGridView1.Rows[(int)data["Row"]].IsNewRow)
                            {
                                dataGridView1.Rows.RemoveAt((int)data["Row"]);
                            }
                        }
                        else
                        {
                            DataTable sourceTable = (DataTable)dataGridView1.DataSource;

                            // Grows the table by one blank row when Row is past its end; Row 5 on
                            // a five-row table adds a sixth row.
                            if (sourceTable.Rows.Count <= (int)data["Row"])
                            {
                                sourceTable.Rows.Add(sourceTable.NewRow());
                            }

                            sourceTable.Rows[(int)data["Row"]][toDataSourceCell((int)data["Column"])] = data["Value"];
                            dataGridView1[(int)data["Column"], (int)data["Row"]].Value = data["Value"].ToString();
                            dataGridView1[IsDirtyFlagColumn, (int)data["Row"]].Value = data["IsDirty"];
                        }
                    }

                    dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }

                dataGridView1.Refresh();
            }
        }

        private void undoBtn_Click(object sender, EventArgs e)
        {
            if (history == null)
            {
                return;
            }
        }

        private void redoBtn_Click(object sender, EventArgs e)
        {
            if (history == null)
            {
                return;
            }
        }

        /// <summary>
        /// Exact match ignoring case, so "Int" is rejected while "interval" passes. The list is
        /// rebuilt on every call.
        /// </summary>
        private bool isReservedWord(string str)
        {
            List<string> reservedWords = new List<string>{
                "abstract", "ack", "base", "bel", "bool", "bs", "byte", "can", "case", "catch",
                "char", "class", "cr", "date", "date_and_time", "dc1", "dc2", "dc3", "dc4", "decimal",
                "del", "delegate", "dint", "dle", "double", "dword", "else", "em", "enq", "enum",
                "eot", "esc", "etb", "etx", "event", "false", "ff", "float", "fs", "gs",
                "ht", "if", "implicit", "in", "int", "interface", "internal", "is", "lf", "lint",
                "long", "lreal", "lword", "nak", "new", "none", "nul", "null", "object", "out",
                "override", "params", "private", "protected", "public", "real", "ref", "rs", "sbyte", "sealed",
                "short", "si", "sint", "sizeof", "so", "soh", "space", "stackalloc", "string", "struct",
                "stx", "sub", "syn", "this", "time", "time_of_day", "true", "typeof", "udint", "uint",
                "ulint", "ulong", "us", "usint", "ushort", "virtual", "void", "vt", "word", "wstring",
            };

            if (reservedWords.Contains(str, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ユーザ名妥当性検証。
        /// ユーザ名の先頭要素は数字であってはならない。
        /// </summary>
        /// <param name="value">対象カラムのユーザ名編集後文字列</param>
        /// <param name="row">対象カラムの行番号</param>
        private int validateUserName(object value, int row)
        {
            // 新規に作成した行で、かつユーザ名が入力されておらず(IsDirtyが更新されていない)、編集内容が空の場合(Escの場合こちらに入る)
            if (!isNullCell(row, IsDirtyFlagColumn) && ((int)dataGridView1.Rows[row].Cells[IsDirtyFlagColumn].Value & _IsDirty_) != _IsDirty_ && value.ToString() == "")
            {
                return _NAME_CANCEL_NEW_NAME;
            }
            //重複を確認
            bool nameExists = false;
            // 他の行のユーザ名と比較する
            string editedValue = dataGridView1.Rows[row].Cells[NameColumn].EditedFormattedValue.ToString();

            // Compares the edited text with every other row's stored name, case-sensitively;
            // deleted rows have already left the grid, so their names can be reused.
            foreach (DataGridViewRow templateRow in dataGridView1.Rows)
            {
                if (templateRow.Index != row && !DBNull.Value.Equals(templateRow.Cells[NameColumn].Value) &&
                    templateRow.Cells[NameColumn].Value != null && templateRow.Cells[NameColumn].Value.ToString().Equals(editedValue))
                {
                    nameExists = true;
                    break;
                }
            }

            if (nameExists)
                return _NAME_ALREADY_EXIST;

            if (value.ToString().Length < 1 || value.ToString().Length > 512)
            {
                return _NAME_INVALID;
            }

            //先頭が数字
            Regex regex = new Regex("^[0-9]");
            Match m = regex.Match(value.ToString());

            if (m.Success)
            {
                return _NAME_INVALID;
            }

            foreach (Char c in value.ToString())
            {
                switch (CharUnicodeInfo.GetUnicodeCategory(c))
                {
                    case UnicodeCategory.UppercaseLetter:
                    case UnicodeCategory.LowercaseLetter:
                    case UnicodeCategory.TitlecaseLetter:
                    case UnicodeCategory.ModifierLetter:
                    case UnicodeCategory.OtherLetter:
                    case UnicodeCategory.NonSpacingMark:
                    case UnicodeCategory.SpacingCombiningMark:
                        continue;
                    default:
                        return _NAME_INVALID;
                }
            }

            //予約語
            if (isReservedWord(value.ToString()))
            {
                return _NAME_INVALID;
            }

            return _VALID;
        }

        /// <summary>
        /// パスワード妥当性検証
        /// </summary>
        /// <param name="value">対象カラムのパスワード編集後文字列</param>
        /// <param name="row">対象カラムの行番号</param>
        private int validatePassword(object value, int row)
        {
            // 新規に作成した行で、かつユーザ名が入力されておらず(IsDirtyが更新されていない)、編集内容が空の場合(Escの場合こちらに入る)
            if (!isNullCell(row, IsDirtyFlagColumn) && ((int)dataGridView1.Rows[row].Cells[IsDirtyFlagColumn].Value & _IsDirty_) != _IsDirty_ && value.ToString() == "")
            {
                return _PWD_CANCEL_NEW_PWD;
            }

            else if (value == null || DBNull.Value.Equals(value))
            {
                return _PWD_NULL;
            }


            if (dbinfo.complexPassword == 1)
            {

                // Needs a lowercase letter, an uppercase letter, a digit and an ASCII symbol from
                // the ranges !-/, :-@, [-` or {-~, with 8 to 100 characters in total; "Abcdef1!"
                // passes and "abcdef1!" fails.
                Regex regex = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[!-/:-@[-`{-~]).{8,100}$");
                Match m = regex.Match(value.ToString());

                if (!m.Success)
                {
                    return _PWD_NOT_SATISFIED_RULE;
                }
            }
            else
            {
                // Simple mode checks only the length, 3 to 100, which matches the password
                // column's input limit of 200 or less.
                if (value.ToString().Length < PasswordMinLength || value.ToString().Length > 100)
                {
                    return _PWD_NOT_SATISFIED_RULE;
                }
            }
            return _VALID;
        }

        private void discardEdit(int column, int row)
        {
            // The row-level "error" text is what CellEndEdit checks to restore orgData and then
            // clear the marker.
            dataGridView1.Rows[row].ErrorText = "error";
            dataGridView1.CancelEdit();
        }

        /// <summary>
        /// Yes cancels validation, which keeps the cell in edit mode so the user can correct the
        /// value; any other answer throws the edit away through discardEdit.
        /// </summary>
        private void KeepEditOrDiscard(string msg, DataGridViewCellValidatingEventArgs e)
        {
            ConfirmDialog cd = new ConfirmDialog(msg);
            if (cd.ShowDialog(this) == DialogResult.Yes)
            {
                e.Cancel = true;
            }
            else
            {
                discardEdit(e.ColumnIndex, e.RowIndex);
            }
            cd.Dispose();
        }




        /// <summary>
        /// 既存行のパスワード列かどうか(編集中止時に元の値に戻す対象)
        /// </summary>
        private bool isRestorePasswordCellValue(int rowIndex, int columnIndex)
        {
            // Rows above the add-row placeholder are rows already in the table; only their
            // password cells are reset to the captured value.
            if (rowIndex < dataGridView1.NewRowIndex
                && columnIndex == PasswordDisplayColumn)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 編集確定時は値を反映し、破棄時は元に戻す(isRestorePasswordCellValueで確認)
        /// </summary>
        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (history == null)
            {
                return;
            }
            if (dataGridView1.Rows[e.RowIndex].ErrorText.Equals("error") || !isCurrentCellDirty)
            {
                //Monoは検証中に破棄した編集値も確定するため、元の値に戻す
                if (isRestorePasswordCellValue(e.RowIndex, e.ColumnIndex) || IsMono)
                {
                    //パスワードの編集を中止した場合に'-'に戻す
                    dataGridView1[e.ColumnIndex, e.RowIndex].Value = orgData;
                }

                dataGridView1.Rows[e.RowIndex].ErrorText = null;
            }
            else
            {
                if (e.ColumnIndex == PasswordDisplayColumn
                    && !isNullCell(e.RowIndex, e.ColumnIndex) && dataGridView1[e.ColumnIndex, e.RowIndex].Value != null)
                {
                    // The typed text stays in the display cell; CellFormatting shows it unmasked
                    // only while showPasswordBtn is checked and the hidden last update is -1.
                    dataGridView1[ActPasswordColumn, e.RowIndex].Value = getHashPassword(dataGridView1[e.ColumnIndex, e.RowIndex].Value.ToString());

                    //パスワードが編集された場合に-1をセットして判定 
                    dataGridView1[ActLastUpdateColumn, e.RowIndex].Value = -1;
                }

                int dirtyFlag = _IsNotDirty_;
                if (!isNullCell(e.RowIndex, IsDirtyFlagColumn) && !isNullValue(dataGridView1[IsDirtyFlagColumn, e.RowIndex].Value))
                {
                    dirtyFlag = (int)dataGridView1[IsDirtyFlagColumn, e.RowIndex].Value;     //2回連続で編集した場合以前の情報を保持しておく必要
                }

                //dataGridView.Cells[6]の値を1にする        
                dataGridView1[IsDirtyFlagColumn, e.RowIndex].Value = dirtyFlag | _IsDirty_;

                // user_idが未設定の場合は最大値+1を割り当てる
                if (isNullCell(e.RowIndex, UserIdColumn))
                {
                    if (((DataTable)dataGridView1.DataSource).Rows.Count != 0)
                    {
                        // The next id is MAX plus one over the table; with ids 1, 2 and 7, the new
                        // row gets 8. MAX ignores rows whose user_id is still empty.
                        int maxUserId = Convert.ToInt32(((DataTable)dataGridView1.DataSource).Compute("MAX(user_id)", null));
                        dataGridView1[UserIdColumn, e.RowIndex].Value = maxUserId + 1;
                    }
                    else
                    {
                        dataGridView1[UserIdColumn, e.RowIndex].Value = 1;
                    }
                }
            }

            //Monoはグループ名のまま確定するため、リスト順の値に戻す
            object groupIndex = e.ColumnIndex == GroupColumn && !isNullCell(e.RowIndex, e.ColumnIndex) ? getGroupIndex(dataGridView1[e.ColumnIndex, e.RowIndex].Value.ToString()) : null;
            if (groupIndex != null)
            {
                dataGridView1[e.ColumnIndex, e.RowIndex].Value = groupIndex;
            }

            isCurrentCellDirty = false;
            dataGridView1[e.ColumnIndex, e.RowIndex].ErrorText = null;
        }




        /// <summary>
        /// Only real edits on committed rows are checked: the add-row placeholder and unchanged
        /// cells return without validation. Group and date cells have no rule here, so any change
        /// to them passes.
        /// </summary>
        private void dataGridView1_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // history が null の間はデータグリッドビューの表示はしているが編集は不可能
            if (history == null)
            {
                return;
            }

            //MonoはIsCurrentCellDirtyを更新しないため、編集後と編集前の表示値を比べる
            bool cellDirty = IsMono ? !Equals(e.FormattedValue, dataGridView1[e.ColumnIndex, e.RowIndex].FormattedValue) : dataGridView1.IsCurrentCellDirty;
            if (e.RowIndex == dataGridView1.NewRowIndex || !cellDirty)
            {
                return;
            }

            isCurrentCellDirty = true;

            if (e.ColumnIndex == PasswordDisplayColumn)
            {
                int returnCode = validatePassword(e.FormattedValue, e.RowIndex);
                switch (returnCode)
                {
                    case _PWD_CANCEL_NEW_PWD:
                    case _PWD_NOT_CHANGED:
                        discardEdit(e.ColumnIndex, e.RowIndex);
                        break;
                    case _PWD_NULL:
                    case _PWD_NOT_SATISFIED_RULE:
                        KeepEditOrDiscard(PasswordRuleNotSatisfied, e);
                        break;
                    default:
                        break;
                }
                return;
            }

            if (e.ColumnIndex == NameColumn)
            {
                switch (validateUserName(e.FormattedValue, e.RowIndex))
                {
                    case _NAME_CANCEL_NEW_NAME:
                    case _NAME_INVALID:
                        KeepEditOrDiscard(UserNameInvalid, e);
                        break;
                    case _NAME_ALREADY_EXIST:
                        // Shows the duplicate name currently in the editor inside the message.
                        KeepEditOrDiscard(string.Format(UserNameExisted, dataGridView1.CurrentCell.EditedFormattedValue.ToString()),e);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 既存行のセル検証後、編集中であれば編集を終了する
        /// </summary>
        private void dataGridView1_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            //MonoはEndEditの確定処理中にこのイベントを発生させるため、ここでEndEditを呼ぶと再帰する
            if (e.RowIndex < dataGridView1.NewRowIndex && dataGridView1.IsCurrentCellInEditMode && !IsMono)
            {
                dataGridView1.EndEdit();
          
          
            }

        }

        /// <summary>
        /// orgData is captured before the placeholder is cleared, so a discarded password edit gets
        /// "-" back. Empty cells need no further work.
        /// </summary>
        private void dataGridView1_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (history == null)
            {
                return;
            }

            //Monoは追加行のまま編集を終えると例外になるため、編集開始時に確定して通常の行にする
            if (e.RowIndex == dataGridView1.NewRowIndex && IsMono)
            {
                BindingContext[dataGridView1.DataSource].EndCurrentEdit();
            }

            orgData = dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            if (Convert.ToString(dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) == "")
            {
                return;
            }

            if (e.ColumnIndex == PasswordDisplayColumn
                && !isNullCell(e.RowIndex, PasswordDisplayColumn)
                && dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString() != ""
                && (string)dataGridView1[PasswordDisplayColumn, e.RowIndex].Value == HashValueString)
            {
                // Starts a password edit on an empty editor rather than on "-", so the placeholder
                // cannot be saved as a password.
                dataGridView1[e.ColumnIndex, e.RowIndex].Value = "";
            }

        }

        /// <summary>
        /// Ends the current edit when the grid cancels a row edit, so the cell goes through
        /// validation and end-edit handling.
        /// </summary>
        private void dataGridView1_CancelRowEdit(object sender, QuestionEventArgs e)
        {
            dataGridView1.EndEdit();
        }

        /// <summary>
        /// A header click means a sort. Committing and ending the edit first pushes the pending
        /// value through validation and CellEndEdit before rows move, and Refresh redraws the
        /// masked cells.
        /// </summary>
        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (history == null)
            {
                return;
            }
            if (e.RowIndex == HeaderRow && e.ColumnIndex != DeleteButtonColumn)
            {
                if (dataGridView1.IsCurrentCellInEditMode)
                {
                    dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
                    dataGridView1.EndEdit();
                }

                dataGridView1.Refresh();
            }
        }

        private void dataGridView1_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (history == null)
            {
                return;
            }
        }

        /// <summary>
        /// Same empty test as isNullCell, applied to a value already in hand.
        /// </summary>
        private bool isNullValue(object value)
        {
            if (value == null || DBNull.Value.Equals(value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles delete-button clicks on real rows. DataRowView.Delete marks the bound DataRow
        /// deleted, which takes it out of the grid, so save leaves it out; someColumnDeleted keeps
        /// the change visible to the close check.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (history == null)
            {
                return;
            }

            if (e.ColumnIndex == DeleteButtonColumn && e.RowIndex >= 0 && !dataGridView1.CurrentRow.IsNewRow)
            {
                ConfirmDialog cd = new ConfirmDialog(DeleteRowConfirmation);
                if (cd.ShowDialog(this) == DialogResult.Yes)
                {
                    //Monoは削除した行のセルを現在のセルとして残し、次の移動で例外になるため、先に外す
                    if (IsMono)
                    {
                        dataGridView1.CurrentCell = null;
                    }
                    ((DataRowView)dataGridView1.Rows[e.RowIndex].DataBoundItem).Delete();
                    someColumnDeleted = true;
                }
                cd.Close();
                cd.Dispose();
            }
        }

        /// <summary>
        /// Masks the password column when the toggle is off, when the hidden last update is
        /// anything but -1, or when the value is the "-" placeholder. The unmasked value goes into
        /// the row Tag for EditingControlShowing. Example: "Abcdef1!" shows as "********" unless it
        /// was just set and the toggle is on. Group positions are shown as names.
        /// </summary>
        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (history == null)
            {
                return;
            }

            if (e.ColumnIndex == PasswordDisplayColumn && e.Value != null) //パスワード列は表示時に伏字にする
            {
                if (!showPasswordBtn.Checked || (!isNullCell(e.RowIndex, ActLastUpdateColumn) && double.Parse(dataGridView1[ActLastUpdateColumn, e.RowIndex].Value.ToString()) != -1) || (!isNullValue(e.Value) && e.Value.ToString().Equals(HashValueString)))
                {
                    dataGridView1.Rows[e.RowIndex].Tag = e.Value;
                    e.Value = new string('*', e.Value.ToString().Length);
                }
            }

            // Group cells hold list positions such as "1"; the matching group row supplies the
            // name that is shown.
            if (e.ColumnIndex == GroupColumn && e.Value != null) //Monoはグループ列の値(リスト順)を名前にしないため、グループ名で表示する
            {
                foreach (DataRow groupRow in ((DataTable)group_name.DataSource).Rows)
                {
                    if (groupRow["value"].Equals(e.Value))
                    {
                        e.Value = groupRow["display"];
                        break;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// The password editor would otherwise start from the masked text, so it takes the row Tag,
        /// the last value CellFormatting replaced with asterisks.
        /// </summary>
        private void dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (history == null)
            {
                return;
            }

            if (dataGridView1.CurrentRow.Tag != null && dataGridView1.CurrentCell.ColumnIndex == PasswordDisplayColumn)
            {
                e.Control.Text = dataGridView1.CurrentRow.Tag.ToString();
            }

            //Monoはグループ列の編集開始時に先頭のグループを選ぶため、セルのグループを選び直す
            if (IsMono && dataGridView1.CurrentCell.ColumnIndex == GroupColumn)
            {
                ComboBox groupComboBox = (ComboBox)e.Control;
                groupComboBox.SelectedIndex = groupComboBox.FindStringExact(Convert.ToString(dataGridView1.CurrentCell.FormattedValue));
            }
        }

        /// <summary>
        /// Refresh reruns CellFormatting, which reads the new Checked state and masks or unmasks
        /// the password cells.
        /// </summary>
        private void showPasswordBtn_Click(object sender, EventArgs e)
        {
            if (history == null)
            {
                return;
            }
            dataGridView1.Refresh();
        }

        /// <summary>
        /// Offers to save when something was deleted or any row has a nonzero dirty flag; a failed
        /// save cancels the close. It then counts users in the group with the highest
        /// security_level in the working copy. If several groups share that level, SQLite's scalar
        /// subquery uses only the first one it returns. Answering Yes to the warning keeps the form
        /// open.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (history == null)
            {
                return;
            }

            bool isDirty = someColumnDeleted;

            if (!isDirty)
            {
                foreach (DataGridViewRow row in dataGridView1.Rows)
                {
                    if (row.Cells.Count >= IsDirtyFlagColumn && !isNullValue(row.Cells[IsDirtyFlagColumn].Value) && (int)row.Cells[IsDirtyFlagColumn].Value != _IsNotDirty_)
                    {
                        isDirty = true;
                        break;
                    }
                }
            }

            if (isDirty)
            {
                ConfirmDialog cd = new ConfirmDialog(CloseWithDirty);
                if (cd.ShowDialog(this) == DialogResult.Yes)
                {
                    cd.Close();
                    cd.Dispose();

                    if (!save())
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

              // Runs on TmpDBPath, so it reflects the last load or save and not unsaved grid
              // edits.
              DataTable hiLevelUserCount = execQuery(TmpDBPath,
                @"SELECT COUNT(*) from users WHERE group_id = (SELECT group_id from user_group WHERE security_level = (SELECT MAX(security_level) from user_group))");          
 
              if (int.Parse(hiLevelUserCount.Rows[0][0].ToString()) == 0)
              {
                  ConfirmDialog cd1 = new ConfirmDialog(CloseWithNoHiLevelUser);
                  if (cd1.ShowDialog(this) == DialogResult.Yes)
                {
                    cd1.Close();
                    cd1.Dispose();
                    e.Cancel = true;
                    return;
                }
                cd1.Close();
                cd1.Dispose();
              }
                        
            // Runs only when the close was not cancelled, and disposes the form and its
            // components.
            Dispose();
        }
    }
}
