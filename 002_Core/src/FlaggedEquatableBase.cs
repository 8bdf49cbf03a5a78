/// <summary>
/// Base class whose instances are compared by a single boolean flag.
/// </summary>
internal class FlaggedEquatableBase : CipherState
{
   #region Constructors

   /// <summary>
   /// The flag is fixed at construction, so Equals and GetHashCode stay stable.
   /// </summary>
   public FlaggedEquatableBase(bool flag)
   {
      this.flag = flag;
   }

   #endregion
   #region Methods

   public bool GetFlag() { return this.flag; }

   #region System.Object overrides

   /// <summary>
   /// Null or any object that is not a FlaggedEquatableBase compares unequal.
   /// </summary>
   public override bool Equals(object obj)
   {
      var other = obj as FlaggedEquatableBase;
      if (other == null) return false;

      return this.EqualsFlag(other);
   }

   public override int GetHashCode() { return this.flag.GetHashCode(); }

   #endregion

   /// <summary>
   /// Derived Equals overrides can reuse this comparison. The other argument must not be null.
   /// </summary>
   protected bool EqualsFlag(FlaggedEquatableBase other) { return this.flag == other.flag; }

   #endregion
   #region Fields

   private readonly bool flag;

   #endregion
}
