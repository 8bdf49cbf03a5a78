/*
 * Lets a user either create a new account or log in to an existing one through an IAccountManager,
 * and shows the stored credentials at the top of the dialog. Assigning AccountManager subscribes
 * to its credentials' Changed event, so the status row follows later credential updates. Create
 * and login each start an asynchronous request and keep it in _request under _requestSync, so the
 * cancel buttons and Dispose can abort it. They then pump the message loop until a completion
 * callback fires. UpdateControls switches between the idle and busy layouts. On success, the
 * entered email and password are stored in the manager's credentials.
 */
#region File usings

using System;
using System.ComponentModel;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Core.Account;
using Lantevex.QuataTor.UI.Common.Utilities;
using System.Drawing;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Model.Account;

#endregion

namespace Lantevex.QuataTor.UI.Account
{
  public partial class AccountForm : AutoSizeForm
  {
    /// <summary>
    /// Set only through AccountManager, so the Changed subscription always matches the current
    /// manager.
    /// </summary>
    private IAccountManager _accountManager;
    /// <summary>
    /// Guards _request, which the create and login handlers assign while cancel clicks and Dispose
    /// read it to abort.
    /// </summary>
    private readonly object _requestSync = new object();
    /// <summary>
    /// The request in flight, or null when idle. It is assigned before ExecuteAsync and cleared in
    /// each handler's finally block.
    /// </summary>
    private IRequestBase _request;
    private IContainer components;

    private KryptonPanel _mainPanel;
    private ButtonTablePanel _container;
    private KryptonGroup _group;
    private FlowLayoutPanel _buttonPanel;
    private KryptonButton _close;
    private KryptonRadioButton _createNew;
    private ButtonTablePanel _lblStatus;
    private KryptonLabel _lblAccount;
    private KryptonLabel _lblEmailAddress;
    private KryptonLinkLabel _manageAccount;
    private KryptonBorderEdge _statusSeparator;
    private ButtonTablePanel _createPanel;
    private KryptonLabel _lblCreatePassword;
    private KryptonLabel _lblCreateEmailAddress;
    private Panel _createEmailAddressPanel;
    private KryptonTextBox _createEmailAddress;
    private KryptonLabel _lblCreateAccountName;
    private Panel _createAccountNamePanel;
    private KryptonTextBox _createAccountName;
    private KryptonButton _createAccount;
    private FlowLayoutPanel _cancelPanelCreate;
    private KryptonButton _cancelCreateAccount;
    private KryptonLabel _lblCreateStatus;
    private KryptonRadioButton _logIn;
    private ButtonTablePanel _loginPanel;
    private KryptonLabel _lblLoginPassword;
    private Panel _loginPasswordPanel;
    private KryptonTextBox _loginPassword;
    private KryptonLabel _lblLoginEmailAddress;
    private Panel _loginEmailAddressPanel;
    private KryptonTextBox _loginEmailAddress;
    private KryptonButton _loginAccount;
    private FlowLayoutPanel _cancelPanelLogin;
    private KryptonButton _cancelLoginAccount;
    private KryptonLabel _lblLoginStatus;
    private KryptonLinkLabel _lblLostPassword;
    private ButtonTablePanel _createPasswordPanel;
    private KryptonTextBox _createPasswordConfirm;
    private KryptonLabel _lblCreatePassLength;
    private ButtonTablePanel _optionsPanel;

    /// <summary>
    /// The designer leaves _logIn checked, so UpdateControls(false) shows the login panel and hides
    /// the create panel. With an empty password box, UpdateCreatePassLength starts the hint at "(7
    /// left)".
    /// </summary>
    public AccountForm()
    {
      InitializeComponent();
      LocalizeComponent();

      _manageAccount.Values.Image = Resources.Resources.GetIconImage03();
      _lblLostPassword.Values.Image = Resources.Resources.GetIconImage03();

      UpdateControls(false);
      UpdateCreatePassLength();
    }

    public IAccountManager AccountManager
    {
      get { return _accountManager; }
      set
      {
        // Assigning the same instance again does nothing. Otherwise the old manager is detached
        // before the swap, so it stops calling into this form. Null is allowed, and Dispose uses
        // it to detach.
        if (!ReferenceEquals(_accountManager, value))
        {
          if (_accountManager != null)
          {
            _accountManager.Credentials.Changed -= OnCredentialsChanged;
          }
          _accountManager = value;
          if (_accountManager != null)
          {
            _accountManager.Credentials.Changed += OnCredentialsChanged;
          }
          EnsureCredentials();
        }
      }
    }

    /// <summary>
    /// Changed may be raised off the UI thread, so the refresh is posted to the form's thread
    /// instead of touching controls directly.
    /// </summary>
    private void OnCredentialsChanged(object sender, EventArgs e)
    {
      ControlUtils.ExecuteThreadSafeAsync(this, () => EnsureCredentials());
    }

    /// <summary>
    /// Covers a manager assigned before the window handle existed, so the status row is refreshed
    /// once the form can show it.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      if (_accountManager != null)
      {
        EnsureCredentials();
      }
      base.OnHandleCreated(e);
    }

    /// <summary>
    /// Clearing AccountManager removes the Changed handler, and any running request is aborted
    /// before the components are disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        AccountManager = null;
        AbortRequest();

        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Helpers

    private void LocalizeComponent()
    {
      // form
      Text = Strings.AccountDialogTitle;
      // account
      _manageAccount.Text = Strings.AccountManageLink;
      _createNew.Text = Strings.AccountCreateOption;
      // create account panel
      _lblCreateEmailAddress.Text = Strings.AccountEmailAddressLabel;
      _lblCreateAccountName.Text = Strings.AccountNameLabel;
      _lblCreatePassword.Text = Strings.AccountPasswordLabel;
      _createAccount.Text = Strings.AccountCreateButton;
      _cancelCreateAccount.Text = Strings.AbortButton;
      // login account panel
      _logIn.Text = Strings.AccountLoginOption;
      _lblLoginEmailAddress.Text = Strings.AccountEmailAddressLabel;
      _lblLoginPassword.Text = Strings.AccountPasswordLabel;
      _lblLostPassword.Text = Strings.AccountLostPasswordLink;
      _loginAccount.Text = Strings.AccountLoginButton;
      _cancelLoginAccount.Text = Strings.AbortButton;
      // close button
      _close.Text = Strings.CloseButton;
    }

