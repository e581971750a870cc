using SELRODEX.Kaluza.Core.Properties;
using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Part of CORE framework used to simplify interaction among common CORE objects.
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// Builds a triad Model-View-Presenter.
        /// </summary>
        /// <param name="model">
        /// The model of the triad.
        /// </param>
        /// <param name="view">
        /// The view of the triad.
        /// </param>
        /// <param name="presenter">
        /// The presenter of the triad.
        /// </param>
        /// <remarks>
        /// This method links a model, a view and a presenter of the same type.
        /// </remarks>
        public static void Link(IModel model, IView view, IPresenter presenter)
        {
            // All three arguments are checked before any linking, so a null argument leaves
            // nothing half-linked.
            if (model == null)
                throw new ArgumentNullException("model");

            if (view == null)
                throw new ArgumentNullException("view");

            if (presenter == null)
                throw new ArgumentNullException("presenter");

            // The presenter is linked first. If view.Link then throws, the presenter stays linked.
            presenter.Link(model, view);
            view.Link(model, presenter);
        }

        /// <summary>
        /// UnLinks a triad Model-View-Presenter.
        /// </summary>
        /// <param name="view">
        /// The view of the triad.
        /// </param>
        /// <param name="presenter">
        /// The presenter of the triad.
        /// </param>
        /// <remarks>
        /// This method unlinks a model, a view and a presenter of the same type.
        /// </remarks>
        public static void Unlink(IView view, IPresenter presenter)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            if (presenter == null)
                throw new ArgumentNullException("presenter");

            // The presenter is unlinked first, mirroring the order of Link. The model is not
            // involved.
            presenter.Unlink();
            view.Unlink();
        }
    }
}
