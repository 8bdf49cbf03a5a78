/*
 * Builds two hidden PowerPoint ribbon tabs with Add-in Express. One tab has two rows of three
 * toggle buttons and the other has one row of four, and each row acts as a radio group.
 * BuildRibbon must run once first. After that, ApplyToShapes wraps a given shape range in a
 * disposable selection helper and either mirrors its current choices onto the buttons and shows
 * the tab, or hides the tab. A button click instead fetches the current selection itself, raises
 * the click callbacks, applies the choice through the helper, and then raises the completed
 * callbacks even if applying throws.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Lantevex.QuataTor.App.Common;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

internal sealed partial class NotesRibbonModule : IRibbonHost
{
  /// <summary>
  /// Null until BuildRibbon finishes. Both the build guard and ApplyToShapes use it as the flag
  /// that the ribbon exists.
  /// </summary>
  private ADXRibbonTab _tab;
  /// <summary>
  /// Assigned in BuildRibbon before _tab, so any code that runs only once _tab is set can use them
  /// without null checks.
  /// </summary>
  private ADXRibbonButton _btnLayout1, _btnLayout2, _btnLayout3, _btnStyle1, _btnStyle2, _btnStyle3;
  /// <summary>
  /// Multicast delegates raised around each apply: the first just before the selection changes, the
  /// second after the attempt ends.
  /// </summary>
  private EventHandler _firstOptionClicked, _secondOptionClicked;

  public NotesRibbonModule()
  {
  }

  /// <summary>
  /// Subscribes to the callback raised before a choice is applied; detach it by passing the same
  /// delegate to RemoveClickHandler.
  /// </summary>
  public void AddClickHandler(EventHandler handler)
  {
    _firstOptionClicked += handler;
  }

  public void RemoveClickHandler(EventHandler handler)
  {
    _firstOptionClicked -= handler;
  }

  /// <summary>
  /// Subscribes to the callback raised after an apply attempt, which fires even when applying
  /// throws.
  /// </summary>
  public void AddCompletedHandler(EventHandler handler)
  {
    _secondOptionClicked += handler;
  }

  public void RemoveCompletedHandler(EventHandler handler)
  {
    _secondOptionClicked -= handler;
  }

  /// <summary>
  /// Joins a looked-up prefix to a new GUID's text with a looked-up substring stripped out. The
  /// GUID makes every ID distinct, even where two controls share a prefix key, as the first two
  /// layout buttons do.
  /// </summary>
  private static string NewId(int prefixKey)
  {
    return StringTable.Get(prefixKey) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), string.Empty);
  }

  /// <summary>
  /// Every button is a large toggle shown only on the presentation ribbon, starting at image index
  /// 0. Its clicks go to the given handler and its property requests pass through the given
  /// PropertyChanging handler.
  /// </summary>
  private static ADXRibbonButton CreateButton(IContainer container, ImageList images, int captionKey, int idKey,
    ADXRibbonOnAction_EventHandler click, ADXRibbonPropertyChanging_EventHandler propertyChanging)
  {
    ADXRibbonButton button = new ADXRibbonButton(container);
    button.Caption = StringTable.Get(captionKey);
    button.Id = NewId(idKey);
    // Toggle mode is what hands the click handlers the pressed flag they use to act like radio
    // buttons.
    button.ToggleButton = true;
    button.Image = 0;
    button.ImageList = images;
    button.ImageTransparentColor = Color.Transparent;
    button.Ribbons = ADXRibbons.msrPowerPointPresentation;
    button.Size = ADXRibbonXControlSize.Large;
    button.Enabled = true;
    button.OnClick += click;
    ((ADXRibbonCustomControl)button).PropertyChanging += propertyChanging;
    return button;
  }

  public void BuildRibbon(IContainer container, ImageList images)
  {
    // BuildRibbon may build the tab only once per module. _tab is assigned last, so the guard
    // trips only after a build that reached that point.
    if (_tab != null)
      throw new ApplicationException(StringTable.Get(-715912348));

    _btnLayout1 = CreateButton(container, images, -715914547, -715914678, OnLayout1Click, OnLayout1PropertyChanging);
    _btnLayout2 = CreateButton(container, images, -715914531, -715914678, OnLayout2Click, OnLayout2PropertyChanging);
    _btnLayout3 = CreateButton(container, images, -715914514, -715914645, OnLayout3Click, OnLayout3PropertyChanging);

    // Splits the layout row from the style row inside the single group.
    ADXRibbonSeparator separator = new ADXRibbonSeparator(container);
    separator.Id = NewId(-715911952);
    separator.Ribbons = ADXRibbons.msrPowerPointPresentation;

    _btnStyle1 = CreateButton(container, images, -715914357, -715914342, OnStyle1Click, OnStyle1PropertyChanging);
    _btnStyle2 = CreateButton(container, images, -715914310, -715914292, OnStyle2Click, OnStyle2PropertyChanging);
    _btnStyle3 = CreateButton(container, images, -715914257, -715914253, OnStyle3Click, OnStyle3PropertyChanging);

    ADXRibbonGroup group = new ADXRibbonGroup(container);
    group.Caption = StringTable.Get(-715914887);
    group.Id = NewId(-715914476);
    group.ImageTransparentColor = Color.Transparent;
    group.Ribbons = ADXRibbons.msrPowerPointPresentation;
    group.Controls.Add(_btnLayout1);
    group.Controls.Add(_btnLayout2);
    group.Controls.Add(_btnLayout3);
    group.Controls.Add(separator);
    group.Controls.Add(_btnStyle1);
    group.Controls.Add(_btnStyle2);
    group.Controls.Add(_btnStyle3);

    _tab = new ADXRibbonTab(container);
    _tab.Caption = StringTable.Get(-715914445);
    // Only major version exactly 15 gets an upper-case caption; 14 or 16 keep the caption as
    // looked up.
    if (VersionManager.PowerPointMajorVersion == 15)
      _tab.Caption = _tab.Caption.ToUpperInvariant();
    _tab.Context = StringTable.Get(-715912073);
    _tab.Controls.Add(group);
    _tab.Id = NewId(-715914403);
    _tab.Ribbons = ADXRibbons.msrPowerPointPresentation;
    // Stays hidden until ApplyToShapes sees a valid selection.
    _tab.Visible = false;
  }

  /// <summary>
  /// Each button is pressed only when the selection reports its own choice, so a value matching
  /// none leaves that whole row unpressed. This does nothing until BuildRibbon has built the tab.
  /// </summary>
  public void ApplyToShapes(PowerPoint.ShapeRange shapes)
  {
    if (_tab == null)
      return;
    // The range is only wrapped here, never released: the caller keeps ownership, while the helper
    // is disposed when the block ends.
    using (ShapeSelection selection = new ShapeSelection(shapes))
    {
      if (selection.IsValid())
      {
        LayoutChoice layout = selection.GetLayout();
        _btnLayout1.Pressed = layout == LayoutChoice.First;
        _btnLayout2.Pressed = layout == LayoutChoice.Second;
        _btnLayout3.Pressed = layout == LayoutChoice.Third;
        StyleChoice style = selection.GetStyle();
        _btnStyle1.Pressed = style == StyleChoice.First;
        _btnStyle2.Pressed = style == StyleChoice.Second;
        _btnStyle3.Pressed = style == StyleChoice.Third;
        // Visibility is recomputed on every call, so a later invalid selection hides the tab
        // again.
        _tab.Visible = true;
      }
      else
        _tab.Visible = false;
    }
  }

  /// <summary>
  /// Raises the before-apply callbacks with this module as sender; does nothing when no one is
  /// subscribed.
  /// </summary>
  protected void OnFirstOptionClicked()
  {
    if (_firstOptionClicked != null)
      _firstOptionClicked(this, EventArgs.Empty);
  }

  protected void OnSecondOptionClicked()
  {
    if (_secondOptionClicked != null)
      _secondOptionClicked(this, EventArgs.Empty);
  }

  /// <summary>
  /// Works on the selection fetched here, not on the range last passed to ApplyToShapes. With no
  /// selection or an invalid one, it returns without raising either callback.
  /// </summary>
  void ApplyLayout(LayoutChoice layout)
  {
    PowerPoint.ShapeRange shapes = ShapeSource.GetSelectedShapes();
    if (shapes == null)
      return;
    try
    {
      using (ShapeSelection selection = new ShapeSelection(shapes))
      {
        if (selection.IsValid())
        {
          OnFirstOptionClicked();
          // The finally makes the completed callbacks fire even when Apply throws. The exception
          // still reaches the caller after the helper is disposed and the range released.
          try { selection.Apply(layout); }
          finally { OnSecondOptionClicked(); }
        }
      }
    }
    finally
    {
      // Runs after the using block ends, so the helper is disposed before the range it wraps is
      // released.
      ComHelper.ReleaseComObject(shapes);
    }
  }

  /// <summary>
  /// Same flow as ApplyLayout, applying a style choice instead.
  /// </summary>
  void ApplyStyle(StyleChoice style)
  {
    PowerPoint.ShapeRange shapes = ShapeSource.GetSelectedShapes();
    if (shapes == null)
      return;
    try
    {
      using (ShapeSelection selection = new ShapeSelection(shapes))
      {
        if (selection.IsValid())
        {
          OnFirstOptionClicked();
          try { selection.Apply(style); }
          finally { OnSecondOptionClicked(); }
        }
      }
    }
    finally
    {
      ComHelper.ReleaseComObject(shapes);
    }
  }

  /// <summary>
  /// Acts as one radio button. Pressing it clears the other two and applies its layout. Clicking it
  /// while it is already pressed sets it back to pressed and applies nothing, so a click never
  /// leaves the row empty.
  /// </summary>
  void OnLayout1Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      // The other buttons are cleared before the apply call, so the row already shows the new
      // choice while the callbacks run.
      _btnLayout2.Pressed = _btnLayout3.Pressed = false;
      ApplyLayout(LayoutChoice.First);
    }
    else
      _btnLayout1.Pressed = true;
  }

  void OnLayout2Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      _btnLayout1.Pressed = _btnLayout3.Pressed = false;
      ApplyLayout(LayoutChoice.Second);
    }
    else
      _btnLayout2.Pressed = true;
  }

  void OnLayout3Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      _btnLayout1.Pressed = _btnLayout2.Pressed = false;
      ApplyLayout(LayoutChoice.Third);
    }
    else
      _btnLayout3.Pressed = true;
  }

  /// <summary>
  /// Style-row counterpart of OnLayout1Click, with the same rules.
  /// </summary>
  void OnStyle1Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      _btnStyle2.Pressed = _btnStyle3.Pressed = false;
      ApplyStyle(StyleChoice.First);
    }
    else
      _btnStyle1.Pressed = true;
  }

  void OnStyle2Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      _btnStyle1.Pressed = _btnStyle3.Pressed = false;
      ApplyStyle(StyleChoice.Second);
    }
    else
      _btnStyle2.Pressed = true;
  }

  void OnStyle3Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      _btnStyle1.Pressed = _btnStyle2.Pressed = false;
      ApplyStyle(StyleChoice.Third);
    }
    else
      _btnStyle3.Pressed = true;
  }

  /// <summary>
  /// Replaces the value only when the ribbon asks for the Image property. Major versions below 15
  /// get the regular picture and 15 or later the flat one, so 14 gets regular and 16 gets flat.
  /// Other properties pass through unchanged.
  /// </summary>
  void OnLayout1PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Choice1Image() : PropertyValues.Choice1ImageFlat();
  }

  void OnLayout2PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Choice3Image() : PropertyValues.Choice3ImageFlat();
  }

  void OnLayout3PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Choice4Image() : PropertyValues.Choice4ImageFlat();
  }

  void OnStyle1PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Style1Image() : PropertyValues.Style1ImageFlat();
  }

  void OnStyle2PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Style2Image() : PropertyValues.Style2ImageFlat();
  }

  void OnStyle3PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Style3Image() : PropertyValues.Style3ImageFlat();
  }

  private sealed partial class ShapeSelection : IDisposable
  {
    /// <summary>
    /// References the helper holds for its lifetime. The constructor hands the range to Attach and
    /// Dispose calls Release, so the module always uses it in a using block.
    /// </summary>
    private PowerPoint.Shape _shape1;
    private PowerPoint.Shape _shape2;
    private PowerPoint.Shape _shape3;
    private PowerPoint.Shape _shape4;
    private PowerPoint.Shape _shape5;
    private PowerPoint.Shape _shape6;

    /// <summary>
    /// Attaches at construction, so the helper is ready as soon as it exists and must be disposed
    /// to let go of what it took.
    /// </summary>
    public ShapeSelection(PowerPoint.ShapeRange shapes)
    {
      Attach(shapes);
    }

    public void Dispose()
    {
      Release();
    }
  }
}

internal sealed partial class PictureRibbonModule : IRibbonHost
{
  /// <summary>
  /// Same role as in NotesRibbonModule: null until BuildRibbon completes and used as the built
  /// flag.
  /// </summary>
  private ADXRibbonTab _tab;
  private ADXRibbonButton _btnShape1, _btnShape2, _btnShape3, _btnShape4;
  private EventHandler _firstOptionClicked, _secondOptionClicked;

  public PictureRibbonModule()
  {
  }

  public void AddClickHandler(EventHandler handler)
  {
    _firstOptionClicked += handler;
  }

  public void RemoveClickHandler(EventHandler handler)
  {
    _firstOptionClicked -= handler;
  }

  public void AddCompletedHandler(EventHandler handler)
  {
    _secondOptionClicked += handler;
  }

  public void RemoveCompletedHandler(EventHandler handler)
  {
    _secondOptionClicked -= handler;
  }

  private static string NewId(int prefixKey)
  {
    return StringTable.Get(prefixKey) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), string.Empty);
  }

  private static ADXRibbonButton CreateButton(IContainer container, ImageList images, int captionKey, int idKey,
    ADXRibbonOnAction_EventHandler click, ADXRibbonPropertyChanging_EventHandler propertyChanging)
  {
    ADXRibbonButton button = new ADXRibbonButton(container);
    button.Caption = StringTable.Get(captionKey);
    button.Id = NewId(idKey);
    button.ToggleButton = true;
    button.Image = 0;
    button.ImageList = images;
    button.ImageTransparentColor = Color.Transparent;
    button.Ribbons = ADXRibbons.msrPowerPointPresentation;
    button.Size = ADXRibbonXControlSize.Large;
    button.Enabled = true;
    button.OnClick += click;
    ((ADXRibbonCustomControl)button).PropertyChanging += propertyChanging;
    return button;
  }

  public void BuildRibbon(IContainer container, ImageList images)
  {
    // A second call throws, by the same guard NotesRibbonModule uses.
    if (_tab != null)
      throw new ApplicationException(StringTable.Get(-715912348));

    _btnShape1 = CreateButton(container, images, -715914547, -715914678, OnShape1Click, OnShape1PropertyChanging);
    _btnShape2 = CreateButton(container, images, -715914054, -715914209, OnShape2Click, OnShape2PropertyChanging);
    // Shares its ID prefix key with the first shape button; the GUID that NewId appends keeps
    // their IDs apart.
    _btnShape3 = CreateButton(container, images, -715914531, -715914678, OnShape3Click, OnShape3PropertyChanging);
    _btnShape4 = CreateButton(container, images, -715914514, -715914645, OnShape4Click, OnShape4PropertyChanging);

    ADXRibbonSeparator separator = new ADXRibbonSeparator(container);
    separator.Id = NewId(-715911952);
    separator.Ribbons = ADXRibbons.msrPowerPointPresentation;

    ADXRibbonGroup group = new ADXRibbonGroup(container);
    group.Caption = StringTable.Get(-715914091);
    group.Id = NewId(-715914191);
    group.ImageTransparentColor = Color.Transparent;
    group.Ribbons = ADXRibbons.msrPowerPointPresentation;
    group.Controls.Add(_btnShape1);
    group.Controls.Add(_btnShape2);
    group.Controls.Add(_btnShape3);
    group.Controls.Add(_btnShape4);
    // The separator goes in after all four shape buttons, so it ends the group.
    group.Controls.Add(separator);

    _tab = new ADXRibbonTab(container);
    _tab.Caption = StringTable.Get(-715914157);
    if (VersionManager.PowerPointMajorVersion == 15)
      _tab.Caption = _tab.Caption.ToUpperInvariant();
    _tab.Context = StringTable.Get(-715912073);
    _tab.Controls.Add(group);
    _tab.Id = NewId(-715914128);
    _tab.Ribbons = ADXRibbons.msrPowerPointPresentation;
    _tab.Visible = false;
  }

  /// <summary>
  /// Mirrors the picture selection: a choice matching none of the four leaves every button
  /// unpressed. Does nothing until BuildRibbon has run.
  /// </summary>
  public void ApplyToShapes(PowerPoint.ShapeRange shapes)
  {
    if (_tab == null)
      return;
    // The helper is disposed at the end of the block, while the range stays owned by the caller.
    using (ShapeSelectionHelper selection = new ShapeSelectionHelper(shapes))
    {
      if (selection.IsValid())
      {
        ShapeChoice choice = selection.GetShape();
        _btnShape1.Pressed = choice == ShapeChoice.First;
        _btnShape2.Pressed = choice == ShapeChoice.Second;
        _btnShape3.Pressed = choice == ShapeChoice.Third;
        _btnShape4.Pressed = choice == ShapeChoice.Fourth;
        _tab.Visible = true;
      }
      else
        _tab.Visible = false;
    }
  }

  /// <summary>
  /// Raises the before-apply callbacks with this module as sender; does nothing when no one is
  /// subscribed.
  /// </summary>
  protected void OnFirstOptionClicked()
  {
    if (_firstOptionClicked != null)
      _firstOptionClicked(this, EventArgs.Empty);
  }

  protected void OnSecondOptionClicked()
  {
    if (_secondOptionClicked != null)
      _secondOptionClicked(this, EventArgs.Empty);
  }

  /// <summary>
  /// Fetches the current selection itself. A null range or an invalid selection returns without
  /// callbacks. Otherwise the before callbacks fire, the choice is applied, the completed callbacks
  /// fire in a finally, and the range is released after the helper is disposed.
  /// </summary>
  void ApplyShape(ShapeChoice choice)
  {
    PowerPoint.ShapeRange shapes = ShapeSource.GetSelectedShapes();
    if (shapes == null)
      return;
    try
    {
      using (ShapeSelectionHelper selection = new ShapeSelectionHelper(shapes))
      {
        if (selection.IsValid())
        {
          OnFirstOptionClicked();
          try { selection.Apply(choice); }
          finally { OnSecondOptionClicked(); }
        }
      }
    }
    finally
    {
      ComHelper.ReleaseComObject(shapes);
    }
  }

  /// <summary>
  /// Radio behavior over four buttons. Pressing clears the other three and applies the choice.
  /// Clicking the pressed button presses it again without applying anything.
  /// </summary>
  void OnShape1Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      _btnShape2.Pressed = _btnShape3.Pressed = _btnShape4.Pressed = false;
      ApplyShape(ShapeChoice.First);
    }
    else
      _btnShape1.Pressed = true;
  }

  void OnShape2Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      _btnShape1.Pressed = _btnShape3.Pressed = _btnShape4.Pressed = false;
      ApplyShape(ShapeChoice.Second);
    }
    else
      _btnShape2.Pressed = true;
  }

  void OnShape3Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      _btnShape1.Pressed = _btnShape2.Pressed = _btnShape4.Pressed = false;
      ApplyShape(ShapeChoice.Third);
    }
    else
      _btnShape3.Pressed = true;
  }

  void OnShape4Click(object sender, IRibbonControl control, bool pressed)
  {
    if (pressed)
    {
      _btnShape1.Pressed = _btnShape2.Pressed = _btnShape3.Pressed = false;
      ApplyShape(ShapeChoice.Fourth);
    }
    else
      _btnShape4.Pressed = true;
  }

  /// <summary>
  /// Image override for the first shape button: the regular picture below major version 15, the
  /// flat one otherwise. Non-image properties are left unchanged.
  /// </summary>
  void OnShape1PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Choice1Image() : PropertyValues.Choice1ImageFlat();
  }

  void OnShape2PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Choice2Image() : PropertyValues.Choice2ImageFlat();
  }

  void OnShape3PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Choice3Image() : PropertyValues.Choice3ImageFlat();
  }

  void OnShape4PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
  {
    if (e.PropertyType == ADXRibbonControlPropertyType.Image)
      e.Value = VersionManager.PowerPointMajorVersion < 15 ? (object)PropertyValues.Choice4Image() : PropertyValues.Choice4ImageFlat();
  }

  private sealed partial class ShapeSelectionHelper : IDisposable
  {
    /// <summary>
    /// References the helper keeps until Dispose. The constructor passes the range to Attach and
    /// Dispose calls Release, so every use in this module sits in a using block.
    /// </summary>
    private PowerPoint.Shape _shape1;
    private PowerPoint.Shape _shape2;
    private PowerPoint.Shape _shape3;
    private PowerPoint.Shape _shape4;

    /// <summary>
    /// Attaches at construction, so each helper must be disposed to let go of what it attached.
    /// </summary>
    public ShapeSelectionHelper(PowerPoint.ShapeRange shapes)
    {
      Attach(shapes);
    }

    public void Dispose()
    {
      Release();
    }
  }
}