    /// <summary>
    /// Does nothing when no request is running. Otherwise both status labels show the cancel text,
    /// and DoEvents lets it paint before Abort(true) runs. The lock is held throughout, so _request
    /// cannot be cleared midway.
    /// </summary>
    private void AbortRequest()
    {
      lock (_requestSync)
      {
        if (_request != null)
        {
          // we are trying to abort the request
          _lblCreateStatus.Text = _lblLoginStatus.Text = Strings.CancelRequestStatus;
          Application.DoEvents();
          _request.Abort(true);
        }
      }
    }

    /// <summary>
    /// The status row is shown only when a manager exists and both username and password are
    /// non-empty; the username is displayed as the email address.
    /// </summary>
    private void EnsureCredentials()
    {
      if (_accountManager == null || String.IsNullOrEmpty(_accountManager.Credentials.Username) ||
          String.IsNullOrEmpty(_accountManager.Credentials.Password))
      {
        _lblStatus.Visible = false;
        return;
      }
      _lblEmailAddress.Text = _accountManager.Credentials.Username;
      _lblStatus.Visible = true;
    }

    /// <summary>
    /// disableAll true gives the busy layout: action buttons are hidden and the cancel panel with
    /// its status label is shown. False restores the idle layout. Layout is suspended so all
    /// visibility changes apply in one pass.
    /// </summary>
    private void UpdateControls(bool disableAll)
    {
      _container.SuspendLayout();

      Control activeControl = null;

      // manage account
      _manageAccount.Enabled = !disableAll;
      // Focus is chosen from the state before this call, which is why it comes before Visible and
      // Enabled are updated. A panel that was hidden and is now selected focuses its email box. A
      // busy switch focuses the cancel button. A radio that was disabled means a request just
      // ended, so focus moves to the password box.
      if (_createNew.Checked)
      {
        if (!_createPanel.Visible)
        {
          activeControl = _createEmailAddress;
        }
        else if (disableAll)
        {
          activeControl = _cancelCreateAccount;
        }
        else if (!_createNew.Enabled)
        {
          activeControl = _createPasswordConfirm;
        }
      }
      _createPanel.Visible = _createNew.Checked;
      _createNew.Enabled = !disableAll;
      if (_createPanel.Visible)
      {
        _createEmailAddress.Enabled = !disableAll;
        _createAccountName.Enabled = !disableAll;
        _createPasswordConfirm.Enabled = !disableAll;
      }

      _cancelPanelCreate.Visible = disableAll;
      _createAccount.Visible = !disableAll;
      if (_logIn.Checked)
      {
        if (!_loginPanel.Visible)
        {
          activeControl = _loginEmailAddress;
        }
        else if (disableAll)
        {
          activeControl = _cancelLoginAccount;
        }
        else if (!_logIn.Enabled)
        {
          activeControl = _loginPassword;
        }
      }
      _loginPanel.Visible = _logIn.Checked;
      _logIn.Enabled = !disableAll;
      if (_loginPanel.Visible)
      {
        _loginEmailAddress.Enabled = !disableAll;
        _loginPassword.Enabled = !disableAll;
        _lblLostPassword.Enabled = !disableAll;
        _close.Enabled = !disableAll;
      }

      _cancelPanelLogin.Visible = disableAll;
      _loginAccount.Visible = !disableAll;
      _close.Enabled = !disableAll;

      if (activeControl != null)
      {
        ActiveControl = activeControl;
      }
      _container.ResumeLayout();
    }

    /// <summary>
    /// Aborts are expected and stay silent. Other errors are logged, and a null message falls back
    /// to the generic server failure text. The message box is posted to the UI thread because this
    /// runs from a request callback.
    /// </summary>
    private void LogRequestError(Exception exception, string message)
    {
      if (exception is RequestAbortedException)
      {
        return;
      }
      if (message == null)
      {
        message = Strings.ServerAccessFailure;
      }
      Logger.Error(message, exception);
      ControlUtils.ExecuteThreadSafeAsync(this, () => Dialogs.ShowErrorMessageBox(this, exception, message));
    }

    /// <summary>
    /// Trimmed text is checked, so "  abc1234 " counts as 7 characters and passes the password
    /// rule, while 7 spaces do not.
    /// </summary>
    private void UpdateCreateAccount()
    {
      _createAccount.Enabled =
        Utils.IsValidEmailAddress(_createEmailAddress.Text.Trim()) &&
        _createAccountName.Text.Trim().Length > 0 &&
        _createPasswordConfirm.Text.Trim().Length >= 7;
    }

    private void UpdateCreatePassLength()
    {
      // A 3-character password gives 7 - 3 = 4 and shows "(4 left)". At 7 or more the label turns
      // green and shows the OK text. Color.Empty returns the text to the palette colour.
      int length = 7 - _createPasswordConfirm.Text.Trim().Length;
      if (length <= 0)
      {
        // ok
        _lblCreatePassLength.StateCommon.ShortText.Color1 = Color.FromArgb(0x32, 0xB2, 0x32);
        _lblCreatePassLength.Text = Strings.OkButton;
      }
      else
      {
        _lblCreatePassLength.StateCommon.ShortText.Color1 = Color.Empty;
        _lblCreatePassLength.Text = String.Format("({0} left)", length);
      }
      _createPasswordConfirm.Width = 0; // force auto-size
    }

    #endregion

    #region Event handlers

    private void OnLogInChecked(object sender, EventArgs e)
    {
      UpdateControls(false);
    }

    private void OnCreateAccountTextChanged(object sender, EventArgs eventArgs)
    {
      UpdateCreateAccount();
    }

    private void OnCreatePasswordConfirmTextChanged(object sender, EventArgs eventArgs)
    {
      UpdateCreatePassLength();
      UpdateCreateAccount();
    }

