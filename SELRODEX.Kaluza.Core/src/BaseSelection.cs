using SELRODEX.Kaluza.Core.Properties;
using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Provides a base class for selections.
    /// </summary>
    [Serializable]
    public abstract class BaseSelection : ISelection
    {
        #region Internal State

        /// <summary>
        /// Not serialized, so after deserialization the presenter is null until the setter assigns
        /// it again.
        /// </summary>
        [NonSerialized]
        private IPresenter _Presenter;

        #endregion

        #region Abstract Members

        /// <summary>
        /// Highlights the selection.
        /// </summary>
        public abstract void Highlight();

        /// <summary>
        /// Determines whether two selections refer to the same thing.
        /// </summary>
        /// <param name="otherSelection">
        /// The other selection to compare with this one.
        /// </param>
        /// <returns>
        /// <see langword="true" /> if selections are the same or 
        /// <see langword="false" /> otherwise.
        /// </returns>
        public abstract bool IsSameSelection(ISelection otherSelection);

        #endregion

        #region Life Cycle

        /// <summary>
        /// Initializes a new instance of <see cref="BaseSelection"/>.
        /// </summary>
        /// <param name="presenter">
        /// The presenter with which the selection is associated.
        /// </param>
        protected BaseSelection(IPresenter presenter)
        {
            // A selection always has a presenter, except right after deserialization.
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            _Presenter = presenter;
        }

        #endregion

        #region ISelection Members

        /// <summary>
        /// Gets a reference to the <see cref="IPresenter" /> 
        /// in the presenter-view-model triad.
        /// </summary>
        public IPresenter Presenter
        {
            get { return _Presenter; }
            set
            {
                // The setter enforces the same non-null rule as the constructor.
                if (value == null)
                    throw new ArgumentNullException("value");
                _Presenter = value;
            }
        }

        /// <summary>
        /// Gets an optional hint for the context in which 
        /// the selection was made. This can be null if no 
        /// hint is specified.
        /// </summary>
        public virtual object Hint
        {
            // No hint by default; subclasses override this to supply one.
            get { return null; }
        }

        #endregion
    }
}
