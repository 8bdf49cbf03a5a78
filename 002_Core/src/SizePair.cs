/*
 * Pairs two CipherKey sizes with the inherited flag and compares pairs on all three. The
 * constructor rejects null sizes and any size whose aym() is zero or less. Every field is
 * readonly, so a pair's hash cannot change.
 */
using System;

internal class SizePair : FlaggedEquatableBase
{
   #region Constructors

   /// <summary>
   /// Constructs a new pair with the specified flag and sizes.
   /// </summary>
   /// <param name="flag">The flag of the pair.</param>
   /// <param name="firstSize">The first size.</param>
   /// <param name="secondSize">The second size.</param>
   public SizePair(bool flag, CipherKey firstSize, CipherKey secondSize) : base(flag)
   {
      if (firstSize == null) throw new ArgumentNullException("firstSize");
      if (secondSize == null) throw new ArgumentNullException("secondSize");

      if (firstSize.aym() <= 0) throw new ArgumentException("The first size must be greater than zero.", "firstSize");
      if (secondSize.aym() <= 0) throw new ArgumentException("The second size must be greater than zero.", "secondSize");

      this.firstSize = firstSize;
      this.secondSize = secondSize;
   }

   #endregion
   #region Methods

   public CipherKey GetFirstSize() { return this.firstSize; }
   public CipherKey GetSecondSize() { return this.secondSize; }

   #region System.Object overrides

   /// <summary>
   /// Only another SizePair can compare equal. This replaces the base class's flag-only comparison.
   /// </summary>
   public override bool Equals(object obj)
   {
      var pair = obj as SizePair;
      if (pair == null) return false;

      return pair.GetFlag() == this.GetFlag() && pair.GetFirstSize().Equals(this.firstSize) && pair.GetSecondSize().Equals(this.secondSize);
   }

   /// <summary>
   /// XOR is symmetric, so swapping the two sizes gives the same hash even though Equals treats
   /// those pairs as different. This causes only hash collisions, not wrong results.
   /// </summary>
   public override int GetHashCode() { return this.firstSize.GetHashCode() ^ this.secondSize.GetHashCode() ^ this.GetFlag().GetHashCode(); }

   #endregion
   #endregion
   #region Fields

   private readonly CipherKey firstSize;
   private readonly CipherKey secondSize;

   #endregion
}
