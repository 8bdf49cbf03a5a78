using System;

/// <summary>
/// Encapsulates a boolean state.
/// </summary>
/// <seealso cref="System.EventArgs" />
internal sealed class StateEventArgs : EventArgs {
    private bool state;

    /// <summary>
    /// Initializes a new instance of the <see cref="StateEventArgs"/> class.
    /// </summary>
    /// <param name="state">The state.</param>
    public StateEventArgs(bool state) {
        // The setter is protected and the class sealed, so the state is fixed once constructed.
        SetState(state);
    }

    /// <summary>
    /// Gets the state.
    /// </summary>
    public bool GetState() {
        return state;
    }

    /// <summary>
    /// Sets the state.
    /// </summary>
    /// <param name="state">The state.</param>
    protected void SetState(bool state) {
        this.state = state;
    }
}
