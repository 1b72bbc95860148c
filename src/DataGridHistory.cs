/*
 * Records grid cell edits as before/after pairs so they can be undone and redone. Note captures a
 * cell's row, column, value and dirty flag before an edit, and Commit pairs that snapshot with the
 * cell's state after the edit. cursorPos counts the entries that are currently applied. Undo and
 * Prev read the before-state of entry cursorPos-1, and Redo and Next read the after-state of entry
 * cursorPos. Once 1024 entries exist, Note and Commit do nothing.
 */
using System.Collections.Generic;

namespace UserManagementTool
{
    public class EditData
    {
        public EditData()
        {
        }
        public EditData(Dictionary<string, object> original, Dictionary<string, object> changed)
        {
            // フィールド初期化
            OriginalData = original;
            ChangedData = changed;
        }
        public Dictionary<string, object> OriginalData { get; set; }
        public Dictionary<string, object> ChangedData { get; set; }
    }

    public class DataGridHistory
    {
        private const int MaxLength = 1024;
        // OriginalData と ChangedData が格納される
        List<EditData> history = new List<EditData>();

        /// <summary>
        /// Ranges from 0 to history.Count; entries below it are applied, entries from it upward can
        /// be redone.
        /// </summary>
        private int cursorPos; // 現在の位置
        public Dictionary<string, object> originalData = new Dictionary<string, object>();

        public DataGridHistory()
        {
            cursorPos = 0;
        }

        public void Note(int row, int col,object value, int isDirty)
        {
            // 入力履歴の最大値を超えるとそれ以降は記憶できない
            if (history.Count >= MaxLength)
            {
                return;
            }

            // A new dictionary is made each time, so a later Note never alters the snapshot held
            // by an already committed entry.
            originalData = new Dictionary<string, object>();
            originalData["Row"] = row;
            originalData["Column"] = col;
            originalData["Value"] = value;
            originalData["IsDirty"] = isDirty;
        }

        public void Commit(int row, int col, object value, int isDirty)
        {
            if (history.Count >= MaxLength)
            {
                return;
            }

            // Undo していく途中で誰かが別の操作を行なうと、やり直し操作ができなくなる
            if (cursorPos < history.Count)
            {
                // Drops the redo tail: with 5 entries and two undos, cursorPos is 3, so entries 3
                // and 4 are removed and the new entry lands at index 3, leaving cursorPos at 4.
                history.RemoveRange(cursorPos, (history.Count - cursorPos));
            }

            Dictionary<string, object> changedData = new Dictionary<string, object>();
            changedData["Row"] = row;
            changedData["Column"] = col;
            changedData["Value"] = value;
            changedData["IsDirty"] = isDirty;
            // Pairs with the snapshot most recently set by Note, so Note must run before each
            // Commit.
            history.Add(new EditData(originalData, changedData));
            cursorPos++;
        }

        public Dictionary<string, object> Prev
        {
            get
            {
                if (cursorPos > 0)
                {
                    return history[cursorPos - 1].OriginalData;
                }
                return null;
            }
        }
        public Dictionary<string, object> Next
        {
            get
            {
                if(cursorPos < history.Count)
                {
                    return history[cursorPos].ChangedData;
                }
                return null;
            }
        }
        public Dictionary<string, object> Undo()
        {
            // Prev is read before the decrement, so this returns the before-state of the entry
            // being undone; with nothing to undo it returns null and the cursor stays put.
            var data = Prev;
            if(cursorPos > 0)
            {
                cursorPos--;
            }
            return data;
        }
        public Dictionary<string, object> Redo()
        {
            // Read before the increment, so this returns the after-state of the entry being
            // redone, or null at the end of the history.
            var data = Next;
            if(cursorPos < history.Count)
            {
                cursorPos++;
            }
            return data;
        }
        public void Cancel()
        {
            originalData.Clear();
        }
    }
}
