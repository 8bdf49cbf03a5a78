using System;
using System.Windows.Forms;

/// <summary>
/// Holds the scale and the sources used while rendering
/// </summary>
sealed class ScaleState : IRenderable, HostContext, IDisposable
{
    /// <summary>
    /// Scale of the items
    /// </summary>
    private float _zoomFactor;

    /// <summary>
    /// The painter used for drawing
    /// </summary>
    private IShapePainter _primarySource;

    /// <summary>
    /// The provider of the styles
    /// </summary>
    private IStyleProvider _secondarySource;

    /// <summary>
    /// Initializes a new instance of the ScaleState class.
    /// </summary>
    /// <param name="displayHost">Painter used for drawing</param>
    /// <param name="deItemHandling">Provider of the styles</param>
    public ScaleState(IShapePainter displayHost, IStyleProvider deItemHandling)
    {
        // Both sources are required, so the getters never return null.
        if (displayHost == null)
        {
            throw new ArgumentNullException("displayHost");
        }

        if (deItemHandling == null)
        {
            throw new ArgumentNullException("deItemHandling");
        }

        this.SetPrimarySource(displayHost);
        this.SetSecondarySource(deItemHandling);

        // Default to 100%
        this.SetScaleFactor(1.0f);
    }

    /// <summary>
    /// Gets the scale (1.0f means 100%)
    /// </summary>
    public float GetScaleFactor()
    {
        return this._zoomFactor;
    }

    /// <summary>
    /// Sets the scale (1.0f means 100%)
    /// </summary>
    public void SetScaleFactor(float value)
    {
        this._zoomFactor = value;
    }

    /// <summary>
    /// Gets the painter used for drawing
    /// </summary>
    public IShapePainter GetPrimarySource()
    {
        return this._primarySource;
    }

    /// <summary>
    /// The sources are set only in the constructor, so they stay fixed for the lifetime of the
    /// instance.
    /// </summary>
    private void SetPrimarySource(IShapePainter value)
    {
        this._primarySource = value;
    }

    /// <summary>
    /// Gets the provider of the styles
    /// </summary>
    public IStyleProvider GetSecondarySource()
    {
        return this._secondarySource;
    }

    private void SetSecondarySource(IStyleProvider value)
    {
        this._secondarySource = value;
    }

    /// <summary>
    /// Dispose the class
    /// </summary>
    public void Dispose()
    {
    }
}
