/*
 * Base for validators that check a Requirement only when a Condition holds, over a non-null
 * context object given at construction.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public abstract class Validator<T> : IValidator
        where T : class
    {
        protected Validator(T context)
        {
            this.Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        protected T Context { get; }

        public virtual bool Condition => true;

        public abstract bool Requirement { get; }

        public abstract string Message { get; }

        public bool Validate()
        {
            // Both properties are read before Implication runs. A false Condition passes whatever
            // the Requirement is; Condition true with Requirement false gives false.
            return Implication(this.Condition, this.Requirement);
        }

        private static bool Implication(bool condition, bool requirement)
        {
            return !condition | requirement;
        }
    }
}
