/*
 * Creates and owns a set of helper objects, exposes the presenter and the host, scales every
 * helper together, and disposes all of them. The constructor wires some helpers into others, so
 * creation order matters. Dispose releases each helper and nulls its field, after which
 * SetScaleFactor would fail on the null fields.
 */
using System;

internal sealed class MainWorkspace : PaletteRenderBase, IWorkspace, IDisposable
{
  private IShapePainter shapePainter;
  private SessionBase session;
  private IRenderContext renderContext;
  private ITextRenderer textRenderer;
  private ClockSource clockSource;
  private IStyleProvider styleProvider;
  private INavigator presenter;
  private HostContext host;

  /// <summary>
  /// session is passed to renderContext, and renderContext, textRenderer and clockSource to
  /// styleProvider, which together with shapePainter feeds the host; each must exist before the
  /// line that uses it.
  /// </summary>
  public MainWorkspace()
  {
    this.shapePainter = new FramePainter();
    this.session = new ObjectCache();
    this.renderContext = new CheckBoxPainter(this.session);
    this.textRenderer = new ConsoleLogger();
    this.clockSource = new ShapeItemPainter();
    this.styleProvider = new CompositeRepository(this.renderContext, this.textRenderer, this.clockSource);
    this.SetPresenter(new NavigatorView());
    this.SetHost(new ScaleState(this.shapePainter, this.styleProvider));
  }

  public override float GetScaleFactor()
  {
    return base.GetScaleFactor();
  }

  /// <summary>
  /// The base setter runs first, so ScaleValue is read after the change. Every helper, the
  /// presenter and the host then receive that same value through IRenderable; any that does not
  /// implement it would throw InvalidCastException.
  /// </summary>
  public override void SetScaleFactor(float value)
  {
    base.SetScaleFactor(value);

    ((IRenderable)this.shapePainter).SetScaleFactor(this.ScaleValue);
    ((IRenderable)this.session).SetScaleFactor(this.ScaleValue);
    ((IRenderable)this.renderContext).SetScaleFactor(this.ScaleValue);
    ((IRenderable)this.textRenderer).SetScaleFactor(this.ScaleValue);
    ((IRenderable)this.clockSource).SetScaleFactor(this.ScaleValue);
    ((IRenderable)this.styleProvider).SetScaleFactor(this.ScaleValue);
    ((IRenderable)this.GetPresenter()).SetScaleFactor(this.ScaleValue);
    ((IRenderable)this.GetHost()).SetScaleFactor(this.ScaleValue);
  }

  public INavigator GetPresenter()
  {
    return this.presenter;
  }

  private void SetPresenter(INavigator value)
  {
    this.presenter = value;
  }

  public HostContext GetHost()
  {
    return this.host;
  }

  private void SetHost(HostContext value)
  {
    this.host = value;
  }

  /// <summary>
  /// Each helper is disposed once and its field set to null, so a second call skips them.
  /// </summary>
  public override void Dispose()
  {
    base.Dispose();

    if (this.shapePainter != null)
    {
      this.shapePainter.Dispose();
      this.shapePainter = null;
    }

    if (this.session != null)
    {
      this.session.Dispose();
      this.session = null;
    }

    if (this.renderContext != null)
    {
      this.renderContext.Dispose();
      this.renderContext = null;
    }

    if (this.textRenderer != null)
    {
      this.textRenderer.Dispose();
      this.textRenderer = null;
    }

    if (this.clockSource != null)
    {
      this.clockSource.Dispose();
      this.clockSource = null;
    }

    if (this.styleProvider != null)
    {
      this.styleProvider.Dispose();
      this.styleProvider = null;
    }

    if (this.GetPresenter() != null)
    {
      this.GetPresenter().Dispose();
      this.SetPresenter(null);
    }

    if (this.GetHost() != null)
    {
      this.GetHost().Dispose();
      this.SetHost(null);
    }
  }
}
