namespace Lantevex.QuataTor.Common.Utilities
{
    /// <summary>A value read and written under its own lock; callers lock <see cref="LockToken"/> around compound use.</summary>
    public class SynchronizedValue<T>
    {
        private T value;

        public SynchronizedValue()
        {
        }

        public SynchronizedValue(T value)
        {
            this.value = value;
        }

        public object LockToken { get; } = new object();

        public T Value
        {
            get { lock (LockToken) return value; }
            set { lock (LockToken) this.value = value; }
        }
    }
}
