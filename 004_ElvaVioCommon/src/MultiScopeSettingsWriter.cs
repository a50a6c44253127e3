/*
 * Every public scoped call checks the scope first and then the key, then passes the same arguments
 * to the matching abstract member, so a derived class only has to store or delete.
 */
namespace ElvaVio.Common
{
    /// <summary>
    /// Base class for <see cref="IMultiScopeSettingsWriter"/> implementations: adds the scoped
    /// calls to <see cref="SettingsWriter"/>.
    /// </summary>
    public abstract class MultiScopeSettingsWriter : SettingsWriter, IMultiScopeSettingsWriter
    {
        public void SetValueOf<T>(string scope, string key, T value) where T : struct
        {
            // When both scope and key are null, the error names scope; null raises
            // ArgumentNullException and an empty string raises ArgumentException.
            Throw.IfNullOrEmpty(scope, nameof(scope));
            Throw.IfNullOrEmpty(key, nameof(key));
            this.SetValueInternal(scope, key, value);
        }

        /// <summary>
        /// Only scope and key are checked; a null array is passed on to SetBinaryValueInternal
        /// unchanged.
        /// </summary>
        public void SetValueOf(string scope, string key, byte[] value)
        {
            Throw.IfNullOrEmpty(scope, nameof(scope));
            Throw.IfNullOrEmpty(key, nameof(key));
            this.SetBinaryValueInternal(scope, key, value);
        }

        public void SetValueOf(string scope, string key, string value)
        {
            Throw.IfNullOrEmpty(scope, nameof(scope));
            Throw.IfNullOrEmpty(key, nameof(key));
            this.SetValueInternal(scope, key, value);
        }

        public void DeleteFrom(string scope, string key)
        {
            Throw.IfNullOrEmpty(scope, nameof(scope));
            Throw.IfNullOrEmpty(key, nameof(key));
            this.DeleteInternal(scope, key);
        }

        /// <summary>
        /// When called through the public methods, scope and key are already non-null and
        /// non-empty.
        /// </summary>
        protected abstract void SetValueInternal<T>(string scope, string key, T value) where T : struct;

        protected abstract void SetValueInternal(string scope, string key, string value);

        protected abstract void SetBinaryValueInternal(string scope, string key, byte[] value);

        protected abstract void DeleteInternal(string scope, string key);
    }
}
