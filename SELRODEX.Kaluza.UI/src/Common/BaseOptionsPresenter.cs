/*
 * Presenter side of a one-to-one presenter and view link: Link stores the view once, Unlink clears
 * it, and View throws until a view is linked.
 */
using System;

namespace SELRODEX.Kaluza.UI.Common
{
    public class BaseOptionsPresenter
    {
        private BaseOptionsView _View;

        public BaseOptionsView View
        {
            get
            {
                if (!this.IsLinked)
                {
                    throw new InvalidOperationException("Presenter not linked.");
                }

                return this._View;
            }
        }

        public void Link(BaseOptionsView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            // A second Link throws rather than replacing the first view, so Unlink must come
            // first.
            if (this.IsLinked)
            {
                throw new InvalidOperationException("Presenter already linked.");
            }

            this._View = view;
        }

        public void Unlink()
        {
            // Unlink clears only this side; the view keeps its own reference until its own Unlink
            // is called.
            if (this.IsLinked)
            {
                this._View = null;
            }
        }

        public bool IsLinked
        {
            get
            {
                return !(null == this._View);
            }
        }
    }
}
