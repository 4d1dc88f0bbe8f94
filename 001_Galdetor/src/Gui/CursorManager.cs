/*
 * Shows a wait cursor on a form and its owned forms while any DataType item is pending, and
 * restores the default once the last one finishes. The public methods update the pending list,
 * then SetCursors walks each form's control tree, marshalling to the UI thread when required; only
 * Form instances get their cursor changed.
 */
using System;
using System.Collections.Generic;
using Galdetor.Data;
using System.Windows.Forms;

namespace Galdetor.Gui
{
    /// <summary>
    /// Manages the Cursor for a Galdetor form.
    /// </summary>
    public class CursorManager
    {
        /// <summary>
        /// Each DataType appears here at most once, and the wait cursor stays until the list is
        /// empty.
        /// </summary>
        private List<DataType> itemQueue = new List<DataType>();
        private Form topLevelForm;

        public CursorManager(Form topLevelControl)
        {
            this.topLevelForm = topLevelControl;
        }

        /// <summary>
        /// Resets the Cursor for the Form to default.
        /// </summary>
        public void Reset()
        {
            // Only the top-level form is reset and the pending list is kept, so
            // WaitForItemFinished still decides when waiting ends.
            if(topLevelForm != null)
                SetCursors(topLevelForm, null, Cursors.Default);
        }

        /// <summary>
        /// Sets the Cursor to WaitCursor for a DataType.
        /// </summary>
        public void WaitForItem(DataType dataType)
        {
            if(topLevelForm != null && !itemQueue.Contains(dataType))
            {
                itemQueue.Add(dataType);
                Cursor newCursor = Cursors.WaitCursor;
                SetCursors(topLevelForm, dataType, newCursor);
                foreach(Form form in topLevelForm.OwnedForms) SetCursors(form, dataType, newCursor);
            }
        }

        /// <summary>
        /// Resets the Cursor to Default.
        /// </summary>
        public void WaitForItemFinished(DataType dataType)
        {
            if(topLevelForm != null && itemQueue.Contains(dataType))
            {
                itemQueue.Remove(dataType);
                // With A and B pending, finishing A leaves a count of 1 and keeps the wait cursor,
                // and finishing B restores the default.
                if(itemQueue.Count == 0)
                {
                    Cursor defaultCursor = Cursors.Default;
                    SetCursors(topLevelForm, null, defaultCursor);
                    foreach(Form form in topLevelForm.OwnedForms) SetCursors(form, null, defaultCursor);
                }
            }
        }

        #region Cross-thread help methods
        private delegate void SetCursorCallBack(Control control, DataType? dataType, Cursor cursor);

        private void SetCursors(Control control, DataType? dataType, Cursor cursor)
        {
            if (topLevelForm != null)
            {
                if (!control.InvokeRequired)
                    SetCursor(control, cursor);
                else
                {
                    SetCursorCallBack callback = new SetCursorCallBack(SetCursor);
                    // The DataType travels with the queued call so SetCursor can recheck it on the
                    // UI thread.
                    control.BeginInvoke(callback, new object[] { control, dataType, cursor });
                }
                foreach (Control cont in control.Controls)
                    SetCursors(cont, dataType, cursor);
            }
        }
        private void SetCursor(Control control, DataType? dataType, Cursor cursor)
        {
            if (topLevelForm != null)
            {
                // A wait request whose item finished before this deferred call ran is dropped, so
                // it cannot overwrite a restored default, while a null type always applies.
                if (dataType != null)
                {
                    if (itemQueue.Contains(dataType.Value))
                        SetCursor(control, cursor);
                }
                else
                    SetCursor(control, cursor);
            }
        }
        private void SetCursor(Control control, Cursor cursor)
        {
            // SetCursors visits child controls, but only forms are changed.
            if (topLevelForm != null && control is Form)
                control.Cursor = cursor;
        }
        #endregion
    }
}
