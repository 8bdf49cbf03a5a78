/*
 * Builds a fixed graph of rendering services, keeps them in private fields, and passes scale
 * changes down to each of them. The constructor wires them in dependency order: one session object
 * is shared by the render context, formatter and layout metrics, and the overlay is built from the
 * shape painter and layout metrics. Navigator calls are forwarded to the navigator, and Dispose
 * releases every service and clears its field.
 */
using System;

/// <summary>
/// Creates and owns the services used to render the shape library.
/// </summary>
internal sealed class ShapeLibraryRoot : PaletteRenderBase, IPresenter, IRenderable, IDisposable {
    private IShapePainter shapePainter;
    private SessionBase session;
    private IRenderContext renderContext;
    private ITextRenderer textRenderer;
    private IFormatter formatter;
    private ILayoutMetrics layoutMetrics;
    private IShapeCanvas overlay;
    private INavigator navigator;

    /// <summary>
    /// Initializes a new instance of the <see cref="ShapeLibraryRoot"/> class.
    /// </summary>
    public ShapeLibraryRoot() {
        // Order matters: session must exist before the three services that take it, and
        // layoutMetrics needs renderContext, textRenderer and formatter, which the overlay then
        // uses together with shapePainter.
        shapePainter = new FramePainter();
        session = new ObjectCache();
        renderContext = new CheckBoxPainter(session);
        textRenderer = new ConsoleLogger();
        formatter = new ShapeIconRenderer(session);
        layoutMetrics = new DefaultProcessor(renderContext, textRenderer, formatter, session);
        SetOverlay(new ShapeTextBounds(shapePainter, layoutMetrics));
        SetNavigator(new NavigatorView());
    }

    /// <summary>
    /// Gets the scale factor.
    /// </summary>
    public override float GetScaleFactor() {
        return base.GetScaleFactor();
    }

    /// <summary>
    /// Sets the scale factor and passes the scaled value to all owned services.
    /// </summary>
    /// <param name="scaleFactor">The scale factor.</param>
    public override void SetScaleFactor(float scaleFactor) {
        // The base call comes first, and each service then receives the base class's ScaleValue
        // read after that call, not the raw scaleFactor argument.
        base.SetScaleFactor(scaleFactor);
        ((IRenderable)shapePainter).SetScaleFactor(ScaleValue);
        ((IRenderable)session).SetScaleFactor(ScaleValue);
        ((IRenderable)renderContext).SetScaleFactor(ScaleValue);
        ((IRenderable)textRenderer).SetScaleFactor(ScaleValue);
        ((IRenderable)formatter).SetScaleFactor(ScaleValue);
        ((IRenderable)layoutMetrics).SetScaleFactor(ScaleValue);
        ((IRenderable)GetOverlay()).SetScaleFactor(ScaleValue);
        ((IRenderable)GetNavigator()).SetScaleFactor(ScaleValue);
    }

    /// <summary>
    /// Gets the overlay canvas.
    /// </summary>
    public IShapeCanvas GetOverlay() {
        return overlay;
    }

    private void SetOverlay(IShapeCanvas value) {
        overlay = value;
    }

    /// <summary>
    /// Gets the navigator.
    /// </summary>
    public INavigator GetNavigator() {
        return navigator;
    }

    private void SetNavigator(INavigator value) {
        navigator = value;
    }

    /// <summary>
    /// Each of these forwarding methods calls straight into GetNavigator(), so they need the
    /// navigator still set; after Dispose clears it they throw NullReferenceException.
    /// </summary>
    public void AttachToNavigator(ComponentFactory.Krypton.Navigator.KryptonNavigator kryptonNavigator, ComponentFactory.Krypton.Toolkit.KryptonPanel panel) {
        GetNavigator().AttachToNavigator(kryptonNavigator, panel);
    }

    public bool TryDrawBackground(System.Drawing.Graphics g, System.Drawing.Rectangle bounds) {
        return GetNavigator().TryDrawBackground(g, bounds);
    }

    public System.Drawing.Color GetBackColor() {
        return GetNavigator().GetBackColor();
    }

    public override void Dispose() {
        // Each service is disposed only if its field is non-null and then set to null, so a second
        // Dispose call skips services already released.
        base.Dispose();
        if (shapePainter != null) {
            shapePainter.Dispose();
            shapePainter = null;
        }
        if (session != null) {
            session.Dispose();
            session = null;
        }
        if (renderContext != null) {
            renderContext.Dispose();
            renderContext = null;
        }
        if (textRenderer != null) {
            textRenderer.Dispose();
            textRenderer = null;
        }
        if (formatter != null) {
            formatter.Dispose();
            formatter = null;
        }
        if (layoutMetrics != null) {
            layoutMetrics.Dispose();
            layoutMetrics = null;
        }
        // Navigator and overlay are released last, through their accessors, after the services the
        // overlay was built from.
        if (GetNavigator() != null) {
            GetNavigator().Dispose();
            SetNavigator(null);
        }
        if (GetOverlay() != null) {
            GetOverlay().Dispose();
            SetOverlay(null);
        }
    }
}
