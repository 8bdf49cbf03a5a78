/*
 * Lets the user either create a new online shape library or pick one of the account's libraries
 * that the current collection does not already hold, and passes the result to the ItemAdded
 * handlers. The owner supplies the account manager and the library collection through the setters,
 * and the action button stays disabled until the collection is set. Switching to the load option
 * or pressing refresh asks the account manager to reload its list. The list is refilled when the
 * manager raises ShapeLibrariesUpdated. Each request runs asynchronously, and every callback goes
 * through ControlUtils.ExecuteThreadSafeAsync before it touches the controls.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Core.Account;
using Lantevex.QuataTor.UI.Common.Utilities;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls
{
    /// <summary>
    /// Creates a new shared shape library or adds one of the account's libraries. Without an
    /// account it asks, through ShowingMessage, for the account dialog instead.
    /// </summary>
    internal sealed class SharedShapesView : UserControl
    {
        public enum DisplayMode
        {
            Default
        }

        /// <summary>
        /// Single-column table that holds the six child controls in the order the constructor adds
        /// them.
        /// </summary>
        private readonly ButtonTablePanel table = new ButtonTablePanel();
        private readonly KryptonRadioButton createOption = new KryptonRadioButton();
        private readonly KryptonRadioButton loadOption = new KryptonRadioButton();
        private readonly ListBox libraryList = new ListBox();
        private readonly KryptonButton refreshButton = new KryptonButton();
        private readonly KryptonButton actionButton = new KryptonButton();
        private readonly KryptonLabel statusLabel = new KryptonLabel();

        private IAccountManager accountManager;
        private IOnlineShapeLibraryCollection onlineShapeLibraries;
        private DisplayMode displayMode;
        private EventHandler<ItemEventArgs<IOnlineShapeLibrary>> itemAdded;
        private EventHandler showingMessage;

        public SharedShapesView()
        {
            createOption.Text = Strings.ShapeLibraryCreateOption;
            createOption.Checked = true;
            loadOption.Text = Strings.ShapeLibraryLoadOption;
            // Checking the load option reloads the account's list. Unchecking it only updates
            // visibility and the button text.
            loadOption.CheckedChanged += (s, e) => UpdateState(loadOption.Checked);
            libraryList.DisplayMember = "Name";
            libraryList.Height = 80;
            // A new selection can enable the action button in load mode, so the state is
            // recomputed without a reload.
            libraryList.SelectedIndexChanged += (s, e) => UpdateState(false);
            refreshButton.Text = Strings.ShapeLibrariesRefreshButton;
            refreshButton.AutoSize = true;
            refreshButton.Click += (s, e) => UpdateState(true);
            actionButton.AutoSize = true;
            actionButton.Click += (s, e) => AddLibrary();

            table.ColumnCount = 1;
            table.AutoSize = true;
            table.Dock = DockStyle.Fill;
            foreach (Control control in new Control[] { createOption, loadOption, libraryList, refreshButton, actionButton, statusLabel })
            {
                // Only the list fills its cell, and the other controls keep their natural size.
                control.Dock = control == libraryList ? DockStyle.Fill : DockStyle.None;
                table.Controls.Add(control);
            }
            Controls.Add(table);
            // Sets the starting state: create is checked, so the list and refresh button start
            // hidden and the button shows the create text.
            UpdateState(false);
        }

        public IAccountManager GetAccountManager()
        {
            return accountManager;
        }

        public void SetAccountManager(IAccountManager value)
        {
            // Detaching from the previous manager first keeps the handler from being attached
            // twice or left on a manager that is no longer used.
            if (accountManager != null)
            {
                accountManager.ShapeLibrariesUpdated -= ShapeLibrariesUpdated;
            }
            accountManager = value;
            if (accountManager != null)
            {
                accountManager.ShapeLibrariesUpdated += ShapeLibrariesUpdated;
            }
        }

        public void SetOnlineShapeLibraries(IOnlineShapeLibraryCollection value) { onlineShapeLibraries = value; UpdateState(false); }
        public void SetDisplayMode(DisplayMode value) { displayMode = value; }
        public void AddItemAddedHandler(EventHandler<ItemEventArgs<IOnlineShapeLibrary>> handler) { itemAdded += handler; }
        public void AddShowingMessageHandler(EventHandler handler) { showingMessage += handler; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the account manager so its ShapeLibrariesUpdated event no longer
                // reaches this control once it is disposed.
                SetAccountManager(null);
            }
            base.Dispose(disposing);
        }

        private bool HasAccount()
        {
            // An account counts only when the manager, its credentials and a non-empty username
            // are all present.
            return accountManager != null && accountManager.Credentials != null && !string.IsNullOrEmpty(accountManager.Credentials.Username);
        }

        /// <summary>
        /// Shows the account's library list while adding an existing library, and loads it again
        /// when asked to.
        /// </summary>
        private void UpdateState(bool reload)
        {
            bool load = loadOption.Checked;
            libraryList.Visible = refreshButton.Visible = load;
            actionButton.Text = load ? Strings.ShapeLibraryAddButton : Strings.ShapeLibraryCreateButton;
            // Create needs only the collection, while add also needs a selected library. For
            // example, with the collection set and load checked but nothing selected, the button
            // is disabled.
            actionButton.Enabled = onlineShapeLibraries != null && (!load || libraryList.SelectedItem != null);
            // Without an account nothing is requested, and the list stays as it was.
            if (reload && HasAccount())
            {
                statusLabel.Text = Strings.LoadShapeLibraryListStatus;
                accountManager.UpdateShapeLibraries(true);
            }
        }

        private void ShapeLibrariesUpdated(object sender, EventArgs e)
        {
            ControlUtils.ExecuteThreadSafeAsync(this, () =>
            {
                statusLabel.Text = string.Empty;
                libraryList.Items.Clear();
                // The account's library list is enumerated under its SyncRoot lock so it cannot
                // change while it is being read.
                lock (accountManager.ShapeLibraries.SyncRoot)
                {
                    // Libraries whose Id already appears in the collection are left out. If the
                    // account has A, B and C and the collection holds B, the list shows A and C.
                    libraryList.Items.AddRange(accountManager.ShapeLibraries.Where(item => onlineShapeLibraries == null || !onlineShapeLibraries.OfType<IOnlineShapeLibrary>().Any(library => library.Id == item.Id)).ToArray());
                }
                UpdateState(false);
            });
        }

        /// <summary>
        /// Creates a library, or downloads the chosen one, and reports it through ItemAdded.
        /// </summary>
        private void AddLibrary()
        {
            // Without an account, the ShowingMessage handlers are raised instead of sending a
            // request.
            if (!HasAccount())
            {
                if (showingMessage != null)
                {
                    showingMessage(this, EventArgs.Empty);
                }
                return;
            }

            ShapeLibraryItem item = libraryList.SelectedItem as ShapeLibraryItem;
            // Loading needs both the load option and a selected ShapeLibraryItem. Otherwise a new
            // library is created.
            bool load = loadOption.Checked && item != null;
            IRequest<IOnlineShapeLibrary> request = load ? onlineShapeLibraries.DownloadShapeLibrary(item.Id) : onlineShapeLibraries.CreateShapeLibrary();
            // The failure text is chosen here so the error box matches the request that was
            // actually sent.
            string failure = load ? Strings.DownloadShapeLibraryFailure : Strings.CreateShapeLibraryFailure;
            statusLabel.Text = load ? Strings.DownloadShapeLibraryStatus : Strings.CreateShapeLibraryStatus;
            // The button stays disabled while the request runs, and UpdateState in either callback
            // enables it again.
            actionButton.Enabled = false;
            request.ExecuteAsync(
                library => ControlUtils.ExecuteThreadSafeAsync(this, () =>
                {
                    statusLabel.Text = string.Empty;
                    // UpdateState runs before ItemAdded is raised, so the button state is already
                    // restored when the handlers run.
                    UpdateState(false);
                    if (itemAdded != null)
                    {
                        itemAdded(this, new ItemEventArgs<IOnlineShapeLibrary>(library));
                    }
                }),
                ex => ControlUtils.ExecuteThreadSafeAsync(this, () =>
                {
                    statusLabel.Text = string.Empty;
                    UpdateState(false);
                    Dialogs.ShowErrorMessageBox(this, ex, failure);
                }));
        }
    }
}