    /// <summary>
    /// Enter in any create field submits only when the button is enabled, and marking it handled
    /// stops further handling of the key.
    /// </summary>
    private void OnCreataAccountKeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyData == Keys.Enter && _createAccount.Enabled)
      {
        OnCreateAccount(sender, EventArgs.Empty);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Login is enabled only for a valid trimmed email address and a trimmed password of at least 7
    /// characters.
    /// </summary>
    private void OnLoginTextChanged(object sender, EventArgs e)
    {
      _loginAccount.Enabled =
        Utils.IsValidEmailAddress(_loginEmailAddress.Text.Trim()) &&
        _loginPassword.Text.Trim().Length >= 7;
    }

    private void OnLoginKeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyData == Keys.Enter && _loginAccount.Enabled)
      {
        OnLoginAccount(sender, EventArgs.Empty);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Mouse capture is released before UpdateControls(true) hides this button. The try/finally
    /// guarantees the idle layout and cursor come back even if CreateAccount throws.
    /// </summary>
    private void OnCreateAccount(object sender, EventArgs e)
    {
      _createAccount.Capture = false;
      Cursor = Cursors.AppStarting;
      _lblCreateStatus.Text = String.Empty;
      UpdateControls(true);
      try
      {
        string emailAddress = _createEmailAddress.Text.Trim();
        string accountName = _createAccountName.Text.Trim();
        string password = _createPasswordConfirm.Text.Trim();
        // create the request
        string accountId = null;
        IRequest<string> request = _accountManager.CreateAccount(emailAddress, accountName, password);
        // IsAborted is checked on the raising thread and again when the marshalled action runs.
        // This keeps a late progress report from overwriting the cancel text.
        request.Progress += (s, pe) => {
          if (!request.IsAborted)
          {
            Action action = () => {
              if (!request.IsAborted)
              {
                _lblCreateStatus.Text = String.Format(Strings.AddAccountStatus, pe.Progress);
              }
            };
            ControlUtils.ExecuteThreadSafe(this, action);
          }
        };
        // Published before ExecuteAsync so a cancel click during the request can reach it.
        lock (_requestSync)
        {
          _request = request;
        }
        // some info - initial
        _lblCreateStatus.Text = String.Format(Strings.AddAccountStatus, 0f);
        // Either callback sets the flag. The DoEvents loop below keeps the dialog responsive,
        // including the cancel button, until that happens.
        SynchronizedValue<bool> syncValue = new SynchronizedValue<bool>(false);
        request.ExecuteAsync(
          account => {
            accountId = account;
            // dialog can be already disposed
            syncValue.Value = true;
          },
          ex => {
            ControlUtils.ExecuteThreadSafeAsync(this, () => {
              if (!request.IsAborted)
              {
                _lblCreateStatus.Text = String.Format(Strings.AddAccountStatus, 1);
              }
            });
            LogRequestError(ex, Strings.AddAccountFailure);
            // dialog can be already disposed
            syncValue.Value = true;
          });

        while (!syncValue.Value)
        {
          Application.DoEvents();
        }
        // accountId is set only by the success callback, so after a failure or abort nothing is
        // stored.
        if (accountId != null)
        {
          // now we can consider credentials hold by account manager valid
          _accountManager.Credentials.Set(emailAddress, password);
          Dialogs.ShowInfoMessageBox(this, Strings.AddAccountSuccess);
        }
      }
      finally
      {
        // Clearing _request under the lock means a later cancel click finds nothing to abort.
        lock (_requestSync)
        {
          _request = null;
        }
        UpdateControls(false);
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Uses the same busy-loop pattern as account creation. A null result means the error callback
    /// ran. A missing account or wrong password shows an information box, not an error.
    /// </summary>
    private void OnLoginAccount(object sender, EventArgs e)
    {
      _loginAccount.Capture = false;
      Cursor = Cursors.AppStarting;
      _lblLoginStatus.Text = String.Empty;
      UpdateControls(true);
      try
      {
        string emailAddress = _loginEmailAddress.Text.Trim();
        string password = _loginPassword.Text.Trim();
        // create the request
        AccountCheckResult result = null;
        IRequest<AccountCheckResult> request = _accountManager.CheckAccount(emailAddress, password);
        request.Progress += (s, pe) =>
        {
          if (!request.IsAborted)
          {
            Action action = () => {
              if (!request.IsAborted)
              {
                _lblLoginStatus.Text = String.Format(Strings.LoginStatus, pe.Progress);
              }
            };
            ControlUtils.ExecuteThreadSafe(this, action);
          }
        };
        lock (_requestSync)
        {
          _request = request;
        }
        // some info - initial
        _lblLoginStatus.Text = String.Format(Strings.LoginStatus, 0f);
        SynchronizedValue<bool> syncValue = new SynchronizedValue<bool>(false);
        request.ExecuteAsync(
          r => {
            result = r;
            // dialog can be already disposed
            syncValue.Value = true;
          },
          ex => {
            LogRequestError(ex, Strings.LoginFailure);
            // dialog can be already disposed
            syncValue.Value = true;
          });

        while (!syncValue.Value)
        {
          Application.DoEvents();
        }
        if (result != null)
        {
          if (result.Exists && result.PasswordMatch)
          {
            // now we can consider credentials hold by account manager valid
            _accountManager.Credentials.Set(emailAddress, password);
            Dialogs.ShowInfoMessageBox(this, Strings.LoginSuccess);
          }
          else
          {
            Dialogs.ShowInfoMessageBox(this, Strings.LoginIncorrect);
          }
        }
      }
      finally
      {
        lock (_requestSync)
        {
          _request = null;
        }
        UpdateControls(false);
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Only aborts; the waiting loop in the running handler ends when one of the request's
    /// callbacks sets its flag.
    /// </summary>
    private void OnCancelCreateAccount(object sender, EventArgs e)
    {
      _cancelCreateAccount.Capture = false;
      AbortRequest();
    }

    private void OnCancelLogin(object sender, EventArgs e)
    {
      _cancelLoginAccount.Capture = false;
      AbortRequest();
    }

    private void OnEmailAddressClicked(object sender, EventArgs e)
    {
      Utils.Execute(Consts.AccountUrl);
    }

    /// <summary>
    /// The trimmed login email, possibly empty, is formatted into the lost-password address before
    /// it is opened.
    /// </summary>
    private void OnLostPasswordClicked(object sender, EventArgs e)
    {
      Utils.Execute(string.Format(Consts.LostPasswordUrl, _loginEmailAddress.Text.Trim()));
    }

    #endregion

    #region Windows Form Designer generated code

    /// <summary>
    /// Builds the layout: _mainPanel holds _container, with the group in the first row and the
    /// close button in the second. The group's _optionsPanel stacks five rows: status, create
    /// radio, create panel, login radio and login panel. The action buttons start disabled and the
    /// cancel panels hidden. _close is the CancelButton with DialogResult.Cancel, so Escape closes
    /// the dialog.
    /// </summary>
    private void InitializeComponent()
    {
      _mainPanel = new KryptonPanel();
      _container = new ButtonTablePanel();
      _group = new KryptonGroup();
      _optionsPanel = new ButtonTablePanel();
      _lblStatus = new ButtonTablePanel();
      _lblAccount = new KryptonLabel();
      _lblEmailAddress = new KryptonLabel();
      _manageAccount = new KryptonLinkLabel();
      _statusSeparator = new KryptonBorderEdge();
      _createNew = new KryptonRadioButton();
      _createPanel = new ButtonTablePanel();
      _createPasswordPanel = new ButtonTablePanel();
      _createPasswordConfirm = new KryptonTextBox();
      _lblCreatePassLength = new KryptonLabel();
      _lblCreateEmailAddress = new KryptonLabel();
      _createEmailAddressPanel = new Panel();
      _createEmailAddress = new KryptonTextBox();
      _lblCreateAccountName = new KryptonLabel();
      _createAccountNamePanel = new Panel();
      _createAccountName = new KryptonTextBox();
      _lblCreatePassword = new KryptonLabel();
      _createAccount = new KryptonButton();
      _cancelPanelCreate = new FlowLayoutPanel();
      _cancelCreateAccount = new KryptonButton();
      _lblCreateStatus = new KryptonLabel();
      _logIn = new KryptonRadioButton();
      _loginPanel = new ButtonTablePanel();
      _lblLoginEmailAddress = new KryptonLabel();
      _loginEmailAddressPanel = new Panel();
      _loginEmailAddress = new KryptonTextBox();
      _lblLoginPassword = new KryptonLabel();
      _loginPasswordPanel = new Panel();
      _loginPassword = new KryptonTextBox();
      _lblLostPassword = new KryptonLinkLabel();
      _loginAccount = new KryptonButton();
      _cancelPanelLogin = new FlowLayoutPanel();
      _cancelLoginAccount = new KryptonButton();
      _lblLoginStatus = new KryptonLabel();
      _buttonPanel = new FlowLayoutPanel();
      _close = new KryptonButton();
      ((ISupportInitialize)(_mainPanel)).BeginInit();
      _mainPanel.SuspendLayout();
      _container.SuspendLayout();
      ((ISupportInitialize)(_group)).BeginInit();
      ((ISupportInitialize)(_group.Panel)).BeginInit();
      _group.Panel.SuspendLayout();
      _group.SuspendLayout();
      _optionsPanel.SuspendLayout();
      _lblStatus.SuspendLayout();
      _createPanel.SuspendLayout();
      _createPasswordPanel.SuspendLayout();
      _createEmailAddressPanel.SuspendLayout();
      _createAccountNamePanel.SuspendLayout();
      _cancelPanelCreate.SuspendLayout();
      _loginPanel.SuspendLayout();
      _loginEmailAddressPanel.SuspendLayout();
      _loginPasswordPanel.SuspendLayout();
      _cancelPanelLogin.SuspendLayout();
      _buttonPanel.SuspendLayout();
      SuspendLayout();
      // 
      // _mainPanel
      // 
      _mainPanel.AutoSize = true;
      _mainPanel.Controls.Add(_container);
      _mainPanel.Dock = DockStyle.Top;
      _mainPanel.Location = new Point(0, 0);
      _mainPanel.Name = StringTable.cbq(1022566592);
      _mainPanel.Padding = new Padding(9);
      _mainPanel.Size = new Size(364, 470);
      _mainPanel.TabIndex = 0;
      // 
      // _container
      // 
      _container.AutoSize = true;
      _container.BackColor = Color.Transparent;
      _container.ColumnCount = 1;
      _container.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
      _container.Controls.Add(_group, 0, 0);
      _container.Controls.Add(_buttonPanel, 0, 1);
      _container.Dock = DockStyle.Top;
      _container.Location = new Point(9, 9);
      _container.Name = StringTable.cbq(1022567464);
      _container.RowCount = 2;
      _container.RowStyles.Add(new RowStyle());
      _container.RowStyles.Add(new RowStyle());
      _container.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
      _container.Size = new Size(346, 452);
      _container.TabIndex = 1;
      // 
      // _group
      // 
      _group.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      _group.AutoSize = true;
      _group.Location = new Point(3, 3);
      _group.Name = StringTable.cbq(1022567642);
      _group.Panel.Controls.Add(_optionsPanel);
      _group.Size = new Size(340, 410);
      _group.TabIndex = 2;
      // 
      // _optionsPanel
      // 
      _optionsPanel.AutoSize = true;
      _optionsPanel.ColumnCount = 1;
      _optionsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
      _optionsPanel.Controls.Add(_lblStatus, 0, 0);
      _optionsPanel.Controls.Add(_createNew, 0, 1);
      _optionsPanel.Controls.Add(_createPanel, 0, 2);
      _optionsPanel.Controls.Add(_logIn, 0, 3);
      _optionsPanel.Controls.Add(_loginPanel, 0, 4);
      _optionsPanel.Dock = DockStyle.Fill;
      _optionsPanel.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
      _optionsPanel.Location = new Point(0, 0);
      _optionsPanel.Name = StringTable.cbq(1022567670);
      _optionsPanel.Padding = new Padding(6, 6, 6, 9);
      _optionsPanel.RowCount = 5;
      _optionsPanel.RowStyles.Add(new RowStyle());
      _optionsPanel.RowStyles.Add(new RowStyle());
      _optionsPanel.RowStyles.Add(new RowStyle());
      _optionsPanel.RowStyles.Add(new RowStyle());
      _optionsPanel.RowStyles.Add(new RowStyle());
      _optionsPanel.Size = new Size(338, 408);
      _optionsPanel.TabIndex = 3;
      // 
      // _lblStatus
      // 
      _lblStatus.AutoSize = true;
      _lblStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      _lblStatus.ColumnCount = 2;
      _lblStatus.ColumnStyles.Add(new ColumnStyle());
      _lblStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
      _lblStatus.Controls.Add(_lblAccount, 0, 0);
      _lblStatus.Controls.Add(_lblEmailAddress, 1, 0);
      _lblStatus.Controls.Add(_manageAccount, 1, 1);
      _lblStatus.Controls.Add(_statusSeparator, 0, 2);
      _lblStatus.Dock = DockStyle.Top;
      _lblStatus.Location = new Point(6, 6);
      _lblStatus.Margin = new Padding(0);
      _lblStatus.Name = StringTable.cbq(1022567655);
      _lblStatus.RowCount = 3;
      _lblStatus.RowStyles.Add(new RowStyle());
      _lblStatus.RowStyles.Add(new RowStyle());
      _lblStatus.RowStyles.Add(new RowStyle());
      _lblStatus.Size = new Size(326, 53);
      _lblStatus.TabIndex = 4;
      // 
      // _lblAccount
      // 
      _lblAccount.Location = new Point(0, 0);
      _lblAccount.Margin = new Padding(0);
      _lblAccount.Name = StringTable.cbq(1022567572);
      _lblAccount.Size = new Size(101, 20);
      _lblAccount.TabIndex = 5;
      _lblAccount.Values.Text = StringTable.cbq(1022567557);
      // 
      // _lblEmailAddress
      // 
      _lblEmailAddress.Location = new Point(101, 0);
      _lblEmailAddress.Margin = new Padding(0);
      _lblEmailAddress.Name = StringTable.cbq(1022567612);
      _lblEmailAddress.Size = new Size(107, 20);
      _lblEmailAddress.TabIndex = 6;
      _lblEmailAddress.Values.Text = StringTable.cbq(1022567761);
      // 
      // _manageAccount
      // 
      _manageAccount.Location = new Point(101, 20);
      _manageAccount.Margin = new Padding(0);
      _manageAccount.Name = StringTable.cbq(1022567755);
      _manageAccount.Size = new Size(138, 20);
      _manageAccount.TabIndex = 7;
      _manageAccount.Values.Text = StringTable.cbq(1022567788);
      _manageAccount.LinkClicked += OnEmailAddressClicked;
      // 
      // _statusSeparator
      // 
      _lblStatus.SetColumnSpan(_statusSeparator, 2);
      _statusSeparator.Dock = DockStyle.Bottom;
      _statusSeparator.Location = new Point(0, 46);
      _statusSeparator.Margin = new Padding(0, 6, 0, 6);
      _statusSeparator.Name = StringTable.cbq(1022567680);
      _statusSeparator.Size = new Size(326, 1);
      _statusSeparator.Text = StringTable.cbq(1022567740);
      // 
      // _createNew
      // 
      _createNew.Location = new Point(9, 62);
      _createNew.Name = StringTable.cbq(1022567893);
      _createNew.Size = new Size(127, 20);
      _createNew.StateCommon.Padding = new Padding(-1, -1, 0, -1);
      _createNew.TabIndex = 8;
      _createNew.Values.Text = StringTable.cbq(1022567872);
      _createNew.CheckedChanged += OnLogInChecked;
      // 
      // _createPanel
      // 
      _createPanel.AutoSize = true;
      _createPanel.ColumnCount = 2;
      _createPanel.ColumnStyles.Add(new ColumnStyle());
      _createPanel.ColumnStyles.Add(new ColumnStyle());
      _createPanel.Controls.Add(_createPasswordPanel, 1, 2);
      _createPanel.Controls.Add(_lblCreateEmailAddress, 0, 0);
      _createPanel.Controls.Add(_createEmailAddressPanel, 1, 0);
      _createPanel.Controls.Add(_lblCreateAccountName, 0, 1);
      _createPanel.Controls.Add(_createAccountNamePanel, 1, 1);
      _createPanel.Controls.Add(_lblCreatePassword, 0, 2);
      _createPanel.Controls.Add(_createAccount, 0, 4);
      _createPanel.Controls.Add(_cancelPanelCreate, 0, 6);
      _createPanel.Dock = DockStyle.Top;
      _createPanel.Location = new Point(18, 88);
      _createPanel.Margin = new Padding(12, 3, 3, 3);
      _createPanel.Name = StringTable.cbq(1022567929);
      _createPanel.RowCount = 7;
      _createPanel.RowStyles.Add(new RowStyle());
      _createPanel.RowStyles.Add(new RowStyle());
      _createPanel.RowStyles.Add(new RowStyle());
      _createPanel.RowStyles.Add(new RowStyle());
      _createPanel.RowStyles.Add(new RowStyle());
      _createPanel.RowStyles.Add(new RowStyle());
      _createPanel.RowStyles.Add(new RowStyle());
      _createPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
      _createPanel.Size = new Size(311, 138);
      _createPanel.TabIndex = 9;
      // 
      // _createPasswordPanel
      // 
      _createPasswordPanel.AutoSize = true;
      _createPasswordPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      _createPasswordPanel.ColumnCount = 2;
      _createPasswordPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
      _createPasswordPanel.ColumnStyles.Add(new ColumnStyle());
      _createPasswordPanel.Controls.Add(_createPasswordConfirm, 0, 0);
      _createPasswordPanel.Controls.Add(_lblCreatePassLength, 1, 0);
      _createPasswordPanel.Dock = DockStyle.Top;
      _createPasswordPanel.Location = new Point(97, 55);
      _createPasswordPanel.Name = StringTable.cbq(1022567829);
      _createPasswordPanel.RowCount = 1;
      _createPasswordPanel.RowStyles.Add(new RowStyle());
      _createPasswordPanel.Size = new Size(211, 20);
      _createPasswordPanel.TabIndex = 17;
      // 
      // _createPasswordConfirm
      // 
      _createPasswordConfirm.Dock = DockStyle.Top;
      _createPasswordConfirm.Location = new Point(0, 0);
      _createPasswordConfirm.Margin = new Padding(0);
      _createPasswordConfirm.MaxLength = 1024;
      _createPasswordConfirm.Name = StringTable.cbq(1022567817);
      _createPasswordConfirm.PasswordChar = '●';
      _createPasswordConfirm.Size = new Size(192, 20);
      _createPasswordConfirm.TabIndex = 17;
      _createPasswordConfirm.TextChanged += OnCreatePasswordConfirmTextChanged;
      _createPasswordConfirm.KeyDown += OnCreataAccountKeyDown;
      // 
      // _lblCreatePassLength
      // 
      _lblCreatePassLength.Dock = DockStyle.Fill;
      _lblCreatePassLength.Enabled = false;
      _lblCreatePassLength.Location = new Point(195, 0);
      _lblCreatePassLength.Margin = new Padding(3, 0, 0, 0);
      _lblCreatePassLength.Name = StringTable.cbq(1022567853);
      _lblCreatePassLength.Size = new Size(16, 20);
      _lblCreatePassLength.StateCommon.Padding = new Padding(0);
      _lblCreatePassLength.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
      _lblCreatePassLength.TabIndex = 17;
      _lblCreatePassLength.Values.Text = StringTable.cbq(1022568051);
      // 
      // _lblCreateEmailAddress
      // 
      _lblCreateEmailAddress.Location = new Point(3, 3);
      _lblCreateEmailAddress.Name = StringTable.cbq(1022568056);
      _lblCreateEmailAddress.Size = new Size(88, 20);
      _lblCreateEmailAddress.TabIndex = 10;
      _lblCreateEmailAddress.Values.Text = StringTable.cbq(1022567960);
      // 
      // _createEmailAddressPanel
      // 
      _createEmailAddressPanel.AutoSize = true;
      _createEmailAddressPanel.Controls.Add(_createEmailAddress);
      _createEmailAddressPanel.Dock = DockStyle.Top;
      _createEmailAddressPanel.Location = new Point(97, 3);
      _createEmailAddressPanel.Name = StringTable.cbq(1022567989);
      _createEmailAddressPanel.Size = new Size(211, 20);
      _createEmailAddressPanel.TabIndex = 11;
      // 
      // _createEmailAddress
      // 
      _createEmailAddress.Dock = DockStyle.Top;
      _createEmailAddress.Location = new Point(0, 0);
      _createEmailAddress.Margin = new Padding(0);
      _createEmailAddress.MaxLength = 256;
      _createEmailAddress.Name = StringTable.cbq(1022568149);
      _createEmailAddress.Size = new Size(211, 20);
      _createEmailAddress.TabIndex = 12;
      _createEmailAddress.TextChanged += OnCreateAccountTextChanged;
      _createEmailAddress.KeyDown += OnCreataAccountKeyDown;
      // 
      // _lblCreateAccountName
      // 
      _lblCreateAccountName.Location = new Point(3, 29);
      _lblCreateAccountName.Name = StringTable.cbq(1022568181);
      _lblCreateAccountName.Size = new Size(72, 20);
      _lblCreateAccountName.TabIndex = 13;
      _lblCreateAccountName.Values.Text = StringTable.cbq(1022568173);
      // 
      // _createAccountNamePanel
      // 
      _createAccountNamePanel.AutoSize = true;
      _createAccountNamePanel.Controls.Add(_createAccountName);
      _createAccountNamePanel.Dock = DockStyle.Top;
      _createAccountNamePanel.Location = new Point(97, 29);
      _createAccountNamePanel.Name = StringTable.cbq(1022568090);
      _createAccountNamePanel.Size = new Size(211, 20);
      _createAccountNamePanel.TabIndex = 14;
      // 
      // _createAccountName
      // 
      _createAccountName.Dock = DockStyle.Top;
      _createAccountName.Location = new Point(0, 0);
      _createAccountName.Margin = new Padding(0);
      _createAccountName.MaxLength = 100;
      _createAccountName.Name = StringTable.cbq(1022568114);
      _createAccountName.Size = new Size(211, 20);
      _createAccountName.TabIndex = 15;
      _createAccountName.TextChanged += OnCreateAccountTextChanged;
      _createAccountName.KeyDown += OnCreataAccountKeyDown;
      // 
      // _lblCreatePassword
      // 
      _lblCreatePassword.Location = new Point(3, 55);
      _lblCreatePassword.Name = StringTable.cbq(1022568106);
      _lblCreatePassword.Size = new Size(65, 20);
      _lblCreatePassword.TabIndex = 16;
      _lblCreatePassword.Values.Text = StringTable.cbq(1022568270);
      // 
      // _createAccount
      // 
      _createAccount.AutoSize = true;
      _createPanel.SetColumnSpan(_createAccount, 2);
      _createAccount.Dock = DockStyle.Right;
      _createAccount.Enabled = false;
      _createAccount.Location = new Point(262, 81);
      _createAccount.Name = StringTable.cbq(1022568318);
      _createAccount.Size = new Size(46, 24);
      _createAccount.TabIndex = 19;
      _createAccount.Values.Text = StringTable.cbq(1022568212);
      _createAccount.Click += OnCreateAccount;
      // 
      // _cancelPanelCreate
      // 
      _cancelPanelCreate.AutoSize = true;
      _createPanel.SetColumnSpan(_cancelPanelCreate, 2);
      _cancelPanelCreate.Controls.Add(_cancelCreateAccount);
      _cancelPanelCreate.Controls.Add(_lblCreateStatus);
      _cancelPanelCreate.Dock = DockStyle.Top;
      _cancelPanelCreate.FlowDirection = FlowDirection.RightToLeft;
      _cancelPanelCreate.Location = new Point(0, 108);
      _cancelPanelCreate.Margin = new Padding(0);
      _cancelPanelCreate.Name = StringTable.cbq(1022568217);
      _cancelPanelCreate.Size = new Size(311, 30);
      _cancelPanelCreate.TabIndex = 20;
      _cancelPanelCreate.Visible = false;
      _cancelPanelCreate.WrapContents = false;
      // 
      // _cancelCreateAccount
      // 
      _cancelCreateAccount.AutoSize = true;
      _cancelCreateAccount.Location = new Point(267, 3);
      _cancelCreateAccount.Margin = new Padding(0, 3, 3, 3);
      _cancelCreateAccount.Name = StringTable.cbq(1022568255);
      _cancelCreateAccount.Size = new Size(41, 24);
      _cancelCreateAccount.TabIndex = 22;
      _cancelCreateAccount.Values.Text = StringTable.cbq(1022568404);
      _cancelCreateAccount.Click += OnCancelCreateAccount;
      // 
      // _lblCreateStatus
      // 
      _lblCreateStatus.Dock = DockStyle.Right;
      _lblCreateStatus.Location = new Point(136, 3);
      _lblCreateStatus.Margin = new Padding(0, 3, 0, 3);
      _lblCreateStatus.Name = StringTable.cbq(1022568408);
      _lblCreateStatus.Size = new Size(131, 24);
      _lblCreateStatus.TabIndex = 21;
      _lblCreateStatus.Values.Text = StringTable.cbq(1022568446);
      // 
      // _logIn
      // 
      _logIn.Checked = true;
      _logIn.Location = new Point(9, 232);
      _logIn.Margin = new Padding(3, 3, 0, 3);
      _logIn.Name = StringTable.cbq(1022568338);
      _logIn.Size = new Size(171, 20);
      _logIn.StateCommon.Padding = new Padding(-1, -1, 0, -1);
      _logIn.TabIndex = 23;
      _logIn.Values.Text = StringTable.cbq(1022568330);
      _logIn.CheckedChanged += OnLogInChecked;
      // 
      // _loginPanel
      // 
      _loginPanel.AutoSize = true;
      _loginPanel.ColumnCount = 2;
      _loginPanel.ColumnStyles.Add(new ColumnStyle());
      _loginPanel.ColumnStyles.Add(new ColumnStyle());
      _loginPanel.Controls.Add(_lblLoginEmailAddress, 0, 0);
      _loginPanel.Controls.Add(_loginEmailAddressPanel, 1, 0);
      _loginPanel.Controls.Add(_lblLoginPassword, 0, 1);
      _loginPanel.Controls.Add(_loginPasswordPanel, 1, 1);
      _loginPanel.Controls.Add(_lblLostPassword, 0, 2);
      _loginPanel.Controls.Add(_loginAccount, 0, 3);
      _loginPanel.Controls.Add(_cancelPanelLogin, 0, 4);
      _loginPanel.Dock = DockStyle.Top;
      _loginPanel.Location = new Point(18, 258);
      _loginPanel.Margin = new Padding(12, 3, 3, 3);
      _loginPanel.Name = StringTable.cbq(1022568361);
      _loginPanel.RowCount = 5;
      _loginPanel.RowStyles.Add(new RowStyle());
      _loginPanel.RowStyles.Add(new RowStyle());
      _loginPanel.RowStyles.Add(new RowStyle());
      _loginPanel.RowStyles.Add(new RowStyle());
      _loginPanel.RowStyles.Add(new RowStyle());
      _loginPanel.Size = new Size(311, 138);
      _loginPanel.TabIndex = 24;
      // 
      // _lblLoginEmailAddress
      // 
      _lblLoginEmailAddress.Location = new Point(3, 3);
      _lblLoginEmailAddress.Name = StringTable.cbq(1022568526);
      _lblLoginEmailAddress.Size = new Size(88, 20);
      _lblLoginEmailAddress.TabIndex = 25;
      _lblLoginEmailAddress.Values.Text = StringTable.cbq(1022567960);
      // 
      // _loginEmailAddressPanel
      // 
      _loginEmailAddressPanel.AutoSize = true;
      _loginEmailAddressPanel.Controls.Add(_loginEmailAddress);
      _loginEmailAddressPanel.Dock = DockStyle.Top;
      _loginEmailAddressPanel.Location = new Point(97, 3);
      _loginEmailAddressPanel.Name = StringTable.cbq(1022568555);
      _loginEmailAddressPanel.Size = new Size(211, 20);
      _loginEmailAddressPanel.TabIndex = 26;
      // 
      // _loginEmailAddress
      // 
      _loginEmailAddress.Dock = DockStyle.Top;
      _loginEmailAddress.Location = new Point(0, 0);
      _loginEmailAddress.Margin = new Padding(0);
      _loginEmailAddress.MaxLength = 256;
      _loginEmailAddress.Name = StringTable.cbq(1022568500);
      _loginEmailAddress.Size = new Size(211, 20);
      _loginEmailAddress.TabIndex = 27;
      _loginEmailAddress.TextChanged += OnLoginTextChanged;
      _loginEmailAddress.KeyDown += OnLoginKeyDown;
      // 
      // _lblLoginPassword
      // 
      _lblLoginPassword.Location = new Point(3, 29);
      _lblLoginPassword.Name = StringTable.cbq(1022568657);
      _lblLoginPassword.Size = new Size(65, 20);
      _lblLoginPassword.TabIndex = 28;
      _lblLoginPassword.Values.Text = StringTable.cbq(1022568270);
      // 
      // _loginPasswordPanel
      // 
      _loginPasswordPanel.AutoSize = true;
      _loginPasswordPanel.Controls.Add(_loginPassword);
      _loginPasswordPanel.Dock = DockStyle.Top;
      _loginPasswordPanel.Location = new Point(97, 29);
      _loginPasswordPanel.Name = StringTable.cbq(1022568702);
      _loginPasswordPanel.Size = new Size(211, 20);
      _loginPasswordPanel.TabIndex = 29;
      // 
      // _loginPassword
      // 
      _loginPassword.Dock = DockStyle.Top;
      _loginPassword.Location = new Point(0, 0);
      _loginPassword.Margin = new Padding(0);
      _loginPassword.MaxLength = 1024;
      _loginPassword.Name = StringTable.cbq(1022568607);
      _loginPassword.PasswordChar = '●';
      _loginPassword.Size = new Size(211, 20);
      _loginPassword.TabIndex = 30;
      _loginPassword.TextChanged += OnLoginTextChanged;
      _loginPassword.KeyDown += OnLoginKeyDown;
      // 
      // _lblLostPassword
      // 
      _loginPanel.SetColumnSpan(_lblLostPassword, 2);
      _lblLostPassword.Dock = DockStyle.Right;
      _lblLostPassword.Location = new Point(173, 55);
      _lblLostPassword.Name = StringTable.cbq(1022568636);
      _lblLostPassword.Size = new Size(135, 20);
      _lblLostPassword.TabIndex = 31;
      _lblLostPassword.Values.Text = StringTable.cbq(1022568788);
      _lblLostPassword.LinkClicked += OnLostPasswordClicked;
      // 
      // _loginAccount
      // 
      _loginAccount.AutoSize = true;
      _loginPanel.SetColumnSpan(_loginAccount, 2);
      _loginAccount.Dock = DockStyle.Right;
      _loginAccount.Enabled = false;
      _loginAccount.Location = new Point(264, 81);
      _loginAccount.Name = StringTable.cbq(1022568776);
      _loginAccount.Size = new Size(44, 24);
      _loginAccount.TabIndex = 32;
      _loginAccount.Values.Text = StringTable.cbq(1022568810);
      _loginAccount.Click += OnLoginAccount;
      // 
      // _cancelPanelLogin
      // 
      _cancelPanelLogin.AutoSize = true;
      _loginPanel.SetColumnSpan(_cancelPanelLogin, 2);
      _cancelPanelLogin.Controls.Add(_cancelLoginAccount);
      _cancelPanelLogin.Controls.Add(_lblLoginStatus);
      _cancelPanelLogin.Dock = DockStyle.Top;
      _cancelPanelLogin.FlowDirection = FlowDirection.RightToLeft;
      _cancelPanelLogin.Location = new Point(0, 108);
      _cancelPanelLogin.Margin = new Padding(0);
      _cancelPanelLogin.Name = StringTable.cbq(1022568735);
      _cancelPanelLogin.Size = new Size(311, 30);
      _cancelPanelLogin.TabIndex = 32;
      _cancelPanelLogin.Visible = false;
      _cancelPanelLogin.WrapContents = false;
      // 
      // _cancelLoginAccount
      // 
      _cancelLoginAccount.AutoSize = true;
      _cancelLoginAccount.Location = new Point(267, 3);
      _cancelLoginAccount.Margin = new Padding(0, 3, 3, 3);
      _cancelLoginAccount.Name = StringTable.cbq(1022568766);
      _cancelLoginAccount.Size = new Size(41, 24);
      _cancelLoginAccount.TabIndex = 34;
      _cancelLoginAccount.Values.Text = StringTable.cbq(1022568404);
      _cancelLoginAccount.Click += OnCancelLogin;
      // 
      // _lblLoginStatus
      // 
      _lblLoginStatus.Dock = DockStyle.Right;
      _lblLoginStatus.Location = new Point(171, 3);
      _lblLoginStatus.Margin = new Padding(0, 3, 0, 3);
      _lblLoginStatus.Name = StringTable.cbq(1022568912);
      _lblLoginStatus.Size = new Size(96, 24);
      _lblLoginStatus.TabIndex = 33;
      _lblLoginStatus.Values.Text = StringTable.cbq(1022568947);
      // 
      // _buttonPanel
      // 
      _buttonPanel.AutoSize = true;
      _buttonPanel.BackColor = Color.Transparent;
      _buttonPanel.Controls.Add(_close);
      _buttonPanel.Dock = DockStyle.Top;
      _buttonPanel.FlowDirection = FlowDirection.RightToLeft;
      _buttonPanel.Location = new Point(3, 419);
      _buttonPanel.Name = StringTable.cbq(1022567532);
      _buttonPanel.Size = new Size(340, 30);
      _buttonPanel.TabIndex = 35;
      _buttonPanel.WrapContents = false;
      // 
      // _close
      // 
      _close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      _close.AutoSize = true;
      _close.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      _close.DialogResult = DialogResult.Cancel;
      _close.Location = new Point(287, 3);
      _close.Name = StringTable.cbq(1022568941);
      _close.Size = new Size(50, 24);
      _close.StateCommon.Content.Padding = new Padding(6, -1, 6, -1);
      _close.TabIndex = 36;
      _close.Values.Text = StringTable.cbq(1022568860);
      // 
      // AccountForm
      // 
      AutoScaleDimensions = new SizeF(6f, 13f);
      AutoScaleMode = AutoScaleMode.Font;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      CancelButton = _close;
      ClientSize = new Size(364, 528);
      Controls.Add(_mainPanel);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      MinimumSize = new Size(380, 100);
      Name = StringTable.cbq(1022568832);
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = StringTable.cbq(1022568894);
      ((ISupportInitialize)(_mainPanel)).EndInit();
      _mainPanel.ResumeLayout(false);
      _mainPanel.PerformLayout();
      _container.ResumeLayout(false);
      _container.PerformLayout();
      ((ISupportInitialize)(_group.Panel)).EndInit();
      _group.Panel.ResumeLayout(false);
      _group.Panel.PerformLayout();
      ((ISupportInitialize)(_group)).EndInit();
      _group.ResumeLayout(false);
      _optionsPanel.ResumeLayout(false);
      _optionsPanel.PerformLayout();
      _lblStatus.ResumeLayout(false);
      _lblStatus.PerformLayout();
      _createPanel.ResumeLayout(false);
      _createPanel.PerformLayout();
      _createPasswordPanel.ResumeLayout(false);
      _createPasswordPanel.PerformLayout();
      _createEmailAddressPanel.ResumeLayout(false);
      _createEmailAddressPanel.PerformLayout();
      _createAccountNamePanel.ResumeLayout(false);
      _createAccountNamePanel.PerformLayout();
      _cancelPanelCreate.ResumeLayout(false);
      _cancelPanelCreate.PerformLayout();
      _loginPanel.ResumeLayout(false);
      _loginPanel.PerformLayout();
      _loginEmailAddressPanel.ResumeLayout(false);
      _loginEmailAddressPanel.PerformLayout();
      _loginPasswordPanel.ResumeLayout(false);
      _loginPasswordPanel.PerformLayout();
      _cancelPanelLogin.ResumeLayout(false);
      _cancelPanelLogin.PerformLayout();
      _buttonPanel.ResumeLayout(false);
      _buttonPanel.PerformLayout();
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion
  }
}
