/// <summary>
/// Wraps one immutable boolean and gives it value equality: two instances are equal exactly when
/// their stored flags match, and the hash comes from the flag alone.
/// </summary>
internal class BoolFlag : EquatableBase
{
    private readonly bool isEnabled;

    public BoolFlag(bool isEnabled)
    {
        this.isEnabled = isEnabled;
    }

    public bool IsEnabled()
    {
        return isEnabled;
    }

    public override bool Equals(object obj)
    {
        var item = obj as BoolFlag;

        if (item == null)
        {
            return false;
        }

        return this.IsEnabled(item);
    }

    protected bool IsEnabled(BoolFlag other)
    {
        return isEnabled == other.isEnabled;
    }

    public override int GetHashCode()
    {
        return isEnabled.GetHashCode();
    }
}
