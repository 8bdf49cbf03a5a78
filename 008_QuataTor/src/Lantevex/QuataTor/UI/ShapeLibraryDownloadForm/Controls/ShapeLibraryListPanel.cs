/*
 * Shows one ShapeLibraryPanel per library of a bound collection, stacked top to bottom, or a
 * single message label when the collection is empty. SetLibraries swaps collections, keeping
 * librariesMap in step with the collection and subscribing to its Added, Removed and OrderChanged
 * events. Their handlers update the map under the collection's SyncRoot and request a new layout.
 * ShouldRelayout rebuilds the visible Items from the map in collection order, narrowing the width
 * once when the content needs a vertical scroll bar. Typed characters select a category by name
 * prefix, and while input is suppressed, keyboard and mouse messages are dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.UI.Common.Utilities;
using Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls;

namespace Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls;

internal sealed class ShapeLibraryListPanel : ItemPanel
{
  /// <summary>
  /// Keyboard and mouse message identifiers that WndProc discards while input is suppressed.
  /// </summary>
  private const int WM_KEYDOWN = 0x0100;
  private const int WM_KEYUP = 0x0101;
  private const int WM_MOUSEMOVE = 0x0200;
  private const int WM_LBUTTONDOWN = 0x0201;
  private const int WM_LBUTTONUP = 0x0202;
  private const int WM_LBUTTONDBLCLK = 0x0203;
  private const int WM_RBUTTONDOWN = 0x0204;
  private const int WM_RBUTTONUP = 0x0205;
  private const int WM_RBUTTONDBLCLK = 0x0206;
  private const int WM_MBUTTONDOWN = 0x0207;
  private const int WM_MBUTTONUP = 0x0208;
  private const int WM_MBUTTONDBLCLK = 0x0209;
  private const int WM_MOUSEWHEEL = 0x020A;
  private const int WM_MOUSEHWHEEL = 0x020E;

  /// <summary>
  /// Both arguments are required. The empty-list label draws with the theme's secondary text
  /// renderer and is registered in OwnedItems for the panel's lifetime.
  /// </summary>
  public ShapeLibraryListPanel(ShapeLibraryListView library, HostContext shapeLibraryDownloadFormTheme)
  {
    if (library == null)
    {
      throw new ArgumentNullException("library");
    }

    if (shapeLibraryDownloadFormTheme == null)
    {
      throw new ArgumentNullException("shapeLibraryDownloadFormTheme");
    }

    this.library = library;
    this.shapeLibraryDownloadFormTheme = shapeLibraryDownloadFormTheme;

    this.emptyListBehavior = new ShapeLabelElement(
      this,
      shapeLibraryDownloadFormTheme.GetSecondarySource().GetTextRenderer());

    this.OwnedItems.Add(this.emptyListBehavior);
  }

  private readonly ShapeLibraryListView library;
  private readonly HostContext shapeLibraryDownloadFormTheme;
  private IShapeLibraryCollection libraries;
  private readonly ShapeLabelElement emptyListBehavior;
  /// <summary>
  /// Holds one panel per library currently shown. Only AddLibrary and RemoveLibrary change it,
  /// apart from Dispose clearing it.
  /// </summary>
  private readonly Dictionary<IShapeLibrary, ShapeLibraryPanel> librariesMap =
    new Dictionary<IShapeLibrary, ShapeLibraryPanel>();
  /// <summary>
  /// Token of the most recent ShouldRelayout pass; an older pass that finds a different token after
  /// pumping messages gives up.
  /// </summary>
  private Guid redrawId = Guid.Empty;
  private bool stubModeActive;
  /// <summary>
  /// Four pixels of horizontal margin in total, so the empty label is laid out four pixels narrower
  /// than the panel.
  /// </summary>
  static private readonly Padding emptyMargin = new Padding(2, 7, 2, 7);
  /// <summary>
  /// Name prefix typed so far for the keyboard search in OnKeyPress.
  /// </summary>
  private string selectedItemChangingName = string.Empty;
  /// <summary>
  /// Measures the time since the last key press: a key within 1000 ms extends the prefix, and a
  /// later one starts a new prefix.
  /// </summary>
  private Stopwatch selectedItemSetTimer;

  public IShapeLibraryCollection GetLibraries()
  {
    return this.libraries;
  }

  /// <summary>
  /// Passing the current collection again does nothing, and a null value clears the panel. Under
  /// the old collection's lock, its events are unhooked and each library's panel is removed. Under
  /// the new collection's lock, panels are created before events are hooked, so code that also
  /// locks SyncRoot cannot add or remove a library between the two steps.
  /// </summary>
  public void SetLibraries(IShapeLibraryCollection value)
  {
    if (this.libraries != value)
    {
      if (this.libraries != null)
      {
        lock (this.libraries.SyncRoot)
        {
          this.UnsubscribeLibraryCollection();

          foreach (var library in this.libraries)
          {
            this.RemoveLibrary(library);
          }
        }
      }

      this.libraries = value;

      if (this.libraries != null)
      {
        lock (this.libraries.SyncRoot)
        {
          this.AddExistingLibraries();
          this.SubscribeLibraryCollection();
        }
      }

      this.PerformLayout();
      this.Invalidate();
    }
  }

  public bool IsInputSuppressed()
  {
    return this.stubModeActive;
  }

  /// <summary>
  /// Suppressing input also takes the panel out of the tab order, and restoring input puts it back.
  /// </summary>
  public void SetInputSuppressed(bool value)
  {
    if (value != this.stubModeActive)
    {
      this.stubModeActive = value;
      this.TabStop = !this.stubModeActive;
    }
  }

  /// <summary>
  /// The overlay goes down first and the items last, so panels paint over the background and over
  /// the empty label.
  /// </summary>
  public override void PaintItems(PaintEventArgs e)
  {
    this.shapeLibraryDownloadFormTheme.GetPrimarySource().PaintOverlay(
      e.ClipRectangle,
      e);

    this.emptyListBehavior.Paint(e);

    base.PaintItems(e);
  }

  /// <summary>
  /// Returns true as soon as any library panel's FocusFirstCategory returns true, so later panels
  /// are not called.
  /// </summary>
  public bool SelectFirstVisibleCategory()
  {
    return this.Items.OfType<ShapeLibraryPanel>().Any(
      entry => entry.FocusFirstCategory());
  }

  /// <summary>
  /// The three arguments reach SetStatusBarText as its text, its details (shown as the tool tip)
  /// and its error flag, in that order.
  /// </summary>
  internal void ShowStatus(string humanText, string textColor, bool isBusy)
  {
    this.library.SetStatusBarText(
        humanText,
        textColor,
        isBusy);
  }

  protected override void Dispose(bool disposing)
  {
    // Unhooking the collection's events stops them from calling into a disposed panel.
    if (disposing)
    {
      this.UnsubscribeLibraryCollection();
      this.librariesMap.Clear();
    }

    base.Dispose(disposing);
  }

  protected override void OnKeyPress(KeyPressEventArgs e)
  {
    // For example, typing 's' then 'h' within a second gives the prefix "sh", while a pause of a
    // second or more makes the next key start over. Backspace clears the prefix instead, and the
    // timer restarts after every key.
    if (e.KeyChar != '\b')
    {
      if ((this.selectedItemSetTimer == null)
        || (this.selectedItemSetTimer.ElapsedMilliseconds < 1000))
      {
        this.selectedItemChangingName = this.selectedItemChangingName +
          e.KeyChar;
      }
      else
      {
        this.selectedItemChangingName =
          e.KeyChar.ToString();
      }

      // The search stays inside one library: the active item's parent library when a category row
      // or header is active, or the active item itself when it is a library panel. Anything else
      // leaves the selection unchanged.
      var currentSelectedNode = this.GetLastActiveChild();

      if (currentSelectedNode != null)
      {
        ShapeLibraryPanel libraryPanel = null;

        if ((currentSelectedNode is CategoryPanel)
          || (currentSelectedNode is CategoryHeader))
        {
          libraryPanel = currentSelectedNode.GetParent() as ShapeLibraryPanel;
        }
        else
        {
          libraryPanel = currentSelectedNode as ShapeLibraryPanel;
        }

        if (libraryPanel != null)
        {
          // Picks the first child, in order, that is a category whose name starts with the prefix,
          // ignoring case; when none matches, the selection stays.
          var newSelectedNode = libraryPanel.GetChildren().FirstOrDefault(this.EvaluateSelectedNode);

          if (newSelectedNode != null)
          {
            this.SetActiveChild(newSelectedNode);
          }
        }
      }
    }
    else
    {
      selectedItemChangingName = string.Empty;
    }

    this.selectedItemSetTimer = Stopwatch.StartNew();

    base.OnKeyPress(e);
  }

  protected override void WndProc(ref Message m)
  {
    // While suppressed, the listed messages return before base processing and never reach the
    // control; other messages, such as painting, pass through.
    if (this.stubModeActive)
    {
      if ((m.Msg == WM_KEYDOWN)
        || (m.Msg == WM_KEYUP)
        || (m.Msg == WM_MOUSEMOVE)
        || (m.Msg == WM_LBUTTONDOWN)
        || (m.Msg == WM_LBUTTONUP)
        || (m.Msg == WM_LBUTTONDBLCLK)
        || (m.Msg == WM_RBUTTONDOWN)
        || (m.Msg == WM_RBUTTONUP)
        || (m.Msg == WM_RBUTTONDBLCLK)
        || (m.Msg == WM_MBUTTONDOWN)
        || (m.Msg == WM_MBUTTONUP)
        || (m.Msg == WM_MBUTTONDBLCLK)
        || (m.Msg == WM_MOUSEWHEEL)
        || (m.Msg == WM_MOUSEHWHEEL))
      {
        return;
      }
    }

    base.WndProc(ref m);
  }

  protected override bool ShouldRelayout(Size oldSize, Size newSize)
  {
    // With no collection there is nothing to place, so layout proceeds at once.
    if (this.libraries == null)
    {
      return true;
    }

    // Each pass stamps itself as the newest; the check after DoEvents below compares against this
    // value.
    var currentId = Guid.NewGuid();

    redrawId = currentId;

    // Layout starts from the wider of the two sizes.
    var baseWidth = Math.Max(oldSize.Width, newSize.Width);
    var needWidthExtension = false;

    do
    {
      this.Items.Clear();

      needWidthExtension = false;
      ShapeLibraryPanel previousVisibleGroupBox = null;

      lock (this.libraries.SyncRoot)
      {
        if (this.libraries.Count() == 0)
        {
          // The empty label gets the full width minus margins, zero height, and is the only item.
          this.emptyListBehavior.SetLabelText(Strings.EmptyDownloadDialog);

          this.emptyListBehavior.SetBounds(
            new Rectangle(
              emptyMargin.Left,
              emptyMargin.Top,
              baseWidth - emptyMargin.Horizontal,
              0));

          this.emptyListBehavior.SetVisible(true);

          this.emptyListBehavior.Update();

          this.Items.Add(this.emptyListBehavior);
        }
        else
        {
          this.emptyListBehavior.SetVisible(false);

          foreach (var library in this.libraries)
          {
            ShapeLibraryPanel groupBox;

            // Libraries without a panel in the map are skipped. Each panel's top is the bottom of
            // the previous visible one, so hidden panels take no space; for example, visible
            // panels of heights 40 and 60 occupy 0–40 and 40–100.
            if (this.librariesMap.TryGetValue(library, out groupBox))
            {
              groupBox.SetBounds(
                new Rectangle(
                  0,
                  previousVisibleGroupBox != null ?
                    previousVisibleGroupBox.Bounds.Bottom : 0,
                  baseWidth,
                  groupBox.GetHeight()));

              groupBox.Update();

              if (groupBox.IsEffectivelyVisible())
              {
                // Checked only while the old width is in use. Once a visible panel would end below
                // the old height, the content needs a vertical scroll bar, so the width shrinks by
                // the scroll bar width and the whole pass restarts. For example, with an old size
                // of 300×200, a panel ending at 250 and a 17-pixel scroll bar, the pass restarts
                // at width 283. The reduced width no longer equals the old width, so the second
                // pass does not test again.
                if (baseWidth == oldSize.Width)
                {
                  if (groupBox.Bounds.Bottom > oldSize.Height -
                    (oldSize.Width < newSize.Width ?
                      SystemInformation.HorizontalScrollBarHeight : 0))
                  {
                    baseWidth = oldSize.Width - SystemInformation.VerticalScrollBarWidth;
                    needWidthExtension = true;

                    break;
                  }
                }

                this.Items.Add(groupBox);
                previousVisibleGroupBox = groupBox;
              }

              // During a filter update, messages are pumped after each library. If a newer pass
              // has started meanwhile, this one returns false and leaves the layout to it.
              if (this.IsUpdatingFilter)
              {
                Application.DoEvents();

                if (this.redrawId != currentId)
                {
                  return false;
                }
              }
            }
          }
        }
      }
    } while (needWidthExtension);

    return true;
  }

  /// <summary>
  /// Paired with UnsubscribeLibraryCollection; both do nothing when no collection is set.
  /// </summary>
  private void SubscribeLibraryCollection()
  {
    if (this.libraries != null)
    {
      this.libraries.Added += this.LibraryAdded;
      this.libraries.Removed += this.LibraryRemoved;
      this.libraries.OrderChanged += this.LibrariesOrderChanged;
    }
  }

  private void UnsubscribeLibraryCollection()
  {
    if (this.libraries != null)
    {
      this.libraries.Added -= this.LibraryAdded;
      this.libraries.Removed -= this.LibraryRemoved;
      this.libraries.OrderChanged -= this.LibrariesOrderChanged;
    }
  }

  /// <summary>
  /// The map change and relayout are handed to ControlUtils.ExecuteThreadSafeAsync with this
  /// control. The lambda reads this.libraries when it runs, not when the event was raised.
  /// </summary>
  private void LibraryAdded(
    object sender,
    ItemEventArgs<IShapeLibrary> e)
  {
    ControlUtils.ExecuteThreadSafeAsync(
      this,
      () =>
      {
        lock (this.libraries.SyncRoot)
        {
          this.AddLibrary(e.Item);
        }

        this.PerformLayout();
        this.Invalidate();
      });
  }

  private void LibraryRemoved(
    object sender,
    ItemEventArgs<IShapeLibrary> e)
  {
    ControlUtils.ExecuteThreadSafeAsync(
      this,
      () =>
      {
        lock (this.libraries.SyncRoot)
        {
          this.RemoveLibrary(e.Item);
        }

        this.PerformLayout();
        this.Invalidate();
      });
  }

  /// <summary>
  /// Order changes need no map update, since ShouldRelayout walks the collection in its current
  /// order.
  /// </summary>
  private void LibrariesOrderChanged(object sender, EventArgs e)
  {
    ControlUtils.ExecuteThreadSafeAsync(
      this,
      () =>
      {
        this.PerformLayout();
        this.Invalidate();
      });
  }

  /// <summary>
  /// Brings the map in line with the collection: panels are created for new libraries and dropped
  /// for those no longer present. Taking the same lock again from SetLibraries works because C#
  /// locks are reentrant on one thread.
  /// </summary>
  private void AddExistingLibraries()
  {
    if (this.libraries != null)
    {
      lock (this.libraries.SyncRoot)
      {
        foreach (var group in this.libraries)
        {
          if (!this.librariesMap.ContainsKey(group))
          {
            this.AddLibrary(group);
          }
        }

        // Removes panels whose library is no longer in the collection. The Keys are copied first
        // because removal changes the map.
        foreach (var group in this.librariesMap.Keys.ToList())
        {
          if (!this.libraries.Contains(group))
          {
            this.RemoveLibrary(group);
          }
        }
      }
    }
  }

  /// <summary>
  /// Dictionary.Add throws if the library already has a panel, which is why AddExistingLibraries
  /// checks first.
  /// </summary>
  private ShapeLibraryPanel AddLibrary(IShapeLibrary library)
  {
    var shapeLibraryGroupBox = new ShapeLibraryPanel(
        this,
        library,
        this.shapeLibraryDownloadFormTheme.GetSecondarySource());

    librariesMap.Add(library, shapeLibraryGroupBox);
    this.OwnedItems.Add(shapeLibraryGroupBox);

    this.RaiseItemActivated(shapeLibraryGroupBox);

    return shapeLibraryGroupBox;
  }

  /// <summary>
  /// Returns false and raises nothing for a library without a panel. Otherwise it raises ItemLeft
  /// before, and ItemRemoved after, the panel is dropped from the map and OwnedItems.
  /// </summary>
  private bool RemoveLibrary(IShapeLibrary library)
  {
    ShapeLibraryPanel groupBox;

    if (librariesMap.TryGetValue(library, out groupBox))
    {
      this.RaiseItemLeft(groupBox);
      librariesMap.Remove(library);
      this.OwnedItems.Remove(groupBox);
      this.RaiseItemRemoved(groupBox);

      return true;
    }

    return false;
  }

  /// <summary>
  /// Items that are not category panels never match. The category is cast to INamed, so one that
  /// does not implement it would throw InvalidCastException.
  /// </summary>
  private bool EvaluateSelectedNode(ContentItem arg)
  {
    return 
      (arg is CategoryPanel)
      && ((INamed)((CategoryPanel)arg).GetCategory()).Name.StartsWith(
        this.selectedItemChangingName,
        StringComparison.InvariantCultureIgnoreCase);
  }
}
